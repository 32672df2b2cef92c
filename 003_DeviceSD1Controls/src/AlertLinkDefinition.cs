/*
 * Configuration element that pairs a string read from the link attribute, stored in WidgetLink,
 * with a description.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class AlertLinkDefinition : ConfigurationElement
    {
        [ConfigXMLField("link")]
        public String WidgetLink { get; set; }

        [ConfigXMLField("description")]
        public String Description { get; set; }
    }
}
