/*
 * Widget definition that adds two image source strings, read from the activeImageSource and
 * inActiveImageSource attributes; both stay null when their attributes are absent.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class AlertGroupDefinition : WidgetDefinition
    {
        [ConfigXMLField("activeImageSource")]
        public String ActiveImageSource { get; set; }

        [ConfigXMLField("inActiveImageSource")]
        public String InActiveImageSource { get; set; }
        
        public AlertGroupDefinition()
            : base()
        {
        }
    }
}
