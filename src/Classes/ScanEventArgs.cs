/*
 * Scan source kinds, NIC or Linux, and the events an SSH scan device reports.
 */
namespace WiFiScanner.Classes
{
    public enum ScanDeviceType
    {
        NIC,
        Linux
    }


    public enum ScanEvent
    {
        SSHDevice_Connected,
        SSHDevice_Disconnected,
        SSHDevice_ScanCompleted,
        SSHDevice_PacketReceived
    }
}
