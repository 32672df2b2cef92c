/*
 * Configuration element with no members; its constructor only calls the base constructor.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class MethodPagesDefinition : ConfigurationElement
    {
        public MethodPagesDefinition()
            : base()
        {          


        }
    }
}
