/*
 * Control definition whose constructor sets the name to Header after the base constructor has run.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class TabHeaderDefinition : ControlDefinition
    {
        public TabHeaderDefinition()
            : base()
        {
            Name = "Header";
        }
    }
}
