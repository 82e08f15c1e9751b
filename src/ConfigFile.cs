using System.Linq;
using System.Xml.Linq;

namespace ActsExpertise
{
    /// <summary>
    /// The program's settings: key/value entries of an XML file such as
    /// &lt;config&gt;&lt;add key="company" value="45"/&gt;&lt;/config&gt;.
    /// </summary>
    public class ConfigFile
    {
        private string _path;
        private XDocument _document;

        public void Open(string path)
        {
            _path = path;
            _document = XDocument.Load(path);
        }

        private XElement Entry(string key)
        {
            return _document.Root.Elements("add").FirstOrDefault(e => (string)e.Attribute("key") == key);
        }

        /// <summary>
        /// A missing key gives null; setting one that is missing adds it.
        /// </summary>
        public string this[string key]
        {
            get
            {
                var entry = Entry(key);
                return entry == null ? null : (string)entry.Attribute("value");
            }
            set
            {
                var entry = Entry(key);
                if (entry == null)
                    _document.Root.Add(new XElement("add", new XAttribute("key", key), new XAttribute("value", value ?? "")));
                else
                    entry.SetAttributeValue("value", value ?? "");
            }
        }

        public void Save()
        {
            _document.Save(_path);
        }
    }
}
