/*
 * Configuration element for one page that names the next and previous pages as strings. Three
 * flags mark it as a last, cancel or condition page, and all of them are false when their
 * attributes are absent.
 */
using System;
using uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class MethodPageDefinition : ConfigurationElement
    {
        [ConfigXMLField("nextPage")]
        public String NextPage { get; set; }

        [ConfigXMLField("previousPage")]
        public String PreviousPage { get; set; }

        [ConfigXMLField("isLast")]
        public Boolean IsLast { get; set; }
        
        [ConfigXMLField("isCancelPage")]
        public Boolean IsCancelPage { get; set; }

        [ConfigXMLField("isConditionPage")]
        public Boolean IsConditionPage { get; set; }

        public MethodPageDefinition()
            : base()
        {             

        }
    }
}
