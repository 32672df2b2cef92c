/*
 * Wave text definition that presets TypeOf to "Text" and turns ShowUnit on. TrendStatusImage
 * checks for this type to pick the wave style.
 */
using System;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class WaveTextDefinition : WaveControlDefinition
    {
        #region Constructors
        public WaveTextDefinition()
        {
            TypeOf = "Text";
            ShowUnit = true;
        }
        #endregion Constructors
    }
}
