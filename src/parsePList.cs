/*
 * Reads an Apple property list (XML plist) whose root dictionary maps each key to a string, an
 * array of strings or a nested dictionary, e.g. the ColorCodesMapping resource: channel group key
 * to the list of colours of that group.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace WiFiScanner
{
    /// <summary>
    /// The root dictionary of a plist, key to value (string, List&lt;object&gt; or a nested
    /// dictionary).
    /// </summary>
    public class parsePList : Dictionary<string, object>
    {
        /// <summary>
        /// Replaces the content with the root dictionary of the plist text.
        /// </summary>
        public void Load(string plistText)
        {
            Clear();
            XElement root = XDocument.Parse(plistText).Root;
            XElement dict = root.Name.LocalName == "dict" ? root : root.Element("dict");
            if (dict != null)
            {
                foreach (var entry in ReadDict(dict))
                {
                    this[entry.Key] = entry.Value;
                }
            }
        }

        private static Dictionary<string, object> ReadDict(XElement dict)
        {
            Dictionary<string, object> result = new Dictionary<string, object>();
            List<XElement> items = dict.Elements().ToList();
            for (int i = 0; i + 1 < items.Count; i += 2)
            {
                result[items[i].Value] = ReadValue(items[i + 1]);
            }
            return result;
        }

        private static object ReadValue(XElement value)
        {
            switch (value.Name.LocalName)
            {
                case "array":
                    return value.Elements().Select(ReadValue).ToList();
                case "dict":
                    return ReadDict(value);
                default:
                    return value.Value;
            }
        }
    }
}
