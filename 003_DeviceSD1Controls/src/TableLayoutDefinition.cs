/*
 * Control definition adding a canUserReorderColumns flag, which the constructor sets to false, the
 * same as the bool default.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class TableLayoutDefinition : ControlDefinition
    {
        [ConfigXMLField("canUserReorderColumns")]
        public bool CanUserReorderColumns { get; set; }

        public TableLayoutDefinition()
            : base()
        {
            CanUserReorderColumns = false;
        }
    }
}
