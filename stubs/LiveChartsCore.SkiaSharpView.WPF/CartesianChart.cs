// Stand-in for LiveChartsCore.SkiaSharpView.WPF's CartesianChart (the WPF view of LiveChartsCore,
// not served here). Written from the program's graph XAML: a plain WPF control that holds the
// series, axes, sections and visual elements bound to it. It draws nothing.
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;

namespace LiveChartsCore.SkiaSharpView.WPF
{
    /// <summary>
    /// Cartesian chart control holding the chart elements bound to it.
    /// </summary>
    public class CartesianChart : Control
    {
        /// <summary>Identifies the <see cref="Series"/> dependency property.</summary>
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(
            nameof(Series), typeof(IEnumerable<ISeries>), typeof(CartesianChart), new PropertyMetadata(null));

        /// <summary>Identifies the <see cref="XAxes"/> dependency property.</summary>
        public static readonly DependencyProperty XAxesProperty = DependencyProperty.Register(
            nameof(XAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart), new PropertyMetadata(null));

        /// <summary>Identifies the <see cref="YAxes"/> dependency property.</summary>
        public static readonly DependencyProperty YAxesProperty = DependencyProperty.Register(
            nameof(YAxes), typeof(IEnumerable<ICartesianAxis>), typeof(CartesianChart), new PropertyMetadata(null));

        /// <summary>Identifies the <see cref="Sections"/> dependency property.</summary>
        public static readonly DependencyProperty SectionsProperty = DependencyProperty.Register(
            nameof(Sections), typeof(IEnumerable<CoreSection>), typeof(CartesianChart), new PropertyMetadata(null));

        /// <summary>Identifies the <see cref="VisualElements"/> dependency property.</summary>
        public static readonly DependencyProperty VisualElementsProperty = DependencyProperty.Register(
            nameof(VisualElements), typeof(IEnumerable<ChartElement>), typeof(CartesianChart), new PropertyMetadata(null));

        /// <summary>
        /// The series plotted by the chart.
        /// </summary>
        public IEnumerable<ISeries> Series
        {
            get { return (IEnumerable<ISeries>)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        /// <summary>
        /// The horizontal axes.
        /// </summary>
        public IEnumerable<ICartesianAxis> XAxes
        {
            get { return (IEnumerable<ICartesianAxis>)GetValue(XAxesProperty); }
            set { SetValue(XAxesProperty, value); }
        }

        /// <summary>
        /// The vertical axes.
        /// </summary>
        public IEnumerable<ICartesianAxis> YAxes
        {
            get { return (IEnumerable<ICartesianAxis>)GetValue(YAxesProperty); }
            set { SetValue(YAxesProperty, value); }
        }

        /// <summary>
        /// The sections drawn behind the series.
        /// </summary>
        public IEnumerable<CoreSection> Sections
        {
            get { return (IEnumerable<CoreSection>)GetValue(SectionsProperty); }
            set { SetValue(SectionsProperty, value); }
        }

        /// <summary>
        /// The visual elements (labels and panels) placed on the chart.
        /// </summary>
        public IEnumerable<ChartElement> VisualElements
        {
            get { return (IEnumerable<ChartElement>)GetValue(VisualElementsProperty); }
            set { SetValue(VisualElementsProperty, value); }
        }
    }
}
