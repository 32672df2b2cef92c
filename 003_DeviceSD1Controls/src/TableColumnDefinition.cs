/*
 * Control definition adding style and widthType strings read from XML; both are null when their
 * attributes are absent.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class TableColumnDefinition : ControlDefinition
    {
        [ConfigXMLField("style")]
        public string Style { get; set; }

        [ConfigXMLField("widthType")]
        public string WidthType { get; set; }
        public TableColumnDefinition()
            : base()
        {
        }
    }
}
