/*
 * Serializable configuration element with no fields of its own, so all of its behaviour comes from
 * the base class.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class AlertConditionsDefinition : ConfigurationElement
    {
        public AlertConditionsDefinition()
            : base()
        {
        }
    }
}
