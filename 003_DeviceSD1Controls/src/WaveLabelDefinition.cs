/*
 * Wave control definition that turns ShowUnit on and otherwise keeps the inherited settings.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class WaveLabelDefinition : WaveControlDefinition
    {
        #region Constructors
        public WaveLabelDefinition()
        {
            ShowUnit = true;
        }
        #endregion Constructors
    }
}
