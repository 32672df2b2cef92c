/*
 * Control definition adding a control type string, a horizontal alignment flag that defaults to
 * false, and a constant item name, each read from its own XML attribute.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class PVAssignmentDefinition : ControlDefinition
    {
        private bool _horizontalAlignment;

        /// <summary>
        /// Same as widgettype
        /// </summary>
        [ConfigXMLField("controltype")]
        public String ControlType { get; set; }

        /// <summary>
        /// Alignment is a plain bool here, so it carries only a true or false value, not a
        /// position.
        /// </summary>
        [ConfigXMLField("horizontalAlignment")]
        public bool HorizontalAlignment
        {
            get { return _horizontalAlignment; }
            set { _horizontalAlignment = value; }
        }

        [ConfigXMLField("constantItemName")]
        public String ConstantItemName { get; set; }

        public PVAssignmentDefinition()
            : base()
        {
        }
    }
}
