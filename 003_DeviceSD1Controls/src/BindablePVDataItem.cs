using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Data;
using uDPI.Device;
using uDPI.DataTypes.DataValues;
using uDPI.Delegates;
using uDPI.DataTypes;
using uDPI.Localization;
using uDPI.Log;
using uDPI.Util;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Bindable class to hold bindable data item object pointing to enum data items
    /// </summary>
    public class BindablePVDataItem : EnumDataItem
    {
        #region Fields

        /// <summary>
        /// Collection of Bindable items
        /// </summary>
        DataItemCollection _BindableItemCollection;

        #endregion

        #region Constructor

        /// <summary>
        /// BindablePVDataItem constructor to initialize the instance.
        /// </summary>
        /// <param name="dataItemDefinition">Device definition</param>
        /// <param name="device">client device</param>
        /// <param name="logger">error logger</param>
        public BindablePVDataItem(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            _BindableItemCollection = new DataItemCollection();
        }

        #endregion

        #region Private Method

        /// <summary>
        /// Create data item object with name passed
        /// </summary>
        /// <param name="dataItemName"></param>
        /// <returns></returns>
        DataItem GetOrCreateBindableDataItem(string dataItemName)
        {
            DataItem bindableDataItem = null;

            if (_BindableItemCollection == null)
                _BindableItemCollection = new DataItemCollection();

            if (_BindableItemCollection.Contains(dataItemName))
            {
                bindableDataItem = _BindableItemCollection[dataItemName] as DataItem;
            }
            else
            {
                if (_Device == null)
                {
                    _Log.Error("BindablePVDataItem :: GetOrCreateBindableDataItem : Device is Null.", LogType.API);
                    return bindableDataItem;
                }
                bindableDataItem = _Device.CreateBindableDataItem(dataItemName, _OperationMode) as DataItem;
                _BindableItemCollection.Add(bindableDataItem);

            }
            return bindableDataItem;
        }

        #endregion

        #region public Method

        /// <summary>
        /// Set incoming value to datavalue
        /// </summary>
        public override void SetValue(object value)
        {
            base.SetValue(value);
        }


        /// <summary>
        /// Overrided Dispose
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (_BindableItemCollection != null)
                {
                    _BindableItemCollection.Dispose();
                    _BindableItemCollection = null;
                }
            }

            base.Dispose(disposing);
        }

        #endregion
    }
}
