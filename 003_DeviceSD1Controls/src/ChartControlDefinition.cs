/*
 * Control definition for a chart that keeps its limits and color as unparsed strings. Its time
 * window in minutes defaults to 10 when minutesToShow is not set.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class ChartControlDefinition : ControlDefinition
    {
        private int _MinutesToShow = 10;
        public ChartControlDefinition()
            : base()
        {
            // Runs after the base constructor, so this background color replaces whatever default
            // the base class assigned.
            base.BackColor = "000000FF";
        }
        [ConfigXMLField("chartLimit")]
        public string ChartLimit { get; set; }

        [ConfigXMLField("minutesToShow")]
        public int MinutesToShow 
        {
            get { return _MinutesToShow; } 
            set { _MinutesToShow = value; }
        }

        [ConfigXMLField("lowerLimit")]
        public string LowerLimit { get; set; }

        [ConfigXMLField("upperLimit")]
        public string UpperLimit { get; set; }

        /// <summary>
        /// Determines the color of the chart
        /// </summary>
        [ConfigXMLField("color")]
        public string Color { get; set; }
    }
}
