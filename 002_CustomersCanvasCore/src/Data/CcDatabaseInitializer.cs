/*
 * Brings a database's schema up to a fixed version by running hand-written SQL, in the dialect
 * that matches whether the context's connection is SQLite or SQL Server. The constructor builds
 * the per-version command lists for versions 2 to 6 from the connection type of the context it
 * receives. EnsureDbExists creates the SchemaInfoes table and records version 1 when querying that
 * table fails. ApplyMigrations then reads the highest recorded version and runs each later step in
 * order, so EnsureDbExists has to run before it on a fresh database.
 */
using System;
using System.Collections.Generic;
using System.Collections;
using System.Linq;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core;

namespace CustomersCanvas.Core.Data
{
    public class CcDatabaseInitializer
    {
        /// <summary>
        /// This is the version ApplyMigrations stops at. Raising it needs a matching Migrations
        /// entry, because the dictionary lookup throws KeyNotFoundException for a version that has
        /// none.
        /// </summary>
        private const int _requiredDatabaseVersion = 6;
        private readonly CcDbContext _db;
        /// <summary>
        /// Maps each schema version to the statements that move the database from the previous
        /// version to that one; it is filled once, in the constructor.
        /// </summary>
        private Dictionary<int, IList> Migrations { get; set; }

        #region constructor

        public CcDatabaseInitializer(CcDbContext db)
        {
            _db = db;
            Migrations = new Dictionary<int, IList>();
            MigrationVersion2();
            MigrationVersion3();
            MigrationVersion4();
            MigrationVersion5();
            MigrationVersion6();
        }

        #endregion

        /// <summary>
        /// The statements were chosen for the constructor's context's connection type but run on
        /// db, so both contexts need the same provider.
        /// </summary>
        public void ApplyMigrations(CcDbContext db)
        {
            int currentVersion = 0;
            if (db.SchemaInfoes.Any())
                currentVersion = db.SchemaInfoes.Max(x=> x.Version);

            // Example: if the highest recorded version is 3, the loop runs the lists for 4, 5 and
            // 6, recording each version in turn.
            while (currentVersion < _requiredDatabaseVersion)
            {
                ++currentVersion;
                foreach (string sql in Migrations[currentVersion])
                {
                    db.Database.ExecuteSqlCommand(sql);
                }
                // Each version is saved right after its own statements. A failure in a later step
                // leaves the earlier versions recorded, so a rerun resumes from there.
                db.SchemaInfoes.Add(new SchemaInfo { Version = currentVersion });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Creates the version-tracking table and marks the base schema as version 1, so
        /// ApplyMigrations begins at version 2.
        /// </summary>
        private void InitDatabase()
        {
            string sql = null;
            if (_db.Database.Connection is SQLiteConnection)
                sql = "CREATE TABLE \"SchemaInfoes\" (\"Id\" INTEGER PRIMARY KEY  AUTOINCREMENT  NOT NULL , \"Version\" INTEGER)";
            else if (_db.Database.Connection is SqlConnection)
                sql = "CREATE TABLE \"SchemaInfoes\" (\"Id\" INTEGER IDENTITY(1,1) NOT NULL , \"Version\" INTEGER)";

            _db.Database.ExecuteSqlCommand(sql);
            _db.SchemaInfoes.Add(new SchemaInfo { Version = 1 });
            _db.SaveChanges();
        }

        private void MigrationVersion2()
        {
            var commands = new List<string>();
            // Version 2 creates the Tokens table; SQLite stores ExpireTime as TEXT while SQL
            // Server uses DateTime.
            if (_db.Database.Connection is SQLiteConnection)
                commands.Add(
                    "CREATE TABLE \"Tokens\" (\"Id\" INTEGER PRIMARY KEY  AUTOINCREMENT  NOT NULL , \"TokenId\" TEXT, \"UserId\" TEXT, \"ExpireTime\" TEXT)");
            else if (_db.Database.Connection is SqlConnection)
                commands.Add(
                    "CREATE TABLE \"Tokens\" (\"Id\" INTEGER Identity(1,1)  NOT NULL , \"TokenId\" NVARCHAR(200), \"UserId\" NVARCHAR(200), \"ExpireTime\" DateTime)");

            Migrations.Add(2, commands);
        }

        private void MigrationVersion3()
        {
            var commands = new List<string>();
            if (_db.Database.Connection is SQLiteConnection)
                commands.Add("ALTER TABLE \"Tokens\" ADD COLUMN \"OriginalSeconds\" INTEGER");
            else if (_db.Database.Connection is SqlConnection)
                commands.Add("ALTER TABLE \"Tokens\" ADD \"OriginalSeconds\" INTEGER");

            Migrations.Add(3, commands);
        }

        private void MigrationVersion4()
        {
            // One statement serves both providers: it backfills the OriginalSeconds column added
            // in version 3 with 0 for existing rows.
            var commands = new List<string> {"UPDATE \"Tokens\" SET \"OriginalSeconds\" = 0 WHERE \"OriginalSeconds\" IS NULL"};
            Migrations.Add(4, commands);
        }

        private void MigrationVersion5()
        {
            var commands = new List<string>();
            // UpdateOnCall is INTEGER in SQLite and BIT in SQL Server, and both default to 0 for
            // existing rows.
            if (_db.Database.Connection is SQLiteConnection)
                commands.Add("ALTER TABLE \"Tokens\" ADD COLUMN \"UpdateOnCall\" INTEGER DEFAULT 0");
            else if (_db.Database.Connection is SqlConnection)
                commands.Add("ALTER TABLE \"Tokens\" ADD \"UpdateOnCall\" BIT DEFAULT 0");

            Migrations.Add(5, commands);
        }

        private void MigrationVersion6()
        {
            var commands = new List<string>();
            if (_db.Database.Connection is SQLiteConnection)
                commands.Add("ALTER TABLE \"Tokens\" ADD COLUMN \"UserData\" Text DEFAULT NULL");
            else if (_db.Database.Connection is SqlConnection)
                commands.Add("ALTER TABLE \"Tokens\" ADD \"UserData\" NVARCHAR(200) DEFAULT NULL");

            Migrations.Add(6, commands);
        }

        public void EnsureDbExists()
        {
            try
            {
                // First() runs a query against SchemaInfoes. When the table is absent, EF wraps
                // the provider's error in EntityCommandExecutionException, and that is taken to
                // mean there is no schema yet.
                _db.SchemaInfoes.First();
            }
            catch (EntityCommandExecutionException)
            {
                InitDatabase();
            }
        }
    }
}
