// Stand-in for the parts of a uDPI device (uDPI.Device, uDPI.Configuration, uDPI.Localization):
// its configuration, definition, container, feature and formatter managers and string resources.
// Written from how the project calls them.
using System;
using System.Collections.Generic;
using System.Linq;
using uDPI.Common;
using uDPI.Communication;
using uDPI.Configuration;
using uDPI.DataTypes;

namespace uDPI.Configuration
{
    /// <summary>The variables, enumerations, print definitions and upload items of a device package.</summary>
    public class FDADeviceConfiguration
    {
        internal readonly Dictionary<string, VariableDefinition> Variables = new Dictionary<string, VariableDefinition>();
        internal readonly Dictionary<string, EnumerationDefinition> Enumerations = new Dictionary<string, EnumerationDefinition>();
        internal readonly Dictionary<string, PrintDefinition> PrintDefinitions = new Dictionary<string, PrintDefinition>();
        internal readonly List<string> UploadItems = new List<string>();

        public VariableDefinition GetVariableDefinition(string name)
        {
            return name != null && Variables.TryGetValue(name, out var definition) ? definition : null;
        }

        public EnumerationDefinition GetEnumeration(string enumName)
        {
            return enumName != null && Enumerations.TryGetValue(enumName, out var definition) ? definition : null;
        }

        public PrintDefinition GetPrintDefinition(string id)
        {
            return id != null && PrintDefinitions.TryGetValue(id, out var definition) ? definition : null;
        }

        public DpiList<ReadSpecifier> GetUploadItems()
        {
            return new DpiList<ReadSpecifier>(UploadItems.Select(name => new ReadSpecifier(name)));
        }
    }
}

namespace uDPI.Localization
{
    public delegate void LanguageChangedDelegate(string culture);

    public interface IResourceProvider
    {
        event LanguageChangedDelegate LanguageChanged;
        string GetString(string key);
        void LoadLanguageCulture(string culture);
    }
}

namespace uDPI.Device
{
    /// <summary>The package's device: identity, languages and theme.</summary>
    public class DeviceDefinition : ConfigurationElement
    {
        [ConfigXMLField("vendorCode")] public string VendorCode { get; set; }
        [ConfigXMLField("deviceModel")] public string DeviceModel { get; set; }
        /// <summary>The folder the package was loaded from.</summary>
        public string Path { get; set; }
        public SupportedLanguages SupportedLanguages { get; } = new SupportedLanguages();
        public PackageInfo PacakgeInfo { get; } = new PackageInfo();
    }

    public class PackageInfo
    {
        public string Theme { get; set; }
    }

    public class SupportedLanguages
    {
        public List<Language> Lanuguages { get; } = new List<Language>();
    }

    /// <summary>A language of the package: its LCID as code, its culture and its strings file.</summary>
    public class Language : ConfigurationElement
    {
        [ConfigXMLField("code")] public string Code { get; set; }
        [ConfigXMLField("culture")] public string Culture { get; set; }
        [ConfigXMLField("strings")] public string Strings { get; set; }
    }

    /// <summary>The device's registry of shared instances.</summary>
    public class DeviceContainer
    {
        private readonly Dictionary<Type, object> _Instances = new Dictionary<Type, object>();

        public void RegisterInstanceWithLifetimeManager<T>(T instance)
        {
            lock (_Instances) _Instances[typeof(T)] = instance;
        }

        public T Resolve<T>() where T : class
        {
            lock (_Instances) return _Instances.TryGetValue(typeof(T), out var instance) ? (T)instance : null;
        }
    }

    /// <summary>Reads the device's feature variables; includeIf expressions are matched against them.</summary>
    public class FeatureManager
    {
        public event Action FeaturesReadComplete;

        // Used by the user interface: a widget subscribes the names it depends on.
        private readonly Subscriptions _Subscriptions = new Subscriptions();
        public string Subscribe(List<string> names) { return _Subscriptions.Add(names); }
        public void Unsubscribe(string subscriptionId) { _Subscriptions.Remove(subscriptionId); }

        public void SubscribeAll(OperationMode operationMode)
        {
            FeaturesReadComplete?.Invoke();
        }
    }

    /// <summary>Reads the values the package's formatters depend on.</summary>
    public class FormatterManager
    {
        public event Action FormattersReadComplete;

        // Used by the user interface: a widget subscribes the names it depends on.
        private readonly Subscriptions _Subscriptions = new Subscriptions();
        public string Subscribe(List<string> names) { return _Subscriptions.Add(names); }
        public void Unsubscribe(string subscriptionId) { _Subscriptions.Remove(subscriptionId); }

        public void SubscribeAll(OperationMode operationMode)
        {
            FormattersReadComplete?.Invoke();
        }
    }

    public static class DeviceFactory
    {
        /// <summary>The server device of the package in the given folder; null when the package is not there.</summary>
        public static IServerDevice CreateDevice(uint languageId, string dtmName, AssemblyPackageInformation packageInformation, IOfflineCommunicationChannel offlineChannel)
        {
            var package = DevicePackage.Load(packageInformation);
            return package == null ? null : new ServerDevice(package, languageId, offlineChannel);
        }

        /// <summary>The client device of the package in the given folder, reading and writing through the frame's user interface.</summary>
        public static IClientDevice CreateDevice(uint languageId, string dtmName, AssemblyPackageInformation packageInformation, uDPI.Interfaces.IFrameUi frameUi)
        {
            var package = DevicePackage.Load(packageInformation);
            return package == null ? null : new ClientDevice(package, languageId, dtmName, frameUi);
        }
    }
}

namespace uDPI.Interface { internal static class NamespaceMarker { } }
namespace uDPI.Interfaces { internal static class NamespaceMarker { } }
namespace uDPI { internal static class NamespaceMarker { } }
