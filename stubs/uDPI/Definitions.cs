// Stand-in for the uDPI framework's user-interface configuration (the control, layout and menu group
// definitions in uDPI.Common; subscriptions, operations, validators, sections and the UI configuration in
// uDPI.Configuration), written from how the controls library calls it. Like the other definitions, these
// are filled from the device package's XML through [ConfigXMLField].
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using uDPI.Configuration;

namespace uDPI.Common
{
    public enum IOStatus
    {
        Normal, Valid, Invalid, Dynamic, Error, Insecure, Pending, Good, NoError, BadOutOfService,
        InvalidUserData, InvalidOrRead, InvalidDynamicData, ValidUserData, Unknown, OutofSync, Deterministic,
        OFFLINE, ONLINE, ONLINE_DYNAMIC, ONLINE_MODIFIED, NONE, IN, Initialized, Ready, Dirty, Unavailable, Available,
        PENDING = Pending, DYNAMIC = Dynamic, StatusGood = Good
    }

    public enum MessageBoxResult { Yes, No, Ok, Cancel, Error }
    public enum MessageButtons { OK, OKCancel, YesNo, YesNoCancel, YesNoIgnore }
    public enum MessageType { Information, Warning, Error, Question }

    /// <summary>A control of a widget; sizes of -1 are unset.</summary>
    [Serializable]
    public class ControlDefinition : ConfigurationElement
    {
        protected int _Height = -1;
        protected int _Width = -1;
        protected int _left;
        protected int _top;

        [ConfigXMLField("dataItem")] public string DataItem { get; set; }
        [ConfigXMLField("description")] public string Description { get; set; }
        [ConfigXMLField("errorDescription")] public string ErrorDescription { get; set; }
        [ConfigXMLField("toolTip")] public string ToolTip { get; set; }
        [ConfigXMLField("value")] public string Value { get; set; }
        [ConfigXMLField("access")] public string Access { get; set; }
        [ConfigXMLField("includeIf")] public string IncludeIf { get; set; }
        [ConfigXMLField("enableIf")] public string EnableIf { get; set; }
        [ConfigXMLField("enabled")] public bool Enabled { get; set; } = true;
        [ConfigXMLField("visible")] public bool Visible { get; set; } = true;
        [ConfigXMLField("showUnit")] public bool ShowUnit { get; set; }
        [ConfigXMLField("unitItem")] public string UnitItem { get; set; }
        [ConfigXMLField("labelItem")] public string LabelItem { get; set; }
        [ConfigXMLField("formatter")] public string Formatter { get; set; }
        [ConfigXMLField("displayFormat")] public string DisplayFormat { get; set; }
        [ConfigXMLField("margin")] public string Margin { get; set; }
        [ConfigXMLField("height")] public int Height { get { return _Height; } set { _Height = value; } }
        [ConfigXMLField("width")] public int Width { get { return _Width; } set { _Width = value; } }
        [ConfigXMLField("minWidth")] public int MinWidth { get; set; } = -1;
        [ConfigXMLField("maxWidth")] public int MaxWidth { get; set; } = -1;
        [ConfigXMLField("maxLength")] public int MaxLength { get; set; }
        [ConfigXMLField("background")] public string Background { get; set; }
        [ConfigXMLField("backColor")] public string BackColor { get; set; }
        [ConfigXMLField("textAlignment")] public string TextAlignment { get; set; }
        [ConfigXMLField("horizontalAlignment")] public string HorizontalAlignment { get; set; }
        [ConfigXMLField("verticalAlignment")] public string VerticalAlignment { get; set; }
        [ConfigXMLField("dock")] public string Dock { get; set; }
        [ConfigXMLField("isDynamic")] public bool IsDynamic { get; set; }
        [ConfigXMLField("isDefault")] public bool IsDefault { get; set; }
        [ConfigXMLField("isImageRadioButton")] public bool IsImageRadioButton { get; set; }
        [ConfigXMLField("groupName")] public string GroupName { get; set; }
        [ConfigXMLField("autoWrite")] public bool AutoWrite { get; set; }
        [ConfigXMLField("prefixLabel")] public string PrefixLabel { get; set; }
        [ConfigXMLField("delimiter")] public string Delimiter { get; set; }
        [ConfigXMLField("tabIndent")] public int TabIndent { get; set; }
        [ConfigXMLField("navigationEvent")] public bool NavigationEvent { get; set; }
        [ConfigXMLField("prepend")] public int Prepend { get; set; }
        [ConfigXMLField("span")] public int Span { get; set; }
        [ConfigXMLField("append")] public int Append { get; set; }
        [ConfigXMLField("isLast")] public bool IsLast { get; set; }
    }

    /// <summary>A control that lays out the controls of its children.</summary>
    [Serializable]
    public class LayoutDefinition : ControlDefinition { }

    /// <summary>The menu of one function of the user interface.</summary>
    [Serializable]
    public class MenuGroupDefinition : ConfigurationElement
    {
        [ConfigXMLField("mode")] public string Mode { get; set; }
    }

    [Serializable] public class GroupItemDefinition : ConfigurationElement { }

    /// <summary>A named value of a definition (e.g. a variable's "Unit").</summary>
    [Serializable]
    public class PropertyDefinition : ConfigurationElement
    {
        [ConfigXMLField("value")] public string Value { get; set; }
    }
}

namespace uDPI.Configuration
{
    /// <summary>A read-only view of a definition's children.</summary>
    public class ReadOnlyObservableConfigurationElementCollection : ReadOnlyCollection<IConfigurationElement>
    {
        public ReadOnlyObservableConfigurationElementCollection(IList<IConfigurationElement> children) : base(children) { }

        public static implicit operator ReadOnlyObservableConfigurationElementCollection(List<IConfigurationElement> children)
        {
            return new ReadOnlyObservableConfigurationElementCollection(children);
        }
    }

    /// <summary>The items a widget reads every publishing interval (milliseconds), with their priority.</summary>
    [Serializable]
    public class SubscriptionDefinition : ConfigurationElement
    {
        [ConfigXMLField("publishingInterval")] public uint PublishingInterval { get; set; }
        [ConfigXMLField("priority")] public string Priority { get; set; } = "Normal";
    }

    [Serializable]
    public class OperationDefinition : ConfigurationElement
    {
        [ConfigXMLField("includeIf")] public string IncludeIf { get; set; }
    }

    [Serializable]
    public class ValidatorDefinition : ConfigurationElement
    {
        [ConfigXMLField("errorDescription")] public string ErrorDescription { get; set; }
    }

    /// <summary>A named part of the user-interface configuration (e.g. the widget section).</summary>
    [Serializable] public class Section : ConfigurationElement { }

    /// <summary>The menu groups, sections and widgets of the package's user interface.</summary>
    public class UIConfiguration
    {
        internal readonly Dictionary<string, uDPI.Common.MenuGroupDefinition> MenuGroups = new Dictionary<string, uDPI.Common.MenuGroupDefinition>();
        internal readonly Dictionary<string, Section> Sections = new Dictionary<string, Section>();
        internal readonly Dictionary<string, uDPI.Common.ControlDefinition> Widgets = new Dictionary<string, uDPI.Common.ControlDefinition>();

        public uDPI.Common.MenuGroupDefinition GetMenuGroupDefinition(string name)
        {
            return name != null && MenuGroups.TryGetValue(name, out var definition) ? definition : null;
        }

        public Section GetSection(string name)
        {
            return name != null && Sections.TryGetValue(name, out var section) ? section : null;
        }

        public uDPI.Common.ControlDefinition GetWidgetDefinition(string name)
        {
            return name != null && Widgets.TryGetValue(name, out var definition) ? definition : null;
        }
    }
}
