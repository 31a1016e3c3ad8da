/*
 * A WPF line series that also holds its network and visual element.
 */
using LiveCharts.Wpf;

namespace WiFiScanner.ScanTab.Graphs
{
    public class WFSLineSeries : LineSeries
    {
        public WirelessAPInfo Network { get; set; }

        public VisualElement VisualElement { get; set; }
    }
}
