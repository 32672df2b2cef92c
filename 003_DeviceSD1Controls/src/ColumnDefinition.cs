/*
 * Configuration element holding a single column width, which the constructor sets to 800 unless
 * the width attribute sets it otherwise.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class ColumnDefinition : ConfigurationElement
    {
        [ConfigXMLField("width")]
        public int Width { get; set; }

        public ColumnDefinition()
            : base()
        {
            Width = 800;
        }
    }
}
