/*
 * An ElementHost that, when disposed, unhooks the host's own SizeChanged handler from the hosted
 * WPF child before the base disposal runs.
 */
using System;
using System.Windows;
using System.Windows.Forms.Integration;

namespace DeviceSD1.UI
{
    public class DTMUIElementHost : ElementHost
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                FrameworkElement child = Child as FrameworkElement;
                if (child != null)
                {
                    // Delegates with the same target and method compare equal, so this rebuilt
                    // delegate removes the earlier subscription.
                    SizeChangedEventHandler handler =(SizeChangedEventHandler)Delegate.CreateDelegate(typeof(SizeChangedEventHandler), this, "childFrameworkElement_SizeChanged");
                    child.SizeChanged -= handler;
                }
            }
            base.Dispose(disposing);
        }
    }
}
