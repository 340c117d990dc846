using System.Collections.Generic;
using System.IO;
using System.Xml.Linq;

namespace I4Framework
{
    /// <summary>
    /// The entries of one XML settings file (such as I4Framework.PermanentData.xml or AppInfo.xml)
    /// by key: each element named entryName gives its first attribute as the key and its last as
    /// the value (&lt;property name="key" value="value"/&gt;). A missing file gives no entries.
    /// </summary>
    public class XmlDictionary
    {
        private readonly Dictionary<string, string> _entries = new Dictionary<string, string>();

        public XmlDictionary(string folder, string fileName, string entryName)
        {
            string file = Path.Combine(folder ?? "", fileName);
            if (!File.Exists(file)) return;
            foreach (XElement e in XDocument.Load(file).Root.Elements(entryName))
            {
                if (e.FirstAttribute != null && !_entries.ContainsKey(e.FirstAttribute.Value))
                    _entries[e.FirstAttribute.Value] = e.LastAttribute.Value;
            }
        }

        /// <summary>The value of key; null when the file has no such entry.</summary>
        public string LookupXml(string key)
        {
            return _entries.TryGetValue(key, out string value) ? value : null;
        }
    }
}
