/*
 * Configuration element with no members of its own beyond what the base class provides.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class EventSubscriptionDefinition : ConfigurationElement
    {        
        public EventSubscriptionDefinition()
            : base()
        {
        }
    }
}
