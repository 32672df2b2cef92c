// Stand-in for the uDPI framework's device package handling: the package assembly's embedded files, the
// configuration read from its XML (an element's tag names the definition class, attributes fill the
// properties marked [ConfigXMLField], child elements become Children) and its language strings.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using uDPI.Common;
using uDPI.Configuration;
using uDPI.Localization;

namespace uDPI.Device
{
    /// <summary>A device package: an assembly whose embedded resources are its files, named by file name.</summary>
    internal class DevicePackage : IDPIPackage
    {
        public const string ConfigurationFile = "DeviceConfiguration.xml";

        private readonly Assembly _Assembly;

        private DevicePackage(Assembly assembly, string folder)
        {
            _Assembly = assembly;
            Folder = folder;
        }

        public string Folder { get; }

        public static DevicePackage Load(AssemblyPackageInformation information)
        {
            string file = System.IO.Path.Combine(information.Path ?? string.Empty, information.PackageName + ".dll");
            if (!File.Exists(file)) return null;
            var assembly = Assembly.LoadFrom(file);
            if (assembly.GetName().Version.ToString() != information.Version) return null;
            return new DevicePackage(assembly, information.Path);
        }

        public Stream GetFileStream(string fileName)
        {
            return string.IsNullOrEmpty(fileName) ? null : _Assembly.GetManifestResourceStream(fileName);
        }

        public XDocument GetXml(string fileName)
        {
            using (var stream = GetFileStream(fileName))
                return stream == null ? null : XDocument.Load(stream);
        }
    }

    /// <summary>Builds definition objects from configuration XML.</summary>
    internal static class ConfigurationReader
    {
        private static readonly Assembly[] OwnAssembly = { typeof(ConfigurationReader).Assembly };

        /// <summary>The class a tag names: "Variable" → VariableDefinition (or a class of the tag's own name), among the given assemblies and uDPI's own.</summary>
        public static Type ResolveTag(string tag, IEnumerable<Assembly> assemblies)
        {
            foreach (var assembly in assemblies.Concat(OwnAssembly))
            {
                // Only the types of the tag's names are looked at: an assembly may hold types that cannot be loaded here.
                var types = LoadableTypes(assembly).Where(t => t.Name == tag + "Definition" || t.Name == tag).ToList();
                var type = Definition(types.Where(t => t.Name == tag + "Definition")) ?? Definition(types.Where(t => t.Name == tag));
                if (type != null) return type;
            }
            return typeof(ConfigurationElement);
        }

        private static Type Definition(IEnumerable<Type> types)
        {
            return types.FirstOrDefault(t => typeof(IConfigurationElement).IsAssignableFrom(t) && !t.IsAbstract);
        }

        private static IEnumerable<Type> LoadableTypes(Assembly assembly)
        {
            try
            {
                return assembly.GetTypes();
            }
            catch (ReflectionTypeLoadException e)
            {
                return e.Types.Where(t => t != null);
            }
        }

        public static IConfigurationElement Build(XElement element, Func<string, Type> resolve)
        {
            var definition = (IConfigurationElement)Activator.CreateInstance(resolve(element.Name.LocalName));
            if (string.IsNullOrEmpty(definition.Name)) definition.Name = element.Name.LocalName;
            foreach (var attribute in element.Attributes())
                SetField(definition, attribute.Name.LocalName, attribute.Value);
            foreach (var child in element.Elements())
                definition.Children.Add(Build(child, resolve));
            return definition;
        }

        private static void SetField(object target, string field, string text)
        {
            // The most derived property wins where a class hides a base property with "new".
            var property = target.GetType().GetProperties()
                .Where(p => p.CanWrite && p.GetCustomAttributes(typeof(ConfigXMLFieldAttribute), true).OfType<ConfigXMLFieldAttribute>().Any(a => a.Name == field))
                .OrderByDescending(p => Depth(p.DeclaringType)).FirstOrDefault();
            if (property == null) return;
            var type = Nullable.GetUnderlyingType(property.PropertyType) ?? property.PropertyType;
            object value = type.IsEnum ? Enum.Parse(type, text, true) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
            property.SetValue(target, value);
        }

        private static int Depth(Type type)
        {
            int depth = 0;
            for (; type != null; type = type.BaseType) depth++;
            return depth;
        }
    }

    /// <summary>The strings of the package's languages; a key without a string gives the key itself.</summary>
    internal class PackageResourceProvider : IResourceProvider
    {
        private readonly DevicePackage _Package;
        private readonly DeviceDefinition _Definition;
        private Dictionary<string, string> _Strings = new Dictionary<string, string>();

        public PackageResourceProvider(DevicePackage package, DeviceDefinition definition, uint languageId)
        {
            _Package = package;
            _Definition = definition;
            var language = definition.SupportedLanguages.Lanuguages.FirstOrDefault(l => l.Code == languageId.ToString(CultureInfo.InvariantCulture))
                           ?? definition.SupportedLanguages.Lanuguages.FirstOrDefault();
            if (language != null) Load(language);
        }

        public event LanguageChangedDelegate LanguageChanged;

        public string CurrentCulture { get; private set; }

        public string GetString(string key)
        {
            if (key == null) return null;
            lock (this) return _Strings.TryGetValue(key, out var text) ? text : key;
        }

        public void LoadLanguageCulture(string culture)
        {
            var language = _Definition.SupportedLanguages.Lanuguages.FirstOrDefault(l => l.Culture == culture);
            if (language == null || culture == CurrentCulture) return;
            Load(language);
            LanguageChanged?.Invoke(culture);
        }

        private void Load(Language language)
        {
            var document = _Package.GetXml(language.Strings);
            var strings = document?.Root.Elements("String").ToDictionary(e => (string)e.Attribute("key"), e => e.Value) ?? new Dictionary<string, string>();
            lock (this)
            {
                _Strings = strings;
                CurrentCulture = language.Culture;
            }
        }
    }
}
