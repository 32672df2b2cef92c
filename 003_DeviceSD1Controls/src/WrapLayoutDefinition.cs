/*
 * Wrap layout definition with the same orientation and alignment members as StackLayoutDefinition,
 * each mapped to a configuration field. Its defaults differ only in orientation: "Horizontal",
 * with "Top" and "Left", held unless a setter changes them.
 */
using System;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class WrapLayoutDefinition : uDPI.Common.LayoutDefinition
    {

        [ConfigXMLField("orientation")]
        public string Orientation { get; set; }
        [ConfigXMLField("verticalAlignment")]
        public string VerticalAlignment { get; set; }
        [ConfigXMLField("horizontalAlignment")]
        public string HorizontalAlignment { get; set; }

        #region Constructors
        public WrapLayoutDefinition() 
        {
            this.Orientation = "Horizontal";
            this.VerticalAlignment = "Top";
            this.HorizontalAlignment = "Left";
        }

        #endregion Constructors

    }
}
