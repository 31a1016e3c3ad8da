// Stand-in for the chart controls and tooltip contract of the old LiveCharts.Wpf library, not
// served here. Written from the program's XAML (signal summary and speed-test views) and its
// tooltips: plain WPF controls holding what is set on them, no drawing.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Cartesian chart holding its series and data tooltip.
    /// </summary>
    public class CartesianChart : Control
    {
        /// <summary>Identifies the <see cref="Series"/> dependency property.</summary>
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(SeriesCollection), typeof(CartesianChart), new PropertyMetadata(null));

        /// <summary>Identifies the <see cref="DataTooltip"/> dependency property.</summary>
        public static readonly DependencyProperty DataTooltipProperty = DependencyProperty.Register(
            nameof(DataTooltip), typeof(UserControl), typeof(CartesianChart), new PropertyMetadata(null));

        /// <summary>The plotted series.</summary>
        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        /// <summary>The control shown as tooltip over hovered points (an IChartTooltip).</summary>
        public UserControl DataTooltip
        {
            get { return (UserControl)GetValue(DataTooltipProperty); }
            set { SetValue(DataTooltipProperty, value); }
        }
    }

    /// <summary>
    /// Contract of a chart's data tooltip: the chart sets <see cref="Data"/> on hover.
    /// </summary>
    public interface IChartTooltip : INotifyPropertyChanged
    {
        /// <summary>The hovered points and the series they belong to.</summary>
        TooltipData Data { get; set; }

        /// <summary>Which points the tooltip shows.</summary>
        TooltipSelectionMode? SelectionMode { get; set; }
    }

    /// <summary>
    /// What a tooltip is given on hover.
    /// </summary>
    public class TooltipData
    {
        /// <summary>The series under the pointer.</summary>
        public Series SenderSeries { get; set; }

        /// <summary>The hovered points.</summary>
        public List<DataPointViewModel> Points { get; set; }
    }

    /// <summary>
    /// One hovered point as shown by a tooltip.
    /// </summary>
    public class DataPointViewModel
    {
        /// <summary>The chart point.</summary>
        public ChartPoint ChartPoint { get; set; }
    }

    /// <summary>
    /// Angular gauge: a dial from <see cref="FromValue"/> to <see cref="ToValue"/> with coloured sections.
    /// </summary>
    public class AngularGauge : Control
    {
        /// <summary>Identifies the <see cref="FromValue"/> dependency property.</summary>
        public static readonly DependencyProperty FromValueProperty = DependencyProperty.Register(
            nameof(FromValue), typeof(double), typeof(AngularGauge), new PropertyMetadata(0d));

        /// <summary>Identifies the <see cref="ToValue"/> dependency property.</summary>
        public static readonly DependencyProperty ToValueProperty = DependencyProperty.Register(
            nameof(ToValue), typeof(double), typeof(AngularGauge), new PropertyMetadata(100d));

        /// <summary>Identifies the <see cref="Value"/> dependency property.</summary>
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double), typeof(AngularGauge), new PropertyMetadata(0d));

        /// <summary>
        /// Creates a gauge with an empty section list.
        /// </summary>
        public AngularGauge()
        {
            Sections = new List<AngularSection>();
        }

        /// <summary>Start of the dial.</summary>
        public double FromValue
        {
            get { return (double)GetValue(FromValueProperty); }
            set { SetValue(FromValueProperty, value); }
        }

        /// <summary>End of the dial.</summary>
        public double ToValue
        {
            get { return (double)GetValue(ToValueProperty); }
            set { SetValue(ToValueProperty, value); }
        }

        /// <summary>The value the needle points at.</summary>
        public double Value
        {
            get { return (double)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        /// <summary>The coloured sections of the dial.</summary>
        public List<AngularSection> Sections { get; set; }
    }

    /// <summary>
    /// A coloured range of an angular gauge.
    /// </summary>
    public class AngularSection : FrameworkElement
    {
        /// <summary>Identifies the <see cref="FromValue"/> dependency property.</summary>
        public static readonly DependencyProperty FromValueProperty = DependencyProperty.Register(
            nameof(FromValue), typeof(double), typeof(AngularSection), new PropertyMetadata(0d));

        /// <summary>Identifies the <see cref="ToValue"/> dependency property.</summary>
        public static readonly DependencyProperty ToValueProperty = DependencyProperty.Register(
            nameof(ToValue), typeof(double), typeof(AngularSection), new PropertyMetadata(0d));

        /// <summary>Identifies the <see cref="Fill"/> dependency property.</summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill), typeof(Brush), typeof(AngularSection), new PropertyMetadata(null));

        /// <summary>Start of the range.</summary>
        public double FromValue
        {
            get { return (double)GetValue(FromValueProperty); }
            set { SetValue(FromValueProperty, value); }
        }

        /// <summary>End of the range.</summary>
        public double ToValue
        {
            get { return (double)GetValue(ToValueProperty); }
            set { SetValue(ToValueProperty, value); }
        }

        /// <summary>Colour of the range.</summary>
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
    }
}
