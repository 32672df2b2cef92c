/*
 * Control definition for a stateful image with DefaultState and WindowType strings, each mapped to
 * a configuration field. The constructor presets DefaultState to "Active" and the inherited Type
 * to "image". WindowType stays null until it is set.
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
    public class ImageStateDefinition : uDPI.Common.ControlDefinition
    {


        [ConfigXMLField("defaultState")]
        public string DefaultState { get; set; }

        [ConfigXMLField("windowType")]
        public string WindowType { get; set; }

        #region Constructors
        public ImageStateDefinition()
        {
            this.DefaultState = "Active";
            base.Type = "image";
        }
        #endregion Constructors

    }
}
