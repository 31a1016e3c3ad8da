/*
 * Third part of IEUtils: the HT Capabilities (tag 45) and HT Operation (tag 61) sub-fields, and
 * the pairwise cipher and AKM suite lists of the RSN element (tag 48) and of the WPA vendor
 * element (00:50:F2 type 1). Besides the element tree these set the TypeNSettings fields that
 * only they know: short GI, STBC, streams, secondary channel offset, protection mode, ciphers,
 * AKMs, SAE and MFP.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace WiFiScanner.Classes.wlan
{
    public partial class IEUtils
    {
        /// <summary>
        /// Bit positions of the HTCapabilitiesInfoFields names in the 16-bit HT Capability
        /// Information field, and each field's width in bits (Rx STBC at bits 8-9 and the reserved
        /// bit 13 have no name there and are not shown).
        /// </summary>
        private static readonly int[,] HTCapabilitiesInfoBits = new int[,]
        {
            { 0, 1 }, { 1, 1 }, { 2, 2 }, { 4, 1 }, { 5, 1 }, { 6, 1 }, { 7, 1 }, { 10, 1 }, { 11, 1 }, { 12, 1 }, { 14, 1 }, { 15, 1 },
        };

        private static readonly Dictionary<int, string> SMPowerSaveMapping = new Dictionary<int, string>
        {
            {0x00, "Static SM Power Save"},
            {0x01, "Dynamic SM Power Save"},
            {0x02, "Reserved"},
            {0x03, "SM Power Save disabled"},
        };

        private static readonly Dictionary<int, string> ChannelWidthSetMapping = new Dictionary<int, string>
        {
            {0x00, "20 MHz only"},
            {0x01, "20 MHz and 40 MHz"},
        };

        private static readonly Dictionary<int, string> MaxAMSDUMapping = new Dictionary<int, string>
        {
            {0x00, "3839 bytes"},
            {0x01, "7935 bytes"},
        };

        private static readonly List<IEConfigObject> AMPDUParamsMappings = new List<IEConfigObject>
        {
            new IEConfigObject("Maximum Rx A-MPDU Length", 2, new Dictionary<int, string> { {0x00, "8191 bytes"}, {0x01, "16383 bytes"}, {0x02, "32767 bytes"}, {0x03, "65535 bytes"} }),
            new IEConfigObject("MPDU Density", 3, new Dictionary<int, string> { {0x00, "No restriction"}, {0x01, "1/4 usec"}, {0x02, "1/2 usec"}, {0x03, "1 usec"}, {0x04, "2 usec"}, {0x05, "4 usec"}, {0x06, "8 usec"}, {0x07, "16 usec"} }),
            new IEConfigObject("Reserved", 3, emptyDictionary),
        };

        private static readonly List<IEConfigObject> HTExtendedCapabilitiesMappings = new List<IEConfigObject>
        {
            new IEConfigObject("Transmitter supports PCO", 1, SupportedUnSupportedDic),
            new IEConfigObject("Time needed to transition between 20MHz and 40MHz", 2, new Dictionary<int, string> { {0x00, "No Transition"}, {0x01, "400 usec"}, {0x02, "1.5 msec"}, {0x03, "5 msec"} }),
            new IEConfigObject("Reserved", 5, emptyDictionary),
            new IEConfigObject("MCS Feedback capability", 2, new Dictionary<int, string> { {0x00, "STA does not provide MCS feedback"}, {0x01, "Reserved"}, {0x02, "STA provides only unsolicited MCS feedback"}, {0x03, "STA can provide MCS feedback in response to MRQ as well as unsolicited"} }),
            new IEConfigObject("High Throughput", 1, SupportedUnSupportedDic),
            new IEConfigObject("Reverse Direction Responder", 1, SupportedUnSupportedDic),
            new IEConfigObject("Reserved", 4, emptyDictionary),
        };

        private static readonly Dictionary<int, string> HTProtectionMapping = new Dictionary<int, string>
        {
            {0x00, "No protection mode"},
            {0x01, "HT non-member protection mode"},
            {0x02, "20 MHz protection mode"},
            {0x03, "non-HT mixed mode"},
        };

        /// <summary>
        /// Adds one child per named HT Capability Information field and sets the short GI and
        /// STBC flags of the settings (bits 5, 6 and 7).
        /// </summary>
        public static void AddHTCapabilitiesInfoFields(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            int value = data[0] | (data[1] << 8);
            for (int i = 0; i < HTCapabilitiesInfoFields.Count; i++)
            {
                int bit = HTCapabilitiesInfoBits[i, 0];
                int length = HTCapabilitiesInfoBits[i, 1];
                int fieldValue = (value >> bit) & ((1 << length) - 1);
                string text;
                if (bit == 1)
                {
                    text = ChannelWidthSetMapping[fieldValue];
                }
                else if (bit == 2)
                {
                    text = SMPowerSaveMapping[fieldValue];
                }
                else if (bit == 11)
                {
                    text = MaxAMSDUMapping[fieldValue];
                }
                else
                {
                    text = SupportedUnSupportedDic[fieldValue];
                }
                IEElement child = new IEElement();
                child.IEName = ConvertByteToTextFormat(data, bit, length - 1);
                child.IEDetails = HTCapabilitiesInfoFields[i] + ": " + text;
                child.Value = fieldValue + "";
                child.ShortDisplayName = HTCapabilitiesInfoFields[i];
                parentElm.ChildElements.Add(child);
            }

            if (settings != null)
            {
                settings.ShortGi20MHz = GetBitValue(data[0], 5);
                settings.ShortGi40MHz = GetBitValue(data[0], 6);
                settings.isSTBCDetected = GetBitValue(data[0], 7);
            }
        }

        /// <summary>
        /// A-MPDU Parameters: maximum length exponent, MPDU density, reserved bits.
        /// </summary>
        public static void PopulateAMPDUParams(IEElement parentElm, byte data)
        {
            PopulateELUsingConfigList(new byte[] { data }, AMPDUParamsMappings, parentElm);
        }

        /// <summary>
        /// The 16-byte Supported MCS Set: the Rx MCS bitmask (bytes 0-9), the highest supported Rx
        /// data rate (bytes 10-11, 10 bits) and the Tx flags (byte 12). Shorter data shows what it
        /// holds. With settings, the streams are the count of non-zero bytes among the first four
        /// (MCS 0-31, eight MCS per stream).
        /// </summary>
        public static void PopulateMCSIndexData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            int streams = 0;
            for (int i = 0; i < 4 && i < data.Length; i++)
            {
                IEElement child = new IEElement();
                child.IEName = "Rx Bitmask Bits " + (i * 8) + "-" + (i * 8 + 7);
                child.IEDetails = string.Format("0x{0:X2}", data[i]) + " (" + (data[i] == 0 ? "Not supported" : "MCS " + (i * 8) + "-" + (i * 8 + 7)) + ")";
                parentElm.ChildElements.Add(child);
                if (data[i] != 0)
                {
                    streams++;
                }
            }
            if (data.Length >= 10)
            {
                IEElement rest = new IEElement();
                rest.IEName = "Rx Bitmask Bits 32-76";
                rest.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(data.Skip(4).Take(6).ToArray());
                parentElm.ChildElements.Add(rest);
            }
            if (data.Length >= 12)
            {
                int highestRate = (data[10] | (data[11] << 8)) & 0x3FF;
                parentElm.ChildElements.Add(new IEElement("Highest Supported Data Rate", highestRate + " Mbit/sec"));
            }
            if (data.Length >= 13)
            {
                byte tx = data[12];
                parentElm.ChildElements.Add(new IEElement("Tx Supported MCS Set", GetBitValue(tx, 0) ? "Defined" : "Not Defined"));
                parentElm.ChildElements.Add(new IEElement("Tx and Rx MCS Set", GetBitValue(tx, 1) ? "Not Equal" : "Equal"));
                parentElm.ChildElements.Add(new IEElement("Tx Maximum Number Spatial Streams Supported", (((tx >> 2) & 0x03) + 1) + " spatial streams"));
                parentElm.ChildElements.Add(new IEElement("Unequal Modulation", GetBitValue(tx, 4) ? "Supported" : "Not Supported"));
            }
            parentElm.IEDetails = "MCS Set" + (streams > 0 ? " | " + streams + " spatial stream(s)" : "");

            if (settings != null && streams > 0)
            {
                settings.Streams = streams;
            }
        }

        /// <summary>
        /// HT Extended Capabilities (2 bytes).
        /// </summary>
        public static void PopulateHTExtendedCapabilities(IEElement parentElm, byte[] data)
        {
            parentElm.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(data);
            PopulateELUsingConfigList(data, HTExtendedCapabilitiesMappings, parentElm);
        }

        /// <summary>
        /// Transmit Beamforming Capabilities (4 bytes).
        /// </summary>
        public static void PopulateHTTxBF(IEElement parentElm, byte[] data)
        {
            parentElm.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(data);
            PopulateELUsingConfigList(data, TxBFValueMappings, parentElm);
        }

        /// <summary>
        /// Antenna Selection Capabilities (1 byte).
        /// </summary>
        public static void PopulateHTASELData(IEElement parentElm, byte[] data)
        {
            parentElm.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(data);
            PopulateELUsingConfigList(data, ASELValueMappings, parentElm);
        }

        /// <summary>
        /// The RSN element after its group cipher: pairwise cipher suites, AKM suites, RSN
        /// capabilities, PMKIDs and the group management cipher. Sets FirstPCE, PCE, FirstAKM,
        /// isSAEAKMPresent and MFP, and appends the pairwise ciphers and AKMs to the element's
        /// details.
        /// </summary>
        public static void PopulatePCEAndAKMData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            int position = 0;
            List<string> pairwise = ReadSuiteList(parentElm, data, ref position, "Pairwise Cipher Suite", true);
            if (pairwise.Count > 0)
            {
                settings.FirstPCE = pairwise[0];
                settings.PCE = string.Join(", ", pairwise);
                parentElm.IEDetails += " | PCE: " + settings.PCE;
            }

            List<int> akmTypes = new List<int>();
            List<string> akms = ReadSuiteList(parentElm, data, ref position, "Auth Key Management (AKM) Suite", false, akmTypes);
            if (akms.Count > 0)
            {
                settings.FirstAKM = akms[0];
                parentElm.IEDetails += " | AKM: " + string.Join(", ", akms);
            }
            if (akmTypes.Contains(8))
            {
                settings.isSAEAKMPresent = true;
            }

            if (data.Length < position + 2)
            {
                return;
            }

            //RSN capabilities
            byte[] capabilities = new byte[] { data[position], data[position + 1] };
            IEElement capElm = new IEElement("RSN Capabilities", "0x" + WFSUtils.ReverseBytesAndGetString(capabilities));
            parentElm.ChildElements.Add(capElm);
            if (RSNCapabilitiesMapping == null)
            {
                Dictionary<int, string> replayCounters = new Dictionary<int, string> { {0x00, "1 replay counter"}, {0x01, "2 replay counters"}, {0x02, "4 replay counters"}, {0x03, "16 replay counters"} };
                RSNCapabilitiesMapping = new List<IEConfigObject>
                {
                    new IEConfigObject("RSN Pre-Auth capabilities", 1, SupportedUnSupportedDic),
                    new IEConfigObject("RSN No Pairwise capabilities", 1, SupportedUnSupportedDic),
                    new IEConfigObject("RSN PTKSA Replay Counter capabilities", 2, replayCounters),
                    new IEConfigObject("RSN GTKSA Replay Counter capabilities", 2, replayCounters),
                    new IEConfigObject("Management Frame Protection Required", 1, TrueFalseDic),
                    new IEConfigObject("Management Frame Protection Capable", 1, TrueFalseDic),
                    new IEConfigObject("Joint Multi-band RSNA", 1, TrueFalseDic),
                    new IEConfigObject("PeerKey Enabled", 1, TrueFalseDic),
                    new IEConfigObject("SPP A-MSDU Capable", 1, TrueFalseDic),
                    new IEConfigObject("SPP A-MSDU Required", 1, TrueFalseDic),
                    new IEConfigObject("PBAC", 1, TrueFalseDic),
                    new IEConfigObject("Extended Key ID for Individually Addressed Frames", 1, TrueFalseDic),
                    new IEConfigObject("OCVC", 1, TrueFalseDic),
                    new IEConfigObject("Reserved", 1, emptyDictionary),
                };
            }
            PopulateELUsingConfigList(capabilities, RSNCapabilitiesMapping, capElm);
            bool mfpRequired = GetBitValue(capabilities[0], 6);
            bool mfpCapable = GetBitValue(capabilities[0], 7);
            settings.MFP = mfpRequired ? "Required" : (mfpCapable ? "Capable" : "Disabled");
            parentElm.IEDetails += " | MFP: " + settings.MFP;
            position += 2;

            //PMKIDs
            if (data.Length < position + 2)
            {
                return;
            }
            int pmkidCount = BitConverter.ToUInt16(data, position);
            parentElm.ChildElements.Add(new IEElement("PMKID Count", pmkidCount + ""));
            position += 2;
            for (int i = 0; i < pmkidCount && data.Length >= position + 16; i++)
            {
                parentElm.ChildElements.Add(new IEElement("PMKID", BitConverter.ToString(data, position, 16).Replace("-", "")));
                position += 16;
            }

            //Group management cipher
            if (data.Length >= position + 4)
            {
                IEElement gmc = new IEElement("Group Management Cipher Suite", SuiteOUIText(data, position) + " | " + GetGCESuitTypeValue(data[position + 3]));
                parentElm.ChildElements.Add(gmc);
            }
        }

        /// <summary>
        /// The pairwise (unicast) cipher suites of the WPA element from position: a 2-byte count
        /// and 4-byte suites. Sets FirstPCE and PCE unless the RSN element already did. Returns
        /// the position after the list.
        /// </summary>
        public static int PopulateUnicastCipherSuiteData(IEElement parentElm, byte[] data, TypeNSettings settings, int position)
        {
            List<string> ciphers = ReadSuiteList(parentElm, data, ref position, "Unicast Cipher Suite", true);
            if (ciphers.Count > 0)
            {
                parentElm.IEDetails += " | " + string.Join(", ", ciphers);
                if (string.IsNullOrEmpty(settings.FirstPCE))
                {
                    settings.FirstPCE = ciphers[0];
                    settings.PCE = string.Join(", ", ciphers);
                }
            }
            return position;
        }

        /// <summary>
        /// The AKM suites of the WPA element from position. Sets FirstAKM unless the RSN element
        /// already did. Returns the position after the list.
        /// </summary>
        public static int PopulateAKMData(IEElement parentElm, byte[] data, TypeNSettings settings, int position)
        {
            List<string> akms = ReadSuiteList(parentElm, data, ref position, "Auth Key Management (AKM) Suite", false);
            if (akms.Count > 0)
            {
                parentElm.IEDetails += " | " + string.Join(", ", akms);
                if (string.IsNullOrEmpty(settings.FirstAKM))
                {
                    settings.FirstAKM = akms[0];
                }
            }
            return position;
        }

        /// <summary>
        /// HT Operation after the primary channel: the three information subsets (bytes 1, 2-3
        /// and 4-5) and the Basic MCS Set (bytes 6-21). Sets SecondaryChannelOffset and
        /// ProtectionMode; a vendor-specific copy sets them only when the standard element has
        /// not.
        /// </summary>
        public static void PopulateHTInfoSubsets(IEElement parentElm, byte[] data, TypeNSettings settings, bool vendorSpecific)
        {
            string suffix = vendorSpecific ? " (VS)" : "";

            // The first entry of subset 1 names the primary channel, which the caller already
            // shows; the byte itself starts with the secondary channel offset.
            IEElement subset1 = new IEElement("HT Information Subset (1 of 3)" + suffix, string.Format("0x{0:X2}", data[1]));
            parentElm.ChildElements.Add(subset1);
            PopulateELUsingConfigList(new byte[] { data[1] }, HTInfoSubset1ValueMappings.Skip(1).ToList(), subset1);

            IEElement subset2 = new IEElement("HT Information Subset (2 of 3)" + suffix, "0x" + WFSUtils.ReverseBytesAndGetString(new byte[] { data[2], data[3] }));
            parentElm.ChildElements.Add(subset2);
            PopulateELUsingConfigList(new byte[] { data[2], data[3] }, HTInfoSubset2ValueMappings, subset2);

            IEElement subset3 = new IEElement("HT Information Subset (3 of 3)" + suffix, "0x" + WFSUtils.ReverseBytesAndGetString(new byte[] { data[4], data[5] }));
            parentElm.ChildElements.Add(subset3);
            PopulateELUsingConfigList(new byte[] { data[4], data[5] }, HTInfoSubset3ValueMappings, subset3);

            IEElement basicMCS = new IEElement("Basic MCS Set" + suffix, "");
            parentElm.ChildElements.Add(basicMCS);
            PopulateMCSIndexData(basicMCS, data.Skip(6).Take(16).ToArray(), null);

            int secondaryOffset = data[1] & 0x03;
            string protection = HTProtectionMapping[data[2] & 0x03];
            if (!vendorSpecific || string.IsNullOrEmpty(settings.ProtectionMode))
            {
                settings.SecondaryChannelOffset = secondaryOffset;
                settings.ProtectionMode = protection;
            }

            string offsetText = secondaryOffset == 1 ? "above" : (secondaryOffset == 3 ? "below" : "none");
            parentElm.IEDetails += " | Secondary Channel Offset: " + offsetText + " | " + protection;
        }

        /// <summary>
        /// Reads a suite list at position (2-byte count, then 4-byte OUI + type suites), adds a
        /// node per suite and returns the suite names; cipher names come from the cipher table,
        /// AKM names from the AKM table. akmTypes, when given, collects the AKM type numbers of
        /// 00:0F:AC suites.
        /// </summary>
        private static List<string> ReadSuiteList(IEElement parentElm, byte[] data, ref int position, string suiteName, bool cipher, List<int> akmTypes = null)
        {
            List<string> names = new List<string>();
            if (data.Length < position + 2)
            {
                return names;
            }
            int count = BitConverter.ToUInt16(data, position);
            parentElm.ChildElements.Add(new IEElement(suiteName + " Count", count + ""));
            position += 2;

            IEElement listElm = new IEElement(suiteName + " List", "");
            parentElm.ChildElements.Add(listElm);
            for (int i = 0; i < count && data.Length >= position + 4; i++)
            {
                int type = data[position + 3];
                string oui = string.Format("{0:X2}:{1:X2}:{2:X2}", data[position], data[position + 1], data[position + 2]);
                string name;
                if (oui.Equals("00:0F:AC") || oui.Equals("00:50:F2"))
                {
                    name = cipher ? GetGCESuitTypeValue(type) : GetRSNAuthKeyManagementValue(type);
                    if (!cipher && oui.Equals("00:0F:AC") && akmTypes != null)
                    {
                        akmTypes.Add(type);
                    }
                }
                else
                {
                    name = "Vendor suite " + type;
                }
                names.Add(name);

                IEElement suite = new IEElement(suiteName, SuiteOUIText(data, position) + " | " + name);
                suite.ChildElements.Add(new IEElement(suiteName + " OUI", SuiteOUIText(data, position)));
                suite.ChildElements.Add(new IEElement(suiteName + " type", name + " (" + type + ")"));
                listElm.ChildElements.Add(suite);
                position += 4;
            }
            listElm.IEDetails = string.Join(", ", names);
            return names;
        }

        private static string SuiteOUIText(byte[] data, int position)
        {
            string oui = string.Format("{0:X2}:{1:X2}:{2:X2}", data[position], data[position + 1], data[position + 2]);
            if (oui.Equals("00:0F:AC"))
            {
                oui += " (IEEE 802.11)";
            }
            else if (oui.Equals("00:50:F2"))
            {
                oui += " (Microsoft)";
            }
            return oui;
        }
    }
}
