/*
 * Line series of ObservableValue samples, such as RSSI readings over time, with the same custom
 * pointer hit-testing as the point-based series. Each chart point is converted to pixels on the
 * series' own X and Y axes. Its Euclidean distance to the pointer is measured, and points within
 * 30 pixels are returned nearest first after passing through SelectFirst. Unlike the point-based
 * version, the distance check is an instance method and returns a sentinel when the chart is not a
 * Cartesian view.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using log4net;

namespace WiFiScanner.ScanTab.Graphs
{
    public class LiveChartRSSIVsTimeLineSeries : LineSeries<ObservableValue> , ISeries
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof (LiveChartRSSIVsTimeLineSeries));

        /// <summary>
        /// The strategy arguments are ignored and the hit radius is fixed at 30 pixels.
        /// </summary>
        IEnumerable<ChartPoint> ISeries.FindHitPoints(Chart chart, LvcPoint point,
            FindingStrategy strategy, FindPointFor findPointFor)
            => FindHitPoints(chart, point, 30);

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
        /// The result is in pixels, so the 30 used by the hit test is a screen radius and does not
        /// depend on the data's units.
        /// </summary>
        public double GetDistanceTo(ChartPoint target, LvcPoint location)
        {
            var chart = target.Context.Chart as ICartesianChartView;

            var series = (ICartesianSeries)target.Context.Series;

            // The -1 returned here is below any positive radius, so such a point passes the filter
            // in FindHitPoints and sorts ahead of every real distance.
            if (chart == null || series == null)
            {
                return -1;
            }

            var yAxis = chart.Core.YAxes[series.ScalesYAt];
            var xScaleAxis = chart.Core.XAxes[series.ScalesXAt];

            var chartLocation = chart.Core.DrawMarginLocation;
            var chartSize = chart.Core.DrawMarginSize;

            var scaler = new Scaler(chartLocation, chartSize, xScaleAxis);
            var yScaler = new Scaler(chartLocation, chartSize, yAxis);


            var coordinate = target.Coordinate;
            var pixelX = scaler.ToPixels(coordinate.SecondaryValue);
            var pixelY = yScaler.ToPixels(coordinate.PrimaryValue);

            var distanceX = location.X - pixelX;
            var distanceY = location.Y - pixelY;

            var realDistance = Math.Sqrt(Math.Pow(distanceX, 2) + Math.Pow(distanceY, 2));

            return realDistance;
        }
    }
}
