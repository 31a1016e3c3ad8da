/*
 * Creates, seeds and versions an SQLite database file for DBContext. The base class builds the
 * schema when the file is new and then calls Seed, which runs the mcs_insert_1stream resource
 * script; InitializeDatabase then reads the DB_VERSION row in user_settings, runs each numbered
 * SQL step above it up to LATEST_DB_VERSION and writes the reached version back. With
 * ShouldUpdateDatabase false, seeding and steps are skipped and the file is only stamped with the
 * latest version.
 */
using log4net;
using SQLite.CodeFirst;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using WiFiScanner.Classes.Database.entity.survey;
using WiFiScanner.Classes.Utils;

namespace WiFiScanner.Classes.Database.entity
{
    public class WFSDBInitializer : SqliteCreateDatabaseIfNotExists<DBContext>
    {
        private static readonly ILog logger = LogManager.GetLogger(typeof(WFSDBInitializer));

        /// <summary>
        /// Key n holds the SQL that brings a version n−1 database to version n; keys must be unique
        /// because Dictionary.Add throws on a repeat.
        /// </summary>
        private Dictionary<int, string> DBUpdateSQLs = new Dictionary<int, string>();

        /// <summary>
        /// Highest step number; raising it without adding a matching entry leaves that number
        /// passed over by the ContainsKey check.
        /// </summary>
        private static int LATEST_DB_VERSION = 9;
        /// <summary>
        /// Database initializer constructor. Input argument "modelBuilder" comes from OnModelCreating override in DbContext.
        /// </summary>
        /// <param name="modelBuilder">ModelBuilder input from OnModelCreating override in DbContext.</param>
        public WFSDBInitializer(DbModelBuilder modelBuilder)
            : base(modelBuilder)
        {
            //DB Updates down below
            DBUpdateSQLs.Add(2, "alter table line_points add column isDeleted bit default 0");
            DBUpdateSQLs.Add(3, "alter table project_lines add column isDeleted bit default 0");
            DBUpdateSQLs.Add(4, "alter table speed_test_markers add column isDeleted bit default 0");
            DBUpdateSQLs.Add(5, "alter table wifi_markers add column isDeleted bit default 0");
            DBUpdateSQLs.Add(6, "alter table wifi_markers add column isDeleted bit default 0");
            DBUpdateSQLs.Add(7, "alter table line_points add column surveyType int default 0");
            DBUpdateSQLs.Add(8, "alter table project_lines add column LineName nvarchar");

            String MCS11ACSTRING = Properties.Resources.wifi7_ac_mcs_index;
            DBUpdateSQLs.Add(9, MCS11ACSTRING);

        }

        /// <summary>
        /// Runs only when the base initializer has just created the file, before InitializeDatabase
        /// reads the version row.
        /// </summary>
        protected override void Seed(DBContext context)
        {
            if (context.ShouldUpdateDatabase)
            {
                logger.Debug("WFSDBInitializer - Seed method called...");
                String sqlt = Properties.Resources.mcs_insert_1stream;
                context.Database.ExecuteSqlCommand(sqlt);
            }
            else
            {
                logger.Debug("WFSDBInitializer - Seed method called but migration not needed...");
            }
            base.Seed(context);
        }

        public override void InitializeDatabase(DBContext context)
        {
            base.InitializeDatabase(context);

            // Files opened with migrateDB false skip every step: a missing version row is written
            // as the latest version, so later opens with migration on treat the file as current.
            if (!context.ShouldUpdateDatabase)
            {
                logger.Debug("WFSDBInitializer - InitializeDatabase method called but migration not needed...");
                // Only a file without a version row gets one; a second row would break every later open.
                if (!context.UserSettingsModel.Any(u => u.PropName == WFSConstant.DB_VERSION))
                {
                    UserSettingsModel sett = new UserSettingsModel { PropName = WFSConstant.DB_VERSION, PropValue = LATEST_DB_VERSION + "" };
                    context.UserSettingsModel.Add(sett);
                    context.SaveChanges();
                }
                return;
            }

            logger.Debug("WFSDBInitializer - InitializeDatabase method called...");


            //Update DB version in UserSetting Table
            //Read DB version and execute necessary SQLs
            String dbVersion = context.UserSettingsModel.Where(u => u.PropName.Equals(WFSConstant.DB_VERSION)).Select(u => u.PropValue).SingleOrDefault();

            bool isInitial = false;
            // A missing or empty value is recorded as version 1, so every step from 2 up is
            // attempted.
            if (String.IsNullOrEmpty(dbVersion))
            {
                logger.Debug("No version info found, meaning it's an up to date fresh database (via structure). Updating version to very initial one as: 1");
                UserSettingsModel sett = new UserSettingsModel { PropName = WFSConstant.DB_VERSION, PropValue = "1" };
                context.UserSettingsModel.Add(sett);
                context.SaveChanges();
                isInitial = true;
                dbVersion = "1";
            }

            logger.Debug("Found DB Version as: " + dbVersion);

            //Current DB Version
            int version = Convert.ToInt32(dbVersion);
            // A stored version of 6 runs steps 7, 8 and 9 and then writes 9; 9 or higher does
            // nothing. Convert.ToInt32 above throws on a non-numeric value, which escapes this
            // method.
            if ((version < LATEST_DB_VERSION || isInitial) && DBUpdateSQLs.Count > 0)
            {
                logger.Info("Database update is required so executing updates.....");

                version++;
                for (int i = version; i <= LATEST_DB_VERSION; i++)
                {
                    if (DBUpdateSQLs.ContainsKey(i))
                    {
                        String dbUpdateSQL = "";
                        try
                        {
                            dbUpdateSQL = DBUpdateSQLs[i];
                            // version is set before the step runs, so a failing step is logged and
                            // passed over yet still counts when the version is written back; ALTER
                            // steps adding a column the table already has fail this way.
                            version = i;
                            context.Database.ExecuteSqlCommand(dbUpdateSQL);
                            context.SaveChanges();
                            logger.Debug("Executed SQL for version: " + version + " => " + dbUpdateSQL);
                        }
                        catch (Exception ex)
                        {
                            logger.Error("Failed to executed sql - " + dbUpdateSQL);
                            logger.Error("ERROR: - " + ex.Message);
                        }
                    }
                }

                String DBUpdateSQL = "update user_settings set PropValue=@p0 where PropName=@p1";
                // Parameters bind positionally to @p0 and @p1.
                context.Database.ExecuteSqlCommand(DBUpdateSQL, version.ToString(), WFSConstant.DB_VERSION);
                context.SaveChanges();

                logger.Info("Updated database to: " + version);
            }
            else
            {
                logger.Info("Database is up to date....");
            }
        }
    }
}
