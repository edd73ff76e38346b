/*
 * Adds XML reading and writing to a Dictionary through IXmlSerializable. Each entry becomes an
 * item element holding a key element and a value element. Each is written by a per-type
 * XmlSerializer with its root renamed, and ReadXml walks the same layout back into the dictionary.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;

namespace WelveRex.Source.Engine
{
    /// <summary>
    /// A Dictionary that XmlSerializer can write and read, as &lt;item&gt;&lt;key/&gt;&lt;value/&gt;&lt;/item&gt;
    /// entries.
    /// </summary>
    public class SerializableDictionary<TKey, TValue> : Dictionary<TKey, TValue>, IXmlSerializable
    {
        /// <summary>
        /// Static fields exist once per closed generic type, so every dictionary of the same key
        /// and value types shares these two serializers.
        /// </summary>
        private static readonly XmlSerializer mKeySerializer = new XmlSerializer(typeof(TKey), new XmlRootAttribute("key"));
        private static readonly XmlSerializer mValueSerializer = new XmlSerializer(typeof(TValue), new XmlRootAttribute("value"));

        public XmlSchema GetSchema()
        {
            return null;
        }

        public void ReadXml(XmlReader reader)
        {
            // XmlSerializer writes the wrapper element itself, so WriteXml never emits it but
            // reading must consume it. An empty wrapper has no end tag to read, hence the early
            // return.
            bool isEmpty = reader.IsEmptyElement;
            reader.ReadStartElement();
            if (isEmpty)
            {
                return;
            }
            reader.MoveToContent();
            while (reader.NodeType == XmlNodeType.Element)
            {
                reader.ReadStartElement("item");
                reader.MoveToContent();
                TKey key = (TKey)mKeySerializer.Deserialize(reader);
                reader.MoveToContent();
                TValue value = (TValue)mValueSerializer.Deserialize(reader);
                // The indexer is used, so a repeated key keeps the later value instead of
                // throwing.
                this[key] = value;
                reader.MoveToContent();
                reader.ReadEndElement();
                reader.MoveToContent();
            }
            reader.ReadEndElement();
        }

        public void WriteXml(XmlWriter writer)
        {
            XmlSerializerNamespaces noNamespaces = new XmlSerializerNamespaces();
            // The empty prefix mapping stops xsi and xsd namespace declarations being added to
            // each key and value element.
            noNamespaces.Add("", "");
            foreach (KeyValuePair<TKey, TValue> pair in this)
            {
                writer.WriteStartElement("item");
                mKeySerializer.Serialize(writer, pair.Key, noNamespaces);
                mValueSerializer.Serialize(writer, pair.Value, noNamespaces);
                writer.WriteEndElement();
            }
        }
    }
}
