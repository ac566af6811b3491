/*
 * Entity Framework context over the user table and the storage history; it maps UserInfo and
 * UserPlanInfo onto existing tables and lists only the columns they use.
 */
using System.Data.Entity;
using StorageStatsLib.Models;

namespace StorageStatsLib.Data
{
    public class DataContext : DbContext
    {
        public DbSet<StorageUsageHistory> StorageHistory { get; set; }

        public DbSet<UserInfo> UsersInfo { get; set; }

        /// <summary>
        /// With no argument the connection comes from the name DefaultConnection; StatsCollector
        /// passes its own string instead.
        /// </summary>
        public DataContext() : base("DefaultConnection") { }

        public DataContext(string conn) : base(conn){}

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder
                .Entity<UserInfo>()
                .Map(m =>
                {
                    // Only these properties map to AspNetUsers columns; any other columns in that
                    // table stay out of the model.
                    m.Properties(u => new
                    {
                        u.Id,
                        u.UserPlanInfoId,
                        u.UseCustomUserPlan,
                        u.CustomLimit,
                        u.DirectoryPath
                    });
                    m.ToTable("AspNetUsers");
                });
            modelBuilder.Entity<UserPlanInfo>()
                .Map(m =>
                 {
                     m.Properties(u => new
                     {
                         u.Id,
                         u.Limit
                     });
                     m.ToTable("UserPlans");
                 });
        }
    }
}
