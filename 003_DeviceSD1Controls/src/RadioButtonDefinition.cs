/*
 * Radio button definition adding three string settings, each mapped to a configuration field: an
 * image source, an image margin and a margin for the radio button itself. ImageSource has an
 * explicit backing field but stores values with no check or fallback, so it behaves like the two
 * auto-properties. All three start null because the constructor sets nothing.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    /// <summary>
    /// RadioButtonDefinition class
    /// </summary>
    [Serializable]
    public class RadioButtonDefinition : uDPI.Common.ControlDefinition
    {
        /// <summary>
        /// variable to store image source
        /// </summary>
        private string _ImageSource;

        #region Constructors

        public RadioButtonDefinition()
        {
        }

        #endregion Constructors

        #region GetterMethods

        /// <summary>
        /// variable to manage image source
        /// </summary>

        [ConfigXMLField("imageSource")]
        public string ImageSource
        {
            get { return _ImageSource; }
            set 
            { 
                _ImageSource = value; 
                
            }
        }

        [ConfigXMLField("imageMargin")]
        public string ImageMargin { get; set; }

        [ConfigXMLField("radiobuttonMargin")]
        public string RadiobuttonMargin { get; set; }

        #endregion GetterMethods
    }
}
