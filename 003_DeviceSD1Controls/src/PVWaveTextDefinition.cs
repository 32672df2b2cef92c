/*
 * Wave control definition that turns ShowUnit on and adds no other members or settings.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class PVWaveTextDefinition : WaveControlDefinition
    {
        #region Constructors

        public PVWaveTextDefinition()
        {
            ShowUnit = true;
        }
        #endregion Constructors
    }
}
