/*
 * Binds a control to a named data item fetched from its controller. It keeps display text, unit
 * text, label text and two limit values in step with property-change notifications from up to five
 * bound items. Initialize binds the main item first, because the unit and limit names can come
 * from that item's definition. It then binds the unit, limit and label items and subscribes to
 * language changes. Main-item changes are moved onto the dispatcher thread, formatted through the
 * device, and published with OnPropertyChanged. Dispose unhooks every subscription and disposes
 * each bound item; the other members set margin, alignment, tooltip and package images.
 */
namespace DeviceSD1.Controls
{

    using uDPI.UI;
    using uDPI.Common;
    using uDPI.Device;
    using uDPI.Log;
    using System.Linq;
    using System.Windows;
    using System.IO;
    using System.Windows.Media.Imaging;
    using System.Windows.Media;
    using System;
    using System.ComponentModel;

    public class DataControl : Control
    {
        #region Fields
        private string _UnitText;
        private DataItem _UnitDataItem;
        private DataItem _LowerLimitDataItem;
        private DataItem _UpperLimitDataItem;
        /// <summary>
        /// Latest Value seen from the lower and upper limit items, written directly by their change
        /// handlers without raising OnPropertyChanged.
        /// </summary>
        private Object _LowerLimitDataItemValue;
        private Object _UpperLimitDataItemValue;
        private DataItem _DataItem;
        private string _Text;
        private string _LabelText;
        
        /// <summary>
        /// Protected so subclasses can read it; assign through the LabelDataItem setter so the
        /// change subscription moves with it.
        /// </summary>
        protected DataItem _LabelDataItem;
        #endregion

        #region Methods
        public override void Initialize()
        {
            base.Initialize();

            // Must run before everything below, since ApplyLabels, the unit fallback and both
            // limit lookups all read this.DataItem.Definition.
            this.SetDataItem(this.Definition.DataItem);

            // Also re-run by OnLanguageChanged. It then overwrites LabelText with the resource
            // string, even when a label data item has set it.
            this.ApplyLabels();
            if (this.Definition.ShowUnit)
            {
                try
                {
                    // Unit name precedence is the control definition's UnitItem, then the main
                    // data item definition's Unit, then empty, which means no unit binding.
                    // Example: an empty UnitItem with a data item whose Unit is "U1" binds the
                    // item named "U1".
                    string item = !string.IsNullOrEmpty(this.Definition.UnitItem) ? this.Definition.UnitItem : (this.DataItem != null ? this.DataItem.Definition.Unit : string.Empty);
                    if (!string.IsNullOrEmpty(item))
                    {
                        this.SetUnitDataItem(item);
                    }
                }
                catch (Exception exc)
                {
                    // Logged to file only, so a failing unit lookup does not stop the limit, label
                    // and language steps that follow.
                    this._Log.Exception(string.Format("Failed to set Unit in DPIDataControl for the definition {0} Typeof {1}", this.Definition.Name, this.Definition.TypeOf), exc, uDPI.Log.LogType.FileOnly);
                }
            }
            // The limit items are bound only when a main data item exists and its definition names
            // the limit; otherwise the limit properties stay null.
            if (this.DataItem != null)
            {
                if (!string.IsNullOrEmpty(this.DataItem.Definition.LowerLimit))
                {
                    this.SetLowerLimitItem(this.DataItem.Definition.LowerLimit);
                }
            }
            if (this.DataItem != null)
            {
                if (!string.IsNullOrEmpty(this.DataItem.Definition.UpperLimit))
                {
                    this.SetUpperLimitItem(this.DataItem.Definition.UpperLimit);
                }
            }

            // Once bound, the label item replaces LabelText with its own text on every Value
            // change.
            if (!string.IsNullOrEmpty(this.Definition.LabelItem))
            {
                this.SetLabelDataItem(this.Definition.LabelItem);
            }

            if (this.Device != null)
            {
                if (this.Device.ResourceProvider != null)
                {
                    // Removed again in Dispose. A new delegate for the same method and target
                    // compares equal, so the -= there finds this handler.
                    this.Device.ResourceProvider.LanguageChanged += new uDPI.Localization.LanguageChangedDelegate(this.OnLanguageChanged);
                }
            }

        }

        private void OnLanguageChanged(string culture)
        {
            this.ApplyLabels();
        }

        public string UnitText
        {
            get
            {
                return this._UnitText;
            }
            protected set
            {
                this._UnitText = value;
                OnPropertyChanged("UnitText");
            }
        }

        public DataItem UnitDataItem
        {
            get
            {
                return this._UnitDataItem;
            }
            protected set
            {
                this._UnitDataItem = value;
                OnPropertyChanged("UnitDataItem");
            }
        }

        /// <summary>
        /// Reacts only to "DeviceValue"; any other property name leaves UnitText untouched. The
        /// text is the item's Text. It goes through Device.GetFormattedText, with an empty format
        /// string, only when a device exists, the text is non-empty and GetUnitFormatterType
        /// returns a formatter. Otherwise the raw Text is used, or empty when there is none.
        /// </summary>
        protected virtual void OnUnitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            String unitText = string.Empty;
            if (e.PropertyName == "DeviceValue")
            {
                DataItem dataItem = sender as DataItem;
                if (dataItem != null)
                {
                    string formaterForUnit = this.GetUnitFormatterType();
                    dataItem.GetFormatedText();
                    if (this.Device != null && !string.IsNullOrEmpty(dataItem.Text) && !string.IsNullOrEmpty(formaterForUnit))
                    {
                        unitText = this.Device.GetFormattedText(formaterForUnit, dataItem.Text, string.Empty);
                    }
                    else
                    {
                        unitText = !string.IsNullOrEmpty(dataItem.Text) ? dataItem.Text : string.Empty;
                    }
                    this.SetUnitText(unitText);
                }
            }
        }

        public void SetUnitText(string text)
        {
            this.UnitText = text;
        }

        /// <summary>
        /// The argument is a resource key. It is resolved through the controller's
        /// ResourceProvider, not the device's.
        /// </summary>
        public void SetUnitLabel(string stringLabel)
        {
            this.SetUnitText(this.Controller.ResourceProvider.GetString(stringLabel));
        }

        /// <summary>
        /// Rebinds the unit item: the old subscription is removed first, and errors there are only
        /// logged. The new item's text is copied at once only when its Value is non-null. Otherwise
        /// UnitText keeps its previous content until the first DeviceValue change. When no item can
        /// be obtained, the text is cleared.
        /// </summary>
        public void SetUnitDataItem(string unitName)
        {
            if (this._UnitDataItem != null)
            {
                try
                {
                    this._UnitDataItem.PropertyChanged -= new PropertyChangedEventHandler(this.OnUnitDataItemPropertyChanged);
                }
                catch (Exception exception)
                {
                    this._Log.Exception("Exception Captured", exception, uDPI.Log.LogType.FileOnly);
                }
            }
            // The "as" cast turns a bindable item of another type into null, which is then handled
            // like a missing item.
            this.UnitDataItem = this.Controller.GetOrCreateBindableDataItem(unitName) as DataItem;
            if (this._UnitDataItem != null)
            {
                this._UnitDataItem.PropertyChanged += new PropertyChangedEventHandler(this.OnUnitDataItemPropertyChanged);
                if (this._UnitDataItem.Value != null)
                {
                    this.SetUnitText(this._UnitDataItem.Text);
                }
            }
            else
            {
                this.SetUnitText(string.Empty);
            }
        }

        public DataItem LowerLimitDataItem
        {
            get
            {
                return this._LowerLimitDataItem;
            }
            protected set
            {
                this._LowerLimitDataItem = value;
                OnPropertyChanged("LowerLimitDataItem");
            }
        }

        public DataItem UpperLimitDataItem
        {
            get
            {
                return this._UpperLimitDataItem;
            }
            protected set
            {
                this._UpperLimitDataItem = value;
                OnPropertyChanged("UpperLimitDataItem");
            }
        }

        /// <summary>
        /// No change notification is raised for this or the upper value, so a binding will not
        /// refresh; callers must read them directly.
        /// </summary>
        public Object LowerLimitDataItemValue
        {
            get
            {
                return _LowerLimitDataItemValue;
            }
            protected set
            {
                this._LowerLimitDataItemValue = value;
            }
        }

        public Object UpperLimitDataItemValue
        {
            get
            {
                return _UpperLimitDataItemValue;
            }
            protected set
            {
                this._UpperLimitDataItemValue = value;
            }
        }

        /// <summary>
        /// Swaps the lower-limit subscription to the named item. With no controller, the handler is
        /// removed, but the property keeps its previous reference.
        /// </summary>
        public void SetLowerLimitItem(string lowerLimitName)
        {
            if (this._LowerLimitDataItem != null)
            {
                this._LowerLimitDataItem.PropertyChanged -= new PropertyChangedEventHandler(this.LowerLimitDataItemPropertyChanged);
            }
            if (this.Controller != null)
            {
                this.LowerLimitDataItem = this.Controller.GetOrCreateBindableDataItem(lowerLimitName) as DataItem;
                if (this._LowerLimitDataItem != null)
                {
                    this._LowerLimitDataItem.PropertyChanged += new PropertyChangedEventHandler(this.LowerLimitDataItemPropertyChanged);
                }
            }
        }

        /// <summary>
        /// Caches the value on "Value" changes only. Binding the item does not seed the cache, so
        /// it stays at its prior value until the first change arrives.
        /// </summary>
        protected virtual void LowerLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                DataItem dataItem = sender as DataItem;
                if (dataItem != null)
                {
                    this._LowerLimitDataItemValue = dataItem.Value;
                }
            }
        }

        /// <summary>
        /// Mirror of SetLowerLimitItem for the upper limit, with the same controller requirement.
        /// </summary>
        public void SetUpperLimitItem(string upperLimitName)
        {
            if (this._UpperLimitDataItem != null)
            {
                this._UpperLimitDataItem.PropertyChanged -= new PropertyChangedEventHandler(this.UpperLimitDataItemPropertyChanged);
            }
            if (this.Controller != null)
            {
                this.UpperLimitDataItem = this.Controller.GetOrCreateBindableDataItem(upperLimitName) as DataItem;
                if (this._UpperLimitDataItem != null)
                {
                    this._UpperLimitDataItem.PropertyChanged += new PropertyChangedEventHandler(this.UpperLimitDataItemPropertyChanged);
                }
            }
        }

        /// <summary>
        /// Mirror of the lower-limit handler; it updates the cached upper value only on "Value"
        /// changes.
        /// </summary>
        protected virtual void UpperLimitDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                DataItem dataItem = sender as DataItem;
                if (dataItem != null)
                {

                    this._UpperLimitDataItemValue = dataItem.Value;
                }
            }
        }

        /// <summary>
        /// Device DataItem can be used to get the status of the device, whether the device is enabled or visible.
        /// If the device is not enabled or not visible, then UI also disabled accordingly
        /// DataItem represents from the device.
        /// </summary>
        /// <value>The data item.</value>
        public DataItem DataItem
        {
            get
            {
                return _DataItem;
            }
            protected set
            {
                this._DataItem = value;
                OnPropertyChanged("DataItem");

            }
        }

        /// <summary>
        /// Text of the device DataControl,To Text is displayed on the DataControl.
        /// </summary>
        /// <value>The text.</value>
        public string Text
        {
            get
            {
                return this._Text;
            }
            set
            {
                this._Text = value;
                this.OnPropertyChanged("Text");
            }
        }

        /// <summary>
        /// Hook for subclasses. It is called on the UI thread after every main-item notification,
        /// whatever the property name, and after Enabled, Visible or Text have been updated.
        /// </summary>
        protected virtual void OnDataItemRead()
        {

        }

        /// <summary>
        /// Rebinds the main item. The old handler is removed before the lookup, so a rebind never
        /// leaves two subscriptions. With no controller, nothing new is bound.
        /// </summary>
        public void SetDataItem(string dataItemName)
        {
            if (this.DataItem != null)
            {
                this.DataItem.PropertyChanged -= new PropertyChangedEventHandler(OnDataItemPropertyChanged);
            }

            if (this.Controller != null)
            {
                this.DataItem = Controller.GetOrCreateBindableDataItem(dataItemName) as DataItem;

                if (this.DataItem != null)
                {
                    this.DataItem.PropertyChanged += new PropertyChangedEventHandler(OnDataItemPropertyChanged);
                }

            }
        }

        /// <summary>
        /// Notifications can arrive on a worker thread. CheckAccess runs the update inline on the
        /// UI thread. Otherwise Dispatcher.Invoke blocks the caller until the UI thread has
        /// processed it, so Enabled, Visible and Text are always set on the control's own thread.
        /// </summary>
        protected virtual void OnDataItemPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (this.Dispatcher.CheckAccess())
                ProcessPropertyChanged(sender, e);
            else
                this.Dispatcher.Invoke(new PropertyChangedEventHandler(ProcessPropertyChanged), new object[] { sender, e });
        }

        /// <summary>
        /// Update Text that should be displayed on the control.
        /// The Text is formatted according to the formatter and display format stored in the Definition and Device.
        /// </summary>
        protected void UpdateText()
        {

            // GetFormatterType never returns empty (its last fallback is "Generic"), so whenever a
            // device and a non-null value exist, the device formatter path is taken.
            string formatterValue = GetFormatterType();
            string dispFormat = GetFormatString();
            if (this.Device != null && this.DataItem != null && this.DataItem.Value != null && !string.IsNullOrEmpty(formatterValue))
            {
                this.Text = this.Device.GetFormattedText(formatterValue, this.DataItem.Value, dispFormat);
            }
            else
            {
                // Fallback without a device: plain ToString of the value, or an empty string when
                // there is no item or the value is null.
                this.Text = (this.DataItem != null && this.DataItem.Value != null) ? this.DataItem.Value.ToString() : string.Empty;
            }
        }


        /// <summary>
        /// Enabled, Visible and Value are checked independently. A notification for any other
        /// property still reaches OnDataItemRead.
        /// </summary>
        private void ProcessPropertyChanged(object sender, PropertyChangedEventArgs e)
        {

            DataItem dataItem = sender as DataItem;
            if (dataItem == null)
                return;

            if (e.PropertyName == "Enabled")
            {
                this.Enabled = dataItem.Enabled;
            }
            if (e.PropertyName == "Visible")
            {
                this.Visible = dataItem.Visible;
            }
            if (e.PropertyName == "Value")
            {
                this.UpdateText();
            }
            OnDataItemRead();
        }

        /// <summary>
        /// Precedence is the data item's DynamicPrecision, returned at once, then the control
        /// definition's DisplayFormat, then the data item definition's DisplayFormat, else empty.
        /// Example: DynamicPrecision "0.00" wins over a control DisplayFormat "0.0".
        /// </summary>
        public virtual string GetFormatString()
        {
            string format = string.Empty;
            if (this.Definition != null && !string.IsNullOrEmpty(this.DataItem.Definition.DynamicPrecision))
            {
                format = this.DataItem.Definition.DynamicPrecision;
                return format;
            }
            if (this.Definition != null && !string.IsNullOrEmpty(this.Definition.DisplayFormat))
            {
                format = this.Definition.DisplayFormat;
            }
            else if (this.DataItem != null && this.DataItem.Definition != null && !string.IsNullOrEmpty(this.DataItem.Definition.DisplayFormat))
            {
                format = this.DataItem.Definition.DisplayFormat;
            }
            return format;

        }


        /// <summary>
        /// Returns the formatter name only in one case. The data item definition's "Unit" element
        /// must resolve, through the device configuration, to a variable definition whose Formatter
        /// is exactly "UnitFormatter". Every other case returns null, which makes
        /// OnUnitDataItemPropertyChanged show the unit text unformatted.
        /// </summary>
        public virtual string GetUnitFormatterType()
        {
            if (this.Definition != null && this.DataItem != null)
            {
                PropertyDefinition unit = this.DataItem.Definition.GetElement("Unit") as PropertyDefinition;
                if (unit != null && unit.Value != null)
                {
                    VariableDefinition varDefinition = Device.FDADeviceConfiguration.GetVariableDefinition(unit.Value);
                    if (varDefinition != null)
                    {
                        if (!string.IsNullOrEmpty(varDefinition.Formatter))
                        {
                            if (varDefinition.Formatter == "UnitFormatter")
                                return varDefinition.Formatter;

                        }

                    }
                }

            }
            return null;

        }


        /// <summary>
        /// Precedence is the control definition's Formatter, then the data item's Formatter, then
        /// the data item's DataType, then "Generic". Example: no formatter is set anywhere and
        /// DataType is "Float", so "Float" is passed to Device.GetFormattedText.
        /// </summary>
        public string GetFormatterType()
        {
            String formatter = string.Empty;
            if (this.Definition != null && !string.IsNullOrEmpty(this.Definition.Formatter))
            {
                formatter = this.Definition.Formatter;

            }
            else if (this.DataItem != null && this.DataItem.Definition != null && !string.IsNullOrEmpty(this.DataItem.Definition.Formatter))
            {
                formatter = this.DataItem.Definition.Formatter;
            }
            else if (this.DataItem != null && this.DataItem.Definition != null && !string.IsNullOrEmpty(this.DataItem.Definition.DataType))
            {
                formatter = this.DataItem.Definition.DataType;
            }
            else
            {
                formatter = "Generic";
            }
            return formatter;
        }


        /// <summary>
        /// Loads an image file from the device package. Null is returned when there is no device or
        /// package, or when the stream cannot be obtained; the last case is logged.
        /// </summary>
        protected ImageSource GetImageSource(string resource)
        {
            if (this.Device == null || this.Device.Package == null)
            {
                return null;
            }
            using (Stream stream = this.Device.Package.GetFileStream(resource))
            {
                if (stream != null)
                {
                    BitmapImage imageSource = new BitmapImage();
                    imageSource.BeginInit();
                    // OnLoad makes EndInit read the whole stream into memory, so the image stays
                    // valid after the using block disposes the stream. Freeze makes the bitmap
                    // immutable and usable from other threads.
                    imageSource.CacheOption = BitmapCacheOption.OnLoad;
                    imageSource.StreamSource = stream;
                    imageSource.EndInit();
                    imageSource.Freeze();

                    stream.Close();
                    return imageSource;

                }
                else
                {
                    _Log.Error(string.Format("DataControl::GetImageSource:Failed to load Image Source. Unable to get stream object for the resource {0}", resource), LogType.FileOnly);
                    return null;
                }

            }

        }

        /// <summary>
        /// Parses the comma-separated Margin attribute with double.TryParse. Empty entries are
        /// dropped, so "5,,5" counts as two values. One value gives a uniform thickness. Two or
        /// three values are rejected and logged. Four or more use the first four as left, top,
        /// right, bottom, and the rest are ignored. Any unparsable value leaves Margin unchanged.
        /// Example: "2,4,2,4" gives Thickness(2,4,2,4).
        /// </summary>
        protected void SetMargin(ControlDefinition ctrlDefinition)
        {
            if (string.IsNullOrEmpty(ctrlDefinition.Margin))
            {
                _Log.Debug("DataControl::SetMargin: Failed to set Margin. No Margin definitions found", LogType.FileOnly);
                return;
            }
            double left_margin;
            double top_margin;
            double right_margin;
            double bottom_margin = 0;

            string[] Margin = ctrlDefinition.Margin.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);

            if (Margin.Count() == 1)
            {
                if (!double.TryParse(Margin[0].ToString(), out left_margin))
                {
                    this.Logger.Debug(string.Format("TabItemControl::SetMargin: Failed to set Margin. Left margin data {0} is invalid", Margin[0]), LogType.FileOnly);
                    return;
                }
                this.Margin = new Thickness(left_margin);
            }
            else if (Margin.Count() < 4)
            {
                _Log.Debug(string.Format("DataControl::SetMargin: Failed to set Margin for Control Definition {0}. Margin definition is invalid", ctrlDefinition.Name), LogType.FileOnly);
                return;
            }
            else
            {
                if (!double.TryParse(Margin[0].ToString(), out left_margin))
                {
                    _Log.Debug(string.Format("DataControl::SetMargin: Failed to set Margin for Control Definition {0}. Left margin data {1} is invalid", ctrlDefinition.Name, Margin[0]), LogType.FileOnly);
                    return;
                }
                if (!double.TryParse(Margin[1].ToString(), out top_margin))
                {
                    _Log.Debug(string.Format("DataControl::SetMargin: Failed to set Margin for Control Definition {0}. Top margin data {1} is invalid", ctrlDefinition.Name, Margin[1]), LogType.FileOnly);
                    return;
                }
                if (!double.TryParse(Margin[2].ToString(), out right_margin))
                {
                    _Log.Debug(string.Format("DataControl::SetMargin: Failed to set Margin for Control Definition {0}. Right margin data {1} is invalid", ctrlDefinition.Name, Margin[2]), LogType.FileOnly);
                    return;
                }

                if (!double.TryParse(Margin[3].ToString(), out bottom_margin))
                {
                    _Log.Debug(string.Format("DataControl::SetMargin: Failed to set Margin for Control Definition {0}. Bottom margin data {1} is invalid", ctrlDefinition.Name, Margin[3]), LogType.FileOnly);
                    return;
                }
                this.Margin = new Thickness(left_margin, top_margin, right_margin, bottom_margin);
            }

        }

        /// <summary>
        /// Matching is case-insensitive through ToLower; an empty or unrecognised value leaves the
        /// current alignment unchanged.
        /// </summary>
        protected void SetHorizontalAlignment(string hAlignment)
        {
            if (!string.IsNullOrEmpty(hAlignment))
            {
                switch (hAlignment.ToLower())
                {
                    case "left":
                        this.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                        break;
                    case "right":
                        this.HorizontalAlignment = System.Windows.HorizontalAlignment.Right;
                        break;
                    case "center":
                        this.HorizontalAlignment = System.Windows.HorizontalAlignment.Center;
                        break;
                    case "stretch":
                        this.HorizontalAlignment = System.Windows.HorizontalAlignment.Stretch;
                        break;
                    default:
                        break;

                }

            }
        }

        /// <summary>
        /// Same rules as SetHorizontalAlignment, for the four vertical values.
        /// </summary>
        protected void SetVerticalAlignment(string vAlignment)
        {
            if (!string.IsNullOrEmpty(vAlignment))
            {
                switch (vAlignment.ToLower())
                {
                    case "bottom":
                        this.VerticalAlignment = System.Windows.VerticalAlignment.Bottom;
                        break;
                    case "center":
                        this.VerticalAlignment = System.Windows.VerticalAlignment.Center;
                        break;
                    case "stretch":
                        this.VerticalAlignment = System.Windows.VerticalAlignment.Stretch;
                        break;
                    case "top":
                        this.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                        break;

                    default:
                        break;
                }

            }
        }

        /// <summary>
        /// The tooltip text is a resource key taken from the control definition's Description, else
        /// from the data item definition's. When neither exists, a collapsed ToolTip is assigned so
        /// nothing appears on hover. A missing device, controller or resource provider only logs
        /// and leaves the tooltip as it was.
        /// </summary>
        protected void SetToolTip()
        {

            if (this.Device == null)
            {
                this._Log.Error(string.Format("DataControl :: SetToolTip : Failed to set tooltip for definition {0}. Device is Null", this.Definition), uDPI.Log.LogType.FileOnly);
                return;
            }

            if (this.Controller == null || this.Controller.ResourceProvider == null)
            {
                this._Log.Error(string.Format("DataControl :: SetToolTip : Failed to set tooltip for definition {0}. Controller or ResourceProvider is Null", this.Definition), uDPI.Log.LogType.FileOnly);
                return;
            }

            if (!string.IsNullOrEmpty(Definition.Description))
            {
                this.ToolTip = this.Controller.ResourceProvider.GetString(Definition.Description);
            }
            else if (this.DataItem != null && this.DataItem.Definition != null && !string.IsNullOrEmpty(this.DataItem.Definition.Description))
            {
                this.ToolTip = this.Controller.ResourceProvider.GetString(this.DataItem.Definition.Description);
            }
            else
            {
                System.Windows.Controls.ToolTip toolTip = new System.Windows.Controls.ToolTip();
                toolTip.Visibility = Visibility.Collapsed;
                this.ToolTip = toolTip;
            }

        }
        #endregion

        #region DPIControl + Support for multi-language.
        /// <summary>
        /// Gets the Label text of the control.
        /// </summary>
        /// <value>The label text.</value>
        public string LabelText
        {
            get
            {
                return this._LabelText;
            }
            set
            {
                this._LabelText = value;
                this.OnPropertyChanged("LabelText");
            }
        }

        /// <summary>
        /// Apply the labels retrieved from resource provider.
        /// 1) Control definition label attribute has highest priority over the DataItem definition label.
        ///     i) If label attributes is defined in  control definition (EX:Name attribute of TabItemgroup 
        ///        is defined in control definition), then other controls UI can make use of the same label available in the control Definition.
        /// 2) If control definition doesn't have any label attribute then we need to use the attribute of the DataItem definition (data.label attribute is defined 
        ///    in the DataItem definition)
        /// </summary>
        protected virtual void ApplyLabels()
        {

            if (Device == null)
            {
                _Log.Error(string.Format("DataControl :: ApplyLabels : Failed to apply label for definition {0}. Device is Null", Definition), uDPI.Log.LogType.FileOnly);
                return;
            }

            string labelString = string.Empty;

            if (!string.IsNullOrEmpty(Definition.Label))
            {
                labelString = !string.IsNullOrEmpty(Definition.Label)? Definition.Label : DataItem.Definition.Label;
            }
            else if (this.DataItem != null && this.DataItem.Definition != null && !string.IsNullOrEmpty(this.DataItem.Definition.Label))
            {
                labelString = this.DataItem.Definition.Label;
            }

            if (Device.ResourceProvider == null)
            {
                _Log.Error(string.Format("DataControl :: ApplyLabels : Failed to apply label for definition {0}. Device ResourceProvider is Null", Definition), uDPI.Log.LogType.FileOnly);
                return;
            }
            LabelText = Device.ResourceProvider.GetString(labelString);
        }



        public void SetLabelText(string text)
        {

            this.LabelText = text;
        }
        /// <summary>
        /// The setter moves the change subscription. Removing before adding means reassigning the
        /// same item never doubles the handler, and assigning null simply detaches it. No property
        /// change is raised here.
        /// </summary>
        public DataItem LabelDataItem
        {
            get
            {
                return this._LabelDataItem;
            }
            set
            {
                if (_LabelDataItem != null)
                {
                    _LabelDataItem.PropertyChanged -= new PropertyChangedEventHandler(_LabelDataItem_PropertyChanged);
                }
                _LabelDataItem = value;

                if (_LabelDataItem != null)
                {
                    _LabelDataItem.PropertyChanged += new PropertyChangedEventHandler(_LabelDataItem_PropertyChanged);
                }
            }
        }

        /// <summary>
        /// Only "Value" changes update the label, which takes the item's Text.
        /// </summary>
        protected virtual void _LabelDataItem_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Value")
            {
                DataItem dataItem = sender as DataItem;
                if (dataItem != null)
                {
                    this.LabelText = dataItem.Text;
                }
            }
        }

        /// <summary>
        /// Looks the item up through the controller, which must be set, and routes it through the
        /// LabelDataItem setter so the subscription follows.
        /// </summary>
        public void SetLabelDataItem(string labelItemName)
        {
            LabelDataItem = this.Controller.GetOrCreateBindableDataItem(labelItemName) as DataItem;
        }


        #endregion

        #region Dispose

        /// <summary>
        /// For each bound item, the handler is removed before the item is disposed and the field is
        /// cleared, so a late notification cannot reach this control. The language subscription
        /// from Initialize is also removed. base.Dispose runs in every case, even when disposable
        /// is false.
        /// </summary>
        protected override void Dispose(bool disposable)
        {
            if (disposable)
            {
                if (_UnitDataItem != null)
                {
                    this._UnitDataItem.PropertyChanged -= new PropertyChangedEventHandler(this.OnUnitDataItemPropertyChanged);
                    _UnitDataItem.Dispose();
                    _UnitDataItem = null;
                }

                if (_DataItem != null)
                {
                    this._DataItem.PropertyChanged -= new PropertyChangedEventHandler(this.OnDataItemPropertyChanged);
                    _DataItem.Dispose();
                    _DataItem = null;

                }

                if (_LabelDataItem != null)
                {
                    _LabelDataItem.PropertyChanged -= new PropertyChangedEventHandler(_LabelDataItem_PropertyChanged);
                    _LabelDataItem.Dispose();
                    _LabelDataItem = null;
                }

                if (_LowerLimitDataItem != null)
                {
                    _LowerLimitDataItem.PropertyChanged -= new PropertyChangedEventHandler(this.LowerLimitDataItemPropertyChanged);
                    _LowerLimitDataItem.Dispose();
                    _LowerLimitDataItem = null;
                }

                if (_UpperLimitDataItem != null)
                {
                    _UpperLimitDataItem.PropertyChanged -= new PropertyChangedEventHandler(this.UpperLimitDataItemPropertyChanged);
                    _UpperLimitDataItem.Dispose();
                    _UpperLimitDataItem = null;
                }

                if (this.Device != null)
                {
                    if (this.Device.ResourceProvider != null)
                    {
                        this.Device.ResourceProvider.LanguageChanged -= new uDPI.Localization.LanguageChangedDelegate(this.OnLanguageChanged);
                    }
                }
            }
            base.Dispose(disposable);
        }

        #endregion
    }

}
