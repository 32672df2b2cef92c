/*
 * Configuration for one menu item, read from XML attributes through ConfigXMLField under the UDPI
 * alias. Enabled and Visible record whether their setters ever ran, in IsEnableMentioned and
 * IsVisibleMentioned. This lets code tell an attribute that was left out from one that was given
 * explicitly with its default value. Enabled defaults to true, Visible to false, and the
 * constructor clears IsFirstInGroup.
 */
using System;
using UDPI = uDPI.Configuration;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class MenuItemDefinition : UDPI.ConfigurationElement
    {
        private bool _Visible;
        private string _Action = string.Empty;
        private string _ActionType = string.Empty;
        private bool _isLauncher = false;
        private bool _Enabled = true;
        public MenuItemDefinition()
            : base()
        {
            IsFirstInGroup = false;
        }
        [UDPI.ConfigXMLField("isLauncher")]
        public bool IsLauncher
        {
            get { return _isLauncher; }
            set { _isLauncher = value; }
        }
        [UDPI.ConfigXMLField("smallIconPath")]
        public string SmallIconPath { get; set; }
        [UDPI.ConfigXMLField("commandName")]
        public string CommandName { get; set; }
        [UDPI.ConfigXMLField("shortCutKey")]
        public string ShortCutKey { get; set; }
        [UDPI.ConfigXMLField("isFirstInGroup")]
        public bool IsFirstInGroup { get; set; }
        [UDPI.ConfigXMLField("launcher")]
        public String Launcher { get; set; }
        [UDPI.ConfigXMLField("action")]
        public String Action
        {
            get { return _Action; }
            set { _Action = value; }
        }
        [UDPI.ConfigXMLField("actionType")]
        public String ActionType
        {
            get { return _ActionType; }
            set { _ActionType = value; }
        }
        [UDPI.ConfigXMLField("enabled")]
        public bool Enabled 
        { 
            get { return _Enabled; } 
            // Setting Enabled marks it as mentioned even when the value is true; nothing in this
            // class clears that flag again.
            set { IsEnableMentioned = true; _Enabled = value; } 
        }
        /// <summary>
        /// Not mapped to an attribute. It stays false until the Enabled setter runs, so false here
        /// means Enabled still holds its default of true.
        /// </summary>
        public bool IsEnableMentioned { get; set; }
        [UDPI.ConfigXMLField("visible")]
        public bool Visible 
        { 
            get { return _Visible; } 
            set 
            {
                _Visible = value;
                // Visible sets its flag after storing the value, the reverse order from Enabled.
                // The order has no effect, because neither step reads the other.
                IsVisibleMentioned = true;
            } 
        }
        public bool IsVisibleMentioned { get; set; }
        [UDPI.ConfigXMLField("printSectionName")]
        public string PrintSectionName { get; set; }
        [UDPI.ConfigXMLField("canPrint")]
        public string CanPrint { get; set; }
        [UDPI.ConfigXMLField("source")]
        public string Source { get; set; }
        [UDPI.ConfigXMLField("visibleIf")]
        public string VisibleIf { get; set; }
        [UDPI.ConfigXMLField("placeHolder")]
        public string PlaceHolder { get; set; }
    }
}
