/*
 * Image control definition adding an ImageSource string mapped to the "imageSource" field.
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
    public class ImageDefinition : uDPI.Common.ControlDefinition
    {  
        #region Constructors
        public ImageDefinition()
        {
            // Switches the inherited NavigationEvent flag off, so new image definitions start
            // without it.
            NavigationEvent = false;
        }
        #endregion Constructors

        [ConfigXMLField("imageSource")]
        public string ImageSource { get; set; }
    }
}
