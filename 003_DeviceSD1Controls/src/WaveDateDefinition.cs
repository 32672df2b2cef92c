/*
 * Wave control definition whose constructor turns ShowUnit on and sets TypeOf to WaveDate after
 * base construction.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class WaveDateDefinition : WaveControlDefinition
    {
        public WaveDateDefinition()
            : base()
        {
            ShowUnit = true;
            TypeOf = "WaveDate";
        }
    }
}
