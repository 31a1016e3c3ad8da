/*
 * Decodes pre-standard 802.11n vendor elements. The entry point drops the OUI type byte and
 * dispatches on ouiType: 51 goes to IeParser's HT capabilities parser, 52 to the local HT
 * additional capabilities parser, and anything else to a hex dump. Because both parsers overwrite
 * the parent's IEDetails, the entry point saves the summary first and rebuilds it afterwards. HT
 * additional capabilities are checked for length, the control channel is shown, then byte 1 is
 * decoded bit by bit, bytes 2–5 are decoded through two tables, and the rest becomes an MCS set.
 */
using System;
using System.Collections.Generic;
using log4net;
using ManagedWifi;

namespace WiFiScanner.Classes.wlan
{
    class IEPre11VendorElm
    {

        /*
         * 
         * pre 11 Vendor Elements uses the same ones as ones in the section 7.3.2
         * HT Capabilities, followed by 7.3.2.61 HT Operation. This has not been fully tested!
         * 
         */

        private static readonly ILog logger = LogManager.GetLogger(typeof(IEPre11VendorElm));

        private const int OUI_DRAFT_N_TYPE_HT_CAPABILITIES = 51;
        private const int OUI_DRAFT_N_TYPE_HT_ADD_CHANNELS = 52;

        public static void PopulatePre11VendorElm(IEElement parentElm, byte[] data, TypeNSettings settings, int ouiType)
        {
            int cursorPos = 0;
            cursorPos++; // Ignore first byte as this is the OUI Type.

            try
            {
                IEElement childEle;
                // subdata is data without the OUI type byte; null or empty data throws here, is
                // caught below and adds nothing.
                byte[] subdata = new byte[data.Length - cursorPos];
                Array.Copy(data, cursorPos, subdata, 0, data.Length - cursorPos);

                if (ouiType == OUI_DRAFT_N_TYPE_HT_CAPABILITIES)
                {
                    childEle = new IEElement("802.11n (Pre) Type", "HT Capabilities (802.11n D1.10) (" + OUI_DRAFT_N_TYPE_HT_CAPABILITIES + ")");
                    parentElm.ChildElements.Add(childEle);

                    // The HT capabilities parser is passed true as its final argument, the same
                    // flag that marks vendor-specific parsing below.
                    string originalTitle = parentElm.IEDetails;
                    IeParser.ParseHTCapabilitiesData(parentElm, subdata, settings, true);
                    // Replaces whatever summary the parser wrote with the saved summary plus the
                    // type element's details.
                    parentElm.IEDetails = originalTitle + " | " + childEle.IEDetails;
                }
                else if (ouiType == OUI_DRAFT_N_TYPE_HT_ADD_CHANNELS)
                { // Ht Additional Capabilities Custom 
                    childEle = new IEElement("802.11n (Pre) Type", "HT Additional Capabilities (802.11n D1.00) (" + OUI_DRAFT_N_TYPE_HT_ADD_CHANNELS + ")");
                    parentElm.ChildElements.Add(childEle);

                    string originTitle = parentElm.IEDetails;
                    // true marks the data as vendor-specific, which adds " (VS)" to the MCS
                    // element name.
                    ParseHTAdditionalCapabilitiesData(parentElm, subdata, settings, true);
                    parentElm.IEDetails = originTitle + " | " + childEle.IEDetails;
                }
                else
                { // Unknown Data
                    // Dumps the bytes from index 1 onward, skipping the OUI type.
                    childEle = new IEElement("802.11n (Pre) Unknown Data", BitConverter.ToString(data, cursorPos).Replace("-", ""));
                    parentElm.ChildElements.Add(childEle);
                    parentElm.IEDetails += " | Unknown Data";
                }

            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Sets the summary to the raw element bytes, then rejects payloads under 22 bytes with an
        /// Error child. For longer data it shows byte 0 as the control channel and hands off to the
        /// subset decoder. 22 bytes covers the 6 fixed bytes (1 + 1 + 2 + 2) plus at least 16 bytes
        /// for the MCS set.
        /// </summary>
        private static void ParseHTAdditionalCapabilitiesData(IEElement parentElm, byte[] data, TypeNSettings settings, bool vendorSpecific = false)
        {
            parentElm.IEDetails = BitConverter.ToString(parentElm.IEData).Replace("-", " ");

            int dataLength = data.Length;

            if (dataLength < 22)
            {
                IEElement childEle = new IEElement();
                childEle.IEName = "Error";
                childEle.IEDetails = "HT Additional Capability IE content length " + data.Length + " wrong, must be at least 22 bytes";
                parentElm.ChildElements.Add(childEle);

                return;
            }

            int cursorPos = 0;
            IEElement haHtCapEle = new IEElement();
            haHtCapEle.IEName = "HT Control Channel";
            haHtCapEle.IEDetails = data[cursorPos] + "";
            parentElm.ChildElements.Add(haHtCapEle);
            // Overwrites the raw-byte summary; the dispatcher then replaces this too with its
            // saved summary.
            parentElm.IEDetails = haHtCapEle.IEName + ": " + haHtCapEle.IEDetails;
            // The subset decoder keeps its own cursor starting at index 1, so this increment does
            // not carry over.
            cursorPos++;

            try
            {
                PopulateHTAdditionalCapabilitySubsets(parentElm, data, settings, vendorSpecific);

            }
            catch (Exception e)
            {
                // Only the message is logged; children added before the failure stay on the
                // element.
                logger.Error("Failed to populate HTAdditionalCapabilities Subsets: " + e.Message);
            }
        }

        /**
		* See in IEEE 802.11 7.1.5.1 in Table 7-8 for description
		*/
        static List<IEConfigObject> HTAdditionalCapSubset1ValueMappings = new List<IEConfigObject>()
        {
            new IEConfigObject() {
                // Entries are consumed in list order from bit 0 of byte 1, and bitPos grows by
                // each BitLength, so reordering or resizing one entry shifts every later field.
                Name = "Extension channel offset",
                BitLength = 2,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 0, "No Extension Channel" },
                    { 1, "Extension Channel above control channel" },
                    { 2, "Undefined" },
                    { 3, "Extension Channel below control channel" }
                }
            },
            new IEConfigObject()
            {
                Name = "Recommended Tx channel width",
                BitLength = 1,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 1, "Any channel width enabled" },
                    { 0, "Use 20MHz channel (control)" },
                }
            },
            new IEConfigObject()
            {
                Name = "Reduced interframe Spacing (RIFS) Mode",
                BitLength = 1,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 0, "Use of RIFS prohibited" },
                    { 1, "Use of RIFS permitted" },
                }
            },
            new IEConfigObject()
            {
                Name = "Controlled Access Only",
                BitLength = 1,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 1, "PSMP only" },
                    { 0, "Not only PSMP" },
                }
            },
            new IEConfigObject()
            {
                Name = "Reserved",
                BitLength = 4,
                ValuesMapping = new Dictionary<int, String>()
            },
        };

        /**
		* See in IEEE 802.11 7.1.5.1 in Table 7-8 for description
		*/
        static List<IEConfigObject> HTAdditionalCapSubset2ValueMappings = new List<IEConfigObject>()
        {
            new IEConfigObject()
            {
                // Applied, in list order, to bytes 2–3 by IEUtils.PopulateELUsingConfigList.
                Name = "Operating Mode",
                BitLength = 2,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 0, "Pure HT, no protection" },
                    { 1, "There may be non-HT devices (control & ext channel)" },
                    { 2, "No non-HT is associated, but at least 1 20MHz is. protect on" },
                    { 3, "Mixed: no non-HT is associated, protect on" }
                }
            },
            new IEConfigObject()
            {
                Name = "Non-greenfield STAs present",
                BitLength = 1,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 0, "All HT devices associated are GF capable" },
                    { 1, "One or More HT devices are not GF capable" },
                }
            },
        };

        /// <summary>
        /// Applied, in list order, to bytes 4–5 by IEUtils.PopulateELUsingConfigList; the MCS field
        /// has no named values.
        /// </summary>
        static List<IEConfigObject> HTAdditionalCapSubset3ValueMappings = new List<IEConfigObject>()
        {
            new IEConfigObject()
            {
                Name = "Basic STB Modulation and Coding Scheme (MCS)",
                BitLength = 7,
                ValuesMapping = new Dictionary<int, String>()
                {
                }
            },
            new IEConfigObject()
            {
                Name = "Dual Clear To Send (CTS) Protection",
                BitLength = 1,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 0, "Regular use of RTS/CTS" },
                    { 1, "Dual CTS protections is used" },
                }
            },
            new IEConfigObject()
            {
                Name = "Secondary Beacon",
                BitLength = 1,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 0, "Primary beacon" },
                    { 1, "Secondary beacon" },
                }
            },
            new IEConfigObject()
            {
                Name = "L-SIG TXOP Protection Support",
                BitLength = 1,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 1, "Full support" },
                    { 0, "Not full support" },
                }
            },
            new IEConfigObject()
            {
                Name = "Phased Coexistence Operation (PCO) Active",
                BitLength = 1,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 1, "PCO is activated in the BSS" },
                    { 0, "PCO is not activated in the BSS" },
                }
            },
            new IEConfigObject()
            {
                Name = "Phased Coexistence Operation (PCO) Phase",
                BitLength = 1,
                ValuesMapping = new Dictionary<int, String>()
                {
                    { 1, "Switch to 20MHz phase/keep 20MHz" },
                    { 0, "Switch to 40MHz phase/keep 40MHz" },
                }
            },
        };

        /// <summary>
        /// Decodes byte 1 with the subset 1 table, bytes 2–3 and 4–5 with the subset 2 and 3
        /// tables, then the remainder as an MCS set. It relies on the caller's 22-byte check for
        /// the fixed reads to stay in range.
        /// </summary>
        private static void PopulateHTAdditionalCapabilitySubsets(IEElement parentElm, byte[] data, TypeNSettings settings, bool vendorSpecific = false)
        {
            int cursorPos = 1;

            IEElement haHtCapEle;
            haHtCapEle = new IEElement();
            haHtCapEle.IEName = "HT Additional Capabilities";
            haHtCapEle.IEDetails = string.Format("0x{0:X2}", data[cursorPos]);
            parentElm.ChildElements.Add(haHtCapEle);

            int bitPos = 0;
            byte secondOctet = data[cursorPos];
            // bitPos starts at 0 and advances by each field's length, so the fields sit at bits
            // 0–1, 2, 3, 4 and from 5 upward.
            foreach (IEConfigObject subSet1Mapping in HTAdditionalCapSubset1ValueMappings)
            {
                int bitLength = subSet1Mapping.BitLength;
                int value = -1;

                String binaryString = null;
                try
                {
                    // A one-bit field is read directly into value, and binaryString stays null.
                    if (bitLength == 1)
                    {
                        value = IEUtils.GetBitValue(secondOctet, bitPos) ? 1 : 0;
                    }
                    else if (bitLength == 2)
                    {
                        // The bit at bitPos is written last, so it becomes the low bit. Example:
                        // bit 0 set and bit 1 clear gives "01", value 1.
                        binaryString = (IEUtils.GetBitValue(secondOctet, bitPos + 1) ? 1 : 0) + "" +
                                (IEUtils.GetBitValue(secondOctet, bitPos) ? 1 : 0);
                    }
                    else if (bitLength == 4)
                    {
                        // Here the bit at bitPos is written first and becomes the high bit.
                        // Example: only the bit at bitPos set gives "1000", value 8.
                        binaryString = (IEUtils.GetBitValue(secondOctet, bitPos) ? 1 : 0) + "" +
                                (IEUtils.GetBitValue(secondOctet, bitPos + 1) ? 1 : 0) + "" +
                                (IEUtils.GetBitValue(secondOctet, bitPos + 2) ? 1 : 0) + "" +
                                (IEUtils.GetBitValue(secondOctet, bitPos + 3) ? 1 : 0);
                    }
                }
                catch (Exception e)
                {
                    // A failed bit read is logged only at debug level; value stays -1 unless a
                    // binary string was built.
                    logger.Debug(e.Message + "");
                }

                // If value not set, then use binary string conversion https://en.wikipedia.org/wiki/Binary_number
                if (String.IsNullOrEmpty(binaryString) == false)
                {
                    value = Convert.ToInt32(binaryString, 2);
                }

                String description = null;
                // Description is the mapped name, else the value in hex, else null when value is
                // still -1. Example: a Reserved value of 8 has no mapping and shows as "0x08".
                if (subSet1Mapping.ValuesMapping.ContainsKey(value))
                {
                    description = subSet1Mapping.ValuesMapping[value];
                }
                else if (description == null && value != -1)
                {
                    description = String.Format("0x{0:X2}", Convert.ToByte(value));
                }

                IEElement bitEle = new IEElement();
                bitEle.IEName = IEUtils.ConvertByteToTextFormat(new byte[] { (byte)secondOctet }, bitPos, bitLength - 1);
                bitEle.IEDetails = subSet1Mapping.Name + ": " + description;
                haHtCapEle.ChildElements.Add(bitEle);

                // Moves to the first bit of the next field.
                bitPos += bitLength;
            }

            // Index 2 is where the two 2-byte subsets begin.
            cursorPos++;
            int eleCounter = 2;
            List<List<IEConfigObject>> haCapSubsets = new List<List<IEConfigObject>>() { HTAdditionalCapSubset2ValueMappings, HTAdditionalCapSubset3ValueMappings };
            foreach (List<IEConfigObject> haCapSubset in haCapSubsets)
            {
                bitPos = 0;
                // Each subset reads the next two bytes. Example: bytes 0x01, 0x80 show as
                // "0x0180", first byte printed first.
                byte[] subData = new byte[] { data[cursorPos], data[cursorPos + 1] };
                haHtCapEle = new IEElement();
                haHtCapEle.IEName = "HT Additional Capabilities";
                haHtCapEle.IEDetails = string.Format("0x{0:X2}{1:X2}", subData[0], subData[1]);
                parentElm.ChildElements.Add(haHtCapEle);

                IEUtils.PopulateELUsingConfigList(subData, haCapSubset, haHtCapEle);

                // After both subsets the cursor is at index 6.
                cursorPos += 2;
                eleCounter++;
            }

            // The rest of the data is B38...B115 which is the same as MCS subsets, so lets reuse what is already implemented...
            byte[] subdata = new byte[data.Length - cursorPos];
            // The MCS set is everything from index 6; with the 22-byte minimum, that is at least
            // 16 bytes.
            Array.Copy(data, cursorPos, subdata, 0, data.Length - cursorPos);
            IEElement rxMcsEle = new IEElement();
            rxMcsEle.IEName = "Rx Supported Modulation and Coding Scheme Set";

            if (vendorSpecific)
            {
                // The dispatcher in this class always passes vendorSpecific true, so its MCS
                // element is labeled "(VS)".
                rxMcsEle.IEName += " (VS)";
            }

            rxMcsEle.IEDetails = "MCS Set";
            parentElm.ChildElements.Add(rxMcsEle);
            IEUtils.PopulateMCSIndexData(rxMcsEle, subdata, null);
        }
    }
}
