/*
 * An observable chart value that also carries the wireless network it was measured for.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;

namespace WiFiScanner.ScanTab.Graphs
{
    public class MyObservableValue : ObservableValue
    {
        public MyObservableValue(double? value) : base(value)
        {
        }

        public WirelessAPInfo Network { get; set; }
    }
}
