/*
 * Makes a Dictionary that XmlSerializer can write and read by implementing IXmlSerializable.
 * WriteXml emits each entry as an item element with key and value children, each filled by an
 * XmlSerializer for its type, and ReadXml walks the same layout back into the dictionary. The two
 * methods must agree on the element names held in the constants.
 */
using System.Xml.Schema;
using System.Xml.Serialization;

namespace OutlookAddIn.Entity
{
    public class SerializableDictionary<TKey, TValue>
        : System.Collections.Generic.Dictionary<TKey, TValue>, System.Xml.Serialization.IXmlSerializable
    {
        private const string VALUE_ELEMENT_NAME = "value";
        private const string ITEM_ELEMENT_NAME = "item";
        private const string KEY_ELEMENT_NAME = "key";

        private System.Xml.Serialization.XmlSerializer _keySerializer;
        private System.Xml.Serialization.XmlSerializer _valueSerializer;

        /// <summary>
        /// One serializer per type argument is built here and reused for every entry.
        /// </summary>
        public SerializableDictionary()
        {
            _keySerializer = new XmlSerializer(typeof(TKey));
            _valueSerializer = new XmlSerializer(typeof(TValue));
        }

        /// <summary>
        /// Entries are written in the dictionary's enumeration order, and the caller writes the
        /// enclosing element. For example, the entry 1 to "a" gives an item holding a key with a
        /// serialized int 1 and a value with a serialized string "a".
        /// </summary>
        public void WriteXml(System.Xml.XmlWriter pWriter)
        {
            foreach (TKey key in this.Keys)
            {
                pWriter.WriteStartElement(ITEM_ELEMENT_NAME);
                pWriter.WriteStartElement(KEY_ELEMENT_NAME);
                _keySerializer.Serialize(pWriter, key);
                pWriter.WriteEndElement();
                pWriter.WriteStartElement(VALUE_ELEMENT_NAME);
                _valueSerializer.Serialize(pWriter, this[key]);
                pWriter.WriteEndElement();
                pWriter.WriteEndElement();
            }
        }

        public void ReadXml(System.Xml.XmlReader pReader)
        {
            // An empty element such as <x/> has no end tag to consume, so a single read moves
            // past it.
            if (pReader.IsEmptyElement)
            {
                // case when the element is an empty element.
                pReader.Read();
                return;
            }
            // Read moves from the wrapper start tag to its first child; the loop then reads items
            // until it meets the wrapper's end tag.
            if (pReader.Read())
            {
                while (pReader.NodeType != System.Xml.XmlNodeType.EndElement)
                {
                    pReader.ReadStartElement(ITEM_ELEMENT_NAME);
                    pReader.ReadStartElement(KEY_ELEMENT_NAME);
                    TKey key = (TKey) _keySerializer.Deserialize(pReader);
                    pReader.ReadEndElement();
                    pReader.ReadStartElement(VALUE_ELEMENT_NAME);
                    TValue value = (TValue) _valueSerializer.Deserialize(pReader);
                    pReader.ReadEndElement();
                    // Entries are added to any existing contents, and Add throws on a key that is
                    // already present.
                    this.Add(key, value);
                    pReader.ReadEndElement();
                    // MoveToContent skips whitespace between items so the EndElement check sees
                    // the next real node.
                    pReader.MoveToContent();
                }
                // Consumes the wrapper's end tag, leaving the caller's reader just past this
                // element.
                pReader.ReadEndElement();
            }
        }

        /// <summary>
        /// No schema is supplied, and IXmlSerializable accepts null here.
        /// </summary>
        public XmlSchema GetSchema()
        {
            return null;
        }
    }
}
