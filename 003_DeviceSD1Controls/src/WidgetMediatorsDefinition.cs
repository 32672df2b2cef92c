/*
 * Subtype of WidgetMediatorDefinition that adds nothing, so it carries only the inherited
 * includeIf string.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class WidgetMediatorsDefinition : WidgetMediatorDefinition
    {
        public WidgetMediatorsDefinition()
            : base()
        {
        }
    }
}
