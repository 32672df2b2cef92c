/*
 * Holds one configured variable as two values: the value last read from the device and the value
 * the user entered. Each value is formatted through the device when the definition has a display
 * format or a dynamic precision. User edits go through SetUserValue, which stores the formatted
 * entry, compares it with the device value and sets the base class's hot flag, which in turn
 * updates the status icon and tooltip. Device reads go through SetDeviceValue, which updates the
 * device value and, only while the item is not hot, the user value too. GetWritableValue and
 * GetItemToRead build the write and read requests for the item's name.
 */
using System;
using uDPI.Common;
using uDPI.Data;
using uDPI.Util;
using uDPI.Localization;
using uDPI.Log;
using uDPI.Device;
using uDPI.DataTypes;
using uDPI.Configuration;


namespace DeviceSD1.Controls
{
    public class DataItem : DataItemBase,IDataItem,IDisposable
    {

        /// <summary>
        /// Private delegate fields behind the four explicit events below. The On... helpers near
        /// the end raise them, and a null field means there are no subscribers, so nothing is
        /// raised.
        /// </summary>
        private DataItemEventArgs.DataItemHiddenEventDelegate _DataItemHidden;
        private DataItemEventArgs.DataItemVisibleEventDelegate _DataItemVisible;
        private DataItemEventArgs.DataItemEnabledEventDelegate _DataItemEnabled;
        private DataItemEventArgs.DataItemDisabledEventDelegate _DataItemDisabled;

        /// <summary>
        /// Operation mode given at construction, available to derived classes.
        /// </summary>
        protected OperationMode _OperationMode;
        
        public event DataItemEventArgs.DataItemHiddenEventDelegate DataItemHidden
        {
            add
            {
                _DataItemHidden += value;
            }
            remove
            {
                _DataItemHidden -= value;
            }
        }

        public event DataItemEventArgs.DataItemVisibleEventDelegate DataItemVisible
        {
            add
            {
                _DataItemVisible += value;
            }
            remove
            {
                _DataItemVisible -= value;
            }
        }

        public event DataItemEventArgs.DataItemEnabledEventDelegate DataItemEnabled
        {
            add
            {
                _DataItemEnabled += value;
            }
            remove
            {
                _DataItemEnabled -= value;
            }
        }

        public event DataItemEventArgs.DataItemDisabledEventDelegate DataItemDisabled
        {
            add
            {
                _DataItemDisabled += value;
            }
            remove
            {
                _DataItemDisabled -= value;
            }
        }

        /// <summary>
        /// Cached result of GetFormatedText. It starts empty and keeps its last value when Value is
        /// null.
        /// </summary>
        protected string _Text=String.Empty;
        public DataItem(uDPI.Common.VariableDefinition dataItemDefinition, IClientDevice device,  IResourceProvider stringProvider, ILogger logger, OperationMode operationMode) : base(dataItemDefinition, device, stringProvider, logger)
        {
            _Log = logger;
            _OperationMode = operationMode;

        }

        public virtual string Text
        {
            get
            {
                // The text is rebuilt on every read, so an override of GetFormatedText in a
                // subclass decides what bindings see.
                GetFormatedText();
                return _Text;
            }
            set
            {
                // _TextChangeNotify starts false, and SetValue turns it off while raising change
                // notifications. A Text write made during those notifications, or before any
                // non-null value was set, is therefore not taken as a user edit.
                if(_TextChangeNotify)
                {
                    SetUserValue(value);
                }
            }
        }

        public object UserValue
        {
            get
            {
                // Returns the user value, not the device value.
                return this.Value;
            }
            set
            {
                SetUserValue(value);
            }
        }
        
        /// <summary>
        /// Set by SetUserValue to the device value held just before the edit, not to the previous
        /// user value.
        /// </summary>
        public object OldValue
        {
            get;
            set;

        }

        public string ValidationError
        {
            get;
            set;
        }

        public virtual void GetFormatedText()
        {
            // With no value the cached text is left as is, so Text returns the previous text,
            // which is empty at first.
            if(Value==null)
            {
                return;
            }
            _Text = this.Value.ToString();
        }

        public virtual void SetUserValue(object value)
        {
            if (_Definition == null)
            {
                _Log.Error("DataItem :: SetUserValue : Definition is Null.", LogType.FileAndConsole);
                return;
            }
            // Null or empty input is rejected for every data type except "String", where an empty
            // entry is accepted.
            if((value==null)||(string.IsNullOrEmpty(value.ToString())))
            {
                if (_Definition.DataType != "String")
                {
                    _Log.Error("DataItem :: SetUserValue : UserValue is Null", LogType.FileAndConsole);
                    return;
                }
            }


            // Recorded before formatting so that listeners can compare the edit with the device
            // value it replaces.
            this.OldValue = _DeviceValue;
            SetFormatedValue(value);
 
            //Check for Hot value
            ValueComparer comparer= new ValueComparer(_Definition.DataType,_Log);
            // A differing value marks the item hot. For example, a device value of 5 and an entry
            // of 7 compare non-zero, so IsHot becomes true and, unless the data is invalid, the
            // base sets status Valid with the edit icon. Entering 5 again clears the flag back to
            // Dynamic or Normal.
            if(comparer.Comapre(_DeviceValue,this.Value)!=0)
            {
                this.IsHot = true;
            }
            else
            {
                this.IsHot = false;
            }
            // Raised after the hot flag is set, so listeners already see the new status.
            OnUserValueChanged(this, new DataItemEventArgs(this));
        }

        public virtual void SetUserChangedValue(object value)
        {
            // Raises the user change event without storing the argument; listeners read the value
            // already held.
            OnUserValueChanged(this, new DataItemEventArgs(this));
        }

        public void SetFormatedValue(object userValue)
        {
            if(_Definition==null||_Device==null)
            {
                return;
            }
            // DisplayFormat takes precedence over DynamicPrecision, and with neither the value is
            // stored unformatted. Storing goes through Value, so a null result is ignored by
            // SetValue and the old value stays.
            if (string.IsNullOrEmpty(_Definition.DisplayFormat) == false)
            {
                this.Value = _Device.GetFormattedText(_Definition.Formatter, userValue, _Definition.DisplayFormat);
            }
            else if (string.IsNullOrEmpty(_Definition.DynamicPrecision) == false)
            {
                this.Value = _Device.GetFormattedText(_Definition.Formatter, userValue, _Definition.DynamicPrecision);

            }
            else
            {
                this.Value = userValue;
            }
        }

        /// <summary>
        /// Raise helpers for the visibility and enabled events. Each one passes this item in the
        /// event arguments.
        /// </summary>
        protected void OnDataItemHidden()
        {
            if (_DataItemHidden != null)
            {
                _DataItemHidden(this, new DataItemEventArgs(this));
            }

        }
        protected void OnDataItemVisible()
        {
            if (_DataItemVisible != null)
            {
                _DataItemVisible(this, new DataItemEventArgs(this));
            }

        }
        protected void OnDataItemEnabled()
        {
            if (_DataItemEnabled != null)
            {
                _DataItemEnabled(this, new DataItemEventArgs(this));
            }

        }
        protected void OnDataItemDisabled()
        {
            if (_DataItemDisabled != null)
            {
                _DataItemDisabled(this, new DataItemEventArgs(this));
            }
        }

        /// <summary>
        /// Overrides the base store. A null value is ignored, and all three bindable properties
        /// that derive from the user value are announced together.
        /// </summary>
        public override void SetValue(object value)
        {
            if (value == null)
            {
              return;
            }
            // Blocks Text setter writes while bindings refresh from these notifications; the flag
            // is turned back on at the end.
            _TextChangeNotify = false;
            _UserValue = value;
            OnPropertyChanged("Value");
            OnPropertyChanged("Text");
            OnPropertyChanged("UserValue");
            _TextChangeNotify = true;

        }

        public override string ToString()
        {
            // For example, an item named Speed with text 12 gives "Speed = 12".
            return string.Format("{0} = {1}", Name, Text);
        }

        public virtual void SetDeviceValue(ReadResult readResult)
        {
            if(readResult==null)
            {
                _Log.Error("DataItem :: SetDeviceValue : ItemValueResult is Null.", LogType.FileAndConsole);
                return;
            }
            // Updates the device value first. That call raises DeviceValueChanged only when the
            // value differs, and ReadCompleted on every read.
            SetDeviceValue(readResult.GetValue());

            // A hot item keeps the user's pending edit. Otherwise the read value replaces it: the
            // first assignment stores the raw value and the second replaces it with the formatted
            // one.
            if(this.IsHot==false)
            {
                this.Value=readResult.GetValue();
                SetFormatedValue(this.Value);
            }
        }

        protected void SetDeviceValue(object value)
        {
            if(_Definition==null)
            {
                _Log.Debug("DataItem :: SetDeviceValueInternal : Definition is Null.", LogType.FileAndConsole);
                return;
            }
              
            ValueComparer comparer= new ValueComparer(_Definition.DataType, _Log);
            // Only a value that compares different is stored and announced. An equal read leaves
            // DeviceValue untouched but still completes the read below.
            if(comparer.Comapre(_DeviceValue,value)!=0)
            {
              if (string.IsNullOrEmpty(_Definition.DisplayFormat)==false)
              {
                this.DeviceValue = _Device.GetFormattedText(_Definition.Formatter,value, _Definition.DisplayFormat);
              }
              else if(string.IsNullOrEmpty(_Definition.DynamicPrecision) == false)
              {
                this.DeviceValue = _Device.GetFormattedText(_Definition.Formatter,value, _Definition.DynamicPrecision);
              }
              else
              {
                this.DeviceValue = value;
              }
              OnDeviceValueChanged(this, new DataItemEventArgs(this));
            }
            // Raised for every read that gets past the definition check, changed or not, so
            // listeners can track completion separately from changes.
            OnReadCompleted(this, new DataItemEventArgs(this));

        }

        public virtual void ForceSetDeviceValue(ReadResult itemResult)
        {
            if(itemResult==null)
            {
                _Log.Error("DataItem::ForceSetDeviceValue:Failed to set the value, invalid input arguments received.", LogType.FileAndConsole);

                return;
            }
            // Unlike the ReadResult overload of SetDeviceValue, this overwrites the user value
            // even while the item is hot. It then updates the device value from the same object.
            this.Value=itemResult.GetValue();
            SetDeviceValue(this.Value);
        }

        public virtual void ForceSetDeviceValue(object itemValueResult)
        {
            if(itemValueResult==null)
            {
                _Log.Debug("DataItem :: ForceSetDeviceValue : Error to load itemValue Result.", LogType.FileAndConsole);
                return;
            }
            this.Value=itemValueResult;
            SetDeviceValue(this.Value);
        }

        public virtual WriteSpecifier GetWritableValue()
        {
            if(_Definition==null)
            {
                _Log.Error("DataItem::GetWritableValue:Failed to get the writable values, Definition is null for requested item", LogType.FileAndConsole);
                return null;
            }
            // The user value is converted into a typed DataValue using the definition's data type
            // name, then paired with the item name to form the write request.
            uDPI.DataTypes.DataValues.DataValue dataValue = uDPI.DataTypes.DataValues.DataValue.GetDataValue(DPIUtility.GetDataType(_Definition.DataType), this.Value);
           
          return new WriteSpecifier(_Definition.Name,dataValue);

            
        }

        public virtual ReadSpecifier GetItemToRead()
        {
        
            if(_Definition==null)
            {
                _Log.Error("DataItem::GetItemToRead:Failed to get the Read Item Specifier, Definition is null for requested item", LogType.FileAndConsole);
                return null;
            }
            // Reads are requested by name only; without a definition the method returns null.
            return new ReadSpecifier(_Definition.Name);
        }

    }
}
