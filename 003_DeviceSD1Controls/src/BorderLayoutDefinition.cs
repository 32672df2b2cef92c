/*
 * Layout definition whose constructor only presets TypeOf to "GroupLayout".
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class BorderLayoutDefinition : uDPI.Common.LayoutDefinition
    {
        public BorderLayoutDefinition()
        {
            TypeOf = "GroupLayout";
        }
    }
}
