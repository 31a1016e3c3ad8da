/*
 * Decodes a Mist vendor element with the subtype at index 0. For the AP-name subtype, bytes from
 * index 1 to the end are read as ASCII with NULs removed. The result is stored as the device name
 * and appended to the parent summary. Empty data throws on the first read; the error is logged and
 * nothing is added.
 */
using log4net;
using System;
using System.Collections.Generic;

namespace WiFiScanner.Classes.wlan
{
    class IEMistVendorELm
    {
        /// <summary>
        /// Logs under the IEExtremeVndorElm type, so entries appear under that logger name.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(IEExtremeVndorElm));

        private readonly static Dictionary<int, String> typeDict = new Dictionary<int, String>
        {
            { MIST_APNAME, "AP Name" }
        };

        /// <summary>
        /// The constant can come after the dictionary that uses it because constants are
        /// compile-time values.
        /// </summary>
        private const int MIST_APNAME = 1;

        public static void PopulateMistVendorElm(IEElement parentElm, byte[] data, TypeNSettings settings, int ouiType)
        {
            try
            {
                int cursorPos = 0;

                Byte btValue = data[cursorPos];
                cursorPos++;

                IEElement childEle = new IEElement("Subtype", IEUtils.GetValueFromDictionary(btValue, typeDict, "Unknown") + " (" + btValue + ")");
                parentElm.ChildElements.Add(childEle);

                if (btValue == MIST_APNAME)
                {
                    childEle = new IEElement("AP Name", "");
                    // No length byte is read; the whole remainder counts as the name.
                    settings.DeviceName = System.Text.Encoding.ASCII.GetString(data, cursorPos, data.Length - cursorPos).Replace("\0", "");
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
