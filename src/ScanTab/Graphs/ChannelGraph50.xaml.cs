/*
 * Draws a 5 GHz spectrum chart in which each access point is a four-point trapezoid line series,
 * placed by its graph points and raised to a height of 100 minus the absolute RSSI, with its SSID
 * as a text label just above the top edge. updateOnScanningDone takes a scan diff keyed ADDED,
 * UPDATED and REMOVED and applies it in that order. It keeps SeriesCollection and VisualElements
 * in step with two BSSID-keyed dictionaries, which later scans and selections use to find a
 * network's series and label. The main view model's selected-network event fills the chosen series
 * and clears the fill on the one chosen before, and PerformCleanup empties all four collections
 * together. Axis labelers turn chart values back into channel numbers, band names and negative
 * RSSI, and two handlers render the grid to a PNG file or to the clipboard.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.IO;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using SkiaSharp;

namespace WiFiScanner.ScanTab.Graphs
{
    /// <summary>
    /// Interaction logic for ChannelGraph50.xaml
    /// </summary>
    public partial class ChannelGraph50 : UserControl
    {
        /// <summary>
        /// Series currently filled as the selection; the next selection event clears its fill
        /// first, and PerformCleanup sets it back to null.
        /// </summary>
        private LineSeries<ObservablePoint> lastSelectedSeries;

        /// <summary>
        /// Series bound to the chart; each entry also has a LineSeriesMapping entry under the same
        /// BSSID.
        /// </summary>
        public ObservableCollection<ISeries> SeriesCollection { get; set; }
        public Func<double, string> Formatter { get; set; }
        /// <summary>
        /// Labeler for the second x axis; it returns a band name only at the four keys of
        /// UNIChannelLabelMapping.
        /// </summary>
        public Func<double, string> UNILabelFormatter { get; set; }
        public Func<double, string> DFSLabelFormatter { get; set; }

        public Axis[] XAxes { get; set; }
        public Axis[] YAxes { get; set; }

        public RectangularSection[] Sections { get; set; }

        public Func<double, string> RSSIFormatter { get; set; }

        /// <summary>
        /// SSID labels, one per plotted network, kept in step with SeriesVisuals.
        /// </summary>
        public ObservableCollection<ChartElement> VisualElements { get; set; }


        // mapping series with wlan sta infos
        private static readonly ILog logger = LogManager.GetLogger(typeof(ChannelGraph50));
        /// <summary>
        /// Static, so every instance shares it; each constructor reloads it from WFSUtils before
        /// any labeler can run.
        /// </summary>
        private static Dictionary<int, int> FrequencyToChannelNumMapping = new Dictionary<int, int>();
        /// <summary>
        /// Static and filled by every constructor with the same four keys, so a second instance
        /// overwrites the entries rather than duplicating them.
        /// </summary>
        private static Dictionary<int, string> UNIChannelLabelMapping = new Dictionary<int, string>();
        /// <summary>
        /// BSSID to series; a network is treated as plotted exactly when its BSSID is a key here.
        /// </summary>
        private Dictionary<String, ISeries> LineSeriesMapping = new Dictionary<String, ISeries>();
        /// <summary>
        /// BSSID to SSID label; it gains and loses entries together with LineSeriesMapping, and the
        /// update and remove paths index it directly.
        /// </summary>
        private Dictionary<String, LabelVisual> SeriesVisuals = new Dictionary<String, LabelVisual>();


        public ChannelGraph50()
        {
            FrequencyToChannelNumMapping = WFSUtils.Get5GHzFrequencyToChannelMapping();
            int baseOffset = 5000;
            // Keys are chart x values: 1*40+180+5000 = 5220, 5*60+5000 = 5300, 5*120+5000 = 5600
            // and 5*153+5000 = 5765. All are multiples of 5, so the 5-step ticks of the second x
            // axis can fall on them.
            UNIChannelLabelMapping[1*40+180+baseOffset] = "UNII-1";
            UNIChannelLabelMapping[5*60+baseOffset] = "UNII-2a";
            UNIChannelLabelMapping[5*120+baseOffset] = "UNII-2c (Extended)";
            UNIChannelLabelMapping[5*153+baseOffset] = "UNII-3";
            InitializeComponent();
            SeriesCollection = new ObservableCollection<ISeries>();
            VisualElements = new ObservableCollection<ChartElement>();
            // The labelers are wrapped in lambdas so the axes below can take them as Func<double,
            // string> properties.
            Formatter = value => { return ChannelFormatter(value); };
            RSSIFormatter = value => { return RSSIFormatterFun(value); };
            UNILabelFormatter = value => { return UNILabelFormatterFun(value); };
            DFSLabelFormatter = value => { return DFSLabelFormatterFun(value); };
            // Lets the XAML bind to the public properties of this control.
            DataContext = this;
            MainWindowViewModel.Instance.SelectedNetworkChangedEvent += Instance_SelectedNetworkChangedEvent;
            XAxes = (new[]
           {
                new Axis
                {
                    // Primary x axis in the same units as the FrequencyToChannelNumMapping keys.
                    // With MinStep 5 forced, ticks run every 5 units across 5135 to 5830, and
                    // ChannelFormatter blanks every tick that is not a mapping key.
                    Name = "Channels",
                    NameTextSize = 12,
                    NamePaint = new SolidColorPaint(SKColors.Gray),
                    LabelsPaint = new SolidColorPaint(SKColors.Gray),
                    MinLimit = 5135,
                    MaxLimit = 5830,
                    // force a small step, only to ensure the label formatter gets called
                    // this way we ensure all bars have an associated label
                    Labeler = Formatter,
                    MinStep = 5,
                    ForceStepToMin = true,
                    TextSize = 10,
                    ShowSeparatorLines = false,
                    LabelsRotation = -40,
                    Padding = new LiveChartsCore.Drawing.Padding(4, 4, 4, 4)
                },
                new Axis
                {
                    Name = "",
                    NameTextSize = 12,
                    NamePaint = new SolidColorPaint(SKColors.Gray),
                    LabelsPaint = new SolidColorPaint(SKColors.Gray),
                    MinLimit = 5135,
                    MaxLimit = 5830,
                    // force a small step, only to ensure the label formatter gets called
                    // this way we ensure all bars have an associated label
                    Labeler = UNILabelFormatter,
                    MinStep = 5,
                    ForceStepToMin = true,
                    TextSize = 10,
                    ShowSeparatorLines = false,
                    Position = AxisPosition.End
                }
            });
            // Y runs from 0 to 100 because each series height is 100 minus the absolute RSSI;
            // RSSIFormatter shifts the tick text back down by 100.
            YAxes = (new[]
            {
                    new Axis
                    {
                    Name = "RSSI",
                    NameTextSize = 12,
                    Labeler = RSSIFormatter,
                    NamePaint = new SolidColorPaint(SKColors.Gray),
                    LabelsPaint = new SolidColorPaint(SKColors.Gray),
                    MinLimit = 0,
                    MaxLimit = 100,
                    TextSize = 12,
                    ShowSeparatorLines = false
                    }

            });
            // Thin strip from y 0 to 0.5 along the baseline, drawn with a 1-pixel stroke.
            var defaultSection = new RectangularSection
            {
                Yi = 0,
                Yj = 0.5,
                Stroke = new SolidColorPaint
                {
                    Color = SKColor.Parse("#F9D648"),
                    StrokeThickness = 1
                }
            };
            // Thin strip from x 5135 to 5136, which is the MinLimit of both x axes, so it marks
            // the left edge of the plot.
            var defaultSection6GHz = new RectangularSection
            {
                Xi = 5135,
                Xj = 5136,
                Stroke = new SolidColorPaint
                {
                    Color = SKColor.Parse("#F9D648"),
                    StrokeThickness = 1
                }
            };
            Sections = (new[]
            {
                defaultSection,
                defaultSection6GHz,
            });
        }

        /// <summary>
        /// Clears the highlight of the previous selection, then highlights the series of the new
        /// one. The handler returns early, leaving nothing highlighted, for null info, for a band
        /// below 5, or for a BSSID that has no plotted series.
        /// </summary>
        private void Instance_SelectedNetworkChangedEvent(WirelessAPInfo info)
        {
            // reset previous selected series
            if (lastSelectedSeries != null)
            {
                // remove highlight from the previously selected bar.
                lastSelectedSeries.Fill = new SolidColorPaint(SKColors.Transparent);
                // Restores the transparent look and drops the series back to a z-index equal to
                // the series count, below the +100 used for a selection.
                lastSelectedSeries.GeometryFill = new SolidColorPaint(SKColors.Transparent);
                lastSelectedSeries.ZIndex = SeriesCollection.Count;
                // Places the label of the newly selected network at its current RSSI plus 4. This
                // only runs when an earlier selection existed.
                if (info != null && SeriesVisuals.ContainsKey(info.BSSID))
                {
                    var visual = SeriesVisuals[info.BSSID];
                    visual.Y = 100 - (Math.Abs(Convert.ToDouble(info.RSSI))) + 4;
                }
            }

            // Cleared before the early returns so a stale description never remains for a network
            // that is not drawn here.
            ChannelDetailsLabel.Content = "";
            // Selections outside this graph's band end here, after the earlier highlight has
            // already been removed.
            if (info == null || info.ChannelBand < 5)
            {
                return;
            }
            ISeries series = null;
            // TryGetValue leaves series null for an unknown BSSID, which is handled just below.
            LineSeriesMapping.TryGetValue(info.BSSID, out series);
            if (series == null)
            {
                // if series is null, return
                return;
            }
            ChannelDetailsLabel.Content = "SSID: " + info.SSID + ", Channel: " + info.OriginalChannel + ", Width: " + info.OriginalChannelWidth + " MHz";
            // Cast to the same LineSeries<ObservablePoint> type that the update and remove paths
            // use.
            var sr = (LineSeries<ObservablePoint>)series;
            // highlight the bar that the user selected
            sr.Fill = new SolidColorPaint(new SKColor(info.FillColor.Color.R, info.FillColor.Color.G, info.FillColor.Color.B, 100));
            sr.GeometryFill = sr.Fill;
            // Count + 100 places the selected series above every series added so far, whose
            // z-orders start at 1 in each batch.
            sr.ZIndex = SeriesCollection.Count + 100;
            logger.Debug("Re added 5.0 series...");
            // Remembered so the next selection event can undo this highlight.
            this.lastSelectedSeries = sr;
        }

        /// <summary>
        /// Reverses the 100 - |RSSI| mapping: a tick at 35 reads "-65", and one at 100 reads "0".
        /// </summary>
        private string RSSIFormatterFun(double value)
        {
            return ((value - 100)).ToString();
        }


        /// <summary>
        /// Rounds the tick value to an int and looks it up. Ticks that do not land on a mapped key
        /// return "", so only channel positions get text.
        /// </summary>
        private string ChannelFormatter(double value1)
        {
            if (FrequencyToChannelNumMapping.ContainsKey(Convert.ToInt32(value1)))
            {
                return FrequencyToChannelNumMapping[Convert.ToInt32(value1)].ToString();
            }
            return "";
        }

        private string UNILabelFormatterFun(double value1)
        {
            if (UNIChannelLabelMapping.ContainsKey(Convert.ToInt32(value1)))
            {
                return UNIChannelLabelMapping[Convert.ToInt32(value1)];
            }
            return "";
        }
        /// <summary>
        /// Shows "DFS Channels" only at 5300 and 5620 after rounding to int; every other value gets
        /// an empty string.
        /// </summary>
        private string DFSLabelFormatterFun(double value1)
        {
            var v = Convert.ToInt32(value1);
            if (v == 5300 || v == 5620)
            {
                return "DFS Channels";
            }
            return "";
        }

        /// <summary>
        /// Applies one scan diff. A missing key leaves an empty list and a null list is skipped, so
        /// the dictionary may hold any subset of the three keys. Networks are added, then updated,
        /// then removed, and each network sits in its own try so one failure is logged without
        /// stopping the rest.
        /// </summary>
        public void updateOnScanningDone(Dictionary<String, List<WirelessAPInfo>> aps)
        {
            if (aps == null)
            {
                return;
            }
            List<WirelessAPInfo> addedAPs = new List<WirelessAPInfo>();
            if (aps.ContainsKey("ADDED"))
            {
                addedAPs = aps["ADDED"];
            }
            List<WirelessAPInfo> removedAPs = new List<WirelessAPInfo>();
            if (aps.ContainsKey("REMOVED"))
            {
                removedAPs = aps["REMOVED"];
            }
            List<WirelessAPInfo> udpatedAPs = new List<WirelessAPInfo>();
            if (aps.ContainsKey("UPDATED"))
            {
                udpatedAPs = aps["UPDATED"];
            }
            if (addedAPs != null)
            {
                // Keeps bands strictly between 3 and 6, so the later band < 3 check cannot match
                // any item in this list.
                List<WirelessAPInfo> addedAPs5GHz = addedAPs.FindAll(item => item.ChannelBand > 3d && item.ChannelBand < 6d);
                // Z-order starts again at 1 on every call, so series added in different scans can
                // share a z-index.
                int zOrder = 1;
                foreach (var info in addedAPs5GHz)
                {
                    try
                    {
                        if (info.ChannelBand < 3)
                        {
                            // 2.4 GHz band; skip
                            continue;
                        }
                        // A BSSID that is already plotted is not added twice, which also keeps the
                        // Dictionary.Add calls below from throwing.
                        if (LineSeriesMapping.ContainsKey(info.BSSID))
                        {
                            // already plotted; skip
                            continue;
                        }
                        var originalPoints = GenerateSpectrumGraphsPoints(info);
                        // Line colour is the network's background colour at alpha 200.
                        SKColor color = new SKColor(info.BkColor.Color.R, info.BkColor.Color.G, info.BkColor.Color.B, 200);
                        SolidColorPaint colorPaint = new SolidColorPaint(color);
                        colorPaint.StrokeThickness = 2;
                        LiveChartLineSeries series = new LiveChartLineSeries
                        {
                            Values = originalPoints,
                            Fill = null,  // no fill, removed default fill
                            GeometrySize = 0,
                            LineSmoothness = 0.05,
                            Tag = info,
                            Stroke = colorPaint,
                            ZIndex = zOrder,
                        };

                        // make visual text
                        var p1x = (double)originalPoints[1].X;
                        // The label is centred over the flat top of the trapezoid. For example,
                        // points 1 and 2 at 5170 and 5190 put it at 5180.
                        var p2x = (double)originalPoints[2].X;
                        var yWhere = (p1x + p2x) / 2;
                        var visual = new LabelVisual
                        {
                            Text = info.SSID,
                            X = yWhere,
                            Y = 100 - (Math.Abs(Convert.ToDouble(info.RSSI))) + 4,
                            TextSize = 10,
                            Paint = new SolidColorPaint(color) { ZIndex = zOrder },
                            BackgroundColor = new LiveChartsCore.Drawing.LvcColor(55, 71, 79, 0),
                            Padding = new LiveChartsCore.Drawing.Padding(0, 0, 0, 0),
                            LocationUnit = LiveChartsCore.Measure.MeasureUnit.ChartValues
                        };

                        // VisualElements and SeriesVisuals are added before the series. If
                        // SeriesVisuals.Add throws, the label stays in VisualElements with no
                        // series.
                        VisualElements.Add(visual);
                        this.SeriesVisuals.Add(info.BSSID, visual);
                        zOrder++;
                        // The series and label are also stored on the network object itself, in
                        // addition to this control's dictionaries.
                        info.Series = series;
                        info.SeriesLabel = visual;
                        SeriesCollection.Add(series);

                        // Added last, so a failure earlier in this block leaves the BSSID unmapped
                        // and a later scan can try to add it again.
                        LineSeriesMapping.Add(info.BSSID, series);
                    }
                    catch (Exception ex)
                    {
                        logger.Error(ex);
                    }
                }
            }
            if (udpatedAPs != null)
            {
                List<WirelessAPInfo> updatedAPs5GHz = udpatedAPs.FindAll(item => item.ChannelBand > 3d && item.ChannelBand < 6d);
                foreach (var info in updatedAPs5GHz)
                {
                    try
                    {
                        if (info.ChannelBand < 3)
                        {
                            // 2.4 GHz band; skip
                            continue;
                        }
                        // Updates only apply to networks this control has plotted; others are
                        // skipped without logging.
                        if (!LineSeriesMapping.ContainsKey(info.BSSID))
                        {
                            // not plotted; skip
                            continue;
                        }
                        LiveChartsCore.SkiaSharpView.LineSeries<ObservablePoint> destination_series =
                            (LiveChartsCore.SkiaSharpView.LineSeries<ObservablePoint>)LineSeriesMapping[info.BSSID];
                        if (destination_series == null)
                        {
                            continue;
                        }
                        var destination_label = SeriesVisuals[info.BSSID];
                        IReadOnlyCollection<ObservablePoint> points = destination_series.Values;
                        // Same height formula as the points, for example RSSI -70 gives 30.
                        double updateRSSI = 100 - Math.Abs(Convert.ToDouble(info.RSSI));
                        destination_series.Tag = info;
                        // When the channel or width changed, the four points are rebuilt from
                        // info.AllGraphPoints and the label is re-centred on the new top edge.
                        if (info.IsChannelORWidthChanged)
                        {
                            // Channel and/or channel width changed. regenerate points for series updates
                            points = GenerateSpectrumGraphsPoints(info);
                            destination_series.Values = points;
                            // Reads the midpoint directly from AllGraphPoints, which matches the
                            // new points 1 and 2 produced by GenerateSpectrumGraphsPoints.
                            destination_label.X = (info.AllGraphPoints[1] + info.AllGraphPoints[2]) / 2d;
                        }
                        else if (points.Count() > 2)
                        {
                            // just Change RSSI
                            points.ElementAt(1).Y = updateRSSI;
                            // Otherwise only the two top points change height in place, while the
                            // base points stay at 0 and the existing point objects are kept.
                            points.ElementAt(2).Y = updateRSSI;
                        }
                        // Applied in both branches so the label always sits 4 units above the top
                        // edge.
                        destination_label.Y = updateRSSI + 4;
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Can't update 5GHz for " + info.ToShortString() + ": " + ex.Message);
                    }
                }
            }
            if (removedAPs != null && removedAPs.Count > 0)
            {
                // Uses the same band filter as the add and update paths.
                List<WirelessAPInfo> removedAPs5GHz = removedAPs.FindAll(item => item.ChannelBand > 3d && item.ChannelBand < 6d);
                foreach (var info in removedAPs5GHz)
                {
                    try
                    {
                        if (info.ChannelBand < 3)
                        {
                            // 2.4 GHz band; skip
                            continue;
                        }
                        // The indexer throws KeyNotFoundException for a BSSID that was never
                        // plotted; the catch below logs this at Debug level.
                        LiveChartsCore.SkiaSharpView.LineSeries<ObservablePoint> destination_series =
                            (LiveChartsCore.SkiaSharpView.LineSeries<ObservablePoint>)LineSeriesMapping[info.BSSID];
                        if (destination_series == null)
                        {
                            continue;
                        }
                        // remove series mapping
                        this.LineSeriesMapping.Remove(info.BSSID);
                        // The series and its label are removed from both the bound collections and
                        // the dictionaries, keeping all four in step.
                        SeriesCollection.Remove(destination_series);
                        var destination_label = SeriesVisuals[info.BSSID];
                        SeriesVisuals.Remove(info.BSSID);
                        VisualElements.Remove(destination_label);
                    }
                    catch (Exception ex)
                    {
                        logger.Debug("Can't remove 5GHz; " + ex.Message);
                    }
                }
            }
        }

        /// <summary>
        /// Builds the trapezoid from the network's four graph positions: base corners at y 0, and
        /// the two inner points at 100 - |RSSI|. Every point carries the network so a point can be
        /// traced back to its access point.
        /// </summary>
        private ObservablePoint[] GenerateSpectrumGraphsPoints(WirelessAPInfo info)
        {
            var leftMargin = info.AllGraphPoints[0];
            var startPMargin = info.AllGraphPoints[1];
            var endPMargin = info.AllGraphPoints[2];
            var rightMargin = info.AllGraphPoints[3];
            var firstPoint = new MyObservablePoint(leftMargin, 0);
            firstPoint.network = info;
            ObservablePoint[] originalPoints = {
                                    firstPoint,
                                    new MyObservablePoint(startPMargin, (100 - Math.Abs(Convert.ToDouble(info.RSSI)))) { network = info },
                                    new MyObservablePoint(endPMargin, (100 - Math.Abs(Convert.ToDouble(info.RSSI)))) { network = info },
                                    new MyObservablePoint(rightMargin, 0) { network = info }
                                };
            return originalPoints;
        }

        /// <summary>
        /// Empties the series, labels and both mappings together and forgets the selection, so the
        /// next scan re-adds every network as new.
        /// </summary>
        public void PerformCleanup()
        {
            LineSeriesMapping.Clear();
            SeriesCollection.Clear();
            SeriesVisuals.Clear();
            VisualElements.Clear();
            this.lastSelectedSeries = null;
            this.ChannelDetailsLabel.Content = "";
        }

        /// <summary>
        /// Renders RootGrid at 96 DPI, so its size in device-independent units maps one to one to
        /// pixels, and encodes it as PNG.
        /// </summary>
        public void SaveCanvasAsImage(object sender, RoutedEventArgs e)
        {
            // Save chart as image
            Rect bounds = new Rect(RootGrid.RenderSize);
            // A grid with no rendered size, such as one not yet laid out, gives a zero width or
            // height, and the user is told to select a project.
            if ((int)bounds.Right > 0 && (int)bounds.Bottom > 0)
            {
                var rtb = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96d, 96d, System.Windows.Media.PixelFormats.Default);
                rtb.Render(RootGrid);
                BitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                string saveFilePath = WFSUtils.GetSaveFloorPlanAsImageFilePath("spectrum-graph-5ghz");
                // A null or empty path from WFSUtils means nothing is written.
                if (saveFilePath != null && saveFilePath.Length > 0)
                {
                    logger.Debug("File Name and path to be saved : " + saveFilePath);
                    MemoryStream ms = new MemoryStream();
                    // The PNG is encoded into memory and the bytes are then written to the chosen
                    // path in one call.
                    pngEncoder.Save(ms);
                    ms.Close();
                    File.WriteAllBytes(saveFilePath, ms.ToArray());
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
        /// Renders RootGrid the same way as SaveCanvasAsImage but puts the bitmap on the clipboard
        /// instead of writing a file.
        /// </summary>
        public void SaveCanvasInClipbord(object sender, RoutedEventArgs e)
        {
            // Save chart as image
            Rect bounds = new Rect(RootGrid.RenderSize);
            if ((int)bounds.Right > 0 && (int)bounds.Bottom > 0)
            {
                var rtb = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96d, 96d, System.Windows.Media.PixelFormats.Default);
                rtb.Render(RootGrid);
                BitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(rtb));
                // The clipboard receives the rendered bitmap itself, not the PNG encoder's output.
                Clipboard.SetImage(rtb);

                MainWindowViewModel.Instance.ShowFlyout("Graph image copied to clipboard.", 3, 3);
            }
            else
            {
                MainWindowViewModel.Instance.ShowFlyout("Please select any project.", 0, 3);
            }
        }

    }
}
