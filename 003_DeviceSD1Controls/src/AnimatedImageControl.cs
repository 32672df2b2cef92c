/*
 * Shows a multi-frame GIF by decoding all of its frames and driving an integer frame index with a
 * repeating animation. The image comes from the device package when GifSource is set, or from a
 * caller's stream through InitializeImage. Either way, any running animation is stopped, the first
 * frame is shown and a new animation runs from frame 0 to the last. Each animated value of
 * FrameIndex passes through its property callback into ChangeFrameIndex, which swaps Source to
 * that frame. Enabled and Visible setters move onto the control's dispatcher thread when they are
 * called from another thread.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Media.Animation;
using uDPI.Log;
using uDPI.Device;
using uDPI.Common;
using uDPI.UI;
using uDPI.Core;
using System.IO;

namespace DeviceSD1.Controls
{
    public class AnimatedImageControl : Image, IControl
    {
        #region Animation Stuff

        /// <summary>
        /// A change of path re-decodes the image and restarts the animation through
        /// GifSourceChanged; the default empty string never triggers the callback.
        /// </summary>
        public static readonly DependencyProperty GifSourceProperty =
            DependencyProperty.Register("GifSource", typeof(string), typeof(AnimatedImageControl), new UIPropertyMetadata(string.Empty, GifSourceChanged));
        /// <summary>
        /// The animation drives this property, and each new value routes through ChangingFrameIndex
        /// to swap the displayed frame.
        /// </summary>
        public static readonly DependencyProperty FrameIndexProperty =
            DependencyProperty.Register("FrameIndex", typeof(int), typeof(AnimatedImageControl), new UIPropertyMetadata(0, ChangingFrameIndex));

        #endregion

        private GifBitmapDecoder _Decoder;
        private Int32Animation _Animation;
        #region IControl Members

        public IDPIContainer Container { get; set; }
        public ILogger Logger { get; set; }
        public ControlDefinition Definition { get; set; }
        public IWidgetController Controller { get; set; }
        public IClientDevice Device { get; set; }

        public bool _Enabled;
        public bool Enabled
        {
            set
            {
                // Dispatcher.Invoke blocks until the UI thread has stored the flag, so it is set
                // before the setter returns.
                if(!this.Dispatcher.CheckAccess())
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
                // The flag is stored at once on the calling thread, while Visibility is applied on
                // the dispatcher thread; false collapses the element so it takes no layout space.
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

        public string GifSource
        {
            get
            {
                return (string)GetValue(GifSourceProperty);
            }
            set
            {
                SetValue(GifSourceProperty, value);
            }
        }

        public int FrameIndex
        {
            get
            {
                return (int)GetValue(FrameIndexProperty);
            }
            set
            {
                SetValue(FrameIndexProperty, value);
            }
        }

        private static void ChangingFrameIndex(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            AnimatedImageControl control = obj as AnimatedImageControl;
            if (control != null)
            {
                control.ChangeFrameIndex((int)ev.NewValue);
            }
        }
        private void ChangeFrameIndex(int index)
        {
            // Before any image is loaded the decoder is null and nothing happens; otherwise the
            // index must lie between 0 and Frames.Count - 1, which the animation range keeps.
            if (_Decoder != null)
                this.Source = _Decoder.Frames[index];
        }
        private static void GifSourceChanged(DependencyObject obj, DependencyPropertyChangedEventArgs ev)
        {
            AnimatedImageControl control = obj as AnimatedImageControl;
            if (control != null)
            {
                control.GifSourceChanged(ev.NewValue.ToString());
            }
        }
        private void GifSourceChanged(string newSource)
        {
            // Passing null to BeginAnimation removes the running animation, so it stops writing
            // old frame indexes while the new decoder is built.
            if (_Animation != null)
            {
                this.BeginAnimation(FrameIndexProperty, null);
            }
            // Device and its Package must be set before GifSource changes; the stream is disposed
            // once the first frame is shown and the animation has started.
            using (Stream ImageStream = this.Device.Package.GetFileStream(newSource))
            {
                _Decoder = new GifBitmapDecoder(ImageStream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.OnLoad);
                if (_Decoder != null)
                {
                    // The image must hold at least one frame, because frame 0 is shown before the
                    // animation starts.
                    this.Source = _Decoder.Frames[0];
                    int FrameCount = _Decoder.Frames.Count;
                    // Duration is 100 ms per frame: whole seconds are FrameCount / 10 and the
                    // remainder becomes milliseconds, so 25 frames give 2 s plus 500 ms, which is
                    // 2.5 s.
                    _Animation = new Int32Animation(0, FrameCount - 1, new Duration(new TimeSpan(0, 0, 0, FrameCount / 10, (int)((((double)FrameCount / 10) - (FrameCount / 10)) * 1000))));
                    if (_Animation != null)
                    {
                        // The animation loops from frame 0 to the last until another load removes
                        // it.
                        _Animation.RepeatBehavior = RepeatBehavior.Forever;
                        this.BeginAnimation(FrameIndexProperty, _Animation);
                    }
                }

            }

        }

        /// <summary>
        /// Same load sequence as a GifSource change, but from a stream the caller supplies and
        /// still owns, since it is not disposed here.
        /// </summary>
        public void InitializeImage(Stream stream)
        {
            if (_Animation != null)
            {
                this.BeginAnimation(FrameIndexProperty, null);
            }
            _Decoder = new GifBitmapDecoder(stream, BitmapCreateOptions.PreservePixelFormat, BitmapCacheOption.Default);
            if (_Decoder != null)
            {
                this.Source = _Decoder.Frames[0];
                int FrameCount = _Decoder.Frames.Count;
                _Animation = new Int32Animation(0, FrameCount - 1, new Duration(new TimeSpan(0, 0, 0, FrameCount / 10, (int)((((double)FrameCount / 10) - (FrameCount / 10)) * 1000))));
                if (_Animation != null)
                {
                    _Animation.RepeatBehavior = RepeatBehavior.Forever;
                    this.BeginAnimation(FrameIndexProperty, _Animation);
                }
            }
        }

        public void Initialize()
        {
        }
       
        #region IDisposable Members

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Drops the device, controller, definition, decoder and animation references; Logger and
        /// Container stay set.
        /// </summary>
        public virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                Device = null;
                Controller = null;
                Definition = null;
                _Decoder = null;
                _Animation = null;

            }
        }
        #endregion
        #endregion
    }
}
