/*
 * Creates five files of fixed length under one user's folder in the tenants root, adds a database
 * row for that user with a plan limit of 1 if none exists, then collects the stats and prints
 * them. The setup comes first so that the collection sees both the files and the user. Collection
 * and every query run inside the using block of FileSearchServer, which is disposed after the last
 * query. The asynchronous API calls are awaited with .Result, because Main is synchronous.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using FileSearchService;
using StorageStatsLib;
using StorageStatsLib.Api;
using StorageStatsLib.Data;
using StorageStatsLib.Models;

namespace StorageStatsExample
{
    /// <summary>
    /// Makes one user's folders with files of known sizes, collects the stats into the database and prints them.
    /// Needs the database of App.config (.ci/start-mariadb starts it).
    /// </summary>
    public static class Program
    {
        private const string UserId = "0b7a5a53-1c2d-4e5f-8a9b-0c1d2e3f4a5b";
        /// <summary>
        /// Integer division truncates 1073741824 / 100 to 10737418 bytes, so the five files total
        /// 15 * 10737418 = 161061270 bytes, slightly under 0.15 GB.
        /// </summary>
        private const long HundredthOfGb = 1024L * 1024 * 1024 / 100;

        public static void Main()
        {
            var userFolder = Path.Combine(ConfigurationManager.AppSettings["TenantsRootFolder"], UserId);
            MakeFile(Path.Combine(userFolder, "ProductTemplates", "fonts", "font.otf"), 1 * HundredthOfGb);
            MakeFile(Path.Combine(userFolder, "UserDataFolder", "design1", "images", "photo.jpg"), 5 * HundredthOfGb);
            MakeFile(Path.Combine(userFolder, "ProductTemplates", "designs", "card.psd"), 2 * HundredthOfGb);
            MakeFile(Path.Combine(userFolder, "UserDataFolder", "design1", "states", "state.st"), 3 * HundredthOfGb);
            MakeFile(Path.Combine(userFolder, "PublicGalleryFolder", "public.png"), 4 * HundredthOfGb);

            using (var context = new DataContext())
            {
                // Adds the row only when the key is missing, so a second run keeps the existing
                // row and its plan unchanged.
                if (context.UsersInfo.Find(UserId) == null)
                {
                    context.UsersInfo.Add(new UserInfo { Id = UserId, Plan = new UserPlanInfo { Limit = 1 } });
                    context.SaveChanges();
                }
            }

            using (new FileSearchServer(ConfigurationManager.AppSettings["TenantsRootFolder"], ConfigurationManager.AppSettings["SearchServiceUrl"]))
            {
                new StatsCollector("DefaultConnection").CollectStats();

                var api = new StorageStatsApi();
                var stats = api.GetSingleUserStats(UserId, 1).Result;
                Console.WriteLine("User " + UserId + ", used " + stats.TotalUsedSpace + " GB:");
                stats.Categories.ForEach(x => Console.WriteLine("  " + x.Title + ": " + x.Size + " GB"));

                // A window from one day before to one day after the current UTC time takes in the
                // rows the collection above has just written.
                foreach (var row in api.GetUserStorageHistory(UserId, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1)))
                {
                    Console.WriteLine("History " + row.TimeStamp + ": " + row.Data);
                }

                Console.WriteLine("Average exceeding of a 0.1 GB limit: " +
                    api.GetAverageExceeding(UserId, 0.1, DateTime.UtcNow.AddDays(-1), DateTime.UtcNow.AddDays(1)) + " GB");

                var users = new List<UserShortInfo> { new UserShortInfo { Id = UserId, Limit = 1 } };
                foreach (var user in api.GetAdminStats(users).Result)
                {
                    Console.WriteLine("Admin stats " + user.Key + ": " + user.Value + " GB");
                }
            }
        }

        private static void MakeFile(string path, long size)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            // File.Create truncates any existing file, and SetLength then gives it the exact size
            // without writing data, so a rerun leaves the same sizes.
            using (var file = File.Create(path))
            {
                file.SetLength(size);
            }
        }
    }
}
