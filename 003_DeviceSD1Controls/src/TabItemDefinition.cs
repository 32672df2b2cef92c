/*
 * Control definition adding a headerTemplateStyle flag, which the constructor sets to false unless
 * the attribute sets it otherwise.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class TabItemDefinition : ControlDefinition
    {
        [ConfigXMLField("headerTemplateStyle")]
        public bool HeaderTemplateStyle { get; set; }
        public TabItemDefinition() : base()
        {
            HeaderTemplateStyle = false;
        }
    }
}
