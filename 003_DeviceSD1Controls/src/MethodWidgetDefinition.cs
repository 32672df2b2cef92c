/*
 * Widget definition adding two strings read from XML: the default page name from defaultMethodPage
 * and an abort type. Both are null when their attributes are absent.
 */
using System;
using uDPI.Configuration;
using uDPI.Common;


namespace DeviceSD1.Controls
{
    [Serializable]
    public class MethodWidgetDefinition : WidgetDefinition
    {
        [ConfigXMLField("defaultMethodPage")]
        public String DefaultMethodPage { get; set; }
        /// <summary>
        /// Method abort type
        /// </summary>
        [ConfigXMLField("abortMethodType")]
        public String AbortMethodType { get; set; }


        public MethodWidgetDefinition()
            : base()
        {             

        }

    }
}
