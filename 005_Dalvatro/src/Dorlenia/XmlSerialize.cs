/*
 * Serializes T to an XML string without a declaration or namespace attributes and parses such
 * strings back. One XmlSerializer per closed type T is cached in static fields that both
 * directions share.
 */
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace Dorlenia
{
    public class XmlSerialize<T>
    {
        private static XmlSerializer serializer;
        private static XmlAttributeOverrides serializerOverrides;
        private static XmlSerializerNamespaces emptyNamepsaces;
        private static XmlWriterSettings settings;

        private static void InitSerializer(XmlAttributeOverrides overrides)
        {
            // The cached serializer is rebuilt whenever a different overrides object is passed,
            // compared by reference, so alternating overrides between calls constructs a new
            // serializer each time.
            if (serializer == null || serializerOverrides != overrides)
            {
                serializer = new XmlSerializer(typeof(T), overrides);
                serializerOverrides = overrides;
            }
        }

        public static string Serialize(T toSerialize, bool indent = false, XmlAttributeOverrides overrides = null)
        {
            InitSerializer(overrides);

            if (emptyNamepsaces == null)
            {
                emptyNamepsaces = new XmlSerializerNamespaces();
                // Mapping an empty prefix to an empty namespace keeps the xmlns:xsi and xmlns:xsd
                // attributes off the root element.
                emptyNamepsaces.Add("", "");
            }

            
            if (settings == null)
            {
                settings = new XmlWriterSettings();
                settings.OmitXmlDeclaration = true;
            }
           
            // The settings object is shared across calls, so Indent is reassigned every time to
            // match this call's argument.
            settings.Indent = indent;

            using (var stringWriter = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(stringWriter, settings))
                {
                    serializer.Serialize(xmlWriter, toSerialize, emptyNamepsaces);
                }
                return stringWriter.ToString();
            }
        }

        public static T Deserialize(string toDeserialize, XmlAttributeOverrides overrides = null)
        {
            InitSerializer(overrides);

            using (var stringReader = new StringReader(toDeserialize))
            {
                XmlReaderSettings readerSettings = new XmlReaderSettings();
                // A document with a DOCTYPE is rejected with an XmlException, and no external
                // resource is fetched.
                readerSettings.DtdProcessing = DtdProcessing.Prohibit;
                readerSettings.XmlResolver = null;

                using (XmlReader xmlReader = XmlReader.Create(stringReader, readerSettings))
                {
                    return (T)serializer.Deserialize(xmlReader);
                }
            }
        }
    }

}
