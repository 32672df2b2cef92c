/*
 * Configuration element with no members beyond what its base class provides.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class SubscribeItemDefinition : ConfigurationElement
    {
        public SubscribeItemDefinition():base()
        {
        }
    }
}
