using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.SqlServer;

namespace CustomersCanvas.Core.Data
{
    public class CcDbContext : DbContext
    {
        public CcDbContext()
            : base("ccConnection")
        {
        }

        public DbSet<Token> Tokens { get; set; }
        public DbSet<SchemaInfo> SchemaInfoes { get; set; }

        public static void Initialize()
        {
            using (var ctx = new CcDbContext())
            {
                var databaseInitializer = new CcDatabaseInitializer(ctx);
                databaseInitializer.EnsureDbExists();
                databaseInitializer.ApplyMigrations(ctx);
            }
        }

        private void FixEfProviderServicesProblem()
        {
            //The Entity Framework provider type 'System.Data.Entity.SqlServer.SqlProviderServices' for the 'System.Data.SqlClient' ADO.NET provider could not be loaded. 
            //Make sure the provider assembly is available to the running application. 
            //See http://go.microsoft.com/fwlink/?LinkId=260882 for more information
            //https://stackoverflow.com/a/33197430

            // referencing the provider keeps the SqlServer provider assembly loaded.
            var dummy = SqlProviderServices.Instance;
        }
    }
}
