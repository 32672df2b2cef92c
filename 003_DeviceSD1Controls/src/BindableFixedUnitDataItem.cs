using uDPI.Common;
using uDPI.Device;
using uDPI.Localization;
using uDPI.Log;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// Bindable class to hold bindable data item object pointing to fixed unit data items
    /// </summary>
    public class BindableFixedUnitDataItem : DataItem
    {
        /// <summary>
        /// BindableFixedUnitDataItem constructor to initialize the instance.
        /// </summary>
        /// <param name="dataItemDefinition">Device definition</param>
        /// <param name="device">client device</param>
        /// <param name="logger">error logger</param>
        public BindableFixedUnitDataItem(VariableDefinition dataItemDefinition, IClientDevice device, IResourceProvider stringProvider, ILogger logger, OperationMode mode)
            : base(dataItemDefinition, device, stringProvider, logger, mode)
        {
            if (stringProvider == null || dataItemDefinition == null)
            {
                _Log.Error("BindableFixedUnitDataItem :: ResourceProvider is Null.", LogType.API);
                return;
            }
            Value = stringProvider.GetString(dataItemDefinition.Label);

        }

        /// <summary>
        /// This method overrides the base method to get the static value in the new culture
        /// </summary>
        /// <param name="culture">Culture to which the enumerations need to be translated</param>
        public override void OnCultureChanged(string culture)
        {
            if (_Definition == null || _ResourceProvider == null)
                return;

            Value = _ResourceProvider.GetString(_Definition.Label);
        }

        /// <summary>
        /// Get the formatted text of this data item definition.
        /// </summary>
        public override void GetFormatedText()
        {
            if (_Definition == null || _ResourceProvider == null)
                return;

            _Text = _ResourceProvider.GetString(_Definition.Label);
        }
    }
}
