namespace WiFiScanner.Classes.wlan
{
    internal class IERSNVendorElm
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(IECISCOVendorElm));

        public static void PopulateRSNElement(IEElement parentElm, byte[] data, TypeNSettings settings, int ouiType)
        {
            int idx = 0;
            // Reads the first byte as a type code and leaves idx at 1; an empty data array throws
            // IndexOutOfRangeException here.
            var type = data[idx++];
            // Only 0x01, 0x04, 0x06, 0x08, 0x09, 0x0a and 0x0e pass; for example, 0x02 takes the
            // early return.
            if ((type != 0x01) && (type != 0x04) && (type != 0x06) 
                && (type != 0x08) && (type != 0x0a) && (type != 0x09) && (type != 0x0e))
            { 
                return;
            }
        }
    }
}
