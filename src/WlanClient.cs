/*
 * A client session of the Native Wi-Fi API: opens a handle, lists the wireless interfaces, and
 * per interface starts scans, reads the BSS list (with each BSS's raw information elements), the
 * available-network list and the current connection. Scan completion and connection changes
 * arrive as notifications: getDoneScanning reports the first, WlanConnectionNotification the
 * second.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.NetworkInformation;
using System.Runtime.InteropServices;
using log4net;

namespace WiFiScanner
{
    /// <summary>
    /// One open session of the Native Wi-Fi API; closeHandle ends it.
    /// </summary>
    public class WlanClient
    {
        /// <summary>
        /// Logger for failures that are only reported, not thrown; InterfaceName uses it when the
        /// network interfaces cannot be listed.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(typeof(WlanClient));

        /// <summary>
        /// Native session handle from WlanOpenHandle; closeHandle sets it back to IntPtr.Zero,
        /// which is how a second close is recognised.
        /// </summary>
        private IntPtr clientHandle;
        private uint negotiatedVersion;
        /// <summary>
        /// The callback delegate is kept in a field so it stays reachable while the API may still
        /// call it; a delegate referenced only from native code can be garbage collected.
        /// </summary>
        private readonly Wlan.WlanNotificationCallbackDelegate wlanNotificationCallback;
        /// <summary>
        /// Interface objects by GUID, filled by Interfaces and read by OnWlanNotification. Both
        /// take a lock on it because the notification callback can run on a thread other than the
        /// caller's.
        /// </summary>
        private readonly Dictionary<Guid, WlanInterface> ifaces = new Dictionary<Guid, WlanInterface>();
        /// <summary>
        /// Written by the notification callback and read by getDoneScanning, so it is volatile to
        /// make the callback's write visible to the polling thread.
        /// </summary>
        private volatile bool doneScanning;

        /// <summary>
        /// One wireless interface of the session.
        /// </summary>
        public class WlanInterface
        {
            /// <summary>
            /// Gives the interface the session handle and access to the shared doneScanning flag.
            /// </summary>
            private readonly WlanClient client;
            /// <summary>
            /// A snapshot from the last WlanEnumInterfaces; UpdateInfo replaces it each time
            /// Interfaces is read again.
            /// </summary>
            private Wlan.WlanInterfaceInfo info;

            /// <summary>
            /// Handler of connection notifications of this interface.
            /// </summary>
            public delegate void WlanConnectionNotificationEventHandler(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData);

            /// <summary>
            /// Raised when the interface connects, disconnects or fails to connect.
            /// </summary>
            public event WlanConnectionNotificationEventHandler WlanConnectionNotification;

            /// <summary>
            /// Only the Interfaces property creates these, one per GUID.
            /// </summary>
            internal WlanInterface(WlanClient client, Wlan.WlanInterfaceInfo info)
            {
                this.client = client;
                this.info = info;
            }

            internal void UpdateInfo(Wlan.WlanInterfaceInfo newInfo)
            {
                info = newInfo;
            }

            /// <summary>
            /// Called from OnWlanNotification, so subscribers run on the notification thread, not
            /// the UI thread.
            /// </summary>
            internal void OnWlanConnection(Wlan.WlanNotificationData notifyData, Wlan.WlanConnectionNotificationData connNotifyData)
            {
                WlanConnectionNotification?.Invoke(notifyData, connNotifyData);
            }

            /// <summary>
            /// The interface's GUID.
            /// </summary>
            public Guid InterfaceGuid
            {
                get { return info.interfaceGuid; }
            }

            /// <summary>
            /// The adapter's description, e.g. the driver's product name.
            /// </summary>
            public string InterfaceDescription
            {
                get { return info.interfaceDescription; }
            }

            /// <summary>
            /// The connection name the system shows for the interface (e.g. "Wi-Fi"); the
            /// description when no network interface has the interface's GUID.
            /// </summary>
            public string InterfaceName
            {
                get
                {
                    // "B" formats the GUID with braces, e.g. "{01234567-89ab-...}", the form
                    // compared against NetworkInterface.Id below; the comparison ignores case so
                    // hex letter case cannot prevent a match.
                    string id = info.interfaceGuid.ToString("B");
                    try
                    {
                        foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            if (string.Equals(nic.Id, id, StringComparison.OrdinalIgnoreCase))
                            {
                                return nic.Name;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // A failure here is only logged, and the name falls back to the
                        // description like an unmatched GUID.
                        logger.Debug("WlanInterface: can't list network interfaces - " + e.Message);
                    }
                    return info.interfaceDescription;
                }
            }

            /// <summary>
            /// The interface's current state.
            /// </summary>
            public Wlan.WlanInterfaceState InterfaceState
            {
                get
                {
                    // GetInterfaceValue throws before any buffer exists, so the finally block only
                    // runs for a buffer the API allocated.
                    IntPtr valuePtr = GetInterfaceValue(Wlan.WlanIntfOpcode.InterfaceState);
                    try
                    {
                        // The value is a 32-bit state read from the start of the buffer and cast
                        // to the enum.
                        return (Wlan.WlanInterfaceState)Marshal.ReadInt32(valuePtr);
                    }
                    finally
                    {
                        Wlan.WlanFreeMemory(valuePtr);
                    }
                }
            }

            /// <summary>
            /// The current connection; throws when the interface is not connected.
            /// </summary>
            public Wlan.WlanConnectionAttributes CurrentConnection
            {
                get
                {
                    IntPtr valuePtr = GetInterfaceValue(Wlan.WlanIntfOpcode.CurrentConnection);
                    try
                    {
                        // PtrToStructure copies the data into a managed struct, so freeing the
                        // native buffer afterwards leaves the returned value intact.
                        return (Wlan.WlanConnectionAttributes)Marshal.PtrToStructure(valuePtr, typeof(Wlan.WlanConnectionAttributes));
                    }
                    finally
                    {
                        Wlan.WlanFreeMemory(valuePtr);
                    }
                }
            }

            /// <summary>
            /// Asks the adapter to scan; completion is reported by WlanClient.getDoneScanning.
            /// </summary>
            public void Scan()
            {
                // The flag is cleared before WlanScan so that a completion notification arriving
                // right after the call still sets it for this scan.
                client.doneScanning = false;
                Guid guid = info.interfaceGuid;
                Wlan.ThrowIfError(Wlan.WlanScan(client.clientHandle, ref guid, IntPtr.Zero, IntPtr.Zero, IntPtr.Zero));
            }

            /// <summary>
            /// Every BSS the adapter knows, each with its raw information elements.
            /// </summary>
            public Wlan.WFSWlanBssSettings[] GetNetworkBssList()
            {
                Guid guid = info.interfaceGuid;
                IntPtr listPtr;
                Wlan.ThrowIfError(Wlan.WlanGetNetworkBssList(client.clientHandle, ref guid, IntPtr.Zero, Wlan.Dot11BssType.Any, false, IntPtr.Zero, out listPtr));
                try
                {
                    // For the BSS list the header holds the total size first and the entry count
                    // second.
                    Wlan.WlanListHeader header = (Wlan.WlanListHeader)Marshal.PtrToStructure(listPtr, typeof(Wlan.WlanListHeader));
                    int entrySize = Marshal.SizeOf(typeof(Wlan.WlanBssEntry));
                    // Entries follow the 8-byte header at a fixed stride; with 360-byte entries,
                    // entry 2 starts at listPtr + 8 + 720.
                    long firstEntry = listPtr.ToInt64() + Marshal.SizeOf(typeof(Wlan.WlanListHeader));
                    Wlan.WFSWlanBssSettings[] entries = new Wlan.WFSWlanBssSettings[header.second];
                    for (int i = 0; i < entries.Length; i++)
                    {
                        IntPtr entryPtr = new IntPtr(firstEntry + (long)i * entrySize);
                        Wlan.WlanBssEntry entry = (Wlan.WlanBssEntry)Marshal.PtrToStructure(entryPtr, typeof(Wlan.WlanBssEntry));
                        // An entry with ieSize 0 gets an empty array, never null.
                        byte[] ies = new byte[entry.ieSize];
                        if (ies.Length > 0)
                        {
                            // ieOffset counts from the start of this entry, not from the start of
                            // the list.
                            Marshal.Copy(new IntPtr(entryPtr.ToInt64() + entry.ieOffset), ies, 0, ies.Length);
                        }
                        entries[i].BaseEntry = entry;
                        entries[i].IEs = ies;
                    }
                    return entries;
                }
                finally
                {
                    // Freed only after every entry and its elements have been copied into managed
                    // memory.
                    Wlan.WlanFreeMemory(listPtr);
                }
            }

            /// <summary>
            /// The networks (one per SSID) the adapter sees, with their default security.
            /// </summary>
            public Wlan.WlanAvailableNetwork[] GetAvailableNetworkList(Wlan.WlanGetAvailableNetworkFlags flags)
            {
                Guid guid = info.interfaceGuid;
                IntPtr listPtr;
                Wlan.ThrowIfError(Wlan.WlanGetAvailableNetworkList(client.clientHandle, ref guid, flags, IntPtr.Zero, out listPtr));
                try
                {
                    Wlan.WlanListHeader header = (Wlan.WlanListHeader)Marshal.PtrToStructure(listPtr, typeof(Wlan.WlanListHeader));
                    int entrySize = Marshal.SizeOf(typeof(Wlan.WlanAvailableNetwork));
                    long firstEntry = listPtr.ToInt64() + Marshal.SizeOf(typeof(Wlan.WlanListHeader));
                    // For the available-network list the count is the first header field; the
                    // second is an index.
                    Wlan.WlanAvailableNetwork[] networks = new Wlan.WlanAvailableNetwork[header.first];
                    for (int i = 0; i < networks.Length; i++)
                    {
                        // With 628-byte entries, network 1 starts at listPtr + 8 + 628.
                        networks[i] = (Wlan.WlanAvailableNetwork)Marshal.PtrToStructure(new IntPtr(firstEntry + (long)i * entrySize), typeof(Wlan.WlanAvailableNetwork));
                    }
                    return networks;
                }
                finally
                {
                    Wlan.WlanFreeMemory(listPtr);
                }
            }

            /// <summary>
            /// The caller owns the returned buffer and must release it with WlanFreeMemory; the
            /// size and value type the API reports are not used.
            /// </summary>
            private IntPtr GetInterfaceValue(Wlan.WlanIntfOpcode opCode)
            {
                Guid guid = info.interfaceGuid;
                int dataSize;
                IntPtr valuePtr;
                Wlan.WlanOpcodeValueType valueType;
                Wlan.ThrowIfError(Wlan.WlanQueryInterface(client.clientHandle, ref guid, opCode, IntPtr.Zero, out dataSize, out valuePtr, out valueType));
                return valuePtr;
            }
        }

        /// <summary>
        /// Opens a session and registers for its notifications.
        /// </summary>
        public WlanClient()
        {
            // A failed open throws here, before any handle exists to close.
            Wlan.ThrowIfError(Wlan.WlanOpenHandle(Wlan.WLAN_CLIENT_VERSION_VISTA, IntPtr.Zero, out negotiatedVersion, out clientHandle));
            try
            {
                Wlan.WlanNotificationSource prevSource;
                // The delegate is stored in the field before it is passed to the API.
                wlanNotificationCallback = new Wlan.WlanNotificationCallbackDelegate(OnWlanNotification);
                // Registers for every notification source; OnWlanNotification filters them.
                Wlan.ThrowIfError(Wlan.WlanRegisterNotification(clientHandle, Wlan.WlanNotificationSource.All, false, wlanNotificationCallback, IntPtr.Zero, IntPtr.Zero, out prevSource));
            }
            catch
            {
                // Closes the opened handle when registration fails, then rethrows the original
                // exception.
                closeHandle();
                throw;
            }
        }

        /// <summary>
        /// The session's wireless interfaces; an interface keeps its object (and its event
        /// subscribers) across calls.
        /// </summary>
        public WlanInterface[] Interfaces
        {
            get
            {
                IntPtr listPtr;
                Wlan.ThrowIfError(Wlan.WlanEnumInterfaces(clientHandle, IntPtr.Zero, out listPtr));
                try
                {
                    // For the interface list the count is the first header field.
                    Wlan.WlanListHeader header = (Wlan.WlanListHeader)Marshal.PtrToStructure(listPtr, typeof(Wlan.WlanListHeader));
                    int entrySize = Marshal.SizeOf(typeof(Wlan.WlanInterfaceInfo));
                    long firstEntry = listPtr.ToInt64() + Marshal.SizeOf(typeof(Wlan.WlanListHeader));
                    List<WlanInterface> current = new List<WlanInterface>();
                    lock (ifaces)
                    {
                        // An interface seen before keeps its object and only gets fresh info, so
                        // handlers attached to WlanConnectionNotification remain subscribed.
                        for (int i = 0; i < header.first; i++)
                        {
                            Wlan.WlanInterfaceInfo info = (Wlan.WlanInterfaceInfo)Marshal.PtrToStructure(new IntPtr(firstEntry + (long)i * entrySize), typeof(Wlan.WlanInterfaceInfo));
                            WlanInterface wlanIface;
                            if (ifaces.TryGetValue(info.interfaceGuid, out wlanIface))
                            {
                                wlanIface.UpdateInfo(info);
                            }
                            else
                            {
                                wlanIface = new WlanInterface(this, info);
                                ifaces[info.interfaceGuid] = wlanIface;
                            }
                            current.Add(wlanIface);
                        }
                        // The GUIDs to drop are collected with ToList first, because removing keys
                        // while enumerating the dictionary would throw. Example: ifaces {A, B} and
                        // current {A} remove B.
                        foreach (Guid gone in ifaces.Keys.Except(current.Select(x => x.InterfaceGuid)).ToList())
                        {
                            ifaces.Remove(gone);
                        }
                    }
                    // Returned in the order the API listed the interfaces.
                    return current.ToArray();
                }
                finally
                {
                    Wlan.WlanFreeMemory(listPtr);
                }
            }
        }

        /// <summary>
        /// True once a scan started by WlanInterface.Scan has completed or failed.
        /// </summary>
        public bool getDoneScanning()
        {
            // Stays false after Scan until a ScanComplete or ScanFail notification arrives.
            return doneScanning;
        }

        /// <summary>
        /// Ends the session; later calls do nothing.
        /// </summary>
        public void closeHandle()
        {
            // A second call finds IntPtr.Zero and does nothing.
            if (clientHandle != IntPtr.Zero)
            {
                Wlan.WlanCloseHandle(clientHandle, IntPtr.Zero);
                clientHandle = IntPtr.Zero;
            }
        }

        private void OnWlanNotification(ref Wlan.WlanNotificationData notifyData, IntPtr context)
        {
            // Only auto configuration module notifications are handled; all other sources are
            // ignored.
            if (notifyData.notificationSource != Wlan.WlanNotificationSource.ACM)
            {
                return;
            }
            switch ((Wlan.WlanNotificationCodeAcm)notifyData.notificationCode)
            {
                case Wlan.WlanNotificationCodeAcm.ScanComplete:
                case Wlan.WlanNotificationCodeAcm.ScanFail:
                    // A failed scan also counts as done, so code polling getDoneScanning stops
                    // waiting after a failure too.
                    doneScanning = true;
                    break;
                case Wlan.WlanNotificationCodeAcm.ConnectionStart:
                case Wlan.WlanNotificationCodeAcm.ConnectionComplete:
                case Wlan.WlanNotificationCodeAcm.ConnectionAttemptFail:
                case Wlan.WlanNotificationCodeAcm.Disconnecting:
                case Wlan.WlanNotificationCodeAcm.Disconnected:
                    WlanInterface wlanIface;
                    // The lock covers only the lookup; the event is raised outside it, so handlers
                    // never run while holding ifaces.
                    lock (ifaces)
                    {
                        ifaces.TryGetValue(notifyData.interfaceGuid, out wlanIface);
                    }
                    // Notifications for interfaces not yet listed by Interfaces are dropped, as
                    // are those whose data is too small for the struct; so nothing is raised
                    // before Interfaces has been read once.
                    if (wlanIface != null && notifyData.dataPtr != IntPtr.Zero
                        && notifyData.dataSize >= Marshal.SizeOf(typeof(Wlan.WlanConnectionNotificationData)))
                    {
                        // Copies only the fixed part of the notification data; the profile XML
                        // that follows it is not read.
                        Wlan.WlanConnectionNotificationData connNotifyData = (Wlan.WlanConnectionNotificationData)Marshal.PtrToStructure(notifyData.dataPtr, typeof(Wlan.WlanConnectionNotificationData));
                        wlanIface.OnWlanConnection(notifyData, connNotifyData);
                    }
                    break;
            }
        }
    }
}
