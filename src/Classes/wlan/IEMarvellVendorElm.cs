/*
 * Decodes a Marvell vendor element: byte 0 is a type. For the mesh type 4, bytes 1 to 5 are shown
 * as subtype, version, path selection protocol, path selection metric and mesh capabilities. If
 * the data is too short, the read throws and is logged; the fields added before that remain.
 */
using log4net;
using System;

namespace WiFiScanner.Classes.wlan
{

    class IEMarvellVendorElm
    {
        /// <summary>
        /// Logs under the IEExtremeVndorElm type, so entries appear under that logger name.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(IEExtremeVndorElm));

        private const int MARVELL_IE_MESH = 4;

        public static void PopulateMarvellVendorElm(IEElement parentElm, byte[] data, TypeNSettings settings, int ouiType)
        {
            try
            {
                int cursorPos = 0;

                byte scanType = data[cursorPos];
                parentElm.ChildElements.Add(new IEElement("Type", scanType + ""));
                cursorPos++;
                if (scanType == MARVELL_IE_MESH)
                {
                    // Each post-increment moves the cursor one byte, so these five reads cover
                    // indices 1 to 5 in order.
                    parentElm.ChildElements.Add(new IEElement("Subtype", data[cursorPos++] + ""));
                    parentElm.ChildElements.Add(new IEElement("Version", data[cursorPos++] + ""));
                    parentElm.ChildElements.Add(new IEElement("Path Selection Protocol", data[cursorPos++] + ""));
                    parentElm.ChildElements.Add(new IEElement("Path Selection Metric", data[cursorPos++] + ""));
                    parentElm.ChildElements.Add(new IEElement("Mesh Capabilities", data[cursorPos++] + ""));
                }

            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
