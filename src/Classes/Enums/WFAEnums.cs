/*
 * Type bytes of the Wi-Fi Alliance / Microsoft vendor elements under OUI 00:50:F2, and the WMM
 * subtypes, as the vendor element decoder compares them.
 */
namespace WiFiScanner.Classes.Enums
{
    /// <summary>
    /// OUI type byte of a 00:50:F2 vendor element.
    /// </summary>
    public enum WFAIEType
    {
        WPA = 1,
        WMM_WME = 2,
        WPAWPS = 4
    }

    /// <summary>
    /// Subtype byte of a WMM/WME vendor element.
    /// </summary>
    public enum WMEType
    {
        Information_Element = 0,
        Parameter_Element = 1,
        TSPEC_Element = 2
    }
}
