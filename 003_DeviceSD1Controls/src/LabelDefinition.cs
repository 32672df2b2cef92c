/*
 * Label control definition adding nothing to the inherited ControlDefinition members.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class LabelDefinition : uDPI.Common.ControlDefinition
    {
        public LabelDefinition()
        {
        }
    }
}
