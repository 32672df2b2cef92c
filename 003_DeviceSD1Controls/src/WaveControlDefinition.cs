/*
 * Base for the wave definitions, adding nothing to ControlDefinition beyond an empty constructor.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class WaveControlDefinition : uDPI.Common.ControlDefinition
    {

        #region Constructors
        public WaveControlDefinition() { }
        #endregion Constructors
    }
}
