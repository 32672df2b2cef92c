// Stand-in for the uDPI framework's configuration model (uDPI.Configuration and the definitions in
// uDPI.Common), written from how the project calls it. A definition is filled from the device package's
// XML: the element's tag names the class, attributes fill the properties marked [ConfigXMLField].
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.Configuration;

namespace uDPI.Configuration
{
    [AttributeUsage(AttributeTargets.Property)]
    public class ConfigXMLFieldAttribute : Attribute
    {
        public ConfigXMLFieldAttribute(string name) { Name = name; }
        public string Name { get; }
    }

    public interface IConfigurationElement
    {
        string Name { get; set; }
        List<IConfigurationElement> Children { get; }
    }

    [Serializable]
    public class ConfigurationElement : IConfigurationElement
    {
        [ConfigXMLField("name")]
        public string Name { get; set; }

        public List<IConfigurationElement> Children { get; } = new List<IConfigurationElement>();

        public List<IConfigurationElement> GetChildren() { return Children; }

        public IConfigurationElement GetElement(string name)
        {
            return Children.FirstOrDefault(child => child.Name == name);
        }

        // Used by the user interface (the controls library's definitions).
        [ConfigXMLField("type")] public string Type { get; set; }
        [ConfigXMLField("typeOf")] public string TypeOf { get; set; }
        [ConfigXMLField("label")] public string Label { get; set; }

        public bool ContainsElement(string name)
        {
            return GetElement(name) != null;
        }
    }
}

namespace uDPI.Common
{
    [Serializable]
    public class VariableDefinition : ConfigurationElement
    {
        /// <summary>The number that addresses the variable on the device (HART commands 128/129).</summary>
        [ConfigXMLField("id")] public int Id { get; set; }
        [ConfigXMLField("dataType")] public string DataType { get; set; }
        [ConfigXMLField("label")] public string Label { get; set; }
        [ConfigXMLField("description")] public string Description { get; set; }
        [ConfigXMLField("enum")] public string Enum { get; set; }
        [ConfigXMLField("unit")] public string Unit { get; set; }
        [ConfigXMLField("specialUnit")] public string SpecialUnit { get; set; }
        [ConfigXMLField("lowerLimit")] public string LowerLimit { get; set; }
        [ConfigXMLField("upperLimit")] public string UpperLimit { get; set; }
        [ConfigXMLField("source")] public string Source { get; set; } = "Device";
        [ConfigXMLField("storageType")] public string StorageType { get; set; } = "Static";
        [ConfigXMLField("includeIf")] public string IncludeIf { get; set; }
        [ConfigXMLField("value")] public string Value { get; set; }
        [ConfigXMLField("defaultValue")] public string DefaultValue { get; set; }
        [ConfigXMLField("typeOf")] public string TypeOf { get; set; }
        [ConfigXMLField("formatter")] public string Formatter { get; set; }
        [ConfigXMLField("displayFormat")] public string DisplayFormat { get; set; }

        // Used by the user interface (the controls library's data items).
        [ConfigXMLField("dynamicPrecision")] public string DynamicPrecision { get; set; }
        [ConfigXMLField("isEditable")] public bool IsEditable { get; set; }
        [ConfigXMLField("isSort")] public bool IsSort { get; set; }
    }

    [Serializable] public class EnumVariableDefinition : VariableDefinition { }
    [Serializable] public class ConditionalEnumVariableDefinition : VariableDefinition { }
    [Serializable] public class FixedUnitVariableDefinition : VariableDefinition { }
    [Serializable] public class SpecialUnitVariableDefinition : VariableDefinition { }
    [Serializable] public class PVUnitVariableDefinition : EnumVariableDefinition { }

    [Serializable]
    public class EnumerationDefinition : ConfigurationElement
    {
        // Used by the user interface (the controls library's enumerated data items).
        [ConfigXMLField("rememberableItem")] public string RememberableItem { get; set; }

        public EnumItemDefinition GetItemMatchingName(string name)
        {
            return Children.OfType<EnumItemDefinition>().FirstOrDefault(item => item.Name == name);
        }

        public EnumItemDefinition GetItemMatchingValue(string value)
        {
            return Children.OfType<EnumItemDefinition>().FirstOrDefault(item => item.Value == value);
        }
    }

    [Serializable] public class ConditionalEnumerationDefinition : EnumerationDefinition { }
    [Serializable] public class EnumGroupDefinition : ConfigurationElement { }

    [Serializable]
    public class EnumItemDefinition : ConfigurationElement
    {
        [ConfigXMLField("value")] public string Value { get; set; }
        [ConfigXMLField("label")] public string Label { get; set; }
        [ConfigXMLField("includeIf")] public string IncludeIf { get; set; }

        // Used by the user interface (the controls library's enumerated data items).
        [ConfigXMLField("specialEnumName")] public string SpecialEnumName { get; set; }
        [ConfigXMLField("prefixLabel")] public string PrefixLabel { get; set; }
        [ConfigXMLField("delimiter")] public string Delimiter { get; set; }
        [ConfigXMLField("visible")] public bool Visible { get; set; } = true;
    }

    [Serializable]
    public class PrintDefinition : ConfigurationElement
    {
        [ConfigXMLField("label")] public string Label { get; set; }
    }

    [Serializable]
    public class PrintGroupDefinition : ConfigurationElement
    {
        [ConfigXMLField("label")] public string Label { get; set; }
    }

    [Serializable] public class PrintItemDefinition : ConfigurationElement { }
    [Serializable] public class GroupDefinition : ConfigurationElement { }
}
