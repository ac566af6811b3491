/*
 * Takes a snapshot of every user's storage usage. It projects each user's id, directory and
 * effective limit, then asks StorageStatsApi for one user's stats at a time. Each result becomes a
 * history row with a shared timestamp, and all rows are saved in one SaveChanges at the end. A
 * user whose lookup throws is logged and skipped, so the other users' rows are still saved.
 */
using NLog;
using StorageStatsLib.Api;
using StorageStatsLib.Data;
using StorageStatsLib.Models;
using System;
using System.Data.Entity;
using System.Linq;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace StorageStatsLib
{
    public class StatsCollector
    {
        private readonly string _connectionString;
        private StorageStatsApi _api;
        private Logger _logger;

        public StatsCollector(string connString, Logger logger = null)
        {
            _connectionString = connString;
            // The API always gets its own named NLog logger; _logger may be null, so every use of
            // it goes through ?.
            _api = new StorageStatsApi(LogManager.GetLogger("StorageStatisticLogTarget"));
            _logger = logger;
        }

        public void CollectStats()
        {
            using (var context = new DataContext(_connectionString))
            {
                // Both settings apply to the whole context; AddRange still marks the new rows as
                // Added, so they are inserted.
                context.Configuration.AutoDetectChangesEnabled = false;
                context.Configuration.ValidateOnSaveEnabled = false;

                var users = context.UsersInfo
                    .AsNoTracking()
                    .Include(x => x.Plan)
                    .Select(x => new UserShortInfo
                                           {
                                               Id = x.Id,
                                               DirectoryPath = x.DirectoryPath,
                                               Limit = x.UseCustomUserPlan ? x.CustomLimit : x.Plan.Limit
                                           });

                // Count() runs a separate query from the one the foreach below runs.
                _logger?.Info("Collecting stats for " + users.Count() + " users");
                var logsToUpload = new List<StorageUsageHistory>();
                // Taken once, so every row from this run shares the same timestamp.
                var usageCollectionDateTime = DateTime.UtcNow;
                foreach (var user in users)
                {
                    try
                    {
                        _logger?.Info("Collecting stats for user: " + user.Id);
                        var stats = new StorageUsageHistory();
                        // .Result blocks until the call finishes; any failure is caught below and
                        // only that user is skipped.
                        var storageStats = _api.GetSingleUserStats(user.Id, user.Limit, user.DirectoryPath).Result;
                        _logger?.Info("Total used:" + storageStats.TotalUsedSpace);
                        stats.TimeStamp = usageCollectionDateTime;
                        stats.UserId = storageStats.UserId;
                        stats.UsageStatsAsJson = JsonConvert.SerializeObject(new
                        {
                            categories = storageStats.Categories.Where(x => x.Title != "Free space")
                        });

                        logsToUpload.Add(stats);
                        _logger?.Info("Collected stats for user: " + user.Id);
                    }
                    catch (Exception ex)
                    {
                        _logger?.Error(ex, "Failed get storage info for user: " + user.Id);
                    }

                }
                context.StorageHistory.AddRange(logsToUpload);
                context.SaveChanges();
            }
        }
    }
}
