/*
 * Stand-in for the SQLite.CodeFirst library (not served here), written from the program's callers
 * (WFSDBInitializer, CustomHistory). It creates an SQLite database from the EF store model when
 * the database file does not exist yet: one table per entity set, with its primary key and
 * foreign keys, then runs Seed. EF's own Database.Create() cannot do this on SQLite.
 */
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Metadata.Edm;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.ModelConfiguration.Conventions;
using System.IO;
using System.Linq;
using System.Text;

namespace SQLite.CodeFirst
{
    /// <summary>
    /// Creates the database tables from the model when the SQLite file does not exist, then seeds it.
    /// </summary>
    public class SqliteCreateDatabaseIfNotExists<TContext> : IDatabaseInitializer<TContext> where TContext : DbContext
    {
        /// <summary>
        /// The model builder handed over by the context's OnModelCreating.
        /// </summary>
        protected DbModelBuilder ModelBuilder { get; }

        /// <summary>
        /// Keeps the model builder; SQLite has no rowversion type, so [Timestamp] is not mapped as one.
        /// </summary>
        public SqliteCreateDatabaseIfNotExists(DbModelBuilder modelBuilder)
        {
            ModelBuilder = modelBuilder;
            modelBuilder.Conventions.Remove<TimestampAttributeConvention>();
        }

        /// <summary>
        /// Creates the tables and seeds the database when its file does not exist; an existing file is
        /// left as it is.
        /// </summary>
        public virtual void InitializeDatabase(TContext context)
        {
            string path = GetDataSource(context.Database.Connection);
            if (!string.IsNullOrEmpty(path) && path != ":memory:" && File.Exists(path))
            {
                return;
            }
            string folder = string.IsNullOrEmpty(path) ? null : Path.GetDirectoryName(Path.GetFullPath(path));
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }

            DbModel model = ModelBuilder.Build(context.Database.Connection);
            string ddl = BuildCreateScript(model.StoreModel);

            using (var transaction = context.Database.BeginTransaction())
            {
                context.Database.ExecuteSqlCommand(ddl);
                transaction.Commit();
            }

            using (var transaction = context.Database.BeginTransaction())
            {
                Seed(context);
                context.SaveChanges();
                transaction.Commit();
            }
        }

        /// <summary>
        /// Adds the initial data to a newly created database; does nothing unless overridden.
        /// </summary>
        protected virtual void Seed(TContext context)
        {
        }

        private static string GetDataSource(DbConnection connection)
        {
            var builder = new DbConnectionStringBuilder { ConnectionString = connection.ConnectionString };
            object value;
            if (builder.TryGetValue("Data Source", out value) || builder.TryGetValue("DataSource", out value))
            {
                return Convert.ToString(value);
            }
            return connection.DataSource;
        }

        private static string BuildCreateScript(EdmModel storeModel)
        {
            var tableOf = new Dictionary<EntityType, string>();
            foreach (EntitySet set in storeModel.Container.EntitySets)
            {
                tableOf[set.ElementType] = string.IsNullOrEmpty(set.Table) ? set.Name : set.Table;
            }

            var script = new StringBuilder();
            var indexes = new StringBuilder();
            foreach (EntitySet set in storeModel.Container.EntitySets)
            {
                string table = tableOf[set.ElementType];
                var lines = new List<string>();
                foreach (EdmProperty property in set.ElementType.Properties)
                {
                    lines.Add(ColumnDefinition(property));
                }
                lines.Add("PRIMARY KEY(" + string.Join(", ", set.ElementType.KeyProperties.Select(k => Quote(k.Name))) + ")");

                foreach (AssociationType association in storeModel.AssociationTypes)
                {
                    ReferentialConstraint constraint = association.Constraint;
                    if (constraint == null || constraint.ToRole.GetEntityType() != set.ElementType)
                    {
                        continue;
                    }
                    string principal = tableOf[constraint.FromRole.GetEntityType()];
                    string onDelete = constraint.FromRole.DeleteBehavior == OperationAction.Cascade ? " ON DELETE CASCADE" : "";
                    lines.Add("FOREIGN KEY (" + string.Join(", ", constraint.ToProperties.Select(p => Quote(p.Name))) + ") REFERENCES "
                        + Quote(principal) + "(" + string.Join(", ", constraint.FromProperties.Select(p => Quote(p.Name))) + ")" + onDelete);
                    indexes.Append("CREATE INDEX IF NOT EXISTS " + Quote("IX_" + table + "_" + string.Join("_", constraint.ToProperties.Select(p => p.Name)))
                        + " ON " + Quote(table) + " (" + string.Join(", ", constraint.ToProperties.Select(p => Quote(p.Name))) + ");\n");
                }

                script.Append("CREATE TABLE " + Quote(table) + " (" + string.Join(", ", lines) + ");\n");
            }
            return script.ToString() + indexes.ToString();
        }

        private static string ColumnDefinition(EdmProperty property)
        {
            bool identity = property.IsStoreGeneratedIdentity;
            string type = property.TypeName;
            if (identity && IsIntegerType(type))
            {
                type = "INTEGER";
            }
            else if (property.MaxLength.HasValue && !property.IsMaxLength)
            {
                type += "(" + property.MaxLength.Value + ")";
            }
            string column = Quote(property.Name) + " " + type;
            if (!property.Nullable && !identity)
            {
                column += " NOT NULL";
            }
            return column;
        }

        private static bool IsIntegerType(string type)
        {
            string t = (type ?? "").ToLowerInvariant();
            return t == "int" || t == "integer" || t == "bigint" || t == "smallint" || t == "tinyint";
        }

        private static string Quote(string name)
        {
            return "[" + name + "]";
        }
    }

    /// <summary>
    /// A row of the schema history table the library can keep.
    /// </summary>
    public interface IHistory
    {
        /// <summary>Row id.</summary>
        int Id { get; set; }
        /// <summary>Hash of the model the database was made from.</summary>
        string Hash { get; set; }
        /// <summary>Name of the context the row belongs to.</summary>
        string Context { get; set; }
        /// <summary>When the row was written.</summary>
        DateTime CreateDate { get; set; }
    }
}
