/*
 * Converts IPv4 addresses between dotted text and a 32-bit unsigned integer, with the most
 * significant octet first.
 */
using System.Globalization;

namespace WiFiScanner
{
    public static class IpHelpers
    {
        public static string ToIpString(this uint value)
        {
            uint mask = 0xff000000;
            var parts = new string[4];

            for (var i = 0; i < 4; i++)
            {
                var masked = value & mask;
                mask >>= 8;
                var part = masked >> ((3 - i) * 8);
                parts[i] = part.ToString(CultureInfo.InvariantCulture);
            }

            return string.Join(".", parts);
        }

        public static uint ParseIp(this string ipAddress)
        {
            var parts = ipAddress.Split('.');
            uint ip = 0;
            for (var i = 0; i < 4; i++)
            {
                ip = (ip << 8) + uint.Parse(parts[i]);
            }
            return ip;
        }
    }
}
