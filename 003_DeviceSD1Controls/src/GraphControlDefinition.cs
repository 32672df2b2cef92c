using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// GraphControlDefinition class
    /// </summary>
    [Serializable]
    public class GraphControlDefinition : WidgetDefinition
    {
        /// <summary>
        /// variable to store Minutes values
        /// </summary>
        private int _MinutesToShow = 10;

        /// <summary>
        /// Initializes a new instance of the <see cref="GraphControlDefinition"/> class.
        /// </summary>
        public GraphControlDefinition()
        {
            BackColor = "FF0000FF";
        }

        /// <summary>
        /// Gets or sets minutes to show
        /// </summary>
        [ConfigXMLField("minutesToShow")]
        public int MinutesToShow
        {
            get { return _MinutesToShow; }
            set { _MinutesToShow = value; }
        }
    }
}
