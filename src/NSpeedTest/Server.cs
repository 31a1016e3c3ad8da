/*
 * The program's own members of the speed-test server entry: the CSV line saved in the
 * NearestServers setting (and read back when the list cannot be fetched), and the host and port
 * parts of Host that SpeedTestSocket connects to.
 */
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NSpeedTest.Models
{
    public partial class Server
    {
        /// <summary>Port used when Host names no port.</summary>
        private const int DefaultPort = 8080;

        /// <summary>
        /// One CSV line with every field quoted: Id, Name, Country, Sponsor, Host, Url, Latitude,
        /// Longitude, Distance. LoadFromCSVLine reads it back.
        /// </summary>
        public string GetCSVLine()
        {
            string[] fields =
            {
                Id.ToString(CultureInfo.InvariantCulture), Name, Country, Sponsor, Host, Url,
                Latitude.ToString("R", CultureInfo.InvariantCulture),
                Longitude.ToString("R", CultureInfo.InvariantCulture),
                Distance.ToString("R", CultureInfo.InvariantCulture)
            };
            StringBuilder line = new StringBuilder();
            for (int i = 0; i < fields.Length; i++)
            {
                if (i > 0)
                {
                    line.Append(',');
                }
                line.Append('"').Append((fields[i] ?? "").Replace("\"", "\"\"")).Append('"');
            }
            return line.ToString();
        }

        /// <summary>
        /// Fills this server from a line written by GetCSVLine. Returns false, leaving the server
        /// unchanged, when the line has not nine fields, a number does not parse or Host is empty.
        /// </summary>
        public bool LoadFromCSVLine(string line)
        {
            List<string> fields = SplitCSVLine(line);
            int id;
            double lat, lon, distance;
            if (fields == null || fields.Count != 9 || string.IsNullOrEmpty(fields[4])
                || !int.TryParse(fields[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out id)
                || !double.TryParse(fields[6], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                || !double.TryParse(fields[7], NumberStyles.Float, CultureInfo.InvariantCulture, out lon)
                || !double.TryParse(fields[8], NumberStyles.Float, CultureInfo.InvariantCulture, out distance))
            {
                return false;
            }
            Id = id;
            Name = fields[1];
            Country = fields[2];
            Sponsor = fields[3];
            Host = fields[4];
            Url = fields[5];
            Latitude = lat;
            Longitude = lon;
            Distance = distance;
            return true;
        }

        /// <summary>Host part of Host ("h" of "h:port").</summary>
        public string ipAddress()
        {
            int colon = Host.LastIndexOf(':');
            return colon < 0 ? Host : Host.Substring(0, colon);
        }

        /// <summary>Port part of Host ("port" of "h:port"), DefaultPort when it has none.</summary>
        public int Port()
        {
            int colon = Host.LastIndexOf(':');
            return colon < 0 ? DefaultPort : int.Parse(Host.Substring(colon + 1), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Splits a line of quoted or plain fields separated by commas; "" inside quotes is one
        /// quote. Null for an unterminated quote.
        /// </summary>
        private static List<string> SplitCSVLine(string line)
        {
            List<string> fields = new List<string>();
            StringBuilder field = new StringBuilder();
            bool quoted = false;
            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted)
                {
                    if (c == '"' && i + 1 < line.Length && line[i + 1] == '"')
                    {
                        field.Append('"');
                        i++;
                    }
                    else if (c == '"')
                    {
                        quoted = false;
                    }
                    else
                    {
                        field.Append(c);
                    }
                }
                else if (c == '"')
                {
                    quoted = true;
                }
                else if (c == ',')
                {
                    fields.Add(field.ToString());
                    field.Clear();
                }
                else
                {
                    field.Append(c);
                }
            }
            if (quoted)
            {
                return null;
            }
            fields.Add(field.ToString());
            return fields;
        }
    }
}
