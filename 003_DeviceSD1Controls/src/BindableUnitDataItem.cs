using uDPI.Common;
using uDPI.Device;
using uDPI.Localization;
using uDPI.Log;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Bindable class to hold bindable data item object pointing to unit data type
    /// </summary>
    public class BindableUnitDataItem : DataItem
    {
        /// <summary>
        /// BindableUnitDataItem constructor to initialize the instance.
        /// </summary>
        /// <param name="dataItemDefinition">Device definition</param>
        /// <param name="device">client device</param>
        /// <param name="logger">error logger</param>
        public BindableUnitDataItem(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            _Log = logger;
        }

        /// <summary>
        /// Get the formatted text of this data item definition.
        /// </summary>
        public override void GetFormatedText()
        {
            if (Value == null)
                return;

            base.GetFormatedText();
        }
    }
}
