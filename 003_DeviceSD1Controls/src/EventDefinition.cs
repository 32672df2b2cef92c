/*
 * Configuration element carrying only an includeIf string, which is null when the attribute is
 * absent.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class EventDefinition : ConfigurationElement
    {
        [ConfigXMLField("includeIf")]
        public String IncludeIf { get; set; }
    }
}
