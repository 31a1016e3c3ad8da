/*
 * Line series over ObservablePoint values that replaces LiveCharts' pointer hit-testing with a
 * straight-line pixel distance. When the chart asks which points lie under the pointer, the series
 * fetches its chart points for that chart. It measures each point's on-screen distance to the
 * pointer with GetDistanceTo, keeps those under 30 pixels and orders them nearest first. The
 * result then passes through SelectFirst.
 */
using System.Linq;
using System.Collections.Generic;
using System.Collections;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using System;
using LiveChartsCore.SkiaSharpView.Painting;

namespace WiFiScanner.ScanTab.Graphs
{
    public class LiveChartLineSeries : LineSeries<ObservablePoint> , ISeries
    {

        /// <summary>
        /// The strategy arguments are ignored and the hit radius is fixed at 30 pixels.
        /// </summary>
        IEnumerable<ChartPoint> ISeries.FindHitPoints(Chart chart, LvcPoint point,
            FindingStrategy strategy, FindPointFor findPointFor)
            => FindHitPoints(chart, point, 30);

        /// <summary>
        /// The filter is strict, so a point exactly maxDistance away is excluded, and if no point
        /// is close enough the list is empty. For example, with distances 12, 40 and 5, only 5 and
        /// 12 remain, in that order.
        /// </summary>
        private List<ChartPoint> FindHitPoints(Chart chart, LvcPoint pointerPosition, double maxDistance)
        {
            return this.Fetch(chart)
                .Select(x => (distance: GetDistanceTo(x, pointerPosition), point: x))
                .Where(x => x.distance < maxDistance)
                .OrderBy(x => x.distance)
                .SelectFirst(x => x.point)
                .ToList();
        }


        /// <summary>
        /// The point's pixel position is rebuilt from the axes this series is scaled on and the
        /// chart's current draw margin, so the result follows zoom, pan and resizing. For example,
        /// a point at pixel (100, 50) and a pointer at (106, 58) give sqrt(36 + 64) = 10.
        /// </summary>
        public static double GetDistanceTo(ChartPoint target, LvcPoint location)
        {
            var chart = target.Context.Chart as ICartesianChartView;

            var series = (ICartesianSeries)target.Context.Series;

            var yAxis = chart.Core.YAxes[series.ScalesYAt];
            var xScaleAxis = chart.Core.XAxes[series.ScalesXAt];

            var chartLocation = chart.Core.DrawMarginLocation;
            var chartSize = chart.Core.DrawMarginSize;

            var scaler = new Scaler(chartLocation, chartSize, xScaleAxis);
            var yScaler = new Scaler(chartLocation, chartSize, yAxis);


            var coordinate = target.Coordinate;
            // On a Cartesian chart the secondary value lies on the X axis and the primary value on
            // the Y axis, so each is scaled with its own axis.
            var pixelX = scaler.ToPixels(coordinate.SecondaryValue);
            var pixelY = yScaler.ToPixels(coordinate.PrimaryValue);

            var distanceX = location.X - pixelX;
            var distanceY = location.Y - pixelY;

            var realDistance = Math.Sqrt(Math.Pow(distanceX, 2) + Math.Pow(distanceY, 2));

            return realDistance;
        }
    }
}
