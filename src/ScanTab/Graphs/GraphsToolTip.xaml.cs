/*
 * Shows the hovered line's access point in a LiveCharts tooltip. Setting Data reads the network
 * off the sender series, formats its channel width, then raises change events so the XAML, bound
 * to this control, refreshes.
 */
using LiveCharts;
using LiveCharts.Defaults;
using LiveCharts.Wpf;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace WiFiScanner.ScanTab.Graphs
{
    /// <summary>
    /// Interaction logic for GraphsToolTip.xaml
    /// </summary>
    public partial class GraphsToolTip : UserControl, IChartTooltip, INotifyPropertyChanged
    {
        #region Properties
        private TooltipData _data;

        public WirelessAPInfo APData
        {
            get;
            set;
        }

        public string ChannelWidth
        {
            get;
            set;
        }
        #endregion

        public GraphsToolTip()
        {
            InitializeComponent();
            DataContext = this;
        }

        public TooltipData Data
        {
            get { return _data; }
            set
            {
                _data = value;
                // The cast requires the hovered series to be a WFSLineSeries; any other series
                // type throws InvalidCastException.
                APData = ((WFSLineSeries)_data.SenderSeries).Network;
                // A width of 40 becomes "40 MHz".
                ChannelWidth = APData.ChannelWidth + " MHz";
                OnPropertyChanged("Data");
                // APData and ChannelWidth are plain auto-properties, so these events are what make
                // bindings pick up the new values.
                OnPropertyChanged("APData");
                OnPropertyChanged("ChannelWidth");
            }
        }

        public TooltipSelectionMode? SelectionMode { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
