/*
 * Builds the connection Entity Framework asks for, and never reads the name or connection string
 * it is given. If the config has a "ccConnection" entry, its string and provider are used;
 * otherwise it falls back to a SQLite file in the data directory. The provider factory comes from
 * EF's dependency resolver, keyed by provider name, and the connection is returned unopened.
 */
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Infrastructure.DependencyResolution;
using System.Configuration;
using System.Data.SQLite;

namespace CustomersCanvas.Core.Data
{
    public class CcConnectionFactory : IDbConnectionFactory
    {
        public DbConnection CreateConnection(string nameOrConnectionString)
            {
                string connectionString = null;
                string providerName = null;
                if (ConfigurationManager.ConnectionStrings["ccConnection"] == null)
                {
                    // The provider expands |DataDirectory| to the application's data folder.
                    // Foreign Keys=True makes SQLite enforce foreign keys on this connection.
                    connectionString = "data source=|DataDirectory|\\ccdb.sqlite;Foreign Keys=True";
                    providerName = "System.Data.SQLite.EF6";
                }
                else
                {
                    connectionString = ConfigurationManager.ConnectionStrings["ccConnection"].ConnectionString;
                    providerName = ConfigurationManager.ConnectionStrings["ccConnection"].ProviderName;
                }

                    var factory = DbConfiguration.DependencyResolver.GetService<DbProviderFactory>(providerName);
                    var conn = factory.CreateConnection();
                    conn.ConnectionString = connectionString;
                    return conn;
            }
    }}
