/*
 * Static text block definition with font weight, font size, field width and text wrapping settings
 * mapped to configuration fields. FontWeight starts as "Normal", FontSize as zero and TextWrapping
 * as null. FieldWidth is kept as a string and read back with a fallback.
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
    /// <summary>
    /// Static Text Block Control Definition
    /// </summary>
    [Serializable]
    public class StaticTextBlockDefinition : uDPI.Common.ControlDefinition
    {
        private string _FontWeight;
        private int _FontSize;
        private String _FieldWidth;

        #region Constructors
        public StaticTextBlockDefinition()
        {
            _FontWeight = "Normal";
        }

        #endregion Constructors

        #region GetterMethods

        [ConfigXMLField("fontWeight")]
        public string FontWeight
        {
            get
            {
                return _FontWeight;
            }
            set
            {
                _FontWeight = value;

            }
        }

        [ConfigXMLField("fontSize")]
        public int FontSize
        {
            get
            {
                return _FontSize;
            }
            set
            {
                _FontSize = value;

            }
        }

        [ConfigXMLField("fieldWidth")]
        public String FieldWidth
        {
            get
            {
                // A null or empty width reads back as "600", so the getter never returns null or
                // empty. A stored "250" is returned unchanged, and setting "" afterwards makes it
                // read "600" again.
                if (string.IsNullOrEmpty(_FieldWidth)) { return "600"; }
                return _FieldWidth;
            }

            set
            {
                _FieldWidth = value;
            }
        }

        [ConfigXMLField("textWrapping")]
        public string TextWrapping { get; set; }

        #endregion GetterMethods
    }
}
