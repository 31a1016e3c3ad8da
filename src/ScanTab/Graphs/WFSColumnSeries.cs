/*
 * Column series that also carries the access point and signal value it shows.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System.Windows;
using System.Windows.Media.Animation;

namespace WiFiScanner.ScanTab.Graphs
{
    public class WFSColumnSeries : ColumnSeries
    {
        public WirelessAPInfo Network { get; set; }
        public int Signal { get; set; }
    }
}
