/*
 * Control definition that adds nothing to ControlDefinition beyond an empty constructor.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class ChartItemDefinition : uDPI.Common.ControlDefinition
    {
        #region Constructors

        public ChartItemDefinition() { }
        #endregion Constructors
    }
}
