/*
 * Displays a still picture described by an image definition. Initialize validates the definition,
 * loads the bitmap from the device package, and then applies the margin, size and alignment read
 * from its string and numeric fields. Device, Logger and Definition must be assigned before
 * Initialize runs, since it reads them directly. Enabled and Visible flags move onto the
 * dispatcher thread, a change-notification event supports bindings, and Dispose drops the loaded
 * image and the references the control was given.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;
using System.IO;
using System.ComponentModel;
using System.Windows.Media;

namespace DeviceSD1.Controls
{
    public class ImageControl : Image, IControl
    {
        public ILogger Logger { get; set; }
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IClientDevice Device { get; set; }
        /// <summary>
        /// Holds the definition currently applied; Initialize sets it to the definition it has
        /// validated.
        /// </summary>
        public static readonly DependencyProperty CurrentStateDefinitionProperty =
            DependencyProperty.Register("CurrentStateDefinition", typeof(ImageDefinition), typeof(ImageControl), new UIPropertyMetadata());

        public ImageDefinition CurrentStateDefinition
        {
            get { return (ImageDefinition)GetValue(CurrentStateDefinitionProperty); }
            set { SetValue(CurrentStateDefinitionProperty, value); }
        }
     
        public bool _Enabled;
        public bool Enabled
        {
            set
            {
                // Dispatcher.Invoke blocks until the UI thread has stored the flag.
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke((Action)delegate()
                    {
                        _Enabled = value;
                    });
                }
                else
                {
                    _Enabled = value;
                }
            }
            get
            {
                return _Enabled;
            }
        }

        public bool _Visible;
        public bool Visible
        {
            set
            {
                // The flag is stored at once on the caller's thread, while Visibility is applied
                // on the dispatcher thread; false collapses the element out of layout.
                _Visible = value;
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke((Action)delegate()
                    {
                        this.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
                    });
                }
                else
                {
                    this.Visibility = (value) ? Visibility.Visible : Visibility.Collapsed;
                }
            }
            get
            {
                return _Visible;
            }
        }

        public ImageControl()
        {
            // Low-quality scaling affects how this element resizes its bitmap, favouring rendering
            // speed over smoothness.
            RenderOptions.SetBitmapScalingMode(this, BitmapScalingMode.LowQuality);
        }

        #region Nofity Members

        /// <summary>
        /// Handlers are kept in this protected field, so derived classes can reach them and raise
        /// the event through OnPropertyChanged.
        /// </summary>
        protected PropertyChangedEventHandler _PropertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            add
            {
                _PropertyChanged += value;
            }
            remove
            {
                _PropertyChanged -= value;
            }
        }

        protected void OnPropertyChanged(string info)
        {
            if (_PropertyChanged != null)
            {
                _PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }

        #endregion

        #region IControl Members
        public void Initialize()
        {
            // Logger must be assigned before this call, because both failure paths log through it.
            if (Definition == null)
            {
                Logger.Error("ImageControl:: Initialize : Failed to initialize. Definition is null");
                return;
            }

            ImageDefinition definition = Definition as ImageDefinition;

            if (definition == null)
            {
                Logger.Error("ImageControl:: Initialize : Failed to typecast Control Definition as Image Definition. Image Definition is null");
                return;
            }

            // The source loads before margin, size and alignment are applied; a failed load is
            // only logged, and the rest of initialization still runs.
            SetImageSource(definition.ImageSource);
            CurrentStateDefinition = definition;
            SetMargin(definition);

            // A value of -1 means keep the current size, so Height 40 with Width -1 sets only the
            // height.
            this.Height = (definition.Height != -1) ? definition.Height : this.Height;
            this.Width = (definition.Width != -1) ? definition.Width : this.Width;
            SetVerticalAlignment(definition.VerticalAlignment);
            SetHorizontalAlignment(definition.HorizontalAlignment);
            // Bindings inside this element resolve against the control itself.
            this.DataContext = this;
        }

        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // The margin string holds left, top, right and bottom separated by commas; any failure
            // logs at debug level and leaves the existing Margin unchanged.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("ImageControl::SetMargin: Failed to set Margin. No Margin definitions found");
                return;
            }

            double left, top, right, bottom = 0.0;
            // Empty entries are dropped, so "5,,5,5" yields three parts and is rejected; any parts
            // after the fourth are ignored.
            string[] margins = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (margins.Count<string>() < 4)
            {
                Logger.Debug("ImageControl::SetMargin: Failed to set Margin. Margin definition is invalid");
                return;
            }

            // TryParse uses the current culture; "5,10,5,10" becomes Thickness(5, 10, 5, 10) only
            // when all four parts parse, and one bad part stops the whole margin.
            if (!double.TryParse(margins[0].ToString(), out left))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]));
                return;
            }

            if (!double.TryParse(margins[1].ToString(), out top))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1]));
                return;
            }

            if (!double.TryParse(margins[2].ToString(), out right))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2]));
                return;
            }

            if (!double.TryParse(margins[3].ToString(), out bottom))
            {
                Logger.Debug(string.Format("ImageControl::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3]));
                return;
            }

            this.Margin = new Thickness(left, top, right, bottom);
        }

        private void SetHorizontalAlignment(string hAlignment)
        {
            // Matching ignores case; empty or unrecognised values leave the current alignment
            // untouched.
            if (!string.IsNullOrEmpty(hAlignment))
            {
                switch (hAlignment.ToLower())
                {
                    case ("left"):
                        this.HorizontalAlignment = HorizontalAlignment.Left;
                        break;
                    case ("right"):
                        this.HorizontalAlignment = HorizontalAlignment.Right;
                        break;
                    case ("center"):
                        this.HorizontalAlignment = HorizontalAlignment.Center;
                        break;
                    case ("stretch"):
                        this.HorizontalAlignment = HorizontalAlignment.Stretch;
                        break;
                }
            }
        }

        private void SetVerticalAlignment(string vAlignment)
        {
            // Same rules as the horizontal case: the match ignores case, and any other value keeps
            // the current alignment.
            if (!string.IsNullOrEmpty(vAlignment))
            {
                switch (vAlignment.ToLower())
                {
                    case ("top"):
                        this.VerticalAlignment = VerticalAlignment.Top;
                        break;
                    case ("bottom"):
                        this.VerticalAlignment = VerticalAlignment.Bottom;
                        break;
                    case ("center"):
                        this.VerticalAlignment = VerticalAlignment.Center;
                        break;
                    case ("stretch"):
                        this.VerticalAlignment = VerticalAlignment.Stretch;
                        break;
                }
            }
        }

        private  void SetImageSource(string imageSource)
        {
            // Without Device and its Package the image is skipped and an error is logged.
            if (Device == null || Device.Package == null)
            {
                Logger.Error(string.Format("ImageControl::SetImageSource:Failed to set Image Source {0}. Device is Null", imageSource));
                return;
            }
            // The package may return null for a missing resource, which is logged rather than
            // shown.
            using (Stream reader = Device.Package.GetFileStream(imageSource))
            {
                if (reader != null)
                {
                    // The bitmap is loaded in full from the package stream before the using block
                    // closes it.
                    this.Source = BitmapFrame.Create(reader, BitmapCreateOptions.None, BitmapCacheOption.OnLoad);
                    reader.Close();
                }
                else
                {
                    Logger.Error(string.Format("ImageControl::SetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", imageSource));
                }
            }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool disposable)
        {

            if (disposable)
            {
                // Clears the shown image, both definitions and the device and controller
                // references; Logger stays set.
                this.Source = null;
                Definition = null;
                CurrentStateDefinition = null;
                Device = null;
                Controller = null;

            }
        }
        #endregion
    }
}
