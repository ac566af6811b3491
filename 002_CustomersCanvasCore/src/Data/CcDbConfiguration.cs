/*
 * Configures Entity Framework 6 to run on SQLite. It registers provider services and provider
 * factories under both SQLite invariant names, sets CcConnectionFactory as the default connection
 * factory and turns off the database initializer for CcDbContext. The two helper methods add
 * matching rows to the system.data configuration table, but only when no row with the same
 * invariant name is already present.
 */
using System.Configuration;
using System.Data;
using System.Data.Entity;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace CustomersCanvas.Core.Data
{
    public class CcDbConfiguration : DbConfiguration
    {
        public CcDbConfiguration()
        {
            // Provider services come from the EF6 SQLite factory, yet are registered under the
            // plain "System.Data.SQLite" invariant name.
            SetProviderServices("System.Data.SQLite", SQLiteProviderFactory.Instance.GetService(typeof(System.Data.Entity.Core.Common.DbProviderServices)) as System.Data.Entity.Core.Common.DbProviderServices);
            AddSqlLiteProviderFactoryEF6();
            AddSqlLiteProviderFactory();
            // Mono hands out a new system.data DataSet on each read, so the rows above get lost there; EF's own registry keeps them.
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetDefaultConnectionFactory(new CcConnectionFactory());
            // Passing null turns off EF's automatic initialization for CcDbContext, so EF itself
            // neither creates nor checks the database.
            SetDatabaseInitializer<CcDbContext>(null);
        }

        private void AddSqlLiteProviderFactoryEF6()
        {
            string invariantName = "System.Data.SQLite.EF6";
            string description = @".NET Framework Data Provider for SQLite (Entity Framework 6)";
            string name = "SQLite Data Provider (Entity Framework 6)";
            string typeName = "System.Data.SQLite.EF6.SQLiteProviderFactory, System.Data.SQLite.EF6";

            var needAdd = true;
            var dataSet = ConfigurationManager.GetSection("system.data") as DataSet;

            // Scans the section's first table for the invariant name, so that building this
            // configuration again adds no duplicate row.
            foreach (var dataRow in dataSet.Tables[0].Rows)
            {
                var row = (DataRow)dataRow;
                var tmp = row["InvariantName"] as string;
                if (tmp == invariantName)
                {
                    needAdd = false;
                    break;
                }

            }

            if (needAdd)
            {
                // Values go in column order: name, description, invariant name, assembly-qualified
                // type name.
                dataSet.Tables[0].Rows.Add(name, description, invariantName, typeName);
            }
        }

        /// <summary>
        /// Same check-then-add as the EF6 helper, for the plain ADO.NET SQLite factory.
        /// </summary>
        private void AddSqlLiteProviderFactory()
        {
            string invariantName = "System.Data.SQLite";
            string description = @".NET Framework Data Provider for SQLite";
            string name = "SQLite Data Provider";
            string typeName = "System.Data.SQLite.SQLiteFactory, System.Data.SQLite";

            var needAdd = true;
            var dataSet = ConfigurationManager.GetSection("system.data") as DataSet;

            foreach (var dataRow in dataSet.Tables[0].Rows)
            {
                var row = (DataRow)dataRow;
                var tmp = row["InvariantName"] as string;
                if (tmp == invariantName)
                {
                    needAdd = false;
                    break;
                }

            }

            if (needAdd)
            {
                dataSet.Tables[0].Rows.Add(name, description, invariantName, typeName);
            }
        }
    }
}
