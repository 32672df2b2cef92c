/*
 * Control definition whose constructor presets TypeOf to "Text"; it adds no other members.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class ValueTextDefinition : uDPI.Common.ControlDefinition
    {
        public ValueTextDefinition()
        {
            TypeOf = "Text";
        }
    }
}
