/*
 * Binds a WPF checkbox, a label text block and a status image to one device data item, and keeps
 * the checkbox, the item's Checked and Value, and the device value in step. Initialize must run
 * first: it gets or creates the bindable item from the controller and makes it the DataContext. It
 * also loads the localized label and subscribes to the item's PropertyChanged and the resource
 * provider's LanguageChanged. Checked and Unchecked route through OnDataChanged, which either
 * highlights the label in yellow when the UI value differs from the device value, or writes the
 * value to the device and clears the highlight when the write succeeds. Item changes are
 * marshalled to the UI thread before they touch the checkbox, and Dispose removes every handler
 * added here.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Media;

namespace DeviceSD1.Controls {
    /// <summary>
    /// Interaction logic for CheckBoxControl.xaml
    /// </summary>
    public partial class CheckBox : DataControl {
        /// <summary>
        /// Status image source, copied from the data item in Initialize; the setter raises
        /// OnPropertyChanged so bindings to Source refresh.
        /// </summary>
        private ImageSource _Source;

        /// <summary>
        /// Gets or sets the image source
        /// </summary>
        public ImageSource Source
        {
            get { return _Source; }
            set { _Source = value; OnPropertyChanged("Source"); }
        }

        /// <summary>
        /// Gets or sets enabled 
        /// </summary>
        public override bool Enabled
        {
            get
            {
                // Reads and writes the StackPanel's IsEnabled, which WPF passes down to the image,
                // checkbox and text block together.
                return CheckBoxGrid.IsEnabled;
            }
            set
            {
                //Set Isenabled value in UI thread
                if (!this.Dispatcher.CheckAccess())
                {
                    // A call from another thread is run synchronously on the UI thread, and the
                    // return keeps this thread from touching the element, which WPF would reject.
                    this.Dispatcher.Invoke(new Action(() =>
                    {
                        CheckBoxGrid.IsEnabled = value;
                    }));
                    return;
                }

                CheckBoxGrid.IsEnabled = value; 
            } 
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="CheckBox"/> class.
        /// </summary>
        public CheckBox()
        {
            InitializeComponent();
            // Setting IsChecked in code also raises these events when the state actually flips, so
            // CheckBoxChecked, SetDataItemChecked and OnProcessPropertyChanged can all end up
            // running OnDataChanged.
            CheckBoxText.Checked += OnChecked;
            CheckBoxText.Unchecked += OnUnChecked; 
            // The label is a separate element beside the checkbox rather than its content, so
            // clicks on the text are forwarded here to toggle the box.
            txtblock.PreviewMouseLeftButtonDown += OnPreviewMouseLeftButtonDown;
        }

        void OnPreviewMouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Only an enabled checkbox toggles; a null IsChecked compares unequal to true, so a
            // click on it sets it to true.
            if (CheckBoxText.IsEnabled == true)
                CheckBoxText.IsChecked = CheckBoxText.IsChecked != true;
            return;            
        }

        /// <summary>
        /// update the device when checkbox is checked
        /// </summary>
        /// <param name="value"></param>
        public void CheckBoxChecked(bool value)
        {
            // Sets Definition.IsDefault along with the box, and that flag decides the branch in
            // OnDataChanged: with IsDefault true the device comparison is skipped and the value
            // goes to the write path.
            if (Definition == null || DataItem == null)
            {
                _Log.Error("CheckBox:: CheckBoxChecked : Check Box Checked event failed. Definition or DataItem is Null");
                return;
            }
            //Updates the UI thread
            if (this.Dispatcher.CheckAccess())
            {
                if (value)
                {
                    Definition.IsDefault = true;
                    // Setting IsChecked raises Checked or Unchecked synchronously when the state
                    // changes, so OnDataChanged runs before DataItem.Checked and Value are
                    // assigned below.
                    CheckBoxText.IsChecked = true;
                }
                else
                {
                    Definition.IsDefault = false;
                    CheckBoxText.IsChecked = false;
                }
                DataItem.Checked = value;
                DataItem.Value = value;
                return;
            }

            // Off the UI thread the method calls itself again through a synchronous Invoke, so the
            // null checks and the update run on the UI thread.
            this.Dispatcher.Invoke(new Action(() =>
            {
                CheckBoxChecked(value);
            }));
        }

        /// <summary>
        /// Checks if the value enterd or not
        /// </summary>
        /// <returns></returns>
        public bool IsChecked()
        {
            //Set the value in the UI thread
            if (this.Dispatcher.CheckAccess())
            {
                // The checkbox must be in a definite state here, because Value on a null IsChecked
                // throws InvalidOperationException.
                return CheckBoxText.IsChecked.Value;
            }

            return this.Dispatcher.Invoke(() => IsChecked());
        }

        /// <summary>
        /// Sets the dataitem checked status.
        /// </summary>
        /// <param name="value"></param>
        public void SetDataItemChecked(bool value)
        {
            // Unlike CheckBoxChecked, this also needs Value and DeviceValue to be set already.
            if (DataItem == null || DataItem.Value == null || DataItem.DeviceValue == null)
            {
                _Log.Error("CheckBox:: SetDataItemChecked : Failed to set DataItem checked. DataItem is Null");
                return;
            }

            //Set the value in the UI thread
            if (this.Dispatcher.CheckAccess())
            {
                // The chained assignment sets DataItem.Checked first and then the checkbox, whose
                // Checked or Unchecked handler runs before Value and DeviceValue get the same flag
                // on the next lines.
                CheckBoxText.IsChecked = DataItem.Checked = value;
                DataItem.Value = value;
                DataItem.DeviceValue = value;
                return;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                SetDataItemChecked(value);
            }));
        }

        /// <summary>
        /// Sets the dataitem enabled.
        /// </summary>
        /// <param name="value"></param>
        public void SetDataItemEnabled(bool value)
        {
            if (DataItem == null)
            {
                _Log.Error("CheckBox:: SetDataItemChecked : Failed to set DataItem. DataItem is Null");
                return;
            }
            
             //Set the value in the UI thread
            if (this.Dispatcher.CheckAccess())
            {
                // Only the checkbox itself is affected here, not the text or image as with
                // Enabled, and the state is also recorded on the item.
                CheckBoxText.IsEnabled = value;
                DataItem.Enabled = value;
                return;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                SetDataItemEnabled(value);
            }));
        }

        /// <summary>
        /// To set bacground as empty
        /// </summary>
        public void SetBackgroundempty()
        {
            //Set the value in the UI thread
            if (this.Dispatcher.CheckAccess())
            {
                // Relies on Initialize having set DataItem; clears the yellow highlight and resets
                // the status left by an earlier change.
                txtblock.Background = null;
                DataItem.Status = uDPI.Common.IOStatus.NoError; //..Reset the previous status
                return;
            }

            this.Dispatcher.Invoke(new Action(() =>
            {
                SetBackgroundempty();
            }));
        }

        /// <summary>
        /// Handles the Unchecked event of the CheckBoxText control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnUnChecked(object sender, RoutedEventArgs e)
        {
            // The tooltip is refreshed from the item after OnDataChanged may have changed the
            // item's status.
            OnDataChanged();
            StatusImage.ToolTip = DataItem.StatusToolTip;
        }

        /// <summary>
        /// Handles the Checked event of the CheckBoxText control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private void OnChecked(object sender, RoutedEventArgs e)
        {
            // Same steps as OnUnChecked, so checking and unchecking are handled alike.
            OnDataChanged();
            StatusImage.ToolTip = DataItem.StatusToolTip;
        }

        /// <summary>
        /// Initializes the controller, definition, checkbox status and whether the check box is enabled etc
        /// </summary>
        public override void Initialize()
        {
            // On any missing dependency Initialize returns before DataItem is assigned, and later
            // calls that need the item log an error and return.
            if (Device == null || Device.Package == null || Device.ResourceProvider == null)
            {
                _Log.Error("CheckBox:: Initialize : Failed to initialize. Device is Null");
                return;
            }

            if (Controller == null || Controller.ResourceProvider == null || Definition == null)
            {
                _Log.Error("CheckBox:: Initialize : Failed to initialize. Controller or Definition is Null");
                return;
            }

            //Create a new object
            DataItem = Controller.GetOrCreateBindableDataItem(Definition.DataItem) as DataItem;
            // OnDataChanged reads the item back from DataContext, so DataContext must hold the
            // same object as DataItem.
            this.DataContext = DataItem;

            //White imageget to black
            DataItem.Status = uDPI.Common.IOStatus.Pending;
            Source = DataItem.Source;
            StatusImage.ToolTip = DataItem.StatusToolTip;

            //Read valuelabel in resource file and set control text

            //Read Device Definitions xml and read the label to this class
            if (!string.IsNullOrEmpty(Definition.Label))
            {
                // The control definition's label key wins, and the data item definition's label is
                // the fallback; OnLanguageChanged re-reads the same key.
                txtblock.Text = Device.ResourceProvider.GetString(Definition.Label);
            }
            else if (DataItem.Definition != null)
            {
                txtblock.Text = Device.ResourceProvider.GetString(DataItem.Definition.Label);
            }

            //Whether enabled or not
            CheckBoxText.IsEnabled = Definition.Enabled;
            //By default whether the value is true or false
            CheckBoxText.IsChecked = Definition.IsDefault ? true : CheckBoxText.IsChecked;

            //set a width to the check box
            if (Definition.Width != -1)
            {
                // A width of -1 leaves the layout width unchanged; any other value is applied to
                // both the control and the text block.
                Width = Definition.Width;
                txtblock.Width = Definition.Width;
            }

            //Set the tooltip based on the dataattribute
            var checkBoxDefinition = Definition as CheckBoxDefinition;
            // SetToolTip runs for every definition, but margins are applied only when the
            // definition is a CheckBoxDefinition.
            SetToolTip();
            if (checkBoxDefinition != null)
            {
                SetMargin(checkBoxDefinition);
            }
            //Property changed events corresponds to status and the data
            DataItem.PropertyChanged += OnDataItemPropertyChanged;

            //Visibility
            CheckBoxText.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
            // All three children follow Definition.Visible; Collapsed removes them from layout
            // rather than just hiding them.
            txtblock.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;
            StatusImage.Visibility = Definition.Visible ? Visibility.Visible : Visibility.Collapsed;


            //Whether the usercontrol is enabled or not
            if (!string.IsNullOrEmpty(Definition.EnableIf) && !Device.IsFeatureSetMatch(Definition.EnableIf))
            {
                // This runs after Definition.Enabled was applied, so a device whose feature set
                // does not match EnableIf disables the checkbox, text and whole control whatever
                // the definition says.
                CheckBoxText.IsEnabled = txtblock.IsEnabled = IsEnabled = false;
            }

            // Removed again in Dispose, so the resource provider holds no reference to this
            // control after disposal.
            Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
            this.DataContext = this.DataItem;
        }

        /// <summary>
        /// Set the text based on change in the language
        /// </summary>
        /// <param name="culture">Culture type</param>
        private void OnLanguageChanged(string culture)
        {
            if (Device == null || Device.ResourceProvider == null || Definition == null)
            {
                _Log.Error(String.Format("CheckBox:: ResourceProviderLanguageChanged : Failed to get string {0} from resource provider. Device or Definition is Null", culture));
                return;
            }

            // The label key Initialize chose is looked up again in the new language.
            txtblock.Text = Device.ResourceProvider.GetString(!string.IsNullOrEmpty(Definition.Label) || DataItem?.Definition == null ? Definition.Label : DataItem.Definition.Label);
        }

        /// <summary>
        ///  RaisesProperty Changed events
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">property Changed event args</param>
        protected override void OnDataItemPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //Invoke data changed event in the UI thread to update the UI
            Dispatcher.BeginInvoke(new PropertyChangedEventHandler(OnProcessPropertyChanged), new object[] { sender, e });
        }

        /// <summary>
        /// Required in case of dispatcher.
        /// A property changed has been raised for one of the properties in the data item. 
        /// This can be a status change or a value change and should therefore try to update the display items accordingly.
        /// </summary>
        /// <param name="sender">Object</param>
        /// <param name="e">property Changed event args</param>
        private void OnProcessPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // The sender must be a DataItem, but the value checks below read the DataItem
            // property.
            var data = sender as DataItem;
            if (data == null)
            {
                _Log.Error("CheckBox:: ProcessPropertyChanged : Failed to typecast sender as DataItem. DataItem is Null");
                return;
            }
            // Value changes coming from the item are mirrored into Checked and the checkbox.
            if (e.PropertyName == "Value")
            {
                if (DataItem.Value == null)
                {
                    _Log.Error("CheckBox:: ProcessPropertyChanged : Process Property changed failed. DataItem value is Null");
                    return;
                }

                // The starting value does not matter, because TryParse always overwrites it and
                // yields false when parsing fails.
                bool value = true;
                string datavalueToCast = string.Empty;
                // Example: "1" becomes "true" and checks the box, "0" becomes "false", and "True"
                // parses as is, while "2" fails TryParse and leaves the box unchecked.
                if ((DataItem.Value.ToString() == "1") || (DataItem.Value.ToString() == "0"))
                {
                    datavalueToCast = (DataItem.Value.ToString() == "1") ? "true" : "false";
                }
                else
                {
                    datavalueToCast = DataItem.Value.ToString();
                }

                if (!bool.TryParse(datavalueToCast, out value))
                {
                    _Log.Debug(String.Format("CheckBox:: ProcessPropertyChanged :Failed to get converted value. Value {0} is not able to convert to bool type", DataItem.Value));
                }

                DataItem.Checked = value;
                CheckBoxText.IsChecked = DataItem.Checked;
                // For a false value, OnDataChanged also runs here with result true, which skips
                // SetUserValue, so the comparison and highlight are recomputed even when the box
                // was already clear.
                if (!value)
                {
                    OnDataChanged(true);
                }
                
            }

            // IsHot marks a value changed in the UI but not yet on the device, shown by the yellow
            // label.
            if (e.PropertyName == "IsHot")
            {
                // Visibility follows the sender item whenever its hot state changes.
                Visible = data.Visible;

                if (!DataItem.IsHot)
                {
                    // SetBackgroundempty also resets the item status to NoError.
                    SetBackgroundempty();
                    return;
                }

                // A hot item gets the same yellow background that OnDataChanged applies when UI
                // and device values differ.
                txtblock.Background = new System.Windows.Media.SolidColorBrush(Colors.Yellow);
            }
        }

        /// <summary>
        /// //Data changed event , updates the properties, status and value Enabled 
        /// </summary>
        private void OnDataChanged(bool result = false)
        {
            // Initialize assigns DataContext and DataItem the same item, so the paired IsHot
            // assignments below normally set one object.
            DataItem bindableDataItem = this.DataContext as DataItem;
            if (bindableDataItem == null)
            {
                _Log.Error("CheckBox:: OnDataChanged : Failed to typecast DataContext as DataItem. DataItem is Null");
                return;
            }

            // result is true only when called from OnProcessPropertyChanged for an item-side
            // value, so that value is not passed back through SetUserValue.
            if (!result)
            {
                bindableDataItem.SetUserValue(CheckBoxText.IsChecked.Value);
            }

            bindableDataItem.Checked = CheckBoxText.IsChecked.Value;
            
            // Only a CheckBoxDefinition carries AutoWrite, so any other definition stops here
            // after Checked is updated.
            var checkBoxDefinition = Definition as CheckBoxDefinition;

            if (checkBoxDefinition == null)
            {
                _Log.Error(String.Format("CheckBox:: OnDataChanged : Failed to typecast Control definition {0} to CheckBox Definition. CheckBox Definition is Null", Definition));
                return;
            }

            //If autowrite is false turn red background if a change is made to UI
            if (checkBoxDefinition.AutoWrite == false && Definition.IsDefault==false)
            {
                // Without auto-write and with IsDefault false, nothing is sent: the device and UI
                // values are compared and the label is highlighted when they differ. A true
                // IsDefault skips this branch even without auto-write and falls through to the
                // device write below.
                bool devicevalue = false, value = true;
                string devvalueToCast = string.Empty;
                string valueToCast = string.Empty;

                if (DataItem == null || DataItem.DeviceValue == null)
                {
                    _Log.Error(String.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. DataItem is Null", Definition));
                    return;
                }

                //Data value to bool conversion
                if ((DataItem.DeviceValue.ToString() == "1") || (DataItem.DeviceValue.ToString() == "0"))
                {
                    // Same mapping as for item changes: "1" maps to "true", "0" to "false", and
                    // other text passes through to TryParse, which gives false when it cannot
                    // parse.
                    devvalueToCast = (DataItem.DeviceValue.ToString() == "1") ? "true" : "false";
                }
                else 
                {
                    devvalueToCast = DataItem.DeviceValue.ToString();
                }

                if ((DataItem.Value.ToString() == "1") || (DataItem.Value.ToString() == "0"))
                {
                    valueToCast = (DataItem.Value.ToString() == "1") ? "true" : "false";                   
                }
                else
                {
                    valueToCast = DataItem.Value.ToString();
                    
                }
                
                if (!bool.TryParse(devvalueToCast, out devicevalue))
                {
                    _Log.Debug(String.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", DataItem.DeviceValue));
                }

                if (!bool.TryParse(valueToCast, out value))
                {
                    _Log.Debug(String.Format("CheckBox:: OnDataChanged :Failed to get converted value. Value {0} is not able to convert to bool type", DataItem.Value));
                }

                if (Device == null)
                {
                    _Log.Error(String.Format("CheckBox:: OnDataChanged : Data Changed event failed for Definition {0}. Device is Null", Definition));
                    return;
                }

                // Example: device value "0" and UI value true differ, so the item turns hot, the
                // label turns yellow, the status becomes Good and the tooltip reads Value Changed.
                if (devicevalue != value)
                {
                    bindableDataItem.IsHot = true;
                    DataItem.IsHot = true;
                    txtblock.Background = new System.Windows.Media.SolidColorBrush(Colors.Yellow);

                    DataItem.Status = uDPI.Common.IOStatus.Good;
                    StatusImage.ToolTip = Visibility.Visible;
                    StatusImage.ToolTip = "Value Changed";
                    return;
                }

                // With equal values, an item whose storage type is Dynamic and whose definition is
                // dynamic gets no highlight but the BadOutOfService status and a Dynamic Value
                // tooltip.
                if ((DataItem.Definition.StorageType == "Dynamic") && Definition.IsDynamic == true)
                {
                    bindableDataItem.IsHot = false;
                    DataItem.IsHot = false;
                    txtblock.Background = null;
                    DataItem.Status = uDPI.Common.IOStatus.BadOutOfService;
                    StatusImage.ToolTip = Visibility.Visible;
                    StatusImage.ToolTip = "Dynamic Value";
                    return;
                }
                // With equal values and no dynamic case, the highlight is cleared; the dynamic
                // case has already returned above, so the condition below is false and the status
                // becomes NoError.
                bindableDataItem.IsHot = false;
                DataItem.IsHot = false;
                txtblock.Background = null;
                DataItem.Status = (DataItem.Definition.StorageType == "Dynamic") && Definition.IsDynamic == true ? uDPI.Common.IOStatus.BadOutOfService : uDPI.Common.IOStatus.NoError;
                return;
            }

            // Auto-write path: the current value is sent to the device right away.
            if (Device == null || DataItem == null)
            {
                _Log.Error("CheckBox:: OnDataChanged : Process Property changed failed. Device or DataItem is Null");
                return;
            }
            //If autowrite is true update the value to device as cold command
            uDPI.Common.OperationContext context = new uDPI.Common.OperationContext
             {
                 OperationMode = Controller.Widget.Mode,
                 Priority = uDPI.Core.Priorities.Highest
             };

            // The context carries the widget's operation mode at highest priority, and the list
            // holds one write specifier keyed by the item definition's name.
            uDPI.DataTypes.DpiList<uDPI.DataTypes.WriteSpecifier> writeValue = new uDPI.DataTypes.DpiList<uDPI.DataTypes.WriteSpecifier>();
            
            //Convert the data value to its respective type
            uDPI.DataTypes.DataValues.DataValue dataValue = uDPI.DataTypes.DataValues.DataValue.GetDataValue(uDPI.Util.DPIUtility.GetDataType(DataItem.Definition.DataType), DataItem.Value);
            
            // A value that cannot be converted to the definition's data type is not written, and
            // the highlight and status are left as they were.
            if (dataValue == null)
            {
                return;
            }

            //Add dataitems to be written as write specifier
            writeValue.Add(new uDPI.DataTypes.WriteSpecifier(DataItem.Definition.Name, dataValue));
            //Call the write command sent to the DPI
            Device.Write(context, writeValue, new uDPI.Delegates.DeviceWriteCallback(writeResponse =>
            {
                // A null response leaves the highlight and status unchanged.
                if (writeResponse == null)
                {
                    return;
                }

                //Reset the changed state when no write result is bad
                if (writeResponse.Find(writeResult => writeResult.IsStatusBad()) == null)
                {
                    // Only when no result reports a bad status is the hot state cleared on both
                    // references, the background removed and the status reset.
                    DataItem.IsHot = bindableDataItem.IsHot = false;
                    txtblock.Background = null;
                    DataItem.Status = uDPI.Common.IOStatus.NoError;
                    return;
                }

                // On a bad status the item stays hot and the label keeps its state; only this log
                // entry records the failure.
                _Log.Error(String.Format("CheckBox:: OnDataChanged : DataItem {0} not able to write. Status Code is Bad", DataItem.Name));
            }), null, null);
        }

        /// <summary>
        /// Releases the event handlers and the child controls.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            // Managed cleanup runs only for an explicit dispose; base.Dispose runs in both cases.
            if (disposable)
            {
                // Handlers are removed with the same delegates that the constructor and Initialize
                // added, so these references are released.
                if (CheckBoxText != null)
                {
                    CheckBoxText.Checked -= OnChecked;
                    CheckBoxText.Unchecked -= OnUnChecked;

                }
                if (txtblock != null)
                {
                    txtblock.PreviewMouseLeftButtonDown -= OnPreviewMouseLeftButtonDown;
                }

                if (Device != null && Device.ResourceProvider != null)
                {
                    Device.ResourceProvider.LanguageChanged -= OnLanguageChanged;
                }

                if (DataItem != null)
                {
                    DataItem.PropertyChanged -= OnDataItemPropertyChanged;
                }

                if (CheckBoxGrid != null)
                {

                    // Each child is taken out of the panel and its name unregistered from the
                    // namescope before the field is cleared, so the namescope holds no reference
                    // to it.
                    CheckBoxGrid.Children.Remove(StatusImage);
                    UnregisterName("StatusImage");
                    StatusImage = null;

                    CheckBoxGrid.Children.Remove(CheckBoxText);
                    UnregisterName("CheckBoxText");
                    CheckBoxText = null;

                    // The panel's own name is unregistered last, after its children have been
                    // removed.
                    UnregisterName(CheckBoxGrid.Name);
                    CheckBoxGrid = null;


                }

                // Clearing these makes any later Initialize or OnLanguageChanged call log an error
                // and return.
                Definition = null;
                Controller = null;
            }
            base.Dispose(disposable);
        }
    }
}
