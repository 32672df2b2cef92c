/*
 * Control definition subtype with no members; its constructor only calls the base constructor.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class TableRowDefinition : ControlDefinition
    {
        public TableRowDefinition()
            : base()
        {

        }
    }
}
