/*
 * Control definition whose constructor sets the name to Body after the base constructor has run.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class TabBodyDefinition : ControlDefinition
    {
        public TabBodyDefinition()
            : base()
        {
            Name = "Body";
        }
    }
}
