/*
 * Decodes an Aerohive vendor element: byte 0 is the OUI type, byte 1 the version and byte 2 the
 * subtype. For the host-name OUI type, a length byte and an ASCII host name follow; the name is
 * stored as the device name and appended to the parent summary.
 */
using System;

namespace WiFiScanner.Classes.wlan
{
    public class IEAerohiveVendorElm
    {

        private const int AEROHIVE_HOSTNAME = 0x21;

        public static void PopulateAerohiveVendorElm(IEElement parentElm, byte[] data, TypeNSettings settings, int ouiType)
        {
            int cursorPos = 1; // Start after OUI Type
            // Requires at least three bytes (OUI type, version, subtype); null or shorter data
            // adds nothing.
            if (data == null || data.Length < cursorPos + 2)
            {
                return;
            }

            // Parse out the Version number first 
            IEElement childEle;
            Byte btValue = data[cursorPos];
            childEle = new IEElement("Version", btValue + "");
            parentElm.ChildElements.Add(childEle);

            cursorPos++;
            btValue = data[cursorPos];
            childEle = new IEElement("Subtype", btValue + "");
            parentElm.ChildElements.Add(childEle);

            cursorPos++;
            // Only the host-name OUI type carries the name, and only when a length byte remains
            // after the subtype.
            if(ouiType == AEROHIVE_HOSTNAME && cursorPos < data.Length)
            {

                int nameLen = (int)data[cursorPos];
                childEle = new IEElement("Host Name Length", nameLen + "");
                parentElm.ChildElements.Add(childEle);

                cursorPos++;
                // The length byte counts one more than the name bytes read, and the read is
                // clamped to what remains. Example: 10-byte data with length 6 at index 3 reads
                // min(5, 6) = 5 bytes from index 4.
                int hostNameLen = Math.Max(0, Math.Min(nameLen - 1, data.Length - cursorPos));
                String aerohiveHostName = System.Text.Encoding.ASCII.GetString(data, cursorPos, hostNameLen);
                childEle = new IEElement("Name ", aerohiveHostName + "");
                parentElm.ChildElements.Add(childEle);
                settings.DeviceName = aerohiveHostName;

                parentElm.IEDetails = parentElm.IEDetails + " | Name: " + settings.DeviceName;
            }
        }
    }
}
