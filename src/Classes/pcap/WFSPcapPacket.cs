using PcapngUtils.Common;

namespace WiFiScanner.Classes.pcap
{
    /// <summary>
    /// One captured frame received from a remote capture device, parsed by PcapImporter like a
    /// packet read from a file.
    /// </summary>
    public class WFSPcapPacket : IPacket
    {
        /// <summary>Capture time, whole seconds since the Unix epoch.</summary>
        public ulong Seconds { get; set; }
        /// <summary>Microseconds past Seconds.</summary>
        public ulong Microseconds { get; set; }
        /// <summary>The frame bytes: radiotap header, 802.11 frame and FCS.</summary>
        public byte[] Data { get; set; }
    }
}
