using System.Collections.Generic;
using System.Text;

namespace WiFiScanner.Classes.Utils
{
    /// <summary>
    /// Helpers for CSV text.
    /// </summary>
    public static class CSVUtils
    {
        /// <summary>
        /// Splits one CSV line on the separator, keeping separators inside double quotes; the
        /// quotes are removed and a doubled quote inside quotes stands for one quote.
        /// </summary>
        public static string[] SmartSplit(string line, char separator)
        {
            List<string> fields = new List<string>();
            if (line == null)
            {
                return fields.ToArray();
            }
            StringBuilder current = new StringBuilder();
            bool inQuotes = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (c == '"')
                {
                    if (inQuotes && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        current.Append('"');
                        i++;
                    }
                    else
                    {
                        inQuotes = !inQuotes;
                    }
                }
                else if (c == separator && !inQuotes)
                {
                    fields.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            fields.Add(current.ToString());
            return fields.ToArray();
        }
    }
}
