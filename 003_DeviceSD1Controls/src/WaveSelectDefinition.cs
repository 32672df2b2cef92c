/*
 * Wave control definition whose constructor presets TypeOf to "WaveSelect" and adds no other
 * members.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class WaveSelectDefinition : WaveControlDefinition
    {
        #region Constructors
        public WaveSelectDefinition()
        {
            TypeOf = "WaveSelect";
        }
        #endregion Constructors
    }
}
