/*
 * Plots 6 GHz access points as trapezoid outlines on a LiveCharts chart. The X axis runs in MHz
 * from 5925 to 7115, and the Y axis is 100 minus the absolute RSSI. The constructor fills static
 * frequency lookup tables, builds the axes and edge sections, exposes everything through
 * DataContext = this, and subscribes to the view model's selection event. updateOnScanningDone
 * applies a scan diff in the order added, updated, removed, tracking each series and its SSID
 * label by BSSID. Selection fills one series and clears the previous fill, and PerformCleanup
 * empties all per-network state.
 */
using log4net;
using LiveChartsCore;
using LiveChartsCore.Defaults;
using LiveChartsCore.Drawing;
using LiveChartsCore.Kernel;
using LiveChartsCore.Measure;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.SkiaSharpView.Drawing.Geometries;
using LiveChartsCore.SkiaSharpView.Painting;
using LiveChartsCore.SkiaSharpView.VisualElements;
using SkiaSharp;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Drawing;
using System.Collections.ObjectModel;
using System.Windows.Media.Imaging;
using Brushes = System.Windows.Media.Brushes;
using MenuItem = System.Windows.Controls.MenuItem;
using Point = System.Windows.Point;
using Color = System.Windows.Media.Color;
using Clipboard = System.Windows.Clipboard;
using System.Windows.Media;

namespace WiFiScanner.ScanTab.Graphs
{
    /// <summary>
    /// Interaction logic for ChannelGraph6GHz.xaml
    /// </summary>
    public partial class ChannelGraph6GHz : UserControl
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(ChannelGraph6GHz));

        /// <summary>
        /// Keyed by BSSID. A key is present exactly for the networks AddGraph has plotted, and that
        /// key is what update, remove and selection use to find their series.
        /// </summary>
        private Dictionary<string, ISeries> LineSeriesMapping = new Dictionary<string, ISeries>();
        /// <summary>
        /// Keyed by BSSID, parallel to LineSeriesMapping; it holds the SSID label drawn above each
        /// plotted network.
        /// </summary>
        private Dictionary<string, LabelVisual> SeriesVisuals = new Dictionary<string, LabelVisual>();
        /// <summary>
        /// Series shown on the chart; Count also serves as a baseline ZIndex when a selection is
        /// reset or raised.
        /// </summary>
        public ObservableCollection<ISeries> SeriesCollection { get; set; }

        /// <summary>
        /// Chart-level visuals; here only the SSID labels created by AddGraph.
        /// </summary>
        public ObservableCollection<ChartElement> VisualElements { get; set; }


        public Func<double, string> Formatter { get; set; }
        public Func<double, string> UNILabelFormatter { get; set; }
        public Func<double, string> PCSChannelFormatter { get; set; }
        public Func<double, string> DFSLabelFormatter { get; set; }

        public Axis[] XAxes { get; set; }
        public Axis[] YAxes { get; set; }

        public RectangularSection[] Sections { get; set; }
        public Func<double, string> RSSIFormatter { get; set; }

        /// <summary>
        /// The series currently drawn filled, so the next selection change can make it transparent
        /// again; null when nothing is filled.
        /// </summary>
        private LineSeries<ObservablePoint> lastSelectedSeries = null;

        // for Static Frequency to Channel Number mapping

        static Dictionary<int, int> FrequencyToChannelNumMapping = new Dictionary<int, int>();
        /// <summary>
        /// PCS channel frequencies; ChannelFormatter leaves these frequencies blank on the channel
        /// axis.
        /// </summary>
        static Dictionary<int, int> FrequencyToPCSChannelNumMapping = new Dictionary<int, int>();
        /// <summary>
        /// Frequency in MHz to band caption, read by UNILabelFormatterFun.
        /// </summary>
        static Dictionary<int, string> UNIChannelLabelMapping = new Dictionary<int, string>();
        static List<int> PCSChannels = new List<int>();

        public ChannelGraph6GHz()
        {
            // Reassigned on every construction, while the other static tables are filled by the
            // statements that follow.
            FrequencyToChannelNumMapping = WFSUtils.GetSixGHzFrequencyToChannelMappings();
            PCSChannels.Add(5);
            PCSChannels.Add(21);
            PCSChannels.Add(37);
            PCSChannels.Add(53);
            PCSChannels.Add(69);
            PCSChannels.Add(85);
            PCSChannels.Add(101);
            PCSChannels.Add(117);
            PCSChannels.Add(133);
            PCSChannels.Add(149);
            PCSChannels.Add(165);
            PCSChannels.Add(181);
            PCSChannels.Add(197);
            PCSChannels.Add(213);
            PCSChannels.Add(229);


            // Base frequency for the offsets below: a frequency key is 5945 plus an offset in MHz.
            int freqOffset = 5945;


            // populating PCS Channel mapping
            for(int i =0; i<PCSChannels.Count; i++)
            {
                // Key is 5945 plus 5 times the channel number, e.g. channel 5 gives 5970 and
                // channel 229 gives 7090.
                FrequencyToPCSChannelNumMapping[freqOffset + 5 * PCSChannels[i]] = PCSChannels[i];
            }


            // Band captions sit at 6170, 6470, 6680 and 7000 MHz; only those exact integer tick
            // values get text.
            UNIChannelLabelMapping[225 + freqOffset] = "UNII-5";
            UNIChannelLabelMapping[525 + freqOffset] = "UNII-6";
            UNIChannelLabelMapping[735 + freqOffset] = "UNII-7";
            UNIChannelLabelMapping[1055 + freqOffset] = "UNII-8";
            // Builds the XAML tree so named elements such as ChannelDetailsLabel and RootGrid
            // exist before the handlers below use them.
            InitializeComponent();
            SeriesCollection = new ObservableCollection<ISeries>();
            VisualElements = new ObservableCollection<ChartElement>();
            Formatter = ChannelFormatter;
            UNILabelFormatter = UNILabelFormatterFun;
            DFSLabelFormatter = DFSLabelFormatterFun;
            PCSChannelFormatter = PCSChannelFormatterFun;
            RSSIFormatter = RSSIFormatterFun;
            // The control is its own data source, so the public collections, axes and sections set
            // here are what the chart reads.
            DataContext = this;
            // primary channel axis
            XAxes = new Axis[]
           {
                new Axis
                {

                    // All three X axes share the 5925–7115 range and a forced 5 MHz step, so every
                    // labeler is asked about each 5 MHz value. Each labeler returns text only for
                    // frequencies in its table.
                    Name = "Channels",
                    NameTextSize = 12,
                    NamePaint = new SolidColorPaint(SKColors.Gray),
                    LabelsPaint = new SolidColorPaint(SKColors.Gray),

                    MinLimit = 5925,
                    MaxLimit = 7115,
                    Labeler = Formatter,
                    MinStep = 5, // channel step is 5 Mhz, we don't want the label to break
                    ForceStepToMin = true, // if not set, the labels might break / rotate
                    TextSize = 10,
                    ShowSeparatorLines=false

                },
                new Axis
                {
                    // Use the Name property to set the axis name.
                    Name = "",
                    NameTextSize = 12,

                    Padding = new LiveChartsCore.Drawing.Padding(0),
                    NamePaint = new SolidColorPaint(SKColors.Gray),
                    LabelsPaint = new SolidColorPaint(SKColors.Gray),

                    MinLimit = 5925,
                    MaxLimit = 7115,
                    Labeler = DFSLabelFormatter,
                    MinStep = 5, // channel step is 5 Mhz, we don't want the label to break
                    ForceStepToMin = true, // if not set, the labels might break / rotate
                    TextSize = 10,
                    ShowSeparatorLines=false,
                    Position = AxisPosition.End,

                },
                 new Axis
                {
                    // Use the Name property to set the axis name.
                    Name = "",
                    NameTextSize = 12,
                    Padding = new LiveChartsCore.Drawing.Padding(0),

                    NamePaint = new SolidColorPaint(SKColors.Gray),
                    LabelsPaint = new SolidColorPaint(SKColors.Gray),

                    MinLimit = 5925,
                    MaxLimit = 7115,
                    Labeler = UNILabelFormatter,
                    MinStep = 5, // channel step is 5 Mhz, we don't want the label to break
                    ForceStepToMin = true, // if not set, the labels might break / rotate
                    TextSize = 10,
                    ShowSeparatorLines=false,
                    Position = AxisPosition.End,

                }


           };
            // Y runs 0..100 in chart units; RSSIFormatter turns each unit back into dBm, e.g. 0
            // shows as -100 and 70 as -30.
            YAxes = new Axis[]
           {
               new Axis
               {
                   // Use the Name property to set the axis name.
                   Name = "RSSI",
                   NameTextSize = 12,
                   NamePaint = new SolidColorPaint(SKColors.Gray),
                   LabelsPaint = new SolidColorPaint(SKColors.Gray),

                   MinLimit = 0,
                   MaxLimit = 100,
                   Labeler = RSSIFormatter,
                   TextSize = 12,
                   ShowSeparatorLines=false
               }
           };

            // Two thin bands drawn with a yellow stroke: one along the bottom (Y 0 to 0.5) and one
            // along the left edge (X 5925 to 5926).
            Sections = new RectangularSection[]
            {
                    new RectangularSection
                    {
                        Yi = 0,
                        Yj = 0.5,
                        Stroke = new SolidColorPaint
                        {
                            Color = SKColor.Parse("#F9D648"),
                            StrokeThickness = 1,
                        }
                    },
                    new RectangularSection
                    {
                        Xi  = 5925,
                        Xj = 5926,
                        Stroke = new SolidColorPaint
                        {
                            Color = SKColor.Parse("#F9D648"),
                            StrokeThickness = 1,
                        }
                    }
            };
            // Selection changes raised anywhere in the view model drive the fill highlighting in
            // Instance_SelectedNetworkChangedEvent.
            MainWindowViewModel.Instance.SelectedNetworkChangedEvent += Instance_SelectedNetworkChangedEvent;
        }


        /// <summary>
        /// Receives the new selection, or null for none, and moves the fill highlight to that
        /// network's series.
        /// </summary>
        private void Instance_SelectedNetworkChangedEvent(WirelessAPInfo info)
        {
            ChannelDetailsLabel.Content = "";
            if (lastSelectedSeries != null)
            {
                // Un-highlights the previous pick. Its ZIndex becomes the current series count
                // rather than the zIdx it was created with.
                lastSelectedSeries.Fill = new SolidColorPaint(SKColors.Transparent);
                lastSelectedSeries.GeometryFill = new SolidColorPaint(SKColors.Transparent);
                lastSelectedSeries.ZIndex = SeriesCollection.Count;
                // Re-places the newly selected network's label at its current RSSI plus 4, e.g.
                // RSSI -62 puts it at 42.
                if (info != null && SeriesVisuals.ContainsKey(info.BSSID))
                {
                    LabelVisual labelVisual = SeriesVisuals[info.BSSID];
                    labelVisual.Y = 100-Math.Abs(Convert.ToDouble(info.RSSI)) + 4;
                }
            }
            // Band values below 5 stop here. Networks that were never plotted stop at the lookup
            // below, since updateOnScanningDone only plots bands above 5.
            if (info == null || info.ChannelBand < 5)
            {
                return;
            }
            ISeries series = null;
            LineSeriesMapping.TryGetValue(info.BSSID, out series);
            if (series == null)
            {
                return;
            }
            // Caption uses the network's original channel and width, not the plotted frequencies.
            ChannelDetailsLabel.Content = "SSID: " + info.SSID + ", Channel: " + info.OriginalChannel + ", Width: " + info.OriginalChannelWidth + " MHz";
            // Cast requires the stored series to be a LineSeries<ObservablePoint>.
            LineSeries<ObservablePoint> selectedFillSeries = (LineSeries<ObservablePoint>)series;
            // Fill takes the network's FillColor RGB at alpha 100 of 255, so overlapping outlines
            // stay visible through it.
            selectedFillSeries.Fill = new SolidColorPaint(new SKColor(info.FillColor.Color.R, info.FillColor.Color.G, info.FillColor.Color.B, 100));
            selectedFillSeries.GeometryFill = selectedFillSeries.Fill;
            // Count + 100 exceeds every zIdx and reset ZIndex assigned in this class, so the
            // selection draws on top.
            selectedFillSeries.ZIndex = SeriesCollection.Count + 100;
            lastSelectedSeries = selectedFillSeries;
        }
        /// <summary>
        /// Labels the primary X axis. Rounds the tick value to an integer MHz and returns the
        /// channel number if the 6 GHz table has it, blank otherwise; PCS frequencies are also
        /// returned blank.
        /// </summary>
        private string ChannelFormatter(double value1)
        {
            int channelFrequency = Convert.ToInt32(value1);
            if (FrequencyToChannelNumMapping.ContainsKey(channelFrequency) && !FrequencyToPCSChannelNumMapping.ContainsKey(channelFrequency))
            {
                return FrequencyToChannelNumMapping[channelFrequency].ToString() ?? "";
            }
            return "";
        }
        /// <summary>
        /// Rounds to integer MHz and returns the PCS channel number, e.g. 5970 yields "5"; other
        /// values yield "".
        /// </summary>
        private string PCSChannelFormatterFun(double value1)
        {
            int channelFrequency = Convert.ToInt32(value1);
            if (FrequencyToPCSChannelNumMapping.ContainsKey(channelFrequency))
            {
                return FrequencyToPCSChannelNumMapping[channelFrequency].ToString() ?? "";
            }
            return "";
        }
        /// <summary>
        /// Rounds to integer MHz and returns the UNII band caption at the four keyed frequencies;
        /// every other tick is blank.
        /// </summary>
        private string UNILabelFormatterFun(double value1)
        {
            int channelFrequency = Convert.ToInt32(value1);
            if (UNIChannelLabelMapping.ContainsKey(channelFrequency))
            {
                return UNIChannelLabelMapping[channelFrequency] ?? "";
            }
            return "";
        }

        /// <summary>
        /// Inverse of the 100 - |RSSI| mapping used for plotting, e.g. 35 becomes "-65".
        /// </summary>
        private string RSSIFormatterFun(double value)
        {
            return (value - 100).ToString() ?? "";
        }
        /// <summary>
        /// Always returns "", so the second End-positioned axis shows no tick text.
        /// </summary>
        private string DFSLabelFormatterFun(double value1)
        {
            return "";
        }

        /// <summary>
        /// Applies one scan diff. Missing keys, and null lists under them, are treated as no
        /// networks. Only entries with ChannelBand above 5 are touched.
        /// </summary>
        public void updateOnScanningDone(Dictionary<string, List<WirelessAPInfo>> aps)
        {

            List<WirelessAPInfo> networks2Add = new List<WirelessAPInfo>();
            if (aps.ContainsKey("ADDED"))
            {
                networks2Add = aps["ADDED"];
            }
            List<WirelessAPInfo> networks2Remove = new List<WirelessAPInfo>();
            if (aps.ContainsKey("REMOVED"))
            {
                networks2Remove = aps["REMOVED"];
            }

            List<WirelessAPInfo> networks2Update = new List<WirelessAPInfo>();
            if (aps.ContainsKey("UPDATED"))
            {
                networks2Update = aps["UPDATED"];
            }
            // Shared by the add pass and by updates that turn out to be new. It restarts at 1 on
            // each call, so the order holds only among series created in the same call.
            int zIdx = 1; // for controlling drawing order of all the graphs
            if (networks2Add != null)
            {
                var networksPassed = networks2Add.FindAll(item => (item.ChannelBand > 5));
                foreach (var network in networksPassed)
                {
                    AddGraph(network, zIdx);
                    zIdx++;
                }
            }
            if (networks2Update != null)
            {
                // Updates for networks not yet plotted fall through to AddGraph, so an UPDATED
                // entry can create a graph.
                var networksPassed = networks2Update.FindAll(item => (item.ChannelBand > 5));

                foreach (var network in networksPassed)
                {
                    // Errors are caught per network and logged, so one bad entry does not stop the
                    // rest; a missing SeriesVisuals key lands here too.
                    try
                    {
                        if (!LineSeriesMapping.ContainsKey(network.BSSID))
                        {
                            AddGraph(network, zIdx);
                            zIdx++;
                            continue;
                        }
                        var aseries = (LiveChartsCore.ISeries<LiveChartsCore.Defaults.ObservablePoint>)LineSeriesMapping[network.BSSID];
                        if (aseries == null)
                        {
                            continue;
                        }
                        var visualForBSSID = SeriesVisuals[network.BSSID];
                        var aPoints = aseries.Values;

                        ((LineSeries<ObservablePoint>)aseries).Tag = network;

                        // Plateau height, e.g. RSSI -70 gives 30.
                        var yOffset = 100 - Math.Abs(Convert.ToDouble(network.RSSI));

                        if (network.IsChannelORWidthChanged)
                        {
                            // A new channel or width moves the trapezoid, so the whole point array
                            // is rebuilt. The label is re-centred on the new plateau midpoint
                            // taken from AllGraphPoints[1] and [2].
                            aPoints = GenerateSpectrumGraphsPoints(network);
                            aseries.Values = aPoints;
                            visualForBSSID.X = (network.AllGraphPoints[1] + network.AllGraphPoints[2]) / 2d;
                        }
                        else
                        {
                            // Otherwise only the two plateau points are raised or lowered in
                            // place; the start and end points stay at 0.
                            if (aPoints.Count() > 2)
                            {
                                aPoints.ElementAt(1).Y = yOffset;
                                aPoints.ElementAt(2).Y = yOffset;
                            }
                        }

                        // Label floats 4 units above the plateau.
                        visualForBSSID.Y = yOffset + 4;

                    }
                    catch (Exception ex)
                    {
                        logger.Error("Can't update 6GHz for " + network.ToShortString() + ": " + ex.Message);
                    }
                }
            }
            if (networks2Remove != null && networks2Remove.Count > 0)
            {
                // Removals run last, so a BSSID listed as both updated and removed ends up off the
                // chart.
                var networksPassed = networks2Remove.FindAll(item => (item.ChannelBand > 5));

                foreach (var network in networksPassed)
                {

                    // A network that was never plotted here has no series to remove.
                    if (!LineSeriesMapping.ContainsKey(network.BSSID)) continue;
                    var series = (LiveChartsCore.ISeries<LiveChartsCore.Defaults.ObservablePoint>)LineSeriesMapping[network.BSSID];
                    if (series != null)
                    {
                        // Drops the series and its label from both the lookups and the displayed
                        // collections, keeping the four collections in step.
                        LineSeriesMapping.Remove(network.BSSID);
                        SeriesCollection.Remove(series);

                        LabelVisual label = SeriesVisuals[network.BSSID];
                        SeriesVisuals.Remove(network.BSSID);
                        VisualElements.Remove(label);
                    }
                }
            }

        }

        /// <summary>
        /// Builds one outlined trapezoid plus its SSID label and registers both under the BSSID. A
        /// BSSID that is already plotted is ignored, and exceptions are logged rather than thrown.
        /// </summary>
        private void AddGraph(WirelessAPInfo info, int zIdx)
        {
            try
            {
                if (LineSeriesMapping.ContainsKey(info.BSSID))
                {
                    return;
                } // already exist do not add

                var points = GenerateSpectrumGraphsPoints(info);
                // Outline uses BkColor at alpha 200; the label paint reuses the same colour.
                var color = new SKColor(info.BkColor.Color.R, info.BkColor.Color.G, info.BkColor.Color.B, 200);
                var stroke = new SolidColorPaint(color)
                {
                    StrokeThickness = 2
                };

                // Fill stays null until selection sets one. GeometrySize 0 hides point markers,
                // leaving only the line.
                LiveChartLineSeries graph = new LiveChartLineSeries()
                {
                    Values = points,
                    Fill = null,
                    GeometrySize = 0,
                    LineSmoothness = 0.05,
                    Tag = info,
                    Stroke = stroke,
                    ZIndex = zIdx
                };

                // Label X is the midpoint of the two plateau points, e.g. 6002 and 6018 give 6010.
                double midX = (double) (points[1].X + points[2].X)/2;
                // LocationUnit ChartValues places the label in data coordinates, so X is MHz and Y
                // is the 0..100 scale. The background alpha is 0, so nothing is drawn behind the
                // text.
                LabelVisual myLabel = new LabelVisual
                {
                    Text = info.SSID,
                    X = midX,
                    Y = 100-Math.Abs(Convert.ToDouble(info.RSSI)) + 4,
                    TextSize = 10,
                    Paint = new SolidColorPaint(color)
                    {
                        ZIndex = zIdx,
                    },
                    BackgroundColor = new LiveChartsCore.Drawing.LvcColor(55, 71, 79, 0),
                    Padding = new LiveChartsCore.Drawing.Padding(0),
                    LocationUnit = MeasureUnit.ChartValues,

                };

                VisualElements.Add(myLabel);
                SeriesVisuals.Add(info.BSSID, myLabel);

                // Stores the series and label back on the network object as well as in this
                // control's lookups.
                info.Series = graph;
                info.SeriesLabel = myLabel;
                SeriesCollection.Add(graph);
                LineSeriesMapping.Add(info.BSSID, graph);
            }
            catch (Exception ex)
            {
                logger.Error("Unable to add 6GH graph: ", ex);
            }

        }
        /// <summary>
        /// Empties every per-network collection and the selection state. The static frequency
        /// tables and the event subscription are left as they are.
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
        /// Snapshots RootGrid at its current render size and 96 DPI, encodes it as PNG and writes
        /// it to the chosen path. A zero width or height shows an error flyout instead.
        /// </summary>
        public void SaveCanvasAsImage(object sender, RoutedEventArgs e)
        {
            var Rect = new Rect(RootGrid.RenderSize);
            if ((int)Rect.Right > 0 && (int)Rect.Bottom > 0)
            {
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)Rect.Right, (int)Rect.Bottom, 96d, 96d, System.Windows.Media.PixelFormats.Default);
                rtb.Render(RootGrid);
                BitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(rtb));

                // A null or empty path skips the write and the success flyout.
                string fileNameAndPath = WFSUtils.GetSaveFloorPlanAsImageFilePath("spectrum-graph-6ghz");

                if (fileNameAndPath != null && fileNameAndPath.Length > 0)
                {
                    logger.Debug("File Name and path to be saved : " + fileNameAndPath);
                    System.IO.MemoryStream ms = new System.IO.MemoryStream();

                    // The encoder fills the memory stream; ToArray still returns its bytes after
                    // Close.
                    pngEncoder.Save(ms);
                    ms.Close();

                    System.IO.File.WriteAllBytes(fileNameAndPath, ms.ToArray());
                    MainWindowViewModel.Instance.ShowFlyout("Graph image saved.", FlyoutMessageType.Success, 3);
                    logger.Debug("Graph image saved.");
                }
            }
            else
            {
                MainWindowViewModel.Instance.ShowFlyout("Please select any project.", FlyoutMessageType.Error, 3);
            }
        }
        
        /// <summary>
        /// Builds a four-point trapezoid from AllGraphPoints[0..3], which must hold at least four X
        /// values. Example: 6000, 6002, 6018, 6020 with RSSI -60 yield (6000,0), (6002,40),
        /// (6018,40), (6020,0).
        /// </summary>
        private ObservablePoint[] GenerateSpectrumGraphsPoints(WirelessAPInfo info)
        {

            var StartXP = info.AllGraphPoints[0];
            var MidPointLeftXP = info.AllGraphPoints[1];
            var MidPointRightXP = info.AllGraphPoints[2];
            var EndXP = info.AllGraphPoints[3];

            // Each point carries its network as well as its coordinates.
            var p1 = new MyObservablePoint(StartXP, 0) { network = info }; // it needs to be constantly here to make it ascending
            ObservablePoint[] points = new ObservablePoint[] { p1,
                new MyObservablePoint(MidPointLeftXP, 100-Math.Abs(Convert.ToDouble(info.RSSI))){ network = info }, //RSSI is usually negative number
                new MyObservablePoint(MidPointRightXP, 100-Math.Abs(Convert.ToDouble(info.RSSI))){ network = info }, //RSSI is usually negative number
                new MyObservablePoint(EndXP, 0) { network = info }};

            return points;

        }
        
        /// <summary>
        /// Renders RootGrid the same way as SaveCanvasAsImage but puts the bitmap on the clipboard.
        /// A zero render size gives the same error flyout.
        /// </summary>
        public void SaveCanvasInClipbord(object sender, RoutedEventArgs e)
        {
            var Rect = new Rect(RootGrid.RenderSize);
            if ((int)Rect.Right > 0 && (int)Rect.Bottom > 0)
            {
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)Rect.Right, (int)Rect.Bottom, 96d, 96d, System.Windows.Media.PixelFormats.Default);
                rtb.Render(RootGrid);
                BitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(rtb));

                Clipboard.SetImage(rtb);
                MainWindowViewModel.Instance.ShowFlyout("Graph image copied to clipboard.", FlyoutMessageType.Success, 3);
            }
            else
            {
                MainWindowViewModel.Instance.ShowFlyout("Please select any project.", FlyoutMessageType.Error, 3);
            }
        }
    }
}
