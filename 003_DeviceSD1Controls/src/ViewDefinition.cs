/*
 * Layout definition named View in its constructor, which is the name that the GetElement("View")
 * lookups search for.
 */
using System;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class ViewDefinition : LayoutDefinition
    {
        public ViewDefinition()
            : base()
        {
            Name = "View";                   
        }
    }
}
