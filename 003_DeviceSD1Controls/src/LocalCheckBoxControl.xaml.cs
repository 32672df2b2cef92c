/*
 * A WPF checkbox control that binds to a device data item and keeps the checkbox, the item's
 * values and an out-of-sync marker consistent. Initialize must run first: it resolves DataItem
 * through the controller, makes it the DataContext and subscribes to language changes. Every
 * Checked or Unchecked change, whether from a user click, a click on the label or a programmatic
 * setter, goes through OnDataChanged. OnDataChanged either compares the user's value with the
 * device value and highlights a difference, or writes the value to the device. Public setters
 * marshal onto the UI thread before touching controls or the item, and Dispose removes the
 * handlers attached here.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using uDPI.Device;
using System.ComponentModel;
using uDPI.Common;
using System.Windows.Threading;
using uDPI.Localization;
using uDPI.UI;
using uDPI.Configuration;
using uDPI.Exceptions;
using uDPI.Delegates;
using uDPI.DataTypes;
using uDPI.Core;
using uDPI.DataTypes.DataValues;
using uDPI.Util;

namespace DeviceSD1.Controls
{
    public partial class LocalCheckBoxControl : DataControl
    {
        #region Attributes

        /// <summary>
        /// Backing field for Source; Initialize fills it from DataItem.Source.
        /// </summary>
        private ImageSource _Source;

        #endregion

        #region Properties




        /// <summary>
        /// Works through the grid rather than the checkbox, so enabling or disabling affects the
        /// checkbox and the label together.
        /// </summary>
        public override bool Enabled
        {
            get
            {
                return CheckBoxGrid.IsEnabled;
            }

            set
            {
                // The setter uses a synchronous Invoke, so the new state is already applied when
                // the setter returns on a background thread.
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(() => { CheckBoxGrid.IsEnabled = value; });
                }
                else
                {
                    CheckBoxGrid.IsEnabled = value;
                }
            }
        }


        public ImageSource Source
        {
            get
            {
                return _Source;
            }

            set
            { 
                _Source = value;

                // Raises PropertyChanged so anything bound to Source picks up the new image.
                OnPropertyChanged("Source");
            }
        }

        #endregion

        /// <summary>
        /// Constructor.
        /// </summary>

        public LocalCheckBoxControl()
        {
            InitializeComponent();
            CheckBoxText.Checked += new RoutedEventHandler(OnChecked);
            CheckBoxText.Unchecked += new RoutedEventHandler(OnUnChecked);
            // Lets a click on the label text toggle the checkbox; the resulting Checked or
            // Unchecked event then runs OnDataChanged like a direct click.
            txtblock.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }

        private void OnPreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (CheckBoxText.IsEnabled)
            {
                // IsChecked is nullable, and null is treated as false here, so an indeterminate
                // box becomes checked on click.
                CheckBoxText.IsChecked = !(CheckBoxText.IsChecked == true);
            }
        }

        /// <summary>
        /// Sets the checkbox from code and marks the definition as default when value is true.
        /// Changing IsChecked raises Checked or Unchecked synchronously, but only if the state
        /// really changes. OnDataChanged therefore runs before DataItem.Checked and Value are
        /// assigned below.
        /// </summary>
        public void CheckBoxChecked(bool value)
        {
            if(this.Definition == null || DataItem == null)
            {
                _Log.Error("CheckBox:: CheckBoxChecked : Check Box Checked event failed. Definition or DataItem is Null");
                return;
            }
            if (Dispatcher.CheckAccess())
            {
                // Order matters: IsDefault is set before IsChecked because OnDataChanged reads it
                // during the IsChecked change. With IsDefault true it takes the device-write
                // branch instead of the compare branch.
                if (value)
                {
                    Definition.IsDefault = true;
                    (this.CheckBoxText).IsChecked = true;
                }
                else
                {
                    Definition.IsDefault = false;
                    (this.CheckBoxText).IsChecked = false;
                }
                this.DataItem.Checked = value;
                this.DataItem.Value = value;
            }
            else
            {
                // Off the UI thread, the method calls itself again through a synchronous Invoke,
                // so the checks and updates all run on the dispatcher thread.
                Dispatcher.Invoke(() =>
                {
                    this.CheckBoxChecked(value);
                });
            }
        }

        /// <summary>
        /// Returns the checkbox state, marshalling synchronously to the UI thread so the value can
        /// be handed back to a background caller.
        /// </summary>
        public bool IsChecked()
        {
            if (Dispatcher.CheckAccess())
            {
                return ((bool)(this.CheckBoxText).IsChecked);
            }
            else
            {
                return Dispatcher.Invoke(() => this.IsChecked());
            }
        }

        /// <summary>
        /// Puts the checkbox, Checked, Value and DeviceValue in agreement, so the item reads as in
        /// sync with the device. Items whose Value or DeviceValue is still null are rejected.
        /// </summary>
        public void SetDataItemChecked(bool value)
        {
            if(DataItem == null || DataItem.Value == null || DataItem.DeviceValue == null)
            {
                _Log.Error("CheckBox:: SetDataItemChecked : Failed to set DataItem checked. DataItem is Null");
                return;
            }
            // The IsChecked assignment fires OnDataChanged while Value and DeviceValue still hold
            // their previous contents. Its comparison therefore sees the old values, and the two
            // assignments below then overwrite them.
            if (Dispatcher.CheckAccess())
            {
                (CheckBoxText).IsChecked = (DataItem.Checked = value);
                DataItem.Value = value;
                DataItem.DeviceValue = value;
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                  this.SetDataItemChecked(value);
                });
            }
        }
        /// <summary>
        /// Unlike Enabled, this disables only the checkbox and not the label. The label click
        /// handler checks CheckBoxText.IsEnabled, so label toggling is blocked as well.
        /// </summary>
        public void SetDataItemEnabled(bool value)
        {
            if(this.DataItem == null)
            {
                _Log.Error("CheckBox:: SetDataItemChecked : Failed to set DataItem. DataItem is Null");
                return;
            }
            if (Dispatcher.CheckAccess())
            {
                this.CheckBoxText.IsEnabled = value;
                this.DataItem.Enabled = value;
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    this.SetDataItemEnabled(value);
                });
            }
        }
        /// <summary>
        /// Clears the yellow highlight that OnDataChanged sets for an out-of-sync value and resets
        /// the item's status to Unknown.
        /// </summary>
        public void SetBackgroundempty()
        {
            if (Dispatcher.CheckAccess())
            {
                this.txtblock.Background = null;
                this.DataItem.Status = IOStatus.Unknown;
            }
            else
            {
                Dispatcher.Invoke(() =>
                {
                    this.SetBackgroundempty();
                });
            }
        }

        #region Event Handlers



        /// <summary>
        /// Unchecking and checking both call OnDataChanged with result false, so each change is
        /// stored as a user value.
        /// </summary>
        void OnUnChecked(object sender, RoutedEventArgs e)
        {
            this.OnDataChanged();
        }

        void OnChecked(object sender, RoutedEventArgs e)
        {
            OnDataChanged();
        }

        #endregion

        #region Method Overrides

        /// <summary>
        /// Returns early, after logging, if the device, the controller or the definition is not
        /// ready. In that case DataItem and the label stay unset.
        /// </summary>
        public override void Initialize()
        {
            if(Device == null || Device.Package == null || Device.ResourceProvider == null)
            {
                _Log.Error("CheckBox:: Initialize : Failed to initialize. Device is Null");
                return;
            }
            if(Controller == null || Controller.ResourceProvider == null || Definition == null)
            {
                _Log.Error("CheckBox:: Initialize : Failed to initialize. Controller or Definition is Null");
                return;
            }
            // The resolved item becomes the DataContext as well; OnDataChanged later reads the
            // item back from DataContext.
            this.DataItem = Controller.GetOrCreateBindableDataItem(this.Definition.DataItem) as DataItem;
            this.DataContext = DataItem;
            this.Source = DataItem.Source;
            StatusImage.ToolTip = DataItem.StatusToolTip;
            // The label text comes from the control definition's label key when one is present,
            // otherwise from the data item definition's label. Both keys are looked up through the
            // device resource provider.
            if (!string.IsNullOrEmpty(this.Definition.Label))
            {
                this.txtblock.Text = this.Device.ResourceProvider.GetString(this.Definition.Label);
            }
            else if(this.DataItem.Definition != null)
            {
                this.txtblock.Text = this.Device.ResourceProvider.GetString(this.DataItem.Definition.Label);
            }
            // Each control starts with Unknown status until a change is compared or written.
            this.DataItem.Status = IOStatus.Unknown;
            // Dispose removes this subscription.
            Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
        }

        /// <summary>
        /// Looks up only Definition.Label again; the culture argument appears only in the log
        /// message.
        /// </summary>
        private void OnLanguageChanged(string culture)
        {
            if (Device == null || Device.ResourceProvider == null || this.Definition == null)
            {
                _Log.Error(string.Format("CheckBox:: ResourceProviderLanguageChanged : Failed to get string {0} from resource provider. Device or Definition is Null", culture));
                return;
            }
            txtblock.Text = Device.ResourceProvider.GetString(this.Definition.Label);
        }

        protected override void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // BeginInvoke queues the handler on the UI thread asynchronously, so a property change
            // raised on another thread does not wait for the UI.
            this.Dispatcher.BeginInvoke(new PropertyChangedEventHandler(OnProcessPropertyChanged), sender, e);
        }

        private void OnProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }

        /// <summary>
        /// Handles every checkbox change. With result false, the checked state is first stored as
        /// the user value. If AutoWrite is off and the definition is not default, the method
        /// compares the device value with the item value and marks the item hot and highlighted
        /// when they differ. Otherwise it writes the item value to the device and clears the hot
        /// state once the write succeeds.
        /// </summary>
        public void OnDataChanged(bool result = false)
        {
            DataItem bindableDataItem = this.DataContext as DataItem;
            if (bindableDataItem == null)
            {
                _Log.Error("CheckBox:: OnDataChanged : Failed to typecast DataContext as DataItem. DataItem is Null");
                return;
            }
            if(!result)
            {
                bindableDataItem.SetUserValue(CheckBoxText.IsChecked.Value);
            }
            bindableDataItem.Checked = CheckBoxText.IsChecked.Value;

            CheckBoxDefinition checkBoxDefinition = this.Definition as CheckBoxDefinition;
            if (checkBoxDefinition == null)
            {
                _Log.Error(string.Format("CheckBox:: OnDataChanged : Failed to typecast Control definition {0} to CheckBox Definition. CheckBox Definition is Null", this.Definition));
                return;
            }

            if (!checkBoxDefinition.AutoWrite && !this.Definition.IsDefault)
            {
                
                // bool.TryParse sets its out argument to false on failure, so these starting
                // values do not survive parsing. An unparsable value on either side counts as
                // false.
                bool currentDeviceValue = false;
                bool currentValue = true;
                string deviceValue = string.Empty;
                string dataValue = string.Empty;

                // An item with no device value yet is compared as if the device held false.
                if (DataItem.DeviceValue == null) 
                {
                    DataItem.DeviceValue = false;
                } 
               
                // Numeric flags are normalised to bool strings: DeviceValue 1 becomes "true", and
                // 0 becomes "false". Other text passes through unchanged for bool.TryParse, which
                // accepts "True" or "false" regardless of case.
                if (DataItem?.DeviceValue?.ToString() == "1" || DataItem?.DeviceValue?.ToString() == "0")
                    deviceValue = DataItem.DeviceValue?.ToString() == "1" ? "true" : "false";
                else
                    deviceValue = DataItem?.DeviceValue?.ToString();
                
                if (DataItem?.Value?.ToString() == "1" || DataItem?.Value?.ToString() == "0")
                    dataValue = DataItem.Value?.ToString() == "1" ? "true" : "false";
                else
                    dataValue = DataItem?.Value?.ToString();
                if(!bool.TryParse(deviceValue, out currentDeviceValue))
                {
                    _Log.Debug(string.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", DataItem.DeviceValue));
                }
                if (!bool.TryParse(dataValue, out currentValue))
                {
                    _Log.Debug(string.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", DataItem.Value));
                }

                if (this.Device == null)
                {
                    _Log.Error(string.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. Device is Null", this.Definition));
                    return;
                }
                 // Example: DeviceValue "0" parses to false and Value true parses to true. They
                 // differ, so the item becomes hot, the label turns yellow and Status becomes
                 // OutofSync.
                 if (!(currentDeviceValue == currentValue))
                {
                    this.DataItem.IsHot = true;
                    bindableDataItem.IsHot = true;

                    this.txtblock.Background = new SolidColorBrush(Colors.Yellow);

                    DataItem.Status = IOStatus.OutofSync;
                    StatusImage.Visibility = Visibility.Visible;
                    StatusImage.ToolTip = "Value Changed";
                }
                else
                {
                    // When the values match, items stored as "Dynamic" whose control definition is
                    // dynamic get the Deterministic status and a visible "Dynamic Value" tooltip.
                    // All other items are simply cleared.
                    if(this.DataItem.Definition.StorageType == "Dynamic" && this.Definition.IsDynamic)
                    {
                        this.DataItem.IsHot = false;
                        bindableDataItem.IsHot = false;
                        this.txtblock.Background = null;

                        DataItem.Status = IOStatus.Deterministic;
                        StatusImage.Visibility = Visibility.Visible;
                        StatusImage.ToolTip = "Dynamic Value";
                    }
                    else
                    {
                        this.DataItem.IsHot = false;
                        bindableDataItem.IsHot = false;
                        this.txtblock.Background = null;

                        // Within this branch the condition is already false, so Status becomes
                        // Unknown.
                        DataItem.Status = (this.DataItem.Definition.StorageType == "Dynamic" && this.Definition.IsDynamic) ? IOStatus.Deterministic : IOStatus.Unknown;
                    }
                }
            }
            else
            {
                if (this.Device == null || this.DataItem == null)
                {
                    _Log.Error("CheckBox:: OnDataChanged : Process Property changed failed. Device or DataItem is Null");
                    return;
                }

                // The write uses the mode of the controller's widget at normal priority.
                OperationContext writingContext = new OperationContext()
                {
                    OperationMode = this.Controller.Widget.Mode,
                    Priority = Priorities.Normal
                };
                DpiList<WriteSpecifier> writeCommands = new DpiList<WriteSpecifier>();
                {
                    // Converts DataItem.Value to the definition's data type. If the conversion
                    // yields null, the method returns without writing and the hot state is left as
                    // it was.
                    DataValue dataValue = DataValue.GetDataValue(DPIUtility.GetDataType(this.DataItem.Definition.DataType), this.DataItem.Value);
                    if(dataValue == null)
                    {
                        return;
                    }
                    writeCommands.Add(new WriteSpecifier(this.DataItem.Definition.Name, dataValue));
                }
                // The callback ignores a null response. Any result with a bad status leaves the
                // item hot and is only logged.
                this.Device.Write(writingContext, writeCommands, (DpiList<WriteResult> writeResponse) =>
                {
                    if (writeResponse == null)
                    {
                        return;
                    }
                    // Only when no result is bad is the item cleared back to not hot, no highlight
                    // and Unknown status.
                    WriteResult writeResult = writeResponse.Find(W => W.IsStatusBad());
                    if (writeResult == null)
                    {
                        this.DataItem.IsHot = false;
                        bindableDataItem.IsHot = false;
                        this.txtblock.Background = null;
                        this.DataItem.Status = IOStatus.Unknown;
                    }
                    else
                    {
                        _Log.Error(string.Format("CheckBox:: OnDataChanged : DataItem {0} not able to write. Status Code is Bad", DataItem.Name));
                    }
                }, null, null);

            }
        }

        /// <summary>
        /// Unsubscribes the handlers attached in the constructor and in Initialize. New delegates
        /// built from the same instance and method compare equal, so these removals match the
        /// original subscriptions.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                CheckBoxText.Checked -= new RoutedEventHandler(OnChecked);
                CheckBoxText.Unchecked -= new RoutedEventHandler(OnUnChecked);
                txtblock.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;

                if (Device != null && Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }
                if (this.DataItem != null)
                {
                    // Removing a delegate that was never added to the event has no effect.
                    this.DataItem.PropertyChanged -= new PropertyChangedEventHandler(this.OnDataItemPropertyChanged);
                }
                if (CheckBoxGrid != null)
                {
                    // Each element's Name is read for UnregisterName before its field is set to
                    // null. The grid is unregistered only after its children.
                    CheckBoxGrid.Children.Remove(StatusImage);
                    this.UnregisterName(StatusImage.Name);
                    StatusImage = null;

                    CheckBoxGrid.Children.Remove(CheckBoxText);
                    this.UnregisterName(CheckBoxText.Name);
                    CheckBoxText = null;

                    this.UnregisterName(CheckBoxGrid.Name);
                    CheckBoxGrid = null;
                }
                this.Definition = null;
                this.Controller = null;
            }
            // The base class disposal runs after this control's own cleanup.
            base.Dispose(disposable);
        }
        
        #endregion
    }
}
