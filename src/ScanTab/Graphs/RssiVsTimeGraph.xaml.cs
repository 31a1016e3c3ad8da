/*
 * Keeps one line per access point on a LiveCharts Cartesian chart, fed by scan results that
 * updateOnScanningDone receives as ADDED, UPDATED and REMOVED lists. Each line holds thirteen
 * points, oldest first, and every update drops the first point and appends the newest reading, so
 * the window slides one slot per scan. BSSID keys in LineSeriesMapping link both the scan results
 * and the selection event from MainWindowViewModel to their series, and lastSelectedSeries
 * remembers the highlighted line so the next selection can undo it. The control is its own
 * DataContext, and the context menu handlers render RootGrid to a bitmap for a PNG file or the
 * clipboard.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows.Controls;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media.Imaging;
using System.Windows.Media;
using SkiaSharp;
using LiveChartsCore;
using LiveChartsCore.Kernel;
using LiveChartsCore.SkiaSharpView;
using LiveChartsCore.SkiaSharpView.Drawing;
using LiveChartsCore.Defaults;
using log4net;
using LiveChartsCore.SkiaSharpView.VisualElements;
using LiveChartsCore.Drawing;
using static WiFiScanner.MainWindowViewModel;
using LiveChartsCore.SkiaSharpView.Painting;

namespace WiFiScanner.ScanTab.Graphs
{
    /// <summary>
    /// Interaction logic for RssiVsTimeGraph.xaml
    /// </summary>
    public partial class RssiVsTimeGraph : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Bound to the chart's Series; adding or removing a series here adds or removes its line
        /// on the chart.
        /// </summary>
        public ObservableCollection<ISeries> SeriesCollection { get; set; }
        public event PropertyChangedEventHandler PropertyChanged;

        private static readonly ILog logger = LogManager.GetLogger(typeof(RssiVsTimeGraph));

        private void NotifyPropertyChanged(string propertyName) 
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Turns a point index on the X axis into seconds before now; see XAxisFormatter.
        /// </summary>
        public Func<double, string> Formatter { get; set; }
        public Axis[] XAxes { get; set; }

        public Axis[] YAxes { get; set; }

        public RectangularSection[] Sections { get; set; }

        public Func<double, string> RSSIFormatter { get; set; }

        public ObservableCollection<ChartElement> VisualElements { get; set; }


        /// <summary>
        /// Maps each BSSID to its series; updates, removals and highlighting find lines only
        /// through this map, so a series missing from it can no longer be changed.
        /// </summary>
        private Dictionary<string, ISeries> LineSeriesMapping = new Dictionary<string, ISeries>();
        private Dictionary<string, LabelVisual> SeriesVisuals = new Dictionary<string, LabelVisual>();

        public RssiVsTimeGraph()
        {
            InitializeComponent();

            SeriesCollection = new ObservableCollection<ISeries>();
            VisualElements = new ObservableCollection<ChartElement>();
            Formatter = XAxisFormatter;
            RSSIFormatter = RSSIFormatterFun;
            // Thirteen slots, indexes 0 to 12, each given its own label because MinStep is 1 and
            // ForceStepToMin is set.
            XAxes = new Axis[]
            {
                new Axis
                {
                    Name = "Seconds",
                    NameTextSize = 12,
                    NamePaint = new SolidColorPaint(SKColors.Gray),
                    LabelsPaint = new SolidColorPaint(SKColors.Gray),
                    MinLimit = 0, // Adjust based on your data range
                    MaxLimit = 12, // Adjust based on your data range
                    Labeler = Formatter,
                    MinStep = 1,
                    ForceStepToMin = true,                                    
                    TextSize = 10,
                    ShowSeparatorLines = false,
                    Padding= new LiveChartsCore.Drawing.Padding(4)
                }
            };

            // Plotted values are 100 minus the absolute RSSI, so the 0 to 100 range covers
            // readings from -100 to 0.
            YAxes = new Axis[]
            {
                new Axis
                {
                    Name = "RSSI",
                    NameTextSize = 12,
                    Labeler = RSSIFormatter,
                    NamePaint = new SolidColorPaint(SKColors.Gray),
                    LabelsPaint = new SolidColorPaint(SKColors.Gray),
                    MinLimit = 0, // Adjust based on your data range
                    MaxLimit = 100, // Adjust based on your data range
                    TextSize = 12,                                        
                    ShowSeparatorLines = false
                }
            };

            // Two thin sections, a band from 0 to 0.5 on Y across the full width and one from 0 to
            // 0.01 on X across the full height, draw stroked lines along the bottom and left edges
            // in place of the separator lines turned off above.
            Sections = new RectangularSection[]
            {
                new RectangularSection()
                {
                    Yi = 0,
                    Yj = 0.5,
                    Stroke= new SolidColorPaint(){Color = SKColor.Parse("#F9D648"), StrokeThickness=1},                    
                },
                new RectangularSection()
                {
                    Xi= 0,
                    Xj= 0.01,                    
                    Stroke= new SolidColorPaint(){Color = SKColor.Parse("#F9D648"), StrokeThickness=1}                    
                },

            };

            // All bound properties are assigned above, so the XAML bindings find them already set
            // when the DataContext arrives.
            this.DataContext = this;

            // Selection changes in the main view model drive the highlighting below.
            MainWindowViewModel.Instance.SelectedNetworkChangedEvent += Instance_SelectedNetworkChangedEvent;

        }       

        /// <summary>
        /// Undoes the highlight on the previous line first, then highlights the series mapped to
        /// info's BSSID. A null info or an unmapped BSSID leaves no line highlighted.
        /// </summary>
        private void Instance_SelectedNetworkChangedEvent(WirelessAPInfo info)
        {            
            if(lastSelectedSeries != null)
            {                
                lastSelectedSeries.Fill = null;
                lastSelectedSeries.GeometryFill = lastSelectedSeries.GeometryStroke;
                lastSelectedSeries.Stroke = lastSelectedSeries.GeometryStroke;
                // Drops the line back to a ZIndex equal to the series count, below the count plus
                // 100 that a highlighted line gets.
                lastSelectedSeries.ZIndex = SeriesCollection.Count();
                if (info != null && SeriesVisuals.ContainsKey(info.BSSID))
                {
                    LabelVisual seriestitle = SeriesVisuals[info.BSSID];
                    seriestitle.Y = lastSelectedSeries.ZIndex;
                }
                lastSelectedSeries = null;
            }

            // Null means the selection was cleared, so only the reset above applies.
            if (info == null) return;            

            ISeries existingseries = null;
            LineSeriesMapping.TryGetValue(info.BSSID, out existingseries);
            if (existingseries == null) return;

             // Alpha 200 of 255 keeps the stroke slightly see-through; the fill below uses 100.
             var borderColor = new SKColor(info.BkColor.Color.R, info.BkColor.Color.G, info.BkColor.Color.B, 200);
            
            var stroke = new SolidColorPaint(borderColor) { StrokeThickness = 3 };
            var lineseries = existingseries as LineSeries<ObservableValue>;
            // Adding 100 to the series count lifts this line above the lower ZIndex values that
            // added and reset lines receive, so it draws on top.
            existingseries.ZIndex = SeriesCollection.Count() + 100;
            lineseries.Fill = new SolidColorPaint(new SKColor(info.FillColor.Color.R, info.FillColor.Color.G, info.FillColor.Color.B, 100));
            lineseries.GeometryFill = lineseries.Fill;            
            lineseries.Stroke = stroke;

            logger.Debug("Highlighted RSSIvsTime series graph...");

            // Remembered so the next selection change can undo this highlight.
            lastSelectedSeries = lineseries;

        }

        LineSeries<ObservableValue> lastSelectedSeries = null;

        /// <summary>
        /// Turns a plotted value back into an RSSI label: 33 is shown as -67.
        /// </summary>
        private string RSSIFormatterFun(double value)
        {
            return (value - 100).ToString() ?? "";
        }

        /// <summary>
        /// Index 12 is the newest point and shows 0; each step left adds 5, so index 0 shows 60.
        /// The five-second spacing is fixed here, whatever the real time between scans.
        /// </summary>
        private string XAxisFormatter(double value1)
        {
            return ((12 - value1) * 5).ToString() ?? "";
        }

        /// <summary>
        /// A missing key leaves an empty list and a null list is skipped. Adds run before updates
        /// and removals, so an AP in both ADDED and UPDATED gets its first point and then one shift
        /// in the same call.
        /// </summary>
        public void updateOnScanningDone(Dictionary<string, List<WirelessAPInfo>> aps)
        {

            List<WirelessAPInfo> added = new List<WirelessAPInfo>();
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
                // The ZIndex counter restarts at 1 on each call, so lines added in later calls can
                // share a ZIndex with older ones.
                int i = 1;
                foreach (var ap in added)
                {
                    try
                    {
                        // Twelve null slots leave the line empty until later scans fill it, and
                        // the first reading sits at index 12, the newest position. An RSSI of -67
                        // is stored as 100 - 67 = 33; because of Math.Abs, a reading of 67 also
                        // maps to 33.
                        var roopvalues = new ObservableCollection<ObservableValue>() {
                        null, //t0
                        null, //t1
                        null, //t2
                        null, //t3
                        null, //t4
                        null, //t5
                        null, //t6
                        null, //t7
                        null, //t8
                        null, //t9
                        null, //t10
                        null, //t11
                        new MyObservableValue(100-Math.Abs(Convert.ToDouble(ap.RSSI))) //t12
                        {
                            Network =  ap
                        }
                        };
                        // One paint serves the stroke, point fill and point outline, so the line
                        // and its points share the AP's colour.
                        var borderColor = new SKColor(ap.BkColor.Color.R, ap.BkColor.Color.G, ap.BkColor.Color.B, 200);
                        SolidColorPaint fillPaint = new SolidColorPaint(borderColor);
                        fillPaint.StrokeThickness = 2;
                        var ls = new LineSeries<ObservableValue>
                        {
                            Values = roopvalues,
                            Fill = null,
                            GeometrySize = 0.05,
                            GeometryFill = fillPaint,
                            GeometryStroke = fillPaint, // Reuse the same color for the stroke
                            LineSmoothness = 0.05, // Reduced smoothness
                            Tag = ap,
                            Stroke = fillPaint,                            
                            ZIndex = i
                        };
                        i++;
                        // Dictionary.Add throws if the BSSID is already mapped; the catch below
                        // logs it and the loop continues with the next AP.
                        LineSeriesMapping.Add(ap.BSSID, ls);
                        SeriesCollection.Add(ls);
                        // Gives the AP a reference back to its line.
                        ap.Series = ls;

                        ls.Stroke = fillPaint;

                    }
                    catch (Exception ex)
                    {
                        logger.Error("Unable to add network to RSSIvsTime graphs : " + ex);
                    }
                }
            }
            if (updated != null)
            {
                foreach (var ap in updated)
                {
                    try
                    {                        

                        if (!LineSeriesMapping.ContainsKey(ap.BSSID)) continue;// already removed, we can skip this removed AP.
                        var ls = LineSeriesMapping[ap.BSSID] as ISeries<ObservableValue>;
                        if (ls == null) continue;

                        // Slides the window: removing index 0 and appending the new reading keeps
                        // the count at 13, so the oldest reading falls off the left edge. For
                        // example [null x12, 33] becomes [null x11, 33, 35] after a reading of
                        // -65.
                        var values = ls.Values;
                        var updatedValues = values.ToList(); // Convert to a list for easier manipulation
                        updatedValues.RemoveAt(0); // Remove the first element

                        updatedValues.Add(new MyObservableValue(100-Math.Abs(Convert.ToDouble(ap.RSSI))) { Network = ap }); // Add a new element at the end

                        // A new collection replaces Values rather than the old one being edited in
                        // place.
                        ls.Values = new ObservableCollection<ObservableValue>(updatedValues);
                    }
                    catch (Exception ex)
                    {
                        logger.Error("Unable to update signal vs time chart - " + ex);
                    }
                }
            }

            if (removed != null && removed.Count > 0)
            {
                foreach (var ap in removed)
                {
                    // Removed APs whose ChannelBand is below 2.4 are passed over, so their lines
                    // and map entries remain.
                    if(ap.ChannelBand < 2.4) continue;
                    if (!LineSeriesMapping.ContainsKey(ap.BSSID)) continue;
                    var ls = LineSeriesMapping[ap.BSSID] as ISeries<ObservableValue>;
                    if (ls == null) continue;

                    // With the map entry gone, later updates for this BSSID hit the ContainsKey
                    // check and are skipped.
                    LineSeriesMapping.Remove(ap.BSSID);
                    SeriesCollection.Remove(ls);
                }
            }
        }

        /// <summary>
        /// Empties the chart and all lookups; clearing lastSelectedSeries means the next selection
        /// change does not restyle a line that is gone.
        /// </summary>
        public void PerformCleanup()
        {
            LineSeriesMapping.Clear();
            SeriesCollection.Clear();
            SeriesVisuals.Clear();
            VisualElements.Clear();
            lastSelectedSeries = null;
        }

        /// <summary>
        /// Captures RootGrid at its current on-screen size at 96 DPI, encodes it as PNG and writes
        /// it to the path from WFSUtils. A zero width or height, as before the grid is laid out,
        /// shows a warning instead.
        /// </summary>
        public void SaveCanvasAsImage(object sender, RoutedEventArgs e)
        {
            

            // Render the canvas to an image
            Rect bounds = new Rect(RootGrid.RenderSize);
           
            if ((int)bounds.Right > 0 && (int)bounds.Bottom > 0)
            {                

                RenderTargetBitmap rtb = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96, 96, System.Windows.Media.PixelFormats.Default);
                rtb.Render(RootGrid);
                // Save the image to a file

                BitmapEncoder pngImage = new PngBitmapEncoder();
                pngImage.Frames.Add(BitmapFrame.Create(rtb));

                string fileName = WFSUtils.GetSaveFloorPlanAsImageFilePath("rssi-vs-time-graph");
                // A null or empty name writes nothing and shows no flyout.
                if (fileName != null && fileName.Length > 0)
                {
                    logger.Debug("File Name and path to be saved : " + fileName);

                    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
                    {
                        // MemoryStream.ToArray still returns the bytes after Close, so the file
                        // receives the whole PNG.
                        pngImage.Save(ms);
                        ms.Close();
                        System.IO.File.WriteAllBytes(fileName, ms.ToArray());
                    }

                    MainWindowViewModel.Instance.ShowFlyout("Graph image saved.", FlyoutMessageType.Info, 3);

                    logger.Debug("Graph image saved.");
                    
                }

            }
            else
            {
                MainWindowViewModel.Instance.ShowFlyout("Please select any project.", FlyoutMessageType.Warning, 3);
            }
        }

        /// <summary>
        /// Renders the same bitmap as SaveCanvasAsImage and hands the bitmap itself to the
        /// clipboard, with the same warning when the grid has no size.
        /// </summary>
        public void SaveCanvasInClipbord(object sender, RoutedEventArgs e)
        {
            // Render the canvas to an image
            Rect bounds = new Rect(RootGrid.RenderSize);

            if ((int)bounds.Right > 0 && (int)bounds.Bottom > 0)
            {
                RenderTargetBitmap rtb = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96, 96, System.Windows.Media.PixelFormats.Default);
                rtb.Render(RootGrid);

                BitmapEncoder pngImage = new PngBitmapEncoder();
                pngImage.Frames.Add(BitmapFrame.Create(rtb));

                Clipboard.SetImage(rtb);

                MainWindowViewModel.Instance.ShowFlyout("Graph image copied to clipboard.", FlyoutMessageType.Info, 3);

                return;
            }
            else
            {
                MainWindowViewModel.Instance.ShowFlyout("Please select any project.", FlyoutMessageType.Warning, 3);
            }
        }
    }
}
