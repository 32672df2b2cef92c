using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class ImageStateInfoDefinition : ControlDefinition
    {
        private string _Margin = string.Empty;
        private string _FontWeight = "Bold";
        private bool _IsHyperlink = false;

        /// <summary>
        /// This is used for the exisitng image source.
        /// </summary>
        [ConfigXMLField("imageSource")]
        public String ImageSource { get; set; }

        /// <summary>
        /// This property is used to display in the Pop-up window of the control 
        /// label definition.
        /// </summary>
        [ConfigXMLField("description")]
        public String Description { get; set; }

        /// <summary>
        /// Margin for the label control definitions.
        /// </summary>
        [ConfigXMLField("margin")]
        public String Margin
        {
            get
            {
                if (String.IsNullOrEmpty(_Margin))
                {
                    return "5,0,3,0";
                }
                return _Margin;
            }
            set { _Margin = value; }
        }

        /// <summary>
        /// Determines the font weight of the label .
        /// </summary>
        [ConfigXMLField("fontWeight")]
        public String FontWeight
        {
            get { return _FontWeight; }
            set { _FontWeight = value; }
        }
        /// <summary>
        /// Determines whether the Label has to be in a hyperlink mode or not.
        /// </summary>
        [ConfigXMLField("isHyperlink")]
        public bool IsHyperlink
        {
            get { return _IsHyperlink; }
            set { _IsHyperlink = value; }
        }
        public ImageStateInfoDefinition()
            : base()
        {
        }
    }
}
