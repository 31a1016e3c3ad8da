// Stand-in for the series classes of the old LiveCharts.Wpf library, not served here. Written from
// the program's series subclasses and tooltips: WPF elements holding their title, values and
// paints, no drawing.
using System.Collections;
using System.Windows;
using System.Windows.Media;

namespace LiveCharts.Wpf
{
    /// <summary>
    /// Base of the chart series: a title, the plotted values and the brushes to draw them.
    /// </summary>
    public abstract class Series : FrameworkElement
    {
        /// <summary>Identifies the <see cref="Title"/> dependency property.</summary>
        public static readonly DependencyProperty TitleProperty = DependencyProperty.Register(
            nameof(Title), typeof(string), typeof(Series), new PropertyMetadata(null));

        /// <summary>Identifies the <see cref="Values"/> dependency property.</summary>
        public static readonly DependencyProperty ValuesProperty = DependencyProperty.Register(
            nameof(Values), typeof(IEnumerable), typeof(Series), new PropertyMetadata(null));

        /// <summary>Identifies the <see cref="Stroke"/> dependency property.</summary>
        public static readonly DependencyProperty StrokeProperty = DependencyProperty.Register(
            nameof(Stroke), typeof(Brush), typeof(Series), new PropertyMetadata(null));

        /// <summary>Identifies the <see cref="Fill"/> dependency property.</summary>
        public static readonly DependencyProperty FillProperty = DependencyProperty.Register(
            nameof(Fill), typeof(Brush), typeof(Series), new PropertyMetadata(null));

        /// <summary>The series title.</summary>
        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set { SetValue(TitleProperty, value); }
        }

        /// <summary>The plotted values, for example a ChartValues list.</summary>
        public IEnumerable Values
        {
            get { return (IEnumerable)GetValue(ValuesProperty); }
            set { SetValue(ValuesProperty, value); }
        }

        /// <summary>Brush of the series outline.</summary>
        public Brush Stroke
        {
            get { return (Brush)GetValue(StrokeProperty); }
            set { SetValue(StrokeProperty, value); }
        }

        /// <summary>Brush of the series area.</summary>
        public Brush Fill
        {
            get { return (Brush)GetValue(FillProperty); }
            set { SetValue(FillProperty, value); }
        }
    }

    /// <summary>
    /// Series drawn as a line through its values.
    /// </summary>
    public class LineSeries : Series
    {
    }

    /// <summary>
    /// Series drawn as one column per value.
    /// </summary>
    public class ColumnSeries : Series
    {
    }

    /// <summary>
    /// A WPF element placed on a chart at chart coordinates.
    /// </summary>
    public class VisualElement : FrameworkElement
    {
        /// <summary>X position in chart values.</summary>
        public double X { get; set; }

        /// <summary>Y position in chart values.</summary>
        public double Y { get; set; }

        /// <summary>The element shown.</summary>
        public UIElement UIElement { get; set; }
    }
}
