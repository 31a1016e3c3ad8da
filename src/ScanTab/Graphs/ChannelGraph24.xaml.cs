/*
 * Draws the 2.4 GHz spectrum chart. Each access point becomes a trapezoid line series across its
 * channel's frequency range, with its top at 100 minus the absolute RSSI and an SSID label just
 * above that top. Scan results arrive through updateOnScanningDone, which adds, reshapes and
 * removes series and keeps LineSeriesMapping and SeriesVisuals (keyed by BSSID) in step with
 * SeriesCollection and VisualElements. GenerateSpectrumGraphsPoints builds the four points of each
 * shape and also fills in the list of channels the network overlaps. Selection changes from the
 * main view model highlight one series, and two handlers export the rendered grid as a PNG file or
 * to the clipboard.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Documents;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Kernel.Sketches;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using LiveChartsCore.VisualElements;
using log4net;
using SkiaSharp;
using WiFiScanner.ScanTab.Graphs.Tooltips;

namespace WiFiScanner.ScanTab.Graphs
{
    public partial class ChannelGraph24 : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Series currently drawn highlighted, kept so the next selection change can set its fills
        /// back to transparent and lower its ZIndex.
        /// </summary>
        private LineSeries<ObservablePoint>? lastSelectedSeries = null;
        private ChannelGraphTooltip tooltip;
        /// <summary>
        /// Hover visual that the hover-lost handler takes out of VisualElements when it is set.
        /// </summary>
        private StackPanel<LiveChartsCore.SkiaSharpView.Drawing.Geometries.RoundedRectangleGeometry, LiveChartsCore.SkiaSharpView.Drawing.SkiaSharpDrawingContext>? tpStackPanel = null;

        // The logger instance
        private static readonly ILog logger = LogManager.GetLogger(typeof(ChannelGraph24));

        // Dictionary to store line series and visual elements.
        private Dictionary<string, ISeries> LineSeriesMapping = new Dictionary<string, ISeries>();
        /// <summary>
        /// SSID label per BSSID, holding the same keys as LineSeriesMapping because
        /// updateOnScanningDone adds and removes entries in both together.
        /// </summary>
        private Dictionary<string, LabelVisual> SeriesVisuals = new Dictionary<string, LabelVisual>();

        // Other variable declarations
        private int lastPointIndex = -1;
        private WirelessAPInfo lastHoverdPoint;

        // Frequency to Channel number mapping.
        private static Dictionary<int, int> FrequencyToChannelNumMapping = new Dictionary<int, int>();

public ObservableCollection<ISeries> SeriesCollection { get; set; }
        public Func<double, string> Formatter { get; set; }
        public Func<double, string> RSSIFormatter { get; set; }

/// <summary>
/// X values are MHz above 2400 and Y values are 100 minus the absolute RSSI, the same units used by
/// the points and labels built below.
/// </summary>
public Axis[] XAxes { get; set; }
        public Axis[] YAxes { get; set; }
        public RectangularSection[] Sections { get; set; }
public ObservableCollection<ChartElement> VisualElements { get; set; }

        public ChannelGraph24()
        {
            InitializeComponent();
            SeriesCollection = new ObservableCollection<ISeries>();
            VisualElements = new ObservableCollection<ChartElement>();
            Formatter = ChannelFormatter;
            RSSIFormatter = this.RSSIFormatterFun;
            this.DataContext = this;
            // The map is static, so each new instance replaces it for every instance of this
            // control.
            FrequencyToChannelNumMapping = WFSUtils.GetFrquencyToChannelMappingFor24();
            // From here on, every selection change in the main view model runs
            // Instance_SelectedNetworkChangedEvent against this control's series.
            MainWindowViewModel.Instance.SelectedNetworkChangedEvent += Instance_SelectedNetworkChangedEvent;

// The range 0 to 110 covers offsets up to 2510 MHz. ForceStepToMin with MinStep 1 asks for a tick
// at every whole MHz, and ChannelFormatter returns an empty label for all but the channel offsets,
// so only channel numbers appear.
XAxes = new[]
            {
                new Axis
                {
                    Name = "Channels",
                    NameTextSize = 12,
                    NamePaint = new SolidColorPaint(SkiaSharp.SKColors.Gray),
                    LabelsPaint = new SolidColorPaint(SkiaSharp.SKColors.Gray),
                    MinLimit = 0,
                    MaxLimit = 110,
                    MinStep = 1,
                    TextSize = 12,
                    ForceStepToMin = true,
                    Labeler = Formatter,
                    ShowSeparatorLines = false
                }
            };

            // Y runs 0 to 100 in the same shifted units, and RSSIFormatterFun turns them back into
            // dBm, so y = 60 is labelled -40.
            YAxes = new[]
            {
                new Axis
                {
                    Name = "RSSI",
                    NameTextSize = 12,
                    NamePaint = new SolidColorPaint(SkiaSharp.SKColors.Gray),
                    LabelsPaint = new SolidColorPaint(SkiaSharp.SKColors.Gray),
                    Labeler = RSSIFormatter,
                    MinLimit = 0,
                    MaxLimit = 100,
                    TextSize = 12,
                    ShowSeparatorLines = false
                }
            };

            // Two stroke-only bands, one along the bottom of the plot (Y 0 to 0.3, full width) and
            // one along the left edge (X 0 to 0.1, full height), both drawn with a thin yellow
            // line.
            Sections = new[]
            {
                new RectangularSection
                {
                    Yi = 0, Yj = 0.3,
                    Stroke = new SolidColorPaint { Color = SKColor.Parse("#F9D648"), StrokeThickness = 1 }
                },
                new RectangularSection
                {
                    Xi = 0, Xj = 0.1,
                    Stroke = new SolidColorPaint { Color = SKColor.Parse("#F9D648"), StrokeThickness = 1 }
                }
            };
        }
        /// <summary>
        /// Moves the highlight to the newly selected network: it first undoes the previous
        /// highlight, then looks up the new network's series by BSSID, raises it above the others,
        /// gives it a translucent fill and shows its SSID, channel and width in
        /// ChannelDetailsLabel.
        /// </summary>
        private void Instance_SelectedNetworkChangedEvent(WirelessAPInfo info)
        {
            // Reset the last selected series color
            if (lastSelectedSeries != null)
            {
                lastSelectedSeries.Fill = new SolidColorPaint(SkiaSharp.SKColors.Transparent);
                lastSelectedSeries.GeometryFill = new SolidColorPaint(SkiaSharp.SKColors.Transparent);
                // Setting ZIndex to the collection count puts the old series back among the
                // ordinary ones, whose ZIndex values come from the per-batch zOrder counter.
                lastSelectedSeries.ZIndex = this.SeriesCollection.Count;
                if (info != null && SeriesVisuals.ContainsKey(info.BSSID))
                {
                    LabelVisual lv = SeriesVisuals[info.BSSID];
                    // This sets the label of the newly selected network, not of the previous one,
                    // to 4 units above its peak. For example, an RSSI of -60 puts the label at 44.
                    lv.Y = (100 - Math.Abs(Convert.ToDouble(info.RSSI))) + 4;
                }
            }

            ChannelDetailsLabel.Content = "";

            // A null selection only clears the old highlight. Networks above 2.4 GHz have no
            // series in this chart.
            if (info == null || info.ChannelBand > 2.4)
            {
                return;
            }

            ISeries? series = null;
            LineSeriesMapping.TryGetValue(info.BSSID, out series);
            // A BSSID with no series leaves lastSelectedSeries on the previous series, which was
            // already reset above.
            if (series == null) return;
            var lineSeries = (LineSeries<ObservablePoint>)series;
            // Adding 100 to the count lifts this series above every other one, since none is given
            // a higher ZIndex.
            series.ZIndex = this.SeriesCollection.Count + 100;

            // Alpha 100 keeps the fill translucent so overlapping series stay visible, and
            // GeometryFill reuses the same paint.
            lineSeries.Fill = new SolidColorPaint(new SKColor(info.FillColor.Color.R, info.FillColor.Color.G, info.FillColor.Color.B, 100));
            lineSeries.GeometryFill = lineSeries.Fill;

            // Update the last selected series
            lastSelectedSeries = lineSeries;


            ChannelDetailsLabel.Content = "SSID: " + info.SSID + ", Channel: " + info.OriginalChannel.ToString() +
                ", Width: " + info.OriginalChannelWidth.ToString() + " MHz";
        }

        private string RSSIFormatterFun(double value)
        {
            return (value - 100).ToString() ?? "";
        }

        /// <summary>
        /// Turns an X offset into a channel label only at exact offsets: 11 becomes 2411 and shows
        /// "1", 72 shows "13", 83 shows "14". Every other tick gets an empty string.
        /// </summary>
        private string ChannelFormatter(double value1)
        {
            var actualValue = value1 + 2400; // MHz
            if (actualValue == 2411) return "1";
            if (actualValue == 2416) return "2";
            if (actualValue == 2421) return "3";
            if (actualValue == 2426) return "4";
            if (actualValue == 2431) return "5";
            if (actualValue == 2436) return "6";
            if (actualValue == 2441) return "7";
            if (actualValue == 2446) return "8";
            if (actualValue == 2451) return "9";
            if (actualValue == 2456) return "10";
            if (actualValue == 2461) return "11";
            if (actualValue == 2466) return "12";
            if (actualValue == 2472) return "13";
            if (actualValue == 2483) return "14";
            return "";
        }


        /// <summary>
        /// Empties all four collections and the selection, so a later scan adds every network again
        /// as new, because the duplicate check relies on LineSeriesMapping.
        /// </summary>
        public void PerformCleanup()
        {
            LineSeriesMapping.Clear();
            SeriesCollection.Clear();
            SeriesVisuals.Clear();
            VisualElements.Clear();
            lastSelectedSeries = null;
            ChannelDetailsLabel.Content = "";
        }
        /// <summary>
        /// Applies one scan's changes in a fixed order: additions, then updates, then removals. A
        /// network both added and updated in the same batch therefore already has a series when the
        /// update runs.
        /// </summary>
        public void updateOnScanningDone(Dictionary<string, List<WirelessAPInfo>> aps)
        {
            List<WirelessAPInfo> added = new List<WirelessAPInfo>();

            // A missing key leaves an empty list. A key present with a null value gives null,
            // which is why the null checks below are needed.
            if (aps.ContainsKey("ADDED"))
            {
                added = aps["ADDED"];
            }

            List<WirelessAPInfo> removed = new List<WirelessAPInfo>();

            if (aps.ContainsKey("REMOVED"))
            {
                removed = aps["REMOVED"];
            }

            List<WirelessAPInfo> updated = new List<WirelessAPInfo>();

            if (aps.ContainsKey("UPDATED"))
            {
                updated = aps["UPDATED"];
            }

            if (added != null)
            {
                // ChannelBand below 3 keeps only 2.4 GHz entries.
                List<WirelessAPInfo> aa = added.FindAll(item => item.ChannelBand < 3);

                // The counter restarts at 1 on every call, so ZIndex orders series only within one
                // batch of additions.
                int zOrder = 1;

                foreach (WirelessAPInfo wifiRow in aa)
                {
                    try
                    {
                        // A BSSID already on the chart is skipped, so repeated additions never
                        // create a second series.
                        if (LineSeriesMapping.ContainsKey(wifiRow.BSSID)) continue;

                        var points = GenerateSpectrumGraphsPoints(wifiRow);
                        // Alpha 200 gives a mostly opaque line. The same colour is reused for the
                        // label text.
                        var c = new SKColor(wifiRow.BkColor.Color.R, wifiRow.BkColor.Color.G, wifiRow.BkColor.Color.B, 200);
                        var paint = new SolidColorPaint(c);
                        paint.StrokeThickness = 2;

                        var series = new LiveChartLineSeries
                        {
                            Values = points,
                            Fill = null,
                            GeometrySize = 0,
                            LineSmoothness = 0.05,
                            Tag = wifiRow,
                            Stroke = paint,
                            ZIndex = zOrder
                        };

                        // Calculate x position
                        double xmin = (double)points[1].X.Value;
                        // The label sits over the middle of the flat top. If the top points are at
                        // 32 and 52, x is 42.
                        double xmax = (double)points[2].X.Value;
                        double x = (xmin + xmax) / 2;
                        // Y is the peak plus 4 so the text clears the line. An RSSI of -55 gives a
                        // peak of 45 and a label at 49.
                        LabelVisual label = new LabelVisual
                        {
                            Text = wifiRow.SSID,
                            X = x,
                            Y = (100 - Math.Abs(Convert.ToDouble(wifiRow.RSSI))) + 4,
                            TextSize = 10,
                            Paint = new SolidColorPaint(c) { ZIndex = zOrder },
                            BackgroundColor = new LvcColor(55,71,79,0),
                            Padding = new LiveChartsCore.Drawing.Padding(0),
                            LocationUnit = LiveChartsCore.Measure.MeasureUnit.ChartValues
                        };

                        VisualElements.Add(label);
                        // Dictionary.Add throws on a duplicate BSSID. The catch below logs that
                        // and moves on to the next row.
                        SeriesVisuals.Add(wifiRow.BSSID, label);

                        // The network keeps references to its own series and label.
                        wifiRow.Series = series;
                        wifiRow.SeriesLabel = label;
                        zOrder++;

                        SeriesCollection.Add(series);

                        // The mapping is filled last, after the series is already in
                        // SeriesCollection.
                        LineSeriesMapping.Add(wifiRow.BSSID, series);
                    }
                    catch (Exception ee)
                    {
                        logger.Error(ee);
                    }
                }
            }

            if (updated != null)
            {
                List<WirelessAPInfo> aa = updated.FindAll(item => item.ChannelBand < 3);

                foreach (WirelessAPInfo wifiRow in aa)
                {
                    try
                    {
                        // The indexer throws KeyNotFoundException for a BSSID that was never
                        // added. The catch logs it, and the rest of the batch continues.
                        var series = (ISeries<ObservablePoint>)LineSeriesMapping[wifiRow.BSSID];
                        if (series == null) continue;

                        var label = SeriesVisuals[wifiRow.BSSID];

                        var pointsD = series.Values;

                        // Reassigning Tag makes the series carry the newest scan object for this
                        // BSSID.
                        var y = (100 - Math.Abs(Convert.ToDouble(wifiRow.RSSI)));

                        ((LineSeries<ObservablePoint>)series).Tag = wifiRow;

                        // A channel or width change moves the whole trapezoid, so all four points
                        // and the label's X are rebuilt, and AllChannelsList is recomputed.
                        if (wifiRow.IsChannelORWidthChanged)
                        {
                            pointsD = GenerateSpectrumGraphsPoints(wifiRow);
                            series.Values = pointsD;
                            // This is the same plateau midpoint as in the add path, computed from
                            // the raw MHz values minus 2400.
                            label.X = ((double)(wifiRow.AllGraphPoints[1] + wifiRow.AllGraphPoints[2]) / 2) - 2400;
                        }
                        else if (pointsD.Count() > 2)
                        {
                            // Only the two top points move. The edge points stay at zero and the
                            // existing point objects are updated in place, not replaced.
                            pointsD.ElementAt(1).Y = y;
                            pointsD.ElementAt(2).Y = y;
                        }

                        // The label follows the new peak in both branches.
                        label.Y = y + 4;
                    }
                    catch (Exception ee)
                    {
                        logger.Error("Can't update 2.4GHz for " + wifiRow.ToShortString() + ": " + ee.Message);
                    }
                }
            }

            if (removed != null && removed.Count > 0)
            {
                List<WirelessAPInfo> aa = removed.FindAll(item => item.ChannelBand < 3);

                foreach (WirelessAPInfo wifiRow in aa)
                {
                    try
                    {
                        // Together with the filter above, this limits removal to bands up to 2.4.
                        if (wifiRow.ChannelBand > 2.4) continue;

                        // A BSSID that is not on the chart makes the indexer throw, which is
                        // logged below.
                        var lineSeriesTmp = (ISeries<ObservablePoint>)LineSeriesMapping[wifiRow.BSSID];
                        if (lineSeriesTmp == null) continue;

                        LineSeriesMapping.Remove(wifiRow.BSSID);
                        SeriesCollection.Remove(lineSeriesTmp);

                        // The label leaves both SeriesVisuals and VisualElements, so the two maps
                        // keep matching keys.
                        var plab = SeriesVisuals[wifiRow.BSSID];
                        SeriesVisuals.Remove(wifiRow.BSSID);
                        VisualElements.Remove(plab);
                    }
                    catch (Exception ee)
                    {
                        logger.Error("unable to remove graph - " + wifiRow.BSSID + "(" + ee.Message + ")");
                    }
                }
            }
        }

        /// <summary>
        /// Builds a four-point trapezoid from AllGraphPoints (low edge, plateau start, plateau end,
        /// high edge, in MHz). The edges sit at y = 0 and the plateau at 100 minus the absolute
        /// RSSI, and every X is shifted down by 2400. It also writes AllChannelsList and
        /// AllChannelsText on the network as a side effect.
        /// </summary>
        private ObservablePoint[] GenerateSpectrumGraphsPoints(WirelessAPInfo info)
        {
            int fLow = info.AllGraphPoints[0];
            int f1 = info.AllGraphPoints[1];
            int f2 = info.AllGraphPoints[2];
            int fHigh = info.AllGraphPoints[3];


            MyObservablePoint low = new MyObservablePoint(fLow - 2400, 0);
            low.network = info;
            MyObservablePoint p1 = new MyObservablePoint(f1 - 2400, (100 - Math.Abs(Convert.ToDouble(info.RSSI))));
            p1.network = info;

            MyObservablePoint p2 = new MyObservablePoint(f2 - 2400, (100 - Math.Abs(Convert.ToDouble(info.RSSI))));
            p2.network = info;

            MyObservablePoint high = new MyObservablePoint(fHigh - 2400, 0);
            high.network = info;

            // Each point carries its network, and the MyObservablePoint array is returned through
            // array covariance as ObservablePoint[].
            MyObservablePoint[] ret = new MyObservablePoint[] { low, p1, p2, high };

            // This is the estimated overlap (hardcoded for now)
            List<int> channelOverlapsBelow = new List<int>();
            // Walks up from the low edge in 5 MHz steps, adding the channel of every frequency
            // found in the map. The loop ends only when a found channel reaches OriginalChannel,
            // so it depends on such a frequency lying on that 5 MHz grid.
            int tmp = 0;
            while (tmp < info.OriginalChannel)
            {
                if (FrequencyToChannelNumMapping.ContainsKey(Convert.ToInt32(fLow)))
                {
                    tmp = FrequencyToChannelNumMapping[Convert.ToInt32(fLow)];
                    channelOverlapsBelow.Add(tmp);
                }
                fLow = fLow + 5;
            }

            // This is the estimated overlap (hardcoded for now)
            List<int> channelOverlapsAbove = new List<int>();
            // The upper scan starts at (OriginalChannel + 1) * 5 + 2401. For channel 6 that is
            // 2436, and it then checks 2436, 2441 and so on up to the plateau end f2.
            tmp = (info.OriginalChannel + 1) * 5 + 2400;
            tmp += 1;
            for (int i = tmp; i <= f2; i += 5)
            {
                if (!FrequencyToChannelNumMapping.ContainsKey(Convert.ToInt32(i))) continue;
                int q = FrequencyToChannelNumMapping[Convert.ToInt32(i)];
                channelOverlapsAbove.Add(q);
            }

            channelOverlapsBelow.AddRange(channelOverlapsAbove);

            // Joining the below and above lists can repeat a channel, so duplicates are dropped
            // before the text is built.
            var dist = channelOverlapsBelow.Distinct().ToList();
            info.AllChannelsList = dist;
            info.AllChannelsText = String.Join(", ", dist);
            // With several channels, the original one is quoted. For example, "4, 5, 6, 7, 8" for
            // channel 6 becomes 4, 5, "6", 7, 8.
            if (info.AllChannelsList.Count > 1)
                info.AllChannelsText = info.AllChannelsText.Replace(info.OriginalChannel.ToString() ?? "", "\"" + info.OriginalChannel.ToString() + "\"");

            return ret;
        }

/// <summary>
/// Runs when the pointer leaves a point: it takes the hover visual off the chart if one exists and
/// resets lastPointIndex to -1, meaning no point is hovered.
/// </summary>
private void Myseries_ChartPointPointerHoverLost(IChartView chart, ChartPoint<ObservablePoint, LiveChartsCore.SkiaSharpView.Drawing.Geometries.CircleGeometry, LiveChartsCore.SkiaSharpView.Drawing.Geometries.LabelGeometry> point)
        {
            logger.Debug("Myseries_ChartPointPointerHoverLost - " + point.Index);
            if (tpStackPanel != null)
            {
                VisualElements.Remove(tpStackPanel);
            }
            lastPointIndex = -1;
        }

        /// <summary>
        /// Saving the grid panel as image file
        /// </summary>
        public void SaveCanvasAsImage(object sender, RoutedEventArgs e)
        {
            // A grid that has not been laid out has zero size, which leads to the flyout in the
            // else branch, not an empty bitmap.
            Rect bounds = new Rect(RootGrid.RenderSize);
            if ((int)bounds.Right > 0 && (int)bounds.Bottom > 0)
            {
                // At 96 DPI, one device-independent unit is one pixel, so the image matches the
                // grid's on-screen size.
                RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96d, 96d, PixelFormats.Default);
                renderTargetBitmap.Render(RootGrid);

                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                String fileNamePath = WFSUtils.GetSaveFloorPlanAsImageFilePath("spectrum-graph-24ghz");
                // A null or empty path ends the method without writing a file.
                if (fileNamePath == null || fileNamePath.Length <= 0) return;

                logger.Debug("File Name and path to be saved : " + fileNamePath);
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream())
                {
                    encoder.Save(stream);
                    // MemoryStream.ToArray still returns the written bytes after Close, so the PNG
                    // data is intact for WriteAllBytes.
                    stream.Close();
                    // Write the bitmap to the file
                    System.IO.File.WriteAllBytes(fileNamePath, stream.ToArray());

                    MainWindowViewModel.Instance.ShowFlyout("Graph image saved.", 3, 3);
                    logger.Debug("Graph image saved.");
                }
            }
            else
            {
                MainWindowViewModel.Instance.ShowFlyout("Please select any project.", 0, 3);
            }
        }

        /// <summary>
        /// Renders RootGrid the same way as SaveCanvasAsImage but puts the bitmap on the clipboard,
        /// with the same flyout when the grid has no size.
        /// </summary>
        public void SaveCanvasInClipbord(object sender, RoutedEventArgs e)
        {
            Rect bounds = new Rect(RootGrid.RenderSize);
            if ((int)bounds.Right > 0 && (int)bounds.Bottom > 0)
            {
                RenderTargetBitmap renderTargetBitmap = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96d, 96d, PixelFormats.Default);
                renderTargetBitmap.Render(RootGrid);

                BitmapEncoder encoder = new PngBitmapEncoder();
                encoder.Frames.Add(BitmapFrame.Create(renderTargetBitmap));

                System.Windows.Clipboard.SetImage(renderTargetBitmap);

                MainWindowViewModel.Instance.ShowFlyout("Graph image copied to clipboard.", 3, 3);
            }
            else
            {
                MainWindowViewModel.Instance.ShowFlyout("Please select any project.", 0, 3);
            }
        }
    }
}
