/*
 * Field layouts of the Reduced Neighbor Report element (tag 201) that PopulateRNRInfo decodes
 * with PopulateELUsingConfigList: the 2-byte TBTT Information Field Header and the 1-byte BSS
 * Parameters of each TBTT Information field.
 */
using System.Collections.Generic;

namespace WiFiScanner.Classes.wlan
{
    /// <summary>
    /// Shared element field layouts.
    /// </summary>
    public static class IEConstants
    {
        /// <summary>
        /// TBTT Information Field Header, lowest bit first. The last entry must stay the TBTT
        /// Information Length: PopulateRNRInfo reads the length from the last decoded child, as a
        /// decimal number.
        /// </summary>
        public static List<IEConfigObject> TagRNR_TBTTInfoFieldMappings = new List<IEConfigObject>
        {
            new IEConfigObject("TBTT Information Field Type", 2, null) { OutputFormat = "int" },
            new IEConfigObject("Filtered Neighbor AP", 1, IEUtils.YesAndNoMapping),
            new IEConfigObject("Reserved", 1, null),
            new IEConfigObject("TBTT Information Count", 4, null) { OutputFormat = "int" },
            new IEConfigObject("TBTT Information Length", 8, null) { OutputFormat = "int" },
        };

        /// <summary>
        /// BSS Parameters subfield of a TBTT Information field, lowest bit first.
        /// </summary>
        public static List<IEConfigObject> TagRNR_TBTTBSSParametersMappings = new List<IEConfigObject>
        {
            new IEConfigObject("OCT Recommended", 1, IEUtils.YesAndNoMapping),
            new IEConfigObject("Same SSID", 1, IEUtils.YesAndNoMapping),
            new IEConfigObject("Multiple BSSID", 1, IEUtils.YesAndNoMapping),
            new IEConfigObject("Transmitted BSSID", 1, IEUtils.YesAndNoMapping),
            new IEConfigObject("Member Of ESS With 2.4/5 GHz Co-Located AP", 1, IEUtils.YesAndNoMapping),
            new IEConfigObject("Unsolicited Probe Responses Active", 1, IEUtils.YesAndNoMapping),
            new IEConfigObject("Co-Located AP", 1, IEUtils.YesAndNoMapping),
            new IEConfigObject("Reserved", 1, null),
        };
    }
}
