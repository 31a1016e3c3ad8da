/*
 * Tooltip of the speed graph. LiveCharts sets Data on hover; the hovered point's index is the
 * index of its result in SpeedTestViewModel.SpeedTestResults, which the series maps back.
 */
using LiveCharts;
using System.Windows.Controls;

namespace WiFiScanner.ScanTab.SpeedTestView
{
    /// <summary>
    /// Interaction logic for SpeedGraphToolTip.xaml
    /// </summary>
    public partial class SpeedGraphToolTip : UserControl, LiveCharts.Wpf.IChartTooltip, System.ComponentModel.INotifyPropertyChanged
    {
        private LiveCharts.Wpf.TooltipData _data;

        /// <summary>The result of the hovered point, or null.</summary>
        public SpeedTestResultData Result { get; set; }

        public SpeedGraphToolTip()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>Hovered points, set by the chart; also picks Result.</summary>
        public LiveCharts.Wpf.TooltipData Data
        {
            get => _data;
            set
            {
                _data = value;
                SpeedTestLineSeries series = _data?.SenderSeries as SpeedTestLineSeries;
                Result = null;
                if (series != null && _data.Points != null && _data.Points.Count > 0)
                {
                    Result = series.GetSpeedTestResultAtIndex(_data.Points[0].ChartPoint.Key);
                }
                OnPropertyChanged("Data");
                OnPropertyChanged("Result");
            }
        }

        /// <summary>Selection mode asked by the chart.</summary>
        public TooltipSelectionMode? SelectionMode { get; set; }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
    }
}
