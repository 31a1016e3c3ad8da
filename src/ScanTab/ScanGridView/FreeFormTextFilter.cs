/*
 * The scan tab's free-text filter language, used by the top view's filter box, the filter tree's
 * alert presets and saved custom filters:
 *   a&b      both terms must match         a,b    either alternative matches
 *   !a       negation                      "..."  literal text (commas and & kept)
 *   2.4ghz   band                          40mhz  channel width
 *   >-46     signal above (or <) a dBm     11     primary channel
 *   other    text contained (any case) in SSID, BSSID, vendor, security or BSSID note;
 *            "[hidden]" thus matches hidden networks.
 * An empty text matches every network.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace WiFiScanner.ScanTab.ScanGridView
{
    /// <summary>
    /// Decides whether a network matches a free-text filter.
    /// </summary>
    internal static class FreeFormTextFilter
    {
        /// <summary>
        /// True when the network matches the filter text.
        /// </summary>
        public static bool Matches(WirelessAPInfo ap, string filterText)
        {
            if (string.IsNullOrWhiteSpace(filterText))
            {
                return true;
            }
            foreach (string term in Split(filterText, '&'))
            {
                bool anyAlternative = false;
                bool termMatched = false;
                foreach (string alternative in Split(term, ','))
                {
                    string atom = alternative.Trim();
                    if (atom.Length == 0)
                    {
                        continue;
                    }
                    anyAlternative = true;
                    bool negate = false;
                    while (atom.StartsWith("!"))
                    {
                        negate = !negate;
                        atom = atom.Substring(1).Trim();
                    }
                    if (MatchesAtom(ap, atom) != negate)
                    {
                        termMatched = true;
                        break;
                    }
                }
                if (anyAlternative && !termMatched)
                {
                    return false;
                }
            }
            return true;
        }

        private static bool MatchesAtom(WirelessAPInfo ap, string atom)
        {
            if (atom.Length >= 2 && atom.StartsWith("\"") && atom.EndsWith("\""))
            {
                return ContainsText(ap, atom.Substring(1, atom.Length - 2));
            }

            string lower = atom.ToLowerInvariant();
            int number;
            if ((lower.StartsWith(">") || lower.StartsWith("<")) && int.TryParse(lower.Substring(1).Trim(), out number))
            {
                int rssi;
                if (!int.TryParse(Convert.ToString(ap.RSSI, CultureInfo.InvariantCulture), out rssi))
                {
                    return false;
                }
                return lower.StartsWith(">") ? rssi > number : rssi < number;
            }

            double band;
            if (lower.EndsWith("ghz") && double.TryParse(lower.Substring(0, lower.Length - 3), NumberStyles.Float, CultureInfo.InvariantCulture, out band))
            {
                return Math.Abs(Convert.ToDouble(ap.ChannelBand) - band) < 0.01;
            }

            if (lower.EndsWith("mhz") && int.TryParse(lower.Substring(0, lower.Length - 3), out number))
            {
                int width;
                return int.TryParse(Convert.ToString(ap.ChannelWidth, CultureInfo.InvariantCulture), out width) && width == number;
            }

            if (int.TryParse(lower, NumberStyles.None, CultureInfo.InvariantCulture, out number))
            {
                int channel;
                return int.TryParse(Convert.ToString(ap.Channel, CultureInfo.InvariantCulture), out channel) && channel == number;
            }

            return ContainsText(ap, atom);
        }

        private static bool ContainsText(WirelessAPInfo ap, string text)
        {
            foreach (string field in new string[] { ap.SSID, ap.BSSID, ap.VendorOUI, ap.Security, ap.BSSIDNote })
            {
                if (field != null && field.IndexOf(text, StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Splits on the separator outside double quotes.
        /// </summary>
        private static List<string> Split(string text, char separator)
        {
            List<string> parts = new List<string>();
            StringBuilder current = new StringBuilder();
            bool quoted = false;
            foreach (char c in text)
            {
                if (c == '"')
                {
                    quoted = !quoted;
                }
                if (c == separator && !quoted)
                {
                    parts.Add(current.ToString());
                    current.Clear();
                }
                else
                {
                    current.Append(c);
                }
            }
            parts.Add(current.ToString());
            return parts;
        }
    }
}
