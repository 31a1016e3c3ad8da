/*
 * Opens saved sessions through ImportSession and checks what it loads from a CSV export, from
 * files that are no session, and from a SQLite session built here with the tables it reads.
 * StartImportSession is called and its results read right away. It leaves LoadedAPs and
 * LoadedSpeedTestResults filled, or LoadedAPs null when the file can't be read as a session. One
 * test also checks the program assembly's PE flags.
 */
using System;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using Xunit;

namespace WiFiScanner.Tests.Data
{
    public class SessionImportTests
    {
        [Fact]
        public void CsvSessionOpensWithItsNetworks()
        {
            string path = Path.Combine(TestEnvironment.NewTempFolder(), "export.csv");
            // Quoted fields keep their commas, the second row has an empty SSID, and the last row
            // repeats the first row's BSSID.
            File.WriteAllText(path,
                "SSID,BSSID,Signal,Channel,AP Uptime,Vendor,Band\n" +
                "\"Cafe, upstairs\",AA:BB:CC:00:00:01,-48,6,0d 01:00:00,\"Acme, Inc\",2.4\n" +
                ",AA:BB:CC:00:00:02,-71,36,0d 02:00:00,N/A,5\n" +
                "Later copy,AA:BB:CC:00:00:01,-90,11,0d 03:00:00,N/A,2.4\n");

            ImportSession import = new ImportSession(path);
            import.StartImportSession();

            // The third row shares AA:BB:CC:00:00:01 with the first, so only two networks load,
            // and the first row, with -48, is the one kept.
            Assert.Equal(2, import.LoadedAPs.Count);
            WirelessAPInfo cafe = import.LoadedAPs[0];
            Assert.Equal("Cafe, upstairs", cafe.SSID);
            Assert.Equal("AA:BB:CC:00:00:01", cafe.BSSID);
            Assert.Equal("-48", cafe.RSSI);
            Assert.Equal("6", cafe.Channel);
            // TimeStamp is the AP Uptime column text as it stands.
            Assert.Equal("0d 01:00:00", cafe.TimeStamp);
            Assert.True(cafe.IsLoadedFromFile);
            // An empty SSID loads as [Hidden].
            Assert.Equal("[Hidden]", import.LoadedAPs[1].SSID);
        }

        [Fact]
        public void ProgramIsBuiltFor32BitJet()
        {
            // The Jet 4.0 provider of the settings and session databases exists only for 32-bit
            // processes.
            typeof(SaveSession).Module.GetPEKind(out PortableExecutableKinds kind, out ImageFileMachine machine);
            // GetPEKind reads the PE header flags of the module that holds SaveSession;
            // Required32Bit is set only for a 32-bit-only build.
            Assert.True(kind.HasFlag(PortableExecutableKinds.Required32Bit));
        }

        [Fact]
        public void FileThatIsNoSessionFailsTheImport()
        {
            // A missing CSV and a file that is neither SQLite nor a session database both leave no
            // network list, so the caller shows its error instead of "Session Opened Successfully".
            string folder = TestEnvironment.NewTempFolder();
            ImportSession missingCsv = new ImportSession(Path.Combine(folder, "missing.csv"));
            missingCsv.StartImportSession();
            Assert.Null(missingCsv.LoadedAPs);

            string notASession = Path.Combine(folder, "notes.wifi-scanner");
            File.WriteAllText(notASession, "just some text, not a session");
            ImportSession other = new ImportSession(notASession);
            other.StartImportSession();
            Assert.Null(other.LoadedAPs);
        }

        [EFFact]
        public void SQLiteSessionOpensWithItsNetworksAndSpeedTests()
        {
            string path = Path.Combine(TestEnvironment.NewTempFolder(), "saved.wifi-scanner");
            // An SSID element for Home and a DS parameter element for channel 6; these bytes must
            // come back unchanged as rawIEData.
            byte[] ies = { 0x00, 0x04, (byte)'H', (byte)'o', (byte)'m', (byte)'e', 0x03, 0x01, 0x06 };
            using (var connection = new SQLiteConnection("Data Source=" + path))
            {
                connection.Open();
                // The schema is written out here, so the test pins down the table and column names
                // the importer reads.
                Execute(connection,
                    "create table user_settings (PropName nvarchar primary key, PropValue nvarchar, RawValue blob);" +
                    "create table wifi_scan_data (Id INTEGER primary key, SSID nvarchar, BSSID nvarchar, Channel int not null, ChannelWidth int not null," +
                    " Band float not null, Radio nvarchar, RSSI int not null, LastSeenInSeconds integer not null, TimeStamp integer, CapabilityHex nvarchar," +
                    " BeaconInterval float not null, BSSIDNote nvarchar, IEData blob);" +
                    "create table speed_test_data (Id INTEGER primary key, SSID nvarchar, BSSID nvarchar, Server nvarchar, DownSpeed float not null," +
                    " UpSpeed float not null, Delay float not null, RSSI int not null, CreatedDateInSeconds integer not null);");
                // TimeStamp 93784000000, read as microseconds, is 93784 s = 1 day + 2 h + 3 min +
                // 4 s, which is the 1d 02:03:04 asserted below; LastSeenInSeconds 1700000000
                // becomes 1700000000000 ms.
                Execute(connection, "insert into wifi_scan_data (SSID, BSSID, Channel, ChannelWidth, Band, Radio, RSSI, LastSeenInSeconds, TimeStamp, CapabilityHex, BeaconInterval, BSSIDNote, IEData)" +
                    " values ('Home', 'aa:bb:cc:00:00:01', 6, 20, 2.4, '802.11n', -52, 1700000000, 93784000000, '3104', 102.4, 'lobby', @ie)", ies);
                Execute(connection, "insert into speed_test_data (SSID, BSSID, Server, DownSpeed, UpSpeed, Delay, RSSI, CreatedDateInSeconds)" +
                    " values ('Home', 'aa:bb:cc:00:00:01', 'loopback', 54.5, 12.25, 8, -52, 1700000100)");
            }
            // A snapshot of the file, compared after the import to show that reading leaves it
            // byte-for-byte unchanged.
            byte[] before = File.ReadAllBytes(path);

            ImportSession import = new ImportSession(path);
            import.StartImportSession();

            WirelessAPInfo home = Assert.Single(import.LoadedAPs);
            Assert.Equal("Home", home.SSID);
            // The BSSID is stored in lower case and loaded in upper case.
            Assert.Equal("AA:BB:CC:00:00:01", home.BSSID);
            Assert.Equal("6", home.Channel);
            Assert.Equal("20", home.ChannelWidth);
            Assert.Equal("-52", home.RSSI);
            Assert.Equal(1700000000000L, home.TimeInMillis);
            Assert.Equal("1d 02:03:04", home.TimeStamp);
            Assert.Equal("lobby", home.BSSIDNote);
            Assert.Equal(ies, home.rawIEData);
            SpeedTestResultData speed = Assert.Single(import.LoadedSpeedTestResults);
            // speed_test_data columns DownSpeed and UpSpeed load as DownloadSpeed and UploadSpeed.
            Assert.Equal(54.5, speed.DownloadSpeed);
            Assert.Equal(12.25, speed.UploadSpeed);
            Assert.Equal("AA:BB:CC:00:00:01", speed.BSSID);
            // Reading a session must not write into it.
            Assert.Equal(before, File.ReadAllBytes(path));
        }

        private static void Execute(SQLiteConnection connection, string sql, byte[] blob = null)
        {
            using (var command = new SQLiteCommand(sql, connection))
            {
                if (blob != null)
                {
                    command.Parameters.AddWithValue("@ie", blob);
                }
                command.ExecuteNonQuery();
            }
        }
    }
}
