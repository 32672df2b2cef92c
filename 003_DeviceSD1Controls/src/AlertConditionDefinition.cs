/*
 * Serializable alert definition subtype that adds no fields or behaviour of its own.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class AlertConditionDefinition : AlertDefinition
    {
        public AlertConditionDefinition()
            : base()
        {
        }
    }
}
