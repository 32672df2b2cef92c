/*
 * Drives a date field whose layout follows its definition and whose edits are tracked against the
 * device value. Initialize runs after Definition, Controller and Device are set; it picks
 * ControlType from the definition's type, applies background, width, margin, tooltip and layout,
 * and then subscribes to the data item's PropertyChanged. Typed characters, deletions and pastes
 * mark the item hot and push the entered text. A picked date is compared with the device value to
 * clear or keep the hot flag and to set Status to PENDING, DYNAMIC or IN. IsHot changes are passed
 * to the UI thread and recolour the picker and its inner text box.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using uDPI.Common;
using uDPI.Log;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Interaction logic for Date.xaml
    /// </summary>
    public partial class Date : DataControl
    {
        /// <summary>
        /// Read By Widget IControl
        /// </summary>
        public override bool Enabled
        {
            // Reads and writes the picker's IsEnabled rather than the UserControl's, so only the
            // date field is locked and the label is left as it is; like the base setter, it always
            // applies the value on the UI thread.
            get { return DateText.IsEnabled; }
            set
            {
                if (!Dispatcher.CheckAccess())
                {
                    Dispatcher.Invoke(new Action(() =>
                    {
                        DateText.IsEnabled = value;
                    }));
                    return;
                }
                DateText.IsEnabled = value;
            }
        }

        /// <summary>
        /// Constructor
        /// </summary>
        public Date()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Initialize method is called where DataControl is Used. It generates control based on ControlType
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            // Without a definition, controller or resource provider, no styling or tooltip can be
            // applied, so the control keeps its XAML layout and nothing is subscribed to DataItem.
            if (Definition == null || Controller == null || Controller.ResourceProvider == null)
            {
                _Log.Error(string.Format("Date:: Initialize : Failed to Initialize. Definition OR Controller is Null"), LogType.FILE);
                return;
            }

            if (DataItem != null)
            {
                DataItem.Status = IOStatus.NONE;
            }

            // Must come before ApplyControlState so that the applied style matches the definition
            // type.
            SetDefinitionType();

            SetBackGround();

            // A definition width of -1 means unset: a width of -1 gives 200, and a width of 150
            // gives 150.
            DateText.Width = Definition.Width != -1 ? Definition.Width : 200;

            this.SetMargin(Definition);
            this.SetToolTip();

            ApplyControlState();

            this.DataContext = this;
            if (DataItem != null)
            {
                // Subscribed last, once layout is in place; Dispose(true) unsubscribes it.
                DataItem.PropertyChanged += OnDataItemPropertyChanged;
            }
        }

        /// <summary>
        /// Sets the ToolTip for Date Control
        /// </summary>
        private void SetToolTip()
        {
            if(Device == null)
            {
                _Log.Error(string.Format("Date :: SetToolTip : Failed to set tooltip for definition {0}. Device is Null", Definition), LogType.FILE);
                return;
            }

            // Tooltip texts are resource keys looked up through the controller's resource
            // provider. The data item's own definition description is preferred over the control
            // definition's, and with neither description no tooltip is set.
            if(DataItem != null && DataItem.Definition != null && !string.IsNullOrEmpty(DataItem.Definition.Description))
            {
                DateText.ToolTip = Controller.ResourceProvider.GetString(DataItem.Definition.Description);
                return;
            }

            if (!string.IsNullOrEmpty(Definition.Description))
            {
                DateText.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
            }

        }

        /// <summary>
        /// Determines the Control Type from Definition
        /// </summary>
        private void SetDefinitionType()
        {
            // The subtypes are tested before DateDefinition so that, if they derive from it, they
            // do not fall into Plain. A definition of none of these types leaves ControlType
            // unchanged, which is Wave by default.
            if (Definition is WaveDateDefinition)
            {
                ControlType = ControlStyle.Wave;
            }
            else if (Definition is LineDateDefinition)
            {
                ControlType = ControlStyle.Line;
            }
            else if (Definition is DateDefinition)
            {
                ControlType = ControlStyle.Plain;
            }
        }

        /// <summary>
        /// Sets the Control Background from the Definition
        /// </summary>
        private void SetBackGround()
        {
            if (Definition != null)
            {
                if (!String.IsNullOrEmpty(Definition.Background))
                {
                    // Definition.Background is a brush string such as "#F4F4F4" or a colour name;
                    // a string that BrushConverter cannot parse makes ConvertFrom throw.
                    BrushConverter converter = new BrushConverter();
                    Brush          brush = (Brush)converter.ConvertFrom(Definition.Background);
                    DateText.Background = brush;
                }
            }
        }

        /// <summary>
        /// Figures out the Control Type and Applies the Control Style for the Control
        /// </summary>
        protected override void ApplyControlState()
        {
            // TextUnit and unknown styles leave the grid positions set in the XAML or by an
            // earlier style.
            switch (ControlType)
            {
                case ControlStyle.Wave:  SetWaveStyle();                  break;
                case ControlStyle.Line:   SetLineStyle();                 break;
                case ControlStyle.Plain: SetPlainStyle();                 break;
                case ControlStyle.TextUnit:
                default: /* Nothing */                                    break;
            }
        }

        /// <summary>
        /// Method called on Data changed
        /// </summary>
        private void OnDataChanged()
        {
            if (DataItem != null)
            {
                // Marks the item as holding a user edit and stores the picker's current text; when
                // the item raises PropertyChanged for IsHot, ProcessPropertyChanged turns the
                // field yellow.
                DataItem.IsHot = true;
                DataItem.SetUserChangedValue(DateText.Text);
            }
        }

        #region Control Styles
        /// <summary>
        /// Sets the style for Wave Date Control
        /// </summary>
        private void SetWaveStyle()
        {
            // Wave layout puts the label across columns 1 and 2 of the top row, with the status
            // image and picker two rows below it in columns 0 and 1.
            Label.Width = 180;
            Label.Margin = new Thickness(4,0,0,0);

            Grid.SetColumn(Label, 1);
            Grid.SetRow(Label, 0);
            Grid.SetColumnSpan(Label, 2);

            if (StatusImage.Visibility == Visibility.Visible)
            {
                Grid.SetColumn(StatusImage, 0);
                Grid.SetRow(StatusImage, 2);
            }
            else
            {
                Grid.SetColumn(StatusImage, 0);
                Grid.SetRow(StatusImage, 2);
            }

            Grid.SetColumn(DateText, 1);
            Grid.SetRow(DateText, 2);
        }

        /// <summary>
        /// Sets the Style for Line Date Control
        /// </summary>
        private void SetLineStyle()
        {
            // Line layout keeps everything in the top row: label, status image and picker, left to
            // right.
            Grid.SetColumn(Label, 0);
            Grid.SetRow(Label, 0);

            Grid.SetColumn(StatusImage, 1);
            Grid.SetRow(StatusImage, 0);

            Grid.SetColumn(DateText, 2);
            Grid.SetRow(DateText, 0);
        }

        /// <summary>
        /// Sets the style for Plain Date Control
        /// </summary>
        private void SetPlainStyle()
        { 
            // Plain layout has no label; the picker spans all four columns from column 0 and
            // shares that cell with the status image.
            Label.Visibility = Visibility.Collapsed;

            Grid.SetColumn(StatusImage, 0);
            Grid.SetRow(StatusImage, 0);

            Grid.SetColumn(DateText, 0);
            Grid.SetRow(DateText, 0);
            Grid.SetColumnSpan(DateText, 4);
        }

        #endregion

        /// <summary>
        /// Dispose method called by widget to release all the resources
        /// </summary>
        /// <param name="disposable"></param>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                // Removes the handlers this class attached before the base clears Device,
                // Definition and Controller.
                if (DataItem != null)
                {
                    DataItem.PropertyChanged -= OnDataItemPropertyChanged;
                }

                DateText.PreviewTextInput -= OnDatePreviewTextInput;
                DateText.SelectedDateChanged -= OnComboSelectionChanged;
            }

            base.Dispose(disposable);
        }

        /// <summary>
        /// Processes the Property Chaged event for Hot and Cold RequestPriority
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        protected override void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The data item may raise PropertyChanged from a non-UI thread, and the picker's
            // brushes may only be changed on the UI thread, so the event is passed on
            // synchronously through Dispatcher.Invoke.
            if (Dispatcher.CheckAccess()) ProcessPropertyChanged(sender, e);
            else
            {
                Dispatcher.Invoke(new PropertyChangedEventHandler(ProcessPropertyChanged), new object[] { sender, e });
            }
        }

        /// <summary>
        /// Processes property changed event and updates the status In property of device
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsHot")
            {
                if (DataItem.IsHot)
                {
                    // Yellow marks a user edit. The inner text box is coloured separately, and
                    // TextBox stays null until the picker has rendered, so before that only the
                    // picker's own background changes.
                    DateText.Background = System.Windows.Media.Brushes.Yellow;
                    if (DateText.TextBox != null)
                    {
                        DateText.TextBox.Background = System.Windows.Media.Brushes.Yellow;
                        DateText.TextBox.BorderBrush = System.Windows.Media.Brushes.Yellow;
                    }

                }
                else if (Definition?.Enabled == false)
                {
                    BrushConverter bc = new BrushConverter();
                    Brush brush = (Brush)bc.ConvertFrom("#F4F4F4");
                    DateText.Background = brush;
                    if (DateText.TextBox != null)
                    {
                        DateText.TextBox.BorderBrush = brush;
                        DateText.TextBox.Background = brush;
                        // Status is reset to IN only when the inner text box is available, so
                        // before the first render the status stays as it was.
                        DataItem.Status = uDPI.Common.IOStatus.IN;
                    }
                }
                else
                {
                    DateText.Background = System.Windows.Media.Brushes.White;
                    if (DateText.TextBox != null)
                    {
                        DateText.TextBox.BorderBrush = System.Windows.Media.Brushes.White;
                        DateText.TextBox.Background = System.Windows.Media.Brushes.White;
                        DataItem.Status = uDPI.Common.IOStatus.IN;
                    }
                }
            }
        }

        /// <summary>
        /// PreviewTextInput Event of Date Control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDatePreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            // Runs for every typed character, before the picker has inserted it into its text.
            OnDataChanged();
        }

        /// <summary>
        /// Selected Date changed event for Date Control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var selectedDate = (sender as DatePickerControl).SelectedDate;
            // A cleared selection or a missing data item changes nothing, including the status.
            if (DataItem == null || !selectedDate.HasValue) { return; }
            var currentDate = ((DateDataItem)DataItem).GetCurrentDataItem();
            // The block runs when a date is recorded on the item and the picked date differs from
            // it; otherwise the else branch records the pick as the current date.
            if (currentDate != DateTime.MinValue && selectedDate != currentDate)
            {
                // When no device value has been read yet but a user value exists, a new pick
                // becomes the user value directly.
                if (DataItem.DeviceValue == null && DataItem.UserValue != null && selectedDate != currentDate)
                {
                    DataItem.SetUserValue(selectedDate);
                }

                // The comparison below needs both values, so if either is missing the status is
                // left unchanged.
                if(DataItem.Value == null || DataItem.DeviceValue == null)
                {
                    _Log.Error(string.Format("Date :: OnComboSelectionChanged : Combo Selection changed event failed. Value or Device Value is Null"), LogType.FILE);
                    return;
                }

                //CS Sorting
                if (!DateTime.TryParse(DataItem.Value.ToString(), out DateTime valueDate))
                {
                    _Log.Error(string.Format("Date :: OnComboSelectionChanged : Combo Selection changed event failed. Failed to convert Date value to DateTime format.", DataItem.Value), LogType.FILE);
                }
                // Both values are parsed from their ToString text. A failed parse leaves the out
                // value at DateTime.MinValue, so two unparsable values count as equal below.
                if (!DateTime.TryParse(DataItem.DeviceValue.ToString(), out DateTime deviceValueDate))
                {
                    _Log.Error(string.Format("Date :: OnComboSelectionChanged : Combo Selection changed event failed. Failed to convert Date device value to DateTime format.", DataItem.DeviceValue), LogType.FILE);
                }

                // The value is back at the device's date, so the edit is dropped. For example,
                // Value and DeviceValue parsing to the same day while IsHot is true gives IsHot
                // false and Status IN.
                if (selectedDate.HasValue && valueDate == deviceValueDate && DataItem.IsHot)
                {
                    DataItem.IsHot = false;
                    DataItem.Status = uDPI.Common.IOStatus.IN;
                }

                // A pick that differs from the recorded date marks the item hot and passes the
                // picker text on as the user's change.
                if (selectedDate.HasValue && selectedDate != currentDate)
                {
                    DataItem.IsHot = true;
                    DataItem.SetUserChangedValue(DateText.Text);
                }
                // While the item's value still differs from the device value, the picked date is
                // also stored as the user value.
                if (valueDate != deviceValueDate)
                {
                    DataItem.SetUserValue(selectedDate);
                }
            }
            // For the first time the current value is updated here.
            else
            {
                ((DateDataItem)DataItem).SetCurrentDataItem(selectedDate.Value);
            }

            // The status rules below need the device's variable definition, so without a device,
            // or without a definition for the item's name, any status set above is kept.
            if (Device == null)
            {
                _Log.Error(string.Format("Date :: OnComboSelectionChanged : Combo Selection changed event failed for definition {0}. Device is Null", Definition), LogType.FILE);
                return;
            }

            var variableDefinition = Device.FDADeviceConfiguration.GetVariableDefinition(DataItem.Name);
            if (variableDefinition == null)
            {
                _Log.Error(string.Format("Date:: OnComboSelectionChanged : Combo Selection changed event failed for definition {0}. Failed to get variable definition for {1}", Definition, DataItem.Name), LogType.FILE);
                return;
            }
            // Precedence: a hot item is PENDING; otherwise an item whose variable storage is
            // "Dynamic" and whose definition is dynamic is DYNAMIC; everything else is IN.
            if (DataItem.IsHot)
            {
                DataItem.Status = IOStatus.PENDING;
            }
            else if (variableDefinition.StorageType == "Dynamic" && Definition.IsDynamic)
            {
                DataItem.Status = IOStatus.DYNAMIC;
            }
            else
            {
                DataItem.Status = IOStatus.IN;
            }
        }

        /// <summary>
        /// OnDatePreciewKeyDown Event Handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDatePreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Back and Delete raise no text input, so they are caught here; in the preview phase,
            // DateText.Text still holds the text from before the key takes effect.
            if (Key.Back == e.Key || Key.Delete == e.Key)
            {
                OnDataChanged();
                DataItem.SetUserChangedValue(DateText.Text);
            }
        }

        /// <summary>
        /// Change the Date Field value when user Pastes Date Value
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDateTextPasting(object sender, DataObjectPastingEventArgs e)
        {
            // Only a non-empty string paste counts as an edit; Pasting is raised before the text
            // is inserted, so the stored text is the text from before the paste.
            if (e.DataObject.GetDataPresent(typeof(string)) && !string.IsNullOrEmpty(e.DataObject.GetData(typeof(string)) as string))
            {
                OnDataChanged();
                DataItem.SetUserChangedValue(DateText.Text);
            }
        }

        /// <summary>
        /// Change the Date Field value when user Lost Focus
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnDateLostFocus(object sender, RoutedEventArgs e)
        {
            DateTime date;
            // If the sender's text does not parse as a date on leaving the field, the user value
            // reverts to the device value and the edit is cleared.
            if (DateTime.TryParse(sender.ToString(), out date)==false)
            {
                DataItem.SetUserValue(DataItem.DeviceValue);
                DataItem.IsHot = false;
                DataItem.SetUserChangedValue(DataItem.DeviceValue);
            }
            else
            {
                // When the user value's text equals the device value's text and a date is
                // selected, the edit is cleared and the current text is passed on.
                if (DataItem.DeviceValue != null && DataItem.UserValue != null &&
                    DataItem.DeviceValue.ToString() == DataItem.UserValue.ToString())
                {
                    if (DateText.SelectedDate.HasValue)
                    {
                        DataItem.IsHot = false;
                        DataItem.SetUserChangedValue(DateText.Text);
                    }

                }
            }
        }
    }

    /// <summary>
    /// Date Picker Control with Row and Column Header Visibility disabled and Month and Year Button Disabled
    /// </summary>
    public class DatePickerControl : Microsoft.Windows.Controls.DatePicker
    {
        /// <summary>
        /// Text Box Member
        /// </summary>
        public Microsoft.Windows.Controls.Primitives.DatePickerTextBox TextBox;
        /// <summary>
        /// Base Class Override
        /// </summary>
        /// <param name="drawingContext"></param>
        protected override void OnRender(DrawingContext drawingContext)
        {
            base.OnRender(drawingContext);
            // The toolkit DatePicker keeps its inner text box in the non-public field _textBox,
            // which is read by reflection on every render; if the field is absent, TextBox stays
            // null and only the picker itself is coloured.
            var textBoxField = typeof(Microsoft.Windows.Controls.DatePicker).GetField("_textBox", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
            if (textBoxField != null)
            {
                TextBox = (Microsoft.Windows.Controls.Primitives.DatePickerTextBox)textBoxField.GetValue(this);

                var watermarkInfo = typeof(Microsoft.Windows.Controls.Primitives.DatePickerTextBox).GetProperty("Watermark", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance);
                // Sets the non-public Watermark property to empty, so an empty field shows no
                // prompt text.
                if (watermarkInfo != null) watermarkInfo.SetValue(TextBox, string.Empty, null);
            }
        }
    }
}
