/*
 * List box control definition adding nothing to the inherited ControlDefinition members.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class ListBoxDefinition : uDPI.Common.ControlDefinition
    {
        public ListBoxDefinition()
        {

        }
    }
}
