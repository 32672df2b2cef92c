namespace DeviceSD1.Controls
{
    using System;
    using System.ComponentModel;
    using System.Linq;
    using uDPI.Common;
    using uDPI.Core;
    using uDPI.Data;
    using uDPI.DataTypes;
    using uDPI.Device;
    using uDPI.Localization;
    using uDPI.Log;
    using uDPI.Util;

    /// <summary>
    /// This class will store the data item related to PV Unit
    /// </summary>
    public class BindablePVUnitDataItem : EnumDataItem
    {
        /// <summary>
        /// Private data member part the collection of binding relate data item
        /// </summary>
        private DataItemCollection _BindableItemCollection;

        /// <summary>
        /// Initializes a new instance of the BindablePVUnitDataItem class
        /// </summary>
        /// <param name="dataItemDefinition">Data item definition instance object</param>
        /// <param name="device">device instance object</param>
        /// <param name="stringProvider">localization provider instance object</param>
        /// <param name="logger">logger instance object</param>
        /// <param name="mode">mode instance object</param>
        public BindablePVUnitDataItem(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            this._Log = logger;
            this._BindableItemCollection = new DataItemCollection();
        }

        /// <summary>
        /// This method will be retrieve the instance of the DataItem class from the Bindable Data Item.
        /// </summary>
        /// <param name="dataItemName">data item name which need to look-up from the collection or device</param>
        /// <returns>Instance of the DataItem class from the Collection of Bindable Data Item or from Device</returns>
        private DataItem GetOrCreateBindableDataItem(string dataItemName)
        {
            DataItem dataItem = null;

            if (this._BindableItemCollection == null)
            {
                this._BindableItemCollection = new DataItemCollection();
            }

            if (this._BindableItemCollection.Contains(dataItemName))
            {
                dataItem = this._BindableItemCollection[dataItemName] as DataItem;
            }
            else
            {
                if (this._Device == null)
                {
                    return dataItem;
                }

                dataItem = this._Device.CreateBindableDataItem(dataItemName, this._OperationMode) as DataItem;
                this._BindableItemCollection.Add(dataItem);
            }

            return dataItem;
        }

        /// <summary>
        /// This method will be used to set the Value for the Bindable Data Item
        /// </summary>
        /// <param name="value">value need to set for bindable item</param>
        public override void SetValue(object value)
        {
            base.SetValue(value);

            bool bResult = false;
            try
            {
                if (value is EnumItem)
                {
                    this.CurrentEnumDataValue = value as EnumItem;
                    this._UserValue = this.CurrentEnumDataValue.Value;
                }
                else
                {
                    if (this.Enumeration == null)
                    {
                        return;
                    }

                    foreach (EnumItem enumItem in this.Enumeration)
                    {
                        if (enumItem.Value.ToString() == value.ToString())
                        {
                            this.CurrentEnumDataValue = enumItem;
                            this._UserValue = this.CurrentEnumDataValue.Value;
                            bResult = true;
                            break;
                        }
                    }

                    if (!bResult && this.Definition != null && this.Definition.DataType == "Bool")
                    {
                        try
                        {
                            string val = "False";
                            if (value.ToString() == "1")
                            {
                                val = "True";
                            }

                            foreach (EnumItem enumItem in this.Enumeration)
                            {
                                if (enumItem != null && enumItem.Value != null && enumItem.Value.ToString() == val.ToString())
                                {
                                    this.CurrentEnumDataValue = enumItem;
                                    this._UserValue = this.CurrentEnumDataValue.Value;
                                    bResult = true;
                                    break;
                                }
                            }
                        }
                        catch (Exception exception)
                        {
                            this._Log.Exception("SetValue Exception occurred", exception);
                        }
                    }

                    if (!bResult)
                    {
                        this._UserValue = value;
                        this.CurrentEnumDataValue = null;
                    }
                }
            }
            catch (Exception ex)
            {
                this._Log.Exception("Error in SetValue ", ex);
            }

            this.OnPropertyChanged("Value");
            this.OnPropertyChanged("Text");
        }

        /// <summary>
        /// This method will be used to update the Related Item for the current Bindable Item
        /// </summary>
        /// <param name="readResult">read result instance object</param>
        public override void UpdateRelatedItem(ReadResult readResult)
        {
            Guard.ArgumentNotNull(readResult, "ReadResult");

            foreach (EnumItem enumItem in this.Enumeration)
            {
                if (enumItem.Value == null || readResult.GetValue() == null)
                {
                    this._Log.Error("BindablePVUnitDataItem::UpdateRelatedItem:Failed to updated related items, enumeration item value missing");
                    return;
                }

                if (enumItem.Value.ToString() == readResult.GetValue().ToString())
                {
                    VariableDefinition dataDefinition = this._Device.FDADeviceConfiguration.GetVariableDefinition(enumItem.Name);
                    if (dataDefinition == null)
                    {
                        this._Log.Error("BindablePVUnitDataItem::UpdateRelatedItem:Failed to updated related items, Unable to find the unit tag");
                        return;
                    }

                    if (!string.IsNullOrEmpty(dataDefinition.Unit))
                    {
                        VariableDefinition unitDataDefinition = this._Device.FDADeviceConfiguration.GetVariableDefinition(dataDefinition.Unit);
                        if (unitDataDefinition != null)
                        {
                            if (unitDataDefinition.TypeOf == "FixedUnitVariable")
                            {
                                DataItem unitDataItem = this.GetOrCreateBindableDataItem(unitDataDefinition.Name);

                                if (unitDataItem == null || string.IsNullOrEmpty(unitDataItem.Text))
                                {
                                    // Bug 35164: In case of fail to fetch the value from device set the name as value (which is unit)
                                    this.Value = unitDataDefinition.Name;
                                }
                                else
                                {
                                    ////Bug 35165: PV unit pop up values are not changing according to the PV unit selection
                                    this.Value = this._ResourceProvider.GetString(unitDataItem.Text);
                                }

                                return;
                            }
                            else
                            {
                                DataItem unitDataItem = this.GetOrCreateBindableDataItem(unitDataDefinition.Name);
                                if (unitDataItem != null)
                                {
                                    DpiList<ReadSpecifier> readSpecifiers = new DpiList<ReadSpecifier>();
                                    readSpecifiers.Add(new ReadSpecifier(unitDataItem.Name));

                                    this._Device.Read(
                                        new OperationContext { OperationMode = this._OperationMode },
                                        readSpecifiers,
                                        readResponse =>
                                        {
                                            // Bug 35079 - Unit value is blank in Dual pressure panel for Dual PV Products.
                                            if (this._Device != null && readResponse != null)
                                            {
                                                ReadResult unitRead = readResponse.Find(R => R.Name.Equals(unitDataItem.Name));

                                                if (unitDataItem != null && unitRead != null && unitRead.GetValue() != null)
                                                {
                                                    unitDataItem.Value = unitRead.GetValue();
                                                    this.SetValue(unitDataItem.Text);
                                                }
                                            }
                                        },
                                        null,
                                        null);
                                    return;
                                }

                                this.SetValue(string.Empty);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// This method will be used to dispose the allocated resources
        /// </summary>
        /// <param name="disposing">store the disposing value</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (this._BindableItemCollection != null)
                {
                    this._BindableItemCollection.Dispose();
                    this._BindableItemCollection = null;
                }
            }

            base.Dispose(disposing);
        }
    }
}
