/*
 * Decodes the bodies of several extension-tag information elements into a tree of IEElement nodes
 * under a parent supplied by the caller. The element types are HE Operation, Multiple BSSID, 6 GHz
 * band capabilities, HE Capabilities, EHT Operation and EHT Capabilities. Each public parser
 * starts a running offset at 1 and cuts fixed-size slices from the byte array. It passes each
 * slice, together with a static list of IEConfigObject bit-field descriptions, to
 * IEUtils.PopulateELUsingConfigList, which adds the decoded children. Several parsers also copy
 * decoded values into the shared TypeNSettings object: channel width, primary channel, centre
 * segments, stream count and the 6 GHz flag. The static lists are shared by every call, so two
 * parsers copy a list before swapping entries to Reserved, and the HE stream count reads LastValue
 * back from a static list right after populating it.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Linq;
using static WiFiScanner.Classes.wlan.IEUtils;
using WiFiScanner.Classes.wlan;

namespace WiFiScanner.Classes.wlan
{
    /// <summary>
    /// Holds only static members. Each IEConfigObject list describes one slice, starting at the
    /// least significant bit of its first byte; the direct masks used later (&amp; 0x3 for the
    /// control width, 0xC0 and 0x3000 for the EHT MAC fields) match this order. The BitLength
    /// values of a list add up to the slice width, for example 3+1+10+1+1+1+1+6 = 24 bits for the
    /// three HE Operation parameter bytes. Inserting or resizing an entry therefore shifts every
    /// field after it.
    /// </summary>
    class IEExtensionTagParsing
    {
        /// <summary>
        /// Receives the errors caught in ParseExtTagHEOperation, in the PPE threshold loop and in
        /// the two EHT parsers; those catch blocks log and continue or return instead of
        /// rethrowing.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(IEExtensionTagParsing));
        /// <summary>
        /// Keys 0 to 3 cover every value of a two-bit field, so the direct lookup in
        /// ParseExtTagEHTCapabilities cannot miss. The same dictionary also serves as ValuesMapping
        /// for the 6 GHz capability list and the EHT MAC list, so editing its text changes all
        /// three outputs.
        /// </summary>
        private static Dictionary<int, string> MAX_AMPU_LENGHT_MAPPING = new Dictionary<int, string>()
        {
            {0, "3 895"},
            {1, "7 991"},
            {2, "11 454"},
            {3, "Reserved"},
        };

        /// <summary>
        /// Used both as the ValuesMapping of the "EHT Link Adaptation Support" entry and for a
        /// direct lookup with bits 12 and 13 of the two EHT MAC bytes; the four keys cover every
        /// two-bit value, so that lookup always finds a text.
        /// </summary>
        private static Dictionary<int, string> ETH_LINK_ADAPTION_SUPPORT_MAPPING = new Dictionary<int, string>()
        {
            {0, "No feedback"},
            {1, "Reserved"},
            {2, "Unsolicited"},
            {3, "Solicited and unsolicited"},
        };

        /// <summary>
        /// Describes the three HE Operation parameter bytes, 24 bits in all. ParseExtTagHEOperation
        /// finds the 6 GHz flag by taking the second-to-last decoded child, so the "6 GHz Operation
        /// Information Present" entry must stay directly before the single trailing Reserved entry.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEOperationParameterMappings = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "Default PE Duration", BitLength = 3, OutputFormat="int", ValuesMapping = new Dictionary<int, string>() },
            new IEConfigObject(){ Name = "TWT Required", BitLength = 1, ValuesMapping = RequiredNotRequired },
            new IEConfigObject(){ Name = "TXOP Duration RTS Threshold", BitLength = 10, OutputFormat="int", ValuesMapping = new Dictionary<int, string>() },
            new IEConfigObject(){ Name = "VHT Operation Information Present", BitLength = 1, ValuesMapping = TrueFalseDic},
            new IEConfigObject(){ Name = "Co-Hosted BSS", BitLength = 1, ValuesMapping = TrueFalseDic},
            new IEConfigObject(){ Name = "ER SU Disable", BitLength = 1, ValuesMapping = TrueFalseDic},
            new IEConfigObject(){ Name = "6 GHz Operation Information Present", BitLength = 1, ValuesMapping = TrueFalseDic},
            new IEConfigObject(){ Name = "Reserved", BitLength = 6, ValuesMapping = new Dictionary<int, string>() },
        };

        /// <summary>
        /// Covers the single BSS colour byte: a six-bit colour value and two one-bit flags, 6+1+1 =
        /// 8 bits.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEOperationBSSColorMappings = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "BSS Color", BitLength = 6},
            new IEConfigObject(){ Name = "Partial BSS Color", BitLength = 1, ValuesMapping = TrueFalseDic},
            new IEConfigObject(){ Name = "BSS Color Disabled", BitLength = 1, ValuesMapping = TrueFalseDic},
        };

        /// <summary>
        /// Describes only the lowest two bits of the two-byte Basic HE-MCS and NSS slice, the
        /// one-stream entry. Its value texts are the same four texts as he_mcs_map_vals.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEOperationBasicHEMCSMappings = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "Max HE-MCS for 1 SS", BitLength = 2, ValuesMapping = new Dictionary<int, string>()
                { {0, "Support for HE-MCS 0-7"},
                  {1, "Support for HE-MCS 0-9"},
                  {2, "Support for HE-MCS 0-11"},
                  {3, "Not supported for HE PPDUs"},
                }
            },
        };

        /// <summary>
        /// Describes the 6 GHz Control byte, 2+1+3+2 = 8 bits. ParseExtTagHEOperation also reads
        /// the two width bits itself with &amp; 0x3 to fill settings.ChannelWidth, so Channel Width
        /// has to remain the first entry for the tree and the stored width to agree.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEOperationControlsMappings = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "Channel Width", BitLength = 2, ValuesMapping = new Dictionary<int, string>()
                { {0, "20MHz"},
                  {1, "40MHz"},
                  {2, "80MHz"},
                  {3, "160MHz or 80MHz+80MHz"},
                }
            },
            new IEConfigObject(){ Name = "Duplicate Beacon", BitLength = 1, ValuesMapping = TrueFalseDic},
            new IEConfigObject(){ Name = "Regulatory Info", BitLength = 3},
            new IEConfigObject(){ Name = "Reserved", BitLength = 2},
        };

        /// <summary>
        /// Two capability bytes, 3+3+2+1+2+1+1+1+2 = 16 bits. Each A-MPDU exponent text is 2^(13+n)
        /// − 1, so n = 0 gives 8 191 and n = 7 gives 1 048 575.
        /// </summary>
        private static List<IEConfigObject> ExtTag6GHzCapabilityInfoMappings = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "Minimum MPDU Start Spacing", BitLength = 3, ValuesMapping = new Dictionary<int, string>()
                { { 0, "No restriction"},
                  { 1, "1/4 uS"},
                  { 2, "1/2 uS"},
                  { 3, "1 uS"},
                  { 4, "2 uS"},
                  { 5, "4 uS"},
                  { 6, "8 uS"},
                  { 7, "16 uS"},
                }
            },
            new IEConfigObject(){ Name = "Maximum A-MPDU Length Exponent", BitLength = 3, ValuesMapping = new Dictionary<int, string>()
                { { 0, "8 191"},
                  { 1, "16 383"},
                  { 2, "32 767"},
                  { 3, "65 535"},
                  { 4, "131 071"},
                  { 5, "262 143"},
                  { 6, "524 287"},
                  { 7, "1 048 575"},
                }
            },
            new IEConfigObject(){ Name = "Maximum MPDU Length", BitLength = 2, ValuesMapping = MAX_AMPU_LENGHT_MAPPING},
            new IEConfigObject(){ Name = "Reserved", BitLength = 1},
            new IEConfigObject(){ Name = "SM Power Save", BitLength = 2, ValuesMapping = new Dictionary<int, string>()
                { { 0, "Static SM Power Save mode"},
                  { 1, "Dynamic SM Power Save mode"},
                  { 2, "Reserved"},
                  { 3, "SM Power Save disabled"},
                }
            },
            new IEConfigObject(){ Name = "RD Responder", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Rx Antenna Pattern Consistency", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Tx Antenna Pattern Consistency", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Reserved", BitLength = 2},
        };

        /// <summary>
        /// Six HE MAC capability bytes described as 48 bits. ParseExtTagHECapabilities copies this
        /// list and replaces entries 4, 5, 8, 10, 11, 17, 20 and 25 by index, so reordering entries
        /// here changes which fields get blanked. Each replacement there keeps the original
        /// BitLength, which keeps the total at 48.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEMACCapabilityMappings = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "+HTC HE Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "TWT Requester Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "TWT Responder Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Dynamic Fragmentation Support", BitLength = 2, ValuesMapping = new Dictionary<int, string>(){
                { 0, "No support for dynamic fragmentation" },
                { 1, "Level 1 dynamic fragmentation support" },
                { 2, "Level 2 dynamic fragmentation support" },
                { 3, "Level 3 dynamic fragmentation support" },
            }},
            new IEConfigObject(){ Name = "Maximum Number of Fragmented MSDUs", BitLength = 3, OutputFormat="int", ValuesMapping = emptyDictionary},
            new IEConfigObject(){ Name = "Minimum Fragment Size", BitLength = 2, OutputFormat="int", ValuesMapping = emptyDictionary},
            new IEConfigObject(){ Name = "Trigger Frame MAC Padding Duration", BitLength = 2, ValuesMapping = new Dictionary<int, string>(){
                { 0, "0"},
                { 1, "8 uS"},
                { 2, "16 uS"},
                { 3, "Reserved"},
            }},
            new IEConfigObject(){ Name = "Multi-TID Aggregation Rx Support", BitLength = 3, OutputFormat="int", ValuesMapping = emptyDictionary},
            new IEConfigObject(){ Name = "HE Link Adaptation Support", BitLength = 2, ValuesMapping = new Dictionary<int, string>(){
                { 0, "No feedback if the STA does not provide HE MFB"},
                { 1, "Reserved"},
                { 2, "Unsolicited if the STA can receive and provide only unsolicited HE MFB"},
                { 3, "Both"},
            }},
            new IEConfigObject(){ Name = "All Ack Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "TRS Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "BSR Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Broadcast TWT Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "32 Bit BA Bitmap Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "MU Cascading Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Ack-Enabled Aggregation Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Reserved", BitLength = 1, OutputFormat = "hex", ValuesMapping = emptyDictionary },
            new IEConfigObject(){ Name = "OM Control Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "OFDMA RA Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Maximum A-MPDU Length Exponent Extension", BitLength = 2, OutputFormat="int", ValuesMapping = emptyDictionary},
            new IEConfigObject(){ Name = "A-MSDU Fragmentation Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Flexible TWT Schedule Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Rx Control Frame to MultiBSS", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "BSRP BQRP A-MPDU Aggregation", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "QTP Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "BQR Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "PSR Responder", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "NDP Feedback Report Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "OPS Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "A-MSDU Not Under BA in Ack-Enabled A-MPDU Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Multi-TID Aggregation Tx Support", BitLength = 3, OutputFormat="int", ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "HE Subchannel Selective Transmission Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "UL 2x996-tone RU Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "OM Control UL MU Data Disable RX Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "HE Dynamic SM Power Save", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Punctured Sounding Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "HT And VHT Trigger Frame RX Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
        };

        /// <summary>
        /// Eight one-bit entries, one per bit of PHY byte 0. The parser replaces entries by index,
        /// so positions 1 to 6 must not move.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEPHYCapabilityMappingsChannelWidth = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "Reserved", BitLength = 1, OutputFormat = "hex", DoNotShowInTree = true, ValuesMapping = emptyDictionary },
            new IEConfigObject(){ Name = "40 MHz in 2.4 GHz band", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "40 & 80 MHz in the 5 GHz and 6 GHz bands", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "160 MHz in the 5 GHz and 6 GHz bands", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "160/80+80 MHz in the 5 GHz and 6 GHz bands", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "242 tone RUs in the 2.4 GHz band", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "242 tone RUs in the 5 GHz and 6 GHz bands", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Reserved", BitLength = 1, OutputFormat = "hex" , DoNotShowInTree = true, ValuesMapping = emptyDictionary},
        };

        /// <summary>
        /// Bits 8 to 23 of the HE PHY capabilities, read from the two bytes after PHY byte 0:
        /// 4+1+1+1+2+1+1+1+1+1+1+1 = 16 bits.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEPHYCapabilityMappingsBit_8_To_23 = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "Punctured Preamble Rx", BitLength = 4 , OutputFormat="hex", ValuesMapping = emptyDictionary},
            new IEConfigObject(){ Name = "Device Class", BitLength = 1, ValuesMapping = new Dictionary<int, string>(){
                { 0, "Class B Device"},
                { 1, "Class A Device"}}},
            new IEConfigObject(){ Name = "LDPC Coding In Payload", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "HE SU PPDU With 1x HE-LTF And 0.8us GI", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Midamble Tx/Rx Max NSTS", BitLength = 2, ValuesMapping = new Dictionary<int, string>(){
                { 0, "1 Space-Time Stream"},
                { 1, "2 Space-Time Streams"},
                { 2, "3 Space-Time Streams"},
                { 3, "4 Space-Time Streams"},
            }},
            new IEConfigObject(){ Name = "NDP With 4x HE-LTF and 3.2us GI", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "STBC Tx <= 80 MHz", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "STBC Rx <= 80 MHz", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Doppler Tx", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Doppler Rx", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Full Bandwidth UL MU-MIMO", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Partial Bandwidth UL MU-MIMO", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
        };

        /// <summary>
        /// Bits 24 to 39: 2+1+2+1+1+1+1+1+3+3 = 16 bits. The two beamformee STS fields are shown as
        /// hex and have no value text.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEPHYCapabilityMappingsBit_24_To_39 = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "DCM Max Constellation Tx", BitLength = 2, ValuesMapping = new Dictionary<int, string>(){
                { 0, "DCM is not supported"},
                { 1, "BPSK" },
                { 2, "QPSK" },
                { 3, "16-QAM" },
            }},
            new IEConfigObject(){ Name = "DCM Max NSS Tx", BitLength = 1, ValuesMapping = new Dictionary<int, string>(){
                { 0, "1 Spatial Stream"},
                { 1, "2 Spatial Streams" },
            }},
            new IEConfigObject(){ Name = "DCM Max Constellation Rx", BitLength = 2, ValuesMapping = new Dictionary<int, string>(){
                { 0, "DCM is not supported"},
                { 1, "BPSK" },
                { 2, "QPSK" },
                { 3, "16-QAM" },
            }},
            new IEConfigObject(){ Name = "DCM Max NSS Rx", BitLength = 1, ValuesMapping = new Dictionary<int, string>(){
                { 0, "1 Spatial Stream"},
                { 1, "2 Spatial Streams" },
            }},
            new IEConfigObject(){ Name = "Rx Partial BW SU In 20 MHz HE MU PPDU", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "SU Beamformer", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "SU Beamformee", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "MU Beamformer", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Beamformee STS <= 80 MHz", BitLength = 3, OutputFormat = "hex", ValuesMapping = emptyDictionary},
            new IEConfigObject(){ Name = "Beamformee STS > 80 MHz", BitLength = 3, OutputFormat = "hex", ValuesMapping = emptyDictionary},
        };

        /// <summary>
        /// Bits 40 to 55: two three-bit sounding-dimension counts shown as integers, followed by
        /// ten one-bit flags, 16 bits in all.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEPHYCapabilityMappingsBit_40_To_55 = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "Number Of Sounding Dimensions <= 80 MHz", BitLength = 3, OutputFormat="int", ValuesMapping = emptyDictionary},
            new IEConfigObject(){ Name = "Number Of Sounding Dimensions > 80 MHz", BitLength = 3, OutputFormat="int", ValuesMapping = emptyDictionary},
            new IEConfigObject(){ Name = "Ng = 16 SU Feedback", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Ng = 16 MU Feedback", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Codebook Size SU Feedback", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Codebook Size MU Feedback", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Triggered SU Beamforming Feedback", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Triggered MU Beamforming Feedback", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Triggered CQI Feedback", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Partial Bandwidth Extended Range", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Partial Bandwidth DL MU-MIMO", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "PPE Thresholds Present", BitLength = 1, ValuesMapping = TrueFalseDic},
        };

        /// <summary>
        /// Bits 56 to 71: 1+1+1+3+1+1+1+1+1+1+1+1+2 = 16 bits, with DCM Max RU filling the top two
        /// bits.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEPHYCapabilityMappingsBit_56_To_71 = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "PSR-based SR Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Power Boost Factor ar Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "HE SU PPDU And HE MU PPDU With 4x HE-LTF And 0.8us GI", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Max Nc", BitLength = 3, OutputFormat="int", ValuesMapping = emptyDictionary},
            new IEConfigObject(){ Name = "STBC Tx > 80 MHz", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "STBC Rx > 80 MHz", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "HE ER SU PPDU With 4x HE-LTF And 0.8us GI", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "20 MHz In 40 MHz HE PPDU In 2.4 GHz Band", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "20 MHz In 160/80+80 MHz HE PPDU", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "80 MHz In 160/80+80 MHz HE PPDU", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "HE ER SU PPDU With 1x HE-LTF And 0.8us GI", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Midamble Tx/Rx 2x And 1x HE-LTF", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "DCM Max RU", BitLength = 2, ValuesMapping = new Dictionary<int, string>(){
                { 0, "242-tone RU"},
                { 1, "484-tone RU" },
                { 2, "996-tone RU" },
                { 3, "2x996-tone RU" },
            }},
        };

        /// <summary>
        /// Bits 72 to 87: six one-bit flags, the two-bit padding code, one bit shown as an integer
        /// and a seven-bit reserved field, 6+2+1+7 = 16 bits.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEPHYCapabilityMappingsBit_72_To_87 = new List<IEConfigObject>()
        {
            new IEConfigObject(){ Name = "Longer Than 16 HE SIG-B OFDM Symbols Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Non-Triggered CQI Feedback", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Tx 1024-QAM Support < 242-tone RU Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Rx 1024-QAM Support < 242-tone RU Support", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Rx Full BW SU Using HE MU PPDU With Compressed HE-SIG-B", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Rx Full BW SU Using HE MU PPDU With Non-Compressed HE-SIG-B", BitLength = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject(){ Name = "Nominal Packet Padding", BitLength = 2, ValuesMapping = new Dictionary<int, string>(){
                { 0, "0 µs for all constellations, Nss and RU allocations"},
                { 1, "8 µs for all constellations, Nss and RU allocations" },
                { 2, "16 µs for all constellations, Nss and RU allocations" },
                { 3, "Reserved" },
            }},
            new IEConfigObject(){ Name = "HE MU PPDU With More Than One RU Rx Max N_HE-LTF", BitLength = 1, OutputFormat="int", ValuesMapping = emptyDictionary },
            new IEConfigObject(){ Name = "Reserved", BitLength = 7, OutputFormat = "int", ValuesMapping = emptyDictionary },
        };

        /// <summary>
        /// Two-bit MCS map codes in which 3 means the stream count is not supported. This is why
        /// the stream count in ParseExtTagHECapabilities counts only values below 3.
        /// </summary>
        private static Dictionary<int, string> he_mcs_map_vals = new Dictionary<int, string>()
        {
            { 0, "Support for HE-MCS 0-7"},
            { 1, "Support for HE-MCS 0-9" },
            { 2, "Support for HE-MCS 0-11" },
            { 3, "Not supported for HE PPDUs" }
        };

        private static Dictionary<int, string> ru_alloc_vals = new Dictionary<int, string>()
        {
            { 0, "242"},
            { 1, "484" },
            { 2, "996" },
            { 3, "2x996" }
        };

        /// <summary>
        /// Eight two-bit entries cover one 16-bit map, one per stream count. With the low-bit-first
        /// order, bytes FA FF read as 0xFFFA give 2 and 2 for one and two streams and 3 for the
        /// other six. This is the list whose LastValue fields fill settings.Streams, so it must be
        /// populated with the Rx ≤ 80 MHz bytes just before that counting loop.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEPHYCapabilityMappings_RX_80MHz = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name = "Max HE-MCS for 1 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 2 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 3 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 4 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 5 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 6 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 7 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 8 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
        };
        /// <summary>
        /// Same eight two-bit layout as the Rx list; used only for the Tx map ≤ 80 MHz.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEPHYCapabilityMappings_TX_80MHz = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name = "Max HE-MCS for 1 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 2 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 3 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 4 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 5 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 6 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 7 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 8 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
        };

        /// <summary>
        /// Used for both the Rx map below 160 MHz and, when present, the Rx 80+80 MHz map.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEPHYCapabilityMappings_RX_160MHz = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name = "Max HE-MCS for 1 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 2 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 3 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 4 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 5 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 6 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 7 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 8 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
        };
        /// <summary>
        /// Used for both the Tx map below 160 MHz and, when present, the Tx 80+80 MHz map.
        /// </summary>
        private static List<IEConfigObject> ExtTagHEPHYCapabilityMappings_TX_160MHz = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name = "Max HE-MCS for 1 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 2 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 3 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 4 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 5 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 6 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 7 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
            new IEConfigObject() { Name = "Max HE-MCS for 8 SS", BitLength = 2 , ValuesMapping = he_mcs_map_vals},
        };

        /// <summary>
        /// One control byte: a three-bit width code plus five reserved bits.
        /// ParseExtTagEHTOperations also decodes the width from the same low three bits, and there
        /// it turns the reserved codes 5 to 7 into 20 MHz.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHTOperationsFrequency_Mapping = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name = "Channel Width", BitLength=3, OutputFormat = "int", ValuesMapping = new Dictionary<int, string>()
                { { 0, "20 MHz EHT BSS bandwidth"},{1, "40 MHz EHT BSS bandwidth"},{2, "80 MHz EHT BSS bandwidth"},{3, "160 MHz EHT BSS bandwidth"},{4, "320 MHz EHT BSS bandwidth"},{5, "Reserved"},{6, "Reserved"},{7, "Reserved" } } },
            new IEConfigObject() { Name = "Reserved", BitLength=5, ValuesMapping = new Dictionary<int, string>() },
        };

        /// <summary>
        /// Covers the single EHT Operation Parameters byte: four one-bit flags, the two-bit
        /// exponent and two reserved bits, 1+1+1+1+2+2 = 8 bits.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHTOperationsParameter_Mappings = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name = "EHT Operation Information Present", BitLength=1, ValuesMapping = TrueFalseDic},
            new IEConfigObject() { Name = "Disabled Subchannel Bitmap Present", BitLength=1, ValuesMapping = TrueFalseDic},
            new IEConfigObject() { Name = "EHT Default PE Duration", BitLength=1, ValuesMapping = TrueFalseDic},
            new IEConfigObject() { Name = "Group Addressed BU Indication Limit", BitLength=1, ValuesMapping = TrueFalseDic},
            new IEConfigObject() { Name = "Group Addressed BU Indication Exponent", BitLength=2, OutputFormat = "int", ValuesMapping = emptyDictionary },
            new IEConfigObject() { Name = "Reserved", BitLength=2, ValuesMapping = emptyDictionary },
        };

        /// <summary>
        /// Two EHT MAC bytes, 16 bits. Six flags fill bits 0–5, Maximum MPDU Length bits 6–7, four
        /// flags bits 8–11, link adaptation bits 12–13 and Reserved bits 14–15.
        /// ParseExtTagEHTCapabilities picks out the two-bit fields with the masks 0xC0 and 0x3000,
        /// so moving an entry here without changing those masks makes its summary disagree with the
        /// children.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHTMACCapabilityMappings = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name="EPCS Priority Access Support", BitLength=1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="EHT OM Control Support", BitLength=1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Triggered TXOP Sharing Mode 1 Support", BitLength=1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Triggered TXOP Sharing Mode 2 Support", BitLength=1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Restricted TWT Support", BitLength=1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="SCS Traffic Description Support", BitLength=1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Maximum MPDU Length", BitLength=2, ValuesMapping = MAX_AMPU_LENGHT_MAPPING},
            new IEConfigObject() { Name="Maximum A-MPDU Length Exponent Extension", BitLength=1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="EHT TRS Support", BitLength=1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="TXOP Return Support In TXOP Sharing Mode 2", BitLength=1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Two BQRs Support", BitLength=1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="EHT Link Adaptation Support", BitLength=2, ValuesMapping = ETH_LINK_ADAPTION_SUPPORT_MAPPING},
            new IEConfigObject() { Name="Reserved", BitLength = 2, ValuesMapping = emptyDictionary},
        };

        /// <summary>
        /// Bits 0–15 of the EHT PHY capabilities. Each Multiplier equals its field's mask within
        /// the two bytes: the one-bit entries use 1, 2, 4 up to 64, 896 = 0x380 covers bits 7–9,
        /// 7168 = 0x1C00 bits 10–12 and 57344 = 0xE000 bits 13–15.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHTPHYCapabilityMappings_0_To_15 = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name="Reserved", BitLength=1, Multiplier = 1, ValuesMapping = emptyDictionary },
            new IEConfigObject() { Name="Support For 320 MHz in 6 GHz", BitLength=1, Multiplier = 2, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="Support for 242-tone RU in BW Wider than 20 MHz", BitLength=1, Multiplier = 4, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="NDP With 4x EHT-LTF And 3.2 us GI", BitLength=1, Multiplier = 8, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="Partial Bandwidth UL MU-MIMO", BitLength=1, Multiplier = 16, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="SU Beamformer", BitLength=1, Multiplier = 32, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="SU Beamformee", BitLength=1, Multiplier = 64, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="Beamformee SS (<= 80 MHz)", BitLength=3, Multiplier = 896, ValuesMapping = emptyDictionary},
            new IEConfigObject() { Name="Beamformee SS (= 160 MHz)", BitLength=3, Multiplier = 7168, ValuesMapping = emptyDictionary},
            new IEConfigObject() { Name="Beamformee SS (= 320 MHz)", BitLength=3, Multiplier = 57344, ValuesMapping = emptyDictionary},
        };

        /// <summary>
        /// Bits 16–31, taken as two bytes. The masks are 7 for bits 0–2, 56 = 0x38 for bits 3–5 and
        /// 448 = 0x1C0 for bits 6–8, then single bits 512 up to 32768 for bits 9–15.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHTPHYCapabilityMappings_16_To_31 = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name="Number Of Sounding Dimensions (<= 80 MHz)", BitLength=3, Multiplier = 7, ValuesMapping = emptyDictionary},
            new IEConfigObject() { Name="Number Of Sounding Dimensions (= 160 MHz)", BitLength=3, Multiplier = 56, ValuesMapping = emptyDictionary},
            new IEConfigObject() { Name="Number Of Sounding Dimensions (= 320 MHz)", BitLength=3, Multiplier = 448, ValuesMapping = emptyDictionary},
            new IEConfigObject() { Name="Ng = 16 SU Feedback", BitLength=1, Multiplier = 512, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Ng = 16 MU Feedback", BitLength=1, Multiplier = 1024, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Codebook Size = (4,2) SU Feedback", BitLength=1, Multiplier = 2048, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Codebook Size = (7,5) MU Feedback", BitLength=1, Multiplier = 4096, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Triggered SU Beamforming Feedback", BitLength=1, Multiplier = 8192, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Triggered MU Beamforming Partial BW Feedback", BitLength=1, Multiplier = 16384, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Triggered CQI Feedback", BitLength=1, Multiplier = 32768, ValuesMapping = SupportedUnSupportedDic},
        };
        /// <summary>
        /// One byte: four flags with masks 1, 2, 4 and 8, and Max Nc in the top nibble, 240 = 0xF0.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHTPHYCapabilityMappings_32_To_39 = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name="Partial Bandwidth DL MU-MIMO", BitLength=1, Multiplier = 1, ValuesMapping = emptyDictionary},
            new IEConfigObject() { Name="EHT PSR-Based SR support", BitLength=1, Multiplier = 2, ValuesMapping = emptyDictionary},
            new IEConfigObject() { Name="Power Boost Factor Support", BitLength=1, Multiplier = 4, ValuesMapping = emptyDictionary},
            new IEConfigObject() { Name="EHT MU PPDU With 4x EHT-LTF and 0.8 us GI", BitLength=1, Multiplier = 8, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Max Nc", BitLength=4, OutputFormat = "int", Multiplier = 240, ValuesMapping = SupportedUnSupportedDic},
        };

        /// <summary>
        /// Three bytes, 24 bits. Mask 48 = 0x30 covers bits 4–5, 1984 = 0x7C0 bits 6–10 and 30720 =
        /// 0x7800 bits 11–14; the one-bit masks 32768 up to 8388608 cover bits 15–23.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHTPHYCapabilityMappings_40_To_63 = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name="Non-Triggered CQI Feedback", BitLength=1, Multiplier = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Tx 1024-QAM & 4096-QAM < 242-tone RU Support", BitLength=1, Multiplier = 2, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Rx 1024-QAM & 4096-QAM < 242-tone-RU Support", BitLength=1, Multiplier = 4, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="PPE Thresholds Present", BitLength=1, Multiplier = 8, ValuesMapping = PresentNotPresentDic },
            new IEConfigObject() { Name="Common Nominal Packet Padding", BitLength=2, OutputFormat = "int", Multiplier = 48, ValuesMapping = emptyDictionary },
            new IEConfigObject() { Name="Maximum Number Of Supported EHT-LTFs", BitLength=5, OutputFormat = "int", Multiplier = 1984, ValuesMapping = emptyDictionary},
            new IEConfigObject() { Name="Support Of MCS 15", BitLength = 4, OutputFormat = "int", Multiplier=30720, ValuesMapping = emptyDictionary },
            new IEConfigObject() { Name="Support Of EHT DUP (MCS 14) in 6 GHz", BitLength = 1, Multiplier = 32768, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="Support For 20 MHz Operating STA Receiving NDP With Wider BW", BitLength = 1, Multiplier = 65536, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="Non-OFDMA UL MU-MIMO (BW <= 80 MHz)", BitLength = 1, Multiplier = 131072, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="Non-OFDMA UL MU-MIMO (BW = 160 MHz)", BitLength = 1, Multiplier = 262144, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="Non-OFDMA UL MU-MIMO (BW = 320 MHz)", BitLength = 1, Multiplier = 524288, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="MU Beamformer (BW <= 80 MHz)", BitLength = 1, Multiplier = 1048576, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="MU Beamformer (BW = 160 MHz)", BitLength = 1, Multiplier = 2097152, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="MU Beamformer (BW = 320 MHz)", BitLength = 1, Multiplier = 4194304, ValuesMapping = SupportedUnSupportedDic },
            new IEConfigObject() { Name="TB Sounding Feedback Rate Limit", BitLength = 1, Multiplier = 8388608, ValuesMapping = SupportedUnSupportedDic },
        };

        /// <summary>
        /// One byte: two flags and a six-bit reserved field whose mask is 252 = 0xFC.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHTPHYCapabilityMappings_64_To_71 = new List<IEConfigObject>()
        {
            new IEConfigObject() { Name="Rx 1024-QAM In Wider Bandwidth DL OFDMA Support", BitLength=1, Multiplier = 1, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Rx 4096-QAM In Wider Bandwidth DL OFDMA SUpport", BitLength=1, Multiplier = 2, ValuesMapping = SupportedUnSupportedDic},
            new IEConfigObject() { Name="Reserved", BitLength=6, Multiplier = 252, ValuesMapping = emptyDictionary},
        };

        /// <summary>
        /// Three bytes hold six four-bit Nss counts, alternating Rx and Tx for each MCS range. The
        /// Multipliers are the nibble masks 0xF, 0xF0, 0xF00, 0xF000, 0xF0000 and 0xF00000, 24 bits
        /// in all.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHT_MCS_NSS_SET_Mappings_80 = new List<IEConfigObject>()
        {
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Rx Max Nss That Supports EHT-MCS 0-9", Multiplier = 15, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Tx Max Nss That Supports EHT-MCS 0-9", Multiplier = 240, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Rx Max Nss That Supports EHT-MCS 10-11", Multiplier = 3840, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Tx Max Nss That Supports EHT-MCS 10-11", Multiplier = 61440, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Rx Max Nss That Supports EHT-MCS 12-13", Multiplier = 983040, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Tx Max Nss That Supports EHT-MCS 12-13", Multiplier = 15728640, ValuesMapping = emptyDictionary},
        };

        /// <summary>
        /// Same six-nibble layout for the 160 MHz map, which is decoded only when three more bytes
        /// are available.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHT_MCS_NSS_SET_Mappings_160 = new List<IEConfigObject>()
        {
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Rx Max Nss That Supports EHT-MCS 0-9", Multiplier = 15, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Tx Max Nss That Supports EHT-MCS 0-9", Multiplier = 240, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Rx Max Nss That Supports EHT-MCS 10-11", Multiplier = 3840, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Tx Max Nss That Supports EHT-MCS 10-11", Multiplier = 61440, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Rx Max Nss That Supports EHT-MCS 12-13", Multiplier = 983040, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Tx Max Nss That Supports EHT-MCS 12-13", Multiplier = 15728640, ValuesMapping = emptyDictionary},
        };
        /// <summary>
        /// Same six-nibble layout for the 320 MHz map, the last block ParseExtTagEHTCapabilities
        /// reads.
        /// </summary>
        private static List<IEConfigObject> ExtTagEHT_MCS_NSS_SET_Mappings_320 = new List<IEConfigObject>()
        {
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Rx Max Nss That Supports EHT-MCS 0-9", Multiplier = 15, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Tx Max Nss That Supports EHT-MCS 0-9", Multiplier = 240, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Rx Max Nss That Supports EHT-MCS 10-11", Multiplier = 3840, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Tx Max Nss That Supports EHT-MCS 10-11", Multiplier = 61440, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Rx Max Nss That Supports EHT-MCS 12-13", Multiplier = 983040, ValuesMapping = emptyDictionary},
            new IEConfigObject() { BitLength=4, OutputFormat ="int", Name = "Tx Max Nss That Supports EHT-MCS 12-13", Multiplier = 15728640, ValuesMapping = emptyDictionary},
        };

        /// <summary>
        /// Adds four groups under parentElm: parameters from data[1..3], BSS colour from data[4],
        /// the Basic HE-MCS set from data[5..6] and, when the decoded 6 GHz flag is true, the 6 GHz
        /// Operation Information at the end. Slices taken with Skip/Take just shrink on short
        /// input, but the direct reads of HEOperationInfo[1] and ghz6Info[0..4] throw
        /// IndexOutOfRangeException, which this method does not catch.
        /// </summary>
        public static void ParseExtTagHEOperation(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            // Offset 0 is skipped, so every slice position below counts from data[1].
            int currentByte = 1;
            IEElement Element = new IEElement();
            Element.IEName = "HE Operation Parameters";

            byte[] HEOperationInfo = data.Skip(1).Take(3).ToArray();

            Element.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(HEOperationInfo);
            parentElm.ChildElements.Add(Element);
            IEUtils.PopulateELUsingConfigList(HEOperationInfo, ExtTagHEOperationParameterMappings, Element);

            bool is6GhzIEPresent = false;
            if (Element.ChildElements.Count > 0)
            {
                try
                {
                    // The second-to-last child is taken because in
                    // ExtTagHEOperationParameterMappings the 6 GHz flag is followed only by the
                    // Reserved entry; this relies on one child per list entry. Convert.ToBoolean
                    // accepts only "True" or "False" text in any case and returns false for null.
                    // Any other Value throws, gets logged, and leaves is6GhzIEPresent false.
                    IEElement last6GhzElm = Element.ChildElements[Element.ChildElements.Count - 2];
                    string br = last6GhzElm.Value;
                    is6GhzIEPresent = Convert.ToBoolean(br);
                }
                catch (Exception f)
                {
                    logger.Error("Can't determine if 6Ghz info is present in IE or not: ", f);
                }                
            }

            // The three parameter bytes end at data[3], so the colour byte is data[4].
            currentByte += 3;
            Element = new IEElement();
            Element.IEName = "BSS Color Information";
            byte[] BSSColor = data.Skip(currentByte).Take(1).ToArray();
            Element.IEDetails = "0x" + BitConverter.ToString(BSSColor).Replace("-", "");
            parentElm.ChildElements.Add(Element);
            IEUtils.PopulateELUsingConfigList(BSSColor, ExtTagHEOperationBSSColorMappings, Element);
            currentByte += 1;

            Element = new IEElement();
            Element.IEName = "Basic HE-MCS and NSS Set";
            byte[] BasicHEMCS = data.Skip(currentByte).Take(2).ToArray();
            // Reversing before formatting shows the second byte first: data[5] = 0x05 and data[6]
            // = 0xFF give "0xFF05".
            Element.IEDetails = "0x" + BitConverter.ToString(BasicHEMCS.Reverse().ToArray()).Replace("-", "");
            parentElm.ChildElements.Add(Element);
            IEUtils.PopulateELUsingConfigList(BasicHEMCS, ExtTagHEOperationBasicHEMCSMappings, Element);
            // currentByte ends at 7, the first byte after the fixed part.
            currentByte += 2;

            // Assigned on every call, so a body without the flag clears a true value left in
            // settings by an earlier call.
            settings.is6GHzPresent = is6GhzIEPresent;
            if (is6GhzIEPresent == true)
            {
                // The optional VHT Operation Information (3 bytes) and Max Co-Hosted BSSID
                // Indicator (1 byte) come before the 6 GHz information.
                if ((HEOperationInfo[1] & 0x40) != 0) currentByte += 3;
                // Example: HEOperationInfo[1] = 0xC0 sets both flags, which moves the start of the
                // 6 GHz block from data[7] to data[11].
                if ((HEOperationInfo[1] & 0x80) != 0) currentByte += 1;
                Element = new IEElement();
                Element.IEName = "6 GHz Operation Information";
                // Everything from currentByte to the end is treated as the 6 GHz block, and its
                // bytes 0 to 4 are read by index below. The hex detail is in wire order, not
                // reversed.
                byte[] ghz6Info = data.Skip(currentByte).ToArray();
                Element.IEDetails = "0x" + BitConverter.ToString(ghz6Info).Replace("-", "");
                parentElm.ChildElements.Add(Element);

                IEElement primChEl = new IEElement();
                primChEl.IEName = "Primary Channel";
                primChEl.IEDetails = ghz6Info[0].ToString();
                Element.ChildElements.Add(primChEl);
                settings.PrimaryChannel = ghz6Info[0];

                // Replaces the hex detail set above with a summary of the primary channel, such as
                // "Primary Channel: 37".
                Element.IEDetails = primChEl.IEName + ": " + primChEl.IEDetails;

                // The Control byte is decoded with its own list into children of the same 6 GHz
                // element, next to the primary channel node.
                IEUtils.PopulateELUsingConfigList(new byte[] { ghz6Info[1] }, ExtTagHEOperationControlsMappings, Element);
                // The low two bits of Control pick the width: 0x02 gives 80 and 0x03 gives 160.
                // All four codes are mapped, so ChannelWidth is always written in this branch.
                int control = ghz6Info[1] & 0x3;
                if (control == 0) settings.ChannelWidth = 20;
                else if (control == 1) settings.ChannelWidth = 40;
                else if (control == 2) settings.ChannelWidth = 80;
                else if (control == 3) settings.ChannelWidth = 160;

                primChEl = new IEElement();
                primChEl.IEName = "Channel Center Frequency Segment 0";
                primChEl.IEDetails = ghz6Info[2].ToString();
                // The segment byte is stored unconverted, and segment 1 below is stored the same
                // way.
                settings.ChannelCenterSegment0 = ghz6Info[2];
                Element.ChildElements.Add(primChEl);

                primChEl = new IEElement();
                primChEl.IEName = "Channel Center Frequency Segment 1";
                primChEl.IEDetails = ghz6Info[3].ToString();
                settings.ChannelCenterSegment1 = ghz6Info[3];
                Element.ChildElements.Add(primChEl);

                primChEl = new IEElement();
                primChEl.IEName = "Minimum Rate";
                // Minimum Rate is only displayed; it is not copied into settings.
                primChEl.IEDetails = ghz6Info[4].ToString();
                Element.ChildElements.Add(primChEl);
            }
        }

        /// <summary>
        /// Shows data[1] as BSSID Count and data[2] as Full Set Rx Periodicity, and does not use
        /// settings. With fewer than three bytes it adds one error child named "Unknown " and
        /// returns.
        /// </summary>
        public static void ParseExtTagMultiBSSID(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            IEElement Element = new IEElement();
            Element.IEName = "Unknown ";

            if(data.Length < 3)
            {
                Element.IEDetails = "Invalid tag length, expected 5 found " + data.Length.ToString() + ".";
                parentElm.ChildElements.Add(Element);
                return;
            }

            int currentByte = 1;
            // Indexing [0] on a one-byte Take is within range here because the length check
            // guarantees that data[1] and data[2] exist.
            byte bssidCount = data.Skip(currentByte).Take(1).ToArray()[0];
            Element.IEName = "BSSID Count";
            Element.IEDetails = bssidCount.ToString();
            parentElm.ChildElements.Add(Element);

            currentByte += 1;
            // The bssidCount variable is reused to hold the periodicity byte at data[2].
            bssidCount = data.Skip(currentByte).Take(1).ToArray()[0];
            Element = new IEElement();
            Element.IEName = "Full Set Rx Periodicity";
            Element.IEDetails = bssidCount.ToString();
            parentElm.ChildElements.Add(Element);
        }

        /// <summary>
        /// Decodes the two capability bytes at data[1..2] into one element and never touches
        /// settings. The element is attached to parentElm before the length check, so input shorter
        /// than three bytes still leaves a child named "Unknown " carrying the length error text.
        /// </summary>
        public static void ParseExtTag6GHzBandCapabilityInfo(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            int currentByte = 1;
            IEElement reasonElm = new IEElement();
            parentElm.ChildElements.Add(reasonElm);

            reasonElm.IEName = "Unknown ";

            if (data.Length < 3)
            {
                reasonElm.IEDetails = "Invalid tag length, expected 5 found " + data.Length.ToString() + ".";
                return;
            }

            var capInfoBytes = data.Skip(currentByte).Take(2).ToArray();
            reasonElm.IEName = "Capabilities Information";
            // The detail shows the two bytes reversed, so data[1] = 0xB8 and data[2] = 0x01 read
            // as 0x01B8.
            reasonElm.IEDetails = "0x" + BitConverter.ToString(capInfoBytes.Reverse().ToArray()).Replace("-", "");
            IEUtils.PopulateELUsingConfigList(capInfoBytes, ExtTag6GHzCapabilityInfoMappings, reasonElm);
        }

        /// <summary>
        /// Decodes HE MAC bytes data[1..6], HE PHY bytes data[7..17] and the four mandatory
        /// two-byte MCS maps at data[18..25]. It adds two more maps at data[26..29] when the
        /// 160/80+80 bit is set, and PPE thresholds when bytes remain. It fills settings.Streams
        /// and uses apDetails.ChannelBand to choose which PHY byte 0 entries are blanked.
        /// macCapBytes.First() and phyCapBytes[0] throw when their slices are empty, and nothing
        /// here catches that.
        /// </summary>
        public static void ParseExtTagHECapabilities(IEElement parentElm, byte[] data, TypeNSettings settings, WirelessAPInfo apDetails)
        {
            int currentByte = 1;
            IEElement reasonElm = new IEElement();

            reasonElm.IEName = "HE MAC Capabilities Information";
            byte[] macCapBytes = data.Skip(currentByte).Take(6).ToArray();
            // The copy is edited so the replacements below leave the static list unchanged for
            // later calls. The copy holds the same IEConfigObject instances, so only assignments
            // by index are isolated.
            var eht_MAC_Capabilities = new List<IEConfigObject>(ExtTagHEMACCapabilityMappings);
            reasonElm.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(macCapBytes);
            parentElm.ChildElements.Add(reasonElm);

            int macByte0 = macCapBytes.First();
            // Mask 1 is bit 0 of MAC byte 0. Mask 24 (0x18) is bits 3 and 4, the position of the
            // two-bit Dynamic Fragmentation Support entry.
            int htc_he_support_mask = 1, twt_broadcast_receiction = 24;
            // When bit 0 is set, entries 8, 10, 11, 17 and 25 are shown as Reserved with their
            // original widths. Example: macByte0 = 0x09 gives 0x09 & 1 = 1, so this block runs,
            // while 0x09 & 0x18 = 0x08 skips the next one.
            if ((macByte0 & htc_he_support_mask) == 1)
            {
                eht_MAC_Capabilities[8] = new IEConfigObject() { Name = "Reserved", BitLength = 2, OutputFormat = "int", ValuesMapping = emptyDictionary };
                eht_MAC_Capabilities[10] = new IEConfigObject() { Name = "Reserved", BitLength = 1, OutputFormat = "int", ValuesMapping = emptyDictionary };
                eht_MAC_Capabilities[11] = new IEConfigObject() { Name = "Reserved", BitLength = 1, OutputFormat = "int", ValuesMapping = emptyDictionary };
                eht_MAC_Capabilities[17] = new IEConfigObject() { Name = "Reserved", BitLength = 1, OutputFormat = "int", ValuesMapping = emptyDictionary };
                eht_MAC_Capabilities[25] = new IEConfigObject() { Name = "Reserved", BitLength = 1, OutputFormat = "int", ValuesMapping = emptyDictionary };
            }
            // When the fragmentation field is zero, entries 4, 5 and 20 become Reserved. Their
            // widths 3, 2 and 1 match the entries they replace, so the 48-bit layout holds.
            if ((macByte0 & twt_broadcast_receiction) == 0)
            {
                eht_MAC_Capabilities[4] = new IEConfigObject() { Name = "Reserved", BitLength = 3, OutputFormat = "int", ValuesMapping = emptyDictionary };
                eht_MAC_Capabilities[5] = new IEConfigObject() { Name = "Reserved", BitLength = 2, OutputFormat = "hex", ValuesMapping = emptyDictionary };
                eht_MAC_Capabilities[20] = new IEConfigObject() { Name = "Reserved", BitLength = 1, OutputFormat = "hex", ValuesMapping = emptyDictionary };
            }

            IEUtils.PopulateELUsingConfigList(macCapBytes, eht_MAC_Capabilities, reasonElm);
            // currentByte is now 7, the first PHY byte.
            currentByte += 6;

            // All 11 PHY bytes are taken only for the hex detail. Byte 0 is decoded here, and the
            // rest are sliced again two at a time below.
            byte[] phyCapBytes = data.Skip(currentByte).Take(11).ToArray();
            byte PHYByte0 = phyCapBytes[0];

            byte he_phh_byte0 = PHYByte0;
            reasonElm = new IEElement();
            reasonElm.IEName = "HE PHY Capabilities Information";
            reasonElm.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
            parentElm.ChildElements.Add(reasonElm);

            // Bit 0 of PHY byte 0 gets its own Reserved node, with a copy nested under it.
            IEElement reserved0 = new IEElement();
            reasonElm.ChildElements.Add(reserved0);
            reserved0.IEName = IEUtils.ConvertByteToTextFormat(phyCapBytes.Take(1).ToArray(), 0, 0);
            reserved0.IEDetails = "Reserved 0x" + he_phh_byte0.ToString("x2");

            IEElement reservedChild0 = new IEElement();
            reservedChild0.IEName = reserved0.IEName;
            reservedChild0.IEDetails = reserved0.IEDetails;
            reserved0.ChildElements.Add(reservedChild0);

            IEElement eht_channel_width = new IEElement();
            // Shifting right by one drops bit 0 and leaves the seven channel-width bits. The 80+80
            // test further down reads this shifted value, so each bit there sits one place lower
            // than in PHYByte0.
            he_phh_byte0 = (byte)(he_phh_byte0 >> 1);

            eht_channel_width.IEName = IEUtils.ConvertByteToTextFormat(new byte[] { he_phh_byte0 }, 1, 7);
            eht_channel_width.IEDetails = "Channel Width Set: 0x" + he_phh_byte0.ToString("x2");
            reasonElm.ChildElements.Add(eht_channel_width);

            var eht_PHY_Capabilities = new List<IEConfigObject>(ExtTagHEPHYCapabilityMappingsChannelWidth);
            // A ChannelBand below 3.0 takes this branch, which blanks entries 2, 3, 4 and 6. Any
            // other band blanks only entries 1 and 5. Each substitute keeps BitLength 1, so the
            // eight one-bit positions stay aligned.
            if (apDetails.ChannelBand < 3.0)
            {
                eht_PHY_Capabilities[2] = new IEConfigObject() { Name = "Reserved", BitLength = 1, ValuesMapping = emptyDictionary };
                eht_PHY_Capabilities[3] = new IEConfigObject() { Name = "Reserved", BitLength = 1, ValuesMapping = emptyDictionary };
                eht_PHY_Capabilities[4] = new IEConfigObject() { Name = "Reserved", BitLength = 1, ValuesMapping = emptyDictionary };
                eht_PHY_Capabilities[6] = new IEConfigObject() { Name = "Reserved", BitLength = 1, ValuesMapping = emptyDictionary };
            }
            else
            {
                eht_PHY_Capabilities[1] = new IEConfigObject() { Name = "Reserved", BitLength = 1, ValuesMapping = emptyDictionary };
                eht_PHY_Capabilities[5] = new IEConfigObject() { Name = "Reserved", BitLength = 1, ValuesMapping = emptyDictionary };
            }

            // The full unshifted byte is decoded with all eight one-bit entries, so entry 0 lines
            // up with bit 0 again. The results go under the Channel Width Set node rather than
            // under reserved0.
            IEUtils.PopulateELUsingConfigList(new byte[] { PHYByte0 }, eht_PHY_Capabilities, eht_channel_width);
            // currentByte is 8, the start of PHY bits 8 to 23.
            currentByte += 1;


            IEElement rel = new IEElement();
            phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
            // Bits 8 to 23 come from data[8..9].
            rel.IEName = "Bits 8 to 23";
            rel.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
            reasonElm.ChildElements.Add(rel);
            IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappingsBit_8_To_23, rel);
            currentByte += 2;

            rel = new IEElement();
            phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
            // Bits 24 to 39 come from data[10..11].
            rel.IEName = "Bits 24 to 39";
            rel.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
            reasonElm.ChildElements.Add(rel);
            IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappingsBit_24_To_39, rel);
            currentByte += 2;

            rel = new IEElement();
            phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
            // Bits 40 to 55 come from data[12..13].
            rel.IEName = "Bits 40 to 55";
            rel.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
            reasonElm.ChildElements.Add(rel);
            IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappingsBit_40_To_55, rel);
            currentByte += 2;

            rel = new IEElement();
            phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
            // Bits 56 to 71 come from data[14..15].
            rel.IEName = "Bits 56 to 71";
            rel.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
            reasonElm.ChildElements.Add(rel);
            IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappingsBit_56_To_71, rel);
            currentByte += 2;

            rel = new IEElement();
            phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
            // Bits 72 to 87 come from data[16..17]; after this group currentByte is 18.
            rel.IEName = "Bits 72 to 87";
            rel.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
            reasonElm.ChildElements.Add(rel);
            IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappingsBit_72_To_87, rel);
            currentByte += 2;

            IEElement ENT_MCS_NSS_SET = new IEElement();
            ENT_MCS_NSS_SET.IEName = "Supported HE-MCS and NSS Set";
            parentElm.ChildElements.Add(ENT_MCS_NSS_SET);

            IEElement ENT_MCS_RX_TX = new IEElement();
            ENT_MCS_RX_TX.IEName = "Rx and Tx MCS Maps <= 80 MHz";
            ENT_MCS_NSS_SET.ChildElements.Add(ENT_MCS_RX_TX);

            // The Rx map ≤ 80 MHz is data[18..19], the first of the mandatory MCS maps.
            phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
            IEElement RX_MCS_NSS_SET = new IEElement();
            RX_MCS_NSS_SET.IEName = "Rx HE-MCS Map <= 80 MHz";
            RX_MCS_NSS_SET.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
            ENT_MCS_RX_TX.ChildElements.Add(RX_MCS_NSS_SET);
            IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappings_RX_80MHz, RX_MCS_NSS_SET);
            currentByte += 2;

            int mun_spatial_streams = 0;
            // Counts the supported streams by reading LastValue back from the shared static
            // entries, so this loop must run right after that list is populated. An entry counts
            // when its LastValue converts to an integer below 3; values that don't convert fall
            // into the empty catch and are skipped. Example: values 2, 0, 3, 3, 3, 3, 3, 3 give 2.
            for(int i = 0; i < ExtTagHEPHYCapabilityMappings_RX_80MHz.Count; i++)
            {
                IEConfigObject or = ExtTagHEPHYCapabilityMappings_RX_80MHz[i];
                // A null LastValue is skipped without attempting the conversion.
                if(or.LastValue != null)
                {
                    try
                    {
                        int spaces = Convert.ToInt32(or.LastValue);
                        if (spaces < 3) mun_spatial_streams++;
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            // Overwrites settings.Streams on every call, and writes 0 when no entry counts.
            settings.Streams = mun_spatial_streams;

            // The Tx map ≤ 80 MHz is data[20..21].
            phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
            IEElement TX_MCS_NSS_SET = new IEElement();
            TX_MCS_NSS_SET.IEName = "Tx HE-MCS Map <= 80 MHz";
            TX_MCS_NSS_SET.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
            ENT_MCS_RX_TX.ChildElements.Add(TX_MCS_NSS_SET);
            IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappings_TX_80MHz, TX_MCS_NSS_SET);
            currentByte += 2;

            IEElement ET_MCS_NSS_SET_Less_160 = new IEElement();
            ET_MCS_NSS_SET_Less_160.IEName = "Rx and Tx MCS Maps < 160 MHz";
            ENT_MCS_NSS_SET.ChildElements.Add(ET_MCS_NSS_SET_Less_160);

            // The Rx map below 160 MHz is data[22..23], and the Tx map is data[24..25].
            phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
            IEElement RX_MCS_NSS_SET_Less_160 = new IEElement();
            RX_MCS_NSS_SET_Less_160.IEName = "Rx HE-MCS Map < 160 MHz";
            RX_MCS_NSS_SET_Less_160.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
            ET_MCS_NSS_SET_Less_160.ChildElements.Add(RX_MCS_NSS_SET_Less_160);
            IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappings_RX_160MHz, RX_MCS_NSS_SET_Less_160);
            currentByte += 2;

            phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
            IEElement TX_MCS_NSS_SET_Less_160 = new IEElement();
            TX_MCS_NSS_SET_Less_160.IEName = "Tx HE-MCS Map < 160 MHz";
            TX_MCS_NSS_SET_Less_160.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
            ET_MCS_NSS_SET_Less_160.ChildElements.Add(TX_MCS_NSS_SET_Less_160);
            IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappings_TX_160MHz, TX_MCS_NSS_SET_Less_160);
            // currentByte is 26 here; the optional 80+80 pair would occupy data[26..29].
            currentByte += 2;

            // The test reads the shifted width byte rather than PHYByte0. When it is true, the Rx
            // and Tx 80+80 maps are decoded and currentByte moves from 26 to 30, which also moves
            // where the PPE byte is read.
            bool b160 = IEUtils.GetBitValue(he_phh_byte0, 3);
            if(b160 == true)
            {
                IEElement ET_MCS_NSS_SET_160 = new IEElement();
                ET_MCS_NSS_SET_160.IEName = "Rx and Tx MCS Maps 80+80 MHz";
                ENT_MCS_NSS_SET.ChildElements.Add(ET_MCS_NSS_SET_160);

                phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
                IEElement RX_MCS_NSS_SET_160 = new IEElement();
                RX_MCS_NSS_SET_160.IEName = "Rx HE-MCS Map 80+80 MHz";
                RX_MCS_NSS_SET_160.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
                ET_MCS_NSS_SET_160.ChildElements.Add(RX_MCS_NSS_SET_160);
                IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappings_RX_160MHz, RX_MCS_NSS_SET_160);
                currentByte += 2;

                phyCapBytes = data.Skip(currentByte).Take(2).ToArray();
                IEElement TX_MCS_NSS_SET_160 = new IEElement();
                TX_MCS_NSS_SET_160.IEName = "Tx HE-MCS Map 80+80 MHz";
                TX_MCS_NSS_SET_160.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
                ET_MCS_NSS_SET_160.ChildElements.Add(TX_MCS_NSS_SET_160);
                IEUtils.PopulateELUsingConfigList(phyCapBytes, ExtTagHEPHYCapabilityMappings_TX_160MHz, TX_MCS_NSS_SET_160);
                currentByte += 2;
            }

            // PPE thresholds are optional: when no byte remains at currentByte, the method ends
            // after the MCS maps.
            if (data.Length <= currentByte)
                return;

            byte ppt_maps = data.Skip(currentByte).Take(1).ToArray()[0];
            IEElement ENT_PPE_Thresholds = new IEElement();
            ENT_PPE_Thresholds.IEName = "PPE Thresholds";
            parentElm.ChildElements.Add(ENT_PPE_Thresholds);

            // The low three bits give the NSS field, and bits 3 to 6 the RU index bitmask.
            // Example: ppt_maps = 0x0B gives ppt_nss = 3 and a bitmask label of 0x1, and the loop
            // below adds four NSS nodes.
            int ppt_nss = ppt_maps & 0x7;
            IEElement pp_nss = new IEElement();
            pp_nss.IEName = IEUtils.ConvertByteToTextFormat(new byte[] { ppt_maps }, 0, 2);
            pp_nss.IEDetails = "NSS: " + ppt_nss.ToString();
            ENT_PPE_Thresholds.ChildElements.Add(pp_nss);

            IEElement pp_ru = new IEElement();
            pp_ru.IEName = IEUtils.ConvertByteToTextFormat(new byte[] { ppt_maps }, 3, 3);
            pp_ru.IEDetails = "RU Index Bitmask: 0x" + (ppt_maps >> 3).ToString("X");
            ENT_PPE_Thresholds.ChildElements.Add(pp_ru);

            int ppt_rumask = (ppt_maps >> 3) & 0xF;
            int bit = 0;

            try
            {
                // Runs ppt_nss + 1 times, between 1 and 8, taking three bytes per pass. Near the
                // end of the array, Take returns fewer or no bytes instead of throwing, and any
                // exception from the loop is logged rather than passed up.
                for (; bit < ppt_nss + 1; bit++)
                {
                    IEElement add = new IEElement();
                    add.IEName = "NSS";
                    add.IEDetails = bit.ToString();
                    ENT_PPE_Thresholds.ChildElements.Add(add);

                    phyCapBytes = data.Skip(currentByte).Take(3).ToArray();
                    IEElement data_ = new IEElement();
                    data_.IEName = "Data";
                    data_.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(phyCapBytes);
                    add.ChildElements.Add(data_);

                    currentByte += 3;
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Decodes the parameter byte data[1] and the four-byte Basic EHT-MCS And Nss Set at
        /// data[2..5]. Then, depending on length, it decodes the control byte with the channel
        /// width and the two centre-frequency segments. It writes the same settings fields as the 6
        /// GHz branch of ParseExtTagHEOperation, so the value left in settings comes from whichever
        /// runs later. Exceptions are logged and end the parse, keeping the children added so far.
        /// </summary>
        public static void ParseExtTagEHTOperations(IEElement parentElm, byte[] data, TypeNSettings settings, WirelessAPInfo apDetails)
        {
            // Below five bytes the message goes into parentElm's own detail instead of a new
            // child, and nothing else is added.
            if (data.Length < 5)
            {
                parentElm.IEDetails = "This IE appears to conform to an earlier draft than D2.0 and lacks the Basic EHT MCS And MSS Set, len=" + data.Length;
                return;
            }

            try
            {
                int currentByte = 1;
                IEElement ew;

                ew = new IEElement();
                ew.IEName = "EHT Operation Parameters";
                // The single parameter byte is data[1].
                byte[] ene = data.Skip(currentByte).Take(1).ToArray();
                IEUtils.PopulateELUsingConfigList(ene, ExtTagEHTOperationsParameter_Mappings, ew);
                ew.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ene);
                parentElm.ChildElements.Add(ew);
                currentByte += 1;

                string basicStr = "Basic EHT-MCS And Nss Set";
                ew = new IEElement();
                ew.IEName = basicStr;
                // Only the hex text of these four bytes is shown; no bit-field list decodes them.
                byte[] ee = data.Skip(currentByte).Take(4).ToArray();
                ew.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ee);
                parentElm.ChildElements.Add(ew);
                currentByte += 4;

                if (data.Length > 5)
                {
                    ee = data.Skip(currentByte).Take(1).ToArray();
                    ew = new IEElement();
                    ew.IEName = "Control: ";
                    parentElm.ChildElements.Add(ew);
                    ew.IEDetails = "Control: 0x" + WFSUtils.ReverseBytesAndGetString(ee);
                    IEUtils.PopulateELUsingConfigList(ee, ExtTagEHTOperationsFrequency_Mapping, ew);

                    // The low three bits of the control byte map 4 to 320, 3 to 160, 2 to 80 and 1
                    // to 40; 0 and the reserved codes 5 to 7 map to 20. Example: 0x03 stores 160
                    // and appends ", Channel Width: 160MHz".
                    int x = (7 & ee[0]);
                    if (x == 4) x = 320;
                    else if (x == 3) x = 160;
                    else if (x == 2) x = 80;
                    else if (x == 1) x = 40;
                    else x = 20;
                    settings.ChannelWidth = x;
                    ew.IEDetails += ", Channel Width: " + x.ToString() + "MHz";
                }
                // The offset advances even when the control block is skipped, so the segment
                // offsets stay fixed at data[7] and data[8].
                currentByte += 1;

                if (data.Length > 6)
                {
                    ew = new IEElement();
                    ew.IEName = "Channel Center Frequency Segment 0";
                    ee = data.Skip(currentByte).Take(1).ToArray();
                    settings.ChannelCenterSegment0 = ee[0];
                    ew.IEDetails = settings.ChannelCenterSegment0.ToString();
                    parentElm.ChildElements.Add(ew);
                }
                // Segment 1 is read from data[8] when the length test below passes.
                currentByte += 1;

                if (data.Length > 7)
                {
                    ew = new IEElement();
                    ew.IEName = "Channel Center Frequency Segment 1";
                    ee = data.Skip(currentByte).Take(1).ToArray();
                    settings.ChannelCenterSegment1 = ee[0];
                    ew.IEDetails = settings.ChannelCenterSegment1.ToString();
                    parentElm.ChildElements.Add(ew);
                }
            }
            catch(Exception f)
            {
                logger.Error("", f);
            }
        }

        /// <summary>
        /// Decodes the EHT MAC bytes data[1..2] and the EHT PHY bytes data[3..11] in five slices
        /// (bits 0–15, 16–31, 32–39, 40–63, 64–71). It then reads up to three three-byte EHT-MCS
        /// maps, starting at data[12]. settings and apDetails are neither read nor written. Any
        /// exception is logged and stops the parse, keeping the nodes already attached.
        /// </summary>
        public static void ParseExtTagEHTCapabilities(IEElement parentElm, byte[] data, TypeNSettings settings, WirelessAPInfo apDetails)
        {
            int currentByte = 1;

            try
            {
                int max_amdpu_length_mask = 0xC0;
                int eht_link_adaptation_mask = 0x3000;

                IEElement ev;
                ev = new IEElement();
                ev.IEName = "EHT MAC Capabilities Information";
                byte[] ehc = data.Skip(currentByte).Take(2).ToArray();
                IEUtils.PopulateELUsingConfigList(ehc, ExtTagEHTMACCapabilityMappings, ev);
                ev.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ehc);
                // Bits 6–7 of MAC byte 0 select the text: ehc[0] = 0x80 gives (0x80 & 0xC0) >> 6 =
                // 2, which is "11 454".
                ev.IEDetails += ", Maximum MPDU Length: " + MAX_AMPU_LENGHT_MAPPING[(ehc[0] & max_amdpu_length_mask) >> 6];
                // The two bytes are joined little-endian, then bits 12–13 are taken: ehc[1] = 0x20
                // gives 0x2000 & 0x3000 = 0x2000, and >> 12 gives 2, "Unsolicited". With fewer
                // than two MAC bytes these index reads throw, and the catch logs it before ev is
                // attached.
                ev.IEDetails += ", EHT Link Adaptation Support: " + ETH_LINK_ADAPTION_SUPPORT_MAPPING[((ehc[0] | (ehc[1] << 8)) & eht_link_adaptation_mask) >> 12];
                parentElm.ChildElements.Add(ev);

                ev = new IEElement();
                ev.IEName = "EHT PHY Capabilities Information";
                parentElm.ChildElements.Add(ev);
                // currentByte is 3, the first EHT PHY byte. The PHY parent is attached before its
                // five slices are added beneath it.
                currentByte += 2;

                IEElement bits_0_to_15 = new IEElement();
                bits_0_to_15.IEName = "EHT PHY Bits 0-15";
                // Bits 0–15 are data[3..4], and bits 16–31 below are data[5..6].
                ehc = data.Skip(currentByte).Take(2).ToArray();
                bits_0_to_15.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ehc);
                IEUtils.PopulateELUsingConfigList(ehc, ExtTagEHTPHYCapabilityMappings_0_To_15, bits_0_to_15);
                ev.ChildElements.Add(bits_0_to_15);
                currentByte += 2;

                IEElement bits_16_to_31 = new IEElement();
                bits_16_to_31.IEName = "EHT PHY Bits 16-31";
                ehc = data.Skip(currentByte).Take(2).ToArray();
                bits_16_to_31.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ehc);
                IEUtils.PopulateELUsingConfigList(ehc, ExtTagEHTPHYCapabilityMappings_16_To_31, bits_16_to_31);
                ev.ChildElements.Add(bits_16_to_31);
                currentByte += 2;

                IEElement bits_32_to_39 = new IEElement();
                bits_32_to_39.IEName = "EHT PHY Bits 32-39";
                // Bits 32–39 are the single byte data[7].
                ehc = data.Skip(currentByte).Take(1).ToArray();
                bits_32_to_39.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ehc);
                IEUtils.PopulateELUsingConfigList(ehc, ExtTagEHTPHYCapabilityMappings_32_To_39, bits_32_to_39);
                ev.ChildElements.Add(bits_32_to_39);
                currentByte += 1;

                IEElement bits_40_to_63 = new IEElement();
                bits_40_to_63.IEName = "EHT PHY Bits 40-63";
                // Bits 40–63 are the three bytes data[8..10].
                ehc = data.Skip(currentByte).Take(3).ToArray();
                bits_40_to_63.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ehc);
                IEUtils.PopulateELUsingConfigList(ehc, ExtTagEHTPHYCapabilityMappings_40_To_63, bits_40_to_63);
                ev.ChildElements.Add(bits_40_to_63);
                currentByte += 3;

                IEElement bits_64_to_71 = new IEElement();
                bits_64_to_71.IEName = "EHT PHY Bits 64-71";
                // Bits 64–71 are data[11]; after it currentByte is 12.
                ehc = data.Skip(currentByte).Take(1).ToArray();
                bits_64_to_71.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ehc);
                IEUtils.PopulateELUsingConfigList(ehc, ExtTagEHTPHYCapabilityMappings_64_To_71, bits_64_to_71);
                ev.ChildElements.Add(bits_64_to_71);
                currentByte += 1;

                ev = new IEElement();
                ev.IEName = "Supported EHT-MCS and NSS Set";
                // The set's detail shows every remaining byte, whatever number of maps follows.
                ehc = data.Skip(currentByte).ToArray();
                ev.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ehc);
                parentElm.ChildElements.Add(ev);

                // Each map needs three bytes. The ≤ 80 MHz map needs data.Length ≥ 15, the 160 MHz
                // map ≥ 18 and the 320 MHz map ≥ 21. The first shortfall ends the method, and only
                // this first check adds a note.
                if(data.Length < currentByte + 3)
                {
                    ev.IEDetails += ", Insufficient bytes for EHT MCS NSS Set.";
                    return;
                }

                IEElement rs_and_txs_mcs_map;
                rs_and_txs_mcs_map = new IEElement();
                rs_and_txs_mcs_map.IEName = "EHT-MCS Map (Bw <= 80MHz)";
                ehc = data.Skip(currentByte).Take(3).ToArray();
                rs_and_txs_mcs_map.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ehc);
                IEUtils.PopulateELUsingConfigList(ehc, ExtTagEHT_MCS_NSS_SET_Mappings_80, rs_and_txs_mcs_map);
                ev.ChildElements.Add(rs_and_txs_mcs_map);
                currentByte += 3;

                // Returns without a note when fewer than three bytes follow the 80 MHz map.
                if (data.Length < currentByte + 3)
                    return;
                rs_and_txs_mcs_map = new IEElement();
                rs_and_txs_mcs_map.IEName = "EHT-MCS Map (Bw = 160MHz)";
                ehc = data.Skip(currentByte).Take(3).ToArray();
                rs_and_txs_mcs_map.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ehc);
                IEUtils.PopulateELUsingConfigList(ehc, ExtTagEHT_MCS_NSS_SET_Mappings_160, rs_and_txs_mcs_map);
                ev.ChildElements.Add(rs_and_txs_mcs_map);
                currentByte += 3;

                // currentByte is 18 here, and the 320 MHz map is read from data[18..20].
                if (data.Length < currentByte + 3)
                    return;
                rs_and_txs_mcs_map = new IEElement();
                rs_and_txs_mcs_map.IEName = "EHT-MCS Map (Bw = 320MHz)";
                ehc = data.Skip(currentByte).Take(3).ToArray();
                rs_and_txs_mcs_map.IEDetails = "0x" + WFSUtils.ReverseBytesAndGetString(ehc);
                IEUtils.PopulateELUsingConfigList(ehc, ExtTagEHT_MCS_NSS_SET_Mappings_320, rs_and_txs_mcs_map);
                ev.ChildElements.Add(rs_and_txs_mcs_map);
            }
            catch(Exception e)
            {
                logger.Error("", e);
            }
        }
    }
}
