/*
 * Holds a method page, the UI element that displays it, and their definitions, and disposes the
 * page and the view when it is disposed.
 */
using System;

using System.Windows;
using uDPI.UI;
using uDPI.Log;

namespace DeviceSD1.Controls
{
    public class PageNode : IDisposable
    {
        private IMethodPage _Page;
        public IMethodPage Page
        {
            get { return _Page; }
            set { _Page = value; }
        }

        private UIElement _View;
        public UIElement View
        {
            get { return _View; }
            // Every view assigned here is made non-focusable.
            set
            {
                _View = value;
                if (_View != null)
                    _View.Focusable = false;
            }
        }
        public MethodPageDefinition PageDefinition { get; set; }
        public MethodPageLayoutDefinition PageLayoutDefinition { get; set; }

        public void Dispose()
        {
            Dispose(true);
             GC.SuppressFinalize(this);
        }
        /// <summary>
        /// Disposes the page and, when it implements IControl, the view. PageLayoutDefinition is
        /// cleared, while PageDefinition and the View reference are kept.
        /// </summary>
        private void Dispose(bool disposable)
        {
            if (!disposable) return;

            if (_Page != null)
            {
                _Page.Dispose();
                _Page = null;
            }

            if (_View != null)
            {
                IControl control = _View as IControl;
                if (control != null)
                {
                    control.Dispose();
                    control = null;
                }
            }

            PageLayoutDefinition = null;
        }
    }
}
