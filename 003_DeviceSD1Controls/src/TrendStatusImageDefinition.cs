/*
 * Control definition subtype with no members; it keeps every inherited default unchanged.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class TrendStatusImageDefinition : ControlDefinition
    {
        public TrendStatusImageDefinition()
            : base()
        {
        }

    }
}
