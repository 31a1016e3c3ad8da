/*
 * Decodes the body of a vendor-specific information element into child IEElement rows under
 * parentElm and appends short summary text to parentElm.IEDetails. PopulateCISCOElement reads a
 * type byte at data[0], dispatches on it to a per-type decoder, and falls back to a hex dump for
 * other types. PopulateCISCO_CCX1Element instead reads a fixed-offset layout. Both methods copy
 * some decoded values into the shared TypeNSettings: name, client count and channel utilization.
 * The static AironetIETypeValues table supplies the type labels for both the type row and the
 * fallback summary.
 */
using System;
using System.Collections.Generic;
using log4net;

namespace WiFiScanner.Classes.wlan
{
    public class IECISCOVendorElm
    {
        /// <summary>
        /// Used only to record exceptions caught while decoding the CCX1 layout.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(IECISCOVendorElm));

        // Vendor specific tags
        public const int AIRONET_IE_DTPC = 0; // dB transmit power (CCXv4)(Section 2.8.1)
        public const int AIRONET_IE_UNKNOWN1 = 1;
        public const int AIRONET_IE_VERSION = 3;
        public const int AIRONET_IE_QOS = 4;
        public const int AIRONET_IE_UNKNOWN11 = 11;
        public const int AIRONET_IE_QBSS_V2 = 14;
        public const int AIRONET_IE_CLIENT_MFP = 20;

        /// <summary>
        /// Type-code labels; codes absent here, such as 2, are shown as "Unknown (2)" by the
        /// GetValueFromDictionary fallbacks below.
        /// </summary>
        public static Dictionary<int, string> AironetIETypeValues = new Dictionary<int, string>()
        {
            {0, "DTPC"},
            { 1, "Unknown (1)"},
            {3, "CCX version"},
            {4, "Qos"},
            {11, "Unknown (11)"},
            {14, "QBSS V2 - CCA"},
            {20, "Client MFP"}
        };

        /**
        * Populates {@link IEElement}'s CISCO Vendor Specific fields and corresponding fields
        *
        * @param parentElm {@link IEElement} to be populated
        * @param data   {@code byte[]} from which fields are obtained
        * @param offset {@code int} to be used when obtaining data from {@code byte[]}
        * @param settings {@link TypeNSettings} to be updated
        */
        public static void PopulateCISCOElement(IEElement parentElm, byte[] data, int offset, TypeNSettings settings)
        {
            // The incoming offset is discarded, so data[0] is always read as the type byte and
            // each payload field is indexed from data[1].
            offset = 0; // Data is passed as data[1..], so, restart the clock for our ref

            // CISCO-Element 
            // Aironet
            int aironetType = data[0];
            // For example, a type byte of 14 yields the row "QBSS V2 - CCA", and a type byte of 7
            // yields "Unknown (7)".
            IEElement castType = new IEElement("Aironet IE Type", IEUtils.GetValueFromDictionary(aironetType, AironetIETypeValues, "Unknown (" + aironetType + ")"));
            parentElm.ChildElements.Add(castType);

            offset += 1;
            int cascii;
            // Set by the DTPC, version and client MFP branches. When it stays false, the type
            // label is appended to the summary after the switch.
            bool parsed = false;

            switch (aironetType)
            {
                case AIRONET_IE_DTPC:
                    // DTPC reads two single bytes, data[1] as the power level and data[2] as an
                    // undecoded value, leaving offset at 3.
                    cascii = Convert.ToInt32(data[offset]);
                    IEElement casciiTypeValue = new IEElement("Aironet IE CCX DTCP", cascii + "");
                    parentElm.ChildElements.Add(casciiTypeValue);
                    parentElm.IEDetails += "| Power Level " + cascii + "dBm";
                    offset += 1;

                    // CISCO Aero IE, Dynamic TX Power Control IE, 4 bytes in length
                    // Byte 1 = Transmit power level with metric in units of dBm, maximum value of this field is 40 dBm
                    cascii = data[offset];
                    IEElement casciiUnknown = new IEElement("Aironet IE CCX DTCP Unknown", cascii + "");
                    parentElm.ChildElements.Add(casciiUnknown);
                    parsed = true;
                    offset += 1; // Len = 1
                    break;

                case AIRONET_IE_VERSION:
                    // CCX version IE
                    cascii = data[offset]; // Only 1 byte
                    IEElement casciiVersion = new IEElement("Aironet IE CCX version", cascii + "");
                    parentElm.ChildElements.Add(casciiVersion);
                    parentElm.IEDetails += " | Aironet IE CCX version " + cascii;
                    parsed = true;

                    offset += 1; // Len = 1
                    break;

                case AIRONET_IE_QOS:
                    cascii = data[offset];
                    IEElement casciiQOSReservedValue = new IEElement("Aironet IE QoS reserved", String.Format("{0:X2}", data[offset]) + "");
                    parentElm.ChildElements.Add(casciiQOSReservedValue);
                    offset += 1;

                    IEElement casciiQOSParamset = new IEElement("Aironet IE QoS paramset", String.Format("{0:X2}", data[offset]) + "");
                    parentElm.ChildElements.Add(casciiQOSParamset);
                    offset += 1;

                    // Four 4-byte records follow the reserved byte data[1] and paramset byte
                    // data[2], so data[3] through data[18] are read. For record bytes 0x23, 0xA4,
                    // 0x2F, 0x00: bits 5-6 give ACI 1; bit 4 is clear, so admission control is
                    // "not Mandatory"; the low nibble gives AIFSN 3; 0xA4 splits into ECWmin 4 and
                    // ECWmax 10; and the little-endian TXOP is 47.
                    for (int i = 0; i < 4; i++)
                    {
                        int aci = data[offset];
                        int aifsn = data[offset + 1];
                        int txop = data[offset + 2] | (data[offset + 3] << 8);
                        String valueSetStr = String.Format("CCX QoS Parameters: ACI {0} {1}, Admission Control {2}Mandatory, AIFSN {3}, ECWmin {4}, ECWmax {5}, TXOP {6}", (aci & 0x60) >> 5, IEUtils.GetValueFromDictionary((aci & 0x60) >> 5, IEUtils.WMEACSMappings, "Unknown (" + ((aci & 0x60) >> 5) + ")"), ((aci & 0x10) != 0 ? "" : "not "), aci & 0x0f, aifsn & 0x0f, (aifsn & 0xf0) >> 4, txop);
                        IEElement casciiQOAIESubset = new IEElement("Aironet IE QoS valueset", valueSetStr);
                        parentElm.ChildElements.Add(casciiQOAIESubset);

                        // Each record is four bytes.
                        offset += 4; // Len=4 bytes
                    }
                    break;

                case AIRONET_IE_QBSS_V2:
                    string k = "Station Count";
                    IEElement casciiStationCount;
                    // Station count is the two bytes data[1..2], read in the platform's byte order
                    // by BitConverter. Then channel utilization comes from data[3], call admission
                    // limit from data[4] and the G.711 value from data[5].
                    Int16 scount = BitConverter.ToInt16(data, offset);

                    casciiStationCount = new IEElement(k, scount + "");

                    parentElm.ChildElements.Add(casciiStationCount);
                    parentElm.IEDetails += " | " + casciiStationCount;
                    settings.ConnectedClients = casciiStationCount.IEDetails;
                    offset += 2;

                    k = "Channel Utilization";
                    IEElement casciiChannelUtilization;
                    cascii = data[offset];

                    casciiChannelUtilization = new IEElement(k, cascii + "");

                    parentElm.ChildElements.Add(casciiChannelUtilization);
                    parentElm.IEDetails += " | " + casciiChannelUtilization;
                    settings.ChannelUtilization = casciiChannelUtilization.IEDetails;
                    offset += 1;

                    k = "Call Admission Limit";
                    IEElement casciiCAL;
                    cascii = data[offset];

                    casciiCAL = new IEElement(k, cascii + "");

                    parentElm.ChildElements.Add(casciiCAL);
                    offset += 1;

                    k = "G.711 CU QuantumP ";
                    IEElement casciiU711;
                    cascii = data[offset];

                    casciiU711 = new IEElement(k, cascii + "");

                    parentElm.ChildElements.Add(casciiU711);
                    offset += 1;
                    break;

                case AIRONET_IE_CLIENT_MFP:
                    cascii = data[offset];
                    IEElement casciiClientMFP = new IEElement("Aironet IE Client MFP", cascii + "");
                    // Only bit 0 decides the state, so 0x03 reads "Enabled" and 0x02 reads
                    // "Disabled".
                    string curVal = ((1 & cascii) == 1) ? "Enabled" : "Disabled"; // bitwise AND and == to make the binary result plain
                    // Overwrites the name given in the constructor with the text form of the raw
                    // byte, and the next line replaces the details as well.
                    casciiClientMFP.IEName = IEUtils.ConvertByteToTextFormat(new[] { data[offset] }, 0, 0) + "";
                    casciiClientMFP.IEDetails = "Aironet IE Client MFP: " + curVal;
                    parentElm.ChildElements.Add(casciiClientMFP);
                    parentElm.IEDetails += "Aironet Client MFP: " + curVal;
                    parsed = true;
                    break;

                default:
                    // Types 1, 11 and any unlisted code land here. Everything after the type byte
                    // is hex-dumped, so data {11, 0x0A, 0xFF} becomes "0AFF".
                    IEElement cUnknown2 = new IEElement("Aironet IE data", BitConverter.ToString(data, offset).Replace("-", ""));
                    parentElm.ChildElements.Add(cUnknown2);
                    break;
            }
            // QoS, QBSS V2 and default-handled types reach this summary. For example, type 4
            // appends " Aironet: Qos".
            if (!parsed)
            {
                parentElm.IEDetails += " Aironet: " + IEUtils.GetValueFromDictionary(aironetType, AironetIETypeValues, "Unknown (" + aironetType + ")");
            }
        }

        /**
        * Populates {@link IEElement}'s CCX1 Payload Type fields and corresponding fields
        *
        * @param parentElm {@link IEElement} to be populated
        * @param data   {@code byte[]} from which fields are obtained
        * @param settings {@link TypeNSettings} to be updated
        */
        public static void PopulateCISCO_CCX1Element(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            // Payloads shorter than 26 bytes get a single "Error" row and no settings change.
            if (data.Length < 26)
            {
                IEElement casciiError = new IEElement();
                casciiError.IEName = "Error";
                casciiError.IEDetails = "Tag length " + data.Length + " is wrong, must be >= 26";
                parentElm.ChildElements.Add(casciiError);
                return;
            }
            // Any exception from the fixed-offset reads is logged. Rows and settings written
            // before the failure are kept.
            try
            {
                // Resets any summary text already on the parent before the name and client count
                // are added.
                parentElm.IEDetails = " ";

                // Bytes 0-8 are shown as hex without being decoded.
                IEElement cUnknown = new IEElement("Unknown", BitConverter.ToString(data, 0, 9).Replace("-", ""));
                parentElm.ChildElements.Add(cUnknown);

                // The name is 15 ASCII bytes at data[10..24] with NUL padding stripped, so "AP1"
                // followed by zeros becomes "AP1".
                settings.DeviceName = System.Text.Encoding.ASCII.GetString(data, 10, 15).Replace("\0", "");
                IEElement casciiName = new IEElement("Name", settings.DeviceName);
                parentElm.ChildElements.Add(casciiName);
                parentElm.IEDetails = "Name: " + settings.DeviceName;

                // Byte 26 is the client count, stored as its decimal text, so 0x05 becomes "5".
                settings.ConnectedClients = data[26].ToString().Replace("\0", "");
                IEElement casciiClientCount = new IEElement("Clients", settings.ConnectedClients);
                parentElm.IEDetails += " | Clients: " + settings.ConnectedClients;
                parentElm.ChildElements.Add(casciiClientCount);
                // Some APS use a length of 40, meaning there's more data here.
                // Again, this doesn't match the ASCII length, but is a fixed data location based on the packet format
                if (data.Length > 26)
                {
                    // The remaining bytes from index 27 to the end are dumped as hex. A 40-byte
                    // payload gives 13 bytes, data[27..39].
                    cUnknown = new IEElement("Unknown2", BitConverter.ToString(data, 27, data.Length - 26 - 1).Replace("-", ""));
                    parentElm.ChildElements.Add(cUnknown);
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
    }
}
