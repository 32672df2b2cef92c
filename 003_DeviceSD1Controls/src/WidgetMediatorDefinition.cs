/*
 * Configuration element carrying an includeIf string, which is null when absent;
 * WidgetMediatorsDefinition inherits it unchanged.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class WidgetMediatorDefinition : ConfigurationElement
    {
        [ConfigXMLField("includeIf")]
        public String IncludeIf { get; set; }

        public WidgetMediatorDefinition() : base()
        {

        }
    }
}
