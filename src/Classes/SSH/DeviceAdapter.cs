using WiFiScanner.Classes.Base;

namespace WiFiScanner.Classes.SSH
{
    public class DeviceAdapter
    {

        string AdapterName { get; set; }
        string State { get; set; }
        string MACAddress { get; set; }
    }
}
