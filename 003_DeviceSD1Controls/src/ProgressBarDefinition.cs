/*
 * Progress bar definition adding Minimum, Maximum and Foreground settings mapped to configuration
 * fields. None is preset, so both bounds start at zero and Foreground starts null, and nothing
 * checks that Minimum stays below Maximum.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class ProgressBarDefinition : uDPI.Common.ControlDefinition
    {
        [ConfigXMLField("minimum")]
        public int Minimum { get; set; }
        [ConfigXMLField("maximum")]
        public int Maximum { get; set; }

        [ConfigXMLField("foreground")]
        public string Foreground { get; set; }

        public ProgressBarDefinition()
        {
        }
    }
}
