/*
 * Layout definition that exposes three typed child lookups. View is found by the element name
 * View; Subscriptions and Mediators are found by scanning Children for the first element whose
 * runtime type matches exactly. Each lookup returns null when nothing matches.
 */
using System;
using System.Linq;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Common; 

namespace DeviceSD1.Controls
{
    [Serializable]
    public class MethodPageLayoutDefinition : LayoutDefinition
    {
        public ViewDefinition View
        {
            get { return GetElement("View") as ViewDefinition; }
        }
        public SubscriptionCollctionDefinition Subscriptions
        {
            get
            {
                SubscriptionCollctionDefinition oSubScriptions = null;
                
                // Comparing with GetType, unlike an is test, skips subclasses, so a child whose
                // type derives from the wanted type is not returned. The same holds for Mediators
                // below, where a plain WidgetMediatorDefinition child also does not match.
                IConfigurationElement oElement = (from C in Children where C.GetType() == typeof(SubscriptionCollctionDefinition) select C).FirstOrDefault();
                if (oElement != null)
                {
                    oSubScriptions = oElement as SubscriptionCollctionDefinition;
                }
                return oSubScriptions;
            }
        }
        public WidgetMediatorsDefinition Mediators
        {
            get
            {
                WidgetMediatorsDefinition oMediators = null;
                IConfigurationElement oElement = (from M in Children where M.GetType() == typeof(WidgetMediatorsDefinition) select M).FirstOrDefault();
                if (oElement != null)
                {
                    oMediators = oElement as WidgetMediatorsDefinition;
                }
                return oMediators;
            }
        }
    }
}
