/*
 * Text control definition whose constructor presets TypeOf to "Text", the same value
 * ValueTextDefinition and WaveTextDefinition set.
 */
using System;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.DataTypes;
using uDPI.Device;
using uDPI.Log;
using uDPI.UI;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class TextDefinition : uDPI.Common.ControlDefinition
    {

        #region Constructors

        public TextDefinition()
        {
            TypeOf = "Text";
        }
        #endregion Constructors
    }
}
