using System;
using System.ComponentModel;
using System.Linq;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Data;
using uDPI.DataTypes;
using uDPI.DataTypes.DataValues;
using uDPI.Device;
using uDPI.Localization;
using uDPI.Log;
using uDPI.Util;


namespace DeviceSD1.Controls
{
    /// <summary>
    /// View model of a data item whose values come from an enumeration.
    /// </summary>
    public class EnumDataItem : DataItem
    {
        /// <summary>
        /// Property to hold enumeration definition from DD
        /// </summary>
        protected EnumerationDefinition _EnumerationDefinition;

        /// <summary>
        /// Field  for holding Current Enumeration item
        /// </summary>
        public EnumItem _CurrentEnumDataValue;

        /// <summary>
        /// Property to get/set Current Enumeration item
        /// </summary>
        public EnumItem CurrentEnumDataValue
        {
            get { return _CurrentEnumDataValue; }
            set { _CurrentEnumDataValue = value; }
        }

        /// <summary>
        /// Property to get/set Enum items

        /// </summary>
        public uDPI.Data.Enumeration Enumeration { get; set; }

        /// <summary>
        /// EnumDataItem constructor to initialize the instance.
        /// </summary>
        /// <param name="dataItemDefinition">Device definition</param>
        /// <param name="device">client device</param>
        /// <param name="logger">error logger</param>
        public EnumDataItem(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            _Log = logger;
            Enumeration = new uDPI.Data.Enumeration();            

            if (_Definition == null || _Device == null || _Device.FDADeviceConfiguration == null)
            {
                _Log.Debug("EnumDataItem :: Device Definition is Null", LogType.API);
                return;
            }

            // if there is enumeration defined against the data item then populate Enumeration values too
            if (!string.IsNullOrEmpty(_Definition.Enum))
                this.AttachEnumeration(_Device.FDADeviceConfiguration.GetEnumeration(_Definition.Enum));
        }

        /// <summary>
        /// Override class for dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (Enumeration != null)
                {
                    foreach (EnumItem enumItem in Enumeration)
                    {
                        if (enumItem != null)
                        {
                            enumItem.PropertyChanged -= dataValue_PropertyChanged;
                            enumItem.Dispose();
                        }
                    }
                    Enumeration.Dispose();
                    Enumeration = null;

                }

                if (CurrentEnumDataValue != null)
                {
                    CurrentEnumDataValue.Dispose();
                    CurrentEnumDataValue = null;
                }
                _EnumerationDefinition = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Attach enumeration to DataItem
        /// </summary>
        /// <param name="enumerationDefinition">EnumerationDefinition instance</param>
        public virtual void AttachEnumeration(EnumerationDefinition enumerationDefinition)
        {
            RemoveAllEnumItems();
            _EnumerationDefinition = enumerationDefinition;
            RefreshEnumItems();
            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// This method overrides the base method to recreate the list of enumerations
        /// </summary>
        /// <param name="culture">Culture to which the enumerations need to be translated</param>
        public override void OnCultureChanged(string culture)
        {
            AttachEnumeration(_EnumerationDefinition);
        }

        /// <summary>
        /// Get the formatted text of this data item definition.
        /// </summary>
        public override void GetFormatedText()
        {
            if (Enumeration == null || Value == null)
                return;

            var displayItem = Enumeration.Where(E => (E.Value).ToString().Equals(Value.ToString())).FirstOrDefault();

            _Text = displayItem == null ? Value.ToString() : displayItem.Text;


        }

        /// <summary>
        /// Set incoming value to datavalue
        /// </summary>
        /// <param name="value"></param>
        public override void SetValue(object value)
        {

            if (value == null || _Definition == null)
                return;

            CurrentEnumDataValue = value as EnumItem;
            if (!(value is EnumItem))
            {
                if (_Definition.DataType == "Bool")
                {
                    if (value.ToString() == "1" || value.ToString() == "0")
                    {
                        value = value.ToString() == "1" ? true : false;
                    }
                    else
                    {
                        bool bResult = false;
                        if (!Boolean.TryParse(value.ToString(), out bResult))
                        {
                            _Log.Error(String.Format("BindableEnumDataItem:: SetValue :Failed to get converted value. Value {0} is not able to convert to bool type", value), LogType.API);

                        }

                        value = bResult;
                    }
                }

                CurrentEnumDataValue = Enumeration.Where(E => (E.Value).ToString().Equals(value.ToString())).FirstOrDefault();
            }

            if (CurrentEnumDataValue == null)
                return;

            _UserValue = CurrentEnumDataValue.Value;

            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Manualy added value to Datavalue
        /// </summary>
        /// <param name="value"></param>
        /// <param name="setHot"></param>
        public void SetManualValue(object value, bool setHot)
        {
            if (value == null)
            {
                _Log.Info("EnumDataItem :: SetManualValue : value is Null.", LogType.API);
                return;
            }
            CurrentEnumDataValue = value as EnumItem;
            if (!(value is EnumItem))
            {
                CurrentEnumDataValue = Enumeration.Where(E => (E.Value).ToString().Equals(value.ToString())).FirstOrDefault();
            }

            if (CurrentEnumDataValue == null)
            {
                _Log.Error("EnumDataItem :: SetManualValue : CurrentEnumDataValue is NUll.", LogType.API);
                return;
            }

            OldValue = _UserValue;

            Value = CurrentEnumDataValue.Value;

            IsHot = setHot;
        }

        /// <summary>
        /// Set incoming value to datavalue
        /// </summary>
        /// <param name="value"></param>
        public override void SetUserValue(object value)
        {
            if (value == null || Enumeration == null)
                return;

            CurrentEnumDataValue = value as EnumItem;

            if (!(value is EnumItem))
            {
                CurrentEnumDataValue = Enumeration.Where(E =>
                    E.Text.Equals(value.ToString()) || E.Name.Equals(value.ToString())).FirstOrDefault();
            }

            if (CurrentEnumDataValue == null)
            {
                _Log.Error("EnumDataItem :: SetUserValue : CurrentEnumDataValue is Null.", LogType.API);
                return;
            }

            OldValue = _UserValue;

            base.SetUserValue(CurrentEnumDataValue.Value);

            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
        }

        /// <summary>
        /// Function to set Data Item value
        /// </summary>
        /// <param name="value">value to set</param>
        public void SetDataItemValue(object value)
        {
            if (value == null)
                return;

            _UserValue = value;
            CurrentEnumDataValue = new EnumItem(value.ToString(), value, _Log);
            OnPropertyChanged("Value");
        }

        /// <summary>
        /// Set value from ReadResult
        /// </summary>
        public override void SetDeviceValue(ReadResult readResult)
        {
            if (readResult == null || IsHot)
                return;
            ForceSetDeviceValue(readResult);
        }

        /// <summary>
        /// Method to set Current enumeration item
        /// </summary>
        public void SetCurrentEnumItem()
        {
            if (Value == null || Enumeration == null)
                return;

            EnumItem enumItem = Enumeration.Where(E => (E.Value).ToString().Equals(Value.ToString())).FirstOrDefault();
            if (enumItem != null)
                this.SetCurrentDataItem(enumItem);
        }


        /// <summary>
        /// Set device variable value even if it is hot
        /// </summary>
        /// <param name="readResult"></param>
        public override void ForceSetDeviceValue(ReadResult readResult)
        {
            if (readResult == null || readResult.GetValue() == null)
                return;

            SetValue(readResult.GetValue());
            SetDeviceValue(readResult.GetValue());
            SetCurrentEnumItem();
            OnPropertyChanged("Value");
        }

        /// <summary>
        /// Method to get value based on data type
        /// </summary>
        /// <param name="dataType">data type of the value</param>
        /// <param name="elementValue">actual value</param>
        /// <param name="unitValue">type casted </param>
        protected void SetUnitValue(string dataType, string elementValue, out object unitValue)
        {
            unitValue = elementValue;

            switch (dataType)
            {
                case "Bool":
                    if (!string.IsNullOrEmpty(elementValue))
                    {
                        bool result = false;
                        bool.TryParse(elementValue, out result);
                        unitValue = result;
                    }
                    break;

                case "Int8":
                case "Int16":
                case "Int24":
                case "Int32":
                    if (!string.IsNullOrEmpty(elementValue))
                    {
                        int result = 0;
                        int.TryParse(elementValue, out result);
                        unitValue = result;
                    }
                    break;

                case "Byte":
                case "UInt16":
                case "UInt24":
                case "UInt32":
                    if (!string.IsNullOrEmpty(elementValue))
                    {
                        uint result = 0;
                        uint.TryParse(elementValue, out result);
                        unitValue = result;
                    }
                    break;

                case "String":
                    unitValue = elementValue;
                    break;

                case "Float":
                    if (!string.IsNullOrEmpty(elementValue))
                    {
                        float result = 0;
                        float.TryParse(elementValue, out result);
                        unitValue = result;
                    }
                    break;

                default:
                    if (!string.IsNullOrEmpty(elementValue))
                    {
                        int result = 0;
                        int.TryParse(elementValue, out result);
                        unitValue = result;
                    }
                    break;
            }
        }

        /// <summary>
        /// Method to refresh enum items if DD is changed.
        /// </summary>
        public virtual void RefreshEnumItems()
        {
            if (_EnumerationDefinition == null)
            {
                _Log.Debug("EnumDataItem :: RefreshEnumItems : EnumerationDefination is Null.", LogType.API);
                return;
            }

            // iterate through the enumeration definition and then create enum item and add it to Enumeration collection
            foreach (IConfigurationElement childItem in _EnumerationDefinition.Children)
            {
                EnumItemDefinition enumItemDefinition = (EnumItemDefinition)childItem;
                if (_Device == null)
                {
                    _Log.Debug("EnumDataItem :: RefreshEnumItems : Device is Null", LogType.API);
                    return;
                }
                if (enumItemDefinition != null)
                {
                    if (string.IsNullOrEmpty(enumItemDefinition.IncludeIf) || _Device.IsFeatureSetMatch(enumItemDefinition.IncludeIf))
                    {
                        if (_Definition == null)
                            return;
                        object value = enumItemDefinition.Value;
                        SetUnitValue(_Definition.DataType, enumItemDefinition.Value, out value);

                        string textValue = string.Empty;
                        if (!string.IsNullOrEmpty(enumItemDefinition.PrefixLabel))
                        {
                            textValue += _ResourceProvider.GetString(enumItemDefinition.PrefixLabel);
                            textValue += enumItemDefinition.Delimiter;
                        }
                        textValue += _ResourceProvider.GetString(enumItemDefinition.Label);

                        EnumItem item = new EnumItem(enumItemDefinition.Name, value, textValue, _Log);
                        item.EnumItemDefinition = enumItemDefinition;
                        this.AddEnumItem(item);
                    }
                }
            }

            if (Enumeration == null)
                return;

            if (CurrentEnumDataValue != null && !Enumeration.Contains(CurrentEnumDataValue))
            {
                CurrentEnumDataValue = null;
            }
            if(_Definition == null)
                return;

            if (_Definition.IsSort)
            {
                foreach (EnumItem enumItem in Enumeration.OrderBy(item => item.Text))
                {
                    Enumeration.Remove(enumItem);
                    Enumeration.Add(enumItem);
                }
            }
        }

        /// <summary>
        /// Add enum item with the specified enum name to Enumeration.
        /// </summary>
        /// <param name="Item">enum name to create EnumItem</param>
        public void AddEnumItem(string Item)
        {
            EnumItem enumItem = this.GetEnumItem(Item);
            if (enumItem == null)
                return;

            Enumeration.Add(enumItem);
            enumItem.PropertyChanged += new PropertyChangedEventHandler(dataValue_PropertyChanged);
        }

        /// <summary>
        /// Add enum item with the specified enum item into Enumeration
        /// </summary>
        /// <param name="dataValue">EnumItem to be added into Enumeration</param>
        public void AddEnumItem(EnumItem dataValue)
        {
            if (dataValue == null || Enumeration == null)
                return;

            Enumeration.Add(dataValue);
            dataValue.PropertyChanged += new PropertyChangedEventHandler(dataValue_PropertyChanged);
        }

        private void dataValue_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "Visible")
            {
                this.OnPropertyChanged("Enumeration");
            }
        }

        /// <summary>
        /// Get the current enum item
        /// </summary>
        /// <returns>The current enum item</returns>
        public EnumItem GetCurrentDataItem()
        {
            return this.CurrentEnumDataValue;
        }

        /// <summary>
        /// Set current enum item to the specified enum item.
        /// </summary>
        /// <param name="selectedDataItem">enum item set to current enum item</param>
        public void SetCurrentDataItem(EnumItem selectedDataItem)
        {
            if (selectedDataItem == null)
                return;

            this.CurrentEnumDataValue = selectedDataItem;
            Value = selectedDataItem.Value;
            OnPropertyChanged("Value");

        }

        /// <summary>
        /// Set current enum item based on its index
        /// </summary>
        /// <param name="index">enum item index set to current enum item</param>
        public void SetCurrentDataItem(int index)
        {
            EnumItem selectedItem = GetEnumItem(index);
            this.SetCurrentDataItem(selectedItem);
        }

        /// <summary>
        /// Set current enum item based on its name
        /// </summary>
        /// <param name="name">enum item name set to current enum item</param>
        public void SetCurrentDataItem(string name)
        {
            EnumItem selectedDataItem = this.GetEnumItem(name);
            this.SetCurrentDataItem(selectedDataItem);
        }

        /// <summary>
        /// Method will take input as value and set enum's current item.
        /// </summary>
        /// <param name="value"></param>
        public void SetEnumCurrentDataItem(string value)
        {
            if (_EnumerationDefinition == null)
                return;

            var enumItemDefinition = _EnumerationDefinition.GetItemMatchingValue(value);

            if (enumItemDefinition == null)
                return;

            this.SetCurrentDataItem(enumItemDefinition.Name);
        }

        /// <summary>
        /// Get enum item based on the passed index
        /// </summary>
        /// <param name="index">enum item index to get</param>
        public EnumItem GetEnumItem(int index)
        {
            if (Enumeration == null)
                return null;
            return this.Enumeration[index];
        }

        /// <summary>
        /// Remove the enum item based on the passed index
        /// </summary>
        /// <param name="index">enum item index to remove</param>
        public void RemoveEnumItem(int index)
        {
            if (Enumeration == null)
                return;

            EnumItem enumItem = Enumeration[index];
            this.RemoveEnumItem(enumItem);
        }

        /// <summary>
        /// Remove all enum items from Enumeration
        /// </summary>
        public void RemoveAllEnumItems()
        {
            if (Enumeration != null)
            {
                Enumeration.Clear();
                _CurrentEnumDataValue = null;
            }
        }

        /// <summary>
        /// Remove the specified eEnum item from Enumeration
        /// </summary>
        /// <param name="enumItem">enum item to remove</param>
        public void RemoveEnumItem(EnumItem enumItem)
        {
            if (enumItem == null || Enumeration == null)
                return;
            Enumeration.Remove(enumItem);
            OnPropertyChanged("Enumeration");
        }

        /// <summary>
        /// Remove the enum item based on the passed name
        /// </summary>
        /// <param name="name">enum item name to remove</param>
        public void RemoveEnumItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);
            if (enumItem != null)
            {
                this.RemoveEnumItem(enumItem);
            }
        }

        /// <summary>
        /// Show the enum item based on the passed index
        /// </summary>
        /// <param name="index">enum item index set to show</param>
        public void ShowItem(int index)
        {
            EnumItem enumItem = GetEnumItem(index);
            this.ShowItem(enumItem);
        }

        /// <summary>
        /// Show the enum item based on the passed name
        /// </summary>
        /// <param name="name">enum item name set to show</param>
        public void ShowItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);
            this.ShowItem(enumItem);
        }

        /// <summary>
        /// Show the specified enum item from Enumeration
        /// </summary>
        /// <param name="enumItem">enum item to show</param>
        public void ShowItem(EnumItem enumItem)
        {
            if (enumItem == null)
                return;
            enumItem.Visible = true;
        }

        /// <summary>
        /// Hide the enum item based on the passed index
        /// </summary>
        /// <param name="index">enum item index set to hide</param>
        public void HideItem(int index)
        {
            EnumItem enumItem = GetEnumItem(index);
            this.HideItem(enumItem);
        }

        /// <summary>
        /// Hide the enum item based on the passed name
        /// </summary>
        /// <param name="name">enum item name set to hide</param>
        public void HideItem(string name)
        {
            EnumItem enumItem = GetEnumItem(name);
            this.HideItem(enumItem);
        }

        /// <summary>
        /// Hide the specified enum item from Enumeration
        /// </summary>
        /// <param name="enumItem">enum item to hide</param>
        public void HideItem(EnumItem enumItem)
        {
            if (enumItem == null)
                return;
            enumItem.Visible = false;
        }

        /// <summary>
        /// Get enum item based on the passed name
        /// </summary>
        /// <param name="name">enum item name to get</param>
        public EnumItem GetEnumItem(string name)
        {
            if (Enumeration == null)
                return null;
            return this.Enumeration.GetEnumItem(name);
        }

        /// <summary>
        /// Force refresh the enum items
        /// </summary>
        public void Refresh()
        {
            this.OnPropertyChanged("Enumeration");
        }
    }
}
