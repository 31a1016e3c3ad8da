/*
 * Stores scan results, speed tests, user settings, custom filters and SSH devices in an OLE DB Jet
 * database, and brings older files up to the current schema. DBUpdater reads the stored schema
 * version from usersettings through a DBUtils that borrows its connection, runs each numbered
 * statement above that version, then writes the latest version back. DBUtils wraps one connection
 * per instance: callers create one, call its read or write methods, and close it with
 * PerformCleanup, while the static filter helpers do this themselves. The network and speed test
 * list readers log and rethrow; the other data methods log failures and return.
 */
using log4net;
using System;
using System.Collections.Generic;
using System.Data.OleDb;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using WiFiScanner.Classes.Database;
using WiFiScanner.Classes.models;
using WiFiScanner.Classes.SSH;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner.Classes.Database
{
    /// <summary>
    /// Upgrades the database schema and default settings in numbered steps, using its own
    /// connection that StartDBMigration opens and closes.
    /// </summary>
    class DBUpdater
    {
        private static readonly ILog logger = log4net.LogManager.GetLogger(typeof(DBUpdater));
        /// <summary>
        /// Created on the first read of Instance and returned by every later read.
        /// </summary>
        private static DBUpdater _shared;
        private OleDbConnection myConnection = null;
        /// <summary>
        /// Must be raised with every new entry in DBUpdateSQLs: a database already stored at this
        /// version returns early and gets no further step.
        /// </summary>
        private static int LATEST_DB_VERSION = 24;
        /// <summary>
        /// Lazily created single instance; the private constructor fills the statement table once
        /// for it.
        /// </summary>
        public static DBUpdater Instance
        {
            get
            {
                if (_shared == null)
                {
                    _shared = new DBUpdater();
                }
                return _shared;
            }
        }


        /// <summary>
        /// Maps a schema version to the one statement that brings a database from the previous
        /// version to that one; versions 1 to 5 have no entry, so migration starts after 5.
        /// </summary>
        Dictionary<int, string> DBUpdateSQLs = new Dictionary<int, string>();

        /// <summary>
        /// Registers statements 6 to 24. Most insert a default usersettings row, usually a column_
        /// flag; the rest create or alter ssh_devices or add the property_value1 memo column to
        /// usersettings.
        /// </summary>
        private DBUpdater()
        {
            DBUpdateSQLs.Add(6, "insert into usersettings (property,property_value) values(\"column_speed_upload\",\"True\")");
            DBUpdateSQLs.Add(7, "insert into usersettings (property,property_value) values(\"column_speed_delay\",\"True\")");
            DBUpdateSQLs.Add(8, "insert into usersettings (property,property_value) values(\"column_speed_ssid\",\"True\")");
            DBUpdateSQLs.Add(9, "insert into usersettings (property,property_value) values(\"column_speed_time\",\"True\")");
            DBUpdateSQLs.Add(10, "insert into usersettings (property,property_value) values(\"column_speed_avgdlspeed\",\"True\")");
            DBUpdateSQLs.Add(11, "insert into usersettings (property,property_value) values(\"column_speed_avgulspeed\",\"True\")");
            DBUpdateSQLs.Add(12, "insert into usersettings (property,property_value) values(\"column_speed_download\",\"True\")");
            DBUpdateSQLs.Add(13, "create table ssh_devices (id Identity(1,1),name MEMO,details MEMO, host MEMO, port INTEGER, username MEMO, pwd MEMO,interface_name text(50))");
            DBUpdateSQLs.Add(14, "alter table ssh_devices add column interface_name char");
            DBUpdateSQLs.Add(15, "insert into usersettings (property,property_value) values(\"column_mfp\",\"False\")");
            // Adds the memo column that the isMemoColumn paths of InsertUserSettings,
            // UpdateUserSettings and GetUserSettings read and write.
            DBUpdateSQLs.Add(16, "alter table usersettings add column property_value1 memo");
            DBUpdateSQLs.Add(17, "insert into usersettings (property,property_value) values(\"ASK_FOR_SAVE_SESSION_DATA\",\"True\")");
            DBUpdateSQLs.Add(18, "insert into usersettings (property,property_value) values(\"column_speed_apname\",\"True\")");
            DBUpdateSQLs.Add(19, "alter table ssh_devices add column ssh_private_key MEMO");
            DBUpdateSQLs.Add(20, "alter table ssh_devices add column have_private_key bit default false");
            DBUpdateSQLs.Add(21, "insert into usersettings (property,property_value) values(\"column_mcsindex\",\"True\")");
            DBUpdateSQLs.Add(22, "insert into usersettings (property,property_value) values(\"column_tpc\",\"True\")");
            DBUpdateSQLs.Add(23, "insert into usersettings (property,property_value) values(\"column_apuptime\",\"True\")");
            DBUpdateSQLs.Add(24, "insert into usersettings (property,property_value) values(\"column_wifi_generation\",\"True\")");
        }

        /// <summary>
        /// Opens the updater's own connection to the application database file; StartDBMigration
        /// closes it in its finally block.
        /// </summary>
        private void InitDBConnection()
        {
            string myConString = "Provider=Microsoft.Jet.OLEDB.4.0;Data Source="
                             + CommonApplicationData.Instance.DatabaseFilePath
                             + ";Jet OLEDB:Database Password=Password;";

            myConnection = new OleDbConnection(myConString);
            myConnection.Open();
        }

        /// <summary>
        /// Database Update process for releases.
        ///
        /// </summary>

        public void StartDBMigration()
        {
            logger.Debug("Starting database migration, DB Path: "+CommonApplicationData.Instance.DatabaseFilePath);
            // Called before the try block, so a failure to open the file reaches the caller
            // instead of being logged here.
            this.InitDBConnection();
            // This DBUtils borrows the open connection rather than opening its own, so the
            // settings reads and writes below share the migration's connection.
            DBUtils utils = new DBUtils(myConnection);
            try
            {
                // Yields null when no DB_VERSION row exists and an empty string when the row's
                // value is null, so both cases count as a fresh install.
                String db_version = utils.GetUserSettings(WFSConstant.DB_VERSION);
                if (String.IsNullOrEmpty(db_version))
                {
                    logger.Debug("It's a fresh install so all queries will be executed...");
                    // Treating the database as version 5 makes the loop run every registered
                    // statement, from 6 upward.
                    db_version = "5";
                }
                // A non-numeric stored value throws here and is logged by the outer catch, leaving
                // the schema and the stored version unchanged.
                int db_version_int = Convert.ToInt32(db_version);
                // Only an exact match skips the work; a stored value above the latest skips the
                // loop but is still rewritten to the latest value below.
                if (db_version_int == LATEST_DB_VERSION)
                {
                    logger.Debug("No database migration needed as Database is up to date at version: "+db_version_int);
                    return;
                }
                logger.Info("Database migration needed, DB version is: " + db_version_int + " and latest DB version is: "+LATEST_DB_VERSION);

                int version = db_version_int;
                // Increments before the lookup so the stored version itself is not rerun; for a
                // stored version of 20 the statements for 21, 22, 23 and 24 run in that order.
                while (version <= LATEST_DB_VERSION)
                {
                    version++;
                    string sql = "";
                    try
                    {
                        // Indexing the dictionary throws for a version with no entry; that, like a
                        // failing statement, lands in the catch below and the loop moves on.
                        sql = DBUpdateSQLs[version];
                        if (!String.IsNullOrEmpty(sql))
                        {
                            OleDbCommand cmd = new OleDbCommand(sql, myConnection);
                            cmd.ExecuteNonQuery();
                            try
                            {
                                cmd.Dispose();
                            }
                            catch
                            {
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        // A failed step is logged and skipped; later steps still run, and the
                        // version written afterwards does not record the failure, so that step is
                        // not retried on a later call.
                        logger.Error("Failed to execute update : " + ex.Message);
                    }
                }

                // Records the latest version even when some steps failed. UpdateUserSettings
                // returns the number of rows changed, or -1 when the command throws.
                int updateResult = utils.UpdateUserSettings(WFSConstant.DB_VERSION, LATEST_DB_VERSION.ToString() ?? "");
                // Zero rows means no DB_VERSION row exists yet, so one is inserted; a -1 from a
                // failed update inserts nothing.
                if (updateResult == 0)
                {
                    utils.InsertUserSettings(WFSConstant.DB_VERSION, LATEST_DB_VERSION.ToString() ?? "");
                }
            }catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                // Closes the updater's connection on every path, including the early return when
                // no migration is needed.
                if (myConnection != null)
                {
                    myConnection.Close();
                }
                logger.Debug("Finished database migration...");
            }
        }
    }

    /// <summary>
    /// Runs the application's queries against one OLE DB Jet connection. The first two constructors
    /// open a connection that this instance owns; the third borrows one. PerformCleanup closes
    /// whichever connection it holds, so a borrowing caller must not call it while the owner still
    /// needs the connection.
    /// </summary>
    public class DBUtils
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(DBUtils));

        /// <summary>
        /// Connection string built by the opening constructors; the borrowing constructor leaves it
        /// null.
        /// </summary>
        private string DBDriver;

        /// <summary>
        /// Every query method runs its commands on this connection and none reopens it, so calls
        /// after PerformCleanup cannot reach the database.
        /// </summary>
        private OleDbConnection myConnection;

        private OleDbDataReader DBReader;

        /// <summary>
        /// The tables of a new database, with every column that this class writes or reads.
        /// </summary>
        private static readonly string[] CreateTableSQLs =
        {
            "create table usersettings (property text(255), property_value text(255), property_value1 MEMO)",
            "create table test_scan_info (ssid text(255), bssid text(255), rssi INTEGER, channel INTEGER, channel_width text(255), channel_offset text(255), channel_band DOUBLE, created_date DATETIME, last_seen DATETIME, time_in_milisec DOUBLE, radio text(255), encryption text(255), authentication text(255), oui text(255), iedata MEMO, ibss text(255), network_type text(255), tag text(255), number_of_streams text(255), maxdatarates text(255), CC text(255), connected bit default false, wps text(255), devicename text(255), protectionMode text(255), channelUtilization text(255), r80211r text(255))",
            "create table speed_test_results (ssid text(255), bssid text(255), channel INTEGER, rssi INTEGER, server text(255), created_date DATETIME, download_speed DOUBLE, upload_speed DOUBLE, con_delay DOUBLE)",
            "create table ssh_devices (id Identity(1,1) primary key, name MEMO, details MEMO, host MEMO, port INTEGER, username MEMO, pwd MEMO, interface_name text(50), ssh_private_key MEMO, have_private_key bit default false)"
        };

        /// <summary>
        /// Writes a new database to the path: the bundled template when it holds one, else an
        /// empty Jet database made with ADOX and the tables above. Without ADOX (Mono) it logs and
        /// returns.
        /// </summary>
        public static void CreateDatabaseFile(string path)
        {
            // A non-empty embedded template is written as-is and ends the method; the ADOX path
            // below runs only when the resource is null or empty. This write is outside the try,
            // so an I/O error here reaches the caller.
            byte[] template = WiFiScanner.Properties.Resources.wfsdb;
            if (template != null && template.Length > 0)
            {
                File.WriteAllBytes(path, template);
                return;
            }
            string connectionString = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={path};Jet OLEDB:Database Password=Password;";
            try
            {
                // Looks the COM class up by ProgID; null means it is not registered, and the
                // method logs and stops, leaving any existing file at the path untouched.
                Type catalogType = Type.GetTypeFromProgID("ADOX.Catalog");
                if (catalogType == null)
                {
                    logger.Error("ADOX is not available, can't create the database: " + path);
                    return;
                }
                // ADOX creates a new file only, so an earlier file at the path is replaced.
                File.Delete(path);
                // Created through late binding, so the Create and ActiveConnection calls below
                // resolve at run time.
                dynamic catalog = Activator.CreateInstance(catalogType);
                try
                {
                    // Creates the empty database file at the path named in the connection string.
                    catalog.Create(connectionString);
                    // Closes the catalog's connection before the file is opened again below.
                    catalog.ActiveConnection.Close();
                }
                finally
                {
                    // Releases the COM reference even when Create throws; the exception then goes
                    // to the outer catch.
                    Marshal.ReleaseComObject(catalog);
                }
                using (OleDbConnection connection = new OleDbConnection(connectionString))
                {
                    connection.Open();
                    // Creates the tables in array order; a failing statement stops the rest and is
                    // logged, leaving a file with only the earlier tables.
                    foreach (string sql in CreateTableSQLs)
                    {
                        using (OleDbCommand cmd = new OleDbCommand(sql, connection))
                        {
                            cmd.ExecuteNonQuery();
                        }
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error("Unable to create the database: " + path, e);
            }
        }

        /// <summary>
        /// Opens a connection to the application's own database file at construction; a failure to
        /// open propagates to the caller.
        /// </summary>
        public DBUtils()
        {
            var dbPath = CommonApplicationData.Instance.DatabaseFilePath;

            this.DBDriver = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={dbPath};Jet OLEDB:Database Password=Password;";

            this.myConnection = new OleDbConnection(this.DBDriver);

            this.myConnection.Open();
        }

        /// <summary>
        /// Same as the parameterless constructor but against the given file path, which goes into
        /// the connection string unchanged.
        /// </summary>
        public DBUtils(string DBPath)
        {
            this.DBDriver = $"Provider=Microsoft.Jet.OLEDB.4.0;Data Source={DBPath};Jet OLEDB:Database Password=Password;";

            this.myConnection = new OleDbConnection(this.DBDriver);

            this.myConnection.Open();
        }

        /// <summary>
        /// Borrows an already open connection without opening it or building a connection string;
        /// the caller decides when it closes.
        /// </summary>
        public DBUtils(OleDbConnection connection)
        {
            this.myConnection = connection;
        }

        /// <summary>
        /// Closes the connection held by this instance and logs any error instead of throwing.
        /// </summary>
        public void PerformCleanup()
        {
            try
            {
                if (DBReader != null)
                {
                    this.DBReader.Close();
                }
                if (this.myConnection != null)
                    this.myConnection.Close();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }


        /// <summary>
        /// Inserts one scan row; only the eighteen listed columns are written, so
        /// number_of_streams, maxdatarates, CC, connected, wps and the other remaining
        /// test_scan_info columns stay null or take their defaults. Errors are logged and the row
        /// is skipped.
        /// </summary>
        public void SaveNetworkInfo(WirelessAPInfo APInfo)
        {
            try
            {
                // OLE DB binds parameters by position, not by name, so the Parameters.Add calls
                // below must stay in the same order as these placeholders.
                string sql = "insert into test_scan_info(ssid,bssid,rssi,channel,channel_width,channel_offset,channel_band,created_date,last_seen,time_in_milisec,radio,encryption,authentication,oui,iedata,ibss,network_type,tag) values (@1,@2,@3,@4,@5,@6,@7,@createdDate,@lastSeen,@10,@11,@12,@13,@14,@15,@16,@17,@18)";


                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);

                OleDbParameter prm;

                prm = new OleDbParameter("@1", OleDbType.VarChar);
                prm.Value = APInfo.SSID;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@2", OleDbType.VarChar);
                prm.Value = APInfo.BSSID;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@3", OleDbType.Integer);
                prm.Value = APInfo.RSSI;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@4", OleDbType.Integer);
                prm.Value = APInfo.Channel;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@5", OleDbType.VarChar);
                prm.Value = APInfo.ChannelWidth;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@6", OleDbType.VarChar);
                prm.Value = APInfo.ChannelOffset;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@7", OleDbType.VarChar);
                prm.Value = APInfo.ChannelBand;
                comm.Parameters.Add(prm);

                // TimeInMillis counts milliseconds from the epoch on the next line; e.g. 90,000 ms
                // becomes 1 minute 30 seconds after midnight of that day.
                TimeSpan time = TimeSpan.FromMilliseconds(APInfo.TimeInMillis); // Convert back to ticks representing the date/time

                DateTime epoch = new DateTime(1970, 1, 1) + time;


                // The same computed moment fills both created_date and last_seen.
                prm = new OleDbParameter("@createdDate", OleDbType.Date);
                prm.Value = epoch;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@lastSeen", OleDbType.Date);
                prm.Value = epoch;
                comm.Parameters.Add(prm);

                // The raw millisecond count is stored as well; GetNetworks reads it back into
                // TimeInMillis.
                prm = new OleDbParameter("@10", OleDbType.Double);
                prm.Value = APInfo.TimeInMillis;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@11", OleDbType.VarChar);
                prm.Value = APInfo.Radio;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@12", OleDbType.VarChar);
                prm.Value = APInfo.Encryption;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@13", OleDbType.VarChar);
                prm.Value = APInfo.Authentication;
                comm.Parameters.Add(prm);

                prm = new OleDbParameter("@14", OleDbType.VarChar);
                prm.Value = APInfo.VendorOUI;
                comm.Parameters.Add(prm);

                String hexStr = "";
                prm = new OleDbParameter("@15", OleDbType.VarWChar);
                if (APInfo.rawIEData != null)
                {
                    // BitConverter renders bytes as dash-separated hex pairs, e.g. {0x0A, 0x1B}
                    // gives "0A-1B", which becomes "0A1B" once the dashes are removed; GetNetworks
                    // turns that text back into bytes with HexConverter.
                    hexStr = BitConverter.ToString(APInfo.rawIEData);
                    if (hexStr != null)
                    {
                        hexStr = hexStr.Replace("-", "");
                        hexStr = hexStr.Replace(" ", "");
                    }
                }
                else
                {
                    // Without raw bytes the stored hex text is used with its spaces stripped; a
                    // null or empty ieData writes an empty string.
                    hexStr = String.IsNullOrEmpty(APInfo.ieData) ? "" : APInfo.ieData.Replace(" ", "");
                }
                prm.Value = hexStr;
                comm.Parameters.Add(prm);

                // These three are added under names without the @ prefix; binding is positional,
                // so they still fill @16, @17 and @18 in that order.
                comm.Parameters.Add("16", OleDbType.VarChar).Value = APInfo.IBSS;

                comm.Parameters.Add("17", OleDbType.VarChar).Value = APInfo.NetworkType;

                comm.Parameters.Add("18", OleDbType.VarChar).Value = APInfo.Tag;

                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }




        /// <summary>
        /// Inserts one speed test row with nine parameters bound in placeholder order; errors are
        /// logged and nothing is inserted.
        /// </summary>
        public void SaveSpeedTestResult(SpeedTestResultData result)
        {
            try
            {
                string sql = "insert into speed_test_results (ssid,bssid,channel,rssi,server,created_date,download_speed,upload_speed,con_delay) values (@1,@2,@3,@4,@5,@6,@7,@8,@9)";

                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);

                comm.Parameters.Add("1", OleDbType.VarChar).Value = result.SSID;
                comm.Parameters.Add("2", OleDbType.VarChar).Value = result.BSSID;
                comm.Parameters.Add("3", OleDbType.Integer).Value = result.Channel;
                comm.Parameters.Add("4", OleDbType.Integer).Value = result.RSSI;
                comm.Parameters.Add("5", OleDbType.VarChar).Value = result.Server;
                comm.Parameters.Add("6", OleDbType.Date).Value = result.CreatedDate;
                comm.Parameters.Add("7", OleDbType.Double).Value = result.DownloadSpeed;
                comm.Parameters.Add("8", OleDbType.Double).Value = result.UploadSpeed;
                comm.Parameters.Add("9", OleDbType.Double).Value = result.ConDelay;
                comm.ExecuteNonQuery();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }
        /// <summary>
        /// Loads every stored scan row into a WirelessAPInfo, rebuilding rawIEData from the stored
        /// hex text. An error that escapes the per-row conversions is logged and rethrown, so a
        /// caller gets either the full list or an exception.
        /// </summary>
        public List<WirelessAPInfo> GetNetworks()
        {
            List<WirelessAPInfo> result = new List<WirelessAPInfo>();
            string sql = "select * from test_scan_info";

            OleDbDataReader reader = null;

            try
            {
                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);
                reader = comm.ExecuteReader();
                while (reader.Read())
                {
                    WirelessAPInfo model = new WirelessAPInfo();
                    model.BSSID = reader["bssid"].ToString();
                    model.SSID = reader["ssid"].ToString();
                    model.Channel = reader["channel"].ToString();
                    model.ChannelOffset = reader["channel_offset"].ToString();
                    model.ChannelWidth = reader["channel_width"].ToString();
                    model.Radio = reader["radio"].ToString();
                    model.RSSI = reader["rssi"].ToString();
                    model.Authentication = reader["authentication"].ToString();
                    model.IBSS = reader["ibss"].ToString();
                    model.NumberOfStreams = reader["number_of_streams"].ToString();
                    model.MaxDataRate = reader["maxdatarates"].ToString();
                    // Holds the hex text written by SaveNetworkInfo, e.g. "0A1B".
                    model.ieData = reader["iedata"].ToString();
                    try
                    {
                        // Sets an ASCII encoding of the text first; if the hex conversion below
                        // throws, this value is what rawIEData keeps.
                        model.rawIEData = System.Text.Encoding.ASCII.GetBytes(model.ieData);
                    }
                    catch (Exception)
                    {
                        //Eat exception
                    }
                    model.CountryCode = reader["CC"].ToString();
                    // Unlike the string fields, these Convert calls throw on a null column, and
                    // that ends the whole load through the outer catch.
                    model.IsConnected = Convert.ToBoolean(reader["connected"]);
                    model.VendorOUI = reader["oui"].ToString();
                    model.ChannelBand = Convert.ToDouble(reader["channel_band"]);
                    model.WPS = reader["wps"].ToString();
                    model.DeviceName = reader["devicename"].ToString();
                    model.ProtectionMode = reader["protectionMode"].ToString();
                    model.ChannelUtilization = reader["channelUtilization"].ToString();
                    model.R80211r = reader["r80211r"].ToString();
                    // Stored as a double and converted back to a whole millisecond count; any
                    // fraction is dropped.
                    model.TimeInMillis = (long)Convert.ToDouble(reader["time_in_milisec"]);
                    model.LastSeen = reader["last_seen"].ToString();
                    try
                    {
                        if (!String.IsNullOrEmpty(model.ieData))
                        {
                            // Replaces the ASCII bytes with the bytes decoded from the hex text; a
                            // decode failure is logged and the row is still added.
                            model.rawIEData = HexConverter.ToByteArray(model.ieData);
                        }
                    }
                    catch (Exception e)
                    {
                        logger.Error(e);
                    }

                    result.Add(model);
                }
                reader.Close();
            }
            catch (Exception e)
            {
                logger.Error(e);
                // Rethrows after logging; the finally block still closes the reader.
                throw e;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Loads every speed test row; like GetNetworks it logs and rethrows on failure, after
        /// closing the reader.
        /// </summary>
        public List<SpeedTestResultData> GetSpeedTestResults()
        {
            List<SpeedTestResultData> result = new List<SpeedTestResultData>();
            string sql = "select * from speed_test_results";

            OleDbDataReader reader = null;

            try
            {
                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);
                reader = comm.ExecuteReader();
                while (reader.Read())
                {
                    SpeedTestResultData model = new SpeedTestResultData();
                    model.BSSID = reader["bssid"].ToString();
                    model.SSID = reader["ssid"].ToString();
                    model.Channel = reader["channel"].ToString();
                    model.RSSI = reader["rssi"].ToString();
                    model.Server = reader["server"].ToString();
                    model.CreatedDate = Convert.ToDateTime(reader["created_date"]);
                    // Display text uses a 24-hour time followed by the full month name, day and
                    // four-digit year.
                    model.Time = model.CreatedDate.ToString("HH:mm:ss MMMM dd, yyyy");
                    model.DownloadSpeed = Convert.ToDouble(reader["download_speed"]);
                    model.UploadSpeed = Convert.ToDouble(reader["upload_speed"]);
                    // The column is a double but the model keeps a float, so precision beyond
                    // float is lost.
                    model.ConDelay = (float)Convert.ToDouble(reader["con_delay"]);
                    result.Add(model);
                }
                reader.Close();
            }
            catch (Exception e)
            {
                logger.Error(e);
                throw e;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return result;
        }

        /// <summary>
        /// Rebuilds custom filters from paired usersettings rows: a CUSTOM_FILTER_NAME_ row creates
        /// the filter and the matching CUSTOM_FILTER_TEXT_ row fills in its text. Results are keyed
        /// by the name property, so each filter appears once; errors are logged and whatever was
        /// built so far is returned.
        /// </summary>
        public List<CustomFilter> GetAllCustomerFilters()
        {
            var customFiltersDict = new Dictionary<string, CustomFilter>();

            OleDbDataReader reader = null;

            try
            {
                // Ascending order puts every CUSTOM_FILTER_NAME_ row before the
                // CUSTOM_FILTER_TEXT_ rows, because N sorts before T, so a name's filter already
                // exists when its text row is read.
                string sql = "select * from usersettings where property like 'CUSTOM_FILTER_%' order by property asc";

                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);

                reader = comm.ExecuteReader();

                while (reader.Read())
                {
                   

                    string propName = Convert.ToString(reader["property"]);
                    string propValue = Convert.ToString(reader["property_value"]);

                    // Rows with an empty name or value are logged and skipped, so a filter whose
                    // text row is empty keeps a null FilterText.
                    if (!String.IsNullOrEmpty(propValue) && !String.IsNullOrEmpty(propName))
                    {

                        CustomFilter filter = null;
                        if (propName.StartsWith("CUSTOM_FILTER_NAME"))
                        {
                            //Its a custom filter name
                            filter = new CustomFilter();
                            filter.ID = 1; // If it's 1 then it's an existing filter good to update
                            filter.FilterName = propValue;
                            filter.FilterNamePropertyName = propName;
                            customFiltersDict[propName] = filter;
                        }
                        else
                        {
                            // Maps a text property to its name property, e.g. CUSTOM_FILTER_TEXT_2
                            // to CUSTOM_FILTER_NAME_2; the suffix after the prefix pairs the two
                            // rows.
                            String namePropName = propName.Replace("_TEXT_", "_NAME_");
                            if (customFiltersDict.ContainsKey(namePropName))
                            {
                                filter = customFiltersDict[namePropName];
                                filter.FilterText = propValue;
                                filter.FilterTextPropertyName = propName;
                            }
                            else
                            {
                                // A text row whose name row is missing or was skipped is logged
                                // and dropped.
                                logger.Error("Strange can't find filter object for "+namePropName+" text key as: "+ propName);
                            }
                        }

                    }
                    else
                    {
                        logger.Error("Custom filter name is missing so ignoring this property:  "+ propName);
                    }
                }
                reader.Close();
            }
            catch (Exception e)
            {
                logger.Error(e);;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            logger.Debug("*********** Loaded total "+customFiltersDict.Count+" filters ***************");
            // A name row with no text row still yields a filter, with FilterText left null.
            return customFiltersDict.Values.ToList();
        }

        /// <summary>
        /// Opens its own connection, removes both rows of the filter and closes the connection;
        /// DeleteUserSetting logs its own errors, so one failed delete does not stop the other.
        /// </summary>
        public static void DeleteCustomFilter(CustomFilter filterToDelete)
        {
            var util = new DBUtils();
            try
            {
                util.DeleteUserSetting(filterToDelete.FilterNamePropertyName);
                util.DeleteUserSetting(filterToDelete.FilterTextPropertyName);
            }catch(Exception e)
            {
                logger.Error(e);
            }finally
            {
                util.PerformCleanup();
            }
        }

        /// <summary>
        /// Opens its own connection; an ID of 0 marks a filter never saved, so both rows are
        /// inserted, while any other ID updates the existing rows in place.
        /// </summary>
        public static void SaveOrUpdateCustomFilter(CustomFilter filterToSave)
        {
            var util = new DBUtils();

            try
            {
                if (filterToSave.ID == 0)
                {
                    //New Filter to insert
                    util.InsertUserSettings(filterToSave.FilterNamePropertyName, filterToSave.FilterName);
                    util.InsertUserSettings(filterToSave.FilterTextPropertyName, filterToSave.FilterText);
                    // A second save of the same object then updates instead of inserting duplicate
                    // rows.
                    filterToSave.ID = 1;
                }
                else
                {
                    //Existing filter update
                    util.UpdateUserSettings(filterToSave.FilterNamePropertyName, filterToSave.FilterName);
                    // Update results are not checked, so a row missing from the table is not
                    // recreated here.
                    util.UpdateUserSettings(filterToSave.FilterTextPropertyName, filterToSave.FilterText);
                }
            }
            catch(Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                util.PerformCleanup();
            }
        }

        /// <summary>
        /// Returns each matching property name with an on or off flag. Every column_speed_ row also
        /// matches the wider column_% pattern, so the default call includes the speed test columns
        /// too.
        /// </summary>
        public Dictionary<string, bool> GetColumnSettings(bool isForSpeedTest = false)
        {
            Dictionary<string, bool> columnSettings = new Dictionary<string, bool>();
            string sql = "select * from usersettings where property like 'column_%'";

            if (isForSpeedTest)
            {
                sql = "select * from usersettings where property like 'column_speed_%'";
            }
            OleDbDataReader reader = null;
            try
            {
                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);

                reader = comm.ExecuteReader();
                while (reader.Read())
                {
                    // A value counts as on unless it is null, empty, "0" or "false" in any case,
                    // e.g. "True" and "yes" are on and "FALSE" is off; SaveColumnSettings writes
                    // "True" or "False".
                    bool enabled = (!String.IsNullOrEmpty(reader["property_value"]?.ToString() ?? "")
                                        && !"0".Equals(reader["property_value"])
                                        &&
                                        !"false".Equals(reader["property_value"]?.ToString() ?? "",
                                            StringComparison.OrdinalIgnoreCase));
                    string column = reader["property"].ToString();
                    // When a property occurs on several rows, the first row read decides its flag.
                    if (!columnSettings.ContainsKey(column))
                    {
                        columnSettings.Add(column, enabled);
                    }
                }
                reader.Close();
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            return columnSettings;
        }

        /// <summary>
        /// Writes each flag as "True" or "False", updating the existing row or inserting one when
        /// none matched; an error stops the remaining entries and is logged.
        /// </summary>
        public void SaveColumnSettings(Dictionary<string, bool> settings)
        {
            string sql = "update usersettings set property_value=@value where property=@name";

            try
            {
                foreach (KeyValuePair<string, bool> entry in settings)
                {
                    OleDbCommand comm = new OleDbCommand(sql, this.myConnection);

                    comm.Parameters.Add("value", OleDbType.VarChar).Value = entry.Value.ToString();
                    comm.Parameters.Add("name", OleDbType.VarChar).Value = entry.Key;

                    // The value is added before the name to match the placeholder order, because
                    // binding is positional; zero rows changed means the property is not stored
                    // yet.
                    int result = comm.ExecuteNonQuery();
                    if (result == 0)
                    {
                        //It's new setting so let's insert it
                        string insertSql = "insert into usersettings (property,property_value) values(@name, @pvalue)";
                        comm = new OleDbCommand(insertSql, this.myConnection);
                        comm.Parameters.Add("name", OleDbType.VarChar).Value = entry.Key;
                        comm.Parameters.Add("pvalue", OleDbType.VarChar).Value = entry.Value.ToString();
                        comm.ExecuteNonQuery();
                    }
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Deletes every row with this property name; a missing property deletes nothing and is not
        /// an error.
        /// </summary>
        public void DeleteUserSetting(string property)
        {
            string sql = "delete from usersettings where property=@property";

            OleDbCommand comm = new OleDbCommand(sql, this.myConnection);
            try
            {
                comm.Parameters.Add("property", OleDbType.VarChar).Value = (property);

                comm.ExecuteNonQuery();
            }catch(Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Adds a row without checking for an existing one, so two calls for the same property
        /// store two rows, and GetUserSettings then returns whichever it reads first.
        /// </summary>
        public void InsertUserSettings(string property, string value, bool isMemoColumn=false)
        {
            try
            {
                string sql = "insert into usersettings (property,property_value) values(@name, @pvalue)";
                if (isMemoColumn)
                {
                    // Memo values go to property_value1 and leave property_value null.
                    sql = "insert into usersettings (property,property_value1) values(@name, @pvalue)";
                }
                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);
                comm.Parameters.Add("name", OleDbType.VarChar).Value = property;
                comm.Parameters.Add("pvalue", OleDbType.VarChar).Value = value;
                comm.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                logger.Error("Unable to insert user_settings for prop name :" + property);
                logger.Error(e);
            }
        }

        /// <summary>
        /// Returns the number of rows changed: 0 when the property is absent, which callers use to
        /// decide on an insert, and -1 when the command throws.
        /// </summary>
        public int UpdateUserSettings(string property, string value, bool isMemoColumn = false)
        {
            string sql = "update usersettings set property_value=@value where property=@name";

            if (isMemoColumn)
            {
                // Memo updates also clear property_value, so a later non-memo read of the same
                // property returns an empty string.
                sql = "update usersettings set property_value1=@value, property_value='' where property=@name";
            }
            try
            {

                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);
                // A null value is stored as an empty string, which GetUserSettings returns
                // unchanged.
                if (String.IsNullOrEmpty(value))
                {
                    value = "";
                }
                comm.Parameters.Add("value", OleDbType.VarChar).Value = value.ToString();
                comm.Parameters.Add("name", OleDbType.VarChar).Value = property;
                return comm.ExecuteNonQuery();

            }
            catch (Exception e)
            {
                logger.Error("Unable to update user_settings for prop name :" + property);
                logger.Error(e);
            }
            return -1;
        }

        /// <summary>
        /// Returns the value from the first row with this property, or null when none exists or the
        /// query fails; a null column reads back as an empty string.
        /// </summary>
        public string GetUserSettings(string property, bool isMemoColumn = false)
        {
            string sql = "select * from usersettings where property=@name";

            string value = null;
            try
            {
                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);
                comm.Parameters.Add("name", OleDbType.VarChar).Value = property;
                var reader =comm.ExecuteReader();
                while (reader.Read())
                {
                    if (isMemoColumn)
                    {
                        value = reader["property_value1"].ToString();
                    }
                    else {
                        value = reader["property_value"].ToString();
                    }
                    // Only the first matching row is read; duplicate rows are ignored.
                    break;
                }
                reader?.Close();
            }
            catch (Exception e)
            {
                logger.Error("Unable to get user_settings for prop name :" + property);
                logger.Error(e);
            }
            return value;
        }

        /// <summary>
        /// Deletes the row whose id equals the device's ID; an unknown ID deletes nothing, and
        /// errors are logged.
        /// </summary>
        public void DeleteSSHDevice(SSHDevice sshDevice)
        {
            try
            {
                string sql = "delete from ssh_devices where id="+sshDevice.ID;
                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);
                comm.ExecuteNonQuery();
            }catch(Exception e)
            {
                logger.Error(e);
            }
        }
        /// <summary>
        /// Inserts a device whose ID is -1 and otherwise updates the row with its ID, then gives a
        /// new device the id the database assigned.
        /// </summary>
        public void SaveSSHDevice(SSHDevice device)
        {
     
            try
            {
                string sql = "insert into ssh_devices (name,details,host,port,username,pwd,interface_name,have_private_key,ssh_private_key) values(@name, @details,@host,@port,@username,@pwd,@iname,@haveSSHKey,@sshKey)";
                sql = "insert into ssh_devices (name,details,host,port,username,pwd,interface_name,have_private_key,ssh_private_key) values(@name, @details,@host,@port,@username,@pwd,@iname,@haveSSHKey,@sshKey)";
                // -1 marks a device not yet stored; any other value is taken as an existing row's
                // id.
                if (device.ID!=-1)
                {
                    sql = "update ssh_devices set name=@name, details=@details, host=@host,port=@port, username=@username,pwd=@pwd,interface_name=@iname,have_private_key=@haveSSHKey,ssh_private_key=@sshKey where id="+device.ID;
                }
                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);
                logger.Debug("DeviceID : " + device.ID);
                // The nine values are added in the order both statements list their placeholders,
                // since binding is positional; the update's id is part of the SQL text instead.
                comm.Parameters.AddWithValue("name", device.UserFriendlyName);
                comm.Parameters.AddWithValue("details", device.SshConfig.details);
                comm.Parameters.AddWithValue("host", device.SshConfig.IP);
                comm.Parameters.AddWithValue("port", device.SshConfig.port);
                comm.Parameters.AddWithValue("username", device.SshConfig.Username);
                comm.Parameters.AddWithValue("pwd", device.SshConfig.Password);
                comm.Parameters.AddWithValue("iname", device.SshConfig.SelectedAdapterName);
                comm.Parameters.AddWithValue("haveSSHKey", device.SshConfig.HaveSSHKey);
                comm.Parameters.AddWithValue("sshKey", device.SshConfig.SSHKey);

                comm.ExecuteNonQuery();
                comm.Dispose();
                if (device.ID == -1)
                {
                    // Get last inserted id
                    sql = "select max(id) as id from ssh_devices";
                    comm = new OleDbCommand(sql, this.myConnection);
                    OleDbDataReader reader = comm.ExecuteReader();
                    while (reader.Read())
                    {
                        // Takes the highest id in the table as the new row's id, the value the
                        // Identity(1,1) column gives to the latest insert.
                        device.ID = reader.GetInt32(0);
                        break;
                    }
                    logger.Debug("Added new device id is:" + device.ID);
                    reader.Close();
                }
            }
            catch (Exception e)
            {
                logger.Error(e);
            }
        }

        /// <summary>
        /// Loads every stored SSH device; a row that fails to convert is logged by name and
        /// skipped, so one bad row does not hide the others.
        /// </summary>
        public List<ScanDevice> GetAllSSHDevices()
        {
            List<ScanDevice> devices = new List<ScanDevice>();
            try
            {
                string sql = "select * from ssh_devices";
                OleDbCommand comm = new OleDbCommand(sql, this.myConnection);
                OleDbDataReader reader = comm.ExecuteReader();
                while (reader.Read())
                {
                    string name = "";
                    try
                    {
                        var device = new SSHDevice(reader["name"].ToString());

                        name = device.UserFriendlyName;
                        device.ID = Convert.ToInt32(reader["id"]);
                        device.SshConfig.Username = reader["username"].ToString();
                        device.SshConfig.Password = reader["pwd"].ToString();
                        device.SshConfig.IP = reader["host"].ToString();
                        device.SshConfig.port = Convert.ToInt32(reader["port"]);
                        device.SshConfig.details = reader["details"].ToString();
                        // A null database value arrives as DBNull, not null, so this test passes
                        // and the value becomes an empty string, which the default below replaces.
                        if (reader["interface_name"] != null)
                        {
                            device.SshConfig.SelectedAdapterName = reader["interface_name"].ToString().Trim();
                        }

                        if (String.IsNullOrEmpty(device.SshConfig.SelectedAdapterName))
                        {
                            // Devices with no stored interface name fall back to wlan0.
                            device.SshConfig.SelectedAdapterName = "wlan0";
                        }

                        // A null have_private_key value throws here, and only this row is skipped.
                        device.SshConfig.HaveSSHKey = Convert.ToBoolean(reader["have_private_key"]);
                        object sshKeyObject = reader["ssh_private_key"];
                        // The key is read only when it is a non-empty string; a DBNull value
                        // leaves SSHKey unset.
                        if (sshKeyObject != null && sshKeyObject != System.DBNull.Value && !String.IsNullOrEmpty((string)sshKeyObject))
                        {
                            device.SshConfig.SSHKey = ((string)(sshKeyObject)).Trim();
                        }
                        devices.Add(device);
                    }catch(Exception e)
                    {

                        logger.Error("Can' add device ("+ name + ") to cache: "+e.Message);
                    }
                }
                if(reader!=null)
                    reader.Close();
            }catch(Exception e)
            {
                logger.Error(e);
            }
            return devices;
        }
    }
}
