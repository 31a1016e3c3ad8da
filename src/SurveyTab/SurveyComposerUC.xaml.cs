/*
 * Builds a WiFi survey on a floor-plan canvas and draws its signal heatmap. ZoomBorderUI reports
 * mouse down, move and up: mouse down hit-tests existing points and markers, and mouse up finishes
 * a drag, deletes, opens a window, or adds an item for vm.ProjectMode. Models link back to their
 * shapes through UIObject, lineEllipse and Arrow, and PathArrowsMapping groups arrows per line id.
 * Adding, deleting or dragging items pushes an Event on UndoStack and replaces RedoStack. Undo and
 * redo flip isDeleted or positions and redraw the line. Heatmap estimates are filtered by the
 * boundary polygon and the RSSI range, then painted into a bitmap overlay.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using HeatMapDemoApp.HeatMap;
using log4net;
using Petzold.Media2D;
using WiFiScanner.Classes;
using WiFiScanner.Classes.Database.entity.survey;
using WiFiScanner.Classes.Utils;
using WiFiScanner.Classes.wlan;
using WiFiScanner.SurveyTab.Marker;
using WiFiScanner.SurveyTab.windows;
using WiFiScanner.SurveyTab.Windows;

// for generating and saving heatmap to local: https://stackoverflow.com/a/5336935
namespace WiFiScanner.SurveyTab {
    /// <summary>
    /// Interaction logic for SurveyComposerUC.xaml
    /// </summary>
    public partial class SurveyComposerUC : UserControl {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SurveyComposerUC));

        private static int LINE_STROKE_THICKNESS = 2;
        /// <summary>
        /// Width and height in pixels of every marker ellipse except calibration ones. MARKER_SIZE
        /// + 5 = 25 is the side of the square used to hit-test clicks against existing markers.
        /// </summary>
        private static int MARKER_SIZE = 20;
        /// <summary>
        /// Default stroke for survey lines and arrows. HighlightSelectedLine puts this brush back
        /// when a line loses its highlight.
        /// </summary>
        private static Brush LINE_STROKE_BRUSH = Brushes.Green;

        /// <summary>
        /// Set to true by the first mouse move of a line-point drag, once the neighbouring arrows
        /// are collapsed, so later moves only reposition the point. Mouse up sets it back to false
        /// for the next drag.
        /// </summary>
        public bool DoneResettingArrow { get; private set; }
        /// <summary>
        /// Paths, ellipses and arrows added by processPoint and DrawMarkerImage, kept so that
        /// ClearExistingProject can take them off the canvas when another project is loaded.
        /// </summary>
        private List<Shape> ProjectShapesOnCanvas = new List<Shape>();

        /// <summary>
        /// Maps a line id to the arrows drawn along that line, in creation order. RedrawLinePath
        /// uses it to take every arrow of a line off the canvas, and DeleteCompleteLine drops the
        /// entry.
        /// </summary>
        private Dictionary<int, LinkedList<ArrowLine>> PathArrowsMapping = new Dictionary<int, LinkedList<ArrowLine>>();
        /// <summary>
        /// The closed, shaded Path of the project boundary. processPoint assigns it when it starts
        /// a BoundaryLine path, and HideBoundaryPath sets it back to null.
        /// </summary>
        private System.Windows.Shapes.Path projectBoundaryPath;

        /// <summary>
        /// Open Path drawn between the two calibration markers. Its figure starts at the first
        /// marker, and its only segment is CalibrationLineSegment.
        /// </summary>
        private System.Windows.Shapes.Path calibrationPath;

        /// <summary>
        /// The Path that the next clicked point extends with a LineSegment. When it is null,
        /// processPoint starts a new Path at that point instead, so setting it to null is how a new
        /// line is begun.
        /// </summary>
        private System.Windows.Shapes.Path currentUIPath;
        /// <summary>
        /// Line that owns the line point hit by the last mouse down. Move and up use it to find the
        /// neighbouring arrows, and delete uses it to redraw the line.
        /// </summary>
        private LineModel SelectedLinePathForDragging;

        /// <summary>
        /// Previous point of the line being drawn. processPoint draws the new arrow from it, and
        /// scan results are attached to it when they arrive.
        /// </summary>
        private LinePointsModel currentWiFiSurveyLineLastPoint;
        /// <summary>
        /// The segment whose end point is the second calibration marker; dragging that marker moves
        /// this point.
        /// </summary>
        public LineSegment CalibrationLineSegment { get; private set; }

        /// <summary>
        /// Holds zero, one or two calibration markers. Index 0 is the start of calibrationPath and
        /// index 1 is the end of CalibrationLineSegment.
        /// </summary>
        private List<MarkerBase> CalibrationMarkers = new List<MarkerBase>();
        /// <summary>
        /// The ellipse most recently created by DrawMarkerImage. In survey mode this is the newest
        /// survey point, which the scan-result handler repaints.
        /// </summary>
        private Ellipse lastScanMarker;

        private SurveyTabViewModel vm;

        /// <summary>
        /// Marker hit by the last mouse down. Mouse move drags it, mouse up finishes the drag or
        /// opens its window, and ProcessDeleteMarkerEvent deletes it. It is null when no marker is
        /// held.
        /// </summary>
        private MarkerBase ClickedUIElement;

        /// <summary>
        /// Detail windows are kept while open so that a second click activates them instead of
        /// opening another. Their Closed handlers set these fields back to null.
        /// </summary>
        private WiFiSurveyMarkerDataWindow surveyMarkerDataWindow;

        private WiFiRouterMarkerWindow wifiMarkerDetailsWindow;

        /// <summary>
        /// Button of the active mode. Its Tag is set to "1" when it was "0", and to "0" by
        /// ResetProjectMode. Clicking the same button again turns the mode off.
        /// </summary>
        private Button EnabledModeButton;

        private ScanDevice ScanDevice;

        private ColorRangeSelectorWindow colorRangeSelectorWindow;

        private SpeedTestMarkerWindow speedTestResultsWindow;

        private SpeedTestSettingsWindow speedTestSettingsWindow;

        /// <summary>
        /// Speed-test marker whose ellipse the speed-test progress and failure handlers repaint.
        /// </summary>
        private SpeedTestMarkerModel LastSpeedTestMarker;

        /// <summary>
        /// Created anew by ProjectSelectionChanged, so history never crosses from one project to
        /// another. Each recorded action replaces RedoStack with an empty stack.
        /// </summary>
        private Stack<Classes.Event.Event> UndoStack;

        private Stack<Classes.Event.Event> RedoStack;

        private Classes.Event.Event currentEvent;

        /// <summary>
        /// Started on mouse down with the marker's old position. Mouse up fills in the current
        /// position and pushes it as a Move event only if the marker actually moved.
        /// </summary>
        private Classes.Event.Event mouseMoveEvent;

        /// <summary>
        /// Slider arrow image (MaxArrow or MinArrow) being dragged, or null when no drag is in
        /// progress.
        /// </summary>
        private Image ClickedArrow;

        /// <summary>
        /// Upper end of the RSSI range shown on the heatmap, in dBm. It defaults to 0, the top of
        /// the 0 to -99 slider.
        /// </summary>
        public double MaxRSSI {
            get; set;
        }
        public double MinRSSI { get; set; } = -99;
        /// <summary>
        /// Slider values when the arrow drag started, so that mouse up replots only when the range
        /// changed.
        /// </summary>
        private double lastMinRSSI;
        private double lastMaxRSSI;
        /// <summary>
        /// Estimated points from the last heatmap generation. They are kept so that a change of
        /// RSSI range or colour scale can be replotted without estimating again.
        /// </summary>
        private List<EstimatedPoint> lastEstimations;

        /// <summary>
        /// Canvas layered over the floor plan that holds the heatmap bitmap; null while no heatmap
        /// is drawn.
        /// </summary>
        private Canvas overlayCanvas;
        private DateTime heatmapGenerationStartTime;
        private string LastHeatmapMode;
        /// <summary>
        /// Boundary polygon used to filter estimated points. PlotHeatmap disposes the previous one
        /// before building a new one.
        /// </summary>
        private SurveyPolygon surveyPolygon;
        /// <summary>
        /// Estimated points inside the boundary and within MinRSSI..MaxRSSI. These are what gets
        /// painted and what the hover readout searches.
        /// </summary>
        private List<EstimatedPoint> validEstimatedRange;
        /// <summary>
        /// Type and criteria of the last generation request, kept so that ToggleLineVisibility can
        /// regenerate the heatmap with the same settings.
        /// </summary>
        private string lastHeatmapGenerationType;
        private Dictionary<string, string> lastHeatmapCriteria;
        /// <summary>
        /// Debounce timer for the hover readout. Each mouse move restarts it, so it fires 300 ms
        /// after the pointer stops.
        /// </summary>
        private Timer heatmapMouseMoveTimer;
        private Point lastMousePosition;

        public delegate void SurveyModeChanged(SurveyProjectMode mode);
        /// <summary>
        /// Initialised with an empty handler so the event can be raised without a null check even
        /// when nothing has subscribed.
        /// </summary>
        public event SurveyModeChanged SurveyModeChangedEvent = (a) => {};

        /// <summary>
        /// Wires this control to ZoomBorderUI's floor-plan mouse callbacks, speed-test progress,
        /// heatmap results, passive scan results and main-window resizing. The handlers for the
        /// singleton and view-model events go through the dispatcher before they change UI
        /// elements.
        /// </summary>
        public SurveyComposerUC() {
            InitializeComponent();

            ZoomBorderUI.ImageWrapperCanvas = this.ProjectImageCanvas;
            ZoomBorderUI.DidReceiveMouseDownOnFloorPlanEvent += ZoomBorderUI_DidReceiveMouseDownOnFloorPlanEvent;
            ZoomBorderUI.DidReceiveMouseUpOnFloorPlanEvent += ZoomBorderUI_DidReceiveMouseUpOnFloorPlanEvent;
            ZoomBorderUI.DidReceiveMouseMoveOnFloorPlanEvent += ZoomBorderUI_DidReceiveMouseMoveOnFloorPlanEvent;
            vm = SurveyTabViewModel.Instance;
            SurveySpeedTestManager.Instance.SpeedTestDidFailedWithErrorEvent += Instance_SpeedTestDidFailedWithReasonEvent;
            SurveySpeedTestManager.Instance.ReportDownloadSpeedEvent += Instance_ReportDownloadSpeedOfTestEvent;
            SurveySpeedTestManager.Instance.ReportUploadSpeedEvent += Instance_ReportUploadSpeedOfTestEvent;

            vm.DidFinishHeatmapGenerationEvent += Vm_DidFinishHeatmapGenerationEvent;
            vm.HeatmapGenerationDidFailEvent += Vm_HeatmapGenerationDidFailEvent;

            // Keeps the RSSI range selector placed relative to the composer grid when the window
            // size changes.
            Application.Current.MainWindow.SizeChanged += MainWindow_SizeChanged;

            PassiveWiFiScanningHelper.Instance.DidFinishPassiveScanEvent += SurveyComposerUC_ScanDidFinishedEvent;
        }

        private void MainWindow_SizeChanged(object sender, SizeChangedEventArgs e) {
            logger.Debug("MainWindow_SizeChanged...");
            SetHeatmapControlsLocation();
        }

        /// <summary>
        /// Builds the colour scale and places the min and max arrows once the control is loaded.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            ResetSlider();
        }

        #region Scanning Tab handlers



        private void ActivePassiveSurveyRadioGroup_Click(object sender, RoutedEventArgs e) {
            logger.Debug("ActivePassiveSurveyRadioGroup_Click....");
            // The clicked radio button sets SurveyType first. Switching to Active stops continuous
            // passive scanning and needs a live connection. Switching to Passive stops connection
            // tracking.
            SurveyTabViewModel.Instance.SurveyType = sender == ActivePassiveSurveyRadioGroup ? SurveyType.Passive : SurveyType.Active;
            // Active survey: continuous passive scanning is stopped. Without a connected network,
            // a flyout explains why and SurveyType falls back to Passive; with one,
            // ConnectedWiFiNetworkTracker starts.
            if (SurveyTabViewModel.Instance.SurveyType == SurveyType.Active) {
                SurveyTabViewModel.Instance.ConnectedNetwork = ConnectedNetwork.GetConnectedNetworkDetails();
                SurveyTabViewModel.Instance.ContinuousScanningEnabled = false;
                PassiveWiFiScanningHelper.Instance.StopContinuousScanning();
                if (SurveyTabViewModel.Instance.ConnectedNetwork == null) {
                    MainWindowViewModel.Instance.ShowFlyout("WiFi connection is required for Active scanning.", FlyoutMessageType.Error, 5);
                    SurveyTabViewModel.Instance.SurveyType = SurveyType.Passive;
                } else {
                    ConnectedWiFiNetworkTracker.Instance.StartTracking();
                }
                SurveyTabViewModel.Instance.TrackBSSIDForPassive = false;
            } else if (SurveyTabViewModel.Instance.SurveyType == SurveyType.Passive) {
                // Passive survey: connection tracking is cleaned up, the connected network is
                // forgotten, and tab 0 of the side controls is shown.
                ConnectedWiFiNetworkTracker.Instance.performCleanup();
                vm.ConnectedNetwork = null;
                vm.TrackBSSID = false;
                ShowComposerOtherControls(0);
            }
        }

        /// <summary>
        /// Shifts ComposerOtherControlls left by a negative margin of its width plus 105, keeping
        /// NetworkDetailsSegment's top and bottom margins. Before the first layout ActualWidth is
        /// 0, so 392 is used, giving a left margin of -(392 + 105) = -497. Tab 1, the calibration
        /// tab, loads the stored measurement and gets height 160; other tabs get 300.
        /// </summary>
        private void ShowComposerOtherControls(int selectedTab) {
            double dataGridWith = ComposerOtherControlls.ActualWidth;
            if (dataGridWith == 0) {
                dataGridWith = 392;
            }

            ComposerOtherControlls.SelectedIndex = selectedTab;
            var margin = new Thickness(-(dataGridWith + 105), NetworkDetailsSegment.Margin.Top, 0, NetworkDetailsSegment.Margin.Bottom);
            ComposerOtherControlls.Margin = margin;

            if (selectedTab == 1) {
                CalibrationUC.SetupExistingMeasurement();
                ComposerOtherControlls.Height = 160;
            } else {
                ComposerOtherControlls.Height = 300;
            }
        }

        /// <summary>
        /// Empties the filter in the view model and the text boxes, marks the apply button off with
        /// Tag "0", and tells the passive scanner that filtering is off.
        /// ChangeProjectModeButton_MouseUp calls it with null arguments, which it never reads.
        /// </summary>
        private void ClearFilterButton_MouseUp(object sender, MouseButtonEventArgs e) {
            vm.SSIDOfFilter = "";
            vm.ChannelOfFilter = "";
            vm.BSSIDOfFilter = "";

            BSSIDFilterTB.Text = "";
            SSIDFilterTB.Text = "";
            ChannelFilterTB.Text = "";
            ApplyFiltertButton.Tag = "0";

            PassiveWiFiScanningHelper.Instance.ScanFilterStatusChanged(false);
        }

        /// <summary>
        /// Does nothing when all three filter boxes are empty; otherwise it copies them to the view
        /// model and marks the button on. Only a passive survey tells the scanner that the filter
        /// changed.
        /// </summary>
        private void ApplyFiltertButton_MouseUp(object sender, MouseButtonEventArgs e) {
            if (String.IsNullOrEmpty(BSSIDFilterTB.Text) && String.IsNullOrEmpty(SSIDFilterTB.Text) && String.IsNullOrEmpty(ChannelFilterTB.Text)) {
                return;
            }
            ApplyFiltertButton.Tag = "1";
            SurveyTabViewModel.Instance.SSIDOfFilter = SSIDFilterTB.Text;
            SurveyTabViewModel.Instance.ChannelOfFilter = ChannelFilterTB.Text;
            SurveyTabViewModel.Instance.BSSIDOfFilter = BSSIDFilterTB.Text;
            if (SurveyTabViewModel.Instance.SurveyType == SurveyType.Passive) {
                PassiveWiFiScanningHelper.Instance.ScanFilterStatusChanged(true);
                
            }
        }

        private void CopyScanDataButton_MouseUp(object sender, MouseButtonEventArgs e) {

        }

        /// <summary>
        /// The mode-changed event is raised with WiFiSurvey before continuous scanning starts.
        /// </summary>
        private void ContinuousScanningCheckbox_Checked(object sender, RoutedEventArgs e) {
            this.SurveyModeChangedEvent(SurveyProjectMode.WiFiSurvey);
            PassiveWiFiScanningHelper.Instance.StartContinuousScanning();
        }

        private void ContinuousScanningCheckbox_Unchecked(object sender, RoutedEventArgs e) {
            PassiveWiFiScanningHelper.Instance.StopContinuousScanning();
        }

        private void ResetScanningModes() {
            vm.ResetScanningModes();
        }

        /// <summary>
        /// In a passive survey, selecting a scanned access point copies its SSID, channel and BSSID
        /// into the filter fields. The filter takes effect only when the apply button is pressed.
        /// </summary>
        private void WiFiMarkerScanDataGrid_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            WirelessAPInfo wapi = WiFiMarkerScanDataGrid.SelectedItem as WirelessAPInfo;
            if (wapi != null) {
                if (vm.SurveyType == SurveyType.Passive) {
                    vm.SSIDOfFilter = wapi.SSID;
                    vm.ChannelOfFilter = wapi.Channel;
                    vm.BSSIDOfFilter = wapi.BSSID;
                    BSSIDFilterTB.Text = vm.BSSIDOfFilter;
                    SSIDFilterTB.Text = vm.SSIDOfFilter;
                    ChannelFilterTB.Text = vm.ChannelOfFilter;

                }
            }
        }

        /// <summary>
        /// Restores drawing state so that the next survey click continues the most recent line. It
        /// picks the non-deleted WiFiSurveyLine with the highest Id and, within it, the live point
        /// with the highest Id as the last point. The Path is taken from the live point with the
        /// lowest Id, because processPoint gives a line's Path to the first point it draws; the
        /// cast expects that point's UIObject to be a Path.
        /// </summary>
        public void SetupLastSurveyPathToStartWith() {
            if (!vm.ContinueWithLastPath) {
                return;
            }
            // With no lines there is nothing to continue, and the next click starts a new line.
            if (vm.Project.Lines == null || vm.Project.Lines.Count == 0) {
                return;
            }
            var lastLinePath = (from l in vm.Project.Lines
                                where l.LineType == LineType.WiFiSurveyLine && !l.isDeleted
                                orderby l.Id descending
                                select l).FirstOrDefault();
            if (lastLinePath == null) {
                logger.Debug("Trying to setup last path: last line model found to be null....");
                return;
            }
            // now setup the point from last line model path with having highest index
            if (lastLinePath.LinePoints != null && lastLinePath.LinePoints.Count > 0) {
                LinePointsModel lastPoint = (from l in lastLinePath.LinePoints
                                             where !l.isDeleted
                                             orderby l.Id descending
                                             select l).FirstOrDefault();

                // The last point is remembered for continuing the path; the next arrow is drawn
                // from currentWiFiSurveyLineLastPoint.
                this.ClickedUIElement = lastPoint;
                currentWiFiSurveyLineLastPoint = lastPoint;
                vm.CurrentLinePath = lastLinePath;

                // now get the first line point as last ui path
                var firstLinePointModel = (from l in lastLinePath.LinePoints
                                           where !l.isDeleted
                                           orderby l.Id
                                           select l).FirstOrDefault();
                this.currentUIPath = (System.Windows.Shapes.Path)firstLinePointModel.UIObject;
            }
        }

        #endregion

        #region Notification observers

        /// <summary>
        /// Upload finishing is the last stage of a test. The marker becomes HaveData, Update is
        /// called on speedDetails, a success flyout appears, and LastSpeedTestMarker's ellipse is
        /// repainted on the dispatcher from speedDetails' state.
        /// </summary>
        private void Instance_ReportUploadSpeedOfTestEvent(SpeedTestMarkerModel speedDetails) {
            LastSpeedTestMarker.PointState = MarkerState.HaveData;
            speedDetails.Update();
            logger.Debug("Upload finished....");

            MainWindowViewModel.Instance.ShowFlyout("Speed test finished.", FlyoutMessageType.Success, 3);
            Application.Current.Dispatcher.Invoke(() => {
                SetEllipseBackground(LastSpeedTestMarker.lineEllipse, speedDetails);
            });
        }

        /// <summary>
        /// Download finishing leaves the marker Collecting. The ellipse is repainted from
        /// speedDetails, so a Collecting state with a non-zero DownSpeed shows the upload icon
        /// instead of the download one.
        /// </summary>
        private void Instance_ReportDownloadSpeedOfTestEvent(SpeedTestMarkerModel speedDetails) {
            LastSpeedTestMarker.PointState = MarkerState.Collecting;
            speedDetails.Update();
            MainWindowViewModel.Instance.ShowFlyout("Download speed test finished, starting upload...", FlyoutMessageType.Success, 3);
            logger.Debug("Download finished....");
            Application.Current.Dispatcher.Invoke(() => {
                SetEllipseBackground(LastSpeedTestMarker.lineEllipse, speedDetails);
            });
        }

        /// <summary>
        /// A failed test marks the last speed-test marker NoData, updates it and shows the failed
        /// icon. If no test has been started from this control yet, nothing is changed.
        /// </summary>
        private void Instance_SpeedTestDidFailedWithReasonEvent(string failedReason) {
            logger.Debug("SpeedTest failed: " + failedReason);
            if (LastSpeedTestMarker != null) {
                LastSpeedTestMarker.PointState = MarkerState.NoData;
                LastSpeedTestMarker.Update();
                Application.Current.Dispatcher.Invoke(() => {
                    SetEllipseBackground(LastSpeedTestMarker.lineEllipse, LastSpeedTestMarker);
                });
            }
        }

        /// <summary>
        /// Always replaces the scan list shown in the grid, then, in WiFiSurvey mode only, attaches
        /// the results to the last survey point. A point that already has data keeps it, so
        /// repeated continuous scans do not overwrite it. A non-empty list that the view model
        /// accepts (count above 0) gives HaveData; a rejected or empty list gives NoData and the
        /// rescan icon. Mouse up also calls this directly for Active surveys, with a one-entry list
        /// holding the connected network.
        /// </summary>
        private void SurveyComposerUC_ScanDidFinishedEvent(LinkedList<WirelessAPInfo> aps) {
            Application.Current.Dispatcher.Invoke(() => {
                vm.PassiveScanData = new ObservableCollection<WirelessAPInfo>(aps);
                if (vm.ProjectMode == SurveyProjectMode.WiFiSurvey) {
                    if (currentWiFiSurveyLineLastPoint == null || lastScanMarker == null) {
                        logger.Error("Scan results received but either last scan point marker or last line path is are not present so ignoring...");
                        return;
                    }
                    if (lastScanMarker != null && currentWiFiSurveyLineLastPoint.PointState == MarkerState.HaveData) {
                        return;
                    }
                    if (lastScanMarker != null && currentWiFiSurveyLineLastPoint.PointState != MarkerState.HaveData && aps.Count > 0) {
                        int upldCount = vm.AttachWiFiScanResultsWithMarker(currentWiFiSurveyLineLastPoint, aps);
                        if (upldCount > 0) {
                            currentWiFiSurveyLineLastPoint.PointState = MarkerState.HaveData;
                            // Only the first point of the line gets the start icon, chosen by
                            // survey type; later points get the ordinary data icon.
                            if (vm.CurrentLinePath.LinePoints.Count == 1) {
                                /// making the first line path shape as survey start image
                                ImageBrush whBrush = null;
                                BitmapImage bmp = null;
                                if (currentWiFiSurveyLineLastPoint.surveyType == SurveyType.Active) {
                                    bmp = WFSUtils.LoadBitmapFromResource("wifipoint-start.png", null);
                                } else {
                                    bmp = WFSUtils.LoadBitmapFromResource("wifipoint-start-passive.png", null);
                                }
                                whBrush = new ImageBrush(bmp);
                                lastScanMarker.Fill = whBrush;
                            } else {
                                SetEllipseBackground(lastScanMarker, currentWiFiSurveyLineLastPoint);
                            }
                        } else {
                            currentWiFiSurveyLineLastPoint.PointState = MarkerState.NoData;
                            SetEllipseBackground(lastScanMarker, currentWiFiSurveyLineLastPoint);
                        }
                        currentWiFiSurveyLineLastPoint.Update();
                        return;
                    } else {
                        // Reached when the scan returned no access points.
                        currentWiFiSurveyLineLastPoint.PointState = MarkerState.NoData;
                        SetEllipseBackground(lastScanMarker, currentWiFiSurveyLineLastPoint);
                        currentWiFiSurveyLineLastPoint.Update();
                    }
                }
            });
        }
        #endregion

        #region User & program interaction methods

        /// <summary>
        /// Removes everything this control drew for the current project and returns the view to a
        /// neutral state: shapes, boundary, calibration path, active mode, path pointers, arrow
        /// map, zoom and heatmap. The visibility and continue-path flags are set back to true, so
        /// the next project starts with all markers shown.
        /// </summary>
        public void ClearExistingProject() {
            ProjectShapesOnCanvas.ForEach(shape => {
                ProjectImageCanvas.Children.Remove(shape);
            });

            if (this.projectBoundaryPath != null) {
                ProjectImageCanvas.Children.Remove(this.projectBoundaryPath);
            }

            RemoveCalibrationPath();

            ResetProjectMode();
            ResetPathElements();
            this.calibrationPath = null;
            this.ClickedUIElement = null;
            PathArrowsMapping = new Dictionary<int, LinkedList<ArrowLine>>();
            ZoomBorderUI.Reset();

            ClearHeatmap();

            /// re initializing all these track flags for next incoming project
            vm.ContinueWithLastPath = true;
            vm.ShowActiveSurveyMarkers = true;
            vm.ShowPassiveSurveyMarkers = true;
            vm.ShowSpeedTestMarkers = true;
            vm.ShowWiFiMarkers = true;
        }

        private void ResetPathElements() {
            this.currentUIPath = null;
            this.lastScanMarker = null;
            this.currentWiFiSurveyLineLastPoint = null;
            this.projectBoundaryPath = null;
            this.SelectedLinePathForDragging = null;
        }

        /// <summary>
        /// Loads the selected project onto the canvas. Undo and redo history restart empty and the
        /// canvas is cleared. Every line that is not a boundary line is replayed point by point
        /// through processSurveyPoint, with currentWiFiSurveyLineLastPoint carrying the previous
        /// point so the arrows are rebuilt; deleted points are skipped. Boundary points are drawn
        /// later by ShowBoundaryPath, when Boundary or DeleteMarkers mode is turned on. Free
        /// markers are drawn last.
        /// </summary>
        public void ProjectSelectionChanged() {
            UndoStack = new Stack<Classes.Event.Event>();
            RedoStack = new Stack<Classes.Event.Event>();
            ClearExistingProject();
            /// first let's setup the lines
            if (vm.Project.Lines != null) {
                vm.Project.Lines.ForEach(line => {
                    // Each line starts with no current Path, so its first live point opens a new
                    // one.
                    this.currentUIPath = null;
                    if (line.LinePoints != null && line.LineType != LineType.BoundaryLine) {
                        line.LinePoints.ForEach(point => {
                            if (!point.isDeleted) {
                                processSurveyPoint(point.Point, point);
                                currentWiFiSurveyLineLastPoint = point;
                            }
                        });
                        // Both pointers are cleared after the line so that nothing of it carries
                        // over into the next line.
                        currentWiFiSurveyLineLastPoint = null;
                        this.currentUIPath = null;
                    }
                });
            }
            /// now ad the markers to the survey project
            if (vm.Project.Markers != null) {
                vm.Project.Markers.ForEach(marker => {
                    DrawMarkerImage(marker);
                });
            }
        }

        /// <summary>
        /// Deletes ClickedUIElement, which must be set, and records a Delete event first so that
        /// undo can restore it. For line points, the owning line goes into the event's LinePoint,
        /// and ProcessDeleteLinePoint rebuilds the line without the point. Other markers are
        /// removed through the view model. Deleting a speed-test marker also stops a test in
        /// progress. The selection and drag state are cleared at the end.
        /// </summary>
        private void ProcessDeleteMarkerEvent() {
            logger.Debug("delete method called : "+ ClickedUIElement.MarkerType.ToString());
            //event is added to the undostack
            if (ClickedUIElement.MarkerType == MarkerType.BoundaryLinePoint) {
                currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, ClickedUIElement, ClickedUIElement.MarkerType, -1, -1);
                currentEvent.LinePoint = this.SelectedLinePathForDragging;

                UndoStack.Push(currentEvent);
                RedoStack = new Stack<Classes.Event.Event>();

                ProcessDeleteLinePoint(ClickedUIElement, this.SelectedLinePathForDragging);
            }
            else if (ClickedUIElement.MarkerType == MarkerType.WiFiLinePoint) {
                currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, ClickedUIElement, ClickedUIElement.MarkerType, -1, -1);
                currentEvent.LinePoint = this.SelectedLinePathForDragging;

                UndoStack.Push(currentEvent);
                RedoStack = new Stack<Classes.Event.Event>();

                ProcessDeleteLinePoint(ClickedUIElement, this.SelectedLinePathForDragging);
            } else {

                currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, ClickedUIElement, ClickedUIElement.MarkerType, -1, -1);

                UndoStack.Push(currentEvent);
                RedoStack = new Stack<Classes.Event.Event>();

                vm.DeleteMarker(ClickedUIElement, this.SelectedLinePathForDragging);
            }
            if (ClickedUIElement.MarkerType == MarkerType.SpeedTest) {
                if (SurveySpeedTestManager.Instance.SpeedTestInProgress) {
                    SurveySpeedTestManager.Instance.StopMarkerSpeedTest();
                }
            }
            this.ClickedUIElement = null;
            vm.FoundExistingMarkerOnClick = false;
            this.SelectedLinePathForDragging = null;
        }

        /// <summary>
        /// This method is a callback from ZoomBorder user control when user clicks on an image
        /// it detects if user clicked on an existing marker and in calibration mode adds the calibration markers
        /// </summary>
        /// <param name="clickedPoint"></param>
        /// <param name="zoomLevel"></param>
        private void ZoomBorderUI_DidReceiveMouseDownOnFloorPlanEvent(Point clickedPoint, double zoomLevel) {
            if (vm.Project == null) {
                return;
            }
            if (String.IsNullOrEmpty(vm.Project.FloorPlanImagePath)) {
                return;
            }
            /// first check if user clicked on any existing maker and set the flag of dragMarkerSetup
            for (var index = 0; index < vm.Project.Lines.Count; index++) {
                var line = vm.Project.Lines[index];
                if (line.IsHidden) {
                    continue;
                }
                if (line.LinePoints != null) {
                    for (var i = 0; i < line.LinePoints.Count; i++) {
                        // Deleted lines are skipped here, point by point, because the line's
                        // isDeleted flag is checked inside the point loop.
                        if (line.isDeleted) {
                            continue;
                        }
                        LinePointsModel lpm = line.LinePoints[i];
                        if (lpm.isDeleted) {
                            continue;
                        }
                        int MARKER_SIZE_ALLOWED_OFFSET = MARKER_SIZE + 5;
                        Rect selectionBound = new Rect(lpm.Point.X - MARKER_SIZE_ALLOWED_OFFSET / 2, lpm.Point.Y - MARKER_SIZE_ALLOWED_OFFSET / 2, MARKER_SIZE_ALLOWED_OFFSET, MARKER_SIZE_ALLOWED_OFFSET);
                        if (selectionBound.Contains(clickedPoint)) {
                            vm.FoundExistingMarkerOnClick = true;
                            ClickedUIElement = lpm;
                            logger.Debug("Found a marker at clicked point..." +ClickedUIElement.MarkerType.ToString());
                            SelectedLinePathForDragging = line;

                            this.mouseMoveEvent = new Classes.Event.Event();
                            this.mouseMoveEvent.oldXPosition = ClickedUIElement.X;
                            this.mouseMoveEvent.oldYPosition = ClickedUIElement.Y;
                            this.mouseMoveEvent.marker = ClickedUIElement;
                            this.mouseMoveEvent.markerType = ClickedUIElement.MarkerType;

                            break;
                        }
                    }
                }
                if (vm.FoundExistingMarkerOnClick) {
                    break;
                }
            }
            if (!vm.FoundExistingMarkerOnClick) {
                for (var i = 0; i < vm.Project.Markers.Count; i++) {
                    MarkerBase m = vm.Project.Markers[i];
                    if (m.isDeleted) {
                        continue;
                    }
                    int MARKER_SIZE_ALLOWED_OFFSET = MARKER_SIZE + 5;
                    Rect selectionBound = new Rect(m.Point.X - MARKER_SIZE_ALLOWED_OFFSET / 2, m.Point.Y - MARKER_SIZE_ALLOWED_OFFSET / 2, MARKER_SIZE_ALLOWED_OFFSET, MARKER_SIZE_ALLOWED_OFFSET);
                    if (selectionBound.Contains(clickedPoint)) {
                        logger.Debug("Found a different marker at clicked point...");
                        vm.FoundExistingMarkerOnClick = true;
                        ClickedUIElement = m;
                        this.mouseMoveEvent = new Classes.Event.Event();
                        this.mouseMoveEvent.oldXPosition = ClickedUIElement.X;
                        this.mouseMoveEvent.oldYPosition = ClickedUIElement.Y;
                        this.mouseMoveEvent.marker = ClickedUIElement;
                        this.mouseMoveEvent.markerType = ClickedUIElement.MarkerType;
                        logger.Debug("mouse down here : "+this.mouseMoveEvent.oldXPosition.ToString() + "    "+this.mouseMoveEvent.oldYPosition.ToString());
                        break;
                    }
                }
            }
            if (vm.FoundExistingMarkerOnClick) {
                /// if found existing marker on upper locations then return from either changing new mode or adding markers for that mode
                return;
            }

            Point point = clickedPoint;

            switch (vm.ProjectMode) {
                case SurveyProjectMode.Calibration:
                    // With both markers placed, no third is added. A click can only pick up one of
                    // them to drag, and the method returns either way.
                    if (CalibrationMarkers.Count > 1) {
                        logger.Debug("All calibration markers are already created, checking if user clicked on existing marker to move it...");
                        for (var i = 0; i < CalibrationMarkers.Count; i++) {
                            MarkerBase m = CalibrationMarkers[i];
                            int MARKER_SIZE_ALLOWED_OFFSET = MARKER_SIZE + 5;
                            Rect selectionBound = new Rect(m.Point.X - MARKER_SIZE_ALLOWED_OFFSET / 2, m.Point.Y - MARKER_SIZE_ALLOWED_OFFSET / 2, MARKER_SIZE_ALLOWED_OFFSET, MARKER_SIZE_ALLOWED_OFFSET);
                            if (selectionBound.Contains(clickedPoint)) {
                                logger.Debug("Found a different marker at clicked point...");
                                vm.FoundExistingMarkerOnClick = true;
                                ClickedUIElement = m;
                                this.mouseMoveEvent = new Classes.Event.Event();
                                this.mouseMoveEvent.oldXPosition = ClickedUIElement.X;
                                this.mouseMoveEvent.oldYPosition = ClickedUIElement.Y;
                                this.mouseMoveEvent.marker = ClickedUIElement;
                                this.mouseMoveEvent.markerType = ClickedUIElement.MarkerType;
                                logger.Debug("mouse down here : " + this.mouseMoveEvent.oldXPosition.ToString() + "    " + this.mouseMoveEvent.oldYPosition.ToString());
                                break;
                            }
                        }
                        return;
                    } else if (CalibrationMarkers.Count == 1) {
                        logger.Debug("Calibration path is already created, adding second marker...");
                        CalibrationMarker lpm = new CalibrationMarker();
                        lpm.MarkerType = MarkerType.Calibration;
                        lpm.X = (int)point.X;
                        lpm.Y = (int)point.Y;
                        CalibrationMarkers.Add(lpm);

                        lpm.lineEllipse = DrawLineJoinPoint(lpm, LineType.Calibration);
                        CalibrationLineSegment.Point = point;
                        return;
                    }

                    // First click: the path starts here and gets a zero-length segment, which the
                    // second click or a drag will stretch.
                    if (calibrationPath == null) {
                        calibrationPath = CreateNewPath(LineType.Calibration);
                        (calibrationPath.Data as PathGeometry).Figures[0].StartPoint = point;
                        ProjectImageCanvas.Children.Add(calibrationPath);
                        logger.Debug("Added calibration path.");
                    }
                    CalibrationMarker calibrationMarker = new CalibrationMarker();
                    calibrationMarker.MarkerType = MarkerType.Calibration;
                    calibrationMarker.X = (int)point.X;
                    calibrationMarker.Y = (int)point.Y;
                    CalibrationMarkers.Add(calibrationMarker);

                    calibrationMarker.lineEllipse = DrawLineJoinPoint(calibrationMarker, LineType.Calibration);
                    CalibrationLineSegment = new LineSegment();
                    CalibrationLineSegment.Point = point;

                    (calibrationPath.Data as PathGeometry).Figures[0].Segments.Add(CalibrationLineSegment);
                    break;
            }
        }

        /// <summary>
        /// Callback from ZoomBorder user control when the mouse is released on the floor plan;
        /// finishes a marker drag or adds a new marker for the current mode
        /// </summary>
        /// <param name="point"></param>
        /// <param name="zoomLevel"></param>
        private void ZoomBorderUI_DidReceiveMouseUpOnFloorPlanEvent(Point point, double zoomLevel) {
            if (vm.Project == null) {
                return;
            }
            if (String.IsNullOrEmpty(vm.Project.FloorPlanImagePath)) {
                return;
            }

            // A marker was picked up on mouse down, so this release ends that interaction and
            // nothing new is added.
            if (vm.FoundExistingMarkerOnClick) {
                logger.Debug("Mouse up called and ClickedUIElement = " + ClickedUIElement?.ToString());
                if (vm.ProjectMode == SurveyProjectMode.DeleteMarkers) {
                    ProcessDeleteMarkerEvent();
                    return;
                } else {
                    if (zoomLevel == -1) {
                        vm.FoundExistingMarkerOnClick = false;
                        ShowRelevantWindowOnMarkerClick();
                    } else {
                        if (ClickedUIElement != null) {
                            this.mouseMoveEvent.curentXPosition = ClickedUIElement.X;
                            this.mouseMoveEvent.curentYposition = ClickedUIElement.Y;

                            // Only a real change of position is recorded; a press and release on
                            // the same spot leaves the undo history unchanged. Update is called on
                            // the marker either way.
                            if (this.mouseMoveEvent.curentXPosition != this.mouseMoveEvent.oldXPosition ||
                                this.mouseMoveEvent.curentYposition != this.mouseMoveEvent.oldYPosition) {
                                logger.Debug("marker is moved ");
                                this.mouseMoveEvent.cmd = UndoRedoCMDType.Move;
                                UndoStack.Push(this.mouseMoveEvent);
                                RedoStack = new Stack<Classes.Event.Event>();
                            }
                            ClickedUIElement.Update();
                        }
                        // Arrows that were collapsed when the drag started are recomputed for the
                        // new position and shown again.
                        if (SelectedLinePathForDragging != null && SelectedLinePathForDragging.LineType == LineType.WiFiSurveyLine ||
                            SelectedLinePathForDragging != null && SelectedLinePathForDragging.LineType == LineType.BoundaryLine) {
                            UpdateArrowOnMouseDrag((LinePointsModel)ClickedUIElement, false);
                        }
                    }
                }
                // Drag state is reset in full so the next press starts clean, including
                // DoneResettingArrow for the next drag.
                ClickedUIElement = null;
                vm.FoundExistingMarkerOnClick = false;
                this.SelectedLinePathForDragging = null;
                DoneResettingArrow = false;
                return;
            }
            if (vm.ProjectMode == SurveyProjectMode.None) {
                return;
            }
            if (vm.ProjectMode != SurveyProjectMode.Boundary &&
                vm.ProjectMode != SurveyProjectMode.None &&
                vm.ProjectMode != SurveyProjectMode.Calibration &&
                !vm.IsPointInsideBoundary(point)) {
                if (!vm.IsBoundaryDefined()) {
                    MainWindowViewModel.Instance.ShowFlyout("Please define project boundary.", FlyoutMessageType.Error, 3);
                } else {
                    MainWindowViewModel.Instance.ShowFlyout("Adding markers outside project boundary not allowed.", FlyoutMessageType.Error, 3);
                }
                return;
            }
            switch (vm.ProjectMode) {
                case SurveyProjectMode.Calibration:
                    logger.Debug("Mouse up received on calibration mode...");
                    if (CalibrationMarkers.Count > 1) {
                        Calibration_Click(null, null);
                    }
                    break;
                // The boundary Create event stores the clicked Point in LinePoint, unlike Delete
                // events, which store the owning LineModel there.
                case SurveyProjectMode.Boundary:
                    LinePointsModel lpm1 = vm.SaveLinePoint(point, LineType.BoundaryLine);
                    currentEvent = setCurrentEvent(UndoRedoCMDType.Create, lpm1,MarkerType.BoundaryLinePoint, -1, -1);
                    currentEvent.LinePoint = point;

                    UndoStack.Push(currentEvent);
                    RedoStack = new Stack<Classes.Event.Event>();

                    processBoundaryPoint(point, lpm1);
                    currentWiFiSurveyLineLastPoint = lpm1;
                    break;
                case SurveyProjectMode.WiFiSurvey:
                    if (SurveyTabViewModel.Instance.SurveyType == SurveyType.None) {
                        MainWindowViewModel.Instance.ShowFlyout("Please select survey mode.", FlyoutMessageType.Error, 5);
                        return;
                    }
                    // A point that is still collecting scan data blocks the next one, so results
                    // cannot be attached to the wrong point.
                    if (currentWiFiSurveyLineLastPoint != null && currentWiFiSurveyLineLastPoint.PointState == MarkerState.Collecting) {
                        logger.Debug("last marker is still collecting data so this mouse down won't be processed...");
                        return;
                    }
                    WirelessAPInfo connectedSSID = null;
                    if (SurveyTabViewModel.Instance.SurveyType == SurveyType.Active) { // ready active scan data picture here
                        connectedSSID = WiFiScanner.Classes.Utils.ConnectedNetwork.GetConnectedNetworkDetails();
                        if (connectedSSID == null) {
                            MainWindowViewModel.Instance.ShowFlyout("WiFi connection is required for Active scanning.", FlyoutMessageType.Error, 5);
                            SurveyTabViewModel.Instance.SurveyType = SurveyType.Passive;
                            return;
                        }
                    }
                    // processSurveyPoint draws the new point's ellipse, which also becomes
                    // lastScanMarker, so the scan results that follow repaint this point.
                    LinePointsModel lpm2 = vm.SaveLinePoint(point, LineType.WiFiSurveyLine);
                    currentEvent = setCurrentEvent(UndoRedoCMDType.Create, lpm2, MarkerType.WiFiLinePoint, -1, -1);
                    currentEvent.LinePoint = (Point)point;

                    UndoStack.Push(currentEvent);
                    RedoStack = new Stack<Classes.Event.Event>();
                    processSurveyPoint(point, lpm2);
                    currentWiFiSurveyLineLastPoint = lpm2;
                    // Active surveys do not scan. The connected network alone is passed as the
                    // result list, synchronously.
                    if (SurveyTabViewModel.Instance.SurveyType == SurveyType.Active) {
                        LinkedList<WirelessAPInfo> lwifis = new LinkedList<WirelessAPInfo>();
                        if (connectedSSID != null) {
                            lwifis.AddLast(connectedSSID);
                        }
                        SurveyComposerUC_ScanDidFinishedEvent(lwifis);
                    }
                    // Passive results are requested 5 ms later on a thread-pool task. They come
                    // back through DidFinishPassiveScanEvent, which lands in
                    // SurveyComposerUC_ScanDidFinishedEvent.
                    if (SurveyTabViewModel.Instance.SurveyType == SurveyType.Passive) {
                        (Task.Delay(5)).ContinueWith(t => {
                            PassiveWiFiScanningHelper.Instance.GetWiFiScanResults();
                        });
                    }
                    break;
                // The access-point marker is not saved here. WifiMarkerDetailsWindow_Closed saves
                // it when its Id is -1 after the window closes.
                case SurveyProjectMode.WiFiMarker: // ready ui for wifi marker here
                    WifiMarkerModel lpm3 = new WifiMarkerModel();
                    lpm3.X = (int)point.X;
                    lpm3.Y = (int)point.Y;
                    ShowWiFiMarkerWindow(lpm3);
                    break;
                // A speed-test marker is saved in the Collecting state before the test starts, so
                // progress callbacks can update it through LastSpeedTestMarker. A second test is
                // refused while one runs, and an unreachable internet connection aborts before
                // anything is saved. Its Create event records the marker's X and Y as the old
                // position.
                case SurveyProjectMode.SpeedTest:
                    if (SurveySpeedTestManager.Instance.SpeedTestInProgress) {
                        MainWindowViewModel.Instance.ShowFlyout("Speed test already in progress.", FlyoutMessageType.Warning, 3);
                        return;
                    }
                    if (!WFSUtils.IsInternetReachable()) {
                        MainWindowViewModel.Instance.ShowFlyout("Active Internet connection is required for speed testing.", FlyoutMessageType.Warning, 0);
                        return;
                    }
                    SpeedTestMarkerModel lpm4 = new SpeedTestMarkerModel();
                    lpm4.X = (int)point.X;
                    lpm4.Y = (int)point.Y;
                    lpm4.ProjectID = vm.Project.Id;
                    lpm4.PointState = MarkerState.Collecting;
                    lpm4.MarkerType = MarkerType.SpeedTest;
                    vm.SaveMarker(lpm4);

                    SurveySpeedTestManager.Instance.SpeedTestResultData = lpm4;
                    SurveySpeedTestManager.Instance.StartMarkerSpeedTest();
                    DrawMarkerImage(lpm4);
                    currentEvent = setCurrentEvent(UndoRedoCMDType.Create, lpm4, lpm4.MarkerType, lpm4.X, lpm4.Y);

                    UndoStack.Push(currentEvent);
                    RedoStack = new Stack<Classes.Event.Event>();

                    LastSpeedTestMarker = lpm4;
                    break;
                case SurveyProjectMode.None:
                    break;
            }
        }

        /// <summary>
        /// Clears the hover readout while a heatmap is shown, then drags ClickedUIElement if one is
        /// held. The first move of a line-point drag only collapses the neighbouring arrows and
        /// returns, so the point moves from the second move on. The model, its Path start or
        /// LineSegment end, and its ellipse move together. Ellipses are centred by subtracting half
        /// their width, so a 20 px ellipse at x = 150 gets Left 140. In Calibration mode, the
        /// matching end of the calibration line moves and the length is remeasured.
        /// </summary>
        private void ZoomBorderUI_DidReceiveMouseMoveOnFloorPlanEvent(Point point) {
            if (overlayCanvas != null) {
                logger.Debug("ZoomBorderUI_DidReceiveMouseMoveOnFloorPlanEvent -> p(" + point.X.ToString() + "," + point.Y.ToString() + ")");
                try {
                    this.BottomBarInfoLabel.Text = "";
                } catch (Exception ex) {
                    logger.Error("", ex);
                }
            }
            if (ClickedUIElement == null) {
                return;
            }
            // Dragging outside the boundary is refused except in Boundary and Calibration modes.
            // The point stays where the last accepted move put it.
            if (vm.ProjectMode != SurveyProjectMode.Boundary && vm.ProjectMode != SurveyProjectMode.Calibration && !vm.IsPointInsideBoundary(point)) {
                
                MainWindowViewModel.Instance.ShowFlyout("Moving markers outside project boundary not allowed.", FlyoutMessageType.Error, 3);
                return;
            }
            var marker = ClickedUIElement;
            if (!DoneResettingArrow && (SelectedLinePathForDragging != null && SelectedLinePathForDragging.LineType == LineType.WiFiSurveyLine) ||
                !DoneResettingArrow && (SelectedLinePathForDragging != null && SelectedLinePathForDragging.LineType == LineType.BoundaryLine)) {
                UpdateArrowOnMouseDrag(marker, true);
                DoneResettingArrow = true;
                return;
            }
            marker.X = (int)point.X;
            marker.Y = (int)point.Y;
            Ellipse el = marker.lineEllipse;

            if (marker.MarkerType == MarkerType.WiFiLinePoint || marker.MarkerType == MarkerType.BoundaryLinePoint) {
                // The point holding the line's Path is its start, and processPoint keeps its
                // ellipse in the Path's Tag. Any other point is the end of its own LineSegment.
                if (marker.UIObject != null && marker.UIObject.GetType() == typeof(System.Windows.Shapes.Path)) {
                    System.Windows.Shapes.Path p = (System.Windows.Shapes.Path)marker.UIObject;
                    (p.Data as PathGeometry).Figures[0].StartPoint = point;
                    el = (Ellipse)p.Tag;
                } else {
                    LineSegment ls = (LineSegment)marker.UIObject;
                    if (ls != null) {
                        ls.Point = point;
                        el = marker.lineEllipse;
                    }
                }
            }
            if (el != null) {
                // Top is computed from Width as well, since the ellipses drawn here are square.
                el.SetValue(Canvas.LeftProperty, (double)(point.X - el.Width / 2));
                el.SetValue(Canvas.TopProperty, (double)(point.Y - el.Width / 2));
            } else {
                logger.Debug("Mouse move received but Ellipse is null...");
            }
            if (vm.ProjectMode == SurveyProjectMode.Calibration) {
                // Index 0 is the start of the calibration path; any other index is the segment
                // end.
                int index = this.CalibrationMarkers.IndexOf(ClickedUIElement);
                if (index == 0) {
                    (calibrationPath.Data as PathGeometry).Figures[0].StartPoint = point;
                } else {
                    CalibrationLineSegment.Point = point;
                }
                if (CalibrationMarkers.Count > 1) {
                    Calibration_Click(null, null);

                }
            }
        }

        /// <summary>
        /// Applies the view model's show/hide flags to drawn markers of one kind. For survey
        /// points, each live point's Path, ellipse and arrow follow ShowActiveSurveyMarkers or
        /// ShowPassiveSurveyMarkers, according to the point's survey type. The line's IsHidden is
        /// set along the way, so a line ends with the value for its last live point, and hidden
        /// lines are skipped by mouse-down hit testing. For other kinds, only WiFi and SpeedTest
        /// markers are handled.
        /// </summary>
        public void UpdateMarkersVisibility(MarkerType mType) {
            if (vm.Project == null) {
                return;
            }
            if (mType == MarkerType.WiFiLinePoint) {
                if (vm.Project.Lines == null || vm.Project.Lines.Count == 0) {
                    return;
                }

                try {
                    List<LineModel> lines = vm.Project.Lines.Where(line => line.LineType == LineType.WiFiSurveyLine && !line.isDeleted).ToList();
                    foreach (LineModel wifiline in lines) {
                        for (var index = 0; index < wifiline.LinePoints.Count; index++) {
                            var linePointModel = wifiline.LinePoints[index];
                            if (linePointModel.isDeleted) {
                                continue;
                            }
                            System.Windows.Shapes.Path p = null;
                            if (linePointModel.UIObject != null && linePointModel.UIObject.GetType() == typeof(System.Windows.Shapes.Path)) {
                                p = linePointModel.UIObject as System.Windows.Shapes.Path;
                            }
                            Ellipse el = linePointModel.lineEllipse;
                            if (linePointModel.surveyType == SurveyType.Active) {
                                if (vm.ShowActiveSurveyMarkers) {
                                    if (p != null) p.Visibility = System.Windows.Visibility.Visible;
                                    if (el != null) el.Visibility = System.Windows.Visibility.Visible;
                                    if (linePointModel.Arrow != null) {
                                        (linePointModel.Arrow as ArrowLine).Visibility = System.Windows.Visibility.Visible;
                                    }

                                    wifiline.IsHidden = false;
                                } else {
                                    if (p != null) p.Visibility = System.Windows.Visibility.Collapsed;
                                    if (el != null) el.Visibility = System.Windows.Visibility.Collapsed;
                                    if (linePointModel.Arrow != null) {
                                        (linePointModel.Arrow as ArrowLine).Visibility = System.Windows.Visibility.Collapsed;
                                    }

                                    wifiline.IsHidden = true;
                                }
                            }
                            if (linePointModel.surveyType == SurveyType.Passive) {
                                if (vm.ShowPassiveSurveyMarkers) {
                                    if (p != null) p.Visibility = System.Windows.Visibility.Visible;
                                    if (el != null) el.Visibility = System.Windows.Visibility.Visible;
                                    if (linePointModel.Arrow != null) {
                                        (linePointModel.Arrow as ArrowLine).Visibility = System.Windows.Visibility.Visible;
                                    }

                                    wifiline.IsHidden = false;
                                } else {
                                    if (p != null) p.Visibility = System.Windows.Visibility.Collapsed;
                                    if (el != null) el.Visibility = System.Windows.Visibility.Collapsed;
                                    if (linePointModel.Arrow != null) {
                                        (linePointModel.Arrow as ArrowLine).Visibility = System.Windows.Visibility.Collapsed;
                                    }

                                    wifiline.IsHidden = true;
                                }
                            }
                        }
                    }
                }catch (Exception e) {
                    logger.Error(e);
                }
            } else {
                if (vm.Project.Markers == null || vm.Project.Markers.Count == 0) {
                    return;
                }
                List<MarkerBase> markers = vm.Project.Markers.Where(m => m.MarkerType == mType && !m.isDeleted).ToList();
                for (var index = 0; index < markers.Count; index++) {
                    try {
                        var markerItem = markers[index];
                        switch (markerItem.MarkerType) {
                            case MarkerType.WiFi:
                                Ellipse ellipse = markerItem.lineEllipse;
                                if (ellipse == null) continue;
                                if (vm.ShowWiFiMarkers) {
                                    ellipse.Visibility = System.Windows.Visibility.Visible;
                                } else {
                                    ellipse.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                break;
                            
                            case MarkerType.SpeedTest:
                                Ellipse linePageEllipse = markerItem.lineEllipse;
                                if (linePageEllipse == null) continue;
                                if (vm.ShowSpeedTestMarkers) {
                                    linePageEllipse.Visibility = System.Windows.Visibility.Visible;
                                } else {
                                    linePageEllipse.Visibility = System.Windows.Visibility.Collapsed;
                                }
                                break;
                        }
                    } catch (Exception ex) {
                        logger.Error(ex);
                    }
                }
            }
        }

        /// <summary>
        /// Deletes the marker whose context menu was used, by replaying mouse down at the ellipse's
        /// Left/Top corner with zoomLevel -1. The corner lies half the width (10 px for a 20 px
        /// ellipse) above and left of the centre, inside the 12 px reach of the 25 px hit square.
        /// The hit test therefore normally sets that marker as ClickedUIElement before it is
        /// deleted.
        /// </summary>
        private void DeleteMarkerWithContextMenu_Click(object sender, RoutedEventArgs e) {
            MenuItem temp = sender as MenuItem;
            var linePageEllipse = temp.Tag as Ellipse;
            var x = Convert.ToInt32(linePageEllipse.GetValue(Canvas.LeftProperty));
            var y = Convert.ToInt32(linePageEllipse.GetValue(Canvas.TopProperty));

            ZoomBorderUI_DidReceiveMouseDownOnFloorPlanEvent(new Point() { X = x, Y = y }, -1);
            ProcessDeleteMarkerEvent();
        }

        /// <summary>
        /// Removes the highlight from the line flagged IsHighlighted by restoring the default
        /// stroke, then gives the requested line a 4 px BlueViolet stroke. Each line's Path is
        /// found as the first of its points whose UIObject is a Path. A line without such a point
        /// keeps its IsHighlighted flag unchanged.
        /// </summary>
        public void HighlightSelectedLine(LineModel line) {
            var modelpath = vm.Project.Lines.Find(l => l.IsHighlighted);
            if (modelpath != null) {
                for (int i = 0; i < modelpath.LinePoints.Count; i++) {
                    var pointModel = modelpath.LinePoints[i];
                    if (pointModel.UIObject != null && pointModel.UIObject.GetType() == typeof(System.Windows.Shapes.Path)) {
                        var longusedpath = (System.Windows.Shapes.Path)pointModel.UIObject;
                        longusedpath.Stroke = LINE_STROKE_BRUSH;
                        longusedpath.StrokeThickness = LINE_STROKE_THICKNESS;
                        modelpath.IsHighlighted = false;
                        break;
                    }
                }
            }
            modelpath = vm.Project.Lines.Find(l => l.Id == line.Id);
            if (modelpath != null) {
                for (int i = 0; i < modelpath.LinePoints.Count; i++) {
                    var pointModel = modelpath.LinePoints[i];
                    if (pointModel.UIObject != null && pointModel.UIObject.GetType() == typeof(System.Windows.Shapes.Path)) {
                        var longusedpath = (System.Windows.Shapes.Path)pointModel.UIObject;
                        longusedpath.Stroke = Brushes.BlueViolet;
                        longusedpath.StrokeThickness = 4;
                        modelpath.IsHighlighted = true;
                        break;
                    }
                }
            }
        }

        #endregion

        #region Survey lines, markers, arrows handling

        private void processSurveyPoint(Point point, LinePointsModel info = null) {
            processPoint(point, LineType.WiFiSurveyLine, info);
        }

        private void processBoundaryPoint(Point point, LinePointsModel info = null) {
            processPoint(point, LineType.BoundaryLine, info);
        }

        /// <summary>
        /// Adds a point to currentUIPath, or starts a new Path when there is none. A starting point
        /// gets the Path in UIObject, its ellipse in the Path's Tag, and no arrow. A boundary Path
        /// also becomes projectBoundaryPath, and a survey start point that already has data (as on
        /// reload) gets the start icon. Each later point appends a LineSegment, stores it in
        /// UIObject, and on survey lines gets an arrow from the previous point to the midpoint:
        /// from (100,100) to (200,60) the arrow ends at (150,80).
        /// </summary>
        private void processPoint(Point point, LineType lineType, MarkerBase info = null) {
            if (currentUIPath == null) {
                currentUIPath = CreateNewPath(lineType);
                (currentUIPath.Data as PathGeometry).Figures[0].StartPoint = point;
                ProjectImageCanvas.Children.Add(currentUIPath);
                ProjectShapesOnCanvas.Add(currentUIPath);
                Ellipse el = DrawLineJoinPoint(info, lineType);
                el.StrokeThickness = 0;
                currentUIPath.Tag = el;
                if (lineType == LineType.BoundaryLine) {
                    projectBoundaryPath = currentUIPath;
                } else {
                    if (info != null && info.PointState == MarkerState.HaveData) {
                        LinePointsModel wfinfo = info as LinePointsModel;
                        /// making the first line path shape as survey start image
                        ImageBrush whBrush = null;
                        if (wfinfo.surveyType == SurveyType.Active) {
                            whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("wifipoint-start.png", null));
                        } else {
                            whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("wifipoint-start-passive.png", null));
                        }
                        // lastScanMarker is the ellipse that DrawLineJoinPoint just created for
                        // this point.
                        this.lastScanMarker.Fill = whBrush;
                    }
                }
                if (info != null) {
                    info.UIObject = (object)currentUIPath;
                }
                return;
            } else {
                LineSegment lineSegment = new LineSegment();
                lineSegment.Point = point;
                (currentUIPath.Data as PathGeometry).Figures[0].Segments.Add(lineSegment);
                DrawLineJoinPoint(info, lineType);
                if (info != null) {
                    info.UIObject = (object)lineSegment;
                }
            }

            // create arrow
            if (currentWiFiSurveyLineLastPoint != null && lineType == LineType.WiFiSurveyLine) {
                Point midPoint = new Point((currentWiFiSurveyLineLastPoint.X + point.X) / 2, (currentWiFiSurveyLineLastPoint.Y + point.Y) / 2);
                ArrowLine wifiarrow = new ArrowLine();
                wifiarrow.Stroke = LINE_STROKE_BRUSH;
                wifiarrow.StrokeThickness = 0;
                wifiarrow.X1 = currentWiFiSurveyLineLastPoint.X;
                wifiarrow.Y1 = currentWiFiSurveyLineLastPoint.Y;
                wifiarrow.X2 = midPoint.X;
                wifiarrow.Y2 = midPoint.Y;
                wifiarrow.Fill = System.Windows.Media.Brushes.Red;
                ProjectImageCanvas.Children.Add(wifiarrow);
                ProjectShapesOnCanvas.Add(wifiarrow);
                LinkedList<ArrowLine> arrows = new LinkedList<ArrowLine>();
                // The arrow goes into the line's list in PathArrowsMapping and onto the point
                // itself, so point i's Arrow runs from point i-1 toward it. info must be set
                // whenever an arrow is made.
                if (PathArrowsMapping.ContainsKey(info.LineID)) {
                    arrows = PathArrowsMapping[info.LineID];
                } else {
                    PathArrowsMapping[info.LineID] = arrows;
                }
                arrows.AddLast(wifiarrow);
                ((LinePointsModel)info).Arrow = wifiarrow;
            }
        }

        /// <summary>
        /// Builds an empty Path with one figure. Boundary paths are closed, with an invisible
        /// stroke and a black fill at alpha 80 of 255. Calibration paths are open and OrangeRed,
        /// and survey paths are open with the default green stroke.
        /// </summary>
        private Path CreateNewPath(LineType type) {
            Path path = new Path();
            PathFigure pathFigure = new PathFigure();
            PathFigureCollection pathFigureCollection = new PathFigureCollection();
            PathSegmentCollection pathSegmentCollection = new PathSegmentCollection();
            PathGeometry pathGeometry = new PathGeometry();
            if (type == LineType.BoundaryLine) {
                path.Stroke = Brushes.Transparent;
                pathFigure.IsClosed = true;
                path.Fill = new SolidColorBrush(Color.FromArgb(80, 0, 0, 0));
            } else if (type == LineType.Calibration) {
                path.Stroke = Brushes.OrangeRed;
                pathFigure.IsClosed = false;
            } else {
                path.Stroke = LINE_STROKE_BRUSH;
                pathFigure.IsClosed = false;
            }
            path.StrokeThickness = LINE_STROKE_THICKNESS;
            pathFigure.Segments = pathSegmentCollection;
            pathFigureCollection.Add(pathFigure);
            pathGeometry.Figures = pathFigureCollection;
            path.Data = pathGeometry;
            return path;
        }

        /// <summary>
        /// The ellipse's Tag records the type of line it joins.
        /// </summary>
        private Ellipse DrawLineJoinPoint(MarkerBase lpm, LineType type) {
            Ellipse el = DrawMarkerImage(lpm);
            el.Tag = type;
            return (el);
        }

        /// <summary>
        /// Draws a marker's ellipse centred on its X and Y: 20 px, or 6 px for calibration markers.
        /// It gets a Delete context menu whose item carries the ellipse in its Tag. The ellipse is
        /// linked back through lineEllipse, added to the canvas and the shape list, and becomes
        /// lastScanMarker.
        /// </summary>
        private Ellipse DrawMarkerImage(MarkerBase lpm) {
            Ellipse el = new Ellipse();
            el.Width = MARKER_SIZE;
            el.Height = MARKER_SIZE;
            if (lpm.MarkerType == MarkerType.Calibration) {
                el.Width = 6;
                el.Height = 6;
            }
            el.StrokeThickness = 0;
            ContextMenu cm = new ContextMenu();
            MenuItem menuItem = new MenuItem();
            menuItem.Header = "Delete";
            menuItem.Tag = el;
            menuItem.Click += DeleteMarkerWithContextMenu_Click;
            cm.Items.Add(menuItem);
            el.ContextMenu = cm;
            el.SetValue(Canvas.LeftProperty, (double)(lpm.X - el.Width / 2));
            el.SetValue(Canvas.TopProperty, (double)(lpm.Y - el.Width / 2));
            SetEllipseBackground(el, lpm);
            lpm.lineEllipse = el;
            ProjectImageCanvas.Children.Add(el);
            ProjectShapesOnCanvas.Add(el);
            lastScanMarker = el;
            return el;
        }

        /// <summary>
        /// Picks a marker's icon from its type and state. Survey points show scanning while
        /// Collecting, an active or passive data icon with HaveData, and a rescan icon with NoData;
        /// in any other state Fill ends up null. Speed tests show failed, success, download while
        /// Collecting with DownSpeed 0, and upload otherwise. Calibration markers get a plain
        /// OrangeRed fill and keep the default cursor.
        /// </summary>
        private void SetEllipseBackground(Ellipse el, MarkerBase lpm) {
            ImageBrush whBrush = null;
            switch (lpm.MarkerType) {
                case MarkerType.WiFiLinePoint:
                    el.ToolTip = "WiFi Survey Point";
                    if (lpm.PointState == MarkerState.Collecting) {
                        whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("WiFiPoint-Scanning.png", null));
                    } else if (lpm.PointState == MarkerState.HaveData) {
                        LinePointsModel pointModel = lpm as LinePointsModel;
                        if (pointModel.surveyType == SurveyType.Active) {
                            el.ToolTip = "Active WiFi Survey Point";
                            whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("WiFiPoint-WithData.png", null));
                        } else {
                            el.ToolTip = "Passive WiFi Survey Point";
                            whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("WiFiPoint-WithData-passive.png", null));
                        }
                    } else if (lpm.PointState == MarkerState.NoData) {
                        whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("WiFiPoint-Rescan.png", null));
                    }
                    break;
                case MarkerType.WiFi:
                    el.ToolTip = "Access Point Marker";
                    whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("wifi-marker.png", null));
                    break;
                case MarkerType.BoundaryLinePoint:
                    whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("flag-marker.png", null));
                    break;
                case MarkerType.SpeedTest:
                    el.ToolTip = "Speed Test Marker";
                    SpeedTestMarkerModel model = lpm as SpeedTestMarkerModel;

                    if (lpm.PointState == MarkerState.NoData) {
                        whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("speedtest-failed.png", null));
                    } else if (lpm.PointState == MarkerState.HaveData) {
                        whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("speedtest-success.png", null));
                    } else if (model.PointState == MarkerState.Collecting && model.DownSpeed == 0) {
                        whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("speedtest-down.png", null));
                    } else {
                        whBrush = new ImageBrush(WFSUtils.LoadBitmapFromResource("speedtest-upload.png", null));
                    }

                    break;
                case MarkerType.Calibration:
                    el.Fill = Brushes.OrangeRed;
                    return;
            }
            el.Cursor = Cursors.Hand;
            el.Fill = whBrush;
        }

        /// <summary>
        /// Hides or re-places the arrows next to a dragged line point. Point i's own Arrow points
        /// into it from point i-1, and point i+1's Arrow leaves it; so index 0 has only a next
        /// arrow, the last index only a previous one, and middle points both. On drag start these
        /// arrows are collapsed. On drag end each runs from its tail to the new midpoint: dragged
        /// to (120,80) with the next point at (200,100), the next arrow runs from (120,80) to
        /// (160,90).
        /// </summary>
        private void UpdateArrowOnMouseDrag(MarkerBase linePoint, bool isDragStarted) {
            if (SelectedLinePathForDragging == null) {
                return;
            }
            LinkedList<ArrowLine> arrowLines = null;
            int index = SelectedLinePathForDragging.LinePoints.IndexOf((LinePointsModel)linePoint);
            if (index < 0) {
                logger.Debug("Strange, LinePoint does not belongs to current line...." + linePoint);
                return;
            }

            if (PathArrowsMapping.ContainsKey(linePoint.LineID)) {
                arrowLines = PathArrowsMapping[linePoint.LineID];
            }
            // Boundary lines get no arrows in processPoint, so for them the method normally stops
            // here.
            if (arrowLines == null || arrowLines.Count == 0) {
                return;
            }
            if (arrowLines.Count > 0) {
                ArrowLine prevArrow = null;
                ArrowLine nextArrow = null;
                if (index == 0) {
                    LinePointsModel nextModel = SelectedLinePathForDragging.LinePoints[index + 1];
                    nextArrow = (ArrowLine)nextModel.Arrow;
                } else if (index + 1 == SelectedLinePathForDragging.LinePoints.Count) {
                    LinePointsModel currentModel = SelectedLinePathForDragging.LinePoints[index];
                    prevArrow = (ArrowLine)currentModel.Arrow;
                } else if (index > 0) {
                    prevArrow = (ArrowLine)SelectedLinePathForDragging.LinePoints[index].Arrow;
                    nextArrow = (ArrowLine)SelectedLinePathForDragging.LinePoints[index + 1].Arrow;
                }

                if (isDragStarted) {
                    if (prevArrow != null) {
                        prevArrow.Visibility = System.Windows.Visibility.Collapsed;
                    }
                    if (nextArrow != null) {
                        nextArrow.Visibility = System.Windows.Visibility.Collapsed;
                    }
                } else {
                    // End of drag: the first point updates only its next arrow, the last point
                    // only its previous arrow, and a middle point updates both.
                    if (nextArrow != null && prevArrow == null) {
                        LinePointsModel nextModel = SelectedLinePathForDragging.LinePoints[index + 1];

                        nextArrow.X1 = linePoint.X;
                        nextArrow.Y1 = linePoint.Y;
                        nextArrow.X2 = (nextModel.X + linePoint.X) / 2;
                        nextArrow.Y2 = (nextModel.Y + linePoint.Y) / 2;

                        nextArrow.Visibility = System.Windows.Visibility.Visible;
                    } else if (prevArrow != null && nextArrow == null) {
                        LinePointsModel currentModel = SelectedLinePathForDragging.LinePoints[index - 1];

                        prevArrow.X1 = currentModel.X;
                        prevArrow.Y1 = currentModel.Y;
                        prevArrow.X2 = (currentModel.X + linePoint.X) / 2;
                        prevArrow.Y2 = (currentModel.Y + linePoint.Y) / 2;

                        prevArrow.Visibility = System.Windows.Visibility.Visible;
                    } else if (nextArrow != null) {
                        LinePointsModel currentModel = SelectedLinePathForDragging.LinePoints[index - 1];

                        prevArrow.X1 = currentModel.X;
                        prevArrow.Y1 = currentModel.Y;
                        prevArrow.X2 = (currentModel.X + linePoint.X) / 2;
                        prevArrow.Y2 = (currentModel.Y + linePoint.Y) / 2;

                        prevArrow.Visibility = System.Windows.Visibility.Visible;

                        LinePointsModel nextModel = SelectedLinePathForDragging.LinePoints[index + 1];

                        nextArrow.X1 = linePoint.X;
                        nextArrow.Y1 = linePoint.Y;
                        nextArrow.X2 = (nextModel.X + linePoint.X) / 2;
                        nextArrow.Y2 = (nextModel.Y + linePoint.Y) / 2;
                        nextArrow.Visibility = System.Windows.Visibility.Visible;

                        prevArrow.Visibility = System.Windows.Visibility.Visible;
                        nextArrow.Visibility = System.Windows.Visibility.Visible;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a line point and rebuilds its line. The Path is located before the view model
        /// marks the point deleted; then the point's ellipse and the old Path are hidden, and
        /// RedrawLinePath draws a new Path through the remaining points.
        /// </summary>
        private void ProcessDeleteLinePoint(MarkerBase marker, LineModel path) {
            // The line's Path is held in the UIObject of the first point that was drawn, which is
            // not the first stored point once that one is deleted.
            Path lineUIPath = path.LinePoints.Select(point => point.UIObject).OfType<Path>().FirstOrDefault();

            vm.DeleteMarker(marker, path);

            if (marker.lineEllipse != null) {
                marker.lineEllipse.Visibility = System.Windows.Visibility.Hidden;
            }

            if (lineUIPath != null) {
                lineUIPath.Visibility = System.Windows.Visibility.Hidden;
            }
            RedrawLinePath(path, lineUIPath, marker);
        }

        /// <summary>
        /// Rebuilds a whole line from its live points. The old Path and all the line's arrows come
        /// off the canvas, and every point gives up any Path it held. Each live point is then
        /// redrawn through processSurveyPoint or processBoundaryPoint, chosen by the marker's type,
        /// with currentWiFiSurveyLineLastPoint chaining the arrows. Because both pointers are reset
        /// afterwards, the next click in the same mode starts a new line rather than extending this
        /// one.
        /// </summary>
        private void RedrawLinePath(LineModel path, Path lineUIPath, MarkerBase marker) {
            // Null here makes the replay below start a fresh Path at the first live point.
            currentUIPath = null;

            if (lineUIPath != null) {
                ProjectImageCanvas.Children.Remove(lineUIPath);
                ProjectShapesOnCanvas.Remove(lineUIPath);
            }
            if (path.LinePoints.Count > 0) {
                // Every point that held a Path lets it go, so the first surviving point below
                // holds the only one.
                path.LinePoints.ForEach(point => { if (point.UIObject is Path) { point.UIObject = null; } });
            }

            LinkedList<ArrowLine> arrowList = null;
            if (PathArrowsMapping.ContainsKey(marker.LineID)) {
                arrowList = PathArrowsMapping[marker.LineID];
                for (int i=0; i< arrowList.Count; i++) {
                    ArrowLine arrow = arrowList.ElementAt<ArrowLine>(i);
                    ProjectImageCanvas.Children.Remove(arrow);
                }
            }
            // Only points that are not deleted are redrawn. A deleted point's ellipse is hidden
            // before this method is called, and a line with no live points is left undrawn.
            var lineItemsToRedraw = path.LinePoints.Where(item => item.isDeleted == false).ToList();
            if (lineItemsToRedraw.Count == 0) {
                return;
            }
            for (var index = 0; index < lineItemsToRedraw.Count; index++) {
                var linePointModel = lineItemsToRedraw[index];
                if (linePointModel.isDeleted) {
                    continue;
                }
                ProjectImageCanvas.Children.Remove(linePointModel.lineEllipse);
                // The old ellipse and arrow come off the canvas because processPoint draws new
                // ones for the point.
                ProjectImageCanvas.Children.Remove((ArrowLine)linePointModel.Arrow);

                if (marker.MarkerType == MarkerType.WiFiLinePoint) {
                    processSurveyPoint(linePointModel.Point, linePointModel);
                }
                if (marker.MarkerType == MarkerType.BoundaryLinePoint) {
                    processBoundaryPoint(linePointModel.Point, linePointModel);
                }
                currentWiFiSurveyLineLastPoint = linePointModel;
            }

            currentUIPath = null;
            currentWiFiSurveyLineLastPoint = null;
        }

        /// <summary>
        /// Redraws the line that contains lpm after undo or redo has changed its isDeleted flag or
        /// position. A point whose line is no longer in the project is ignored.
        /// </summary>
        private void ProcessUndoRedoEvent(LinePointsModel lpm) {
            var lineToHide = vm.Project.Lines.Find(item => item.Id == lpm.LineID);
            if (lineToHide == null) {
                return;
            }
            Path lineUIPath = lineToHide.LinePoints.Select(point => point.UIObject).OfType<Path>().FirstOrDefault();

            RedrawLinePath(lineToHide, lineUIPath, lpm);
        }

        /// <summary>
        /// Removes a line's Path, ellipses and arrows from the canvas, deletes each point model,
        /// then lets the view model delete the line. If that Path is the one currently being
        /// extended, currentUIPath is cleared so the next click starts a new line instead of adding
        /// to a removed Path.
        /// </summary>
        public void DeleteCompleteLine(LineModel lineToDelete) {
            if (PathArrowsMapping.ContainsKey(lineToDelete.Id)) {
                PathArrowsMapping.Remove(lineToDelete.Id);
            }
            for (int i = 0; i < lineToDelete.LinePoints.Count; i++) {
                var lineModel = lineToDelete.LinePoints[i];
                if (lineModel.UIObject != null && typeof(System.Windows.Shapes.Path) == lineModel.UIObject.GetType()) {
                    System.Windows.Shapes.Path lineUIPath = (lineModel.UIObject as System.Windows.Shapes.Path);
                    ProjectImageCanvas.Children.Remove(lineUIPath);
                    lineUIPath.Visibility = System.Windows.Visibility.Collapsed;
                    ProjectShapesOnCanvas.Remove(lineUIPath);
                    if (this.currentUIPath == lineUIPath) {
                        this.currentUIPath = null;
                    }
                }
                ProjectImageCanvas.Children.Remove(lineModel.lineEllipse);
                ArrowLine arrowEl = (ArrowLine)lineModel.Arrow;
                if (arrowEl != null) {
                    ProjectImageCanvas.Children.Remove(arrowEl);
                }
                lineModel.Delete();
            }
            vm.DeleteCompleteLine(lineToDelete);
            logger.Debug("Deleted complete line - " + lineToDelete.LineName);
        }

        /// <summary>
        /// Flips IsHidden, even for a line with no points, and applies it to the line's Path and to
        /// its live points' ellipses and arrows. When no point holds a Path, the visibility used
        /// stays Collapsed. In HeatMap mode with a drawn heatmap, the last generation request is
        /// repeated 10 ms later on the dispatcher.
        /// </summary>
        public void ToggleLineVisibility(LineModel lm) {
            lm.IsHidden = !lm.IsHidden;
            if (lm.LinePoints.Count == 0) {
                return;
            }
            Visibility newVisibility = Visibility.Collapsed;
            // The Path sits with the first point that was drawn; a line whose points are all
            // deleted has none.
            System.Windows.Shapes.Path firstPoint = lm.LinePoints.Select(point => point.UIObject).OfType<System.Windows.Shapes.Path>().FirstOrDefault();
            if (firstPoint != null && !lm.IsHidden) {
                newVisibility = Visibility.Visible;
            }
            if (firstPoint != null) {
                firstPoint.Visibility = newVisibility;
            }

            /// hide the complete line along with all the line points
            List<LinePointsModel> Points = lm.LinePoints;
            if (Points.Count == 0) {
                return;
            }
            for (var i = 0; i < Points.Count; i++) {
                LinePointsModel lmodel = (LinePointsModel)Points[i];
                if (lmodel.isDeleted) {
                    continue;
                }
                if (lmodel.lineEllipse != null) {
                    lmodel.lineEllipse.Visibility = newVisibility;
                }
                ArrowLine arrowEl = (ArrowLine)lmodel.Arrow;
                if (arrowEl != null) {
                    arrowEl.Visibility = newVisibility;
                }
            }
            if (vm.ProjectMode == SurveyProjectMode.HeatMap) {
                if (lastEstimations != null && lastEstimations.Count > 0 && overlayCanvas != null) {
                    if (String.IsNullOrEmpty(lastHeatmapGenerationType)) {
                        logger.Debug("No existing criteria found for heatmap generation..");
                        return;
                    }
                    logger.Debug("Regenerating heatmap upon line visibility change...");
                    (Task.Delay(10)).ContinueWith(t => {
                        this.Dispatcher.Invoke(() => {
                            GenerateHeatmapOfTypeWithCriteria(lastHeatmapGenerationType, lastHeatmapCriteria);
                        });
                    });
                } else {
                    logger.Debug("Heatmap is not yet generated so nothing to do...");
                }
            }
        }

        /// <summary>
        /// Opens the window that belongs to the clicked marker's type: survey data for survey
        /// points, access-point details for WiFi markers, and results for speed tests. Boundary and
        /// calibration markers open nothing.
        /// </summary>
        private void ShowRelevantWindowOnMarkerClick() {
            var clickedElement = ClickedUIElement;

            switch (clickedElement.MarkerType) {
                case MarkerType.WiFiLinePoint:
                    ShowSurveyMarkerDataWindow((LinePointsModel)ClickedUIElement);
                    this.SelectedLinePathForDragging = null;
                    break;
                case MarkerType.WiFi:
                    ShowWiFiMarkerWindow((WifiMarkerModel)clickedElement);
                    break;
                case MarkerType.SpeedTest:
                    SpeedTest_Click(null, null);
                    break;
            }
        }
        #endregion

        #region Windows

        /// <summary>
        /// ShowDialog is modal, and the Closed handler sets the field back to null, so each later
        /// call normally builds a new window for the given marker.
        /// </summary>
        private void ShowWiFiMarkerWindow(WifiMarkerModel marker) {
            if (wifiMarkerDetailsWindow == null) {
                wifiMarkerDetailsWindow = new WiFiRouterMarkerWindow(marker);
                wifiMarkerDetailsWindow.Closed += WifiMarkerDetailsWindow_Closed;
            }
            wifiMarkerDetailsWindow.Owner = Application.Current.MainWindow;
            if (wifiMarkerDetailsWindow.IsVisible) {
                wifiMarkerDetailsWindow.Activate();
            } else {
                wifiMarkerDetailsWindow.ShowActivated = true;
                wifiMarkerDetailsWindow.ShowDialog();
            }
        }

        /// <summary>
        /// On close, a marker with Id -1 is new: it is saved, recorded as a Create event and drawn.
        /// An existing marker only has Update called on it. A window that hands back no marker
        /// changes nothing.
        /// </summary>
        private void WifiMarkerDetailsWindow_Closed(object sender, EventArgs e) {
            if (wifiMarkerDetailsWindow.Marker != null) {
                WifiMarkerModel wifiMarker = wifiMarkerDetailsWindow.Marker;
                logger.Debug("Saving marker - " + wifiMarker.Id);
                logger.Debug("Type of marker is: " + wifiMarker.GetType());
                if (wifiMarker.Id == -1) {
                    vm.SaveMarker(wifiMarker);
                    currentEvent = new Classes.Event.Event();
                    currentEvent = setCurrentEvent(UndoRedoCMDType.Create, wifiMarker, wifiMarker.MarkerType, -1, -1);

                    UndoStack.Push(currentEvent);
                    RedoStack = new Stack<Classes.Event.Event>();

                    DrawMarkerImage(wifiMarker);
                } else {
                    wifiMarker.Update();
                }
            }
            wifiMarkerDetailsWindow = null;
        }

        /// <summary>
        /// The data window is modeless and reused. Each click reloads the point's scan data, passes
        /// it to the window, and shows and activates it.
        /// </summary>
        private void ShowSurveyMarkerDataWindow(LinePointsModel lpm) {
            if (surveyMarkerDataWindow == null) {
                surveyMarkerDataWindow = new WiFiSurveyMarkerDataWindow(lpm);
                surveyMarkerDataWindow.Closed += SurveyMarkerDataWindow_Closed;
                surveyMarkerDataWindow.Owner = Application.Current.MainWindow;
            }
            logger.Debug("Here id of marker is: " + lpm.Id);
            lpm.LoadScannedData();
            surveyMarkerDataWindow.SetData(lpm);
            surveyMarkerDataWindow.Owner = Application.Current.MainWindow;
            surveyMarkerDataWindow.Show();
            surveyMarkerDataWindow.Activate();
        }

        private void SurveyMarkerDataWindow_Closed(object sender, EventArgs e) {
            surveyMarkerDataWindow = null;
        }

        /// <summary>
        /// Removes the boundary Path and the boundary points' ellipses from the canvas. lineEllipse
        /// is set to null so that ShowBoundaryPath draws fresh ellipses. Only the first
        /// BoundaryLine in the project is handled.
        /// </summary>
        private void HideBoundaryPath() {
            /// first find boundary path if it has any markers on canvas...
            LineModel line = vm.Project.Lines.Find(l => l.LineType == LineType.BoundaryLine);
            if (line != null) {
                line.LinePoints.ForEach(point => {
                    if (point.lineEllipse != null) {
                        ProjectImageCanvas.Children.Remove(point.lineEllipse);
                        point.lineEllipse = null;
                    }
                });
            }
            if (this.projectBoundaryPath != null) {
                ProjectImageCanvas.Children.Remove(projectBoundaryPath);
            }
            projectBoundaryPath = null;
        }

        /// <summary>
        /// Draws the boundary for Boundary and DeleteMarkers modes. With no boundary Path held, it
        /// replays the live boundary points, chaining currentWiFiSurveyLineLastPoint. With one
        /// held, it puts that Path back on the canvas and takes the line's last stored point as the
        /// last point. Either way, the boundary line becomes the view model's current line, or null
        /// if the project has none.
        /// </summary>
        private void ShowBoundaryPath() {
            LineModel line = vm.Project.Lines.Find(l => l.LineType == LineType.BoundaryLine);

            if (this.projectBoundaryPath == null) {
                this.currentUIPath = null;
                if (line != null) {
                    line.LinePoints.ForEach(point => {
                        if (!point.isDeleted) {
                            processBoundaryPoint(point.Point, point);
                            currentWiFiSurveyLineLastPoint = point;

                        }
                    });
                }
            } else {
                ProjectImageCanvas.Children.Add(projectBoundaryPath);
                if (line != null) {
                    currentWiFiSurveyLineLastPoint = line.LinePoints.Last<LinePointsModel>();

                }
            }
            vm.CurrentLinePath = line;
        }

        /// <summary>
        /// Turns off the active mode: the button's Tag becomes "0", scanning modes reset, the mode
        /// becomes None, and the old mode's state is undone. Boundary mode also drops the path
        /// pointers and has the view model clear its boundary points. Leaving HeatMap clears the
        /// heatmap 2 ms later on the dispatcher. Subscribers are told the mode is now None. With no
        /// enabled button, nothing happens.
        /// </summary>
        private void ResetProjectMode() {
            if (EnabledModeButton == null) {
                return;
            }
            EnabledModeButton.Tag = "0";
            ResetScanningModes();
            var oldmode = vm.ProjectMode;
            vm.ProjectMode = SurveyProjectMode.None;
            switch (oldmode) {
                case SurveyProjectMode.DeleteMarkers:
                    HideBoundaryPath();
                    break;
                case SurveyProjectMode.Boundary:
                    HideBoundaryPath();
                    ResetPathElements();
                    vm.ClearBoundaryPoints();
                break;
                case SurveyProjectMode.WiFiSurvey:
                    ResetPathElements();
                    break;
                case SurveyProjectMode.Calibration:
                    RemoveCalibrationPath();
                    break;
                case SurveyProjectMode.HeatMap:
                    (Task.Delay(2)).ContinueWith(t => {
                        Application.Current.Dispatcher.Invoke(() => {
                            ClearHeatmap();
                        });
                    });
                    break;
            }
            SurveyModeChangedEvent(vm.ProjectMode);
        }

        /// <summary>
        /// Mode buttons act as toggles. If a mode is on, it is reset together with the filters and
        /// the calibration path, and clicking the same button ends there with no mode. Otherwise
        /// the clicked button becomes EnabledModeButton and its mode is set up: survey mode may
        /// resume the last line, Boundary and DeleteMarkers draw the boundary, Calibration shows
        /// its tab, and HeatMap places the colour controls. Every mode but HeatMap also clears the
        /// view model's current survey path.
        /// </summary>
        private void ChangeProjectModeButton_MouseUp(object sender, MouseButtonEventArgs e) {
            Button clickedButton = (Button)sender;
            if (EnabledModeButton != null) {              
                ResetProjectMode();
                ClearFilterButton_MouseUp(null, null);
                RemoveCalibrationPath();
                if (clickedButton == EnabledModeButton) {
                    EnabledModeButton = null;
                    logger.Debug("Same button was clicked for mode...");
                    return;
                }
            }
            EnabledModeButton = clickedButton;
            string currentState = EnabledModeButton.Tag?.ToString() ?? "";
            if (currentState == "0") {
                EnabledModeButton.Tag = "1";
            }
            if (enableWiFiSurveyModeButton == clickedButton) {
                vm.ProjectMode = SurveyProjectMode.WiFiSurvey;
                vm.ClearCurrentWiFiSurveyPath();
                if (vm.ContinueWithLastPath) {
                    logger.Debug("Continue with last survey path is checked, need to setup last path... ");
                    SetupLastSurveyPathToStartWith();
                }
            } else if (boundaryPathButton == clickedButton) {
                vm.ProjectMode = SurveyProjectMode.Boundary;
                vm.ClearCurrentWiFiSurveyPath();
                ShowBoundaryPath();
            } else if (wifiRouterModeButton == clickedButton) {
                vm.ClearCurrentWiFiSurveyPath();
                vm.ProjectMode = SurveyProjectMode.WiFiMarker;
            } else if (CalibrationButton == clickedButton) {
                vm.ClearCurrentWiFiSurveyPath();
                vm.ProjectMode = SurveyProjectMode.Calibration;
                ShowComposerOtherControls(1);
            } else if (SpeedTestButton == clickedButton) {
                vm.ClearCurrentWiFiSurveyPath();
                vm.ProjectMode = SurveyProjectMode.SpeedTest;
            } else if (deleteMarkersButton == clickedButton) {
                vm.ClearCurrentWiFiSurveyPath();
                vm.ProjectMode = SurveyProjectMode.DeleteMarkers;
                this.ShowBoundaryPath();
            } else if (heatmapButtonicon == clickedButton) {
                vm.ProjectMode = SurveyProjectMode.HeatMap;
                SetHeatmapControlsLocation();
            }

            SurveyModeChangedEvent(vm.ProjectMode);
        }

        /// <summary>
        /// Ends the current survey line: the next click starts a new Path, and the view model drops
        /// its current line.
        /// </summary>
        private void startNewWiFiSurveyPathButton_MouseUp(object sender, MouseButtonEventArgs e) {
            this.currentUIPath = null;
            vm.ClearCurrentWiFiSurveyPath();
        }

        /// <summary>
        /// Sets the measured length to the distance in canvas pixels between the two calibration
        /// markers, rounded: markers at (10,20) and (40,60) give dx 30, dy 40 and a length of 50.
        /// With fewer than two markers, the list is emptied and nothing is measured.
        /// </summary>
        private void Calibration_Click(object sender, RoutedEventArgs e) {
            if (CalibrationMarkers.Count < 2) {
                CalibrationMarkers.Clear();
                return;
            }
            var p1 = CalibrationMarkers[0].Point;
            var p2 = CalibrationMarkers[1].Point;

            double x = p2.X - p1.X;
            double y = p2.Y - p1.Y;
            double mlength = Math.Sqrt(x * x + y * y);
            CalibrationUC.MeasuredLength = (int)Math.Round(mlength);
        }

        /// <summary>
        /// Removes the calibration line and its marker ellipses and forgets both markers and the
        /// segment, so the next calibration click starts over.
        /// </summary>
        private void RemoveCalibrationPath() {
            if (calibrationPath != null) {
                ProjectImageCanvas.Children.Remove(calibrationPath);
                calibrationPath = null;
            }

            /// remove both the markers
            if (CalibrationMarkers.Count > 0) {
                foreach (MarkerBase marker in CalibrationMarkers) {
                    ProjectImageCanvas.Children.Remove(marker.lineEllipse);
                }
            }
            CalibrationMarkers.Clear();
            CalibrationLineSegment = null;
        }

        /// <summary>
        /// Opens the results window for the clicked speed-test marker as a modal dialog, with Left
        /// at the marker's X and Top 140 below its Y. A window that is already visible is activated
        /// instead.
        /// </summary>
        private void SpeedTest_Click(object sender, RoutedEventArgs e) {
            if (ClickedUIElement == null) {
                return;
            }
            if (speedTestResultsWindow != null && speedTestResultsWindow.IsVisible) {
                speedTestResultsWindow.Activate();
                return;
            }

            Point pt = ClickedUIElement.Point;
            speedTestResultsWindow = new SpeedTestMarkerWindow();
            speedTestResultsWindow.Left = pt.X;
            speedTestResultsWindow.Top = pt.Y + 140;
            speedTestResultsWindow.Owner = Application.Current.MainWindow;
            speedTestResultsWindow.SetSpeedTestMarkerModel((SpeedTestMarkerModel)ClickedUIElement);
            speedTestResultsWindow.ShowDialog();
        }

        /// <summary>
        /// Opens the speed-test settings dialog 75 right of and 80 below the click position
        /// relative to this control, or activates one that is already visible.
        /// </summary>
        private void speedTestSettingsButton_MouseUp(object sender, MouseButtonEventArgs e) {
            if (speedTestSettingsWindow != null && speedTestSettingsWindow.IsVisible) {
                speedTestSettingsWindow.Activate();
                return;
            }
            Point pt = e.GetPosition(this);
            speedTestSettingsWindow = new SpeedTestSettingsWindow();
            speedTestSettingsWindow.Left = pt.X + 75;
            speedTestSettingsWindow.Top = pt.Y + 80;
            speedTestSettingsWindow.Owner = Application.Current.MainWindow;
            speedTestSettingsWindow.ShowDialog();
        }

        private void speedTestSettingsButton_Click(object sender, RoutedEventArgs e) {

        }

        #endregion

        #region Undo Redo 

        /// <summary>
        /// Builds an undo/redo record. An x or y of -1 leaves the old position unset; every call
        /// except speed-test creation passes -1.
        /// </summary>
        private Classes.Event.Event setCurrentEvent(UndoRedoCMDType cmd, Object obj, MarkerType markerType, int x, int y) {
            Classes.Event.Event currentEvent = new Classes.Event.Event();
            currentEvent.cmd = cmd;
            currentEvent.marker = obj;
            currentEvent.markerType = markerType;

            if (x != -1) {
                currentEvent.oldXPosition = x;
            }
            if (y != -1) {
                currentEvent.oldYPosition = y;
            }
            return currentEvent;
        }

        /// <summary>
        /// Reverses the top event and pushes a matching record on RedoStack. Create marks the item
        /// deleted and hides it, Delete restores it, and Move puts it back at
        /// oldXPosition/oldYPosition. Line points also redraw their line through
        /// ProcessUndoRedoEvent. Boundary-point events are acted on only in DeleteMarkers or
        /// Boundary mode, where the boundary is drawn; in other modes the popped event is not
        /// pushed anywhere.
        /// </summary>
        private void UndoClicked(object sender, RoutedEventArgs e) {
            if (UndoStack.Count == 0) {
                logger.Debug("undoStack size is 0...");
                return;
            }
            currentEvent = UndoStack.Pop();
            UndoRedoCMDType cmd = currentEvent.cmd;
            MarkerType markerType = currentEvent.markerType;

            switch (cmd) {
                case UndoRedoCMDType.Create:
                    switch (markerType) {
                        case MarkerType.WiFi:
                            WifiMarkerModel wmarker = (WifiMarkerModel)currentEvent.marker;
                            wmarker.isDeleted = true;
                            wmarker.lineEllipse.Visibility = System.Windows.Visibility.Hidden;
                            wmarker.Update();

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Create, wmarker, wmarker.MarkerType, -1, -1);
                            RedoStack.Push(currentEvent);
                            break;
                        case MarkerType.SpeedTest:
                            SpeedTestMarkerModel speedTestMarker = (SpeedTestMarkerModel)currentEvent.marker;
                            speedTestMarker.isDeleted = true;
                            speedTestMarker.lineEllipse.Visibility = System.Windows.Visibility.Hidden;
                            speedTestMarker.Update();
                            if (SurveySpeedTestManager.Instance.SpeedTestInProgress) {
                                SurveySpeedTestManager.Instance.StopMarkerSpeedTest();
                            }

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Create, speedTestMarker, speedTestMarker.MarkerType, -1, -1);
                            RedoStack.Push(currentEvent);
                            break;
                        case MarkerType.WiFiLinePoint:
                            LinePointsModel wfSurveyMarker = (LinePointsModel)currentEvent.marker;
                            wfSurveyMarker.isDeleted = true;
                            wfSurveyMarker.lineEllipse.Visibility = System.Windows.Visibility.Hidden;
                            wfSurveyMarker.Update();

                            ProcessUndoRedoEvent(wfSurveyMarker);

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Create, wfSurveyMarker, wfSurveyMarker.MarkerType, -1, -1);
                            RedoStack.Push(currentEvent);

                            break;
                        case MarkerType.BoundaryLinePoint:
                            if (vm.ProjectMode == SurveyProjectMode.DeleteMarkers ||
                                vm.ProjectMode == SurveyProjectMode.Boundary) {
                                LinePointsModel boundaryMarker = (LinePointsModel)currentEvent.marker;
                                boundaryMarker.isDeleted = true;
                                boundaryMarker.lineEllipse.Visibility = System.Windows.Visibility.Hidden;
                                boundaryMarker.Update();

                                ProcessUndoRedoEvent(boundaryMarker);

                                currentEvent = setCurrentEvent(UndoRedoCMDType.Create, boundaryMarker, boundaryMarker.MarkerType, -1, -1);
                                RedoStack.Push(currentEvent);
                            }
                            break;
                    }
                    break;
                case UndoRedoCMDType.Delete:
                    switch (markerType) {
                        case MarkerType.WiFi:
                            WifiMarkerModel wmarker = (WifiMarkerModel)currentEvent.marker;
                            wmarker.isDeleted = false;
                            wmarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            wmarker.Update();

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, wmarker, wmarker.MarkerType, -1, -1);
                            RedoStack.Push(currentEvent);
                            break;
                        case MarkerType.SpeedTest:
                            SpeedTestMarkerModel speedTestMarker = (SpeedTestMarkerModel)currentEvent.marker;
                            // A speed test whose UpSpeed is still 0 never finished, so restoring
                            // it starts the test again and draws a new ellipse for it.
                            if (speedTestMarker.UpSpeed == 0) {
                                SurveySpeedTestManager.Instance.SpeedTestResultData = speedTestMarker;
                                LastSpeedTestMarker = speedTestMarker;
                                SurveySpeedTestManager.Instance.StartMarkerSpeedTest();
                                DrawMarkerImage(speedTestMarker);
                            }
                            speedTestMarker.isDeleted = false;
                            speedTestMarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            speedTestMarker.Update();

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, speedTestMarker, speedTestMarker.MarkerType, -1, -1);
                            RedoStack.Push(currentEvent);
                            break;
                        case MarkerType.WiFiLinePoint:
                            LinePointsModel wfSurveyMarker = (LinePointsModel)currentEvent.marker;
                            // Delete events of line points carry the owning LineModel in
                            // LinePoint, and it is copied into the redo record.
                            LineModel line = (LineModel)currentEvent.LinePoint;
                            wfSurveyMarker.isDeleted = false;
                            wfSurveyMarker.Update();

                            ProcessUndoRedoEvent(wfSurveyMarker);

                            wfSurveyMarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, wfSurveyMarker, wfSurveyMarker.MarkerType, -1, -1);
                            currentEvent.LinePoint = (Object)line;
                            RedoStack.Push(currentEvent);
                            break;
                        case MarkerType.BoundaryLinePoint:
                            if (vm.ProjectMode == SurveyProjectMode.DeleteMarkers ||
                                vm.ProjectMode == SurveyProjectMode.Boundary) {
                                LinePointsModel boundaryMarker = (LinePointsModel)currentEvent.marker;
                                LineModel line1 = (LineModel)currentEvent.LinePoint;
                                boundaryMarker.isDeleted = false;
                                boundaryMarker.Update();

                                ProcessUndoRedoEvent(boundaryMarker);

                                boundaryMarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                                currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, boundaryMarker, boundaryMarker.MarkerType, -1, -1);
                                currentEvent.LinePoint = (Object)line1;
                                RedoStack.Push(currentEvent);
                            }
                            break;
                    }
                    break;
                case UndoRedoCMDType.Move:
                    switch (markerType) {
                        case MarkerType.WiFi:
                            WifiMarkerModel wmarker = (WifiMarkerModel)currentEvent.marker;
                            // The Move record itself goes to RedoStack, keeping both positions so
                            // that redo can apply curentXPosition and curentYposition.
                            wmarker.X = currentEvent.oldXPosition;
                            wmarker.Y = currentEvent.oldYPosition;


                            wmarker.lineEllipse.SetValue(Canvas.LeftProperty, (double)(wmarker.X - wmarker.lineEllipse.Width / 2));
                            wmarker.lineEllipse.SetValue(Canvas.TopProperty, (double)(wmarker.Y - wmarker.lineEllipse.Width / 2));

                            wmarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            wmarker.Update();

                            RedoStack.Push(currentEvent);
                            break;
                        case MarkerType.SpeedTest:
                            SpeedTestMarkerModel speedTestMarker = (SpeedTestMarkerModel)currentEvent.marker;
                            speedTestMarker.X = currentEvent.oldXPosition;
                            speedTestMarker.Y = currentEvent.oldYPosition;


                            speedTestMarker.lineEllipse.SetValue(Canvas.LeftProperty, (double)(speedTestMarker.X - speedTestMarker.lineEllipse.Width / 2));
                            speedTestMarker.lineEllipse.SetValue(Canvas.TopProperty, (double)(speedTestMarker.Y - speedTestMarker.lineEllipse.Width / 2));

                            speedTestMarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            speedTestMarker.Update();

                            RedoStack.Push(currentEvent);
                            break;
                        case MarkerType.WiFiLinePoint:
                            LinePointsModel wfSurveyMarker = (LinePointsModel)currentEvent.marker;
                            wfSurveyMarker.X = currentEvent.oldXPosition;
                            wfSurveyMarker.Y = currentEvent.oldYPosition;
                            wfSurveyMarker.lineEllipse.SetValue(Canvas.LeftProperty, (double)(wfSurveyMarker.X - wfSurveyMarker.lineEllipse.Width / 2));
                            wfSurveyMarker.lineEllipse.SetValue(Canvas.TopProperty, (double)(wfSurveyMarker.Y - wfSurveyMarker.lineEllipse.Width / 2));
                            wfSurveyMarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            wfSurveyMarker.Update();
                            // Redrawing the line moves the Path through the restored position and
                            // rebuilds the arrows.
                            ProcessUndoRedoEvent(wfSurveyMarker);

                            RedoStack.Push(currentEvent);
                            break;
                        case MarkerType.BoundaryLinePoint:
                            if (vm.ProjectMode == SurveyProjectMode.DeleteMarkers ||
                                vm.ProjectMode == SurveyProjectMode.Boundary) {
                                LinePointsModel wfSurveyMarker1 = (LinePointsModel)currentEvent.marker;
                                wfSurveyMarker1.X = currentEvent.oldXPosition;
                                wfSurveyMarker1.Y = currentEvent.oldYPosition;
                                wfSurveyMarker1.lineEllipse.SetValue(Canvas.LeftProperty, (double)(wfSurveyMarker1.X - wfSurveyMarker1.lineEllipse.Width / 2));
                                wfSurveyMarker1.lineEllipse.SetValue(Canvas.TopProperty, (double)(wfSurveyMarker1.Y - wfSurveyMarker1.lineEllipse.Width / 2));
                                wfSurveyMarker1.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                                wfSurveyMarker1.Update();
                                ProcessUndoRedoEvent(wfSurveyMarker1);

                                RedoStack.Push(currentEvent);
                            }
                            break;
                    }

                    break;
            }
        }
        /// <summary>
        /// Mirror of UndoClicked: Create shows the item again, Delete hides it again, Move applies
        /// the current position, and a matching record goes back on UndoStack. Boundary-point
        /// events follow the same mode rule.
        /// </summary>
        public void RedoClicked(object sender, RoutedEventArgs e) {

            if (RedoStack.Count == 0) {
                logger.Debug("Redo stack size 0..");
                return;
            }

            currentEvent = RedoStack.Pop();

            UndoRedoCMDType cmd = currentEvent.cmd;
            MarkerType markerType = currentEvent.markerType;

            switch (cmd) {
                case UndoRedoCMDType.Create:
                    switch (markerType) {
                        case MarkerType.WiFi:
                            WifiMarkerModel wmarker = (WifiMarkerModel)currentEvent.marker;
                            wmarker.isDeleted = false;
                            wmarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            wmarker.Update();

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Create, wmarker, wmarker.MarkerType, -1, -1);
                            UndoStack.Push(currentEvent);
                            break;
                        case MarkerType.SpeedTest:
                            SpeedTestMarkerModel speedTestMarker = (SpeedTestMarkerModel)currentEvent.marker;
                            logger.Debug("up speed is : " + speedTestMarker.UpSpeed);
                            // A speed-test marker that never got an upload result is tested again
                            // when it comes back.
                            if (speedTestMarker.UpSpeed == 0) {
                                SurveySpeedTestManager.Instance.SpeedTestResultData = speedTestMarker;
                                LastSpeedTestMarker = speedTestMarker;
                                SurveySpeedTestManager.Instance.StartMarkerSpeedTest();
                                DrawMarkerImage(speedTestMarker);
                            }
                            speedTestMarker.isDeleted = false;
                            speedTestMarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            speedTestMarker.Update();

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Create, speedTestMarker, speedTestMarker.MarkerType, -1, -1);
                            UndoStack.Push(currentEvent);
                            break;
                        case MarkerType.WiFiLinePoint:
                            LinePointsModel wfSurveyMarker = (LinePointsModel)currentEvent.marker;
                            wfSurveyMarker.isDeleted = false;
                            wfSurveyMarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            wfSurveyMarker.Update();
                            ProcessUndoRedoEvent(wfSurveyMarker);

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Create, wfSurveyMarker, wfSurveyMarker.MarkerType, -1, -1);
                            UndoStack.Push(currentEvent);
                            break;
                        case MarkerType.BoundaryLinePoint:
                            if (vm.ProjectMode == SurveyProjectMode.DeleteMarkers ||
                                vm.ProjectMode == SurveyProjectMode.Boundary) {
                                LinePointsModel wfSurveyMarker1 = (LinePointsModel)currentEvent.marker;
                                wfSurveyMarker1.isDeleted = false;
                                wfSurveyMarker1.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                                wfSurveyMarker1.Update();
                                ProcessUndoRedoEvent(wfSurveyMarker1);

                                currentEvent = setCurrentEvent(UndoRedoCMDType.Create, wfSurveyMarker1, wfSurveyMarker1.MarkerType, -1, -1);
                                UndoStack.Push(currentEvent);
                            }
                            break;
                    }

                    break;
                case UndoRedoCMDType.Delete:
                    switch (markerType) {
                        case MarkerType.WiFi:
                            WifiMarkerModel wmarker = (WifiMarkerModel)currentEvent.marker;
                            wmarker.isDeleted = true;
                            wmarker.lineEllipse.Visibility = System.Windows.Visibility.Hidden;
                            wmarker.Update();

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, wmarker, wmarker.MarkerType, -1, -1);
                            UndoStack.Push(currentEvent);
                            break;
                        case MarkerType.SpeedTest:
                            SpeedTestMarkerModel speedTestMarker = (SpeedTestMarkerModel)currentEvent.marker;
                            if (SurveySpeedTestManager.Instance.SpeedTestInProgress) {
                                SurveySpeedTestManager.Instance.StopMarkerSpeedTest();
                            }
                            speedTestMarker.isDeleted = true;
                            speedTestMarker.lineEllipse.Visibility = System.Windows.Visibility.Hidden;
                            speedTestMarker.Update();

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, speedTestMarker, speedTestMarker.MarkerType, -1, -1);
                            UndoStack.Push(currentEvent);
                            break;
                        case MarkerType.WiFiLinePoint:
                            LinePointsModel wfSurveyMarker = (LinePointsModel)currentEvent.marker;
                            LineModel line = (LineModel)currentEvent.LinePoint;
                            wfSurveyMarker.isDeleted = true;
                            wfSurveyMarker.lineEllipse.Visibility = System.Windows.Visibility.Hidden;
                            wfSurveyMarker.Update();
                            ProcessUndoRedoEvent(wfSurveyMarker);

                            currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, wfSurveyMarker, wfSurveyMarker.MarkerType, -1, -1);
                            currentEvent.LinePoint = (Object)line;
                            UndoStack.Push(currentEvent);
                            break;
                        case MarkerType.BoundaryLinePoint:
                            if (vm.ProjectMode == SurveyProjectMode.DeleteMarkers ||
                                vm.ProjectMode == SurveyProjectMode.Boundary) {
                                LinePointsModel boundaryMarker = (LinePointsModel)currentEvent.marker;
                                LineModel line1 = (LineModel)currentEvent.LinePoint;
                                boundaryMarker.isDeleted = true;
                                boundaryMarker.lineEllipse.Visibility = System.Windows.Visibility.Hidden;
                                boundaryMarker.Update();
                                ProcessUndoRedoEvent(boundaryMarker);

                                currentEvent = setCurrentEvent(UndoRedoCMDType.Delete, boundaryMarker, boundaryMarker.MarkerType, -1, -1);
                                currentEvent.LinePoint = (Object)line1;
                                UndoStack.Push(currentEvent);
                            }
                            break;
                    }
                    break;
                case UndoRedoCMDType.Move:
                    switch (markerType) {
                        case MarkerType.WiFi:
                            WifiMarkerModel wmarker = (WifiMarkerModel)currentEvent.marker;
                            wmarker.X = currentEvent.curentXPosition;
                            wmarker.Y = currentEvent.curentYposition;
                            wmarker.lineEllipse.SetValue(Canvas.LeftProperty, (double)(wmarker.X - wmarker.lineEllipse.Width / 2));
                            wmarker.lineEllipse.SetValue(Canvas.TopProperty, (double)(wmarker.Y - wmarker.lineEllipse.Width / 2));
                            wmarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            wmarker.Update();

                            UndoStack.Push(currentEvent);
                            break;
                        case MarkerType.SpeedTest:
                            SpeedTestMarkerModel speedTestMarker = (SpeedTestMarkerModel)currentEvent.marker;
                            speedTestMarker.X = currentEvent.curentXPosition;
                            speedTestMarker.Y = currentEvent.curentYposition;
                            speedTestMarker.lineEllipse.SetValue(Canvas.LeftProperty, (double)(speedTestMarker.X - speedTestMarker.lineEllipse.Width / 2));
                            speedTestMarker.lineEllipse.SetValue(Canvas.TopProperty, (double)(speedTestMarker.Y - speedTestMarker.lineEllipse.Width / 2));
                            speedTestMarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            speedTestMarker.Update();

                            UndoStack.Push(currentEvent);
                            break;
                        case MarkerType.WiFiLinePoint:
                            LinePointsModel wfSurveyMarker = (LinePointsModel)currentEvent.marker;
                            wfSurveyMarker.X = currentEvent.curentXPosition;
                            wfSurveyMarker.Y = currentEvent.curentYposition;
                            wfSurveyMarker.lineEllipse.SetValue(Canvas.LeftProperty, (double)(wfSurveyMarker.X - wfSurveyMarker.lineEllipse.Width / 2));
                            wfSurveyMarker.lineEllipse.SetValue(Canvas.TopProperty, (double)(wfSurveyMarker.Y - wfSurveyMarker.lineEllipse.Width / 2));
                            wfSurveyMarker.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                            wfSurveyMarker.Update();
                            ProcessUndoRedoEvent(wfSurveyMarker);

                            UndoStack.Push(currentEvent);
                            break;
                        case MarkerType.BoundaryLinePoint:
                            if (vm.ProjectMode == SurveyProjectMode.DeleteMarkers ||
                                vm.ProjectMode == SurveyProjectMode.Boundary) {
                                LinePointsModel wfSurveyMarker1 = (LinePointsModel)currentEvent.marker;
                                wfSurveyMarker1.X = currentEvent.curentXPosition;
                                wfSurveyMarker1.Y = currentEvent.curentYposition;
                                wfSurveyMarker1.lineEllipse.SetValue(Canvas.LeftProperty, (double)(wfSurveyMarker1.X - wfSurveyMarker1.lineEllipse.Width / 2));
                                wfSurveyMarker1.lineEllipse.SetValue(Canvas.TopProperty, (double)(wfSurveyMarker1.Y - wfSurveyMarker1.lineEllipse.Width / 2));
                                wfSurveyMarker1.lineEllipse.Visibility = System.Windows.Visibility.Visible;
                                wfSurveyMarker1.Update();
                                ProcessUndoRedoEvent(wfSurveyMarker1);

                                UndoStack.Push(currentEvent);
                            }
                            break;
                    }

                    break;
            }
        }

        #endregion

        #region Color Range Selector
        /// <summary>
        /// Places the RSSI range selector with a negative left margin equal to TopComposerGrid's
        /// current width and a bottom margin of 10.
        /// </summary>
        private void SetHeatmapControlsLocation() {
            double dataGridWith = TopComposerGrid.ActualWidth;
            double marginBottom = 10;
            logger.Debug("this.TopComposerGrid.ActualWidth - " + TopComposerGrid.ActualWidth + ", this.RSSIRangeSelectorStack.ActualWidth - " + RSSIRangeSelectorStack.ActualWidth + " left: " + dataGridWith);
            var margin = new Thickness(-dataGridWith, RSSIRangeSelectorStack.Margin.Top, 0, marginBottom);
            RSSIRangeSelectorStack.Margin = margin;
        }

        /// <summary>
        /// Builds the colour scale with its labels and places the arrows for the current MinRSSI
        /// and MaxRSSI.
        /// </summary>
        private void ResetSlider() {
            FillHeatmapSlider(false);
            SetupSlider();
        }

        /// <summary>
        /// Draws the colour scale as 100 strips, each 3 px tall, one per dBm from 0 at the top to
        /// -99 at the bottom, 300 px in all, using the selected colour range. Every fifth strip
        /// gets a label 9 px above it, so -10 sits on the strip at top 30 with its label at 21.
        /// MaxArrow_MouseMove relies on this 3 px per dBm.
        /// </summary>
        private void FillHeatmapSlider(bool isForSpeedTest) {
            double top = 0;
            for (int i = 0; i < 100; i++) {
                System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle();
                rect.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Red);
                rect.Fill = HeatmapUtils.GetColorForNumber(0 - i, vm.SelectedColorRangeNumber);
                rect.Width = 20;
                rect.Height = 3;
                rect.ToolTip = "RSSI: -" + i;
                rect.Margin = new Thickness(0);
                rect.StrokeThickness = 0;
                Canvas.SetLeft(rect, 0);
                Canvas.SetTop(rect, top);
                colorIndicator.Children.Add(rect);

                if (i % 5 == 0) {
                    Label l = new Label();
                    l.Content = "-" + i;
                    l.Margin = new Thickness(0);
                    l.Foreground = Brushes.White;
                    l.FontSize = 10;
                    RSSIValuesWrapperCanvas.Children.Add(l);
                    Canvas.SetLeft(l, 0);
                    Canvas.SetTop(l, top - rect.Height * 3);
                }

                top = top + rect.Height;
            }
        }

        /// <summary>
        /// Recolours the scale after a colour-range change by replacing the strips. The labels from
        /// FillHeatmapSlider stay as they are.
        /// </summary>
        private void ResetupSliderColorRange() {
            colorIndicator.Children.RemoveRange(0, colorIndicator.Children.Count);
            double top = 0;
            for (int i = 0; i < 100; i++) {
                System.Windows.Shapes.Rectangle rect = new System.Windows.Shapes.Rectangle();
                rect.Stroke = new SolidColorBrush(System.Windows.Media.Colors.Red);
                rect.Fill = HeatmapUtils.GetColorForNumber(0 - i, vm.SelectedColorRangeNumber);
                rect.Width = 20;
                rect.Height = 3;
                rect.ToolTip = "RSSI: -" + i;
                rect.Margin = new Thickness(0);
                rect.StrokeThickness = 0;
                Canvas.SetLeft(rect, 0);
                Canvas.SetTop(rect, top);
                colorIndicator.Children.Add(rect);

                top = top + rect.Height;
            }
        }

        /// <summary>
        /// Places each arrow at a fraction of the scale's height given by its RSSI: with a height
        /// of 300, MaxRSSI 0 sits at 0 and MinRSSI -99 at 297.
        /// </summary>
        private void SetupSlider() {
            var gridHeight = colorIndicator.Height;
            var maxPosition = gridHeight * Math.Abs(MaxRSSI) / 100d;
            var minPosition = gridHeight * Math.Abs(MinRSSI) / 100d;

            MaxArrow.SetValue(Canvas.TopProperty, (double)(maxPosition));
            MinArrow.SetValue(Canvas.TopProperty, (double)(minPosition));

            MaxRSSIValueLabel.Text = MaxRSSI + "dBm";
            MinRSSIValueLabel.Text = MinRSSI + "dBm";
        }

        /// <summary>
        /// Shared by both arrows. The sender becomes ClickedArrow, and the current range is saved
        /// so that mouse up can tell whether it changed.
        /// </summary>
        private void MaxArrow_MouseDown(object sender, MouseEventArgs e) {
            Image img = (Image)sender;
            this.ClickedArrow = img;
            lastMinRSSI = MinRSSI;
            lastMaxRSSI = MaxRSSI;
        }

        private void Canvas_MouseMove(object sender, MouseEventArgs e) {
            e.Handled = false;
        }

        /// <summary>
        /// Releasing anywhere over the canvas ends an arrow drag, not only releasing over the
        /// arrow.
        /// </summary>
        private void Canvas_MouseUp(object sender, MouseEventArgs e) {
            logger.Debug("Canvas mouse up called...");
            e.Handled = true;
            MaxArrow_MouseUp(sender, e);
        }

        /// <summary>
        /// Ends an arrow drag. If either bound changed, the heatmap canvas is cleared with the
        /// estimations kept, and the heatmap is replotted with the new range.
        /// </summary>
        private void MaxArrow_MouseUp(object sender, MouseEventArgs e) {
            if (ClickedArrow == null) {
                return;
            }
            this.ClickedArrow = null;

            if (lastMaxRSSI != this.MaxRSSI || lastMinRSSI != this.MinRSSI) {
                logger.Debug("Min and Max RSSI changed, re plotting Heatmap...");
                ClearHeatmap(true);
                PlotHeatmap();
            } else {
                logger.Debug("Min & Max RSSI not changed...");
            }
        }

        /// <summary>
        /// Turns the pointer's Y over the colour grid into dBm at 3 px per step: Y 137 gives 45.67,
        /// floored to 45, so -45 dBm. The arrows stay more than 5 dBm apart: MaxArrow can move to
        /// -45 only while MinRSSI is below -50, and MinArrow moves only while its value plus 5 is
        /// below MaxRSSI. Positions at or beyond 300 px are ignored.
        /// </summary>
        private void MaxArrow_MouseMove(object sender, MouseEventArgs e) {
            if (ClickedArrow == null) {
                return;
            }

            if (e.LeftButton != MouseButtonState.Pressed) {
                return;
            }
            e.Handled = true;
            Point r = e.GetPosition(ColorSelectorGrid);
            if (r.Y < 300) { //100*3=300
                var db = (double)r.Y / 3;
                int value = (int)Math.Floor(db);
                value = 0 - value;
                if (ClickedArrow == MaxArrow && value - 5 <= MinRSSI) {
                    return;
                }
                if (ClickedArrow == MinArrow && value + 5 >= MaxRSSI) {
                    return;
                }
                ClickedArrow.SetValue(Canvas.TopProperty, (double)r.Y);
                if (ClickedArrow == MaxArrow) {
                    MaxRSSI = value;
                    MaxRSSIValueLabel.Text = MaxRSSI + "dBm";
                } else {
                    MinRSSI = value;
                    MinRSSIValueLabel.Text = MinRSSI + "dBm";
                }
            }
        }

        /// <summary>
        /// Opens the colour-range dialog. ShowDialog blocks until the dialog closes, so the
        /// selection event is subscribed from a continuation that runs a second later on the
        /// dispatcher, which the dialog's message loop still serves.
        /// </summary>
        private void ShowColorSliderRangesIcon_MouseUp(object sender, MouseButtonEventArgs e) {
            if (colorRangeSelectorWindow != null && colorRangeSelectorWindow.IsVisible) {
                colorRangeSelectorWindow.Activate();
                return;
            }

            colorRangeSelectorWindow = new ColorRangeSelectorWindow();
            colorRangeSelectorWindow.Owner = Application.Current.MainWindow;
            (Task.Delay(1000)).ContinueWith(t => {
                this.Dispatcher.Invoke(() => {
                    try {
                        this.colorRangeSelectorWindow.HeatmapColorRangeSelectionChangedEvent += ColorRangeSelectorWindow_HeatmapColorRangeSelectionChangedEvent;
                    } catch (Exception) {
                    }
                });
            });
            colorRangeSelectorWindow.ShowDialog();
        }

        private void ColorRangeSelectorWindow_HeatmapColorRangeSelectionChangedEvent(int newRangeIndex) {
            HeatmapColorRangeOptionChanged();
        }

        /// <summary>
        /// Recolours the scale and replots the kept estimations with the chosen colours.
        /// PlotHeatmap resets the in-progress flag, including when there is nothing to plot.
        /// </summary>
        public void HeatmapColorRangeOptionChanged() {
            ResetupSliderColorRange();
            ClearHeatmap(true);
            if (lastEstimations != null && lastEstimations.Count > 0) {
                this.BottomBarInfoLabel.Text = "re plotting the heatmap...";
            }
            vm.HeatmapGenrationInProgress = true;
            PlotHeatmap();
        }
        #endregion
        #region Heatmap plotting

        /// <summary>
        /// Starts an estimation unless one is already running. The type and criteria are remembered
        /// for later regeneration, zoom is reset, the old heatmap and its estimations are cleared,
        /// and the floor plan's rendered size goes to the view model. The result comes back through
        /// DidFinishHeatmapGenerationEvent or HeatmapGenerationDidFailEvent. An empty tag does
        /// nothing beyond resetting the start time.
        /// </summary>
        public void GenerateHeatmapOfTypeWithCriteria(string tag, Dictionary<string, string> criteria) {
            if (vm.HeatmapGenrationInProgress) {
                return;
            }
            heatmapGenerationStartTime = DateTime.Now;

            if (!String.IsNullOrEmpty(tag)) {
                vm.HeatmapGenrationInProgress = true;
                lastHeatmapGenerationType = tag;
                lastHeatmapCriteria = criteria;
                this.BottomBarInfoLabel.Text = "Estimation in progress...";
                ZoomBorderUI.Reset();
                ClearHeatmap();

                logger.Debug("starting to generate heatmap for: " + tag+" width: "+ ProjectImageCanvas.ActualWidth + " and height: "+ ProjectImageCanvas.ActualHeight + " FloorPlanImage.width: "+ FloorPlanImage.ActualWidth+", FloorPlanImage.Height: "+ FloorPlanImage.ActualHeight);
                vm.GenerateHeatmapOfType(tag, criteria, (int)FloorPlanImage.ActualWidth, (int)FloorPlanImage.ActualHeight);
            }
        }

        /// <summary>
        /// Keeps the estimations and plots them. Only the label update needs the dispatcher here,
        /// since PlotHeatmap marshals its own UI work.
        /// </summary>
        private void Vm_DidFinishHeatmapGenerationEvent(List<EstimatedPoint> estimations) {
            logger.Debug("Heatmap estimation finished and total estimated points are: " + estimations.Count);
            this.lastEstimations = estimations;
            this.Dispatcher.Invoke(() => {
                this.BottomBarInfoLabel.Text = "plotting the heatmap...";
            });
            PlotHeatmap();
        }

        /// <summary>
        /// Clears the in-progress flag so that a new request is accepted, then reports the error.
        /// </summary>
        private void Vm_HeatmapGenerationDidFailEvent(string errorMessage) {
            vm.HeatmapGenrationInProgress = false;
            this.Dispatcher.Invoke(() => {
                this.BottomBarInfoLabel.Text = "";
            });
            MainWindowViewModel.Instance.ShowFlyout(errorMessage, FlyoutMessageType.Error, 5);
        }

        /// <summary>
        /// Switching tabs only detaches the overlay; the heatmap and its estimations are kept for
        /// ShowHeatmapOnTabSelection.
        /// </summary>
        public void HideHeatmapOnTabChange() {
            if (this.overlayCanvas != null) {
                ProjectImageCanvas.Children.Remove(overlayCanvas);
                logger.Debug("Removed heatmap from view...");
            }
        }

        /// <summary>
        /// The await returns control to the dispatcher for 50 ms, so the wait message can appear
        /// before the overlay is attached again.
        /// </summary>
        public async void ShowHeatmapOnTabSelection() {
            this.BottomBarInfoLabel.Text = "Please wait, the last heatmap is being drawn...";
            await Task.Delay(50);

            if (this.overlayCanvas != null) {
                ProjectImageCanvas.Children.Add(overlayCanvas);
                logger.Debug("Added Heatmap back to the view...");
            }
            this.BottomBarInfoLabel.Text = "";
        }

        /// <summary>
        /// Paints lastEstimations. It builds a polygon from the live boundary points, with
        /// coordinates truncated to integers, and keeps the estimates inside it and within the RSSI
        /// range. It then creates a transparent overlay canvas the size of the floor-plan canvas
        /// and draws the kept points into it. The in-progress flag is cleared on every exit.
        /// </summary>
        private void PlotHeatmap() {
            if (lastEstimations == null || lastEstimations.Count == 0) {
                vm.HeatmapGenrationInProgress = false;
                return;
            }
            logger.Debug("plotting heatmap...");

           
            /// first get the boundary point list so that rssi values wihin those limit can be traced
            LineModel line = vm.Project.Lines.Find(l => l.LineType == LineType.BoundaryLine);
            // Deleted boundary points stay in the line until the project is loaded again, so they
            // are left out of the polygon.
            List<LinePointsModel> boundaryPoints = line?.LinePoints.FindAll(point => !point.isDeleted) ?? new List<LinePointsModel>();
            // As in GenerateHeatmapOfType, fewer than three points enclose no area to plot in.
            if (boundaryPoints.Count <= 2) {
                vm.HeatmapGenrationInProgress = false;
                return;
            }
            System.Drawing.Point[] polygonPoints = new System.Drawing.Point[boundaryPoints.Count];

            if (line != null) {
                int i = 0;
                boundaryPoints.ForEach(point => {
                    polygonPoints[i] = new System.Drawing.Point((int)point.Point.X, (int)point.Point.Y);
                    ++i;
                });
            }

            // The previous polygon is disposed before it is replaced.
            surveyPolygon?.Dispose();
            surveyPolygon = new SurveyPolygon(polygonPoints);

            validEstimatedRange = lastEstimations.FindAll(ValidateEstimatedPointForBoundaryAndRSSI);
            logger.Debug("Total valid points - " + validEstimatedRange.Count + " out of " + lastEstimations.Count);

            int numSamplesToUse = validEstimatedRange.Count;

            this.Dispatcher.Invoke(() => {
                overlayCanvas = new Canvas();
                overlayCanvas.Width = ProjectImageCanvas.ActualWidth;
                overlayCanvas.Height = ProjectImageCanvas.ActualHeight;
                overlayCanvas.Background = Brushes.Transparent;
                ProjectImageCanvas.Children.Add(overlayCanvas);
            });

            DrawHeatmapForPoints(0, numSamplesToUse, numSamplesToUse, surveyPolygon);
            vm.HeatmapGenrationInProgress = false;
        }

        /// <summary>
        /// Keeps a point only if it lies inside the boundary polygon and its RSSI is within
        /// MinRSSI..MaxRSSI, inclusive. With a range of -99..-40, -70 is kept and -30 is dropped.
        /// </summary>
        private bool ValidateEstimatedPointForBoundaryAndRSSI(EstimatedPoint ep) {
            if (ep == null) {
                return false;
            }
            return surveyPolygon.IsPointInsidePolygon(new System.Drawing.Point((int)ep.X, (int)ep.Y)) && ep.RSSI >= MinRSSI && ep.RSSI <= MaxRSSI;
        }

        /// <summary>
        /// Paints the valid points into a WriteableBitmap shown by an Image on the overlay canvas;
        /// the Image also drives the hover readout. Each point becomes a filled ellipse centred on
        /// it, coloured by its RSSI with alpha 175 of 255. The floored project calibration is used
        /// for both size arguments.
        /// </summary>
        private void DrawHeatmapForPoints(int page, int length, int numSamplesToUse, SurveyPolygon sp) {
            double onefeet = Math.Floor(vm.Project.Calibration);
            List<EstimatedPoint> range = validEstimatedRange;
            this.Dispatcher.Invoke(async () => {
                System.Windows.Media.Imaging.WriteableBitmap bitmap = BitmapFactory.New((int)ProjectImageCanvas.ActualWidth, (int)ProjectImageCanvas.ActualHeight);
                Image imgOnClientView = new Image();
                imgOnClientView.Width = overlayCanvas.Width;
                imgOnClientView.Height = overlayCanvas.Height;
                overlayCanvas.Children.Add(imgOnClientView);
                imgOnClientView.Source = bitmap;
                imgOnClientView.MouseMove += ImageForOVerlayCanvas_MouseMove;
                imgOnClientView.MouseLeave += ImageForOVerlayCanvas_MouseLeave;

                DateTime start = DateTime.Now;

                // calibration 1 feet length 
                int puntoWi = (int)onefeet;

                for (int i = 0; i < range.Count; i++) {
                    EstimatedPoint ep = range[i];
                    if (ep != null) {
                        double rssi = ep.RSSI;
                        var brush = HeatmapUtils.GetColorForNumber(rssi, vm.SelectedColorRangeNumber);
                        System.Windows.Media.Color clr = HeatmapUtils.WpfBrushToDrawingColor(brush);
                        clr.A = 175;

                        bitmap.FillEllipseCentered((int)ep.X, (int)ep.Y, puntoWi, puntoWi, clr);
                    } else {
                        logger.Error("Somehow estimation point was null....");
                    }
                }

                logger.Debug(("Heatmap plotting finished in " + (DateTime.Now - start).TotalMilliseconds + " milliseconds. "));
                logger.Debug("\nOverall time taken to generate heatmap - " + (DateTime.Now - heatmapGenerationStartTime).TotalMilliseconds + " milliseconds\n");

                MainWindowViewModel.Instance.ShowFlyout("Heatmap generation completed.", FlyoutMessageType.Success, 3);
                this.BottomBarInfoLabel.Text = "";
            });
        }

        private void ImageForOVerlayCanvas_MouseLeave(object sender, MouseEventArgs e) {
            this.BottomBarInfoLabel.Text = "";
        }

        /// <summary>
        /// Each move stores the position and restarts a 300 ms timer, so the lookup runs only once
        /// the pointer rests.
        /// </summary>
        private void ImageForOVerlayCanvas_MouseMove(object sender, MouseEventArgs e) {
            Point p = e.GetPosition(overlayCanvas);
            if (heatmapMouseMoveTimer == null) {
                heatmapMouseMoveTimer = new System.Timers.Timer();
                heatmapMouseMoveTimer.Interval = 300;
                heatmapMouseMoveTimer.Elapsed += HeatmapMouseMoveTimer_Tick;
            }
            this.lastMousePosition = p;
            heatmapMouseMoveTimer.Stop();
            heatmapMouseMoveTimer.Start();
        }

        /// <summary>
        /// Runs on a timer thread, so the label is set through the dispatcher. It searches a square
        /// the size of the floored calibration, centred on the pointer, and shows the first valid
        /// point inside. For example, calibration 12.7 gives 12, a pointer at (100,100) searches
        /// Rect(94,94,12,12), and -67.4 dBm shows as -68dBm.
        /// </summary>
        private void HeatmapMouseMoveTimer_Tick(object sender, EventArgs e) {
            Point p = this.lastMousePosition;
            double size = Math.Floor(vm.Project.Calibration);
            Rect r = new Rect(p.X - (size / 2), p.Y - (size / 2), size, size);
            var filteredPoints = validEstimatedRange.Where(ep => r.Contains(new System.Windows.Point((int)ep.X, (int)ep.Y))).ToList();

            this.Dispatcher.Invoke(() => {
                if (filteredPoints.Count > 0) {
                    var ep = filteredPoints[0];
                    this.BottomBarInfoLabel.Text = "Estimated Signal: " + Math.Floor(ep.RSSI) + "dBm";
                } else {
                    this.BottomBarInfoLabel.Text = "";
                }
            });
            if (heatmapMouseMoveTimer != null) {
                heatmapMouseMoveTimer.Stop();                
            }
        }

        /// <summary>
        /// Removes the overlay and, when estimations exist, empties validEstimatedRange.
        /// lastEstimations is also emptied in place unless onlyClearCanvas is true, which is how
        /// replots keep the data to draw again.
        /// </summary>
        private void ClearHeatmap(bool onlyClearCanvas = false) {
            Application.Current.Dispatcher.Invoke(() => {
                if (overlayCanvas != null) {
                    overlayCanvas.Children.Clear();
                    ProjectImageCanvas.Children.Remove(overlayCanvas);
                }
                overlayCanvas = null;

                if (lastEstimations != null && lastEstimations.Count > 0) {
                    if (this.validEstimatedRange != null) {
                        this.validEstimatedRange.Clear();
                    }
                    if (!onlyClearCanvas) {                        
                        lastEstimations.Clear();
                    }
                }
            });
        }

        /// <summary>
        /// Renders ProjectImageCanvas, heatmap and markers included, at 96 dpi and at the floor
        /// plan's rendered size, and saves it as a PNG to the chosen path. A null or empty path
        /// saves nothing. A zero size means no floor plan is shown, so the user is asked to select
        /// a project.
        /// </summary>
        public void SaveCanvasAsImage(object sender, RoutedEventArgs e) {
            Rect bounds = new Rect(FloorPlanImage.RenderSize);
            if ((int)bounds.Right > 0 && (int)bounds.Bottom > 0) {
                var rtb = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96d, 96d, System.Windows.Media.PixelFormats.Default);
                rtb.Render(ProjectImageCanvas);

                BitmapEncoder pngEncoder = new PngBitmapEncoder();
                pngEncoder.Frames.Add(BitmapFrame.Create(rtb));

                string fileName = WFSUtils.GetSaveFloorPlanAsImageFilePath(vm.Project.Name);
                if (fileName != null && fileName.Length > 0) {
                    logger.Debug("File Name and path to be saved : " + fileName);
                    // The PNG is encoded into memory first and then written to the file in one
                    // call.
                    using (var fs = new System.IO.MemoryStream()) {
                        pngEncoder.Save(fs);
                        fs.Close();
                        System.IO.File.WriteAllBytes(fileName, fs.ToArray()); ;
                    }
                    MainWindowViewModel.Instance.ShowFlyout("Floor plan image saved.", FlyoutMessageType.Info, 3);
                }
            } else {
                MainWindowViewModel.Instance.ShowFlyout("Please select any project.", FlyoutMessageType.Error, 3);
            }
        }

        /// <summary>
        /// Copies the same rendering to the clipboard instead of a file.
        /// </summary>
        public void SaveCanvasInClipbord(object sender, RoutedEventArgs e) {
            Rect bounds = new Rect(FloorPlanImage.RenderSize);
            if ((int)bounds.Right > 0 && (int)bounds.Bottom > 0) {
                var rtb = new RenderTargetBitmap((int)bounds.Right, (int)bounds.Bottom, 96d, 96d, System.Windows.Media.PixelFormats.Default);
                rtb.Render(ProjectImageCanvas);

                System.Windows.Clipboard.SetImage(rtb);
                MainWindowViewModel.Instance.ShowFlyout("Floor plan image copied to clipboard.", FlyoutMessageType.Info, 3);
                return;
            }
            MainWindowViewModel.Instance.ShowFlyout("Please select any project.", FlyoutMessageType.Error, 3);
        }

        #endregion

        /// <summary>
        /// Zoom steps are 0.2 in either direction, and ZoomBorderUI applies them.
        /// </summary>
        private void ZoomInButton_Click(object sender, RoutedEventArgs e) {
            ZoomBorderUI.ChangeZoomLevel(0.2d);
        }

        private void ResetZoomButton_Click(object sender, RoutedEventArgs e) {
            ZoomBorderUI.Reset();
        }

        private void ZoomOutButton_Click(object sender, RoutedEventArgs e) {
            ZoomBorderUI.ChangeZoomLevel(-0.2d);
        }
    }
}
