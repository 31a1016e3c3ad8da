/*
 * Opens, creates and tidies survey projects, each stored as its own SQLite file in the survey
 * projects folder, through a single lazily created shared instance. CurrentSurveyFilePath is the
 * shared state: CreateProject and LoadProject set it, DeleteProject clears it, and the query,
 * clear and heat-map methods read it. While it is empty, those methods return an empty list, zero
 * or null, or do nothing. Each query opens a short-lived DBContext on that file and disposes it
 * before returning. The heat-map method also relies on pm.Lines having been filled by LoadProject.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.IO;
using WiFiScanner;
using log4net;
using log4net.Config;
using WiFiScanner.Classes.Utils;
using System.Threading.Tasks;
using WiFiScanner.Classes.Database.entity.survey;
using WiFiScanner.Classes.Database.entity;

namespace WiFiScanner.Classes.Helpers
{
    /// <summary>
    /// Has one instance per process, reached through Instance; the private constructor blocks any
    /// other construction.
    /// </summary>
    public class SurveyDBHelper
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(SurveyDBHelper));
        private static SurveyDBHelper instance;

        /// <summary>
        /// Creates the instance on first read and returns that same object on every later read.
        /// </summary>
        public static SurveyDBHelper Instance { 
            get { 
                if (instance == null) {
                    instance = new SurveyDBHelper();
                }
                return instance;
            } 
        }

        /// <summary>
        /// Path of the project file that most methods query; null or empty means no project is
        /// open.
        /// </summary>
        public string CurrentSurveyFilePath { get; set; }

        private SurveyDBHelper()
        {

        }

        /// <summary>
        /// Builds a sample project with one survey line of three points along y = 300 and one
        /// three-point boundary line, then saves it through CreateProject. The name carries the
        /// current time, so calls made at different moments get different names.
        /// </summary>
        public void CreateTestProject()
        {
            ProjectModel testProject = new ProjectModel
            {
                Name = "Test Project " + DateTime.Now.ToString(),
                EnvironmentType = SurveyEnvironmentType.ClosedEnvironment,
                Description = "Just adding a project",
                FloorPlanImagePath = "D:\\Projects\\MireTorStuff\\windows-wifiscanner-new\\WiFiScanner\\Resources\\NOAA bw_5500.jpg",
                Calibration = 10d,
                UploadMinSpeed = 5d,
                DownloadMinSpeed = 5d,
                Latency = 0.2
            };
            List<LineModel> testLines = new List<LineModel>();
            testLines.Add(new LineModel
            {
                LineType = LineType.WiFiSurveyLine,
                LinePoints = new List<LinePointsModel>
                {
                    new LinePointsModel { X = 300, Y = 300 },
                    new LinePointsModel { X = 400, Y = 300 },
                    new LinePointsModel { X = 500, Y = 300 }
                }
            });
            testLines.Add(new LineModel
            {
                LineType = LineType.BoundaryLine,
                LinePoints = new List<LinePointsModel>
                {
                    new LinePointsModel { X = 0, Y = 600 },
                    new LinePointsModel { X = 600, Y = 600 },
                    new LinePointsModel { X = 0, Y = 0 }
                }
            });
            testProject.Lines = testLines;
            CreateProject(testProject);
        }

        /// <summary>
        /// Derives the project file path from the name after MakeValidFileName, as projects folder
        /// Path.Combine(projects folder, name + "." + survey extension). Names that reduce to the same valid file name
        /// map to the same path. The path becomes both the current file and pm.DBFilePath before
        /// Insert is called, so the new project is also the open one.
        /// </summary>
        public void CreateProject(ProjectModel pm)
        {
            string coreFilePath = CommonApplicationData.Instance.ApplicationFolderPath + Path.DirectorySeparatorChar + "core-data.db";
            string projectName = WFSUtils.MakeValidFileName(pm.Name);
            string surveyFilePath = Path.Combine(CommonApplicationData.Instance.SurveyProjectsFolderPath, projectName + "." + WFSConstant.WIFI_SURVEY_EXTENSION);
            try
            {
                CurrentSurveyFilePath = surveyFilePath;
                logger.Debug("Wrote new db file for project at: " + CurrentSurveyFilePath);
            }
            catch (Exception ex)
            {
                logger.Error(ex);
                throw ex;
            }
            pm.DBFilePath = CurrentSurveyFilePath;
            pm.Insert();
        }

        /// <summary>
        /// Scans the survey projects folder and returns one ProjectModel per readable project file.
        /// If the folder is missing, it is created and an empty list is returned, because a new
        /// folder has no files to read.
        /// </summary>
        public List<ProjectModel> LoadAllSurveyProjectsFromFileSystem()
        {
            List<ProjectModel> projectlist = new List<ProjectModel>();
            if (!Directory.Exists(CommonApplicationData.Instance.SurveyProjectsFolderPath)) {
                Directory.CreateDirectory(CommonApplicationData.Instance.SurveyProjectsFolderPath);
                return projectlist;
            }
            string[] files = Directory.GetFiles(@CommonApplicationData.Instance.SurveyProjectsFolderPath);
            foreach (var path in files) {
                string ext = Path.GetExtension(path);
                // Extensions are compared in lower case, so ".ABC" and ".abc" both match; any
                // other file is only logged.
                if (("." + WFSConstant.WIFI_SURVEY_EXTENSION).ToLower().Equals(ext.ToLower())) {
                    // SQLite Database Path
                    if (!ImportSession.isSQLiteDatabase(path))
                    {
                        logger.Error("Error in opening survey file so ignoring the file -  " + path);
                        continue;
                    }
                    // open the specific sqlite db for the project.
                    try
                    {
                        // Each file is opened separately, and any failure is logged and the file
                        // skipped, so one bad file does not stop the scan.
                        using (var _context = new DBContext(path, true))
                        {
                            List<ProjectModel> _prlist = _context.ProjectModel.ToList();
                            if (_prlist.Count > 0) {
                                // Only the first project row is used. DBFilePath is set to the
                                // path just read, so it always points at the file on disk.
                                ProjectModel pm = _prlist[0];
                                pm.DBFilePath = path;
                                projectlist.Add(pm);
                            }
                        }
                    }
                    catch (Exception exception)
                    {
                        logger.Error("Error opening survey file so ignoring the file -  " + path);
                    }
                } else {
                    logger.Debug("File from survey folder is: " + path);
                }
            }
            return projectlist;
        }

        /// <summary>
        /// Copies an external survey file into the projects folder and returns its project with
        /// DBFilePath set to the copy. Returns null when the extension does not match or the file is
        /// not SQLite, when the file has no project row, or when opening or copying throws, since
        /// every exception here is logged and swallowed.
        /// </summary>
        public ProjectModel ImportSurveyProject(string sourcePath)
        {
            bool isProjectImportSuccessfull = false;
            string ext = Path.GetExtension(sourcePath);
            if (("." + WFSConstant.WIFI_SURVEY_EXTENSION).ToLower().Equals(ext.ToLower()))
            {
                if (!ImportSession.isSQLiteDatabase(sourcePath))
                {
                    logger.Error("Error opening survey file so ignoring the file -  " + sourcePath);
                    return null;
                }
                // open the specific sqlite db for the project.
                try
                {
                    using (var _context = new DBContext(sourcePath, true))
                    {
                        List<ProjectModel> _prlist = _context.ProjectModel.ToList();
                        if (_prlist.Count > 0)
                        {
                            ProjectModel pm = _prlist[0];
                            // Copy the data-base item to the project surveypath
                            string projectName = WFSUtils.MakeValidFileName(pm.Name);
                            // The time suffix keeps imports of one project apart: project "Office"
                            // imported at 14:05:09 is copied to "Office_14_05_09." plus the survey
                            // extension.
                            string datetime = DateTime.Now.ToString("HH_mm_ss");
                            string surveyFilePath = Path.Combine(CommonApplicationData.Instance.SurveyProjectsFolderPath, projectName + "_" + datetime + "." + WFSConstant.WIFI_SURVEY_EXTENSION);
                            // File.Copy is called without overwrite, so an existing file of that
                            // name raises an exception, which the catch below turns into a null
                            // result.
                            File.Copy(sourcePath, surveyFilePath);
                            pm.DBFilePath = surveyFilePath;
                            logger.Debug("Copied imported session file to survey files project.");
                            return pm;
                        }
                    }

                }
                catch (Exception ex)
                {
                    logger.Error("Error opening selected survey file for import, so ignoring the file -  " + sourcePath);
                    logger.Error(ex);
                }
            }
            return null;
        }

        /// <summary>
        /// Reads projects through the DBContext built without a file path, not through
        /// CurrentSurveyFilePath, so it does not depend on which project is open.
        /// </summary>
        public List<ProjectModel> GetAllSurveyProjects()
        {
            List<ProjectModel> projectlist = new List<ProjectModel>();
            using (var _context = new DBContext())
            {
                projectlist = _context.ProjectModel.ToList();
            }
            return projectlist;
        }

        /// <summary>
        /// Returns one row per distinct SSID for the project from the current file. SQLite fills
        /// the non-grouped columns of each row from one of the grouped rows, so those values
        /// represent the SSID rather than a chosen scan.
        /// </summary>
        public List<WiFiSurveyPointScanData> getAllDistinctSSID(ProjectModel pm)
        {
            if (string.IsNullOrEmpty(CurrentSurveyFilePath))
            {
                return new List<WiFiSurveyPointScanData>();
            }
            List<WiFiSurveyPointScanData> scanList = null;
            using (var _context = new DBContext(CurrentSurveyFilePath, true))
            {
                string cmd = "SELECT * from wifi_survey_point_scan_data WHERE ProjectID = " + pm.Id.ToString() + " GROUP by SSID";
                scanList = _context.WiFiSurveyPointScanData.SqlQuery(cmd).ToList();
            }
            return scanList;
        }

        /// <summary>
        /// Returns one row per distinct BSSID for the project, limited by band. mode "5" selects
        /// band 4 to 5 (band &gt; 3 and &lt; 6), mode "6" selects band above 5, and any other
        /// value, such as "2.4", falls back to band below 3.
        /// </summary>
        public List<WiFiSurveyPointScanData> getDistinctBSSISurveyPoints(ProjectModel pm, string mode)
        {
            if (string.IsNullOrEmpty(CurrentSurveyFilePath))
            {
                return new List<WiFiSurveyPointScanData>();
            }
            List<WiFiSurveyPointScanData> scanList = null;
            using (var _context = new DBContext(CurrentSurveyFilePath, true))
            {
                string bandCommand = "band < 3";
                if (mode.Equals("5"))
                {
                    bandCommand = "band > 3 and band < 6";
                }
                else if (mode.Equals("6"))
                {
                    bandCommand = "band > 5 ";
                }
                string cmd = "SELECT * from wifi_survey_point_scan_data WHERE ProjectID = " + pm.Id.ToString() + " and " + bandCommand + " GROUP by BSSID";
                scanList = _context.WiFiSurveyPointScanData.SqlQuery(cmd).ToList();
            }
            return scanList;
        }


        /// <summary>
        /// Makes pm the open project: sets the current file to pm.DBFilePath, then fills pm.Lines
        /// and pm.Markers with rows not flagged as deleted. Later calls that read pm.Lines, such as
        /// the heat-map query, depend on this having run.
        /// </summary>
        public void LoadProject(ProjectModel pm)
        {
            this.CurrentSurveyFilePath = pm.DBFilePath;

            //Lines
            using (var _context = new DBContext(this.CurrentSurveyFilePath, true))
            {
                // Lines come newest first by Id. The unnamed-path numbering below depends on this
                // order.
                List<LineModel> lines = _context.LineModel.Where(item => item.PorjectID == pm.Id && item.isDeleted == false).OrderByDescending(item => item.Id).ToList();
                List<LineModel> surveyModel = lines.FindAll(item => item.LineType == LineType.WiFiSurveyLine);
                // Counter for default survey-path names, starting at the number of survey lines.
                var totalLInes = surveyModel.Count;
                lines.ForEach(lm =>
                {
                    // Each line gets its own query for its non-deleted points, so a project with n
                    // lines runs n extra queries.
                    lm.LinePoints = _context.LinePointsModel.Where(lpm => lpm.LineID == lm.Id && lpm.isDeleted == false).ToList();
                    if ((lm.LineType == LineType.WiFiSurveyLine) && string.IsNullOrEmpty(lm.LineName)) {
                        lm.LineName = "Survey Path #" + (totalLInes--).ToString();
                        lm.Update();
                    }
                });
                pm.Lines = lines;

                //Markers
                List<WifiMarkerModel> mlist = _context.WifiMarkerModel.Where(item => item.ProjectID == pm.Id && item.isDeleted == false).ToList();
                // Both marker kinds share one MarkerBase list: Wi-Fi markers first, then
                // speed-test markers.
                pm.Markers = new List<MarkerBase>();
                pm.Markers.AddRange(mlist);

                List<SpeedTestMarkerModel> slist = _context.SpeedTestMarkerModel.Where(item => item.ProjectID == pm.Id && item.isDeleted == false).ToList();
                pm.Markers.AddRange(slist);
            }
        }

        /// <summary>
        /// Works only on the lines already in pm.Lines without touching the database, so it is
        /// empty unless LoadProject or a caller has filled them.
        /// </summary>
        public List<LineModel> GetAllSurveyLines(ProjectModel pm)
        {
            List<LineModel> lines = pm.Lines.FindAll(item => item.LineType == LineType.WiFiSurveyLine).OrderByDescending(item => item.Id).ToList();
            return lines;

        }

        /// <summary>
        /// Removes all lines, line points and both marker kinds of the project from the current
        /// file, including rows already flagged as deleted. The points of each line are queued for
        /// removal before that line's Delete is called, and a single SaveChanges then commits the
        /// queued removals.
        /// </summary>
        public void ClearProjectData(ProjectModel pm)
        {
            if (string.IsNullOrEmpty(this.CurrentSurveyFilePath))
            {
                return;
            }
            logger.Debug("Clearing data for project: " + pm.ToString());
            using (var _context = new DBContext(this.CurrentSurveyFilePath, true))
            {
                List<LineModel> lines = _context.LineModel.Where(item => item.PorjectID == pm.Id).ToList();
                lines.ForEach(line => {
                    _context.LinePointsModel.RemoveRange(_context.LinePointsModel.Where(lpm => lpm.LineID == line.Id));
                    line.Delete();
                });
                _context.WifiMarkerModel.RemoveRange(_context.WifiMarkerModel.Where(item => item.ProjectID == pm.Id));
                _context.SpeedTestMarkerModel.RemoveRange(_context.SpeedTestMarkerModel.Where(item => item.ProjectID == pm.Id));
                _context.SaveChanges();
            }
        }

        /// <summary>
        /// Cleans a project file given by path, across every project in it. It removes flagged
        /// markers, then flagged points and Wi-Fi line points still in the Collecting state, then
        /// lines that are flagged or have no points left.
        /// </summary>
        public void RemoveDeletedMarkersFromDatabase(string projectDBFilePath)
        {
            if (string.IsNullOrEmpty(projectDBFilePath))
            {
                return;
            }
            using (var context = new DBContext(projectDBFilePath, true))
            {
                context.WifiMarkerModel.RemoveRange(context.WifiMarkerModel.Where(item => item.isDeleted == true));
                context.SpeedTestMarkerModel.RemoveRange(context.SpeedTestMarkerModel.Where(item => item.isDeleted == true));

                //Deleted points and points left in collecting state
                context.LinePointsModel.RemoveRange(context.LinePointsModel.Where(lpm => lpm.isDeleted == true || (lpm.PointState == MarkerState.Collecting && lpm.MarkerType == MarkerType.WiFiLinePoint)));

                //Cleanup all lines that have no related points
                context.SaveChanges();
                // The SaveChanges above commits the point removals first, so this query sees the
                // database without those points and can find the lines they emptied.
                context.LineModel.RemoveRange(context.LineModel.Where(item => item.isDeleted == true || context.LinePointsModel.Where(lpm => lpm.LineID == item.Id).ToList().Count == 0));
                context.SaveChanges();
            }
        }

        /// <summary>
        /// Clears the project's rows, then closes it by nulling the current file, so later queries
        /// return empty results. The file at pm.DBFilePath is deleted 5000 ms later on a
        /// continuation. The method returns without waiting for it, and a failed delete is only
        /// logged.
        /// </summary>
        public void DeleteProject(ProjectModel pm)
        {
            if (string.IsNullOrEmpty(this.CurrentSurveyFilePath))
            {
                return;
            }
            logger.Debug("Clearing project data before deleting the project: " + pm.ToString());
            ClearProjectData(pm);
            this.CurrentSurveyFilePath = null;
            Task.Delay(5000).ContinueWith(t => {
                try
                {
                    File.Delete(pm.DBFilePath);
                    logger.Debug("Deleted project file...");
                }
                catch (Exception ex)
                {
                    logger.Error("Unable to delete file - " + ex.ToString());
                }
            });
        }

        /// <summary>
        /// Builds heat-map input for the project: one (X, Y) location and one RSSI weight per
        /// matching scan record on visible Wi-Fi line points. Returns null when no project is open.
        /// pm.Lines must already be filled to tell which lines are hidden.
        /// </summary>
        public Tuple<double [,], double[]> GetAllWiFiPointsForHeatmap(ProjectModel pm, string by, Dictionary<string, string> criteria)
        {
            logger.Debug("getting data by: " + by + " for criteria: " + string.Join(Environment.NewLine, criteria));
            if (string.IsNullOrEmpty(CurrentSurveyFilePath))
            {
                return null;
            }

            double[,] xyLocations;
            double[] weights;
            using (var _context = new DBContext(CurrentSurveyFilePath, true))
            {
                // Only non-deleted points of type WiFiLinePoint are used. Other point types never
                // reach the heat map.
                List<LinePointsModel> lmlist = _context.LinePointsModel.Where(item => item.ProjectID == pm.Id && item.MarkerType == MarkerType.WiFiLinePoint && item.isDeleted == false).ToList();
                List<HeatMapDemoApp.HeatMap.EstimatedPoint> allPoints = new List<HeatMapDemoApp.HeatMap.EstimatedPoint>();

                // Hidden lines come from the in-memory pm.Lines, so a hide not yet reflected there
                // has no effect. A point whose line is not in this list counts as visible.
                List<LineModel> hiddenLines = (from item in pm.Lines where item.IsHidden select item).ToList();
                List<int> hlids = (from person in pm.Lines where person.IsHidden select person.Id).ToList();

                // by selects the filter. "ssid" needs criteria keys "ssid" and "query", and
                // "bssid" needs key "bssid"; a missing key throws KeyNotFoundException. Any other
                // value adds no points and yields empty arrays.
                switch (by)
                {
                    case "ssid":
                        string ssid = criteria["ssid"];
                        string query = criteria["query"];
                        lmlist.ForEach(point => {
                            LineModel lm = hiddenLines.Find(item => item.Id == point.LineID);
                            if (lm == null || lm.IsHidden == false)
                            {
                                // Every scan record returned for a point adds its own entry, so a
                                // spot scanned several times weighs more in the output.
                                point.LoadFilteredScannedData("query", ssid, query).ForEach(sd =>
                                {
                                    HeatMapDemoApp.HeatMap.EstimatedPoint ep = new HeatMapDemoApp.HeatMap.EstimatedPoint
                                    {
                                        X = point.X,
                                        Y = point.Y,
                                        RSSI = (double)sd.RSSI
                                    };
                                    allPoints.Add(ep);
                                });
                            }
                            else {
                                //This line is hidden
                                logger.Debug("This line is hidden: SSID...");
                            }
                        });
                        break;
                    case "bssid":
                        string bssid = criteria["bssid"];
                        lmlist.ForEach(point => {
                            LineModel lm = hiddenLines.Find(item => item.Id == point.LineID);
                            if (lm == null || lm.IsHidden == false)
                            {
                                point.LoadFilteredScannedData(by, bssid, null).ForEach(sd =>
                                {
                                    HeatMapDemoApp.HeatMap.EstimatedPoint ep = new HeatMapDemoApp.HeatMap.EstimatedPoint
                                    {
                                        X = point.X,
                                        Y = point.Y,
                                        RSSI = (double)sd.RSSI
                                    };
                                    allPoints.Add(ep);
                                });
                            }
                            else {
                                //This line is hidden
                                logger.Debug("This line is hidden: BSSID...");
                            }
                        });
                        break;
                }
                // Packs the collected points into parallel arrays. With 2 points that have 2
                // matching records each, the result is a 4x2 location array and a 4-element weight
                // array, where row i of the locations pairs with weights[i].
                int totalPointsForCriteria = allPoints.Count;
                xyLocations = new double[totalPointsForCriteria, 2];
                weights = new double[totalPointsForCriteria];
                int counter = 0;
                allPoints.ForEach(point =>
                {
                    xyLocations[counter, 0] = point.X;
                    xyLocations[counter, 1] = point.Y;
                    weights[counter] = point.RSSI;
                    counter++;
                });
                Tuple<double [,], double[]> ret = new Tuple<double [,], double[]>(xyLocations, weights);
                return ret;
            }
        }
        
        /// <summary>
        /// Returns the number of the next survey line: the count of the project's survey lines plus
        /// one, so 2 existing lines give 3. Rows flagged as deleted are counted too. Returns 0 when
        /// no project is open.
        /// </summary>
        public int GetAvailableSurveyLines(ProjectModel pm)
        {
            int availableSurveyLines = 0;
            if (string.IsNullOrEmpty(this.CurrentSurveyFilePath))
            {
                return availableSurveyLines;
            }
            using (var _context = new DBContext(this.CurrentSurveyFilePath, true))
            {
                List<LineModel> lines = _context.LineModel.Where(item => item.PorjectID == pm.Id && item.LineType == LineType.WiFiSurveyLine).ToList();
                availableSurveyLines = lines.Count;
            }
            return availableSurveyLines + 1;
        }

        /// <summary>
        /// Reads the first project from a file the user picked, with DBFilePath set to that path.
        /// Unlike the folder scan, no extension is checked. Returns null when the file is not
        /// SQLite, has no project row, or cannot be opened, and logs that last case rather than
        /// throwing.
        /// </summary>
        public ProjectModel LoadProjectFromFile(string path)
        {
            string projectFilePath = path;
            ProjectModel pr = null;

            if (!ImportSession.isSQLiteDatabase(projectFilePath))
            {
                logger.Error("Error in opening user selected file so ignoring the file -  " + projectFilePath);
                return pr;
            }

            // open the specific sqlite db for the project.
            try
            {
                using (var _context = new DBContext(projectFilePath, true))
                {
                    List<ProjectModel> _prlist = _context.ProjectModel.ToList();
                    if (_prlist.Count > 0)
                    {
                        ProjectModel pm = _prlist[0];
                        pm.DBFilePath = projectFilePath;
                        pr = pm;
                    }
                }
            }
            catch (Exception exception)
            {
                logger.Error("Error in opening survey file so ignoring the file -  " + projectFilePath);
            }
            return pr;
        }
    }
}
