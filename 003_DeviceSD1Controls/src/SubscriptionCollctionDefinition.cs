/*
 * Configuration element with no members; MethodPageLayoutDefinition finds it among its Children by
 * exact type.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class SubscriptionCollctionDefinition : uDPI.Configuration.ConfigurationElement
    {
        public SubscriptionCollctionDefinition()
            : base()
        {
        }
    }
}
