/*
 * Accepts Atheros vendor data and leaves the element and settings unchanged.
 */
namespace WiFiScanner.Classes.wlan
{
    class IEAtherosVendorElm
    {
        public static void PopulateVendorData(IEElement parentElm, byte[] data, TypeNSettings settings)
        {
        }
    }
}
