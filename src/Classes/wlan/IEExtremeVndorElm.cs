/*
 * Decodes an Extreme vendor element whose subtype is at index 0, followed by a hex dump of the
 * rest. For the AP-name subtype, it shows seven bytes as Unknown, reads a length byte at index 8,
 * then takes the ASCII name from index 9. The name is stored as the device name and appended to
 * the parent summary. Any indexing error is logged, and the child elements already added stay in
 * place.
 */
using log4net;
using System;
using System.Collections.Generic;

namespace WiFiScanner.Classes.wlan
{
    class IEExtremeVndorElm
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(IEExtremeVndorElm));

        private const int EXTREME_APNAME = 1;

        private readonly static Dictionary<int, String> typeDict = new Dictionary<int, String>
        {
            { EXTREME_APNAME, "AP Name" }
        };

        public static void PopulateExtremeVendorElm(IEElement parentElm, byte[] data, TypeNSettings settings, int ouiType)
        {
            try
            {
                int cursorPos = 0;

                IEElement childEle;
                // Null or empty data throws here and is caught below, so the element gets no
                // children.
                byte btValue = data[cursorPos];
                childEle = new IEElement("Subtype", IEUtils.GetValueFromDictionary(btValue, typeDict, "Unknown") + " (" + btValue + ")");
                parentElm.ChildElements.Add(childEle);

                cursorPos++;
                childEle = new IEElement("Subdata", BitConverter.ToString(data, cursorPos).Replace("-", ""));
                parentElm.ChildElements.Add(childEle);

                if (btValue == EXTREME_APNAME)
                {
                    childEle = new IEElement("Unknown", BitConverter.ToString(data, cursorPos, 7).Replace("-", ""));
                    parentElm.ChildElements.Add(childEle);
                    cursorPos += 7;
                    int apNameLen = (int)data[cursorPos];
                    childEle = new IEElement("AP Length", apNameLen + "");
                    parentElm.ChildElements.Add(childEle);

                    cursorPos++;
                    childEle = new IEElement("AP Name", "");
                    // Clamps the name to the remaining bytes. Example: 12-byte data with cursor 9
                    // and length 5 reads 3 bytes.
                    if ((apNameLen + cursorPos) > data.Length)
                    {
                        apNameLen = data.Length - cursorPos;
                    }
                    // NUL characters are removed after decoding, so padding does not reach
                    // DeviceName or the summary.
                    settings.DeviceName = System.Text.Encoding.ASCII.GetString(data, cursorPos, apNameLen).Replace("\0", ""); ;
                    childEle.IEDetails = settings.DeviceName;
                    parentElm.ChildElements.Add(childEle);

                    parentElm.IEDetails = parentElm.IEDetails + " | AP Name: " + settings.DeviceName;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
