/*
 * Hosts WPF content in a Windows Forms control; disposing it detaches a size-change handler from
 * the WPF child, then runs the base disposal.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms.Integration;

namespace DeviceSD1.Controls
{
    public class DPIElementHost : ElementHost
    {
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                FrameworkElement childElement = Child as FrameworkElement;
                if (childElement!=null)
                {
                    // A delegate rebuilt for the same method and instance compares equal, so this
                    // removes the existing subscription.
                    childElement.SizeChanged -= (SizeChangedEventHandler)Delegate.CreateDelegate(typeof(SizeChangedEventHandler), 
                        this, "childFrameworkElement_SizeChanged");
                }
            }

            base.Dispose(disposing);
        }
    }
}
