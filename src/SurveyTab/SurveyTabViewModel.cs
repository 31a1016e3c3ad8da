/*
 * Holds the state and operations behind the survey screen as one shared instance: the project
 * list, the loaded project and its lines, the current survey path, filter settings and heatmap
 * options. Loading a project goes through SurveyDBHelper and replaces the lines, passive scan data
 * and boundary cache. Points are saved lazily onto a path that is created by the first point. Scan
 * results are written to the project's own database file. Heatmap requests are checked, turned
 * into an SSID and band query, and run on a background task. That task reports back only through
 * the finish and failure events.
 */
using HeatMapDemoApp.HeatMap;
using MahApps.Metro.Controls.Dialogs;
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Collections.ObjectModel;
using System.Data.Entity.Migrations;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Media;
using WiFiScanner.Classes.Base;
using WiFiScanner.Classes.Database.entity;
using WiFiScanner.Classes.Database.entity.survey;
using WiFiScanner.Classes.Helpers;
using WiFiScanner.Classes.Utils;
using WiFiScanner.Classes.wlan;
using WiFiScanner.Properties;

namespace WiFiScanner.SurveyTab

{
    /// <summary>
    /// Many setters go through Set from ViewModelBase, so bound views see the changes; the project
    /// list, the loaded Project, CurrentLinePath and the boundary cache are the state the methods
    /// below share.
    /// </summary>
    public class SurveyTabViewModel : ViewModelBase
	{
        static readonly log4net.ILog logger = log4net.LogManager.GetLogger(typeof(SurveyTabViewModel));
        /// <summary>
        /// The single instance is created lazily on the first read of Instance; every later read
        /// returns the same object, and the constructor is private, so no other instance can exist.
        /// </summary>
        static private SurveyTabViewModel _Instance;
		static public SurveyTabViewModel Instance
		{
			get
			{
				if (_Instance == null)
				{
					_Instance = new SurveyTabViewModel();
				}

				return _Instance;
			}
		}
        private ObservableCollection<ProjectModel> _Projects;
        private ObservableCollection<LineModel> _Lines;
        private ObservableCollection<WirelessAPInfo> _passiveScanData;
        
        private int selectedColorRangeNumber = 0;
        private bool _trackBSSID = false;
        private bool _trackBSSIDForPassive = false;

        private bool _continuousScanningEnabled = false;

        public bool HeatmapGenrationInProgress {get; set;}

        private string bssidOfFilter;
        private string ssidOfFilter;
        private string channelOfFilter;
        private Visibility contextMenuVisibility = Visibility.Collapsed;
        public LineModel CurrentLinePath { get; set; }
        public Visibility ContextMenuVisibility
        {
            get
            {
                return this.contextMenuVisibility;
            }
            set
            {
                Set(ref this.contextMenuVisibility, value);
            }
        }
        public ObservableCollection<ProjectModel> Projects
        {
            get
            {
                return _Projects;
            }
            set
            {
                Set(ref _Projects, value);
            }
        }

        public ObservableCollection<LineModel> SurveyLines
        {
            get
            {
                return _Lines;
            }
            set
            {
                Set(ref _Lines, value);
            }
        }
        public ObservableCollection<WirelessAPInfo> PassiveScanData
        {
            get
            {
                return this._passiveScanData;
            }
            set
            {
                Set(ref _passiveScanData, value);
            }
        }

		public SurveyType SurveyType
		{
			get
			{
				return _SurveyType;
			}
			set
			{
				Set(ref _SurveyType, value);
			}
		}

        public int SelectedColorRangeNumber
        {
            get
            {
                return this.selectedColorRangeNumber;
            }
            set
            {
                this.Set(ref this.selectedColorRangeNumber, value);
            }
        }

        public bool TrackBSSID
        {
            get
            {
                return this._trackBSSID;
            }
            set
            {
                this.Set(ref this._trackBSSID, value);
            }
        }

        public bool TrackBSSIDForPassive
        {
            get
            {
                return this._trackBSSIDForPassive;
            }
            set
            {
                this.Set(ref this._trackBSSIDForPassive, value);
            }
        }

        public bool ContinuousScanningEnabled
        {
            get
            {
                return this._continuousScanningEnabled;
            }
            set
            {
                this.Set(ref this._continuousScanningEnabled, value);
            }
        }

        /// <summary>
        /// Default signal floor for tracking, in the same dBm-style negative units as the RSSI
        /// values stored with scan data.
        /// </summary>
        private int minimumRSSIForTracking = -60;
        public int MinimumRSSIForTracking
        {
            get
            {
                return this.minimumRSSIForTracking;
            }
            set
            {
                this.Set(ref this.minimumRSSIForTracking, value);
            }
        }

        public string BSSIDOfFilter
        {
            get
            {
                return this.bssidOfFilter;
            }
            set
            {
                this.Set(ref this.bssidOfFilter, value);
            }
        }

        public string SSIDOfFilter
        {
            get
            {
                return this.ssidOfFilter;
            }
            set
            {
                this.Set(ref this.ssidOfFilter, value);
            }
        }

        public string ChannelOfFilter
        {
            get
            {
                return this.channelOfFilter;
            }
            set
            {
                this.Set(ref this.channelOfFilter, value);
            }
        }

		private bool continueWithLastPath = true;
		public bool ContinueWithLastPath
		{
			get
			{
				return this.continueWithLastPath;
			}
			set
			{
				this.Set(ref this.continueWithLastPath, value);
			}
		}

        private bool showWiFiMarkers = true;
        public bool ShowWiFiMarkers
        {
            get
            {
                return this.showWiFiMarkers;
            }
            set
            {
                this.Set(ref this.showWiFiMarkers, value);
            }
        }

        private bool showSpeedTestMarkers = true;
        public bool ShowSpeedTestMarkers
        {
            get
            {
                return this.showSpeedTestMarkers;
            }
            set
            {
                this.Set(ref this.showSpeedTestMarkers, value);
            }
        }

        private bool showActiveSurveyMarkers = true;
        public bool ShowActiveSurveyMarkers
        {
            get
            {
                return this.showActiveSurveyMarkers;
            }
            set
            {
                this.Set(ref this.showActiveSurveyMarkers, value);
            }
        }

        private bool showPassiveSurveyMarkers = true;
        public bool ShowPassiveSurveyMarkers
        {
            get
            {
                return this.showPassiveSurveyMarkers;
            }
            set
            {
                this.Set(ref this.showPassiveSurveyMarkers, value);
            }
        }

        public bool FoundExistingMarkerOnClick { get; set; }

        private SurveyProjectMode _projectMode;
        public SurveyProjectMode ProjectMode
        {
            get
            {
                return this._projectMode;
            }
            set
            {
                Set(ref _projectMode, value);
            }
        }

        private ProjectModel _project;
        public ProjectModel  Project
        {
            get
            {
                return this._project;
            }
            set
            {
                Set(ref _project, value);
            }
        }

        /// <summary>
        /// Minus one means no entry in Projects is selected; NewProjectCreated and the file-loading
        /// methods set it to the position of the project they add.
        /// </summary>
        private int selectedProjectIndex = -1;
        public int SelectedProjectIndex
        {
            get
            {
                return this.selectedProjectIndex;
            }
            set
            {
                Set(ref selectedProjectIndex, value);
            }
        }

		/// <summary>
		/// SurveyType starts as None and is put back to None whenever a project is loaded or
		/// unloaded and when scanning modes are reset.
		/// </summary>
		private SurveyType _SurveyType = SurveyType.None;

        private WirelessAPInfo connectedNetwork = null;
        public WirelessAPInfo ConnectedNetwork
        {
            get
            {
                return this.connectedNetwork;
            }
            set
            {
                Set(ref connectedNetwork, value);
            }
        }

        /// <summary>
        /// Cached polygon of the boundary line, built on the first IsPointInsideBoundary call and
        /// reused after that; it is set to null on unload or ClearBoundaryPoints so it is rebuilt
        /// from the current boundary points.
        /// </summary>
        private Region boundaryRegion;

        /// <summary>
        /// Both events start with an empty handler, so raising them never fails when no view has
        /// subscribed yet.
        /// </summary>
        public event DidFinishHeatmapGeneration DidFinishHeatmapGenerationEvent = (estimations) => { };
        public delegate void DidFinishHeatmapGeneration(List<EstimatedPoint> estimations);

        public event HeatmapGenerationDidFail HeatmapGenerationDidFailEvent = (errorMessage) => { };
        public delegate void HeatmapGenerationDidFail(string errorMessage);

        private string heatMapType = null;
		public string HeatMapType
		{
			get
			{
				return this.heatMapType;
			}
			set
			{
				this.Set(ref this.heatMapType, value);
			}
		}

		private ObservableCollection<WiFiSurveyPointScanData> uniqueBSSIDSSIDCombinationData;
		public ObservableCollection<WiFiSurveyPointScanData> UniqueBSSIDSSIDCombinationData
		{
			get
			{
				return this.uniqueBSSIDSSIDCombinationData;
			}
			set
			{
				this.Set(ref this.uniqueBSSIDSSIDCombinationData, value);
			}
		}

        private bool is24GHzChecked;
        private bool is50GHzChecked;
        private bool is60GHzChecked;

        /// <summary>
        /// The 2.4 GHz radio button of the BSSID heat-map list.
        /// </summary>
        public bool Is24GHzChecked { get { return is24GHzChecked; } set { Set(ref is24GHzChecked, value); } }

        /// <summary>
        /// The 5 GHz radio button of the BSSID heat-map list.
        /// </summary>
        public bool Is50GHzChecked { get { return is50GHzChecked; } set { Set(ref is50GHzChecked, value); } }

        /// <summary>
        /// The 6 GHz radio button of the BSSID heat-map list.
        /// </summary>
        public bool Is60GHzChecked { get { return is60GHzChecked; } set { Set(ref is60GHzChecked, value); } }
        /// <summary>
        /// Sets up empty passive scan data and no survey type, then subscribes to the
        /// connected-network tracker so ConnectedNetwork follows the live connection.
        /// </summary>
        private SurveyTabViewModel()
		{
			PassiveScanData = new ObservableCollection<WirelessAPInfo>();
			this.SurveyType = SurveyType.None;
            // Projects are read from disk on a thread-pool continuation about two seconds after
            // construction; Projects starts empty and the loaded projects are added to it on the
            // UI thread once that continuation has run.
            Projects = new ObservableCollection<ProjectModel>();
            Task.Delay(2000).ContinueWith((t) => {
                List<ProjectModel> allProjects = SurveyDBHelper.Instance.LoadAllSurveyProjectsFromFileSystem();
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    foreach (ProjectModel loaded in allProjects)
                    {
                        if (!Projects.Any(p => p.DBFilePath == loaded.DBFilePath)) { Projects.Add(loaded); }
                    }
                }));
                logger.Debug("************ Total survey projects are: " + allProjects.Count + " ***********************");
            });

            ConnectedWiFiNetworkTracker.Instance.ReceivedNewRSSIOfConnectedNetworkEvent += Instance_ReceivedNewRSSIOfConnectedNetworkEvent;
            ConnectedWiFiNetworkTracker.Instance.ConnectedNetworkChangedEvent += Instance_ConnectedNetworkChangedEvent;
        }

        private void Instance_ConnectedNetworkChangedEvent()
        {
            //INVOKED ONLY WHEN THE CONNECTED NETWORK DETAILS ARE CHANGED LIKE BSSID ChANGED, CHANNEL CHANGED
            this.ConnectedNetwork = WiFiScanner.Classes.Utils.ConnectedNetwork.GetConnectedNetworkDetails();
        }

        /// <summary>
        /// Only the RSSI text of the ConnectedNetwork object already held is overwritten, for
        /// example -54 becomes "-54"; nothing else is read again, and when no network is held the
        /// reading is dropped.
        /// </summary>
        private void Instance_ReceivedNewRSSIOfConnectedNetworkEvent(int rssi)
        {
            //invoked on every wifi scan. We dont want to take actions in this code, since it is just wifi scan.
            if (this.ConnectedNetwork != null) {
                this.ConnectedNetwork.RSSI = "" + rssi;
            }
        }

        //================================================================
        //                          Project Related methods
        //================================================================
        public void LoadProjectAtIndex(int idx)
        {
            // Bounds check: with three projects, idx 3 gives 4 > 3 and returns, and idx -1 also
            // returns, so only 0 to Count-1 reach LoadProject.
            if (idx + 1 > Projects.Count || idx < 0) { return; }
            LoadProject(Projects[idx]);
        }

        /// <summary>
        /// Same bounds rule as LoadProjectAtIndex, but an index outside the survey lines gives null
        /// instead of doing nothing.
        /// </summary>
        public LineModel getSelectedLine(int idx)
        {
            if (idx + 1 > SurveyLines.Count || idx < 0) {return null; }
            return SurveyLines[idx];
        }

        public void ClearProjectData(int idx)
        {
            if (idx + 1 > Projects.Count || idx < 0) { return; }
            ClearSelectedProject(Projects[idx]);
        }

        public void DeleteProject(int idx)
        {
            if (idx + 1 > Projects.Count || idx < 0) { return; }
            DeleteSelectedProject(Projects[idx]);
        }

        /// <summary>
        /// Puts the screen back to a no-project state. Clearing boundaryRegion matters because the
        /// cached polygon belongs to the project being unloaded.
        /// </summary>
        public void UnloadCurrentProject()
        {
            Project = null;
            ProjectMode = SurveyProjectMode.None;
            CurrentLinePath = null;
            SSIDOfFilter = null;
            ChannelOfFilter = null;
            this.SurveyType = SurveyType.None;
            this.boundaryRegion?.Dispose();
            this.boundaryRegion = null;
        }

        /// <summary>
        /// After this the next SaveLinePoint starts a new line rather than adding to the old one.
        /// </summary>
        public void ClearCurrentWiFiSurveyPath()
        {
            CurrentLinePath = null;
        }

        /// <summary>
        /// Drops only the cached polygon, not the stored boundary points, so the next inside test
        /// rebuilds it from the project's current boundary line.
        /// </summary>
        public void ClearBoundaryPoints()
        {
            this.boundaryRegion?.Dispose();
            this.boundaryRegion = null;
        }

        /// <summary>
        /// A boundary needs at least three points to enclose an area; an absent boundary line or
        /// one with two points or fewer that are not deleted gives false.
        /// </summary>
        public bool IsBoundaryDefined()
        {
            LineModel lineModel = this.Project.Lines.Find((LineModel line) =>
            {
                return line.LineType == LineType.BoundaryLine;
            });

            if (lineModel == null || lineModel.LinePoints.Count(point => !point.isDeleted) <= 2) { return false; }
            return true;
        }

        /// <summary>
        /// Tests a canvas position against the project boundary. Coordinates are cut to whole
        /// pixels, so (10.9, 4.2) is tested as (10, 4).
        /// </summary>
        public bool IsPointInsideBoundary(System.Windows.Point p)
        {
            // The region is built once per boundary and cached. Any change to the boundary points
            // needs ClearBoundaryPoints first, or the old polygon stays in use.
            if (this.boundaryRegion == null)
            {
                LineModel lineModel = this.Project.Lines.Find((LineModel line) =>
                {
                    return line.LineType == LineType.BoundaryLine;
                });

                // With fewer than three boundary points no polygon can be formed, so every point
                // counts as outside.
                if (lineModel == null || lineModel.LinePoints.Count(point => !point.isDeleted) <= 2) { return false; }

                List<System.Drawing.Point> pts = new List<System.Drawing.Point>();

                // Deleted points stay in the line until the project is loaded again and are no part
                // of the boundary.
                lineModel.LinePoints.FindAll(point => !point.isDeleted).ForEach((LinePointsModel point) =>
                {
                    pts.Add(new System.Drawing.Point((int)point.Point.X, (int)point.Point.Y));
                });

                // GraphicsPath plus Region turns the boundary point list into a closed polygon;
                // the closing edge from the last point back to the first is implied.
                GraphicsPath path = new GraphicsPath();
                
                path.AddPolygon(pts.ToArray());
                this.boundaryRegion = new Region(path);
                path.Dispose();
            }

            // Region.IsVisible tells whether the point falls within the filled polygon.
            return this.boundaryRegion.IsVisible(new System.Drawing.Point((int)p.X, (int)p.Y));
        }

        /// <summary>
        /// Switches the screen to pm: the old project is cleaned up first, then the floor-plan
        /// image, project data and survey lines of the new one are loaded, and scan data and modes
        /// are reset.
        /// </summary>
        public void LoadProject(ProjectModel pm)
		{
            if (Project != null)
            {
                logger.Debug("Cleaning up existing project - " + Project.DBFilePath);
                // Markers marked deleted by DeleteMarker are removed from the old project's
                // database here, before its state is dropped, so soft-deleted markers go away when
                // another project is loaded.
                SurveyDBHelper.Instance.RemoveDeletedMarkersFromDatabase(Project.DBFilePath);
                UnloadCurrentProject();
            }

            logger.Debug("Loading project..." + pm.DBFilePath);

            Project = pm;
            // Turns the stored floor-plan bytes into the image shown on screen; this has to be
            // done each time a project is loaded.
            Project.FImage = Project.byteArrayToImage(); 
            ProjectMode = SurveyProjectMode.None;

            SurveyDBHelper.Instance.LoadProject(pm);
            this.SurveyType = SurveyType.None;

            // Survey lines come from the database helper, not from pm.Lines, and feed the
            // SurveyLines list on screen.
            List<LineModel> result = SurveyDBHelper.Instance.GetAllSurveyLines(pm);
			SurveyLines = new ObservableCollection<LineModel>(result);
            
            // Passive scan results belong to the project that was open before, so a fresh empty
            // list is set up.
            PassiveScanData = new ObservableCollection<WirelessAPInfo>();

            ContextMenuVisibility = System.Windows.Visibility.Visible;

            logger.Debug("byte code of the current image is : " + pm.FloorPlanByte?.ToString());
            logger.Debug("Total lines in project are: " + pm.Lines.Count);
		}


        /// <summary>
        /// Unloads first so modes, filters and the boundary cache are reset, then keeps pm as the
        /// current project while the helper wipes its survey data.
        /// </summary>
        public void ClearSelectedProject(ProjectModel pm)
        {
            UnloadCurrentProject();
            Project = pm;
            ProjectMode = SurveyProjectMode.None;
            // After the data is wiped the current path is dropped, so the next point saved starts
            // a new line instead of adding to one that was just cleared.
            SurveyDBHelper.Instance.ClearProjectData(pm);
            ClearCurrentWiFiSurveyPath();
        }

        /// <summary>
        /// pm is made the current project only for the helper call; afterwards it is removed from
        /// the list and the screen is left with no project.
        /// </summary>
        public void DeleteSelectedProject(ProjectModel pm)
        {
            Project = pm;
            ProjectMode = SurveyProjectMode.None;
            SurveyDBHelper.Instance.DeleteProject(pm);

            // _Instance is this same object, since there is only one, so this removes pm from the
            // list shown on screen.
            _Instance.Projects.Remove(pm);
            Project = null;
            this.UnloadCurrentProject();
        }

        /// <summary>
        /// Soft delete: the marker is flagged, hidden and saved, but stays in the database until
        /// the flagged markers are removed when another project is loaded.
        /// </summary>
        public void DeleteMarker(MarkerBase marker, LineModel linePath = null)
        {
            marker.isDeleted = true;
            marker.lineEllipse.Visibility = Visibility.Hidden;
            marker.Update();
        }



        public void ZoomLevelChanged(double newZoomLevel)
        {
        }

        public void FloorPlanMouseDownReceived(System.Windows.Point positionRelativeToImageCanvas, double zoomLevel)
        {
        }

        /// <summary>
        /// Save the point with all details attached.
        /// </summary>
        public LinePointsModel SaveLinePoint(System.Windows.Point point, LineType lineType = LineType.WiFiSurveyLine)
        {
            // The first point after the path has been cleared creates and stores a new line. Every
            // later point joins that line until ClearCurrentWiFiSurveyPath or an unload sets it to
            // null.
            if (CurrentLinePath == null)
            {
                // The count from the helper gives the line name; for example, a count of 2 gives
                // "Survey Path #2".
                int availableLines = SurveyDBHelper.Instance.GetAvailableSurveyLines(this.Project);
                
                CurrentLinePath = new LineModel
                {
                    PorjectID = Project.Id,
                    LineType = lineType,
                    LineName = "Survey Path #" + availableLines
                };

                // The line is inserted before any point is made, so CurrentLinePath.Id is set when
                // the point below uses it as LineID.
                CurrentLinePath.Insert();
                this.Project.Lines.Add(CurrentLinePath);

                // Only survey lines are shown in SurveyLines, newest first at index 0; boundary
                // lines are kept only in Project.Lines.
                if (CurrentLinePath.LineType == LineType.WiFiSurveyLine) { this.SurveyLines.Insert(0, CurrentLinePath); }
            }

            // Point coordinates are cut to whole pixels. Each new point starts in the Collecting
            // state and records the survey type that is active at that moment.
            var dissionaryPoint = new LinePointsModel
            {
                X = (int)point.X,
                Y = (int)point.Y,
                LineID = CurrentLinePath.Id,
                Details = "",
                PointState = MarkerState.Collecting,
                MarkerType = MarkerType.WiFiLinePoint,
                surveyType = this.SurveyType
            };

            // lineType sets the marker type of every point. The line's own type is fixed when the
            // line is created, so later calls with another lineType still add points to the same
            // line.
            if (lineType == LineType.BoundaryLine) { dissionaryPoint.MarkerType = MarkerType.BoundaryLinePoint; }

            if (CurrentLinePath.LinePoints == null) { CurrentLinePath.LinePoints = new List<LinePointsModel>(); }
            dissionaryPoint.ProjectID = this.Project.Id;
            // The point is stored before it is added to the in-memory line, so its Id is ready for
            // AttachWiFiScanResultsWithMarker.
            dissionaryPoint.Insert();
            CurrentLinePath.LinePoints.Add(dissionaryPoint);

            return dissionaryPoint;
        }

        /// <summary>
        /// Removes the line from the project, from the survey list and from storage in a single
        /// call.
        /// </summary>
        public void DeleteCompleteLine(LineModel lm)
        {
            if (CurrentLinePath == lm) { CurrentLinePath = null; }
            Project.Lines.Remove(lm);
            this.SurveyLines.Remove(lm);
            lm.Delete();
        }

        /// <summary>
        /// The Scan data generated from a WiFi Survey is attached with a DBFile and not the DBContext loaded in the memory.
        /// </summary>
        public int AttachWiFiScanResultsWithMarker(LinePointsModel model, LinkedList<WirelessAPInfo> allAps)
        {
            //the logic is that we attach all scanned wifis to this wifi sample point
            var scanData_ToAdd = new List<WiFiSurveyPointScanData>();
            // Works on a copy of the scanned access points, so the caller's linked list is not
            // changed while rows are built from it.
            var copy = new List<WirelessAPInfo>(allAps);

            var listToTraverse = copy;

            // In an active survey the first scanned entry is taken as the connected network; an
            // empty scan clears ConnectedNetwork to null.
            if (this.SurveyType == SurveyType.Active)
            {
                if (allAps.Count > 0) { this.ConnectedNetwork = allAps.ElementAt(0); }
                else { this.ConnectedNetwork = null; }
            }

            foreach (var row in listToTraverse) //all WiFi networks scanned at current point
            {
                // Each access point becomes one row tied to the marker and the project.
                // Convert.ToInt32 throws on text it cannot parse, so one bad row stops the batch
                // before anything is saved.
                WiFiSurveyPointScanData data_ToAdd = new WiFiSurveyPointScanData
                {
                    BSSID = row.BSSID,
                    RSSI = Convert.ToInt32(row.RSSI),
                    Channel = Convert.ToInt32(row.Channel),
                    Band = row.ChannelBand,
                    SSID = row.SSID,
                    LinePointID = model.Id,
                    ProjectID = this.Project.Id
                };

                scanData_ToAdd.Add(data_ToAdd);
            }

           

            // A short-lived context is opened on the project's database file, saves the rows in
            // one SaveChanges and is disposed when the block ends.
            using (DBContext _dbContext = new DBContext(this.Project.DBFilePath, migrateDB: true))
            {
                _dbContext.WiFiSurveyPointScanData.AddRange(scanData_ToAdd);
                _dbContext.SaveChanges();
            }

            // The same rows are attached to the marker in memory, so the screen can show them
            // without reading them back. The count returned is 0 when the scan found nothing.
            model.ScanData = scanData_ToAdd;
            return scanData_ToAdd.Count;
        }

         public void SaveMarker(MarkerBase mb)
        {
            // An Id of -1 means the marker has never been stored: it is inserted and added to the
            // project's marker list, which is created on first use. Any other Id is an update.
            if (mb.Id == -1)
            {
                mb.Insert();

                if (this.Project.Markers == null) { this.Project.Markers = new List<MarkerBase>(); }
                this.Project.Markers.Add(mb);
            }
            else
            {
                mb.Update();
            }
        }

        /// <summary>
        /// Adds the new project, loads it and selects it, so the selected index matches the loaded
        /// project.
        /// </summary>
        public void NewProjectCreated(ProjectModel newProject)
        {
            this.Projects.Add(newProject);
            this.LoadProject(newProject);
            this.SelectedProjectIndex = Projects.IndexOf(newProject);
        }

        public void ProjectUpdated(ProjectModel pm)
        {
        }

        /// <summary>
        /// Refreshes the choices the user can pick from for the heatmap; with no loaded project
        /// nothing happens.
        /// </summary>
        public void HeatmapTypeSelectionChanged(string mode)
        {
            if (Project == null) { return; }

            // The "byssid" mode loads distinct SSIDs and leaves HeatMapType unchanged; every other
            // mode is saved as HeatMapType and passed on to fetch distinct BSSID points.
            if ("byssid".Equals(mode))
            {
                var data = SurveyDBHelper.Instance.getAllDistinctSSID(this.Project);
                this.UniqueBSSIDSSIDCombinationData = new ObservableCollection<WiFiSurveyPointScanData>(data);
            }
            else
            {
                HeatMapType = mode;
                var data = SurveyDBHelper.Instance.getDistinctBSSISurveyPoints(this.Project, mode);
                this.UniqueBSSIDSSIDCombinationData = new ObservableCollection<WiFiSurveyPointScanData>(data);
            }

            logger.Debug("HeatmapGeneration type selection changed...");
        }

        /// <summary>
        /// Checks boundary and calibration, turns the request into a query that criteria carries,
        /// then fetches points and runs the estimator on a background task; results and failures
        /// arrive only through the two events.
        /// </summary>
        public void GenerateHeatmapOfType(string type, Dictionary<string, string> criteria, int canvasWidth, int canvasHeight)
        {
            LineModel lineModel = this.Project.Lines.Find((LineModel line) =>
            {
                return line.LineType == LineType.BoundaryLine;
            });

            // As in IsBoundaryDefined, the boundary needs at least three points to enclose an area.
            if (lineModel == null || lineModel.LinePoints.Count(point => !point.isDeleted) <= 2)
            {
                this.HeatmapGenerationDidFailEvent("Please define project boundary for HeatMap generation.");
                return;
            }

            // Calibration, floored, is used as the grid step below, so a value under one would give
            // no usable sample count.
            if (this.Project.Calibration < 1)
            {
                this.HeatmapGenerationDidFailEvent("Please define floor plan calibration for HeatMap generation.");
                return;
            }

            string connectedSSID = null;
            // "connected" becomes an SSID heatmap for the live connection's SSID, and that SSID is
            // written into the caller's criteria dictionary; with no connection it fails at once.
            if (type == "connected")
            {
                WirelessAPInfo info = WiFiScanner.Classes.Utils.ConnectedNetwork.GetConnectedNetworkDetails();
                if (info == null)
                {
                    this.HeatmapGenerationDidFailEvent("Active wireless connection is required to generate heatmap.");
                    return;
                }
                connectedSSID = info.SSID;

                type = "ssid";
                criteria["ssid"] = connectedSSID;
            }
            else if(type == "ssid")
            {
                type = "ssid";
            }
            else if (type == "bssid")
            {
                type = "bssid";
            }

            string query = "";

            // SSID requests need the keys "2", "5", "6" and "ssid" in criteria; a missing key
            // throws KeyNotFoundException.
            if (type.Equals("ssid"))
            {
                string wifi24EnabledStr = criteria["2"];
                string wifi5EnabledStr = criteria["5"];
                string wifi6EnabledStr = criteria["6"];

                logger.Debug("2.4GHz: " + wifi24EnabledStr + ", 5GHz: " + wifi5EnabledStr + ", 6GHz: " + wifi6EnabledStr);

                string ssid = criteria["ssid"];
                // Single quotes in the SSID are doubled, so a name like Bob's is written as
                // 'Bob''s' inside the SQL text literal.
                query = "SSID == '" + ssid?.Replace("'", "''") + "'";
                // Band clauses by selection: 2.4 and 5 give band < 6; 2.4 alone gives band < 3; 5
                // alone gives between 3 and 6; 6 alone gives band > 5; 2.4 and 6 give below 3 or
                // above 5. With all three or none selected no band clause is added.
                if (Convert.ToBoolean(wifi24EnabledStr) && Convert.ToBoolean(wifi5EnabledStr) && !Convert.ToBoolean(wifi6EnabledStr))
                {
                    query = query + " and band < 6";
                }else if(Convert.ToBoolean(wifi24EnabledStr) && !Convert.ToBoolean(wifi5EnabledStr) && !Convert.ToBoolean(wifi6EnabledStr)) {
                    query = query + " and band < 3";
                }else if (!Convert.ToBoolean(wifi24EnabledStr) && Convert.ToBoolean(wifi5EnabledStr) && !Convert.ToBoolean(wifi6EnabledStr)) {
                    query = query + " and band < 6 and band > 3";
                }else if (!Convert.ToBoolean(wifi24EnabledStr) && !Convert.ToBoolean(wifi5EnabledStr) && Convert.ToBoolean(wifi6EnabledStr)) {
                    query = query + " and band > 5";
                }else if (Convert.ToBoolean(wifi24EnabledStr) && !Convert.ToBoolean(wifi5EnabledStr) && Convert.ToBoolean(wifi6EnabledStr)) {
                    query = query + " and (band < 3 or band > 5)";
                }else if (!Convert.ToBoolean(wifi24EnabledStr) && Convert.ToBoolean(wifi5EnabledStr) && Convert.ToBoolean(wifi6EnabledStr)) {
                    query = query + " and band > 3";
                }
                // Sorting by RSSI descending and keeping one row picks the strongest reading that
                // matches.
                query = query + " order by RSSI desc limit 1";
            }

            // For BSSID or other types the query stays empty, and the helper gets only the other
            // criteria.
            criteria["query"] = query;

            // The database read and the estimation run on a thread-pool continuation, so the event
            // handlers are called on that thread and not on the UI thread. A failed database read
            // faults the task, and the last continuation then reports the failure.
            Task.Delay(2).ContinueWith((t) => {
                DateTime dt = DateTime.Now;

                var result = SurveyDBHelper.Instance.GetAllWiFiPointsForHeatmap(this.Project, type, criteria);

                logger.Debug("Total time taken to get " + result?.Item1.GetLength(0) + " data points from db for heatmap is: " + (DateTime.Now - dt).TotalMilliseconds + " milliseconds");

                // No result (no project file open) or three points or fewer count as too little
                // data to estimate from, and the failure event is raised instead.
                if (result == null || result.Item1.GetLength(0) <= 3)
                {
                    this.HeatmapGenerationDidFailEvent("Not enough data available to generate the heatmap.");
                    return;
                }

                RSSIEstimatorForHeatMap estimator = new RSSIEstimatorForHeatMap(result.Item1, result.Item2);
                // The handler is attached before startEstimation, so a finish event raised during
                // the call still reaches DidFinishHeatmapGenerationEvent.
                estimator.DidFinishHeatmapEstimationsEvent += Estimator_DidFinishHeatmapEstimationsEvent;

                int width = canvasWidth; int height = canvasHeight;
                
                try
                {
                    // Calibration is floored to whole pixels per grid step; for example 12.7
                    // becomes 12.
                    double precsion = Math.Floor(this.Project.Calibration);
                    // The sample count follows the longer side of the canvas: for a 1200 by 800
                    // canvas at precision 12, width wins and 1200 / 12 gives 100 samples.
                    int numberOfSamples = height > width ? (int)(height / precsion) : (int)(width / precsion);
                    logger.Debug("Project scale is: " + precsion + " pixel per feet and thus numberOfSamples are: " + numberOfSamples);

                    estimator.startEstimation(width, height, numberOfSamples, precsion);
                }catch (Exception e)
                {
                    // Any exception from the estimation is reported as a general failure message;
                    // the exception itself is not passed on.
                    this.HeatmapGenerationDidFailEvent("Heatmap generation failed, please try again or contact support.");
                    
                }
                
            }).ContinueWith(f => this.HeatmapGenerationDidFailEvent("Heatmap generation failed, please try again or contact support."), TaskContinuationOptions.OnlyOnFaulted);
        }

        /// <summary>
        /// Passes the estimator's results straight to the screen's subscribers.
        /// </summary>
        private void Estimator_DidFinishHeatmapEstimationsEvent(List<EstimatedPoint> estimations)
        {
            DidFinishHeatmapGenerationEvent(estimations);
        }

        /// <summary>
        /// Turns off BSSID tracking and continuous scanning, sets the survey type to None, then
        /// stops the passive scanner and cleans up the connected-network tracker.
        /// </summary>
        public void ResetScanningModes()
        {
            this.TrackBSSID = false;
            this.ContinuousScanningEnabled = false;
            this.SurveyType = SurveyType.None;

            PassiveWiFiScanningHelper.Instance.StopContinuousScanning();
            ConnectedWiFiNetworkTracker.Instance.performCleanup();
            logger.Debug("Done resetting WiFi survey scanning modes...");
        }

        public void SaveAsProjectFromPath(string path, string name)
        {
            //override project with the name as supplied.
            Task.Delay(500).ContinueWith((t) => {
                // The file is read after a half-second delay on a background thread; when it gives
                // null, nothing is added.
                ProjectModel pmToAdd = SurveyDBHelper.Instance.LoadProjectFromFile(path);
                if(pmToAdd != null)
                {
                    // The list change, load and selection run on the UI thread through the
                    // Dispatcher, and in that order, so LoadProjectAtIndex finds the newly added
                    // project at the end.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Projects.Add(pmToAdd);
                        this.LoadProjectAtIndex(Projects.Count - 1);
                        this.SelectedProjectIndex = Projects.Count - 1;
                        // The rename is applied to the loaded project and saved with Update, so
                        // the copy is stored under the new name.
                        this.Project.Name = name;
                        this.Project.Update();
                    }));
                }
            });
        }

        /// <summary>
        /// Same flow as SaveAsProjectFromPath but after three seconds and without renaming; the
        /// opened project is added, loaded and selected.
        /// </summary>
        public void OpenProjectFromFile(string path)
        {
            Task.Delay(3000).ContinueWith((t) =>
            {
                ProjectModel pmToReturn = SurveyDBHelper.Instance.LoadProjectFromFile(path);
                if (pmToReturn != null)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Projects.Add(pmToReturn);
                        this.LoadProjectAtIndex(Projects.Count - 1);
                        this.SelectedProjectIndex = Projects.Count - 1;
                    }));
                }
            });
        }

        /// <summary>
        /// Only adds the project to the list; it does not load or select it.
        /// </summary>
        public void AddImportedProjectToList(ProjectModel pm)
        {
            this.Projects.Add(pm);
        }
    }
}
