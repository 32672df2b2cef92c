/*
 * Hosts widgets, created by name from the device's UI configuration, as items of a WPF items
 * control. Launch builds and activates a widget. RemoveAll clears the items without disposing
 * them, while Dispose disposes each widget before clearing.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using uDPI.Device;
using uDPI.UI;
using uDPI.Widgets;

namespace DeviceSD1.Controls
{
    public class WidgetPlaceHolderControl : ItemsControl, IWidgetLauncher, IDisposable
    {
        public IClientDevice Device
        {
            get;
            set;
        }
        public WidgetPlaceHolderControl()
        {

        }

    public void Launch(string widgetName,string mode)
    {
        // Nothing happens without a Device, or when the name has no WidgetDefinition.
        if(Device!=null)
        {
          WidgetDefinition widgetDefinition = Device.UIConfiguration.GetWidgetDefinition(widgetName) as WidgetDefinition;
          if(widgetDefinition==null)
          {
              return;
          }

          // Only the exact text "Online" selects AdvancedOnline; any other mode, including null,
          // gives AdvancedOffline.
          uDPI.Common.OperationMode operationMode = mode == "Online" ? uDPI.Common.OperationMode.AdvancedOnline : uDPI.Common.OperationMode.AdvancedOffline;

          IWidget widget = Device.ControlFactory.CreateWidget(Device, widgetDefinition, operationMode);


          if(widget!=null)
          {
              // The widget is added before activation, so it is already in the list when it is
              // activated.
              this.Items.Add(widget);
              widget.ActivateWidget();
          }
        }

        }

    public void Remove(string widgetName)
    {

    }

    public void RemoveAll()
    {
        if(this.Items != null)
        {
          this.Items.Clear(); 
        }
    }

    public void Dispose()
    {
    Dispose(true);
    GC.SuppressFinalize(this);
    }

    private void Dispose(bool disposable)
    {
        if(disposable)
        {
            if(this.Items != null)
            {
               // Walks the source collection and disposes every item that is an IWidget, skipping
               // the others, then clears the list.
               System.Collections.IEnumerator enumerator = Items.SourceCollection.GetEnumerator();
               while (enumerator.MoveNext())
                    {
                    IWidget widget = enumerator.Current as IWidget;
                        if (widget != null)
                        {
                        widget.Dispose();
                        widget = null;
                    }
                   }
                this.Items.Clear();
            }
        }
    }

    }
}
