/*
 * Draws a hover tooltip on a LiveCharts RSSI-over-time chart for the network currently selected in
 * the main view model, not for whichever line is hovered. Show rebuilds a four-row label/value
 * table on each call, places it in a stack panel, and measures the panel so it can be positioned
 * near the hovered points. It then looks among the hovered points for the series tagged with the
 * selected network's BSSID to read the RSSI at that time, and adds the panel to the chart. Hide
 * removes the panel and drops it, so the next Show builds a new one. The paints are made once in
 * the constructor and shared by every panel.
 */
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.Painting.Effects;
using LiveChartsCore.SkiaSharpView.VisualElements;
using LiveChartsCore.VisualElements;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices;

namespace WiFiScanner.ScanTab.Graphs.Tooltips
{
    public class RSSIvsTimeGraphToolTip : IChartTooltip
    {
        private static readonly log4net.ILog logger = log4net.LogManager.GetLogger
            (System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Null before the first Show and after each Hide; Show creates it again whenever it is
        /// null.
        /// </summary>
        private StackPanel<RoundedRectangleGeometry, SkiaSharpDrawingContext> _stackPanel;
        private readonly SolidColorPaint _backgroundPaint;
        private readonly SolidColorPaint _valuesFontPaint;
        private readonly SolidColorPaint _valuesFontPaintBold;
        private readonly SolidColorPaint _labelsFontPaint;
        /// <summary>
        /// The background paint uses this index and every text paint uses one more, so text draws
        /// above the background.
        /// </summary>
        private static readonly int s_zIndex = 10100;


        [DllImport("user32.dll", EntryPoint = "GetCursorPos")]
        public static extern bool GetCursorPos(out System.Drawing.Point pos);


        /// <summary>
        /// Called by the chart with the points under the pointer; each call replaces the panel's
        /// contents rather than updating them.
        /// </summary>
        public void Show(IEnumerable<ChartPoint> foundPoints, Chart chart)
        {

            if (_stackPanel is null)
            {
                _stackPanel = new StackPanel<RoundedRectangleGeometry, SkiaSharpDrawingContext>
                {
                    Padding = new Padding(10),
                    Orientation = ContainerOrientation.Horizontal,
                    HorizontalAlignment = Align.Start,
                    VerticalAlignment = Align.End,
                    BackgroundPaint = _backgroundPaint
                };
            }
            int size = 14;
            bool shouldVisible = false;

            // Iterates over a copy because the loop removes items from the collection itself, and
            // each child is also detached from the chart so old tables do not stay drawn.
            foreach (var visual in _stackPanel.Children.ToArray())
            {
                _stackPanel.Children.Remove(visual);
                chart.RemoveVisual(visual);
            }
            // Column 0 holds these fixed captions, and column 1 holds the matching value labels
            // declared below.
            var ssidLabel = new LabelVisual
            {
                Text = "SSID ",
                Paint = _labelsFontPaint,
                TextSize = size,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = Align.Start,
                HorizontalAlignment = Align.Start
            };
            var rssiLabel = new LabelVisual
            {
                Text = "RSSI ",
                Paint = _labelsFontPaint,
                TextSize = size,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = Align.Start,
                HorizontalAlignment = Align.Start
            };
            var channelLabel = new LabelVisual
            {
                Text = "Channel ",
                Paint = _labelsFontPaint,
                TextSize = size,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = Align.Start,
                HorizontalAlignment = Align.Start
            };
            var channelWidthLabel = new LabelVisual
            {
                Text = "Channel Width ",
                Paint = _labelsFontPaint,
                TextSize = size,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = Align.Start,
                HorizontalAlignment = Align.Start
            };

            // Value texts start empty and are filled in only after the selected network is found.
            var ssidValue = new LabelVisual
            {
                Text = "",
                Paint = _valuesFontPaint,
                TextSize = size,
                Padding = new LiveChartsCore.Drawing.Padding(5, 0, 0, 0),
                VerticalAlignment = Align.Start,
                HorizontalAlignment = Align.Start
            };
            var rssiValue = new LabelVisual
            {
                Text = "",
                Paint = _valuesFontPaint,
                TextSize = size,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = Align.Start,
                HorizontalAlignment = Align.Start
            };
            var channelValue = new LabelVisual
            {
                Text = "",
                Paint = _valuesFontPaint,
                TextSize = size,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = Align.Start,
                HorizontalAlignment = Align.Start
            };
            var channelWidthValue = new LabelVisual
            {
                Text = "",
                Paint = _valuesFontPaint,
                TextSize = size,
                Padding = new LiveChartsCore.Drawing.Padding(8, 0, 0, 0),
                VerticalAlignment = Align.Start,
                HorizontalAlignment = Align.Start
            };

            // Each row is caption then value; captions are middle-aligned and values are
            // start-aligned.
            var table = new TableLayout<RoundedRectangleGeometry>();
            table.AddChild(ssidLabel, 0, 0, Align.Middle);
            table.AddChild(ssidValue, 0, 1, Align.Start);

            table.AddChild(rssiLabel, 1, 0, Align.Middle);
            table.AddChild(rssiValue, 1, 1, Align.Start);

            table.AddChild(channelLabel, 2, 0, Align.Middle);
            table.AddChild(channelValue, 2, 1, Align.Start);

            table.AddChild(channelWidthLabel, 3, 0, Align.Middle);
            table.AddChild(channelWidthValue, 3, 1, Align.Start);

            _stackPanel?.Children.Add(table);



            // The panel is measured first because GetTooltipLocation needs its size to pick a
            // position.
            var size2 = _stackPanel.Measure(chart);
            var location = foundPoints.GetTooltipLocation(size2, chart);

            WirelessAPInfo selectedNetwork = MainWindowViewModel.Instance.SelectedNetwork;
            // With nothing selected there is nothing to describe, so the tooltip is removed
            // instead of shown.
            if (selectedNetwork == null)
            {
                this.Hide(chart);
                return;
            }

            // -1 marks that no hovered series matched the selected network, so the network's own
            // RSSI is used instead.
            int rssiNoDouble = -1;
            foreach (ChartPoint point in foundPoints)
            {
                // The series Tag carries the WirelessAPInfo that the line was drawn for.
                var lineSeries = (LineSeries<ObservableValue>)point.Context.Series;
                try
                {
                    WirelessAPInfo wi = (WirelessAPInfo)lineSeries.Tag;
                    if (wi != null && wi.BSSID.Equals(selectedNetwork.BSSID))
                    {
                        // The point index selects the value the pointer is over in this series'
                        // value list.
                        MyObservableValue p = (MyObservableValue)lineSeries.Values.ToList()[point.Index];
                        // The stored value is turned into dBm by subtracting 100, so a stored 45
                        // gives 0 - (100 - 45) = -55; a stored 99 gives -1, which the check below
                        // reads as no match.
                        rssiNoDouble = 0 - (100 - (int)p.Value.Value);
                        // Only the first series matching the BSSID is used.
                        break;
                    }
                }
                catch (Exception e)
                {
                    // A failed cast of the tag or value is logged, and the loop goes on to the
                    // next hovered point.
                    logger.Error(e);
                }

            }

            if (selectedNetwork != null)
            {
                shouldVisible = true;
                var network = selectedNetwork;
                ssidValue.Text = network.SSID;
                // No matching point was found, so the network's current RSSI is shown rather than
                // the value at the hovered time.
                if (rssiNoDouble == -1)
                {
                    rssiValue.Text = network.RSSI + " dBm";
                }
                else
                {
                    rssiValue.Text = rssiNoDouble.ToString() + " dBm";
                }
                channelValue.Text = network.AllChannelsText;
                // Falls back to the single original channel when the combined channel text is
                // empty.
                if (string.IsNullOrEmpty(network.AllChannelsText))
                {
                    channelValue.Text = network.OriginalChannel.ToString() ?? "";
                }
                channelWidthValue.Text = network.ChannelWidth + " MHz";

            }
            else
            {
                Hide(chart);
                return;
            }


            // The panel is added only when it has a table and a network was described; X and Y
            // come from the location computed before the texts were filled.
            if (_stackPanel?.Children.Count > 0 & shouldVisible)
            {
                _stackPanel.X = location.X;
                _stackPanel.Y = location.Y;

                chart.AddVisual(_stackPanel);
            }
        }



        /// <summary>
        /// Removes the panel from the chart and clears the field, so the next Show starts from a
        /// fresh panel.
        /// </summary>
        public void Hide(Chart chart)
        {
            if (chart is null || _stackPanel is null) return;
            chart.RemoveVisual(_stackPanel);
            _stackPanel = null;
        }

        public RSSIvsTimeGraphToolTip()
        {
            // Semi-transparent grey (alpha 150) drawn as a 1-pixel stroke outline.
            _backgroundPaint = new SolidColorPaint(new SKColor(85, 85, 85, 150)) { ZIndex = s_zIndex, IsStroke = true, StrokeThickness = 1 };
            _valuesFontPaint = new SolidColorPaint(new SKColor(255, 255, 255, 255)) { ZIndex = s_zIndex + 1, };
            _valuesFontPaintBold = new SolidColorPaint(new SKColor(255, 255, 0, 255)) { ZIndex = s_zIndex + 1, SKFontStyle = SKFontStyle.BoldItalic };
            // Bold white at alpha 200, a little dimmer than the fully opaque value text.
            _labelsFontPaint = new SolidColorPaint(new SKColor(255, 255, 255, 200)) { ZIndex = s_zIndex + 1, SKFontStyle = SKFontStyle.Bold };
        }
    }
}
