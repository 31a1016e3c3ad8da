using System.Data.Entity;
using System.Data.SQLite;

namespace WiFiScanner.Classes.Database.entity
{
    /// <summary>
    /// Reads a saved session file. It has no initializer, so opening a file never creates tables or
    /// writes rows into it. The SQLite provider configuration is named here rather than searched for.
    /// </summary>
    [DbConfigurationType(typeof(SQLiteConfiguration))]
    public class ImportDBContext : DbContext
    {
        static ImportDBContext()
        {
            System.Data.Entity.Database.SetInitializer<ImportDBContext>(null);
        }

        /// <summary>
        /// Opens the SQLite session file at <paramref name="path"/>.
        /// </summary>
        public ImportDBContext(string path) : base(new SQLiteConnection()
        {
            ConnectionString = new SQLiteConnectionStringBuilder()
            { DataSource = path, ForeignKeys = true }.ConnectionString
        }, true)
        {
        }

        /// <summary>
        /// The session's user_settings rows.
        /// </summary>
        public DbSet<UserSettingsModel> UserSettingsModel { get; set; }
    }
}
