/*
 * A dictionary that loads itself from, and saves itself to, property elements in XML. Keys and
 * values are converted from text with the invariant culture.
 */
using System.Collections.Generic;
using System.Xml;

namespace I4Framework.Serializable
{
    /// <summary>
    /// A dictionary that reads and writes itself as XML: &lt;property name="key" value="value"/&gt;
    /// elements, the first attribute the key and the last the value (the form of AppInfo.xml and
    /// I4Framework.PermanentData.xml).
    /// </summary>
    public class Property<TKey, TValue> : Dictionary<TKey, TValue>
    {
        /// <summary>
        /// Reads until the reader ends. An element with one attribute uses it as both key and
        /// value. A repeated key keeps the last value.
        /// </summary>
        public void ReadXml(XmlReader reader)
        {
            while (reader.Read())
            {
                if (reader.NodeType != XmlNodeType.Element || reader.Name != "property" || reader.AttributeCount == 0) continue;
                reader.MoveToFirstAttribute();
                string key = reader.Value;
                reader.MoveToAttribute(reader.AttributeCount - 1);
                this[Convert<TKey>(key)] = Convert<TValue>(reader.Value);
                // Moves back to the element so the next Read goes past it.
                reader.MoveToElement();
            }
        }

        public void WriteXml(XmlWriter writer)
        {
            // Wraps the entries in "properties" only when nothing has been written yet. Otherwise
            // they go into the caller's open element.
            bool document = writer.WriteState == WriteState.Start;
            if (document) writer.WriteStartElement("properties");
            foreach (KeyValuePair<TKey, TValue> entry in this)
            {
                writer.WriteStartElement("property");
                writer.WriteAttributeString("name", entry.Key?.ToString());
                writer.WriteAttributeString("value", entry.Value?.ToString());
                writer.WriteEndElement();
            }
            if (document) writer.WriteEndElement();
        }

        /// <summary>
        /// The invariant culture makes "1.5" parse as a double on any locale. Text that doesn't
        /// convert throws.
        /// </summary>
        private static T Convert<T>(string value) =>
            (T)System.Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
    }
}
