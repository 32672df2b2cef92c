/*
 * Check box control definition adding nothing to the inherited ControlDefinition members.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class CheckBoxDefinition : uDPI.Common.ControlDefinition
    {
        public CheckBoxDefinition()
        {
        }
    }
}
