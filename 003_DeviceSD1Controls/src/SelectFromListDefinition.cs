/*
 * Control definition adding three strings read from the enumeration, property and listType
 * attributes. None has a default, so each stays null when its attribute is absent.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class SelectFromListDefinition : ControlDefinition
    {
        [ConfigXMLField("enumeration")]
        public string Enumeration { get; set; }

        [ConfigXMLField("property")]
        public string Property { get; set; }

        [ConfigXMLField("listType")]
        public string ListType { get; set; }

        public SelectFromListDefinition()
            : base()
        {
        }
    }
}
