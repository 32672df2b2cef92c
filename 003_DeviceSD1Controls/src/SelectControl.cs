/*
 * Shows an enumerated data item in a WPF combo box, colours the entries against the device value
 * and arranges label, status icon and combo in one of several grid layouts. Initialize validates
 * the definition, data item, device and controller, picks the layout from the definition's type,
 * subscribes to data item and language changes, and sizes the combo. Data item changes are moved
 * onto the UI thread and then refresh the item style selector and the selected entry. A user
 * selection stores the user value, recomputes IsHot and Status, recolours entries, may refresh
 * controller widgets, and then raises SelectionChanged. ComboBoxItemStyleSelector gives every
 * entry one of two resource styles, chosen by the data item's IsHot flag.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using DeviceSD1.Controls;
using uDPI.Configuration;
using uDPI.Data;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSD1.Controls
{
    public partial class SelectControl: DataControl
    {
        /// <summary>
        /// Replaced by a new instance on every SetStyleSelector call, so this first instance is
        /// never attached to the combo.
        /// </summary>
        private ComboBoxItemStyleSelector _StyleSelector = new ComboBoxItemStyleSelector();

        public object SelectedItem
        {
            get { return Combo.SelectedItem; }
        }

        /// <summary>
        /// Enabled state is held by ComboGrid, not by the control itself. Off the UI thread the
        /// setter hands the assignment to the dispatcher synchronously and returns.
        /// </summary>
        public override Boolean Enabled
        {
            get { return ComboGrid.IsEnabled; }
            set
            {
                if (!this.Dispatcher.CheckAccess())
                {
                    this.Dispatcher.Invoke(() => { ComboGrid.IsEnabled = value; });
                    return;
                }
                ComboGrid.IsEnabled = value;
            }
        }
        public SelectControl()
        {
            InitializeComponent();
            // Plain is only the starting layout; Initialize may change it through
            // SetDefinitionType.
            ControlType = ControlStyle.Plain;
        }

        /// <summary>
        /// A new selector is built and assigned on each call, so the combo gets a selector that
        /// reads the data item's current IsHot. If DataItem is not an EnumDataItem, the selector's
        /// DataItem is null.
        /// </summary>
        protected void SetStyleSelector()
        {
            _StyleSelector = new ComboBoxItemStyleSelector();
            _StyleSelector.DataItem = DataItem as EnumDataItem;
            _StyleSelector.Combo = Combo;
            Combo.ItemContainerStyleSelector = _StyleSelector;
        }
        /// <summary>
        /// Keeps Definition.Name in step with the control's Name. When ControlType changes,
        /// Definition is cast to the definition type matching the new style. The cast keeps
        /// Definition only if it already has that type; otherwise Definition becomes null, for
        /// example setting Line while Definition is only a SelectDefinition.
        /// </summary>
        protected override void OnPropertyChanged(DependencyPropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (e.Property.Name == "Name" && Definition != null)
            {
                Definition.Name = e.NewValue as String;
            }
            if (e.NewValue != null && e.Property.Name == "ControlType")
            {

                if (e.NewValue.ToString() == "Plain")
                {
                    Definition = Definition as SelectDefinition;
                }
                if (e.NewValue.ToString() == "Wave")
                {
                    Definition = Definition as WaveSelectDefinition;
                }
                if (e.NewValue.ToString() == "Line")
                {
                    Definition = Definition as LineSelectDefinition;
                }
            }

        }
        /// <summary>
        /// Maps ControlType to a grid arrangement. TextUnit, and any value not listed, leaves the
        /// layout as it is.
        /// </summary>
        protected override void ApplyControlState()
        {
            switch (ControlType)
            {
                case ControlStyle.Line:
                    SetLineStyle();
                    break;

                case ControlStyle.Wave:
                    SetWaveStyle();
                    break;

                case ControlStyle.Plain:
                    SetPlainStyle();
                    break;

                case ControlStyle.TextUnit:
                    break;
            }
        }

        public event SelectionChangedDelegate SelectionChanged;

        /// <summary>
        /// Besides setting the width, this also collapses the status icon. From another thread, the
        /// call re-enters itself through Dispatcher.Invoke, where CheckAccess then succeeds.
        /// </summary>
        public void SetWidth(int width)
        {
            if (this.Dispatcher.CheckAccess())
            {
                Combo.Width = width;
                StatusImage.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.Dispatcher.Invoke(() => { SetWidth(width); });
            }
        }

        public void StatusIconVisibility(Visibility visibility)
        {
            if (this.Dispatcher.CheckAccess())
            {
                StatusImage.Visibility = visibility;
            }
            else
            {
                this.Dispatcher.Invoke(() => { StatusIconVisibility(visibility); });
            }
        }

        /// <summary>
        /// Writes straight to Combo.Text without changing the selection or the data item.
        /// </summary>
        public void Combotext(String text)
        {
            if (this.Dispatcher.CheckAccess())
            {
                Combo.Text = text;
            }
            else
            {
                this.Dispatcher.Invoke(() => { Combotext(text); });
            }
        }
        public void SetEditable(Boolean IsEditable)
        {
            if (this.Dispatcher.CheckAccess())
            {
                // The flag is inverted: editable true makes the combo not read-only.
                Combo.IsReadOnly = !IsEditable;
            }
            else
            {
                this.Dispatcher.Invoke(() => { SetEditable(IsEditable); });
            }
        }

        /// <summary>
        /// Order matters here. A null Definition aborts before anything else. The enabled state is
        /// applied before the other checks, so it still holds if a later check fails. Data item,
        /// device, factory and controller must all be present before any subscription is made.
        /// </summary>
        public override void Initialize()
        {
            base.Initialize();

            if (Definition == null)
            {
                _Log.Error(String.Format("SelectControl:: Initialize : Failed to initialize for Definition {0}. Definition is Null", Definition), LogType.FILE);
                return;
            }
            
                Enabled = Definition.Enabled;
                Combo.IsEnabled = Definition.Enabled;

                if ((DataItem == null) || (Device == null) || (Device.ControlFactory == null) || (Controller == null))
                {
                    _Log.Error(String.Format("SelectControl:: Initialize : Failed to initialize for Definition {0}. DataItem or Device or Controller is Null", Definition), LogType.FILE);
                    return;
                }

                if (DataItem != null)
                {
                    // The item starts OFFLINE. Selection handling and UpdateComboItems later move
                    // it to an ONLINE status.
                    DataItem.Status = uDPI.Common.IOStatus.OFFLINE;
                }
                
                SetStyleSelector();
                SetTooltip();
                // This subscription is removed again in Dispose.
                DataItem.PropertyChanged += OnDataItemPropertyChanged;
                
                SetMargin(Definition);
                SetDefinitionType();
                // A width of -1 means automatic. The combo is then 235 wide when the data item has
                // no unit, and 135 wide when it does.
                if (Definition.Width != -1)
                {
                    Combo.Width = Definition.Width;
                }
                else
                {
                    Combo.Width = String.IsNullOrEmpty(DataItem.Definition.Unit) ? 235 : 135;
                }
                // Bindings in the markup resolve against this control's members, such as
                // SelectedItem.
                DataContext = this;
                Combo.IsTabStop = true;
                if (Device != null && Device.ResourceProvider != null)
                {
                    // A language switch rebuilds the label text through ApplyLabels.
                    Device.ResourceProvider.LanguageChanged += OnLanguageChanged;
                }
            
        }

        private void OnLanguageChanged(String culture)
        {
            ApplyLabels();
        }

        /// <summary>
        /// Tooltip precedence: the control definition's description first, then the data item
        /// definition's description. Both are resource keys translated by the controller's resource
        /// provider. When neither is set, a collapsed empty ToolTip is assigned so that no popup
        /// appears.
        /// </summary>
        private void SetTooltip()
        {
            if (Device == null)
            {
                _Log.Error(String.Format("SelectControl :: SetTooltip : Failed to set tooltip for definition {0}. Device is Null", this.Definition), LogType.FILE);
                return;
            }
            
            if (!String.IsNullOrEmpty(Definition.Description))
            {
                Combo.ToolTip = Controller.ResourceProvider.GetString(Definition.Description);
                return;
            }
            if (this.DataItem.Definition != null && !String.IsNullOrEmpty(DataItem.Definition.Description))
            {
                this.Combo.ToolTip = Controller.ResourceProvider.GetString(DataItem.Definition.Description);
                return;
            }
            var toolTip = new ToolTip();
            toolTip.Visibility = Visibility.Collapsed;
            Combo.ToolTip = toolTip;
            
        }

        /// <summary>
        /// Wave is tested before Line, and Line before SelectDefinition, so the first match
        /// decides. A definition of none of these types leaves ControlType unchanged.
        /// </summary>
        private void SetDefinitionType()
        {
            if (Definition is WaveSelectDefinition)
            {
	        ControlType = ControlStyle.Wave;
                return;
            }
            if (Definition is LineSelectDefinition)
            {
                ControlType = ControlStyle.Line;
                return;
            }
            if (Definition is SelectDefinition)
            {
                ControlType = ControlStyle.Plain;
            }
        }

        /// <summary>
        /// Builds the label from resource keys. The key comes from the control definition's Label,
        /// or from the data item definition's Label when that is empty. An optional translated
        /// prefix and Delimiter come before it. For example, PrefixLabel "P" with Delimiter ": "
        /// gives "&lt;text of P&gt;: &lt;text of label&gt;".
        /// </summary>
        protected override void ApplyLabels()
        {
            if (Definition == null || Device == null || DataItem == null)
            {
                _Log.Error("SelectControl:: ApplyLabels : Failed to apply label. Definition or Device or DataItem is Null", LogType.FILE);
                return;
            }
           
            if (Device == null)
            {
                _Log.Error(String.Format("SelectControl :: ApplyLabels : Failed to apply label for definition {0}. Device is Null", this.Definition), LogType.FILE);
                return;
            }
            
            String OriginalLabel = String.Empty;
            if (Definition != null)
            {
                OriginalLabel = !String.IsNullOrEmpty(Definition.Label) ? Definition.Label : DataItem.Definition.Label;
            }
            else if (((DataItem != null) && (DataItem.Definition != null)) && !String.IsNullOrEmpty(DataItem.Definition.Label))
            {
                OriginalLabel = DataItem.Definition.Label;
            }
            
            var TranformedLabel = String.Empty;
            if (Device.ResourceProvider == null)
            {
                _Log.Error(String.Format("SelectControl :: ApplyLabels : Failed to apply label for definition {0}. Device ResourceProvider is Null", this.Definition), LogType.FILE);
                return;
            }
            if (!String.IsNullOrEmpty(Definition.PrefixLabel))
            {
                TranformedLabel += Device.ResourceProvider.GetString(Definition.PrefixLabel);
                TranformedLabel += Definition.Delimiter;
            }
            // The label key is always passed through GetString, even when it came from the data
            // item definition.
            TranformedLabel += Device.ResourceProvider.GetString(OriginalLabel);
           
            SetLabelText(TranformedLabel);
        }

        public void SetStatusVisibility(Visibility visibility)
        {
            if (this.Dispatcher.CheckAccess())
            {
                StatusImage.Visibility = visibility;
            }
            else
            {
                this.Dispatcher.Invoke(() => { SetStatusVisibility(visibility); });
            }
        }

        /// <summary>
        /// Wave layout: the label sits on row 0 from column 1, spanning two columns and 180 wide.
        /// The status icon and the combo share row 2 in columns 0 and 1.
        /// </summary>
        private void SetWaveStyle()
        { 
            Label.Width = 180;
            Label.Margin = new Thickness(4, 0, 0, 0);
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
            Grid.SetColumn(Combo, 1);
            Grid.SetRow(Combo, 2);
            
        }

        /// <summary>
        /// Line layout: label, status icon and combo sit side by side on row 0, in columns 0, 1 and
        /// 2.
        /// </summary>
        private void SetLineStyle()
        {
            Grid.SetColumn(Label, 0);
            Grid.SetRow(Label, 0);
            Grid.SetColumn(StatusImage, 1);
            Grid.SetRow(StatusImage, 0);
            Grid.SetColumn(Combo, 2);
            Grid.SetRow(Combo, 0);
            
        }
        /// <summary>
        /// Plain layout: there is no label. The status icon is in column 0, and the combo starts in
        /// column 1 and spans three columns.
        /// </summary>
        private void SetPlainStyle()
        { 
            Label.Visibility = Visibility.Collapsed;
            StatusImage.Margin = new Thickness(0, 0, 0, 0);
            Grid.SetColumn(Combo, 1);
            Grid.SetRow(Combo, 0);

            Grid.SetColumn(StatusImage, 0);
            Grid.SetRow(StatusImage, 0);

            Grid.SetColumnSpan(Combo, 3);
            Grid.SetRow(Combo,0);
        }

        /// <summary>
        /// Runs synchronously on the UI thread. It clears and rebuilds the enumeration, then sets
        /// the value to the first entry with setHot false, so the reset is not marked as a user
        /// change.
        /// </summary>
        public void RefereshEnumItems()
        {
            this.Dispatcher.Invoke(() =>
                {
                    var enumDataItem = DataItem as EnumDataItem;
                    
                    if (enumDataItem != null)
                    {
                        enumDataItem.RemoveAllEnumItems();
                        enumDataItem.RefreshEnumItems();
                        enumDataItem.SetManualValue(enumDataItem.Enumeration[0].Value, setHot:false);
                    }
                });
        }
        /// <summary>
        /// Colours each generated ComboBoxItem: white when its value matches the device value,
        /// yellow otherwise. Entries without a container, for example before the drop-down has
        /// opened, are skipped. Any exception, including a cast failure for an item that is not an
        /// EnumItem, is logged and not rethrown.
        /// </summary>
        protected  void UpdateComboItems()
        {
            try
            {
                if (Combo != null && Combo.Items != null)
                {
                    foreach (EnumItem enumItem in Combo.Items)
                    {
                        if (enumItem != null)
                        {
                            var item = (ComboBoxItem)Combo.ItemContainerGenerator.ContainerFromItem(enumItem);
                            if (item != null)
                            {
                                if (DataItem.DeviceValue != null)
                                {
                                    // The boolean path is used when the definition's type is bool,
                                    // or when the device value's text is true or false. Both
                                    // spellings of the value are then compared.
                                    if (((DataItem.Definition.DataType.ToLower() == "bool") || (DataItem.DeviceValue.ToString().ToLower() == "true")) || (DataItem.DeviceValue.ToString().ToLower() == "false"))
                                    {
                                        string booVal = "false";
                                        short intVal = 0;
                                        // The device value is reduced to a pair. "1" or "true"
                                        // gives ("true", 1); anything else gives ("false", 0).
                                        // With device value "1", an entry valued "1" or "true"
                                        // turns white and an entry valued "0" turns yellow.
                                        if (DataItem.DeviceValue.ToString().ToLower() == "1" || DataItem.DeviceValue.ToString().ToLower() == "true")
                                        {
                                            booVal = "true";
                                            intVal = 1;
                                        }
                                        
                                        if ((enumItem.Value.ToString().ToLower() == booVal.ToLower()) || (enumItem.Value.ToString().ToLower() == intVal.ToString().ToLower()))
                                        {
                                            item.Background =
                                                new SolidColorBrush(Colors.White);
                                            
                                            if (Device == null)
                                            {
                                                _Log.Error(String.Format("SelectControl :: UpdateComboItems : Updating combo items failed for definition {0}. Device is Null", this.Definition), LogType.FILE);
                                                // This return also skips colouring for the remaining
                                                // entries.
                                                return;
                                            }
                                            
                                            // A dynamic item in a dynamic control is marked
                                            // ONLINE_DYNAMIC once its matching entry is found.
                                            if (DataItem.Definition.StorageType == "Dynamic" && Definition.IsDynamic)
                                            {
                                                DataItem.Status = uDPI.Common.IOStatus.ONLINE_DYNAMIC;
                                            }
                                        }
                                        else
                                        {
                                            item.Background =
                                                new SolidColorBrush(Colors.Yellow);
                                        }
                                        
                                    }
                                    else
                                    {
                                        if (enumItem.Value.ToString() == DataItem.DeviceValue.ToString())
                                        {
                                            item.Background =
                                                new SolidColorBrush(Colors.White);
                                        
                                        }
                                        else
                                        {
                                            item.Background =
                                                new SolidColorBrush(Colors.Yellow);
                                        }
                                    }
                                    
                                }
                                else if ((DataItem.DeviceValue == null) && (DataItem.UserValue != null))
                                {
                                    // With no device value, entries are compared to the user value
                                    // instead. If both are null, the colours are left as they are.
                                    item.Background = (enumItem.Value.ToString() == DataItem.UserValue.ToString()) ?
                                                        new SolidColorBrush(Colors.White) :
                                                        new SolidColorBrush(Colors.Yellow);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception exc)
            {
                _Log.Exception("SelectControl :: UpdateComboItems : Failed to Update ComboBox", exc, LogType.FILE);
            }
        }
       

        /// <summary>
        /// Used for editable combos. It needs a device value: the typed text is compared to it,
        /// after trimming both, and marks the item hot when they differ.
        /// </summary>
        private void UpdateComboItemSource()
        {
            if (DataItem == null || DataItem.DeviceValue == null)
            {
                _Log.Error("SelectControl:: UpdateComboItemSource : Failed to Update Combo box items.DataItem is Null", LogType.FILE);
                return;
            }

            // The text is captured before ItemsSource is replaced and written back afterwards, so
            // the typed text survives the rebuild.
            var comboText = Combo.Text;

            if (DataItem.DeviceValue.ToString().Trim() == Combo.Text.Trim())
            {
                DataItem.IsHot = false;
            }
            else DataItem.IsHot = true;

            Combo.ForceCursor = true;

            var enumDataItem = DataItem as EnumDataItem;
            if (enumDataItem != null)
            {

                enumDataItem.SetDataItemValue(comboText);
                // Only entries whose definition is Visible are listed. ToList gives the combo a
                // fixed snapshot of them.
                Combo.ItemsSource = enumDataItem.Enumeration.Where(enumItem => enumItem.EnumItemDefinition.Visible).ToList();
                Combo.Text = comboText;
                
                Combo.ForceCursor = true;
            }

        }
        public void SetCurrentEnumItem(EnumItem enumItem)
        {
            if (this.Dispatcher.CheckAccess())
            {
                Combo.SelectedItem = enumItem;
            }
            else
            {
                this.Dispatcher.Invoke(() => { SetCurrentEnumItem(enumItem); });
            }
        }

        /// <summary>
        /// Detaches the handlers so that the data item's event and the combo no longer call into
        /// this control. The base cleanup runs last.
        /// </summary>
        protected override void Dispose(Boolean disposable)
        {
            if (disposable)
            {
                if (DataItem != null)
                {
                    this.DataItem.PropertyChanged -= OnDataItemPropertyChanged;
                }
                Combo.DropDownOpened -= OnComboDropDownOpened;
                Combo.DataContextChanged -= OnComboDataContextChanged;
                Combo.SelectionChanged -= OnComboSelectionChanged;
            }
            base.Dispose(disposable);
        }

        /// <summary>
        /// The sender must be an EnumDataItem, because both casts have to succeed. Before reacting
        /// to the property, an empty selection on a default control is set to the first entry, and
        /// that choice is not marked hot.
        /// </summary>
        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var dataItem = sender as DataItem;
            var enumDataItem = sender as EnumDataItem;
            if (dataItem == null || Definition == null || enumDataItem == null)
            {
                _Log.Error("SelectControl:: ProcessPropertyChanged : Failed to typecast as sender as dataItem or EnumDataItem. DataItem or EnumDataItem is Null", LogType.FILE);
                return;
            }
            if (Combo != null)
            {
                if (Combo.SelectedIndex < 0 && Definition.IsDefault)
                {
                    Combo.SelectedIndex = 0;
                    dataItem.IsHot = false;
                }
            }
            switch (e.PropertyName)
            {
                // A changed value or enumeration needs a fresh style selector, and the selection
                // is moved to the item's current enum entry.
                case "Enumeration":
                case "Value":
                    SetStyleSelector();
                    SetCurrentEnumItem(enumDataItem.CurrentEnumDataValue);
                    break;
                case "Visible":
                    Visible = dataItem.Visible;
                    break;
                case "Enabled":
                    Enabled = dataItem.Enabled;
                    break;
                // Any other property, IsHot for example, may change the entry styles, so the
                // selector is rebuilt.
                default:
                    SetStyleSelector();
                    break;
            }
        }

        protected override void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
            {
                ProcessPropertyChanged(sender, e);
            }
            else
            {
                // Invoke is synchronous, so the raising thread waits until the UI thread has
                // handled the change.
                this.Dispatcher.Invoke(new PropertyChangedEventHandler(ProcessPropertyChanged), sender, e);
            }
        }

        /// <summary>
        /// A null selection, which can occur while items are being replaced, is logged and ignored.
        /// </summary>
        private void OnComboSelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var comboBox = sender as ComboBox;
            if (comboBox == null || comboBox.SelectedItem == null || DataItem==null)
            {
                _Log.Error("SelectControl:: OnComboSelectionChanged : Failed to typecast as sender as ComboBox. ComboBox is Null", LogType.FILE);
                return;
            }
            DataItem.IsInvalidData = false;

            var item = (sender as ComboBox).SelectedItem as EnumItem;

            if (item != null)
            {
                // The user value is written only when the chosen entry differs from the current
                // one. This keeps programmatic selection of the current entry from registering as
                // an edit.
                var currentDataItem = ((EnumDataItem)DataItem).GetCurrentDataItem();
                if ((item != null) && (item != currentDataItem))
                {
                    DataItem.SetUserValue(item);
                }
            
                // Choosing the entry that equals the device value clears the hot flag.
                if ((item != null) && (DataItem.DeviceValue != null) && 
                    (DataItem.DeviceValue.ToString().Equals(item.Value.ToString())))
                {
                    if (DataItem.IsHot)
                    {
                        DataItem.IsHot = false;
                    }
                }

            }
           
            if (Device == null)
            {
                _Log.Error(String.Format("SelectControl :: OnComboSelectionChanged : OnComboSelectionChanged event failed for definition {0}. Device is Null",this.Definition), LogType.FILE);
                return;
            }
            // Status mapping: a hot item is ONLINE_MODIFIED. A non-hot item is ONLINE_DYNAMIC,
            // also flagged as dynamic data, when both storage and control are dynamic, and ONLINE
            // otherwise.
            if (DataItem.Definition.StorageType == "Dynamic" && Definition.IsDynamic)
            {
                if (DataItem.IsHot)
                {
                    DataItem.Status = uDPI.Common.IOStatus.ONLINE_MODIFIED;
                }
                else
                {
                    DataItem.Status = uDPI.Common.IOStatus.ONLINE_DYNAMIC;
                    DataItem.IsDynamicData = true;
                }
            }
            else if (DataItem.IsHot)
            {
                DataItem.Status = uDPI.Common.IOStatus.ONLINE_MODIFIED;
            }
            else
            {
                DataItem.Status = uDPI.Common.IOStatus.ONLINE;
            }
            
            UpdateComboItems();
            if (Controller != null)
            {
                if (Definition != null)
                {
                    // With AutoWrite set, the controller's widgets are refreshed after every
                    // accepted selection.
                    if (Definition.AutoWrite)
                    {
                        if (DataItem != null)
                        {
                            Controller.RefreshWidgetItems();
                        }
                    }
                }
            }
            // Subscribers are notified last, after status and colours are updated, and receive the
            // combo's own event arguments.
            if (SelectionChanged != null)
            {
                SelectionChanged(sender, e);
            }

        }

        private void OnComboDataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            UpdateComboItems();
        }

        /// <summary>
        /// Mediators get their pre-edit notification before anything else. For an item that is
        /// neither hot nor a device item, the device value is seeded from Value, so the colouring
        /// compares against the current value.
        /// </summary>
        private void OnComboDropDownOpened(object sender, EventArgs e)
        {
            if (Controller != null && Controller.MediatorCollection != null)
            {
                foreach (var mediator in Controller.MediatorCollection)
                {
                    if (mediator != null)
                    {
                        mediator.OnPreEditAction(this, new DataItemEventArgs(DataItem));
                    }
                }
            }
            if (DataItem != null)
            {
                if (!DataItem.IsHot && !DataItem.IsDeviceItem)
                {
                    DataItem.DeviceValue = DataItem.Value;
                    SetStyleSelector();
                }
                UpdateComboItems();
                if (DataItem.Definition.IsEditable)
                {
                    UpdateComboItemSource();
                }
            }
        }
    }

    /// <summary>
    /// Applies one style to every entry, whatever the item: "DefaultItemStyle" when the data item
    /// is not hot, "ComboBoxItemStyle" when it is. Both are looked up through the combo's resources
    /// on each call, and DataItem and Combo must be set before the combo asks for a style.
    /// </summary>
    public class ComboBoxItemStyleSelector : StyleSelector
    {
        public Style DefaultStyle { get; set; }
        private Style CurrentDeviceItemStyle { get; set; }

        public EnumDataItem DataItem { get; set; }
        public ComboBox Combo { get; set; }

        public override Style SelectStyle(object item, DependencyObject container)
        {
            if (!DataItem.IsHot)
            {
                DefaultStyle = Combo.FindResource("DefaultItemStyle") as Style;
                return DefaultStyle;
            }
            else
            {
                CurrentDeviceItemStyle = Combo.FindResource("ComboBoxItemStyle") as Style;
                return CurrentDeviceItemStyle;    
            }
        }
    }
}
