/*
 * Holds one alert's configuration as string properties, each mapped by ConfigXMLField to an XML
 * attribute name. Every property with a backing field starts as an empty string, so an unset
 * attribute reads as empty rather than null. IncludeIf is the exception: it is an auto-property
 * and stays null until it is set. Subclasses such as the alert condition type inherit all of these
 * fields unchanged.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class AlertDefinition : ConfigurationElement
    {
        private String _alertCode = String.Empty;
        private String _resolution = String.Empty;
        private String _imageSource = String.Empty;
        private String _additionalInfoWidget = String.Empty;
        private String _severity = String.Empty;
        private String _Description = String.Empty;
        [ConfigXMLField("description")]
        public String Description
        {
            get { return _Description; }
            set { _Description = value; }
        }

        [ConfigXMLField("alertCode")]
        public String AlertCode
        {
            get { return _alertCode; }
            set { _alertCode = value; }
        }

        [ConfigXMLField("resolution")]
        public String Resolution
        {
            get { return _resolution; }
            set { _resolution = value; }
        }

        [ConfigXMLField("additionalInfoWidget")]
        public String AdditionalInfoWidget
        {
            get { return _additionalInfoWidget; }
            set { _additionalInfoWidget = value; }
        }

        /// <summary>
        /// The attribute name is imgSource, not imageSource, so the XML must use that spelling.
        /// </summary>
        [ConfigXMLField("imgSource")]
        public String ImageSource
        {
            get { return _imageSource; }
            set { _imageSource = value; }
        }

        [ConfigXMLField("severity")]
        public String Severity
        {
            get { return _severity; }
            set { _severity = value; }
        }
     
        [ConfigXMLField("includeIf")]
        public String IncludeIf { get; set; }
    }
}
