using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using WiFiScanner.Classes.Database.entity;

namespace WiFiScanner.Tests.Scan
{
    /// <summary>
    /// Beacon information elements of two access points, and the adapter file the wlanapi.dll
    /// stand-in serves them from.
    /// </summary>
    internal static class ScanTestData
    {
        /// <summary>
        /// 2.4 GHz, channel 6, 20 MHz, HT (short GI 20, 2 streams, non-HT mixed protection),
        /// RSN CCMP/PSK, then WPS and WMM vendor elements in that order.
        /// </summary>
        public const string HomeNetIEs =
            "0007486f6d654e6574010882848b960c1218240301060504000100000706555320010b1e2a01002d1aad0117ffff0000000000000000" +
            "0000000000000000000000000030140100000fac040100000fac040100000fac020c003d160600030000000000000000000000000000" +
            "0000000000dd0e0050f204104a0001101044000102dd180050f2020101800003a4000027a4000042435e0062322f00";

        /// <summary>
        /// 5 GHz, channel 36, HT40 above, VHT 80 MHz (centre 42), HE capabilities and operation,
        /// RSN CCMP/SAE with management frame protection required.
        /// </summary>
        public const string OfficeIEs =
            "00064f666669636501088c129824b048606c03012407065553202404172d1a6e0017ffff000000000000000000000000000000000000" +
            "00000030140100000fac040100000fac040100000fac08c0003d1624050000000000000000000000000000000000000000bf0cb17180" +
            "33faff0000faff0000c005012a00fcffff1d230501089a4010046048881f43811c110800fafffaff791cc7711cc771ff072400000001" +
            "fcff";

        public static byte[] Bytes(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        /// <summary>
        /// Writes the adapter file (one connected interface, HomeNet connected) and points the
        /// stand-in at it.
        /// </summary>
        public static void UseAdapterFile(string folder)
        {
            string path = Path.Combine(folder, "adapter.txt");
            File.WriteAllLines(path, new[]
            {
                "interface\t{6b7c2a10-3d4e-4f50-8a61-72839405a6b7}\t1\tStand-in Wireless Adapter",
                "bss\t00:14:6c:11:22:33\tHomeNet\t-52\t2437000\t0431\t100\t7\t4\t1\t" + HomeNetIEs,
                "bss\t00:00:0c:44:55:66\tOffice\t-67\t5180000\t1111\t100\t9\t4\t0\t" + OfficeIEs,
            });
            Environment.SetEnvironmentVariable("WFS_WLAN_FILE", path);
        }

        /// <summary>
        /// What the scan reaches besides the adapter: the suggestions download goes to loopback
        /// (nothing listens there), the vendor table is loaded, and the BSSID-note cache, which the
        /// program fills from the EF database a second after first use, starts empty.
        /// </summary>
        public static void PrepareScanHosts()
        {
            typeof(AlertsInfoDBHelper).GetField("SUGGESTIONS_JSON_URL", BindingFlags.NonPublic | BindingFlags.Static)
                .SetValue(null, "http://127.0.0.1:9/suggestions.json?v=");
            // The vendor table is read in the background; the program creates it when the scan
            // tab loads, well before the first scan.
            OUIManager vendors = OUIManager.GetSharedOUIManager();
            for (int i = 0; i < 100 && vendors.GetVendorName("00:00:0c:00:00:01") == "Unknown"; i++)
            {
                System.Threading.Thread.Sleep(50);
            }
            BSSIDNoteHelper notes = BSSIDNoteHelper.Instance;
            FieldInfo cache = typeof(BSSIDNoteHelper).GetField("BSSIDNotesCache", BindingFlags.NonPublic | BindingFlags.Instance);
            if (cache.GetValue(notes) == null)
            {
                cache.SetValue(notes, new Dictionary<string, string>());
            }
        }
    }
}
