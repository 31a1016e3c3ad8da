/*
 * Keeps the Wi-Fi tool's scan history, speed-test server list, discovered devices and user
 * settings in a local Jet database file, building SQL text by hand and running it over one
 * OleDbConnection per instance. Reads go through executeSelectQuery, which leaves the connection
 * open and hands back a reader through the shared reader field; writes go through executeIDQuery,
 * which opens, runs and closes the connection each time. Scan rows in test_scan_info point back to
 * a session row in test_info through test_id, which is stored as text, while test_info.ID is
 * numeric. After each scan result is inserted, deleteFromDB trims that network's history so each
 * BSSID keeps at most maxRecords rows per session. Settings live as name/value text pairs in
 * usersettings and are read by scanning every matching row.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Data;
using System.Data.OleDb;
using System.IO;
using WiFiScanner;
using WiFiScanner.NetworkScan;
using WiFiScanner.Classes.Utils;

namespace WiFiScannerDB
{
    public class WFSDBUtils
    {
        private static readonly log4net.ILog _logger = log4net.LogManager
            .GetLogger(typeof(WFSDBUtils));
        /// <summary>
        /// Created by the constructor and rebuilt lazily when null; it is opened on demand by each
        /// query method and closed again by executeIDQuery or ReleaseDBConnection, so it is
        /// normally closed between calls.
        /// </summary>
        public OleDbConnection myConnection;

        /// <summary>
        /// Shared by every read method through an out argument, so each new select replaces the
        /// previous reader; calls on one instance must not overlap while a read loop is still
        /// running.
        /// </summary>
        public OleDbDataReader reader;
        /// <summary>
        /// Reads the static pathOfDB, which is initialised when the type is first used, before any
        /// instance field initialiser runs, so the path is already set when this string is built.
        /// </summary>
        public string dbConnection =
            "Provider=Microsoft.Jet.OLEDB.4.0;" +
            "Data Source=" + pathOfDB + ";" +
            "Jet OLEDB:Database Password=Password;";

        /// <summary>
        /// Only builds the connection object; nothing is opened until the first query.
        /// </summary>
        public WFSDBUtils()
        {
            myConnection = new OleDbConnection(dbConnection);
        }

        /// <summary>
        /// Writes the embedded database resource to pathOfDB only when no file is there yet, so an
        /// existing database with its saved scans and settings is never overwritten.
        /// </summary>
        private void copyDBFile()
        {
            if (File.Exists(WFSDBUtils.pathOfDB))
            {
                return;
            }
                File.WriteAllBytes(WFSDBUtils.pathOfDB, WiFiScanner.Properties.Resources.wfsdb);
        }

        /// <summary>
        /// Upper bound used by deleteFromDB on how many rows one BSSID may keep inside one session.
        /// </summary>
        private int maxRecords = 13;
        public static string pathOfDB = CommonApplicationData.Instance.ApplicationFolderPath + System.IO.Path.DirectorySeparatorChar + "WFSsettings.mdb";

        /// <summary>
        /// Doubles every single quote so a value can be placed inside a quoted SQL literal, and
        /// turns null into an empty string; for example O'Neil becomes O''Neil.
        /// </summary>
        private static string escapeSql(object value)
        {
            return (Convert.ToString(value) ?? string.Empty).Replace("'", "''");
        }

        #region For storing and retireving the data from database

        /// <summary>
        /// Returns one entry per BSSID for the given session, taking the row that sorts first by
        /// last_seen in descending order.
        /// </summary>
        public List<WirelessAPInfo> getScanResultFromDB(int testId)
        {
            Hashtable hashTable = new Hashtable();
            List<WirelessAPInfo> list = new List<WirelessAPInfo>();
            // A test id of 0 returns an empty list without touching the database.
            if (testId == 0)
            {
                return list;
            }
            // test_id is a text column, so the id is compared as a quoted string.
            string query = "select * from test_scan_info where test_id = '" + testId.ToString() + "' order by last_seen DESC";
            executeSelectQuery(query, out reader);
            while (reader.Read())
            {
                WirelessAPInfo ap = new WirelessAPInfo();

                ap.BSSID = reader["bssid"].ToString();
                ap.SSID = reader["ssid"].ToString();
                ap.Channel = reader["channel"].ToString();
                ap.ChannelOffset = reader["channel_offset"].ToString();
                ap.ChannelWidth = reader["channel_width"].ToString();
                ap.Radio = reader["radio"].ToString();
                ap.RSSI = reader["rssi"].ToString();
                ap.Authentication = reader["authentication"].ToString();
                ap.IBSS = reader["ibss"].ToString();
                ap.NumberOfStreams = reader["number_of_streams"].ToString();
                ap.MaxDataRate = reader["maxdatarates"].ToString();
                ap.ieData = reader["iedata"].ToString();
                ap.CountryCode = reader["CC"].ToString();
                ap.IsConnected = Convert.ToBoolean(reader["connected"]);
                ap.VendorOUI = reader["oui"].ToString();
                ap.ChannelBand = Convert.ToDouble(reader["channel_band"]);
                ap.WPS = reader["wps"].ToString();
                ap.LastSeen = reader["last_seen"].ToString();
                ap.ID = Convert.ToInt32(reader["ID"]);
                ap.TestID = reader["test_id"].ToString();
                ap.DeviceName = reader["devicename"].ToString();
                ap.ProtectionMode = reader["protectionMode"].ToString();
                ap.ChannelUtilization = reader["channelUtilization"].ToString();
                ap.R80211r = reader["r80211r"].ToString();
                ap.ConnectedClients = Convert.ToInt32(reader["clients"]);
                // Rows arrive newest first, so the first row seen for a BSSID wins; with three
                // rows for the same BSSID only the first goes into the list and the other two are
                // skipped.
                if (!hashTable.Contains(reader["bssid"]))
                {
                    hashTable.Add(reader["bssid"], ap);
                    list.Add(ap);
                }
            }
            try
            {
                // Only the reader is closed here; the connection opened by executeSelectQuery
                // stays open until the next write or ReleaseDBConnection closes it.
                reader.Close();
            }
            catch (Exception e)
            {
                _logger.Error("databaseUtils:: Getting Exception at getScanResultFromDB ", e);
            }
            _logger.Debug("ListSize " + list.Count.ToString() + " HasTable Size " + hashTable.Count.ToString());
            return list;
        }

        /// <summary>
        /// Stores one scan pass for a session: all existing rows lose their connected flag, then
        /// every access point is inserted with the given time and its history is trimmed. The same
        /// list is returned, with TimeInMillis set on each entry.
        /// </summary>
        public LinkedList<WirelessAPInfo> saveScanResultsToDB(LinkedList<WirelessAPInfo> list, int testID, long time_in_milisec)
        {
            try
            {
                string test_id = testID.ToString();
                string query = "";
                //Remove isconnected flag from all
                query = "update test_scan_info set connected = False where test_id = '" + test_id + "'";
                this.executeIDQuery(query);
                // Clearing the flag first means only rows from this pass can be marked connected,
                // because each insert writes the access point's own IsConnected value.
                foreach (WirelessAPInfo ap in list)
                {
                    // Changes the caller's objects, not copies, so the returned list carries the
                    // new timestamp.
                    ap.TimeInMillis = time_in_milisec;
                    // Both last_seen and created_date get the current local time as text;
                    // IsConnected is written as an unquoted True or False and ConnectedClients and
                    // time_in_milisec as unquoted numbers, so they must stay outside the quotes.
                    query = "insert into test_scan_info(" + "test_id,ssid,bssid,rssi,encryption,channel,speed,authentication,network_type,ibss,radio,channel_width," + "last_seen,channel_offset,number_of_streams,maxdatarates,sgi20,sgi40,wps,gce,pce,created_date,channel_band,CC,connected,oui,devicename,clients,protectionMode,channelUtilization,r80211r,time_in_milisec) " + "values('" + test_id + "','" + escapeSql(ap.SSID) + "','" + escapeSql(ap.BSSID) + "','" + escapeSql(ap.RSSI) + "','" + escapeSql(ap.Encryption) + "','" + escapeSql(ap.Channel) + "','" + escapeSql(ap.Speed) + "','" + escapeSql(ap.Authentication) + "','" + escapeSql(ap.NetworkType) + "','" + escapeSql(ap.IBSS) + "','" + escapeSql(ap.Radio) + "','" + escapeSql(ap.ChannelWidth) + "','" + DateTime.Now.ToString() + "','" + escapeSql(ap.ChannelOffset) + "','" + escapeSql(ap.NumberOfStreams) + "','" + escapeSql(ap.MaxDataRate) + "','" + escapeSql(ap.SGI20) + "','" + escapeSql(ap.SGI40) + "','" + escapeSql(ap.WPS) + "','" + escapeSql(ap.GCE) + "','" + escapeSql(ap.PCE) + "','" + DateTime.Now.ToString() + "','" + ap.ChannelBand.ToString() + "','" + escapeSql(ap.CountryCode) + "'," + ap.IsConnected.ToString() + ",'" + escapeSql(ap.VendorOUI) + "','" + escapeSql(ap.DeviceName) + "'," + ap.ConnectedClients.ToString() + ",'" + escapeSql(ap.ProtectionMode) + "','" + escapeSql(ap.ChannelUtilization) + "','" + escapeSql(ap.R80211r) + "'," + time_in_milisec.ToString() + ")";
                    this.executeIDQuery(query);

                    // Trimming right after each insert keeps the row count for that BSSID at or
                    // below maxRecords even while the loop is still running.
                    deleteFromDB(ap, testID);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method savescanresultstodb :", e);
                // executeIDQuery logs its own errors without rethrowing, so this handler mainly
                // receives failures that deleteFromDB rethrows from its select step.
                throw e;
            }
            finally
            {
                // Also runs after a rethrow, so the connection is closed on every exit path.
                ReleaseDBConnection();
            }

            return list;
        }

        /// <summary>
        /// Imports rows from a table whose columns have a fixed order, mapping them by position
        /// into access points for one session. Unlike the list overload, it does not trim the
        /// history afterwards.
        /// </summary>
        public void saveScanResultsToDB(DataTable dt, int testID)
        {
            try
            {
                string test_id = testID.ToString();
                string query = "";
                //Remove isconnected flag from all
                query = "update test_scan_info set connected = False where test_id = '" + test_id + "'";
                this.executeIDQuery(query);
                // Columns 2, 9 and 10 are never read; fields with no column here, such as Speed,
                // Authentication and SGI20, are written with whatever the new WirelessAPInfo
                // holds, and escapeSql turns null into an empty string.
                foreach (DataRow row in dt.Rows)
                {
                    WirelessAPInfo ap = new WirelessAPInfo();
                    ap.SSID = row[0].ToString();
                    ap.BSSID = row[1].ToString();
                    ap.VendorOUI = row[3].ToString();
                    ap.Channel = row[4].ToString();
                    ap.ChannelOffset = row[5].ToString();
                    // Drops the sign from a positive offset, so "+1" is stored as "1"; a "-1" is
                    // kept as it is.
                    ap.ChannelOffset = ap.ChannelOffset.Replace("+", string.Empty);
                    ap.ChannelWidth = row[6].ToString();
                    try
                    {
                        // A band text that does not parse as a double, including an empty cell,
                        // falls back to 2.4.
                        ap.ChannelBand = Convert.ToDouble(row[7].ToString().Trim());
                    }
                    catch (Exception)
                    {
                        ap.ChannelBand = 2.4;
                    }
                    ap.RSSI = row[8].ToString();
                    ap.Radio = row[11].ToString();
                    ap.NumberOfStreams = row[12].ToString();
                    ap.MaxDataRate = row[13].ToString();
                    ap.Encryption = row[14].ToString();
                    ap.GCE = row[15].ToString();
                    ap.PCE = row[16].ToString();
                    ap.WPS = row[17].ToString();
                    ap.DeviceName = row[18].ToString();
                    try
                    {
                        // A missing or non-numeric client count is stored as 0 instead of failing
                        // the whole import.
                        ap.ConnectedClients = Convert.ToInt32(row[19].ToString());
                    }
                    catch (Exception)
                    {
                        ap.ConnectedClients = 0;
                    }
                    ap.ChannelUtilization = row[20].ToString();
                    ap.ProtectionMode = row[21].ToString();
                    ap.R80211r = row[22].ToString();
                    ap.IBSS = row[23].ToString();
                    ap.CountryCode = row[24].ToString();
                    // last_seen comes from the row itself, and time_in_milisec is computed from
                    // that same text by WFSUtils.ConvertDateToMiliSecond, so the two columns agree
                    // for imported rows.
                    ap.LastSeen = row[25].ToString();
                    query = "insert into test_scan_info(" + "test_id,ssid,bssid,rssi,encryption,channel,speed,authentication,network_type,ibss,radio,channel_width," + "last_seen,channel_offset,number_of_streams,maxdatarates,sgi20,sgi40,wps,gce,pce,created_date,channel_band,CC,connected,oui,devicename,clients,protectionMode,channelUtilization,r80211r,time_in_milisec) " + "values('" + test_id + "','" + escapeSql(ap.SSID) + "','" + escapeSql(ap.BSSID) + "','" + escapeSql(ap.RSSI) + "','" + escapeSql(ap.Encryption) + "','" + escapeSql(ap.Channel) + "','" + escapeSql(ap.Speed) + "','" + escapeSql(ap.Authentication) + "','" + escapeSql(ap.NetworkType) + "','" + escapeSql(ap.IBSS) + "','" + escapeSql(ap.Radio) + "','" + escapeSql(ap.ChannelWidth) + "','" + escapeSql(ap.LastSeen) + "','" + escapeSql(ap.ChannelOffset) + "','" + escapeSql(ap.NumberOfStreams) + "','" + escapeSql(ap.MaxDataRate) + "','" + escapeSql(ap.SGI20) + "','" + escapeSql(ap.SGI40) + "','" + escapeSql(ap.WPS) + "','" + escapeSql(ap.GCE) + "','" + escapeSql(ap.PCE) + "','" + DateTime.Now.ToString() + "','" + ap.ChannelBand.ToString() + "','" + escapeSql(ap.CountryCode) + "'," + ap.IsConnected.ToString() + ",'" + escapeSql(ap.VendorOUI) + "','" + escapeSql(ap.DeviceName) + "'," + ap.ConnectedClients.ToString() + ",'" + escapeSql(ap.ProtectionMode) + "','" + escapeSql(ap.ChannelUtilization) + "','" + escapeSql(ap.R80211r) + "'," + WFSUtils.ConvertDateToMiliSecond(ap.LastSeen).ToString() + ")";
                    this.executeIDQuery(query);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method savescanresultstodb :", e);
                throw e;
            }
            finally
            {
                ReleaseDBConnection();
            }
        }

        /// <summary>
        /// Returns the highest ID in test_info, or 1 when the table is empty or the read fails.
        /// </summary>
        public int getMaxId()
        {
            try
            {
                string query = "select MAX(ID) from test_info";
                int id = 1;
                executeSelectQuery(query, out reader);
                // An aggregate query yields exactly one row, so the loop runs once.
                while (reader.Read())
                {
                    // On an empty table MAX gives DBNull, Convert.ToInt32 throws
                    // InvalidCastException, and the catch below makes the method return 1.
                    id = Convert.ToInt32(reader[0]);
                }
                reader.Close();
                return id;
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method getmaxid :", e);
            }
            finally
            {
                closeReaderAndConnection();
            }
            return 1;
        }

        /// <summary>
        /// Starts a new scan session row labelled Scanning with the given interval, after moving
        /// any earlier Scanning rows to Scanned.
        /// </summary>
        public void saveEntryToDB(int timeinterval)
        {
            try
            {
                //UPDATE STATUS OF PREVIOUS ENTRY TO SCANNED
                string query = "update test_info set label = 'Scanned' where label = 'Scanning'";
                // This update must run before the insert; run afterwards, it would relabel the new
                // row as Scanned too.
                executeIDQuery(query);
                string label = "Scanning";
                //CREATE NEW ENTRY IN DATABASE
                query = "insert into test_info(label,created_date,timeinterval) values('" + label + "','" + DateTime.Now.ToString() + "'," + timeinterval.ToString() + ")";
                executeIDQuery(query);
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method saveentrytodb :", e);
                throw e;
            }
            finally
            {
                ReleaseDBConnection();
            }
        }

        /// <summary>
        /// Deletes a session's scan rows whose time_in_milisec is at or below the given time; the
        /// bound is inclusive, so with time 5000 a row stamped 5000 is removed as well.
        /// </summary>
        public void deleteLastSeenRow(int selectedId, long time)
        {
            string query = "delete from test_scan_info where test_id='" + selectedId.ToString() + "' and time_in_milisec <= " + time.ToString();
            executeIDQuery(query);
        }

        /// <summary>
        /// Keeps only the newest maxRecords rows for one BSSID in one session, deleting the oldest
        /// ones by ID.
        /// </summary>
        private void deleteFromDB(WirelessAPInfo ap, int test_id)
        {
            try
            {
                int count = 0;
                ArrayList time = new ArrayList();
                // Ascending order puts the oldest rows first, so the front of the id list is what
                // gets removed.
                string query = "select * from test_scan_info where bssid='" + escapeSql(ap.BSSID) + "' and test_id='" + test_id.ToString() + "' order by last_seen ASC";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    count++;
                    // Only the IDs are collected, so the reader can be closed before any delete
                    // runs on the same connection.
                    time.Add(Convert.ToInt32(reader["id"]));
                }
                reader.Close();

                time.TrimToSize();

                int dbCount = count;
                // With 15 rows and a limit of 13, two passes delete the two oldest IDs and leave
                // 13; with 13 or fewer rows nothing is deleted.
                while (dbCount > this.maxRecords)
                {
                    query = "delete from test_scan_info where id=" + time[0].ToString();
                    this.executeIDQuery(query);
                    time.RemoveAt(0);
                    dbCount--;
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method deleteFromDb :", e);
                throw e;
            }
            finally
            {
                // Runs once per access point when called from saveScanResultsToDB; the next
                // executeIDQuery opens the connection again.
                ReleaseDBConnection();
            }
        }

        #endregion

        #region database controls

        /// <summary>
        /// Leaves the connection open because the returned reader still needs it; the caller must
        /// close the reader and should later call ReleaseDBConnection. Errors are logged and
        /// rethrown, so output is never left unset on return.
        /// </summary>
        public void executeSelectQuery(string query, out OleDbDataReader output)
        {
            try
            {
                if (myConnection == null)
                {
                    myConnection = new OleDbConnection(dbConnection);
                }
                if (myConnection.State == ConnectionState.Closed)
                {
                    myConnection.Open();
                }
                OleDbCommand sqlComm = new OleDbCommand(query, myConnection);
                OleDbDataReader reader = sqlComm.ExecuteReader();
                output = reader;
            }
            catch (Exception e)
            {

                _logger.Error("Error at databaseUtils - In Method executeselectquery :", e);
                throw e;
            }
        }

        /// <summary>
        /// Inserts one speed_test_servers row per server; on an error the loop stops, the error is
        /// logged, and rows already inserted stay in the table.
        /// </summary>
        public void insertSpeedTestServers (List<TestServer> testServers)
        {
            try
            {
                foreach (TestServer testServer in testServers)
                {
                    //CREATE NEW ENTRY IN DATABASE
                    string query = "insert into speed_test_servers(ip_address,server_name,update_time) values('" + escapeSql(testServer.ipAddress) + "','" + escapeSql(testServer.name) + "'," + ((int)testServer.updatedDate).ToString() + ")";
                    // updatedDate is written unquoted as a number after the cast to int above.
                    executeIDQuery(query);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method insertSpeedTestServers :", e);
            }
            finally
            {
                ReleaseDBConnection();
            }
        }

        /// <summary>
        /// Reads every stored server; if a read fails, the error is logged and the servers
        /// collected so far are returned.
        /// </summary>
        public List <TestServer> getAllSpeedTestServers()
        {
            string query = "SELECT *  FROM speed_test_servers";
            List<TestServer> testServers = new List<TestServer>();
            try
            {
                this.executeSelectQuery(query, out this.reader);
                while (this.reader.Read())
                {
                    TestServer testServer = new TestServer();
                    testServer.ipAddress = Convert.ToString(reader["ip_address"]);
                    testServer.name = Convert.ToString(reader["server_name"]);
                    // Going through double lets the value be read whether the column holds an
                    // integer or a floating-point number.
                    testServer.updatedDate = (long)Convert.ToDouble(reader["update_time"]);
                    testServers.Add(testServer);
                }
                this.reader.Close();
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method getAllSpeedTestServers :", e);
            }
            finally
            {
                ReleaseDBConnection();
            }
            return testServers;
        }

        /// <summary>
        /// Empties the server table; the asterisk after Delete is Jet SQL syntax.
        /// </summary>
        public void deleteAllSpeedTestServers()
        {
            string query = "Delete * FROM speed_test_servers";
            this.executeIDQuery(query);
        }

        /// <summary>
        /// Returns the update_time of the first row the reader yields, or 0 when the table is empty
        /// or the value cannot be parsed.
        /// </summary>
        public Int64 getMaxUpdateTimeForSpeedTestServers()
        {
            Int64 updateTime = 0;
            string str = "SELECT update_time FROM speed_test_servers";

            try
            {
                if (this.myConnection == null)
                {
                    this.myConnection = new OleDbConnection(this.dbConnection);
                }
                if (this.myConnection.State == ConnectionState.Closed)
                {
                    this.myConnection.Open();
                }
                OleDbCommand oleDbCommand = new OleDbCommand(str, this.myConnection);
                OleDbDataReader oleDbDataReader = oleDbCommand.ExecuteReader();
                string time = "0";
                // Only one row is read, and the query has no ORDER BY, so the value is whichever
                // row Jet returns first.
                if (oleDbDataReader.Read())
                {
                    time = Convert.ToString(oleDbDataReader[0]);
                }
                updateTime = (long)Convert.ToDouble(time);
                oleDbDataReader.Close();
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method getMaxUpdateTimeForSpeedTestServers :", e);
            }
            finally
            {
                ReleaseDBConnection();
            }
            return updateTime;
        }

        /// <summary>
        /// Runs a statement that returns no rows. Errors are logged but not rethrown, so a caller's
        /// loop keeps going after a failed statement and its own catch block is not reached.
        /// </summary>
        public void executeIDQuery(string query)
        {
            try
            {
                if (myConnection == null)
                {
                    myConnection = new OleDbConnection(dbConnection);
                }
                if (myConnection.State == ConnectionState.Closed)
                {
                    myConnection.Open();
                }
                OleDbCommand sqlComm = new OleDbCommand(query, myConnection);

                sqlComm.ExecuteNonQuery();
                // Closing straight after the statement means each write pays for one open and one
                // close of the Jet file.
                myConnection.Close();
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method executeIDquery :" + e);
            }
            finally
            {
                ReleaseDBConnection();
            }
        }

        /// <summary>
        /// Closes the connection but keeps the object so the query methods can reopen it; any error
        /// from Close is ignored.
        /// </summary>
        public void ReleaseDBConnection()
        {
            try
            {
                if (myConnection != null)
                {
                    myConnection.Close();
                }
            }
            catch { }
        }

        /// <summary>
        /// Closes the shared reader if it is still open, then closes the connection.
        /// </summary>
        private void closeReaderAndConnection()
        {
            if (reader != null && !reader.IsClosed)
            {
                reader.Close();
            }
            ReleaseDBConnection();
        }

        /// <summary>
        /// Empties both the session table and the scan row table; the two separate try blocks let
        /// the second delete run even if the first one throws.
        /// </summary>
        public void deleteAllScanSessions()
        {
            try
            {
                string query = "Delete * FROM test_info";
                executeIDQuery(query);
            }
            catch (Exception e)
            {
                _logger.Error("", e);
            }
            try
            {
                string query = "Delete * FROM test_scan_info";
                executeIDQuery(query);
            }
            catch (Exception e)
            {
                _logger.Error("", e);
            }
        }

        /// <summary>
        /// Deletes every session except the given one, together with all scan rows that belong to
        /// other sessions.
        /// </summary>
        public void deleteAllScanSessions(int id)
        {
            try
            {
                // test_info.ID is numeric and compared unquoted, while test_scan_info.test_id
                // below is text and needs quotes.
                string query = "delete  from test_info where ID <> " + id.ToString();
                executeIDQuery(query);
            }
            catch (Exception e)
            {
                _logger.Error("", e);
            }
            try
            {
                string query = "delete  from test_scan_info where test_id <> '" + id.ToString() + "'";
                executeIDQuery(query);
            }
            catch (Exception e)
            {
                _logger.Error("", e);
            }
        }

        /// <summary>
        /// Removes one session and all of its scan rows; the session row goes first, and the scan
        /// rows are deleted separately since nothing here cascades.
        /// </summary>
        public void permanentDelete(int id)
        {
            try
            {

                string query = "delete from test_info where ID = " + id.ToString();
                executeIDQuery(query);

                query = "delete from test_scan_info where test_id = '" + id.ToString() + "'";
                executeIDQuery(query);
            }
            catch (Exception e)
            {
                _logger.Error("", e);
            }
        }

        #endregion

        #region user settings methods

        /// <summary>
        /// Returns the column settings currently set to true, each as the part of its name from the
        /// first underscore onward, underscore included: column_ssid gives _ssid.
        /// </summary>
        public ArrayList getColumnsSelected()
        {
            ArrayList list = new ArrayList();
            try
            {
                string query = "select * from usersettings where property like '%column_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    // The comparison ignores case, so the True written by saveColumnState counts
                    // as selected.
                    if (reader["property_value"].ToString().ToLowerInvariant().Equals("true"))
                    {
                        string prop = reader["property"].ToString();
                        list.Add(Convert.ToString(prop.Substring(prop.IndexOf("_"))));
                    }
                }
                reader.Close();
                return list;
            }
            catch (Exception e)
            {
                _logger.Error("", e);
                return list;
            }
        }

        /// <summary>
        /// Writes the given text as the value of the named setting; only existing rows are updated,
        /// so an unknown name changes nothing.
        /// </summary>
        public void saveValues(string fontSize, string columnName)
        {
            string query = "update usersettings set property_value = '" + escapeSql(fontSize) + "' where property = '" + escapeSql(columnName) + "'";
            executeIDQuery(query);
        }

        /// <summary>
        /// Scans every property_ row and keeps the value of the last row whose name matches
        /// property_fontSize, ignoring case; if there is no match or an error occurs, the default
        /// is returned.
        /// </summary>
        public string getFontSize()
        {
            string fontSize = "8";
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property"].ToString().Equals("property_fontSize", StringComparison.OrdinalIgnoreCase))
                    {
                        fontSize = reader["property_value"].ToString();
                    }
                }
                return fontSize;
            }
            catch (Exception)
            {
                return fontSize;
            }
            finally
            {
                closeReaderAndConnection();
            }
        }

        /// <summary>
        /// Reads the property_fromIP setting the same way getFontSize reads its value, and falls
        /// back to the built-in default.
        /// </summary>
        public string getFromIP()
        {
            string fromIP = "192.168.1.1";
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property"].ToString().Equals("property_fromIP", StringComparison.OrdinalIgnoreCase))
                    {
                        fromIP = reader["property_value"].ToString();
                    }
                }
                return fromIP;
            }
            catch (Exception)
            {
                return fromIP;
            }
            finally
            {
                closeReaderAndConnection();
            }
        }

        /// <summary>
        /// Reads the property_toIP setting with the same scan, keeping the last match or the
        /// default.
        /// </summary>
        public string getToIP()
        {
            string toIP = "192.168.1.254";
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property"].ToString().Equals("property_toIP", StringComparison.OrdinalIgnoreCase))
                    {
                        toIP = reader["property_value"].ToString();
                    }
                }
                return toIP;
            }
            catch (Exception)
            {
                return toIP;
            }
            finally
            {
                closeReaderAndConnection();
            }
        }

        /// <summary>
        /// Reads property_deletenetworkvalue by lowercasing the stored name, and returns the value
        /// as text, defaulting to 5.
        /// </summary>
        public string getdeleteNetworkValue()
        {
            string deletenetworkvalue = "5";
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property"].ToString().ToLowerInvariant().Equals("property_deletenetworkvalue"))
                    {
                        deletenetworkvalue = reader["property_value"].ToString();
                    }
                }
                return deletenetworkvalue;
            }
            catch (Exception)
            {
                return deletenetworkvalue;
            }
            finally
            {
                closeReaderAndConnection();
            }
        }
        /// <summary>
        /// Reads property_netmask as text, defaulting to 7 when the row is missing.
        /// </summary>
        public string getnetmaskValue()
        {
            string netmaskval = "7";
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property"].ToString().ToLowerInvariant().Equals("property_netmask"))
                    {
                        netmaskval = reader["property_value"].ToString();
                    }
                }
                return netmaskval;
            }
            catch (Exception)
            {
                return netmaskval;
            }
            finally
            {
                closeReaderAndConnection();
            }
        }

        /// <summary>
        /// Reads property_customServer, returning an empty string when the setting is absent.
        /// </summary>
        public string getCustomeServer()
        {
            string customServer = "";
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property"].ToString().Equals("property_customServer", StringComparison.OrdinalIgnoreCase))
                    {
                        customServer = reader["property_value"].ToString();
                    }
                }
                return customServer;
            }
            catch (Exception)
            {
                return customServer;
            }
            finally
            {
                closeReaderAndConnection();
            }
        }


        /// <summary>
        /// Reads property_repeatInterval as text, with 0 when the setting is absent or the read
        /// fails.
        /// </summary>
        public string getRepeatInterval()
        {
            string repeatInterval = "0";
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property"].ToString().Equals("property_repeatInterval", StringComparison.OrdinalIgnoreCase))
                    {
                        repeatInterval = reader["property_value"].ToString();
                    }
                }
                return repeatInterval;
            }
            catch (Exception)
            {
                return repeatInterval;
            }
            finally
            {
                closeReaderAndConnection();
            }
        }

        /// <summary>
        /// Looks up the setting named by prop, ignoring case, and converts its stored text to bool;
        /// when no row matches, the default text False gives false.
        /// </summary>
        public bool getProperty(string prop)
        {
            string repeatInterval = "False";
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property"].ToString().ToLowerInvariant().Equals(prop.ToLowerInvariant()))
                    {
                        repeatInterval = reader["property_value"].ToString();
                    }
                }
                return Convert.ToBoolean(repeatInterval);
            }
            catch (Exception)
            {
                return false;
            }
            finally
            {
                closeReaderAndConnection();
            }
        }

        /// <summary>
        /// Returns the raw stored text of property_repeatSpeedTest rather than a bool; the caller
        /// has to parse it.
        /// </summary>
        public string getTestRepeatEnable()
        {
            string repeatSpeedTest = "False";
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property"].ToString().ToLowerInvariant().Equals("property_repeatSpeedTest".ToLowerInvariant()))
                    {
                        repeatSpeedTest = reader["property_value"].ToString();
                    }
                }
                return repeatSpeedTest;
            }
            catch (Exception)
            {
                return repeatSpeedTest;
            }
            finally
            {
                closeReaderAndConnection();
            }
        }

        /// <summary>
        /// Returns the raw stored text of property_runSpeedTestAutomatically, defaulting to False.
        /// </summary>
        public string getSpeedTestAutomatically()
        {
            string repeatSpeedTest = "False";
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property"].ToString().ToLowerInvariant().Equals("property_runSpeedTestAutomatically".ToLowerInvariant()))
                    {
                        repeatSpeedTest = reader["property_value"].ToString();
                    }
                }
                return repeatSpeedTest;
            }
            catch (Exception)
            {
                return repeatSpeedTest;
            }
            finally
            {
                closeReaderAndConnection();
            }
        }

        /// <summary>
        /// Like getColumnsSelected, but cuts off the underscore as well: property_fontSize gives
        /// fontSize, and a name with no underscore gives IndexOf -1, plus 1 is 0, so the whole name
        /// is kept.
        /// </summary>
        public ArrayList getPropertySelected()
        {
            ArrayList list = new ArrayList();
            try
            {
                string query = "select * from usersettings where property like '%property_%'";
                executeSelectQuery(query, out reader);
                while (reader.Read())
                {
                    if (reader["property_value"].ToString().ToLowerInvariant().Equals("true"))
                    {
                        string prop = reader["property"].ToString();
                        list.Add(Convert.ToString(prop.Substring(prop.IndexOf("_") + 1)));
                    }
                }
                reader.Close();
                return list;
            }
            catch (Exception e)
            {
                _logger.Error("", e);
                return list;
            }
        }

        /// <summary>
        /// Stores the flag as True or False text, the form that getColumnsSelected and
        /// getPropertySelected test for.
        /// </summary>
        public void saveColumnState(string columnName, bool state)
        {
            try
            {
                string query = "update usersettings set property_value = '" + state.ToString() + "' where property = '" + escapeSql(columnName) + "'";
                executeIDQuery(query);
            }
            catch (Exception e)
            {
                _logger.Error("", e);
            }
        }

        public void getSamples(string test_id, string bssid, object dgv)
        {
            throw new Exception("Need to implement this...");
        }

        #endregion user settins methods

        #region Get UI Information

        public void getScannedTestInfo(object dgv)
        {
            throw new Exception("Need to implement this...");
        }

        #endregion

        #region device info methods

        /// <summary>
        /// Updates the stored IP, name, image and vendor of the device with the given MAC address;
        /// if no row has that MAC, nothing changes and no row is added.
        /// </summary>
        public void updateDeviceInfo(NetworkScanResult networkResult)
        {
            try
            {
                string query = "update device_info set ip_address = '" + escapeSql(networkResult.ipAddress) + "',device_name = '" + escapeSql(networkResult.deviceName) + "'," +
                               "image_name = '" + escapeSql(networkResult.imageName) + "',vendor = '" + escapeSql(networkResult.vendor) + "' where mac_address = '"+ escapeSql(networkResult.macAddress)+"'";
                this.executeIDQuery(query);
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method updateDeviceInfo :", e);
            }
            finally
            {
                this.ReleaseDBConnection();
            }
        }

        /// <summary>
        /// Each element is cast to NetworkScanResult by the foreach; an element of another type
        /// throws, which ends the loop, and updates already run stay in place.
        /// </summary>
        public void updateDeviceInfos(ArrayList results)
        {
            try
            {
                foreach (NetworkScanResult networkResult in results)
                {
                    string query = "update device_info set ip_address = '" + escapeSql(networkResult.ipAddress) + "',device_name = '" + escapeSql(networkResult.deviceName) + "'," +
                               "image_name = '" + escapeSql(networkResult.imageName) + "',vendor = '" + escapeSql(networkResult.vendor) + "' where mac_address = '" + escapeSql(networkResult.macAddress) + "'";
                    this.executeIDQuery(query);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method updateDeviceInfo :", e);
            }
            finally
            {
                this.ReleaseDBConnection();
            }
        }

        /// <summary>
        /// Inserts one device_info row per result; an error ends the loop and is only logged, so
        /// earlier inserts remain.
        /// </summary>
        public void saveDeviceInfos(ArrayList results)
        {
            try
            {
                foreach (NetworkScanResult networkResult in results)
                {
                    string query = "insert into device_info(mac_address,ip_address,device_name,first_found,image_name,vendor) " +
                                   "values('" + escapeSql(networkResult.macAddress) + "','" + escapeSql(networkResult.ipAddress) + "','"
                                               + escapeSql(networkResult.deviceName) + "','"
                                               + escapeSql(networkResult.firstFound) + "','" + escapeSql(networkResult.imageName) + "','" + escapeSql(networkResult.vendor) + "')";
                    this.executeIDQuery(query);
                }
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method saveDeviceInfo :", e);
            }
            finally
            {
                this.ReleaseDBConnection();
            }
        }

        /// <summary>
        /// Inserts a single device with the same column mapping as saveDeviceInfos.
        /// </summary>
        public void saveDeviceInfo(NetworkScanResult networkResult)
        {
            try
            {
                string query = "insert into device_info(mac_address,ip_address,device_name,first_found,image_name,vendor) " +
                               "values('" + escapeSql(networkResult.macAddress) + "','" + escapeSql(networkResult.ipAddress) + "','"
                + escapeSql(networkResult.deviceName) + "','"
                           + escapeSql(networkResult.firstFound) + "','" + escapeSql(networkResult.imageName) + "','"+escapeSql(networkResult.vendor)+"')";
                this.executeIDQuery(query);
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method saveDeviceInfo :", e);
            }
            finally
            {
                this.ReleaseDBConnection();
            }
        }

        /// <summary>
        /// Loads every stored device into a dictionary keyed by MAC address; a failed read returns
        /// whatever was loaded before the error.
        /// </summary>
        public Dictionary<string, NetworkScanResult> getAllDeviceInfo()
        {
            Dictionary<string, NetworkScanResult> results = new Dictionary<string, NetworkScanResult>();
            string query = "SELECT *  FROM device_info";

            try
            {
                this.executeSelectQuery(query, out this.reader);
                while (this.reader.Read())
                {
                    NetworkScanResult networkResult = new NetworkScanResult();
                    networkResult.ipAddress = Convert.ToString(reader["ip_address"]);
                    networkResult.macAddress = Convert.ToString(reader["mac_address"]);
                    networkResult.deviceName = Convert.ToString(reader["device_name"]);
                    // Convert.ToString turns a DBNull cell into an empty string, so missing text
                    // columns become empty rather than null.
                    networkResult.firstFound = Convert.ToString(reader["first_found"]);
                    networkResult.imageName = Convert.ToString(reader["image_name"]);
                    networkResult.vendor = Convert.ToString(reader["vendor"]);
                    try
                    {
                        // A second row with the same MAC makes Add throw; the error is logged and
                        // the first row for that MAC is kept.
                        results.Add(networkResult.macAddress, networkResult);
                    }
                    catch (Exception e)
                    {
                        _logger.Error("Error at databaseUtils - In Method getAllDeviceInfo :", e);
                    }
                }
                this.reader.Close();
            }
            catch (Exception e)
            {
                _logger.Error("Error at databaseUtils - In Method getAllDeviceInfo :", e);
            }
            finally
            {
                this.ReleaseDBConnection();
            }
            return results;
        }

        #endregion device info methods

    }
}
