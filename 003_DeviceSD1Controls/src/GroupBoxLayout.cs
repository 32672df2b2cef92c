/*
 * Wraps a single child control in a WPF GroupBox whose header is a localized label from a
 * GroupLayoutDefinition. Initialize draws a gray one-pixel border and builds the header and
 * content through BuildLayout. It then applies width, minimum width, margin, tab navigation and
 * enabled state, and subscribes to the device's language change so the header is re-localized.
 * Device, Controller and Logger must be set before Initialize. Dispose disposes the content
 * control, removes the language subscription and clears the references.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using uDPI.Common;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;
using Layout = System.Windows.Controls.GroupBox;
using Control = uDPI.Common.ControlDefinition;

namespace DeviceSD1.Controls
{
    public class GroupBoxLayout : Layout, IControl, IDisposable
    {
        public ControlDefinition Definition { get; set; } //holds container definition
        public IWidgetController Controller { get; set; } //holds widget controller

        #region IControl
        public IClientDevice Device { get; set; }
        public ILogger Logger { get; set; }

        /// <summary>
        /// Starts false and is not touched by Initialize, which writes IsEnabled directly.
        /// </summary>
        public bool _Enabled = false;
        public bool Enabled
        {
            get { return _Enabled; }
            set
            {
                _Enabled = value;
                //if Dispatcher thread is calling the control then just change the value
                if (!this.Dispatcher.CheckAccess())
                {
                    // Off the UI thread the update is queued at ApplicationIdle priority and this
                    // setter returns without waiting; the queued action reads _Enabled when it
                    // runs.
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        this.IsEnabled = _Enabled;

                    }), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.IsEnabled = _Enabled;
                }
                this.OnPropertyChanged("Enabled");
            }
        }

        public bool _Visible = true;
        public bool Visible
        {
            get { return _Visible; }
            set
            {
                _Visible = value;
                
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.BeginInvoke(new Action(() =>
                    {
                        // Uses this call's captured value, so each queued update applies the value
                        // it was set with.
                        this.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;

                    }), DispatcherPriority.ApplicationIdle);
                }
                else
                {
                    this.Visibility = value ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed;
                }
                this.OnPropertyChanged("Visible");
            }
        }
        #endregion
        #region INotifyPropertyChanged
        protected System.ComponentModel.PropertyChangedEventHandler _PropertyChanged;

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { _PropertyChanged += value; }
            remove { _PropertyChanged -= value; }
        }

        protected void OnPropertyChanged(String info)
        {
            if (_PropertyChanged != null)
                _PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(info));
        }

        #endregion

        public void Initialize()
        {
            // The border is set before any check, so even a group box whose definition fails
            // validation shows the gray frame.
            this.BorderBrush = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Colors.Gray);
            this.BorderThickness = new Thickness(1.0);
            if (Definition == null)
            {
                Logger.Error("GroupBoxLayout::Initialize: Failed to Initialize GroupBox Layout. Definition is null", LogType.FileOnly);
                return;
            }
            GroupLayoutDefinition layout = Definition as GroupLayoutDefinition;
            if (layout == null)
            {
                Logger.Error("GroupBoxLayout::Initialize: Failed to Initialize GroupBox Layout. Unable to typecast Definition to GroupLayoutDefinition", LogType.FileOnly);
                return;
            }
            
            // BuildLayout runs first. If it only logs a failure, the width, margin and language
            // steps below still run.
            BuildLayout(layout);

            // A value of -1 in the definition means keep the element's current value. For example,
            // Width 300 sets 300 pixels, while -1 leaves the existing width as it is.
            this.Width = Definition.Width != -1 ? Definition.Width : this.Width;
            this.MinWidth = Definition.MinWidth != -1 ? Definition.MinWidth : this.MinWidth;
            SetMargin(layout);
            // Local scopes TabIndex ordering to this group box's subtree.
            System.Windows.Input.KeyboardNavigation.SetTabNavigation(this, System.Windows.Input.KeyboardNavigationMode.Local);
            // The handler stays attached to the device's resource provider until Dispose removes
            // it, so the group box keeps receiving language changes until it is disposed.
            Device.ResourceProvider.LanguageChanged += new uDPI.Localization.LanguageChangedDelegate(OnLanguageChanged);
            // Written straight to IsEnabled, bypassing the Enabled property and its notification.
            this.IsEnabled = Definition.Enabled;
        }
        
        private void SetMargin(ControlDefinition ctrlDefinition)
        {
            // Same rule as the grid layout: four comma-separated numbers in left,top,right,bottom
            // order, for example "0,4,0,4". Fewer parts or an unparsable part logs at debug level
            // and leaves the margin as it is.
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                Logger.Debug("GroupBoxLayout::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileOnly);
                return;
            }

            double left, top, right, bottom = 0.0;

            string[] margins = ctrlDefinition.Margin.Split(new[] { "," }, StringSplitOptions.RemoveEmptyEntries);
            if (margins.Count() < 4) {
                Logger.Debug("GroupBoxLayout::SetMargin: Failed to set Margin. Margin definition is invalid", LogType.FileOnly);
                return;
            }

            if (!double.TryParse(margins[0].ToString(), out left)) {
                Logger.Debug(string.Format("GroupBoxLayout::SetMargin: Failed to set Margin. Left margin data {0} is invalid", margins[0]), LogType.FileOnly);
                return;
            }
            
            if (!double.TryParse(margins[1].ToString(), out top)) {
                Logger.Debug(string.Format("GroupBoxLayout::SetMargin: Failed to set Margin. Top margin data {0} is invalid", margins[1]), LogType.FileOnly);
                return;
            }
            
            if (!double.TryParse(margins[2].ToString(), out right)) {
                Logger.Debug(string.Format("GroupBoxLayout::SetMargin: Failed to set Margin. Right margin data {0} is invalid", margins[2]), LogType.FileOnly);
                return;
            }

            if (!double.TryParse(margins[3].ToString(), out bottom)) {
                Logger.Debug(string.Format("GroupBoxLayout::SetMargin: Failed to set Margin. Bottom margin data {0} is invalid", margins[3]), LogType.FileOnly);
                return;
            }
            
            this.Margin = new Thickness(left, top, right, bottom);
        }

        private void OnLanguageChanged(string culture)
        {
            if (Device == null || Device.ResourceProvider == null)
            {
                Logger.Error("GroupBoxLayout::OnResourceProviderLanguageChanged: Failed to Get Resource String. Device object is null", LogType.FileOnly);
                return;
            }

            // On a language change the header becomes the plain localized string, replacing the
            // TextBlock set by BuildLayout; the lookup key is the definition's Label.
            Header = Device.ResourceProvider.GetString(Definition.Label);
        }
        /// <summary>
        /// Populates controls
        /// </summary>
        /// <param name="layout"></param>
        private void BuildLayout(GroupLayoutDefinition layout)
        {
            if (layout == null)
            {
                Logger.Error("GroupBoxLayout::BuildLayout: Failed to build GroupBox Layout. Layout Definition is null", LogType.FileOnly);
                return;
            }

            if (layout.Children == null)
            {
                Logger.Error("GroupBoxLayout::BuildLayout: Failed to build GroupBox Layout. Children control definition is null ", LogType.FileOnly);
                return;
            }

            if (Device == null || Device.ControlFactory == null || Controller == null)
            {
                Logger.Error("GroupBoxLayout::BuildLayout: Failed to build GroupBox Layout. Device or ControlFactory or Controller object is null", LogType.FileOnly);
                return;
            }
            //Set Group box Label as Header
            if (!string.IsNullOrEmpty(layout.Label))
            {
                TextBlock headerObject = new TextBlock()
                {
                    Text = Device.ResourceProvider.GetString(layout.Label)
                };
                this.Header = headerObject;
            }

            // Only the first child definition is used, because a group box holds a single content
            // element; any further children are ignored.
            var containerDefinition = layout.Children.FirstOrDefault() as ControlDefinition;
            if (containerDefinition == null)
            {
                Logger.Error("GroupBoxLayout::BuildLayout: Failed to build GroupBox Layout. Children control definition is null", LogType.FileOnly);
                return;
            }

            // The factory result is taken as any object and assigned directly as Content, without
            // the UIElement check the grid layout makes.
            var ctrl = Device.ControlFactory.CreateControl(Controller, containerDefinition);
            if (ctrl == null)
            {
                Logger.Error(string.Format("GroupBoxLayout::BuildLayout: Failed to build GroupBox Layout. Failed to create control for the definition {0} ", containerDefinition.Name), LogType.FileOnly);
                return;
            }
            this.Content = ctrl;
        }
        #region IDisposable
        /// <summary>
        /// Dispose
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
        }

        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Only content that implements IControl is disposed; other content is left as it
                // is.
                if (this.Content != null)
                {
                    var disposablectrl = this.Content as IControl;
                    if (disposablectrl != null)
                    {
                        disposablectrl.Dispose();
                        disposablectrl = null;
                    }
                }
                if (Device != null && Device.ResourceProvider != null)
                {
                    // A new delegate over the same method and instance compares equal to the one
                    // added in Initialize, so this removes that subscription.
                    Device.ResourceProvider.LanguageChanged -= new uDPI.Localization.LanguageChangedDelegate(OnLanguageChanged);
                    // Device is cleared only inside this branch, so it stays set if it has no
                    // resource provider.
                    Device = null;
                }
                // With disposable false, none of these references are released.
                Header = null;
                Controller = null;
                Definition = null;
            }

        }

        #endregion
    }
}
