/*
 * Select definition extended with a label margin, a font weight and an editable flag, each mapped
 * to a configuration field. The constructor sets nothing, so both strings start null and
 * IsEditable starts false.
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
    public class LineSelectDefinition : SelectDefinition
    {
        [ConfigXMLField("labelMargin")]
        public string LabelMargin { get; set; }
        [ConfigXMLField("fontWeight")]
        public string FontWeight { get; set; }
        [ConfigXMLField("isEditable")]
        public bool IsEditable { get; set; }

        #region Constructors
        public LineSelectDefinition()
        { 
           
        }
        #endregion Constructors
    }
}
