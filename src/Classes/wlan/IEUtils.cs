/*
 * Turns raw 802.11 information-element bytes from WLAN scan results into readable names and tree
 * nodes. Static tables map element IDs, rate bytes, cipher and key management codes and small flag
 * values to display text. Lists of IEConfigObject describe a bit layout field by field, in order
 * from bit 0. PopulateELUsingConfigList walks such a list over a byte array, decodes each field,
 * looks its value up in the field's map and adds an IEElement child whose name is a dotted bit
 * picture from ConvertByteToTextFormat. The other helpers handle single lookups, bit extraction,
 * binary and hex strings, the security label built from cipher and authentication texts, and the
 * SSID node; all state is static, and config objects keep their last decoded value.
 */
using log4net;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner.Classes.wlan
{
    public partial class IEUtils
    {
        /// <summary>
        /// Logger named after the declaring type. The bit-picture builder, the SSID decoder and the
        /// field walker use it to record caught exceptions or debug traces instead of throwing
        /// them.
        /// </summary>
        private static readonly ILog _logger = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Element ID constants, each the ID byte that opens an information element and a key in
        /// InfoElementNamesMapping. The mapping is built from these values, which works because
        /// static field initializers run in textual order. If the dictionary were moved above these
        /// fields, every key would still be 0 when it is built, and its initializer would throw on
        /// the duplicate key.
        /// </summary>
        private static int TAG_SSID = 0;
        private static int TAG_SUPP_RATES = 1;
        private static int TAG_FH_PARAMETER = 2;
        private static int TAG_DS_PARAMETER = 3;
        private static int TAG_CF_PARAMETER = 4;
        private static int TAG_TIM = 5;
        private static int TAG_IBSS_PARAMETER = 6;
        private static int TAG_COUNTRY_INFO = 7;
        private static int TAG_FH_HOPPING_PARAMETER = 8;
        private static int TAG_FH_HOPPING_TABLE = 9;
        private static int TAG_REQUEST = 10;
        private static int TAG_QBSS_LOAD = 11;
        private static int TAG_EDCA_PARAM_SET = 12;
        private static int TAG_TSPEC = 13;
        private static int TAG_TCLAS = 14;
        private static int TAG_SCHEDULE = 15;
        private static int TAG_CHALLENGE_TEXT = 16;
        private static int TAG_POWER_CONSTRAINT = 32;
        private static int TAG_POWER_CAPABILITY = 33;
        private static int TAG_TPC_REQUEST = 34;
        private static int TAG_TPC_REPORT = 35;
        private static int TAG_SUPPORTED_CHANNELS = 36;
        private static int TAG_CHANNEL_SWITCH_ANN = 37;
        private static int TAG_MEASURE_REQ = 38;
        private static int TAG_MEASURE_REP = 39;
        private static int TAG_QUIET = 40;
        private static int TAG_IBSS_DFS = 41;
        private static int TAG_ERP_INFO = 42;
        private static int TAG_TS_DELAY = 43;
        private static int TAG_TCLAS_PROCESS = 44;
        private static int TAG_HT_CAPABILITY = 45;
        private static int TAG_QOS_CAPABILITY = 46;
        private static int TAG_ERP_INFO_OLD = 47;
        private static int TAG_RSN_IE = 48;
        private static int TAG_EXT_SUPP_RATES = 50;
        private static int TAG_AP_CHANNEL_REPORT = 51;
        private static int TAG_NEIGHBOR_REPORT = 52;
        private static int TAG_RCPI = 53;
        private static int TAG_MOBILITY_DOMAIN = 54;
        private static int TAG_FAST_BSS_TRANSITION = 55;
        private static int TAG_TIMEOUT_INTERVAL = 56;
        private static int TAG_RIC_DATA = 57;
        private static int TAG_DSE_REG_LOCATION = 58;
        private static int TAG_SUPPORTED_OPERATING_CLASSES = 59;
        private static int TAG_EXTENDED_CHANNEL_SWITCH_ANNOUNCEMENT = 60;
        private static int TAG_HT_INFO = 61;
        private static int TAG_SECONDARY_CHANNEL_OFFSET = 62;
        private static int TAG_BSS_AVG_ACCESS_DELAY = 63;
        private static int TAG_ANTENNA = 64;
        private static int TAG_RSNI = 65;
        private static int TAG_MEASURE_PILOT_TRANS = 66;
        private static int TAG_BSS_AVB_ADM_CAPACITY = 67;
        /// <summary>
        /// IDs 68, 72, 150, 242 and 243 each have two names here. Only one name per shared ID may
        /// appear in InfoElementNamesMapping, because a collection initializer calls Add, and Add
        /// throws on a repeated key.
        /// </summary>
        private static int TAG_IE_68_CONFLICT = 68;
        private static int TAG_WAPI_PARAM_SET = 68; //Same as 68
        private static int TAG_BSS_AC_ACCESS_DELAY = 69;
        private static int TAG_TIME_ADV = 70;
        private static int TAG_RM_ENABLED_CAPABILITY = 71;
        private static int TAG_MULTIPLE_BSSID = 72;
        private static int TAG_20_40_BSS_CO_EX = 72; //Same as 72
        private static int TAG_20_40_BSS_INTOL_CH_REP = 73;
        private static int TAG_OVERLAP_BSS_SCAN_PAR = 74;
        private static int TAG_RIC_DESCRIPTOR = 75;
        private static int TAG_MMIE = 76;
        private static int TAG_EVENT_REQUEST = 78;
        private static int TAG_EVENT_REPORT = 79;
        private static int TAG_DIAGNOSTIC_REQUEST = 80;
        private static int TAG_DIAGNOSTIC_REPORT = 81;
        private static int TAG_LOCATION_PARAMETERS = 82;
        private static int TAG_NO_BSSID_CAPABILITY = 83;
        private static int TAG_SSID_LIST = 84;
        private static int TAG_MULTIPLE_BSSID_INDEX = 85;
        private static int TAG_FMS_DESCRIPTOR = 86;
        private static int TAG_FMS_REQUEST = 87;
        private static int TAG_FMS_RESPONSE = 88;
        private static int TAG_QOS_TRAFFIC_CAPABILITY = 89;
        private static int TAG_BSS_MAX_IDLE_PERIOD = 90;
        private static int TAG_TFS_REQUEST = 91;
        private static int TAG_TFS_RESPONSE = 92;
        private static int TAG_WNM_SLEEP_MODE = 93;
        private static int TAG_TIM_BROADCAST_REQUEST = 94;
        private static int TAG_TIM_BROADCAST_RESPONSE = 95;
        private static int TAG_COLLOCATED_INTER_REPORT = 96;
        private static int TAG_CHANNEL_USAGE = 97;
        private static int TAG_TIME_ZONE = 98;
        private static int TAG_DMS_REQUEST = 99;
        private static int TAG_DMS_RESPONSE = 100;
        private static int TAG_LINK_IDENTIFIER = 101;
        private static int TAG_WAKEUP_SCHEDULE = 102;
        private static int TAG_CHANNEL_SWITCH_TIMING = 104;
        private static int TAG_PTI_CONTROL = 105;
        private static int TAG_PU_BUFFER_STATUS = 106;
        private static int TAG_INTERWORKING = 107;
        private static int TAG_ADVERTISEMENT_PROTOCOL = 108;
        private static int TAG_EXPIDITED_BANDWIDTH_REQ = 109;
        private static int TAG_QOS_MAP_SET = 110;
        private static int TAG_ROAMING_CONSORTIUM = 111;
        private static int TAG_EMERGENCY_ALERT_ID = 112;
        private static int TAG_MESH_CONFIGURATION = 113;
        private static int TAG_MESH_ID = 114;
        private static int TAG_MESH_LINK_METRIC_REPORT = 115;
        private static int TAG_CONGESTION_NOTIFICATION = 116;
        private static int TAG_MESH_PEERING_MGMT = 117;
        private static int TAG_MESH_CHANNEL_SWITCH = 118;
        private static int TAG_MESH_AWAKE_WINDOW = 119;
        private static int TAG_BEACON_TIMING = 120;
        private static int TAG_MCCAOP_SETUP_REQUEST = 121;
        private static int TAG_MCCAOP_SETUP_REPLY = 122;
        private static int TAG_MCCAOP_ADVERTISEMENT = 123;
        private static int TAG_MCCAOP_TEARDOWN = 124;
        private static int TAG_GANN = 125;
        private static int TAG_RANN = 126;
        private static int TAG_EXTENDED_CAPABILITIES = 127;
        /// <summary>
        /// Some IDs defined here, such as 128 and 133, have no entry in the mapping, so GetIEName
        /// returns '128 Reserved' or '133 Reserved' for them.
        /// </summary>
        private static int TAG_AGERE_PROPRIETARY = 128;
        private static int TAG_MESH_PREQ = 130;
        private static int TAG_MESH_PREP = 131;
        private static int TAG_MESH_PERR = 132;
        private static int TAG_CISCO_CCX1_CKIP = 133;
        private static int TAG_CISCO_CCX2 = 136;
        private static int TAG_PXU = 137;
        private static int TAG_PXUC = 138;
        private static int TAG_AUTH_MESH_PEERING_EXCH = 139;
        private static int TAG_MIC = 140;
        private static int TAG_DESTINATION_URI = 141;
        private static int TAG_U_APSD_COEX = 142;
        private static int TAG_WAKEUP_SCHEDULE_AD = 143;
        private static int TAG_EXTENDED_SCHEDULE = 144;
        private static int TAG_STA_AVAILABILITY = 145;
        private static int TAG_DMG_TSPEC = 146;
        private static int TAG_NEXT_DMG_ATI = 147;
        private static int TAG_DMG_CAPABILITIES = 148;
        /// <summary>
        /// Shares ID 150 with the next field; the mapping uses this name, so GetIEName(150) returns
        /// the CCXv3 text.
        /// </summary>
        private static int TAG_CISCO_CCX3 = 150;
        private static int TAG_CISCO_VENDOR_SPECIFIC = 150;
        private static int TAG_DMG_OPERATION = 151;
        private static int TAG_DMG_BSS_PARAMETER_CHANGE = 152;
        private static int TAG_DMG_BEAM_REFINEMENT = 153;
        private static int TAG_CHANNEL_MEASURMENT_FB = 154;
        private static int TAG_AWAKE_WINDOW = 157;
        private static int TAG_MULTI_BAND = 158;
        private static int TAG_ADDBA_EXT = 159;
        private static int TAG_NEXTPCP_LIST = 160;
        private static int TAG_PCP_HANDOVER = 161;
        private static int TAG_DMG_LINK_MARGIN = 162;
        private static int TAG_SWITCHING_STREAM = 163;
        private static int TAG_SESSION_TRANSMISSION = 164;
        private static int TAG_DYN_TONE_PAIR_REP = 165;
        private static int TAG_CLUSTER_REP = 166;
        private static int TAG_RELAY_CAPABILITIES = 167;
        private static int TAG_RELAY_TRANSFER_PARAM = 168;
        private static int TAG_BEAMLINK_MAINTENANCE = 169;
        private static int TAG_MULTIPLE_MAC_SUBLAYERS = 170;
        private static int TAG_U_PID = 171;
        private static int TAG_DMG_LINK_ADAPTION_ACK = 172;
        private static int TAG_SYMBOL_PROPRIETARY = 173;
        private static int TAG_MCCAOP_ADVERTISEMENT_OV = 174;
        private static int TAG_QUIET_PERIOD_REQ = 175;
        private static int TAG_QUIET_PERIOD_RES = 176;
        private static int TAG_ECAPC_POLICY = 182;
        private static int TAG_CLUSTER_TIME_OFFSET = 183;
        private static int TAG_ANTENNA_SECTOR_ID = 190;
        private static int TAG_VHT_CAPABILITY = 191;
        private static int TAG_VHT_OPERATION = 192;
        private static int TAG_EXT_BSS_LOAD = 193;
        private static int TAG_WIDE_BW_CHANNEL_SWITCH = 194;
        private static int TAG_VHT_TX_PWR_ENVELOPE = 195;
        private static int TAG_CHANNEL_SWITCH_WRAPPER = 196;
        private static int TAG_OPERATING_MODE_NOTIFICATION = 199;
        private static int TAG_REDUCED_NEIGHBOR_REPORT = 201;
        private static int TAG_FINE_TIME_MEASUREMENT_PARAM = 206;
        private static int TAG_S1G_OPEN_LOOP_LINK_MARGIN_INDEX = 212;
        /// <summary>
        /// Listed out of numeric order, which has no effect because each constant is looked up only
        /// by its value.
        /// </summary>
        private static int TAG_RPS = 208;
        private static int TAG_PAGE_SLICE = 222;
        private static int TAG_AID_REQUEST = 223;
        private static int TAG_AID_RESPONSE = 224;
        private static int TAG_S1G_SECTOR_OPERATION = 225;
        private static int TAG_S1G_BEACON_COMPATIBILITY = 226;
        private static int TAG_SHORT_BEACON_INTERVAL = 227;
        private static int TAG_CHANGE_SEQUENCE = 228;
        private static int TAG_TWT = 229;
        private static int TAG_S1G_CAPABILITIES = 230;
        private static int TAG_SUBCHANNEL_SELECTIVE_TRANSMISSION = 231;
        private static int TAG_VENDOR_SPECIFIC_IE = 221;
        private static int TAG_AUTHENTICATION_CONTROL = 235;
        private static int TAG_TSF_TIMER_ACCURACY = 236;
        private static int TAG_S1G_RELAY = 237;
        private static int TAG_REACHABLE_ADDRESS = 238;
        private static int TAG_S1G_RELAY_DISCOVERY = 239;
        private static int TAG_AID_ANNOUNCEMENT = 240;
        private static int TAG_PV1_PROBE_RESPONSE_OPTION = 241;
        private static int TAG_EL_OPERATION = 242;
        private static int TAG_SECTORIZED_GROUP_ID_LIST = 242; //Same as 242
        private static int TAG_S1G_OPERATION = 243;
        private static int TAG_HEADER_COMPRESSION = 243; //Same as 243
        private static int TAG_SST_OPERATION = 244;
        private static int TAG_MAD = 245;
        private static int TAG_S1G_RELAY_ACTIVATION = 246;
        private static int TAG_CAG_NUMBER = 247;
        private static int TAG_AP_CSN = 248;
        private static int TAG_FILS_INDICATION = 252;
        private static int TAG_DIFF_INITIAL_LINK_SETUP = 253;
        private static int TAG_FRAGMENT = 254;
        private static int TAG_ELEMENT_ID_EXTENSION = 255;

        /// <summary>
        /// Element ID to display name, read by GetIEName. Keys come from the constants above, so
        /// each must be distinct. An ID missing here falls back to the number followed by '
        /// Reserved'.
        /// </summary>
        private static Dictionary<int, string> InfoElementNamesMapping = new Dictionary<int, string>
        {
            { TAG_SSID,"SSID"},
            { TAG_SUPP_RATES,"Supported Rates"},
            { TAG_FH_PARAMETER,"FH Parameter set"},
            { TAG_DS_PARAMETER,"DS Parameter set"},
            { TAG_CF_PARAMETER,"CF Parameter set"},
            { TAG_TIM,"Traffic Indication Map (TIM)"},
            { TAG_IBSS_PARAMETER,"IBSS Parameter set"},
            { TAG_COUNTRY_INFO,"Country Information"},
            { TAG_FH_HOPPING_PARAMETER,"Hopping Pattern Paramemeters"},
            { TAG_FH_HOPPING_TABLE,"Hopping Pattern Table"},
            { TAG_REQUEST,"Request"},
            { TAG_QBSS_LOAD,"BSS Load"},
            { TAG_EDCA_PARAM_SET,"EDCA Parameter set"},
            { TAG_TSPEC,"TSPEC"},
            { TAG_TCLAS,"TCLAS"},
            { TAG_SCHEDULE,"Schedule"},
            { TAG_CHALLENGE_TEXT,"Challenge text"},
            { TAG_POWER_CONSTRAINT,"Power Constraint"},
            { TAG_POWER_CAPABILITY,"Power Capability"},
            { TAG_TPC_REQUEST,"TPC Request"},
            { TAG_TPC_REPORT,"TPC Report"},
            { TAG_SUPPORTED_CHANNELS,"Supported Channels"},
            { TAG_CHANNEL_SWITCH_ANN,"Channel Switch Announcement"},
            { TAG_MEASURE_REQ,"Measurement Request"},
            { TAG_MEASURE_REP,"Measurement Report"},
            { TAG_QUIET,"Quiet"},
            { TAG_IBSS_DFS,"IBSS DFS"},
            { TAG_ERP_INFO,"ERP Information"},
            { TAG_TS_DELAY,"TS Delay"},
            { TAG_TCLAS_PROCESS,"TCLAS Processing"},
            { TAG_HT_CAPABILITY,"HT Capabilities (802.11n D1.10)"},
            { TAG_QOS_CAPABILITY,"QoS Capability"},
            { TAG_ERP_INFO_OLD,"ERP Information"},
            { TAG_RSN_IE,"RSN Information"},
            { TAG_EXT_SUPP_RATES,"Extended Supported Rates"},
            { TAG_AP_CHANNEL_REPORT,"AP Channel Report"},
            { TAG_NEIGHBOR_REPORT,"Neighbor Report"},
            { TAG_RCPI,"RCPI"},
            { TAG_MOBILITY_DOMAIN,"Mobility Domain"},
            { TAG_FAST_BSS_TRANSITION,"Fast BSS Transition"},
            { TAG_TIMEOUT_INTERVAL,"Timeout Interval"},
            { TAG_RIC_DATA,"RIC Data"},
            { TAG_DSE_REG_LOCATION,"DSE Registered Location"},
            { TAG_SUPPORTED_OPERATING_CLASSES,"Supported Operating Classes"},
            { TAG_EXTENDED_CHANNEL_SWITCH_ANNOUNCEMENT,"Extended Channel Switch Announcement"},
            { TAG_HT_INFO,"HT Info (802.11n D1.10)"},
            { TAG_SECONDARY_CHANNEL_OFFSET,"Secondary Channel Offset"},
            { TAG_BSS_AVG_ACCESS_DELAY,"BSS Average Access Delay"},
            { TAG_ANTENNA,"Antenna"},
            { TAG_RSNI,"RSNI"},
            { TAG_MEASURE_PILOT_TRANS,"Measurement Pilot Transmission"},
            { TAG_BSS_AVB_ADM_CAPACITY,"BSS Available Admission capacity"},
            { TAG_IE_68_CONFLICT,"IE 68 Conflict"},
            { TAG_BSS_AC_ACCESS_DELAY,"BSS AC Access Delay"},
            { TAG_TIME_ADV,"Time Advertisement"},
            { TAG_RM_ENABLED_CAPABILITY,"RM Enabled Capabilities"},
            { TAG_MULTIPLE_BSSID,"Multiple BSSID"},
            { TAG_20_40_BSS_INTOL_CH_REP,"20/40 BSS Intolerant Channel Report"},
            { TAG_OVERLAP_BSS_SCAN_PAR,"Overlapping BSS Scan params"},
            { TAG_RIC_DESCRIPTOR,"RIC Descriptor"},
            { TAG_MMIE,"Management MIC (MMIE)"},
            { TAG_EVENT_REQUEST,"Event Request"},
            { TAG_EVENT_REPORT,"Event Report"},
            { TAG_DIAGNOSTIC_REQUEST,"Diagnostic Request"},
            { TAG_DIAGNOSTIC_REPORT,"Diagnostic Report"},
            { TAG_LOCATION_PARAMETERS,"Location Parameters"},
            { TAG_NO_BSSID_CAPABILITY,"Non Transmitted BSSID Capability Header"},
            { TAG_SSID_LIST,"SSID List"},
            { TAG_MULTIPLE_BSSID_INDEX,"Multiple BSSID Index"},
            { TAG_FMS_DESCRIPTOR,"FMS Descriptor"},
            { TAG_FMS_REQUEST,"FMS Request"},
            { TAG_FMS_RESPONSE,"FMS Response"},
            { TAG_QOS_TRAFFIC_CAPABILITY,"QoS Traffic Capability"},
            { TAG_BSS_MAX_IDLE_PERIOD,"BSS Max Idle Period"},
            { TAG_TFS_REQUEST,"TFS Request"},
            { TAG_TFS_RESPONSE,"TFS Response"},
            { TAG_WNM_SLEEP_MODE,"WNM Sleep Mode"},
            { TAG_TIM_BROADCAST_REQUEST,"TIM Broadcast Request"},
            { TAG_TIM_BROADCAST_RESPONSE,"TIM Broadcast Response"},
            { TAG_COLLOCATED_INTER_REPORT,"Collocated Inter Report"},
            { TAG_CHANNEL_USAGE,"Channel Usage"},
            { TAG_TIME_ZONE,"Time Zone"},
            { TAG_DMS_REQUEST,"DMS Request"},
            { TAG_DMS_RESPONSE,"DMS Response"},
            { TAG_LINK_IDENTIFIER,"Link Identifier"},
            { TAG_WAKEUP_SCHEDULE,"Wakeup SchedulE"},
            { TAG_CHANNEL_SWITCH_TIMING,"Channel Switch Timing"},
            { TAG_PTI_CONTROL,"PTI Control"},
            { TAG_PU_BUFFER_STATUS,"PU Buffer Status"},
            { TAG_INTERWORKING,"Interworking"},
            { TAG_ADVERTISEMENT_PROTOCOL,"Advertisement Protocol"},
            { TAG_EXPIDITED_BANDWIDTH_REQ,"Expedited Bandwidth Request"},
            { TAG_QOS_MAP_SET,"QoS Map Set"},
            { TAG_ROAMING_CONSORTIUM,"Roaming Consortium"},
            { TAG_EMERGENCY_ALERT_ID,"Emergency Alert Identifier"},
            { TAG_MESH_CONFIGURATION,"Mesh Configuration"},
            { TAG_MESH_ID,"Mesh ID"},
            { TAG_MESH_LINK_METRIC_REPORT,"Mesh Link Metric Report"},
            { TAG_CONGESTION_NOTIFICATION,"Congestion Notification"},
            { TAG_MESH_PEERING_MGMT,"Mesh Peering Management"},
            { TAG_MESH_CHANNEL_SWITCH,"Mesh Channel Switch Paramemeters"},
            { TAG_MESH_AWAKE_WINDOW,"Mesh Awake Window"},
            { TAG_BEACON_TIMING,"Beacon Timing"},
            { TAG_MCCAOP_SETUP_REQUEST,"MCCAOP Setup Request"},
            { TAG_MCCAOP_SETUP_REPLY,"MCCAOP Setup Reply"},
            { TAG_MCCAOP_ADVERTISEMENT,"MCCAOP Advertisement"},
            { TAG_MCCAOP_TEARDOWN,"MCCAOP Teardown"},
            { TAG_GANN,"Gate Announcement"},
            { TAG_RANN,"Root Announcement"},
            { TAG_EXTENDED_CAPABILITIES,"Extended Capabilities"},
            { TAG_MESH_PREQ,"Mesh Preq"},
            { TAG_MESH_PREP,"Mesh Prep"},
            { TAG_MESH_PERR,"Mesh Perr"},
            { TAG_CISCO_CCX2,"Vendor Specific: Aironet/Cisco Systems, Inc. (CCXv2)"},
            { TAG_PXU,"PXU"},
            { TAG_PXUC,"PXUC"},
            { TAG_AUTH_MESH_PEERING_EXCH,"Authenticated Mesh Peering Exchange "},
            { TAG_MIC,"MIC"},
            { TAG_DESTINATION_URI,"Destination URI"},
            { TAG_U_APSD_COEX,"U-APSD Coexistence"},
            { TAG_WAKEUP_SCHEDULE_AD,"Wake Up Schedule AD"},
            { TAG_EXTENDED_SCHEDULE,"Extended Schedule"},
            { TAG_STA_AVAILABILITY,"STA Availability"},
            { TAG_DMG_TSPEC,"DMG TSPEC"},
            { TAG_NEXT_DMG_ATI,"Next DMG ATI"},
            { TAG_DMG_CAPABILITIES,"DMG Capabilities"},
            { TAG_CISCO_CCX3,"Vendor Specific: Aironet/Cisco Systems, Inc. (CCXv3)"},
            { TAG_DMG_OPERATION,"DMG Operations"},
            { TAG_DMG_BSS_PARAMETER_CHANGE,"DMG BSS Parameter Change"},
            { TAG_DMG_BEAM_REFINEMENT,"DMG Beam Refinement"},
            { TAG_CHANNEL_MEASURMENT_FB,"Channel Measurement Feedback"},
            { TAG_AWAKE_WINDOW,"Awake Window"},
            { TAG_MULTI_BAND, "Multi-band"},
            { TAG_ADDBA_EXT, "ADDBA Extention"},
            { TAG_NEXTPCP_LIST, "Next PCP List"},
            { TAG_PCP_HANDOVER, "PCP Handover"},
            { TAG_DMG_LINK_MARGIN, "DMG Link margin"},
            { TAG_SWITCHING_STREAM, "Switching Stream" },
            { TAG_SESSION_TRANSMISSION, "Session Transmission" },
            { TAG_DYN_TONE_PAIR_REP, "Dynamic Tone Pairing Report" },
            { TAG_CLUSTER_REP, "Cluster Report" },
            { TAG_RELAY_CAPABILITIES, "Relay Capabilities" },
            { TAG_RELAY_TRANSFER_PARAM, "Relay Transfer Param" },
            { TAG_BEAMLINK_MAINTENANCE, "Beamlink Maintenance" },
            { TAG_MULTIPLE_MAC_SUBLAYERS, "Multiple MAC Sublayers" },
            { TAG_U_PID, "U-PID" },
            { TAG_DMG_LINK_ADAPTION_ACK, "DMG Link Adaption Acknowledgment" },
            { TAG_SYMBOL_PROPRIETARY, "Symbol Proprietary" },
            { TAG_MCCAOP_ADVERTISEMENT_OV, "MCCAOP Advertisement Overview" },
            { TAG_QUIET_PERIOD_REQ, "Quiet Period Request" },
            { TAG_QUIET_PERIOD_RES, "Quiet Period Response" },
            { TAG_ECAPC_POLICY, "ECAPC Policy" },
            { TAG_CLUSTER_TIME_OFFSET, "Cluster Time Offset" },
            { TAG_ANTENNA_SECTOR_ID, "Antenna Sector ID Feedback" },
            { TAG_VHT_CAPABILITY, "VHT Capabilities" },
            { TAG_VHT_OPERATION, "VHT Operation" },
            { TAG_EXT_BSS_LOAD, "Extended BSS Load" },
            { TAG_WIDE_BW_CHANNEL_SWITCH, "Wide Bandwith Channel Switch" },
            { TAG_VHT_TX_PWR_ENVELOPE, "VHT Transmit Power Envelope" },
            { TAG_CHANNEL_SWITCH_WRAPPER, "Channel Switch Wrapper" },
            { TAG_OPERATING_MODE_NOTIFICATION, "Operating Mode Notification" },
            { TAG_REDUCED_NEIGHBOR_REPORT, "Reduced Neighbor Report" },
            { TAG_FINE_TIME_MEASUREMENT_PARAM, "Fine Time Measurement Params" },
            { TAG_S1G_OPEN_LOOP_LINK_MARGIN_INDEX, "S1G Open Loop Link Margin Index" },
            { TAG_RPS, "Remote Power Save" },
            { TAG_PAGE_SLICE, "Page Slice" },
            { TAG_AID_REQUEST, "AID Request" },
            { TAG_AID_RESPONSE, "AID Response" },
            { TAG_S1G_SECTOR_OPERATION, "S1G Sector Operation" },
            { TAG_S1G_BEACON_COMPATIBILITY, "S1G Beacon Compatibility" },
            { TAG_SHORT_BEACON_INTERVAL, "Sshort Beacon Interval" },
            { TAG_CHANGE_SEQUENCE, "Change Sequence" },
            { TAG_TWT, "TWT (Target Wakeup time)" },
            { TAG_S1G_CAPABILITIES, "S1G Capabilities" },
            { TAG_SUBCHANNEL_SELECTIVE_TRANSMISSION, "Sub-channel Selective Transmission" },
            { TAG_VENDOR_SPECIFIC_IE, "Vendor Specific" },
            { TAG_AUTHENTICATION_CONTROL, "Authentication Control" },
            { TAG_TSF_TIMER_ACCURACY, "TSF Timer Accuracy" },
            { TAG_S1G_RELAY, "S1G Relay" },
            { TAG_REACHABLE_ADDRESS, "Reachable Address" },
            { TAG_S1G_RELAY_DISCOVERY, "S1G Relay Discovery" },
            { TAG_AID_ANNOUNCEMENT, "AID Announcement" },
            { TAG_PV1_PROBE_RESPONSE_OPTION, "PV1 Probe Response Option" },
            { TAG_EL_OPERATION, "EL Operation" },
            { TAG_S1G_OPERATION, "S1G Operation" },
            { TAG_SST_OPERATION, "SST Operation" },
            { TAG_MAD, "MAD" },
            { TAG_S1G_RELAY_ACTIVATION, "S1G Relay Activation" },
            { TAG_CAG_NUMBER, "CAG Number" },
            { TAG_AP_CSN, "AP-CSN" },
            { TAG_FILS_INDICATION, "FILS Indication" },
            { TAG_DIFF_INITIAL_LINK_SETUP, "Different Initial Link Setup" },
            { TAG_FRAGMENT, "Fragmet (EHT)" },
            { TAG_ELEMENT_ID_EXTENSION, "Element ID Extension" }
        };

        /// <summary>
        /// Keyed by the raw byte of a supported-rate entry; GetSupportedRateDisplayValue appends a
        /// space to the value. Many labels appear both under a key and under that key with the 0x80
        /// bit set, e.g. 0x0c and 0x8C both give '6 (O)', so either form of the byte displays.
        /// </summary>
        private static Dictionary<int, string> SupportedRatesMapping = new Dictionary<int, string>
        {
            {0x02, "1 (B)"},
            {0x04, "2 (B)"},
            {0x0b, "5.5 (B)"},
            {0x0c, "6 (O)"},
            {0x12, "9 (O)"},
            {0x16, "11 (B)"},
            {0x18, "12 (O)"},
            {0x24, "18 (O)"},
            {0x30, "24 (O)"},
            {0x36, "27 (O)"},
            {0x48, "36 (O)"},
            {0x60, "48 (O)"},
            {0x6c, "54 (O)"},
            {0x82, "1(B)"},
            {0x84, "2(B)"},
            {0x8B, "5.5(B)"},
            {0x8C, "6 (O)"},
            {0x92, "9 (O)"},
            {0x96, "11 (B)"},
            {0x98, "12"},
            {0x9A, "13 (O)"},
            {0x9C, "14 (O)"},
            {0xA4, "18 (O)"},
            {0xA7, "20.5 (O)"},
            {0xB0, "24 (O)"},
            {0xB6, "27 (O)"},
            {0xC0, "30 (O)"},
            {0xC8, "36 (O)"},
            {0xCC, "34 (O)"},
            {0xD8, "36 (O)"},
            {0xE0, "48 (O)"},
            {0xE4, "42 (O)"},
            {0xEC, "54 (O)"},
            {0xEE, "49 (O)"},
            {0xF8, "54 (O)"},
            {0xFF, "Basic Rate Set"},
        };

        /// <summary>
        /// Value map of the 2-bit 'Supported Channel Width Set' field in VHTFirstFourBytesMappings,
        /// where a decoded value lies in 0..3.
        /// </summary>
        private static Dictionary<int, string> VHT_CHANNEL_MAPPING = new Dictionary<int, string>
        {
            {0x00, ""},
            {0x01, "80Mhz Channel"},
            {0x02, "160Mhz Channel"},
            {0x03, "80+80Mhx Channel"},
            {0x04, "80+80Mhx Channel"},

        };

        /// <summary>
        /// Read by GetCountryEnvInfo; keys are the raw environment byte.
        /// </summary>
        private static Dictionary<int, string> CountryEnvMapping = new Dictionary<int, string>
        {
            {0x20, "All envorinments"},
            {0x49, "Indoor only"},
            {0x4F, "Outdoor only"},
        };

        /// <summary>
        /// Cipher suite type byte to text; holds the same pairs as RSN_CIPHER_VALUES.
        /// </summary>
        private static Dictionary<int, string> WPACipherValues = new Dictionary<int, string>
        {
            {0x00, "Use group cipher suite"},
            {0x01, "WEP (40-bit)"},
            {0x02, "TKIP"},
            {0x03, "Reserved"},
            {0x04, "AES (CCM)"},
            {0x05, "WEP (104-bit)"},
            {0x06, "Encrypted Media Extenstion (EME)"},
            {0x07, "Broadcast/Multicast Integerity Protocol group cipher suite"}
        };

        /// <summary>
        /// Type byte to text for vendor-specific elements, keyed by the raw type value.
        /// </summary>
        private static Dictionary<int, string> WFAIETypeValues = new Dictionary<int, string>
        {
            {0x01, "WPA"},
            {0x02, "WMM IE"},
            {0x04, "WPS IE"},
            {0x05, "Microsoft IP Configuration"},
            {0x06, "Microsoft Service"},
        };

        /// <summary>
        /// Subtype byte to text for WMM elements.
        /// </summary>
        private static Dictionary<int, string> WMETypeValues = new Dictionary<int, string>
        {
            {0x00, "WMM Information Element"},
            {0x01, "WMM Parameter Element"},
            {0x02, "WMM TSPEC"},
        };

        /// <summary>
        /// Plain labels with no bit widths or value maps, unlike the IEConfigObject lists, so they
        /// cannot be passed to PopulateELUsingConfigList.
        /// </summary>
        private static List<String> HTCapabilitiesInfoFields = new List<String>
        {
           "L-DPC support for HT frames",
           "Channel bandwidth",
           "SM Mode",
           "Mandatory Rx A-MSDU",
           "Short GI for 20Mhz",
           "Short GI for 40Mhz",
           "Tx STBC",
           "HT Delayed Block-ACK",
           "Max A-MSDU length",
           "DSSS/CCK Mode in 40Mhz",
           "Forty MHz Intolerant",
           "L-SIG TXOP Protectoion support",
        };

        /// <summary>
        /// Shared placeholder map for fields whose value is meant to be printed as a number. It
        /// holds only key 0, so any other value misses it and falls back to the numeric formatting
        /// in the decoders.
        /// </summary>
        public static Dictionary<int, string> emptyDictionary = new Dictionary<int, String>
        {
            {0x00, "" },
        };

        /// <summary>
        /// Value map for the 2-bit feedback fields; every 2-bit value from 0 to 3 has an entry.
        /// </summary>
        private static Dictionary<int, string> feedbackDic = new Dictionary<int, String>
        {
            {0x00, "[Value 01] CSI " },
            {0x01, "[Value 01 and 10] Uncompressed Beamforming" },
            {0x02, "[Value 01, 10, 11] Compressed Beamforming" },
            {0x03, "Reserved [Value 11]"}
        };

        /// <summary>
        /// Text for a 1-bit antenna flag; keys 0 and 1 cover both outcomes.
        /// </summary>
        private static Dictionary<int, string> antennaFlagDic = new Dictionary<int, String>
        {
            {0x00, "array is lined" },
            {0x01, "array is not lined" },
        };

        /// <summary>
        /// Two-key maps for 1-bit fields, which decode only to 0 or 1, so both outcomes find text.
        /// The next four dictionaries follow the same pattern.
        /// </summary>
        public static Dictionary<int, string> SupportedUnSupportedDic = new Dictionary<int, string>
        {
            {0x00, "Unsupported"},
            {0x01, "Supported"},
        };

        public static Dictionary<int, string> PresentNotPresentDic = new Dictionary<int, string>
        {
            {0x00, "Not Present"},
            {0x01, "Present"},
        };

        public static Dictionary<int, string> TrueFalseDic = new Dictionary<int, string>
        {
            {0x00, "False"},
            {0x01, "True"},
        };

        public static Dictionary<int, string> AllowedNotAllowed = new Dictionary<int, string>
        {
            {0x00, "Not Allowed"},
            {0x01, "Allowed"},
        };

        public static Dictionary<int, string> RequiredNotRequired = new Dictionary<int, string>
        {
            {0x00, "Not Required"},
            {0x01, "Required"},
        };

        public static Dictionary<int, string> YesAndNoMapping = new Dictionary<int, string>
        {
            {0x00, "No"},
            {0x01, "Yes"},
        };

        /// <summary>
        /// Bit layout decoded in list order from bit 0. The six 1-bit fields sit at bits 0-5 and
        /// Calibration at bits 6-7, followed by the remaining fields. The widths add up to 32, so
        /// the walker needs at least 4 bytes of data.
        /// </summary>
        private static List<IEConfigObject> TxBFValueMappings = new List<IEConfigObject>
        {
            new IEConfigObject("Implicit transmit beamforming in Rx staggered sounding capable time varying MIMO channels",1,PresentNotPresentDic),
            new IEConfigObject("Receive Staggered sounding capable.",1,SupportedUnSupportedDic),
            new IEConfigObject("Transmit Staggered sounding capable.",1,SupportedUnSupportedDic),
            new IEConfigObject("Receive Null data packet (NDP) capable.",1,SupportedUnSupportedDic),
            new IEConfigObject("Transmit NDP capable.",1,SupportedUnSupportedDic),
            new IEConfigObject("Implicit transmit beamforming capable",1,SupportedUnSupportedDic),
            new IEConfigObject("Calibration",2,emptyDictionary),
            new IEConfigObject("Explicit Channel State Information (CSI) transmit beamforming capable",1,SupportedUnSupportedDic),
            new IEConfigObject("Explicit non-compressed steering capable",1,SupportedUnSupportedDic),
            new IEConfigObject("Explicit compressed steering capable",1,SupportedUnSupportedDic),
            new IEConfigObject("Explicit Transmit beamforming CSI feedback",2,feedbackDic),
            new IEConfigObject("Explicit non-Compressed Beamforming feedback capable",2,feedbackDic),
            new IEConfigObject("Explicit Compressed Beamforming feedback capable",2,feedbackDic),
            new IEConfigObject("Minimal grouping",2,emptyDictionary),
            new IEConfigObject("CSI number of Beamformer Antennas Supported",2,emptyDictionary),
            new IEConfigObject("Non-compressed steering number of Beamformer Antennas Supported",2,emptyDictionary),
            new IEConfigObject("Compressed steering number of Beamformer Antennas Supported",2,emptyDictionary),
            new IEConfigObject("CSI max number of rows beamformer supported",2,emptyDictionary),
            new IEConfigObject("Channel estimation capability",2,emptyDictionary),
            new IEConfigObject("Reserved",3,emptyDictionary),
        };


        /// <summary>
        /// Eight 1-bit fields that fill one byte, with 'Antenna selection capable' at bit 0.
        /// </summary>
        private static List<IEConfigObject> ASELValueMappings = new List<IEConfigObject>
        {
            new IEConfigObject("Antenna selection capable",1,SupportedUnSupportedDic),
            new IEConfigObject("Explicit CSI Feedback based transmit ASEL capable",1,SupportedUnSupportedDic),
            new IEConfigObject("Antenna Indices Feedback based transmit ASEL capable",1,SupportedUnSupportedDic),
            new IEConfigObject("Explicit CIS feedback capable",1,SupportedUnSupportedDic),
            new IEConfigObject("Antenna indices feedback capable",1,SupportedUnSupportedDic),
            new IEConfigObject("Rx ASEL",1,SupportedUnSupportedDic),
            new IEConfigObject("Tx sounding PPDUs",1,SupportedUnSupportedDic),
            new IEConfigObject("Reserved",1,emptyDictionary),
        };

        /// <summary>
        /// Cipher suite type to text, read by GetGCESuitTypeValue. Keys run from 0 through 7 with
        /// no gaps, which that method's Count check relies on.
        /// </summary>
        private static Dictionary<int, string> RSN_CIPHER_VALUES = new Dictionary<int, string>
        {
            {0x00, "Use group cipher suite"},
            {0x01, "WEP (40-bit)"},
            {0x02, "TKIP"},
            {0x03, "Reserved"},
            {0x04, "AES (CCM)"},
            {0x05, "WEP (104-bit)"},
            {0x06, "Encrypted Media Extenstion (EME)"},
            {0x07, "Broadcast/Multicast Integerity Protocol group cipher suite"},
        };


        /// <summary>
        /// Key management type to text, read by GetRSNAuthKeyManagementValue; keys run from 0
        /// through 10 with no gaps. SecurityString compares against these exact strings, so
        /// renaming an entry changes the label it produces.
        /// </summary>
        private static Dictionary<int, string> RSN_AUTH_KEY_VALUES = new Dictionary<int, string>
        {
            {0x00, "Reserved"},
            {0x01, "802.1X"},
            {0x02, "PSK"},
            {0x03, "FT using 802.1X"},
            {0x04, "FT using PSK"},
            {0x05, "802.1X SHA-256"},
            {0x06, "PSK SHA-256"},
            {0x07, "TDLS"},
            {0x08, "SAE"},
            {0x09, "Open"},
            {10, "Fast BSS SHA-256"},
        };

        /// <summary>
        /// Has no initializer, so it stays null until something assigns it.
        /// </summary>
        private static List<IEConfigObject> RSNCapabilitiesMapping;

        /// <summary>
        /// Maps a cipher suite type number to its text. The bound check against Count works in
        /// place of a key check only because the keys are 0..Count-1. For example, 4 gives 'AES
        /// (CCM)' and 8 gives 'Unknown'.
        /// </summary>
        public static string GetGCESuitTypeValue(int SuitType)
        {
            if (SuitType < RSN_CIPHER_VALUES.Count)
            {
                return RSN_CIPHER_VALUES[SuitType];
            }
            return "Unknown";
        }

        /// <summary>
        /// Same pattern as GetGCESuitTypeValue over the 11 key management entries: 8 gives 'SAE',
        /// 10 gives 'Fast BSS SHA-256', and 11 or more gives 'Unknown'.
        /// </summary>
        public static string GetRSNAuthKeyManagementValue(int AuthType)
        {
            if (AuthType < RSN_AUTH_KEY_VALUES.Count)
            {
                return RSN_AUTH_KEY_VALUES[AuthType];
            }
            return "Unknown";
        }


        /// <summary>
        /// Builds a short security label from the cipher and key management texts returned by the
        /// two lookups above. The tests run top to bottom and the first match wins. For example,
        /// 'AES (CCM)' with 'PSK SHA-256' matches StartsWith('PSK') and yields 'WPA2', while 'AES
        /// (CCM)' with 'SAE' reaches the generic branch and yields 'AES (CCM) / SAE'.
        /// </summary>
        public static string SecurityString(string CipherString, string AuthenticationString)
        {
            // An empty or null cipher text gives an empty label, whatever the authentication text
            // is.
            if (String.IsNullOrEmpty(CipherString))
                return "";

            string result;
            try
            {
                // The WEP branches never read the authentication text, so a null one causes no
                // exception on these paths.
                if (CipherString == "WEP (40-bit)")
                    result = "WEP 40";

                else if (CipherString == "WEP (104-bit)")
                    result = "WEP 104";

                else if (CipherString == "TKIP" && AuthenticationString.StartsWith("PSK"))
                    result = "WPA";

                else if (CipherString == "TKIP" && AuthenticationString == "802.1X")
                    result = "WPA Enterprise";

                else if (CipherString == "AES (CCM)" && AuthenticationString.StartsWith("PSK"))
                    result = "WPA2";

                else if (CipherString == "AES (CCM)" && AuthenticationString == "802.1X")
                    result = "WPA2 Enterprise";

                else if (CipherString == "AES (CCM)" && AuthenticationString == "FT using PSK")
                    result = "WPA2";

                else if (CipherString == "AES (CCM)" && AuthenticationString == "FT-802.1X")
                    result = "WPA2 Enterprise";
                else if (!String.IsNullOrEmpty(AuthenticationString))
                    result = CipherString + " / " + AuthenticationString;
                else
                    result = CipherString;
            }
            catch
            {
                // Reached when a comparison throws, for example StartsWith on a null
                // AuthenticationString paired with TKIP or AES. Concatenating null adds nothing,
                // so the result is e.g. 'TKIP / '.
                result = CipherString + " / " + AuthenticationString;
            }

            return result;
        }

        /// <summary>
        /// Copies the marshalled layout of a WlanBssEntry into a new byte array. It sizes the
        /// buffer with Marshal.SizeOf, marshals the struct into unmanaged memory from AllocHGlobal,
        /// copies those bytes out and frees the block. The array length is the marshalled size,
        /// which can differ from the managed size of the struct.
        /// </summary>
        public static byte[] WlanBssEntryToBytes(Wlan.WlanBssEntry entry)
        {
            int size = System.Runtime.InteropServices.Marshal.SizeOf(entry);
            byte[] bytes = new byte[size];

            IntPtr ptr = System.Runtime.InteropServices.Marshal.AllocHGlobal(size);
            // The struct is written into the freshly allocated block so Marshal.Copy can read its
            // native layout byte for byte.
            System.Runtime.InteropServices.Marshal.StructureToPtr(entry, ptr, true);
            System.Runtime.InteropServices.Marshal.Copy(ptr, bytes, 0, size);
            // The unmanaged block is released once its bytes are in the managed array; the
            // returned array does not refer to it.
            System.Runtime.InteropServices.Marshal.FreeHGlobal(ptr);

            return bytes;
        }

        /// <summary>
        /// Returns an element ID's display name. An unknown ID yields the number plus ' Reserved',
        /// e.g. 77 gives '77 Reserved'.
        /// </summary>
        public static string GetIEName(int elementID)
        {
            if (InfoElementNamesMapping.ContainsKey(elementID))
            {
                return InfoElementNamesMapping[elementID];
            }
            return elementID + " Reserved";
        }

        /// <summary>
        /// Renders each byte as eight binary digits, most significant first, joined by the
        /// separator. For example, {0x05, 0xA0} gives '00000101 10100000', and an empty array gives
        /// an empty string.
        /// </summary>
        public static string ConvertByteArrayToBinary(byte[] a, string seprator = " ")
        {
            string result = string.Join(seprator, a.Select(x => Convert.ToString(x, 2).PadLeft(8, '0')));
            return result;
        }

        /// <summary>
        /// Unlike the name lookup, a known rate gets a trailing space, e.g. 0x0c gives '6 (O) '. An
        /// unknown byte is printed in decimal, e.g. 0x10 gives '16 Unknown Rate.'.
        /// </summary>
        public static string GetSupportedRateDisplayValue(int elementID)
        {
            if (SupportedRatesMapping.ContainsKey(elementID))
            {
                return SupportedRatesMapping[elementID] + " ";
            }
            return elementID + " Unknown Rate.";
        }

        /// <summary>
        /// A known code gets a trailing space; any other yields 'Unknown environment (N)', with N
        /// in decimal and no trailing space.
        /// </summary>
        public static string GetCountryEnvInfo(int elementID)
        {
            if (CountryEnvMapping.ContainsKey(elementID))
            {
                return CountryEnvMapping[elementID] + " ";
            }
            return "Unknown environment (" + elementID + ")";
        }

        /// <summary>
        /// General form of the lookups above, with a fallback chosen by the caller instead of a
        /// fixed text.
        /// </summary>
        public static string GetValueFromDictionary(int key, Dictionary<int, String> dataDict, String defaultValue)
        {
            if (dataDict.ContainsKey(key))
            {
                return dataDict[key];
            }
            return defaultValue;
        }

        /// <summary>
        /// Decodes one field of 1 to 4 bits from a BitArray, where a higher index is the more
        /// significant bit, and formats it the way PopulateELUsingConfigList does. It neither adds
        /// the element to a parent nor sets Value. The bit picture is drawn from dataAsArray, so
        /// bits should index those same bytes. A BitArray built from a byte array numbers bit 0 as
        /// the low bit of the first byte, which matches GetBitValue.
        /// </summary>
        public static IEElement GetIEElementFromIEConfig(BitArray bits, IEConfigObject config, int bitOffset, byte[] dataAsArray, bool debug = false)
        {
            int bitLength = config.BitLength;
            int intValue = -1;
            string strValue = null;

            if (bitLength == 1)
            {
                // A single bit maps straight to 0 or 1 without going through a string.
                intValue = bits[bitOffset] ? 1 : 0;
            }
            else if (bitLength == 2)
            {
                // Two bits are read highest index first. With bitOffset 3, bits[4] set and bits[3]
                // clear, the string is '10', which converts to 2.
                strValue = (bits[bitOffset + 1] ? "1" : "0") + (bits[bitOffset] ? "1" : "0");
            }
            else if (bitLength == 3)
            {
                strValue = (bits[bitOffset + 2] ? "1" : "0") + (bits[bitOffset + 1] ? "1" : "0") + (bits[bitOffset] ? "1" : "0");
            }
            else if (bitLength == 4)
            {
                strValue = (bits[bitOffset + 3] ? "1" : "0") + (bits[bitOffset + 2] ? "1" : "0") + (bits[bitOffset + 1] ? "1" : "0") + (bits[bitOffset] ? "1" : "0");
            }
            // Only the 2-, 3- and 4-bit branches build a string; the 1-bit branch has already set
            // intValue.
            if (strValue != null)
            {
                intValue = Convert.ToInt32(strValue, 2);
            }
            string paramValue = null;
            if (config.ValuesMapping != null && config.ValuesMapping.ContainsKey(intValue))
            {
                paramValue = config.ValuesMapping[intValue];
            }
            // When the map has no entry, the value prints as two uppercase hex digits, e.g. 10
            // becomes '0x0A'. A value of 1 to 4 bits lies in 0..15, so Convert.ToByte accepts it.
            if (paramValue == null)
            {
                paramValue = String.Format("0x{0:X2}", Convert.ToByte(intValue));
            }
            if (debug)
            {
                // Trace of the decoded forms, written only when the caller passes debug.
                _logger.Debug("StrValue=" + strValue + ", intValue=" + intValue + " paramValue=" + paramValue);
            }

            IEElement currentElement = new IEElement();
            // ConvertByteToTextFormat takes the index of the field's last bit relative to its
            // first, hence BitLength minus 1.
            currentElement.IEName = ConvertByteToTextFormat(dataAsArray, bitOffset, bitLength - 1);
            currentElement.IEDetails = config.Name + ": " + paramValue;
            return currentElement;
        }

        /// <summary>
        /// Left-pads the input to a multiple of 8 digits and converts each 8-digit group to two hex
        /// digits. For example, '101' becomes '00000101' and then '05', and the 9-digit '111100001'
        /// is padded to 16 digits and gives '01E1'. Null or empty input is returned unchanged, and
        /// any character other than 0 or 1 makes Convert.ToByte throw.
        /// </summary>
        public static string BinaryStringToHexString(string binary)
        {
            if (String.IsNullOrEmpty(binary))
                return binary;

            StringBuilder data = new StringBuilder(binary.Length / 8 + 1);
            int remainder = binary.Length % 8;
            if (remainder != 0)
            {
                // Pads to the next multiple of 8, e.g. a length of 9 becomes 16; the leading zeros
                // do not change the value.
                binary = binary.PadLeft(((binary.Length / 8) + 1) * 8, '0');
            }
            for (int i = 0; i < binary.Length; i += 8)
            {
                string temp = binary.Substring(i, 8);
                data.AppendFormat("{0:X2}", Convert.ToByte(temp, 2));
            }
            return data.ToString();
        }

        /// <summary>
        /// Delegates to HexConverter, where the parsing rules are defined.
        /// </summary>
        public static byte[] StringToByteArray(string hex)
        {
            return HexConverter.ToByteArray(hex);
        }

        /// <summary>
        /// Clears bit i, counting from the least significant bit; ClearBit(0xFF, 3) gives 0xF7. For
        /// i in 0..7 only bits inside the byte change, so the result fits Convert.ToByte.
        /// </summary>
        public static byte ClearBit(byte b, int i)
        {
            int bi = Convert.ToInt32(b);
            bi &= ~(1 << i);
            return Convert.ToByte(bi);
        }

        /// <summary>
        /// Bit 0 is the least significant bit, so GetBitValue(0x04, 2) is true. The byte is
        /// promoted to int, so for bitnumber 8 through 31 the shift leaves 0 and the result is
        /// false.
        /// </summary>
        public static bool GetBitValue(byte data, int bitnumber)
        {
            return (((data) >> (bitnumber)) & 0x01) != 0;
        }

        /// <summary>
        /// Counts from the most significant bit instead: bitnumber 0 tests 0x80, so
        /// GetBitValueInReverseOrder(0x80, 0) is true.
        /// </summary>
        public static bool GetBitValueInReverseOrder(byte data, int bitnumber)
        {
            return (((data) >> (7 - bitnumber)) & 0x01) != 0;
        }

        /// <summary>
        /// [How to get bit values in range](https://stackoverflow.com/a/1198584)
        /// </summary>
        /// <param name="k">NumberOfBits</param>
        /// <param name="p">From Position</param>
        public static int ExtractBitValues(int number, int k, int p)
        {
            // p is 1-based: the number is shifted right by p - 1 and masked to its low k bits. For
            // 180 (10110100) with k 3 and p 3, the shift gives 45 (101101) and the mask leaves 5
            // (101).
            return ((1 << k) - 1) & (number >> (p - 1));
        }
        
        /// <summary>
        /// Draws a bit picture of data for the tree. It visits every bit of every byte from offset
        /// 0, the low bit of the first byte, and prepends each character, so the highest bit ends
        /// up leftmost. Bits from startPos through startPos + length inclusive show as 0 or 1 and
        /// all others as '. ', so length is a bit count minus one. For data {0x05} with startPos 0
        /// and length 1, the result is '  . . . .   . . 01'.
        /// </summary>
        public static string ConvertByteToTextFormat(byte[] data, int startPos, int length)
        {
            int noOfBitUsed = data.Length * 8;
            string output = "";
            try
            {
                for (int bitOffset = 0; bitOffset < noOfBitUsed; bitOffset++)
                {
                    // bitOffset 0 is the low bit of data[0] and 8 is the low bit of data[1], the
                    // same numbering PopulateELUsingConfigList uses for its fields.
                    int byteNo = bitOffset / 8;
                    int bitNo = bitOffset % 8;
                    if (bitOffset >= startPos && bitOffset <= startPos + length)
                    {
                        if (GetBitValue(data[byteNo], bitNo))
                        {
                            output = "1" + output;
                        }
                        else
                        {
                            output = "0" + output;
                        }
                    }
                    else
                    {
                        output = ". " + output;
                    }
                    // Adds a two-space gap after each group of four bits, including one in front
                    // of the top nibble of the last byte.
                    if ((bitOffset + 1) % 4 == 0)
                    {
                        output = "  " + output;
                    }
                }
            }
            catch (Exception e)
            {
                // Any exception is logged, and the text built so far is returned instead of an
                // exception.
                _logger.Error(e);
            }

            return output;
        }

        /// <summary>
        /// Field widths 1, 2, 1, 1 and 3 fill exactly one byte.
        /// </summary>
        private static List<IEConfigObject> HTInfoSubset1ValueMappings = new List<IEConfigObject>
        {
            new IEConfigObject("Primary Channel",1,emptyDictionary),
            new IEConfigObject("Secondary Channel Offset",2,emptyDictionary),
            new IEConfigObject("STA Channel Width",1,emptyDictionary),
            new IEConfigObject("RIFS mode",1,AllowedNotAllowed),
            new IEConfigObject("Reserved",3,emptyDictionary),
        };

        /// <summary>
        /// Widths sum to 15 bits. The 7-bit field is wider than 4 bits, so
        /// PopulateELUsingConfigList decodes it through its bit-picture path rather than bit by
        /// bit.
        /// </summary>
        private static List<IEConfigObject> HTInfoSubset2ValueMappings = new List<IEConfigObject>
        {
            new IEConfigObject("HT Protection",2,emptyDictionary),
            new IEConfigObject("Nongreenfield HT STAs Present",1,PresentNotPresentDic),
            new IEConfigObject("OBSS non-HT STAs Present",1,PresentNotPresentDic),
            new IEConfigObject("Channel Center Frequency Segment 2",7,emptyDictionary),
            new IEConfigObject("Reserved",4,emptyDictionary),
        };

        /// <summary>
        /// Eight 1-bit fields and one 8-bit field, 16 bits in all.
        /// </summary>
        private static List<IEConfigObject> HTInfoSubset3ValueMappings = new List<IEConfigObject>
        {
            new IEConfigObject("Dual Beacon",1,PresentNotPresentDic),
            new IEConfigObject("Dual CTS Protection",1,RequiredNotRequired),
            new IEConfigObject("STBC Beacon",1,PresentNotPresentDic),
            new IEConfigObject("L-SIG TXOP Protection Support Condition",1,emptyDictionary),
            new IEConfigObject("PCO Active",1,emptyDictionary),
            new IEConfigObject("PCO Phase",1,emptyDictionary),
            new IEConfigObject("LSIG TXOP Full Support",1,AllowedNotAllowed),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Reserved",8,emptyDictionary),
        };

        /// <summary>
        /// Each ExtendedCapability list describes one byte, except Byte89 and Byte10, which
        /// describe two. Every list's widths sum to 8 or 16, so each must be given a byte array
        /// that starts at its own byte for the field offsets to line up.
        /// </summary>
        private static List<IEConfigObject> ExtendedCapability_Byte1 = new List<IEConfigObject>
        {
            new IEConfigObject("20/40 BSS Coexistence Management",1,SupportedUnSupportedDic),
            new IEConfigObject("On-demand beacon",1,SupportedUnSupportedDic),
            new IEConfigObject("Extended Channel Switch Supported",1,SupportedUnSupportedDic),
            new IEConfigObject("WAVE indicator",1,SupportedUnSupportedDic),
            new IEConfigObject("PSMP capability",1,SupportedUnSupportedDic),
            new IEConfigObject("Service Interval Granularity",1,SupportedUnSupportedDic),
            new IEConfigObject("Spectrum Management",1,SupportedUnSupportedDic),
            new IEConfigObject("Fine Timing Measurement Initiator",1,SupportedUnSupportedDic),
        };

        private static List<IEConfigObject> ExtendedCapability_Byte2 = new List<IEConfigObject>
        {
            new IEConfigObject("Bit0",1,emptyDictionary),
            new IEConfigObject("Triggered Target Wakeup Announcement",1,emptyDictionary),
            new IEConfigObject("Schedule PMF Action Frame",1,emptyDictionary),
            new IEConfigObject("Fine Timing Measurement Responder",1,SupportedUnSupportedDic),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Protected DMG Capable",1,emptyDictionary),
        };

        private static List<IEConfigObject> ExtendedCapability_Byte3 = new List<IEConfigObject>
        {
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Base ",1,emptyDictionary),
            new IEConfigObject("GCR (groupcast with retties) ",1,emptyDictionary),
            new IEConfigObject("Unprotected TXOP Negotiation ",1,emptyDictionary),
            new IEConfigObject("LDPC coding capability for VHT PPDUs ",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
        };

        private static List<IEConfigObject> ExtendedCapability_Byte4 = new List<IEConfigObject>
        {
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("TDLS wider bandwidth",1,emptyDictionary),
            new IEConfigObject("Operating Mode Notification",1,emptyDictionary),
            new IEConfigObject("Max Number of MSDUs in A-MSDU",2,emptyDictionary),
            new IEConfigObject("Channel Schedule Management",1,emptyDictionary),
            new IEConfigObject("Geodatabase Inband Enabling Signal",1,emptyDictionary),
        };


        /// <summary>
        /// Widths 1, 1, 1, 2, 2 and 1 still sum to 8 bits.
        /// </summary>
        private static List<IEConfigObject> ExtendedCapability_Byte5 = new List<IEConfigObject>
        {
            new IEConfigObject("Twu",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("S1G_Long_T / S1g Capability Support of Long Twt Responses",1,emptyDictionary),
            new IEConfigObject("Reserved",2,emptyDictionary),
            new IEConfigObject("Reserved",2,emptyDictionary),
            new IEConfigObject("Capability Indication",1,emptyDictionary),
        };


        private static List<IEConfigObject> ExtendedCapability_Byte6 = new List<IEConfigObject>
        {
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Capability Indication",1,emptyDictionary),
            new IEConfigObject("DRS",1,emptyDictionary),
            new IEConfigObject("Capability Indication",1,emptyDictionary),
            new IEConfigObject("S1G_Long_T / S1g Capability Support of Long Twt Responses",1,emptyDictionary),
            new IEConfigObject("Reserved",3,emptyDictionary),
        };

        private static List<IEConfigObject> ExtendedCapability_Byte7 = new List<IEConfigObject>
        {
            new IEConfigObject("S1G_Long_T / S1g Capability Support of Long Twt Responses",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("SP Capable STA",1,emptyDictionary),
            new IEConfigObject("TWU",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Capability Indication",1,emptyDictionary),
        };

        private static List<IEConfigObject> ExtendedCapability_Byte8 = new List<IEConfigObject>
        {
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("SSPN Interface",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Event Capability",1,emptyDictionary),
            new IEConfigObject("Diagnostics Capability",1,emptyDictionary),
            new IEConfigObject("Multicast Diagnostics Capability",1,emptyDictionary),
            new IEConfigObject("Location Tracking Capability",1,emptyDictionary),
        };

        /// <summary>
        /// Sixteen 1-bit fields spanning two bytes. From bit 8 on, the walker computes byte number
        /// 1 and reads from the second byte of data.
        /// </summary>
        private static List<IEConfigObject> ExtendedCapability_Byte89 = new List<IEConfigObject>
        {
            new IEConfigObject("FMS Capability",1,emptyDictionary),
            new IEConfigObject("Proxy ARP Service",1,emptyDictionary),
            new IEConfigObject("Collocated Interference Reporting",1,emptyDictionary),
            new IEConfigObject("Civix Location",1,emptyDictionary),
            new IEConfigObject("Geospatial Location",1,emptyDictionary),
            new IEConfigObject("TFS",1,emptyDictionary),
            new IEConfigObject("WNM-Sleep Mode",1,emptyDictionary),
            new IEConfigObject("TIM ",1,emptyDictionary),
            new IEConfigObject("BSS Transition",1,emptyDictionary),
            new IEConfigObject("QoS Traffic Capability",1,emptyDictionary),
            new IEConfigObject("AC Station Count",1,emptyDictionary),
            new IEConfigObject("Multiple BSSID",1,emptyDictionary),
            new IEConfigObject("Timing Measurement",1,emptyDictionary),
            new IEConfigObject("Channel Usage",1,emptyDictionary),
            new IEConfigObject("SSID List",1,emptyDictionary),
            new IEConfigObject("DMS",1,emptyDictionary),   
        };

        /// <summary>
        /// Also sixteen 1-bit fields over two bytes, 'UTC TSF Offset' at bit 0.
        /// </summary>
        private static List<IEConfigObject> ExtendedCapability_Byte10 = new List<IEConfigObject>
        {

            new IEConfigObject("UTC TSF Offset",1,emptyDictionary),
            new IEConfigObject("TDLS Peer U-APSD Buffer STA support",1,emptyDictionary),
            new IEConfigObject("TDLS Peer PSM support",1,emptyDictionary),
            new IEConfigObject("TDLS Channel switching",1,emptyDictionary),
            new IEConfigObject("Interworking",1,emptyDictionary),
            new IEConfigObject("QoS Map",1,emptyDictionary),
            new IEConfigObject("BRQoS Reduced support",1,emptyDictionary),
            new IEConfigObject("Advertisement Protocol",1,emptyDictionary),
            new IEConfigObject("Expedited Bandwidth Request",1,emptyDictionary),
            new IEConfigObject("QoS Management",1,emptyDictionary),
            new IEConfigObject("TDLS",1,emptyDictionary),
            new IEConfigObject("Direct MCS",1,emptyDictionary),
            new IEConfigObject("Channel Schedule Management",1,emptyDictionary),
            new IEConfigObject("Geodatabse Inband Enabling Signal",1,emptyDictionary),
            new IEConfigObject("Network Channel Control",1,emptyDictionary),
            new IEConfigObject("White Space Map",1,emptyDictionary),    
        };

        /// <summary>
        /// Keys 0..3 cover every value of the 2-bit ACI field.
        /// </summary>
        public static Dictionary<int, string> WMEACSMappings = new Dictionary<int, string>
        {
            {0x00, "Best Effort"},
            {0x01, "Background"},
            {0x02, "Video"},
            {0x03, "Voice"},
        };


        /// <summary>
        /// One byte, with AIFSN in bits 0-3, ACM in bit 4, ACI in bits 5-6 and the reserved bit in
        /// bit 7. For 0x23, AIFSN reads '0011' = 3, which has no map entry and so shows as a
        /// number. ACM is 0, shown as 'No', and ACI reads '01' = 1, shown as 'Background'.
        /// </summary>
        private static List<IEConfigObject> ACIAIFSNValueMappings = new List<IEConfigObject>
        {
            new IEConfigObject("AIFSN",4,emptyDictionary),
            new IEConfigObject("ACM",1,YesAndNoMapping),
            new IEConfigObject("ACI",2,WMEACSMappings),
            new IEConfigObject("Reserved",1,YesAndNoMapping),
        };

        /// <summary>
        /// Widths sum to 32 bits, so the data needs 4 bytes. Fields sit at consecutive offsets,
        /// e.g. Rx STBC at bits 8-10 and 'MU Beamformer Capable' at bit 19.
        /// </summary>
        public static List<IEConfigObject> VHTFirstFourBytesMappings = new List<IEConfigObject>
        {
            new IEConfigObject("Maximum MPDU Length",2,emptyDictionary),
            new IEConfigObject("Supported Channel Width Set",2,VHT_CHANNEL_MAPPING),
            new IEConfigObject("Rx LDPC",1,SupportedUnSupportedDic),
            new IEConfigObject("Short GI - 80Mhz",1,SupportedUnSupportedDic),

            new IEConfigObject("Short GI - 160Mhz",1,SupportedUnSupportedDic),
            new IEConfigObject("Tx STBC",1,SupportedUnSupportedDic),
            new IEConfigObject("Rx STBC",3,emptyDictionary),

            new IEConfigObject("SU Beamformer cpapable",1,SupportedUnSupportedDic),
            new IEConfigObject("SU Beamformee cpapable",1,SupportedUnSupportedDic),
            new IEConfigObject("Compressed Steering num beamformer ant supported",3,emptyDictionary),

            new IEConfigObject("Number of sounding demensions",3,emptyDictionary),
            new IEConfigObject("MU Beamformer Capable",1,SupportedUnSupportedDic),
            new IEConfigObject("MU Beamformee Capable",1,SupportedUnSupportedDic),
            new IEConfigObject("VHT TXPO PS",1,SupportedUnSupportedDic),
            new IEConfigObject("+HTC-VHT Capable",1,SupportedUnSupportedDic),
            new IEConfigObject("Max Ampdu length exponent",3,emptyDictionary),
            new IEConfigObject("VHT Max-MPDU Length",2,emptyDictionary),

            new IEConfigObject("Rx Ant Pattern Cons",1,SupportedUnSupportedDic),
            new IEConfigObject("Tx Ant Pattern Cons",1,SupportedUnSupportedDic),
            new IEConfigObject("Reserved",2,emptyDictionary),
        };
        
        /// <summary>
        /// Keys 0..3 give text for every 2-bit value, so no MCS stream field falls back to a
        /// number.
        /// </summary>
        private static Dictionary<int, string> VHT_SUPPORTED_MCS_FLAGS = new Dictionary<int, string>
        {
            {0,"0-7 VHT-MCS Not Supported"},
            {1,"0-8 VHT-MCS Not Supported"},
            {2,"0-9 VHT-MCS Not Supported"},
            {3,"unsupported for this Nss"},
        };

        /// <summary>
        /// Eight 2-bit stream fields make the 16-bit MCS map.
        /// </summary>
        private static List<IEConfigObject> VHT_MCS_SET_RX = new List<IEConfigObject>
        {
            new IEConfigObject("1 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("2 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("3 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("4 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("5 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("6 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("7 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("8 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
        };

        /// <summary>
        /// Same 16-bit layout as the receive set, applied to the transmit MCS map.
        /// </summary>
        private static List<IEConfigObject> VHT_MCS_SET_TX = new List<IEConfigObject>
        {
            new IEConfigObject("1 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("2 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("3 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("4 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("5 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("6 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("7 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
            new IEConfigObject("8 Spatial Stream Supported",2,VHT_SUPPORTED_MCS_FLAGS),
        };

        /// <summary>
        /// One 1-bit field followed by seven 2-bit fields, 15 bits in all.
        /// </summary>
        private static List<IEConfigObject> VHT_OPERATIONS_BASIC_MCS_SET = new List<IEConfigObject>
        {
            new IEConfigObject("Not used (ignore)",1,emptyDictionary),
            new IEConfigObject("VHT-HT-MCS-0-7",2,emptyDictionary),
            new IEConfigObject("VHT-HT-MCS-0-8",2,emptyDictionary),
            new IEConfigObject("VHT-HT-MCS-0-9",2,emptyDictionary),
            new IEConfigObject("unsupported for this Nss",2,emptyDictionary),
            new IEConfigObject("HT-MCS-0-8",2,emptyDictionary),
            new IEConfigObject("HT-MCS-0-9",2,emptyDictionary),
            new IEConfigObject("HT-MCS-0-10",2,emptyDictionary),
        };


        /// <summary>
        /// Three whole-byte fields, 24 bits in all. Each is wider than 4 bits, so
        /// PopulateELUsingConfigList reads it through its bit-picture path, and a byte of 0x24
        /// decodes to 36.
        /// </summary>
        public static List<IEConfigObject> ExtChannelSwitchAnnouncement = new List<IEConfigObject>
        {
            new IEConfigObject("New Regulatory Class",8,emptyDictionary),
            new IEConfigObject("New Channel Number",8,emptyDictionary),
            new IEConfigObject("Channel Switch Count",8,emptyDictionary),
        };

        #region Fixed_Params Capabilities

        /// <summary>
        /// Value map for the 1-bit CF-Pollable and CF-Poll Request fields in the capability layout
        /// below.
        /// </summary>
        private static Dictionary<int, string> Fixed_STA_CF_Pollable = new Dictionary<int, string>
        {
            {0x00, "Not Pollable"},
            {0x01, "Pollable"},
        };

        /// <summary>
        /// Covers every 2-bit value from 0 to 3.
        /// </summary>
        private static Dictionary<int, string> Fixed_AP_CF_Pollable = new Dictionary<int, string>
        {
            {0x00, "No point Coordinator at AP"},
            {0x01, "Point Coordinator at AP for reception only (beacon only)"},
            {0x02, "Point Coordinator at AP for transmission only (no data)"},
            {0x03, "Point Coordinator at AP for reception and transission."},
        };

        /// <summary>
        /// Eight 1-bit flags that fill one byte, with ESS at bit 0 and Privacy at bit 4.
        /// </summary>
        private static List<IEConfigObject> FixedParamCapabilityConfig_SecondByte = new List<IEConfigObject>
        {
            new IEConfigObject("ESS",1,emptyDictionary),
            new IEConfigObject("IBSS",1,emptyDictionary),
            new IEConfigObject("CF-Pollable",1,Fixed_STA_CF_Pollable),
            new IEConfigObject("CF-Poll Request",1,Fixed_STA_CF_Pollable),
            new IEConfigObject("Privacy",1,emptyDictionary),
            new IEConfigObject("Short Preamble",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
            new IEConfigObject("Reserved",1,emptyDictionary),
        };

        #endregion


        /// <summary>
        /// Walks configs in order over data, giving each field the next BitLength bits counted from
        /// bit 0, the low bit of data[0]. Each value is decoded, mapped through the field's
        /// ValuesMapping or formatted as a number, and stored in the config's LastValue. Unless
        /// DoNotShowInTree is set, it is also added as a child of parentElm, named with a bit
        /// picture. The config objects in this class's static lists are shared by every call, so
        /// LastValue holds the value from the latest call that used that list.
        /// </summary>
        public static void PopulateELUsingConfigList(byte[] data, List<IEConfigObject> configs, IEElement parentElm)
        {
            int currentBitOffset = 0;
            foreach (IEConfigObject config in configs)
            {
                int bitOffset = currentBitOffset;
                int noOfBits = config.BitLength;
                int intValue = -1;
                int currentByteNo = bitOffset / 8;
                String strValue = null;
                // This read sits outside the try, so data must contain the byte of every field's
                // first bit. A config list that runs past the end of data throws
                // IndexOutOfRangeException to the caller.
                byte currentByte = data[currentByteNo];
                try
                {
                    // Position of the field's first bit within its byte, with 0 for the low bit.
                    int innerBitOffset = currentBitOffset - currentByteNo * 8;
                    byte currentb = data[currentByteNo];
                    // A field of 1 to 4 bits is read from the single byte that holds its first
                    // bit, with the higher bit placed first in the binary string.
                    if (noOfBits == 1)
                    {
                        intValue = GetBitValue(currentb, innerBitOffset) ? 1 : 0;
                    }
                    else if (noOfBits == 2)
                    {
                        strValue =
                            (GetBitValue(currentb, innerBitOffset + 1) ? "1" : "0") +
                            (GetBitValue(currentb, innerBitOffset) ? "1" : "0");
                    }
                    else if (noOfBits == 3)
                    {
                        strValue =
                            (GetBitValue(currentb, innerBitOffset + 2) ? "1" : "0") +
                            (GetBitValue(currentb, innerBitOffset + 1) ? "1" : "0") +
                            (GetBitValue(currentb, innerBitOffset) ? "1" : "0");
                    }
                    else if (noOfBits == 4)
                    {
                        strValue =
                         (GetBitValue(currentb, innerBitOffset + 3) ? "1" : "0") +
                         (GetBitValue(currentb, innerBitOffset + 2) ? "1" : "0") +
                            (GetBitValue(currentb, innerBitOffset + 1) ? "1" : "0") +
                            (GetBitValue(currentb, innerBitOffset) ? "1" : "0");
                    }
                    else
                    {
                        // Wider fields go through the bit picture: removing spaces and dots leaves
                        // only the field's digits, highest first. For an 8-bit field over the byte
                        // 0x2A this leaves '00101010', which parses to 42. The extra left padding
                        // adds only leading zeros and does not change the value.
                        String dataFirst = ConvertByteToTextFormat(data, bitOffset, noOfBits - 1);
                        if (!String.IsNullOrEmpty(dataFirst))
                        {
                            dataFirst = dataFirst.Trim().Replace(" ", "").Replace(".", "");
                            int remainder = dataFirst.Length % 8;
                            dataFirst = dataFirst.PadLeft(dataFirst.Length + remainder, '0');
                            strValue = dataFirst;
                        }
                    }
                }
                catch (Exception e)
                {
                    // A failure is logged at debug level and leaves this field undecoded; the walk
                    // goes on to the next field.
                    _logger.Debug("PopulateELUsingConfigList - " + e.Message);
                }
                // Convert.ToInt32 accepts up to 32 binary digits. intValue stays -1 only when no
                // digits were produced.
                if (!string.IsNullOrEmpty(strValue))
                {
                    intValue = Convert.ToInt32(strValue, 2);
                }
                String paramValue = null;
                // A hit in the value map takes precedence over any number formatting. Most maps
                // here cover only some values; emptyDictionary, for one, holds only key 0.
                if (config.ValuesMapping != null && config.ValuesMapping.ContainsKey(intValue))
                {
                    paramValue = config.ValuesMapping[intValue];
                }

                if (paramValue == null)
                {
                    // Number formatting when the map has no entry. OutputFormat 'int' prints
                    // decimal; otherwise a decoded value prints as lowercase hex with no padding,
                    // e.g. 10 gives '0xa'. The last branch runs only when decoding produced
                    // nothing, and rebuilds a decimal value from the raw bits.
                    if ("int".Equals(config.OutputFormat) && !string.IsNullOrEmpty(strValue))
                    {
                        // A decoded intValue is printed in decimal; the byte conversion of
                        // strValue is reached only when intValue is -1.
                        paramValue = (intValue != -1 ? intValue : Convert.ToByte(strValue, 2)) + "";
                    }
                    else if (intValue != -1)
                    {
                        paramValue = "0x" + Convert.ToString(intValue, 16);
                    }
                    else
                    {
                        String temp = "";
                        for (int bitIndex = 0; bitIndex < noOfBits; bitIndex++)
                        {
                            temp += GetBitValue(data[currentByteNo], bitOffset + bitIndex) ? "1" : "0";
                        }
                        paramValue = Convert.ToUInt32(temp, 2) + "";
                    }
                }
                // A hidden field still sets LastValue and advances the offset, so the fields after
                // it keep their positions.
                if (!config.DoNotShowInTree)
                {
                    IEElement element = new IEElement();
                    element.IEName = ConvertByteToTextFormat(data, bitOffset, noOfBits - 1);
                    element.IEDetails = config.Name + ": " + paramValue;
                    element.Value = paramValue;
                    // ShortDisplayName falls back to the full Name when no ShortName is set.
                    element.ShortDisplayName = string.IsNullOrEmpty(config.ShortName) ? config.Name : config.ShortName;
                    parentElm.ChildElements.Add(element);
                }

                // -1 is stored when nothing was decoded for this field.
                config.LastValue = intValue;
                // The next field starts immediately after this one, even across a byte boundary.
                currentBitOffset += noOfBits;
            }
        }

        /// <summary>
        /// Decodes the SSID bytes as ASCII, where bytes above 0x7F become '?', and trims NUL
        /// characters from both ends. The result goes into a child node, parentElm's details and
        /// settings.SSID. An empty result, e.g. from zero-length data or bytes that are all NUL, is
        /// replaced by '[Hidden]'.
        /// </summary>
        public static void PopulateSSID(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
            string ssidValue = "[Hidden]";
            IEElement ssid;
            try
            {
                ssidValue = (Encoding.ASCII.GetString(data));
                // Trim removes NUL characters only at the two ends; a NUL inside the name stays.
                ssidValue = ssidValue.Trim('\0');
            }
            catch (Exception e)
            {
                // A decoding failure, such as null data, is logged and leaves the '[Hidden]'
                // default in place.
                _logger.Error("Can't get SSID: " + e.Message);
            }

            ssid = new IEElement();
            // The substitution happens before any output is set, so the child node, parentElm and
            // settings all receive the same text.
            if (string.IsNullOrEmpty(ssidValue))
            {
                ssidValue = "[Hidden]";
            }
            ssid.IEName = "SSID";
            ssid.IEDetails = ssidValue;
            parentElm.IEDetails = "SSID: " + ssidValue;
            parentElm.ChildElements.Add(ssid);
            settings.SSID = ssidValue;
        }
    }
}
