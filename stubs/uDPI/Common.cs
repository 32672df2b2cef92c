// Stand-in for the uDPI framework's common types (uDPI.Common), written from how the project calls them.
using System;
using System.IO;
using System.Xml.Serialization;
using uDPI.Core;

namespace uDPI.Common
{
    /// <summary>How a request reaches the device; the project spells OnLine/OffLine both ways.</summary>
    public enum OperationMode { Online, Offline, Command, Auto, AdvancedOnline, AdvancedOffline, Normal, OnLine = Online, OffLine = Offline }

    [Serializable]
    public class OperationContext
    {
        public OperationMode OperationMode { get; set; }
        public Priorities Priority { get; set; } = Priorities.Normal;
    }

    /// <summary>XML round trip of a data object; null when the text does not hold one.</summary>
    public static class Serializer<T> where T : class
    {
        public static T Deserialize(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return null;
            try
            {
                using (var reader = new StringReader(xml))
                    return new XmlSerializer(typeof(T)).Deserialize(reader) as T;
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public static string Serialize(T value, XmlSerializerNamespaces namespaces)
        {
            if (value == null) return null;
            using (var writer = new StringWriter())
            {
                new XmlSerializer(typeof(T)).Serialize(writer, value, namespaces);
                return writer.ToString();
            }
        }
    }
}
