/*
 * Tests StorageStatsApi against Tenants folders and DataContext rows. It covers per-user sizes by
 * category in GB, the fallback to the newest stored row when the search service is down, the
 * history for a period, and the average use over a limit. It also covers the admin totals per user
 * folder, the collector that writes a history row, and the regex queries sent to the search
 * service.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using StorageStatsLib;
using StorageStatsLib.Api;
using StorageStatsLib.Data;
using StorageStatsLib.Models;
using Xunit;

namespace StorageStats.Tests
{
    public class StorageStatsApiTests : IDisposable
    {
        /// <summary>
        /// Five categories, in the same order the API lists them. Fonts 0.1 plus Uploads 0.2 gives
        /// 0.3 GB used.
        /// </summary>
        private const string StoredStats =
            "{\"categories\":[{\"Title\":\"Fonts\",\"Size\":0.1},{\"Title\":\"Uploads\",\"Size\":0.2},{\"Title\":\"Templates\",\"Size\":0}," +
            "{\"Title\":\"User designs\",\"Size\":0},{\"Title\":\"Public gallery\",\"Size\":0}]}";

        /// <summary>
        /// Not readonly, because one test swaps it for an instance whose search service is down.
        /// </summary>
        private Tenants _tenants = new Tenants();

        [Fact]
        public void SingleUserStatsAreSizesPerCategoryInGb()
        {
            var id = _tenants.AddUser();

            // AddUser's files give 0.01 to 0.05 GB per category, and Free space comes last.
            var stats = new StorageStatsApi().GetSingleUserStats(id, 2).Result;

            Assert.Equal(
                new[] { "Fonts:0.01", "Uploads:0.05", "Templates:0.02", "User designs:0.03", "Public gallery:0.04", "Free space:2" },
                stats.Categories.Select(x => x.Title + ":" + x.Size));
            // 0.01 + 0.05 + 0.02 + 0.03 + 0.04 = 0.15.
            Assert.Equal(0.15, stats.TotalUsedSpace);
        }

        [Fact]
        public void SingleUserStatsFallBackToTheNewestStoredStatsWhenTheSearchServiceIsDown()
        {
            // The default tenants are disposed first, then replaced by ones that report the search
            // service as down.
            _tenants.Dispose();
            _tenants = new Tenants(searchServiceUp: false);
            var id = _tenants.AddUser();
            var none = Guid.NewGuid().ToString();
            AddHistory(id, DateTime.UtcNow.AddDays(-2), StoredStats);
            // Replace changes only the Fonts value, to 0.7. This older row must lose to the newer
            // one.
            AddHistory(id, DateTime.UtcNow.AddDays(-9), StoredStats.Replace("0.1", "0.7"));

            var api = new StorageStatsApi();
            var stats = api.GetSingleUserStats(id, 1).Result;
            // This id has no rows, so the answer is all zeros, with the whole limit of 1 as free
            // space.
            var empty = api.GetSingleUserStats(none, 1).Result;

            Assert.Equal(
                new[] { "Fonts:0.1", "Uploads:0.2", "Templates:0", "User designs:0", "Public gallery:0", "Free space:0.7" },
                stats.Categories.Select(x => x.Title + ":" + Math.Round(x.Size, 2)));
            // 0.1 + 0.2 is not exactly 0.3 as a double, so the check compares to 6 decimal places.
            Assert.Equal(0.3, stats.TotalUsedSpace, 6);
            Assert.Equal(new[] { 0, 0, 0, 0, 0, 1d }, empty.Categories.Select(x => x.Size));
        }

        [Fact]
        public void HistoryListsTheStoredStatsOfThePeriod()
        {
            var id = Guid.NewGuid().ToString();
            AddHistory(id, new DateTime(2026, 3, 5, 10, 0, 0), StoredStats);
            AddHistory(id, new DateTime(2026, 4, 5, 10, 0, 0), StoredStats);

            // Only the row inside the period is listed.
            var history = new StorageStatsApi().GetUserStorageHistory(id, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31));

            // TimeStamp comes back as a year-month-day string with no time of day.
            Assert.Equal("2026-03-05", history.Single().TimeStamp);
            // Data is the stored JSON, unchanged.
            Assert.Equal(StoredStats, history.Single().Data);
        }

        [Fact]
        public void AverageExceedingCountsOnlyUsageOverTheLimit()
        {
            var id = Guid.NewGuid().ToString();
            AddHistory(id, new DateTime(2026, 3, 5), StoredStats);
            AddHistory(id, new DateTime(2026, 3, 6), StoredStats.Replace("0.2", "0.5"));
            AddHistory(id, new DateTime(2026, 5, 6), StoredStats.Replace("0.2", "9"));

            var api = new StorageStatsApi();

            // Limit 0.4. The first row uses 0.3 and adds nothing. The second uses 0.6 and adds
            // 0.2. Averaged over the two rows, 0.2 / 2 = 0.1. The 9 GB row lies outside the
            // period.
            Assert.Equal(0.1, api.GetAverageExceeding(id, 0.4, new DateTime(2026, 3, 1), new DateTime(2026, 3, 31)));
            // A period with no rows gives 0, not an error.
            Assert.Equal(0, api.GetAverageExceeding(id, 0.4, new DateTime(2027, 3, 1), new DateTime(2027, 3, 31)));
        }

        [Fact]
        public void AdminStatsGiveTheTotalOfEachUserFolder()
        {
            var first = _tenants.AddUser();
            var second = _tenants.NewUser();
            // 30 hundredths of a GB, so 0.3 for this user.
            Tenants.MakeFile(Path.Combine(_tenants.Root, second, "UserDataFolder", "a.png"), 30 * Tenants.HundredthOfGb);
            var notUser = _tenants.NewUser("not-a-user-" + Guid.NewGuid().ToString("N"));
            Tenants.MakeFile(Path.Combine(_tenants.Root, notUser, "b.png"), Tenants.HundredthOfGb);

            // The user list passed in is empty, yet the users are still found from their folders.
            var stats = new StorageStatsApi().GetAdminStats(new List<UserShortInfo>()).Result;

            Assert.False(stats.ContainsKey(notUser));
            Assert.Equal(0.15, stats[first]);
            Assert.Equal(0.3, stats[second]);
        }

        [Fact]
        public void CollectorStoresTheStatsOfEveryUser()
        {
            var id = _tenants.AddUser();
            using (var context = new DataContext())
            {
                // The plan fields are stored, but the collected JSON has no Free space entry.
                context.UsersInfo.Add(new UserInfo { Id = id, UseCustomUserPlan = true, CustomLimit = 3, Plan = new UserPlanInfo { Limit = 1 } });
                context.SaveChanges();
            }

            // The collector gets a connection name and collects for every user.
            new StatsCollector("DefaultConnection").CollectStats();

            using (var context = new DataContext())
            {
                var row = context.StorageHistory.Single(x => x.UserId == id);
                Assert.Equal(
                    "{\"categories\":[{\"Title\":\"Fonts\",\"Size\":0.01},{\"Title\":\"Uploads\",\"Size\":0.05},{\"Title\":\"Templates\",\"Size\":0.02}," +
                    "{\"Title\":\"User designs\",\"Size\":0.03},{\"Title\":\"Public gallery\",\"Size\":0.04}]}",
                    row.UsageStatsAsJson);
                // The collector gives each history row a new, non-empty Guid.
                Assert.NotEqual(Guid.Empty, row.Id);
            }
        }

        [Fact]
        public void SearchQueryNamesTheUserFoldersOfEachCategory()
        {
            // Root's backslashes are doubled so they read as literal backslashes in the regex.
            var root = _tenants.Root.Replace(@"\", @"\\");
            const string categories =
                @"(((UserDataFolder\\.*\\((states)|(images))))|((ProductTemplates\\designs)|(ProductTemplates\\mockups))|((ProductTemplates\\fonts))|((PublicGalleryFolder)))";

            // With no user folder, the query is the root, the user id, then the category
            // alternatives.
            Assert.Equal(root + @"u1\\" + categories, StorageStatsApiHelper.GetSingleUserQueryString("u1", null));
            // A share path whose host is given by number keeps only the share and user parts.
            Assert.Equal(@"\\share\\u1\\" + categories, StorageStatsApiHelper.GetSingleUserQueryString("u1", @"\\10.1.2.3\share\u1"));
            // With a named host, the leading "\\" stays and is escaped to four backslashes.
            Assert.Equal(@"\\\\files\\share\\u1\\" + categories, StorageStatsApiHelper.GetSingleUserQueryString("u1", @"\\files\share\u1"));
            // The all-users query matches any GUID-named folder directly under the root.
            Assert.Equal(root + @"([0-9A-Fa-f]{8}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{12})",
                StorageStatsApiHelper.GetAllUsersQueryString());
        }

        private static void AddHistory(string userId, DateTime timeStamp, string json)
        {
            using (var context = new DataContext())
            {
                context.StorageHistory.Add(new StorageUsageHistory { UserId = userId, TimeStamp = timeStamp, UsageStatsAsJson = json });
                context.SaveChanges();
            }
        }

        public void Dispose()
        {
            _tenants.Dispose();
        }
    }
}
