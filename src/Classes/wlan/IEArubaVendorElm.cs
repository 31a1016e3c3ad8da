/*
 * Decodes an Aruba vendor element whose byte 0 is the OUI type and byte 1 a subtype. For the
 * AP-name subtype, every remaining byte is read as ASCII with NULs removed, stored as the device
 * name and appended to the parent summary.
 */
using System;
using System.Collections.Generic;

namespace WiFiScanner.Classes.wlan
{
    class IEArubaVendorElm
    {
        /// <summary>
        /// The dictionary can use ARUBA_APNAME before its declaration because constants are
        /// compile-time values.
        /// </summary>
        private readonly static Dictionary<int, String> typeDict = new Dictionary<int, String>
        {
            { ARUBA_APNAME, "AP Name" }
        };

        private const int ARUBA_APNAME = 0x03;

        public static void PopulateArubaVendorElm(IEElement parentElm, byte[] data, TypeNSettings settings, int ouiType)
        {
            int cursorPos = 1;
            // At least two bytes are needed, because the subtype sits at index 1.
            if (data == null || data.Length <= cursorPos)
            {
                return;
            }

            IEElement childEle;
            byte btValue = data[cursorPos];
            childEle = new IEElement("Subtype", IEUtils.GetValueFromDictionary(btValue, typeDict, "Unknown") + " (" + btValue + ")");
            parentElm.ChildElements.Add(childEle);

            cursorPos++;

            if (btValue == ARUBA_APNAME)
            {
                // The name spans index 2 through the end of the data with no length field; an
                // element with only a subtype gives an empty name.
                settings.DeviceName = System.Text.Encoding.ASCII.GetString(data, cursorPos, data.Length - cursorPos).Replace("\0", "");
                childEle = new IEElement("AP Name", settings.DeviceName + "");
                parentElm.ChildElements.Add(childEle);

                parentElm.IEDetails = parentElm.IEDetails + " | AP Name: " + settings.DeviceName;
            }
        }
    }
}
