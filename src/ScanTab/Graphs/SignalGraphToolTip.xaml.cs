/*
 * Provides the chart tooltip that LiveCharts fills in on hover by setting Data. The setter pulls
 * the access point out of the hovered series. It then raises change notifications, so the XAML
 * bindings refresh both the hovered values and the network details.
 */
using LiveCharts;
using System.Windows;
using System.Windows.Controls;

namespace WiFiScanner.ScanTab.Graphs
{
    /// <summary>
    /// Interaction logic for SignalGraphToolTip.xaml
    /// </summary>
    public partial class SignalGraphToolTip : UserControl, LiveCharts.Wpf.IChartTooltip, System.ComponentModel.INotifyPropertyChanged
    {
        private LiveCharts.Wpf.TooltipData _data;

        public WirelessAPInfo APData { get; set; }

        public SignalGraphToolTip()
        {
            InitializeComponent();
            // Binding to the control itself lets the XAML reach Data and APData directly.
            DataContext = this;
        }

        public LiveCharts.Wpf.TooltipData Data
        {
            get => _data;
            set
            {
                _data = value;

                // Determine whether we're getting a WFS bar or line series coming in:
                if (_data.SenderSeries.GetType().Equals(new WFSColumnSeries().GetType()))
                    APData = ((WFSColumnSeries)_data.SenderSeries).Network;
                else
                    APData = ((WFSLineSeries)_data.SenderSeries).Network;

                OnPropertyChanged("Data");
                // APData's own setter raises no notification, so this call is what makes the bound
                // access point details update.
                OnPropertyChanged("APData");
            }
        }
        public TooltipSelectionMode? SelectionMode { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
