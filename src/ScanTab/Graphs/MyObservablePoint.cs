/*
 * Chart point with x/y values that also carries a WirelessAPInfo record.
 */
using LiveChartsCore.Defaults;

namespace WiFiScanner.ScanTab.Graphs
{
    public class MyObservablePoint : ObservablePoint
    {
        public MyObservablePoint(double? x, double? y) : base(x, y) { }

        public WirelessAPInfo network { get; set; }
    }
}
