/*
 * Holds one network adapter's name, state and MAC address as plain settable text.
 */
using WiFiScanner.Classes.Base;

namespace WiFiScanner.Classes.SSH
{
    public class DeviceAdapter
    {

        public string AdapterName { get; set; }
        public string State { get; set; }
        public string MACAddress { get; set; }
    }
}
