// Stand-in for the LiveCharts core types (namespaces LiveCharts and LiveCharts.Defaults) of the old
// LiveCharts library, not served here. Written from the program's tooltips and speed-test view:
// plain data holders, no drawing.
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace LiveCharts
{
    /// <summary>
    /// Which points a data tooltip shows.
    /// </summary>
    public enum TooltipSelectionMode
    {
        /// <summary>Chosen by the chart.</summary>
        Auto,
        /// <summary>Only the hovered series.</summary>
        OnlySender,
        /// <summary>Every series at the hovered X value.</summary>
        SharedXValues,
        /// <summary>Every series at the hovered Y value.</summary>
        SharedYValues
    }

    /// <summary>
    /// Observable list of the values a series plots.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>
    {
    }

    /// <summary>
    /// Observable list of the series a chart plots.
    /// </summary>
    public class SeriesCollection : ObservableCollection<Wpf.Series>
    {
    }

    /// <summary>
    /// One plotted point: its index in the series, its coordinates and the value it came from.
    /// </summary>
    public class ChartPoint
    {
        /// <summary>Index of the value in its series.</summary>
        public int Key { get; set; }

        /// <summary>X coordinate in chart values.</summary>
        public double X { get; set; }

        /// <summary>Y coordinate in chart values.</summary>
        public double Y { get; set; }

        /// <summary>The value object the point was built from.</summary>
        public object Instance { get; set; }
    }
}

namespace LiveCharts.Defaults
{
    /// <summary>
    /// A single value that notifies when it changes.
    /// </summary>
    public class ObservableValue : INotifyPropertyChanged
    {
        private double _value;

        /// <summary>Raised when <see cref="Value"/> changes.</summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>The plotted value.</summary>
        public double Value
        {
            get { return _value; }
            set
            {
                _value = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Value)));
            }
        }
    }
}
