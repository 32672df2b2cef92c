/*
 * Formats the text of an enumerated data item whose value may refer to a separately stored special
 * unit. When the value's text is 253 or 255, the item looks up its own variable definition, takes
 * the item named in its SpecialUnit field, and shows that item's value as its text. Every other
 * value falls through to the base enum formatting. If the special unit item has no value yet, a
 * low-priority device read is started, and the text is filled in only when that read completes.
 */
namespace DeviceSD1.Controls
{
    using uDPI.Common;
    using uDPI.Core;
    using uDPI.Data;
    using uDPI.DataTypes;
    using uDPI.Device;
    using uDPI.Log;
    using uDPI.Localization;

    /// <summary>
    /// Class BindableSpecialUnitDataItem extends the EnumDataItem.
    /// </summary>
    class BindableSpecialUnitDataItem : EnumDataItem
    {
        /// <summary>
        /// Initializes a new instance of the BindableSpecialUnitDataItem class
        /// </summary>
        /// <param name="dataItemDefinition">Data item definition object.</param>
        /// <param name="device">Client device object.</param>
        /// <param name="stringProvider">Localization resource provider.</param>
        /// <param name="logger">Log instance.</param>
        /// <param name="mode">The value indicates whether we are ReadOnly/ReadWrite </param>
        public BindableSpecialUnitDataItem(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            this._Log = logger;
        }

        /// <summary>
        /// This method used to get formatted value for the Data item
        /// </summary>
        public override void GetFormatedText()
        {
            string specialUnitText = string.Empty;

            // A missing device also ends here with the same message, and _Text keeps whatever it
            // held before.
            if (this.Value == null || this._Device == null)
            {
                this._Log.Error("BindableSpecialUnitDataItem :: GetFormatedText : Value is Null. ");
                return;
            }

            // The check compares text, so both a numeric 253 and the string "253" match.
            if (this.Value.ToString() == "253" || this.Value.ToString() == "255")
            {
                VariableDefinition dataItemDefinition = this._Device.FDADeviceConfiguration.GetVariableDefinition(this.Name);
                // Both the definition and the special unit item are required; if either is
                // missing, the method returns without changing _Text.
                if (dataItemDefinition == null)
                {
                    return;
                }

                IDataItem specialUnitItem = this._Device.GetOrCreateDataItem(dataItemDefinition.SpecialUnit, this._OperationMode);
                if (specialUnitItem == null)
                {
                    return;
                }

                // A value that is already cached is used at once, with no device traffic.
                if (specialUnitItem.Value != null)
                {
                    this._Text = specialUnitItem.Value.ToString();
                }
                else
                {
                    DpiList<ReadSpecifier> readSpecifiers = new DpiList<ReadSpecifier>();
                    readSpecifiers.Add(new ReadSpecifier(dataItemDefinition.SpecialUnit));
                    // The read is asynchronous: this call returns before the callback runs, so
                    // _Text keeps its old content until the response arrives. A response that
                    // lacks the unit, or has no value for it, leaves _Text unchanged.
                    this._Device.Read(
                        new OperationContext { Priority = Priorities.Low, OperationMode = this._OperationMode },
                        readSpecifiers,
                        response =>
                        {
                            if (response != null)
                            {
                                ReadResult specialUnitRead = response.Find(R => R.Name.Equals(dataItemDefinition.SpecialUnit));

                                if (specialUnitRead != null && specialUnitRead.GetValue() != null)
                                {
                                    specialUnitText = specialUnitRead.GetValue().ToString();
                                    this._Text = specialUnitText;
                                    this._Log.Debug("Read Special unit from device. Special Unit for " + dataItemDefinition.SpecialUnit + " is : " + specialUnitText);
                                }
                            }
                        },
                        null,
                        null);
                }
            }
            else
            {
                base.GetFormatedText();
            }
        }
    }
}
