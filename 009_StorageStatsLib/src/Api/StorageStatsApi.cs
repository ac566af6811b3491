/*
 * Computes per-user storage usage by sending regex path searches, built from each user's
 * configured folders, to an HTTP search service whose URL comes from app settings, and falls back
 * to stored history rows in the database. GetSingleUserStats and GetAdminStats call the private
 * directory fetchers, which build the request URL through StorageStatsApiHelper, run RequestHandle
 * on a background task and stop waiting after the SearchServiceTimeout setting (30 seconds when
 * unset). The single-user path sorts the returned folders into categories through a list of
 * StatsCategoryFilter and appends a free-space entry. The history methods read StorageHistory rows
 * whose JSON holds per-category sizes. Both endpoint templates are fixed in the constructor and
 * shared by every call.
 */
using CommonLib.Classes;
using CommonLib.Helpers;
using Newtonsoft.Json;
using NLog;
using StorageStatsLib.Data;
using StorageStatsLib.Models;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace StorageStatsLib.Api
{
    public class StorageStatsApi
    {
        private readonly HttpClient _httpClient;
        /// <summary>
        /// URL template whose {0} placeholder receives the regex search term. It is empty when
        /// SearchServiceUrl is unset, and an empty endpoint makes the fetchers return an empty
        /// result without sending a request.
        /// </summary>
        private readonly string _endpoint;
        /// <summary>
        /// Same template built from NewSearchServiceUrl. It is used only for single-user lookups
        /// whose custom folder is a UNC path beginning with two backslashes.
        /// </summary>
        private readonly string _relocatedEndpoint;
        /// <summary>
        /// May be null. Every use goes through the null-conditional operator.
        /// </summary>
        private readonly ILogger _logger;

        /// <summary>
        /// Leaves the logger null, so timeouts and request failures are not logged.
        /// </summary>
        public StorageStatsApi()
        {
            var url = ConfigurationManager.AppSettings["SearchServiceUrl"];
            // The ^ and $ around {0} anchor the regex to the whole path. string.Format fills the
            // placeholder later.
            _endpoint = String.IsNullOrEmpty(url) ? String.Empty : url + "?search=^{0}$&regex=1&json=1&path_column=1&size_column=1";
            var relocatedUrl = ConfigurationManager.AppSettings["NewSearchServiceUrl"];
            _relocatedEndpoint = String.IsNullOrEmpty(relocatedUrl) ? String.Empty : relocatedUrl + "?search=^{0}$&regex=1&json=1&path_column=1&size_column=1";
            _httpClient = new HttpClient();
            _logger = null;
        }

        public StorageStatsApi(ILogger logger)
        {
            var url = ConfigurationManager.AppSettings["SearchServiceUrl"];
            _endpoint = String.IsNullOrEmpty(url) ? String.Empty : url + "?search=^{0}$&regex=1&json=1&path_column=1&size_column=1";
            var relocatedUrl = ConfigurationManager.AppSettings["NewSearchServiceUrl"];
            _relocatedEndpoint = String.IsNullOrEmpty(relocatedUrl) ? String.Empty : relocatedUrl + "?search=^{0}$&regex=1&json=1&path_column=1&size_column=1";
            _httpClient = new HttpClient();
            _logger = logger;
        }


        /// <summary>
        /// Returns live stats when the search service reports at least one non-empty folder.
        /// Otherwise it returns the newest snapshot from the last seven days that has a positive
        /// category size. If there is no such snapshot, it returns zeroed categories with the whole
        /// limit as free space.
        /// </summary>
        public async Task<UserStorageStats> GetSingleUserStats(string userId, double userStorageLimit, string customUserPath = null)
        {
            var storageResponse = await GetSingleUserDirectories(userId, _logger, customUserPath).ConfigureAwait(false);

            // A null result means the request threw. A zero count also arises when every returned
            // folder had size zero, because GetSingleUserDirectories removes those folders.
            if (storageResponse == null || storageResponse.FoldersCount == 0)
            {
                //try to get stats from DB
                using (var dbContext = new DataContext())
                {
                    var minRange = DateTime.UtcNow.AddDays(-7);
                    var maxRange = DateTime.UtcNow;

                    // ToList runs the database query before the JSON is deserialized in memory.
                    // The rows are sorted ascending, so LastOrDefault picks the latest snapshot
                    // that has any nonzero category.
                    var storageHistoryRaw = dbContext.StorageHistory.AsNoTracking()
                        .Where(x => x.UserId == userId && x.TimeStamp >= minRange && x.TimeStamp <= maxRange)
                        .OrderBy(x => x.TimeStamp)
                        .ToList()
                        .Select(x => JsonConvert.DeserializeObject<StorageUsageHistoryRawData>(x.UsageStatsAsJson))
                        .Where(x => x.Categories.Any(cat => cat.Size > 0))
                        .LastOrDefault();

                    if (storageHistoryRaw == null)
                    {
                        return new UserStorageStats
                        {
                            UserId = userId,
                            TotalUsedSpace = 0,
                            Categories =
                                new List<StorageStatsCategory>(new[]
                                {
                                    new StorageStatsCategory(StorageCategoryTitle.Fonts),
                                    new StorageStatsCategory(StorageCategoryTitle.Uploads),
                                    new StorageStatsCategory(StorageCategoryTitle.Templates),
                                    new StorageStatsCategory(StorageCategoryTitle.UserDesigns),
                                    new StorageStatsCategory(StorageCategoryTitle.PublicGallery),
                                    new StorageStatsCategory(StorageCategoryTitle.FreeSpace, userStorageLimit)
                                })
                        };
                    }

                    // Find yields null for any title that is absent from the stored JSON. Free
                    // space is the limit minus the summed sizes, clamped at zero: a limit of 10
                    // with sizes summing to 7 gives 3, and with sizes summing to 12 gives 0.
                    return new UserStorageStats
                    {
                        UserId = userId,
                        TotalUsedSpace = storageHistoryRaw.Categories.Sum(s => s.Size),
                        Categories =
                            new List<StorageStatsCategory>
                            {
                                storageHistoryRaw.Categories.Find(x => x.Title == StorageCategoryTitle.Fonts),
                                storageHistoryRaw.Categories.Find(x => x.Title == StorageCategoryTitle.Uploads),
                                storageHistoryRaw.Categories.Find(x => x.Title == StorageCategoryTitle.Templates),
                                storageHistoryRaw.Categories.Find(x => x.Title == StorageCategoryTitle.UserDesigns),
                                storageHistoryRaw.Categories.Find(x => x.Title == StorageCategoryTitle.PublicGallery),
                                new StorageStatsCategory(StorageCategoryTitle.FreeSpace,
                                    userStorageLimit >= storageHistoryRaw.Categories.Sum(s => s.Size)
                                        ? userStorageLimit - storageHistoryRaw.Categories.Sum(s => s.Size)
                                        : 0)
                            }
                    };
                }
            }

            var storageStats = new UserStorageStats
            {
                UserId = userId,
                Categories = new List<StorageStatsCategory>(),
                TotalUsedSpace = 0
            };

            var userConfig = UserHelper.GetUserConfigById(userId, customUserPath);
            var templateFilter = new StatsCategoryFilter(StorageCategoryTitle.Templates, userConfig.Paths.Templates);
            var fontsFilter = new StatsCategoryFilter(StorageCategoryTitle.Fonts, userConfig.Paths.Fonts);
            var filesFilter = new StatsCategoryFilter(StorageCategoryTitle.Uploads,
                userConfig.Paths.UserDesigns.Select(x => x + @"/.*/images").ToList());
            var designFilter = new StatsCategoryFilter(StorageCategoryTitle.UserDesigns,
                userConfig.Paths.UserDesigns.Select(x => x + @"/.*/states").ToList());
            var publicGalleryFilter = new StatsCategoryFilter(StorageCategoryTitle.PublicGallery,
                userConfig.Paths.PublicGallery);

            var allFiltersList =
                new List<StatsCategoryFilter> { fontsFilter, filesFilter, templateFilter, designFilter, publicGalleryFilter };

            // The timeout is in seconds. int.Parse throws if the setting is present but not an
            // integer.
            var timeout = int.Parse(ConfigurationManager.AppSettings["SearchServiceTimeout"] ?? "30");
            // The third argument is a list of zero-size categories, one per filter in the same
            // order. It is passed as the default value to TaskHelper.LimitedTaskOrDefault together
            // with the timeout.
            storageStats.Categories = TaskHelper.LimitedTaskOrDefault(() => storageResponse.CreateStatsCategories(allFiltersList), timeout,
                (new List<StorageStatsCategory>(
                    allFiltersList.Select(x => new StorageStatsCategory(x.Name, 0)).ToList())));

            // Free space is added with the full limit before CalculateUsedSpace runs, so that
            // method sees the complete list.
            storageStats.Categories.Add(new StorageStatsCategory(StorageCategoryTitle.FreeSpace, userStorageLimit));
            storageStats.CalculateUsedSpace();

            return storageStats;
        }

        /// <summary>
        /// Returns each user folder's size keyed by folder name, taken from the primary endpoint.
        /// The size from the relocated service is used instead when the user has a DirectoryPath
        /// and also appears in that result.
        /// </summary>
        public async Task<Dictionary<string, double>> GetAdminStats(List<UserShortInfo> users)
        {
            var storageResponse = await GetAllUsersDirectories(_endpoint).ConfigureAwait(false);

            var newAdminStatsUrl = ConfigurationManager.AppSettings["NewSearchServiceUrl"];
            // When the setting is empty, this URL stays empty and GetAllUsersDirectories returns
            // an empty result without making a request.
            var emptySearchUrl = string.IsNullOrEmpty(newAdminStatsUrl) ? string.Empty : newAdminStatsUrl + "R%3A/storage/hosted_users?search=^{0}$&regex=1&json=1&path_column=1&size_column=1";
            var resultWithExternal = await GetAllUsersDirectories(emptySearchUrl).ConfigureAwait(false);

            // Only the primary result decides whether anything is returned. The relocated result
            // on its own yields an empty dictionary.
            if (storageResponse == null || storageResponse.FoldersCount == 0)
            {
                return new Dictionary<string, double>();
            }

            var userHash = new Dictionary<string, double>();

            foreach (var folder in storageResponse.Folders)
            {
                // For duplicate folder names, only the first occurrence is kept.
                if (!userHash.Keys.Contains(folder.Name))
                {
                    var user = users.FirstOrDefault(x => x.Id == folder.Name);
                    var externalFolder = resultWithExternal?.Folders?.FirstOrDefault(x => x.Name == folder.Name);
                    var folderSize = externalFolder == null || String.IsNullOrEmpty(user?.DirectoryPath) ? folder.Size : externalFolder.Size;

                    // Divides the size by 1024 three times and rounds to two decimals, with
                    // midpoints rounded away from zero. For example, 3221225472 gives 3.
                    userHash.Add(folder.Name, Math.Round(folderSize / 1024 / 1024 / 1024, 2, MidpointRounding.AwayFromZero));
                }
            }

            return userHash;
        }

        /// <summary>
        /// Returns the raw JSON snapshots in the inclusive range, each with its timestamp reduced
        /// to a yyyy-MM-dd string. No ordering is applied.
        /// </summary>
        public List<StorageUsageHistoryDto> GetUserStorageHistory(string userId, DateTime periodStart, DateTime periodEnd)
        {
            var result = new List<StorageUsageHistoryDto>();
            using (var dbContext = new DataContext())
            {
                // AsEnumerable makes the date formatting run in memory rather than inside the
                // database query.
                result = dbContext.StorageHistory
                    .Where(x => x.UserId == userId && x.TimeStamp >= periodStart && x.TimeStamp <= periodEnd)
                    .AsEnumerable()
                    .Select(x => new StorageUsageHistoryDto
                    {
                        Data = x.UsageStatsAsJson,
                        TimeStamp = x.TimeStamp.ToString("yyyy-MM-dd")
                    })
                    .ToList();
            }
            return result;
        }

        /// <summary>
        /// Averages how far each snapshot's summed category size exceeds the limit, with snapshots
        /// under the limit counted as zero. For example, a limit of 10 and sums of 12, 8 and 16
        /// give excesses of 2, 0 and 6, so the average 8/3 rounds to 2.67.
        /// </summary>
        public double GetAverageExceeding(string userId, double storageLimit, DateTime periodStart, DateTime periodEnd)
        {
            double exceeding = 0;
            using (var dbContext = new DataContext())
            {
                exceeding = Math.Round(
                    dbContext.StorageHistory
                        .Where(x => x.UserId == userId && x.TimeStamp >= periodStart && x.TimeStamp <= periodEnd)
                        .AsEnumerable()
                        .Select(x =>
                        {
                            var size = JsonConvert.DeserializeObject<StorageUsageHistoryRawData>(x.UsageStatsAsJson)
                                    .Categories.Sum(s => s.Size);
                            return size;
                        })
                        .DefaultIfEmpty()
                        .Select(x => x > storageLimit ? x - storageLimit : 0)
                        .Average(), 2, MidpointRounding.AwayFromZero);
            }
            return exceeding > 0 ? exceeding : 0;
        }

        /// <summary>
        /// Returns an empty result for an empty endpoint or when the timeout elapses first. Returns
        /// null when the request throws; the exception is logged.
        /// </summary>
        private async Task<DirectoriesSearchResult> GetAllUsersDirectories(string endpoint)
        {
            if (string.IsNullOrEmpty(endpoint))
            {
                return new DirectoriesSearchResult();
            }

            var cancelSource = new CancellationTokenSource();
            var timeout = int.Parse(ConfigurationManager.AppSettings["SearchServiceTimeout"] ?? "30");
            // Fills the placeholder with the escaped tenants root followed by the pattern for
            // hex-group folder names.
            var requestUrl = string.Format(endpoint, StorageStatsApiHelper.GetAllUsersQueryString());

            // The request runs synchronously on a pool thread so that Task.WaitAny can bound it.
            // Because of this, the calling thread blocks instead of awaiting.
            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    return RequestHandle<DirectoriesSearchResult>(requestUrl).ConfigureAwait(false).GetAwaiter()
                        .GetResult();
                }
                catch (Exception e)
                {
                    _logger?.Error(e, "Storage stats service is unavailable");
                }
                return null;
            }, cancelSource.Token);

            // WaitAny returns 0 when the delay finishes first. Cancelling the token at that point
            // does not interrupt a request that is already running.
            if (Task.WaitAny(Task.Delay(timeout * 1000), task) == 0)
            {
                _logger?.Error(new Exception("Storage stats service is unavailable"));
                cancelSource.Cancel();
                cancelSource.Dispose();
                return new DirectoriesSearchResult();
            }

            cancelSource.Dispose();

            // The task has already completed here, so reading Result does not block.
            return task.Result;
        }

        /// <summary>
        /// Returns an empty result when CalculateStorageSpace is missing or false, or when both
        /// endpoints are empty. bool.Parse throws for any non-boolean value.
        /// </summary>
        private async Task<DirectoriesSearchResult> GetSingleUserDirectories(String userId,
            ILogger logger = null, string customTenantsFolder = null)
        {
            if (string.IsNullOrEmpty(ConfigurationManager.AppSettings["CalculateStorageSpace"])
                || !bool.Parse(ConfigurationManager.AppSettings["CalculateStorageSpace"]))
            {
                return new DirectoriesSearchResult();
            }

            if (string.IsNullOrEmpty(_endpoint) && string.IsNullOrEmpty(_relocatedEndpoint))
            {
                return new DirectoriesSearchResult();
            }

            var cancelSource = new CancellationTokenSource();
            var timeout = int.Parse(ConfigurationManager.AppSettings["SearchServiceTimeout"] ?? "30");
            var requestUrl = string.Empty;

            // Custom folders that start with two backslashes go to the relocated endpoint. All
            // others, including a missing folder, use the primary endpoint.
            if (String.IsNullOrEmpty(customTenantsFolder) || !customTenantsFolder.StartsWith(@"\\"))
            {
                requestUrl = string.Format(_endpoint, StorageStatsApiHelper.GetSingleUserQueryString(userId, customTenantsFolder));
            }
            else
            {
                requestUrl = string.Format(_relocatedEndpoint , StorageStatsApiHelper.GetSingleUserQueryString(userId, customTenantsFolder));
            }

            var task = Task.Factory.StartNew(() =>
            {
                try
                {
                    var result = RequestHandle<DirectoriesSearchResult>(requestUrl).ConfigureAwait(false).GetAwaiter().GetResult();

                    // Zero-size folders are removed and the count is recomputed to match.
                    // GetSingleUserStats relies on this count to detect an empty answer.
                    result.Folders = result.Folders.Where(x => x.Size != 0).ToList();
                    result.FoldersCount = result.Folders.Count;
                    return result;
                }
                catch (Exception e)
                {
                    _logger?.Error("Storage stats service is unavailable", e);
                }

                return null;

            }, cancelSource.Token);

            if (Task.WaitAny(Task.Delay(timeout * 1000), task) == 0)
            {
                _logger?.Error(new Exception("Storage stats service is unavailable"));
                cancelSource.Cancel();
                cancelSource.Dispose();
                return new DirectoriesSearchResult();
            }

            cancelSource.Dispose();

            return task.Result;
        }

        /// <summary>
        /// Sends a GET request and streams the JSON body into T. A non-success status throws, with
        /// the URL, method, URI, status and response body in the message.
        /// </summary>
        private async Task<T> RequestHandle<T>(string requestUrl)
        {
            var response = await _httpClient.GetAsync(requestUrl).ConfigureAwait(false);

            if (!response.IsSuccessStatusCode)
            {
                var message = $"Unable {response.RequestMessage.Method} {response.RequestMessage.RequestUri}.\n";
                var status = $"Http status: {response}\n";
                var content = $"Http content: {await response.Content.ReadAsStringAsync()}";
                throw new Exception("Error call storage stats service at url: \n " + requestUrl + " \n " + message + status + content);
            }

            var contentStream = await response.Content.ReadAsStreamAsync().ConfigureAwait(false);
            using (StreamReader streamReader = new StreamReader(contentStream))
            using (JsonReader reader = new JsonTextReader(streamReader))
            {
                JsonSerializer jsonSerializer = new JsonSerializer();

                return jsonSerializer.Deserialize<T>(reader);
            }
        }
    }


    /// <summary>
    /// Names a storage category and lists the path patterns that select folders for it.
    /// GetSingleUserStats passes a list of these to CreateStatsCategories.
    /// </summary>
    public class StatsCategoryFilter
    {
        public StatsCategoryFilter(string name, List<string> folderFilters)
        {
            Name = name;
            FolderFilters = folderFilters;
        }

        public string Name { get; set; }
        public List<string> FolderFilters { get; set; }
    }

    /// <summary>
    /// Builds the regex search terms that are substituted into the endpoint templates.
    /// </summary>
    public static class StorageStatsApiHelper
    {
        /// <summary>
        /// {0} takes the user id after the escaped tenants root. {1} to {4} take the design,
        /// template, font and gallery path alternations.
        /// </summary>
        private const string SingleUserQueryTemplate = @"{0}\\({1}|{2}|{3}|{4})";
        /// <summary>
        /// For custom folders, the folder itself replaces the root and user id, so only the four
        /// path alternations remain.
        /// </summary>
        private const string SingleUserRemoteQueryTemplate = @"({0}|{1}|{2}|{3})";
        /// <summary>
        /// Matches a folder name made of five hex-digit groups of 8, 4, 4, 4 and 12 digits joined
        /// by hyphens.
        /// </summary>
        private const string MultipleUsersQueryTemplate = @"([0-9A-Fa-f]{8}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{4}[-][0-9A-Fa-f]{12})";

        private static string GetDefaultQuery()
        {
            // TenantsRootFolder takes precedence over DefaultSearchQuery. Backslashes are doubled
            // so they stay literal inside the regex.
            return (ConfigurationManager.AppSettings["TenantsRootFolder"] ?? ConfigurationManager.AppSettings["DefaultSearchQuery"]).Replace(@"\", @"\\");
        }

        private static FileManagesUserConfig GetUserConfig(string userId, string customUserPath = null)
        {
            return UserHelper.GetUserConfigById(userId, customUserPath);
        }

        private static string GetRegexByListPath(List<string> list)
        {
            // Each normalized path is wrapped in its own group and the groups are joined as
            // alternatives. For example, paths a and b give "((a)|(b))".
            return @"(" + String.Join("|", list.Select(FileManagesUserConfig.NormalizePath).Select(x => "(" + x + ")")) + @")";
        }

        private static string GetUserDataFolderRegexp(FileManagesUserConfig config)
        {
            // Appends a states/images subfolder suffix to each design path before joining the
            // paths into one alternation.
            return GetRegexByListPath(config.Paths.UserDesigns.Select(x => x + @"\.*\((states)|(images))").ToList());
        }

        private static string GetTemplatesRegexp(FileManagesUserConfig config)
        {
            return GetRegexByListPath(config.Paths.Templates);
        }

        private static string GetFontsRegexp(FileManagesUserConfig config)
        {
            return GetRegexByListPath(config.Paths.Fonts);
        }

        private static string GetPublicGalleryFolderRegexp(FileManagesUserConfig config)
        {
            return GetRegexByListPath(config.Paths.PublicGallery);
        }

        public static string GetSingleUserQueryString(string id , string customTenantsFolder)
        {
            var config = GetUserConfig(id,customTenantsFolder);

            if (!String.IsNullOrEmpty(customTenantsFolder) && customTenantsFolder.StartsWith(@"\\"))
            {
                // Looks for a double backslash followed by a dotted four-part numeric host.
                var match = Regex.Match(customTenantsFolder, @"(\\\\)[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}\.[0-9]{1,3}");

                // The numeric host must open the path. It is then replaced by NewTenantsRootFolder
                // after a trailing backslash is ensured, and all backslashes are doubled for the
                // regex.
                if (!string.IsNullOrEmpty(match.Value) && match.Index == 0)
                {
                    customTenantsFolder =
                        (customTenantsFolder.EndsWith(@"\") ? customTenantsFolder : customTenantsFolder + @"\")
                        .Replace(match.Value, ConfigurationManager.AppSettings["NewTenantsRootFolder"])
                        .Replace(@"\", @"\\");
                }
                else
                {
                    // Other UNC paths only get a trailing backslash and doubled backslashes.
                    customTenantsFolder =
                        (customTenantsFolder.EndsWith(@"\") ? customTenantsFolder : customTenantsFolder + @"\")
                        .Replace(@"\", @"\\");
                }
            }
            else
            {
                // Non-UNC folders are only escaped. A null or empty folder passes through
                // unchanged and selects the default root template below.
                customTenantsFolder = String.IsNullOrEmpty(customTenantsFolder) ? customTenantsFolder : customTenantsFolder.Replace(@"\", @"\\");
            }

            var template = !String.IsNullOrEmpty(customTenantsFolder) ?
                customTenantsFolder + SingleUserRemoteQueryTemplate :
                GetDefaultQuery() + SingleUserQueryTemplate;

            // The argument counts match the templates: five arguments including the id for the
            // root template, and four for the custom-folder template.
            var result = !String.IsNullOrEmpty(customTenantsFolder)
                ? String.Format(template, GetUserDataFolderRegexp(config),
                    GetTemplatesRegexp(config), GetFontsRegexp(config), GetPublicGalleryFolderRegexp(config))
                : String.Format(template, id, GetUserDataFolderRegexp(config),
                    GetTemplatesRegexp(config), GetFontsRegexp(config), GetPublicGalleryFolderRegexp(config));

            return result;
        }

        public static string GetAllUsersQueryString()
        {
            return GetDefaultQuery() + MultipleUsersQueryTemplate;
        }
    }
}
