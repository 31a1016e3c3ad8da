/*
 * Decodes a Routerboard vendor element. Byte 0 is the OUI type, bytes 1–2 are shown as unknown
 * hex, and the rest is walked as type/length/data sub-elements. A type 1 sub-element of length 30
 * is split into a 10-byte prefix and a 20-byte ASCII name. The name is shown on the sub-element
 * but not stored in settings. A truncated sub-element throws, and the error is logged; everything
 * parsed before it stays in place.
 */
using System;
using log4net;
using ManagedWifi;

namespace WiFiScanner.Classes.wlan
{
    class IERouterboardVendorElm
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(IERouterboardVendorElm));

        public static void PopulateRouterboardVendorElm(IEElement parentElm, byte[] data, TypeNSettings settings, int ouiType)
        {
            int cursorPos = 0;
            cursorPos++; // Ignore for now, as its the OUI Type.
            // Three bytes are the minimum for the OUI type and the two unknown bytes.
            if (data.Length < 3)
            {
                parentElm.ChildElements.Add(new IEElement("Error", "Tag length is not valid"));
                return;
            }

            parentElm.ChildElements.Add(new IEElement("Unknown", "0x" + BitConverter.ToString(data, cursorPos, 2).Replace("-", "")));
            cursorPos += 2;

            try
            {
                while (cursorPos < data.Length)
                {
                    int type = data[cursorPos];
                    // If only one byte remains, reading the length throws and ends the walk
                    // through the catch below.
                    int subLen = data[cursorPos + 1];
                    cursorPos += 2;

                    IEElement subEle = new IEElement("Sub IE (T/L: " + type + "/" + subLen + ")", "");
                    parentElm.ChildElements.Add(subEle);

                    subEle.ChildElements.Add(new IEElement("Subtype", type + ""));
                    subEle.ChildElements.Add(new IEElement("Length", subLen + ""));
                    // A length past the end of the data throws here, leaving this sub-element with
                    // only its Subtype and Length children.
                    subEle.ChildElements.Add(new IEElement("Subdata", BitConverter.ToString(data, cursorPos, subLen).Replace("-", "") + ""));

                    if (subLen == 0)
                    {
                        subEle.ChildElements.Add(new IEElement("Unexpected IE Length", subLen + ""));
                        // A zero length stops the walk, so any bytes after it are not parsed.
                        break;
                    }

                    if (type == 1)
                    { // MNDP Identity
                        if (subLen == 30)
                        {
                            subEle.ChildElements.Add(new IEElement("Subtype 1 Prefix", BitConverter.ToString(data, cursorPos, 10).Replace("-", "") + ""));
                            // Example: length 30 gives prefix bytes cursor to cursor+9 and a
                            // 20-byte name from cursor+10, with NULs removed.
                            String deviceName = System.Text.Encoding.ASCII.GetString(data, cursorPos + 10, subLen - 10).Replace("\0", "");
                            subEle.ChildElements.Add(new IEElement("Subtype 1 Data", deviceName + ""));
                            subEle.IEDetails = "Subtype 1 Data: " + deviceName;
                        }
                        else
                        {
                            subEle.ChildElements.Add(new IEElement("Unexpected IE Length", subLen + ""));
                        }
                    }
                    else
                    {
                        subEle.IEDetails = "Subtype: " + type + " | Length:" + subLen;
                    }

                    // Skips this sub-element's data so the next type byte is read.
                    cursorPos += subLen;
                }

            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
