/*
 * Where the program keeps its files: one folder under the common application data folder, holding
 * the settings database, the SQLite databases and the survey projects folder. The folders are
 * created on first use. The tests name another folder for them through TestDataFolderPath.
 */
using System;
using System.IO;
using log4net;

namespace WiFiScanner.Classes.Utils
{
    /// <summary>
    /// Paths of the program's data files, created once and shared.
    /// </summary>
    public class CommonApplicationData
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(CommonApplicationData));

        private static CommonApplicationData instance;

        /// <summary>
        /// The data folder the tests use, set before first use; null in the program.
        /// </summary>
        internal static string TestDataFolderPath;

        /// <summary>
        /// The shared instance; its folders exist once it is returned.
        /// </summary>
        public static CommonApplicationData Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new CommonApplicationData();
                }
                return instance;
            }
        }

        private CommonApplicationData()
        {
            ApplicationFolderPath = TestDataFolderPath;
            if (string.IsNullOrEmpty(ApplicationFolderPath))
            {
                ApplicationFolderPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "WiFiScanner");
            }
            SurveyProjectsFolderPath = Path.Combine(ApplicationFolderPath, "SurveyProjects");
            try
            {
                Directory.CreateDirectory(ApplicationFolderPath);
                Directory.CreateDirectory(SurveyProjectsFolderPath);
            }
            catch (Exception e)
            {
                logger.Error("CommonApplicationData: can't create the application folders", e);
            }
        }

        /// <summary>
        /// The program's own data folder.
        /// </summary>
        public string ApplicationFolderPath { get; }

        /// <summary>
        /// The settings database (Jet), a copy of the wfsdb resource or made new when it is empty.
        /// </summary>
        public string DatabaseFilePath => Path.Combine(ApplicationFolderPath, "wfsdb.mdb");

        /// <summary>
        /// The main SQLite database.
        /// </summary>
        public string SQLiteDatabaseFilePath => Path.Combine(ApplicationFolderPath, "wfsdb.sqlite");

        /// <summary>
        /// The SQLite database a session is written to before it is saved as a session file.
        /// </summary>
        public string SQLiteExportSessionDBFilePath => Path.Combine(ApplicationFolderPath, "export-session.sqlite");

        /// <summary>
        /// Folder of the survey projects (*.wifi-survey files).
        /// </summary>
        public string SurveyProjectsFolderPath { get; }
    }
}
