using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using uDPI.Device;
using uDPI.Log;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Base window to used by all windows
    /// </summary>
    public class WindowControl : Window, IDisposable
    {

        /// <summary>
        /// Gets or sets the _logger.
        /// </summary>
        protected ILogger _Logger;

        /// <summary>
        /// Initializes a new instance of the <see cref="WindowControl"/> class.
        /// </summary>
        /// <param name="device">device</param>
        public WindowControl(IClientDevice device)
        {
            _Logger = device.Logger;

            Application application = Application.Current;

            if (application != null)
            {
                object icon = application.TryFindResource("ApplicationIcon");

                if (icon == null)
                {
                    _Logger.Error("WindowControl :: Application could not find Application Icon");
                }
                else
                {
                    this.Icon = icon as ImageSource;
                }



                if (application.Windows != null && application.Windows.Count > 0)
                {
                    if (application.Windows[0] != this)
                        this.Owner = application.Windows[0];
                }
                else
                {
                    _Logger.Error("WindowControl :: Failed to typecast Application Icon as ImageSource. Icon is Null.");
                }
            }

            ShowInTaskbar = true;
            ResizeMode = ResizeMode.NoResize;
            SizeToContent = SizeToContent.WidthAndHeight;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;


            Loaded += new RoutedEventHandler(WindowLoaded);
            Closing += new System.ComponentModel.CancelEventHandler(WindowClosing);
            Unloaded += new RoutedEventHandler(WindowUnloaded);
            KeyDown += new KeyEventHandler(WindowKeyDown);
            Closed += new EventHandler(WindowClosed);

            Activate();
            Focus();
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes this instance.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.Collect();
            GC.WaitForFullGCComplete();
        }

        /// <summary>
        /// Disposes the specified disposable.
        /// </summary>
        /// <param name="disposable">if set to <c>true</c> [disposable].</param>
        protected virtual void Dispose(bool disposable)
        {
            if (disposable)
            {
                Loaded -= new RoutedEventHandler(WindowLoaded);
                KeyDown -= new KeyEventHandler(WindowKeyDown);
                Closing -= new System.ComponentModel.CancelEventHandler(WindowClosing);
                Closed -= new EventHandler(WindowClosed);
                Unloaded -= new RoutedEventHandler(WindowUnloaded);
            }
        }

        #endregion


        #region Events
        /// <summary>
        /// Defines window loaded event
        /// </summary>
        /// <param name="sender">Source of the window</param>
        /// <param name="e">event arguments</param>
        public virtual void WindowLoaded(object sender, RoutedEventArgs e)
        {

        }

        /// <summary>
        /// Defines window key down event
        /// </summary>
        /// <param name="sender">Source of the window</param>
        /// <param name="e">event arguments</param>
        public virtual void WindowKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Defines window closing event
        /// </summary>
        /// <param name="sender">Source of the window</param>
        /// <param name="e">event arguments</param>
        public virtual void WindowClosing(object sender, CancelEventArgs e)
        {

        }

        /// <summary>
        /// Defines window closed event
        /// </summary>
        /// <param name="sender">Source of the window</param>
        /// <param name="e">event arguments</param> 
        public virtual void WindowClosed(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Defines window unloaded event
        /// </summary>
        /// <param name="sender">Source of the window</param>
        /// <param name="e">event arguments</param>
        public virtual void WindowUnloaded(object sender, RoutedEventArgs e)
        {
            Closing -= new System.ComponentModel.CancelEventHandler(WindowClosing);
            Unloaded -= new RoutedEventHandler(WindowUnloaded);
            Closed -= new EventHandler(WindowClosed);
        }
        #endregion
    }
}
