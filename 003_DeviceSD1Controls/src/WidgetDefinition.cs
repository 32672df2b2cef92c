using System;
using uDPI.Configuration;
using uDPI.Common;

namespace DeviceSD1.Controls
{
    [Serializable]
    public class WidgetDefinition : ContainerDefinition
    {
        public WidgetDefinition()
            : base()
        {
            CanSubscribe = true;
            UpdateInterval = 0;
            SyncDataOnLoad = true;
            LoadAckAll = false;
            Target = "ContentHolderWidget";
            IsSearch = true;
            ShowHeader = true;
            ShowHelp = false;
            base.Value = "0";
            Style = false;
        }
        [ConfigXMLField("target")]
        public String Target { get; set; }
        [ConfigXMLField("style")]
        public Boolean Style { get; set; }
        [ConfigXMLField("showHelp")]
        public Boolean ShowHelp { get; set; }
        [ConfigXMLField("showHeader")]
        public Boolean ShowHeader { get; set; }
        [ConfigXMLField("loadAckAll")]
        public Boolean LoadAckAll { get; set; }

        /// <summary>
        /// This field is used to determine whether alert list to be with search panel or not.
        /// </summary>
        [ConfigXMLField("isSearch")]
        public Boolean IsSearch { get; set; }


        [ConfigXMLField("loadOnStartup")]
        public Boolean LoadOnStartup { get; set; }

        /// <summary>
        /// Used when the widget has to be subscribed to any medium (Like Data Service/ Periodic update etc etc)
        /// </summary>
        [ConfigXMLField("canSubscribe")]
        public bool CanSubscribe { get; set; }
        [ConfigXMLField("updateInterval")]
        public int UpdateInterval { get; set; }

        [ConfigXMLField("syncDataOnLoad")]
        public Boolean SyncDataOnLoad { get; set; }

        /// <summary>
        /// This field is used to identify type of Widget. for eg: "MethodWidgetInfo", "LogEditor", "DeviceList", "AlertList",      
        /// </summary>
        [ConfigXMLField("widgetType")]
        public String WidgetType { get; set; }

        /// <summary>
        /// Return the view property of a widget.
        /// </summary>
        public ViewDefinition View
        {
            get { return GetElement("View") as ViewDefinition; }
        }
    }
}
