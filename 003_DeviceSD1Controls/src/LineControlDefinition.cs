/*
 * Base for the line control definitions; its constructor presets TypeOf to "LineControl", and
 * derived constructors may overwrite that value.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class LineControlDefinition : uDPI.Common.ControlDefinition
    {
        #region Constructors
        public LineControlDefinition()
        {
            TypeOf = "LineControl";
        }
        #endregion Constructors
    }
}
