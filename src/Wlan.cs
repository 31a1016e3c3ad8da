/*
 * The program's wrapper over the Windows Native Wi-Fi API (wlanapi.dll): the functions, structs
 * and enums the scanner uses. Struct layouts follow wlanapi.h (sequential, natural alignment,
 * WCHAR strings as UTF-16), so the marshalled sizes are the native ones: WLAN_BSS_ENTRY 360 bytes,
 * WLAN_AVAILABLE_NETWORK 628, WLAN_CONNECTION_ATTRIBUTES 604. WlanClient (WlanClient.cs) uses
 * them.
 */
using System;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;

namespace WiFiScanner
{
    /// <summary>
    /// Native Wi-Fi API declarations.
    /// </summary>
    public static class Wlan
    {
        /// <summary>
        /// Client version 2 (Windows Vista and later).
        /// </summary>
        public const uint WLAN_CLIENT_VERSION_VISTA = 2;

        private const int ERROR_SUCCESS = 0;

        #region enums

        /// <summary>
        /// WLAN_INTERFACE_STATE.
        /// </summary>
        public enum WlanInterfaceState
        {
            NotReady = 0,
            Connected = 1,
            AdHocNetworkFormed = 2,
            Disconnecting = 3,
            Disconnected = 4,
            Associating = 5,
            Discovering = 6,
            Authenticating = 7
        }

        /// <summary>
        /// Flags of WlanGetAvailableNetworkList.
        /// </summary>
        [Flags]
        public enum WlanGetAvailableNetworkFlags
        {
            IncludeAllAdhocProfiles = 0x00000001,
            IncludeAllManualHiddenProfiles = 0x00000002
        }

        /// <summary>
        /// Sources of notifications (WLAN_NOTIFICATION_SOURCE_*).
        /// </summary>
        [Flags]
        public enum WlanNotificationSource
        {
            None = 0,
            All = 0X0000FFFF,
            ACM = 0X00000008,
            MSM = 0X00000010,
            Security = 0X00000020,
            IHV = 0X00000040
        }

        /// <summary>
        /// Notification codes of the auto configuration module (WLAN_NOTIFICATION_ACM).
        /// </summary>
        public enum WlanNotificationCodeAcm
        {
            ScanComplete = 7,
            ScanFail = 8,
            ConnectionStart = 9,
            ConnectionComplete = 10,
            ConnectionAttemptFail = 11,
            Disconnecting = 20,
            Disconnected = 21
        }

        /// <summary>
        /// DOT11_BSS_TYPE.
        /// </summary>
        public enum Dot11BssType
        {
            Infrastructure = 1,
            Independent = 2,
            Any = 3
        }

        /// <summary>
        /// DOT11_PHY_TYPE.
        /// </summary>
        public enum Dot11PhyType : uint
        {
            Unknown = 0,
            FHSS = 1,
            DSSS = 2,
            IrBaseband = 3,
            OFDM = 4,
            HRDSSS = 5,
            ERP = 6,
            HT = 7,
            VHT = 8,
            DMG = 9,
            HE = 10,
            EHT = 11,
            IHV_Start = 0x80000000,
            IHV_End = 0xffffffff
        }

        /// <summary>
        /// DOT11_AUTH_ALGORITHM. The scan grid shows the name up to its first underscore.
        /// </summary>
        public enum Dot11AuthAlgorithm : uint
        {
            Open = 1,
            SharedKey = 2,
            WPA = 3,
            WPA_PSK = 4,
            WPA_None = 5,
            RSNA = 6,
            RSNA_PSK = 7,
            WPA3 = 8,
            WPA3_SAE = 9,
            OWE = 10,
            WPA3_ENT = 11,
            IHV_Start = 0x80000000,
            IHV_End = 0xffffffff
        }

        /// <summary>
        /// DOT11_CIPHER_ALGORITHM.
        /// </summary>
        public enum Dot11CipherAlgorithm : uint
        {
            None = 0x00,
            WEP40 = 0x01,
            TKIP = 0x02,
            CCMP = 0x04,
            WEP104 = 0x05,
            BIP = 0x06,
            GCMP = 0x08,
            GCMP_256 = 0x09,
            CCMP_256 = 0x0a,
            UseGroup = 0x100,
            WEP = 0x101,
            IHV_Start = 0x80000000,
            IHV_End = 0xffffffff
        }

        /// <summary>
        /// WLAN_CONNECTION_MODE.
        /// </summary>
        public enum WlanConnectionMode
        {
            Profile = 0,
            TemporaryProfile,
            DiscoverySecure,
            DiscoveryUnsecure,
            Auto,
            Invalid
        }

        /// <summary>
        /// WLAN_INTF_OPCODE values the wrapper queries.
        /// </summary>
        public enum WlanIntfOpcode
        {
            InterfaceState = 6,
            CurrentConnection = 7
        }

        /// <summary>
        /// WLAN_OPCODE_VALUE_TYPE.
        /// </summary>
        public enum WlanOpcodeValueType
        {
            QueryOnly = 0,
            SetByGroupPolicy = 1,
            SetByUser = 2,
            Invalid = 3
        }

        #endregion

        #region structs

        /// <summary>
        /// DOT11_SSID: a length and up to 32 bytes.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct Dot11Ssid
        {
            public uint SSIDLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 32)]
            public byte[] SSID;
        }

        /// <summary>
        /// WLAN_RATE_SET.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanRateSet
        {
            public uint rateSetLength;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 126)]
            public ushort[] rateSet;
        }

        /// <summary>
        /// WLAN_BSS_ENTRY: one BSS the adapter has seen; its IEs follow at ieOffset from the entry.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanBssEntry
        {
            public Dot11Ssid dot11Ssid;
            public uint phyId;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            public byte[] dot11Bssid;
            public Dot11BssType dot11BssType;
            public Dot11PhyType dot11BssPhyType;
            /// <summary>
            /// Signal in dBm.
            /// </summary>
            public int rssi;
            public uint linkQuality;
            [MarshalAs(UnmanagedType.U1)]
            public bool inRegDomain;
            /// <summary>
            /// Beacon interval in time units (1024 microseconds).
            /// </summary>
            public ushort BeaconPeriod;
            public ulong timestamp;
            public ulong hostTimestamp;
            public ushort capabilityInformation;
            /// <summary>
            /// Channel centre frequency in kHz.
            /// </summary>
            public uint chCenterFrequency;
            public WlanRateSet wlanRateSet;
            public uint ieOffset;
            public uint ieSize;
        }

        /// <summary>
        /// One BSS entry with its raw information elements.
        /// </summary>
        public struct WFSWlanBssSettings
        {
            public WlanBssEntry BaseEntry;
            public byte[] IEs;
        }

        /// <summary>
        /// WLAN_AVAILABLE_NETWORK: one network (SSID) with its default security.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanAvailableNetwork
        {
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            public uint numberOfBssids;
            public bool networkConnectable;
            public uint wlanNotConnectableReason;
            private uint numberOfPhyTypes;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 8)]
            private Dot11PhyType[] dot11PhyTypes;
            public bool morePhyTypes;
            /// <summary>
            /// Signal quality 0 to 100.
            /// </summary>
            public uint wlanSignalQuality;
            public bool securityEnabled;
            public Dot11AuthAlgorithm dot11DefaultAuthAlgorithm;
            public Dot11CipherAlgorithm dot11DefaultCipherAlgorithm;
            public uint flags;
            private uint reserved;
        }

        /// <summary>
        /// WLAN_ASSOCIATION_ATTRIBUTES.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanAssociationAttributes
        {
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            [MarshalAs(UnmanagedType.ByValArray, SizeConst = 6)]
            private byte[] _dot11Bssid;
            public Dot11PhyType dot11PhyType;
            public uint dot11PhyIndex;
            /// <summary>
            /// Signal quality 0 to 100.
            /// </summary>
            public uint wlanSignalQuality;
            public uint rxRate;
            public uint txRate;

            /// <summary>
            /// The associated BSSID.
            /// </summary>
            public PhysicalAddress Dot11Bssid
            {
                get { return new PhysicalAddress(_dot11Bssid); }
            }
        }

        /// <summary>
        /// WLAN_SECURITY_ATTRIBUTES.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanSecurityAttributes
        {
            public bool securityEnabled;
            public bool oneXEnabled;
            public Dot11AuthAlgorithm dot11AuthAlgorithm;
            public Dot11CipherAlgorithm dot11CipherAlgorithm;
        }

        /// <summary>
        /// WLAN_CONNECTION_ATTRIBUTES: the current connection of an interface.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionAttributes
        {
            public WlanInterfaceState isState;
            public WlanConnectionMode wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public WlanAssociationAttributes wlanAssociationAttributes;
            public WlanSecurityAttributes wlanSecurityAttributes;
        }

        /// <summary>
        /// WLAN_NOTIFICATION_DATA.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct WlanNotificationData
        {
            public WlanNotificationSource notificationSource;
            public int notificationCode;
            public Guid interfaceGuid;
            public int dataSize;
            public IntPtr dataPtr;
        }

        /// <summary>
        /// WLAN_CONNECTION_NOTIFICATION_DATA (without the trailing profile XML).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanConnectionNotificationData
        {
            public WlanConnectionMode wlanConnectionMode;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string profileName;
            public Dot11Ssid dot11Ssid;
            public Dot11BssType dot11BssType;
            public bool securityEnabled;
            public int wlanReasonCode;
            public int flags;
        }

        /// <summary>
        /// Header of WLAN_INTERFACE_INFO_LIST, WLAN_AVAILABLE_NETWORK_LIST (count, index) and
        /// WLAN_BSS_LIST (total size, count).
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct WlanListHeader
        {
            public uint first;
            public uint second;
        }

        /// <summary>
        /// WLAN_INTERFACE_INFO.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
        public struct WlanInterfaceInfo
        {
            public Guid interfaceGuid;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 256)]
            public string interfaceDescription;
            public WlanInterfaceState isState;
        }

        #endregion

        #region functions

        /// <summary>
        /// Called by the API for each registered notification.
        /// </summary>
        public delegate void WlanNotificationCallbackDelegate(ref WlanNotificationData notificationData, IntPtr context);

        [DllImport("wlanapi.dll")]
        public static extern int WlanOpenHandle(uint clientVersion, IntPtr pReserved, out uint negotiatedVersion, out IntPtr clientHandle);

        [DllImport("wlanapi.dll")]
        public static extern int WlanCloseHandle(IntPtr clientHandle, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanEnumInterfaces(IntPtr clientHandle, IntPtr pReserved, out IntPtr ppInterfaceList);

        [DllImport("wlanapi.dll")]
        public static extern void WlanFreeMemory(IntPtr pMemory);

        [DllImport("wlanapi.dll")]
        public static extern int WlanScan(IntPtr clientHandle, [In] ref Guid interfaceGuid, IntPtr pDot11Ssid, IntPtr pIeData, IntPtr pReserved);

        [DllImport("wlanapi.dll")]
        public static extern int WlanGetNetworkBssList(IntPtr clientHandle, [In] ref Guid interfaceGuid, IntPtr dot11SsidInt, Dot11BssType dot11BssType, bool securityEnabled, IntPtr reservedPtr, out IntPtr wlanBssList);

        [DllImport("wlanapi.dll")]
        public static extern int WlanGetAvailableNetworkList(IntPtr clientHandle, [In] ref Guid interfaceGuid, WlanGetAvailableNetworkFlags flags, IntPtr reservedPtr, out IntPtr availableNetworkListPtr);

        [DllImport("wlanapi.dll")]
        public static extern int WlanQueryInterface(IntPtr clientHandle, [In] ref Guid interfaceGuid, WlanIntfOpcode opCode, IntPtr pReserved, out int dataSize, out IntPtr ppData, out WlanOpcodeValueType wlanOpcodeValueType);

        [DllImport("wlanapi.dll")]
        public static extern int WlanRegisterNotification(IntPtr clientHandle, WlanNotificationSource notifSource, bool ignoreDuplicate, WlanNotificationCallbackDelegate funcCallback, IntPtr callbackContext, IntPtr reserved, out WlanNotificationSource prevNotifSource);

        /// <summary>
        /// Throws a Win32Exception for a failing API result.
        /// </summary>
        public static void ThrowIfError(int win32ErrorCode)
        {
            if (win32ErrorCode != ERROR_SUCCESS)
            {
                throw new Win32Exception(win32ErrorCode);
            }
        }

        #endregion
    }
}
