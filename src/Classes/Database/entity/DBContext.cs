/*
 * Entity Framework 6 context over SQLite: SQLiteConfiguration registers the SQLite ADO.NET and EF6
 * providers, and each DBContext opens its own connection to one of three files: the main database,
 * the export-session database, or a caller-given path. Building the model registers
 * WFSDBInitializer, which creates missing tables, seeds and migrates the file, reading
 * ShouldUpdateDatabase to decide whether update steps run. Entities open a fresh context per
 * operation and dispose it afterwards.
 */
using log4net;
using SQLite.CodeFirst;
using System.Data.Entity;
using System.Data.SQLite;
using WiFiScanner.Classes.Database.entity.survey;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner.Classes.Database.entity
{
    /// <summary>
    /// EF6 picks up this DbConfiguration subclass from the context's assembly; both invariant names
    /// are registered so connections resolve to the SQLite EF6 services.
    /// </summary>
    public class SQLiteConfiguration : DbConfiguration
    {
        public SQLiteConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", System.Data.SQLite.EF6.SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (System.Data.Entity.Core.Common.DbProviderServices)System.Data.SQLite.EF6.SQLiteProviderFactory.Instance.GetService(typeof(System.Data.Entity.Core.Common.DbProviderServices)));
        }
    }
    public class DBContext : DbContext
    {

        private static readonly ILog logger = LogManager.GetLogger(typeof(DBContext));


        /// <summary>
        /// Read by WFSDBInitializer; stays true except when the path constructor is given migrateDB
        /// false.
        /// </summary>
        public bool ShouldUpdateDatabase { get; set; } = true;
        /// <summary>
        /// ForeignKeys turns on SQLite foreign-key enforcement for this connection, and the true
        /// argument hands the connection to the context so disposing the context closes it.
        /// </summary>
        public DBContext() : base(new SQLiteConnection()
        {
            ConnectionString = new SQLiteConnectionStringBuilder()
           { DataSource = CommonApplicationData.Instance.SQLiteDatabaseFilePath, ForeignKeys = true }.ConnectionString
        }, true)
        {
            Configure();
            Database.Log = WriteToLog4Net;
        }

        public DBContext(bool forExport) : base(new SQLiteConnection()
        {
            ConnectionString = new SQLiteConnectionStringBuilder()
            { DataSource = CommonApplicationData.Instance.SQLiteExportSessionDBFilePath, ForeignKeys = true }.ConnectionString
        }, true)
        {
            Configure();
            Database.Log = WriteToLog4Net;
        }

        /// <summary>
        /// Opens the file at dbpath, as the survey entities do; migrateDB false makes the
        /// initializer stamp the latest version instead of seeding or running update steps.
        /// </summary>
        public DBContext(string dbpath, bool migrateDB=true) : base(new SQLiteConnection()
        {
            
            ConnectionString = new SQLiteConnectionStringBuilder()
            { DataSource = dbpath, ForeignKeys = true }.ConnectionString
        }, true)
        {
            ShouldUpdateDatabase = migrateDB;
            Configure();
            Database.Log = WriteToLog4Net;
        }

        private void WriteToLog4Net(string log)
        {
        }
        private void Configure()
        {
            this.Configuration.ProxyCreationEnabled = true;
            this.Configuration.LazyLoadingEnabled = true;
        }

        /// <summary>
        /// EF6 builds the model once per context type, so the initializer is registered on first
        /// use and then serves every file any DBContext opens.
        /// </summary>
        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            var sqliteConnectionInitialise = new WFSDBInitializer(modelBuilder);
            System.Data.Entity.Database.SetInitializer(sqliteConnectionInitialise);
        }

        public DbSet<APInfoModel> APInfoModel { get; set; }

        public DbSet<ProjectModel> ProjectModel { get; set; }
        public DbSet<LineModel> LineModel { get; set; }
        public DbSet<LinePointsModel> LinePointsModel { get; set; }
        public DbSet<MCSIndexModel> MCSIndexModel { get; set; }
        public DbSet<WiFiSurveyPointScanData> WiFiSurveyPointScanData { get; set; }
        public DbSet<WifiMarkerModel> WifiMarkerModel { get; set; }
        public DbSet<SpeedTestMarkerModel> SpeedTestMarkerModel { get; set; }
        public DbSet<WiFiScanDataModel> WiFiScanDataModel { get; set; }
        public DbSet<SpeedTestDataModel> SpeedTestDataModel { get; set; }
        public DbSet<UserSettingsModel> UserSettingsModel { get; set; }
        public DbSet<PingResultsModel> PingResultsModel { get; set; }
        public DbSet<BSSIDNoteModel> BSSIDNoteModel { get; set; }

    }
}
