/*
 * Shows a hover tooltip for a channel graph. When the chart reports hovered points, it takes the
 * first point's line series and reads the WirelessAPInfo stored in that series' Tag. It then shows
 * the SSID, RSSI, channel and channel width as a four-row label/value table inside a
 * semi-transparent stack panel. The panel is created lazily, emptied of its old children on each
 * Show, placed near the hovered points, pulled back inside the chart's right edge and added to the
 * chart as a visual. Hide removes the panel and drops the reference, so the next Show builds a new
 * one.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Drawing.Layouts;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using LiveChartsCore.VisualElements;
using log4net;
using SkiaSharp;

namespace WiFiScanner.ScanTab.Graphs.Tooltips
{
    /// <summary>
    /// Implements IChartTooltip, so the chart drives it through Show with the hovered points and
    /// through Hide.
    /// </summary>
    class ChannelGraphTooltip : IChartTooltip
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ChannelGraphTooltip)); // logger
        /// <summary>
        /// Null until the first Show and again after Hide; Show uses the null to decide whether to
        /// build a fresh panel.
        /// </summary>
        private StackPanel<RoundedRectangleGeometry, SkiaSharpDrawingContext> _stackPanel;

        // z index to draw the tooltip on top of the chart series
        private static readonly int s_zIndex = 10100;
        private readonly SolidColorPaint _valuesFontPaintBold = new(new SKColor(255, 255, 0, 255)) { ZIndex = s_zIndex + 1, SKFontStyle = SKFontStyle.BoldItalic };
        /// <summary>
        /// The background is drawn at s_zIndex as a 1-pixel stroke with alpha 150 of 255, while the
        /// text paints sit one z level higher so the labels draw above it.
        /// </summary>
        private readonly SolidColorPaint _backgroundPaint = new(new SKColor(85, 85, 85, 150)) { ZIndex = s_zIndex, IsStroke = true, StrokeThickness = 1 };
        private readonly SolidColorPaint _valuesFontPaint = new(new SKColor(255, 255, 255, 255)) { ZIndex = s_zIndex + 1 };
        /// <summary>
        /// The heading paint uses alpha 200, so headings look slightly dimmer than the values,
        /// which use alpha 255.
        /// </summary>
        private readonly SolidColorPaint _labelsFontPaint = new(new SKColor(255, 255, 255, 200)) { ZIndex = s_zIndex + 1, SKFontStyle = SKFontStyle.Bold };

        // function to get current cursor position
        [DllImport("user32.dll")]
        public static extern bool GetCursorPos(out System.Drawing.Point pos); 

        /// <summary>
        /// Rebuilds the whole table on every call rather than updating existing labels, then
        /// positions and adds the panel, or hides it when no access point is found.
        /// </summary>
        public void Show(IEnumerable<ChartPoint> foundPoints, Chart chart)
        {
            // check the tooltip
            if (_stackPanel == null)
            {
                // add a background
                _stackPanel = new()
                {
                    Padding = new LiveChartsCore.Drawing.Padding(10),
                    Orientation = LiveChartsCore.Drawing.ContainerOrientation.Vertical,
                    HorizontalAlignment = LiveChartsCore.Drawing.Align.Start,
                    VerticalAlignment = LiveChartsCore.Drawing.Align.End,
                    BackgroundPaint = _backgroundPaint,                    
                };

            }

            // clear the old visual elements

            foreach (var child in _stackPanel.Children.ToArray())
            {
                // The loop walks a ToArray copy because removing from Children while enumerating
                // it directly would throw. Each child is also removed from the chart so the
                // previous table is not left drawn.
                _ = _stackPanel.Children.Remove(child);
                chart.RemoveVisual(child);
            }

            // create 1 table for the data
            int fontSize = 14;

            // Stays false unless an access point is found, and together with the child count it
            // gates the display block below.
            bool isValuable = false;

            // Heading labels go in column 0 of the table, each with 8 pixels of left padding.
            var labelSSID = new LabelVisual
            {
                Text = "SSID ",
                Paint = _labelsFontPaint,
                TextSize = fontSize,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = LiveChartsCore.Drawing.Align.Start,
                HorizontalAlignment = LiveChartsCore.Drawing.Align.Start
            };

            var labelRSSI = new LabelVisual
            {
                Text = "RSSI ",
                Paint = _labelsFontPaint,
                TextSize = fontSize,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = LiveChartsCore.Drawing.Align.Start,
                HorizontalAlignment = LiveChartsCore.Drawing.Align.Start
            };
            
            var labelChannel = new LabelVisual
            {
                Text = "Channel ",
                Paint = _labelsFontPaint,
                TextSize = fontSize,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = LiveChartsCore.Drawing.Align.Start,
                HorizontalAlignment = LiveChartsCore.Drawing.Align.Start
            };
            
            var labelChannelWidth = new LabelVisual
            {
                Text = "Channel Width ",
                Paint = _labelsFontPaint,
                TextSize = fontSize,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = LiveChartsCore.Drawing.Align.Start,
                HorizontalAlignment = LiveChartsCore.Drawing.Align.Start
            };
            

            // Value labels start empty and are filled only after the access point lookup below.
            var valueSSID = new LabelVisual
            {
                Text = "",
                Paint = _valuesFontPaint,
                TextSize = fontSize,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = LiveChartsCore.Drawing.Align.Start,
                HorizontalAlignment = LiveChartsCore.Drawing.Align.Start
            };

            var valueRSSI = new LabelVisual
            {
                Text = "",
                Paint = _valuesFontPaint,
                TextSize = fontSize,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = LiveChartsCore.Drawing.Align.Start,
                HorizontalAlignment = LiveChartsCore.Drawing.Align.Start
            };

            var valueChannel = new LabelVisual
            {
                Text = "",
                Paint = _valuesFontPaint,
                TextSize = fontSize,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = LiveChartsCore.Drawing.Align.Start,
                HorizontalAlignment = LiveChartsCore.Drawing.Align.Start
            };

            var valueChannelWidth = new LabelVisual
            {
                Text = "",
                Paint = _valuesFontPaint,
                TextSize = fontSize,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = LiveChartsCore.Drawing.Align.Start,
                HorizontalAlignment = LiveChartsCore.Drawing.Align.Start
            };



            // Four rows, 0 to 3, with the heading in column 0 (middle-aligned) and the value in
            // column 1 (start-aligned).
            TableLayout<RoundedRectangleGeometry> table = new()
            {
            };

            table.AddChild(labelSSID, 0, 0, Align.Middle);
            table.AddChild(valueSSID, 0, 1, Align.Start);

            table.AddChild(labelRSSI, 1, 0, Align.Middle);
            table.AddChild(valueRSSI, 1, 1, Align.Start);

            table.AddChild(labelChannel, 2, 0, Align.Middle);
            table.AddChild(valueChannel, 2, 1, Align.Start);

            table.AddChild(labelChannelWidth, 3, 0, Align.Middle);
            table.AddChild(valueChannelWidth, 3, 1, Align.Start);

            _stackPanel?.Children.Add(table);

            WirelessAPInfo ap = null;

            string name = null;

            // Only the first found point is used, because the loop breaks after one pass. With no
            // points, ap stays null and the tooltip is hidden.
            foreach (var point in foundPoints)
            {
                // These casts run outside the try block, so a series or Tag of another type throws
                // out of Show. A null Tag leaves ap null.
                var current = (LineSeries<ObservablePoint>)point.Context.Series;

                // The series name is kept for the vertical nudge applied when the tooltip is
                // clamped.
                name = current.Name;

                var apInfo = (WirelessAPInfo)current.Tag;
                ap = apInfo;
                break;
            }

            if (ap != null)
            {
               
                isValuable = true;

                var ap1 = ap;

                valueSSID.Text = ap1.SSID;
                
                valueRSSI.Text = ap1.RSSI + " dBm";

                valueChannel.Text = ap1.AllChannelsText;
                // Falls back to OriginalChannel when AllChannelsText is null or empty.
                if (string.IsNullOrEmpty(ap1.AllChannelsText))
                {
                    valueChannel.Text = ap1.OriginalChannel.ToString() ?? "";
                }

                // ChannelWidth is shown followed by " MHz", for example 40 becomes "40 MHz".
                valueChannelWidth.Text = ap1.ChannelWidth + " MHz";
            }
            else
            {
                // remove the tooltip
                this.Hide(chart);
                // Returning here skips measuring and placing. Hide has already removed the panel
                // and set it to null.
                return;
            }

            try
            {

                // show the tooltip
                if (_stackPanel?.Children.Count > 0 & isValuable)
                {
                    // The panel is measured first so that GetTooltipLocation can place a box of
                    // that size.
                    LvcSize size = _stackPanel.Measure(chart);
                    LvcPoint location = foundPoints.GetTooltipLocation(size, chart);

                    int X = (int)location.X;
                    int Y = (int)location.Y;

                    // Example: with a chart 800 wide, X = 700 and a tooltip 180 wide, 880 > 800,
                    // so X becomes 620 and the right edge sits on the chart edge. A tooltip wider
                    // than the chart gives a negative X.
                    int chartWidth = (int)chart.ControlSize.Width;
                    int tooltipWidth = (int)size.Width;

                    // fix if the tooltip (including mouse) is outside the chart
                    if (chartWidth < X + tooltipWidth)
                    {
                        X = chartWidth - tooltipWidth;

                        if (!string.IsNullOrEmpty(name))
                        {
                            // Only when the tooltip was pulled back horizontally, series named
                            // CoChannel or ADCChannel also move it up 50 pixels.
                            if (name.Equals("CoChannel") || name.Equals("ADCChannel"))
                            {
                                Y -= 50;
                            }
                        }
                    }


                    _stackPanel.X = X;
                    _stackPanel.Y = Y;

                    // The same panel instance is added on each Show with the new table and
                    // position.
                    chart.AddVisual(_stackPanel);
                }
            }
            catch (Exception e)
            {
                // Failures while measuring or placing are logged and swallowed, so the tooltip is
                // simply not shown for this hover.
                logger.Error(e);
            }
            
        }

        public void Hide(Chart chart)
        {
            // Returns when either the chart or the panel is null; both sides are evaluated because
            // of the non-short-circuit operator.
            if (chart == null | _stackPanel == null)
                return;

            chart.RemoveVisual(_stackPanel);
            // Clearing the reference makes the next Show create a new panel instead of reusing the
            // removed one.
            _stackPanel = null;
        }
    }

}
