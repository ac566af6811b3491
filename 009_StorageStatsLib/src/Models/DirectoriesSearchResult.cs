/*
 * Holds a folder listing read from JSON and sums folder sizes into named categories. Each folder
 * is checked against every filter's path patterns, and matching sizes are added per category under
 * a per-category lock. The totals are then scaled and rounded.
 */
using Newtonsoft.Json;
using StorageStatsLib.Api;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace StorageStatsLib.Models
{
    public class DirectoriesSearchResult
    {
        [JsonProperty(PropertyName = "totalResults")]
        public long FoldersCount;
        [JsonProperty(PropertyName = "results")]
        public List<FolderInfo> Folders;

        public DirectoriesSearchResult()
        {
            Folders = new List<FolderInfo>();
            FoldersCount = 0;
        }

        public List<StorageStatsCategory> CreateStatsCategories(List<StatsCategoryFilter> filters)
        {
            var categories =
                filters.Select(x => new StorageStatsCategory(x.Name, 0.0)).ToList();

            // One lock object per filter, by position, so folders processed at the same time do
            // not lose updates to the same category's Size.
            var lockObjects = filters.Select(_ => new object()).ToList();

            Parallel.ForEach(Folders,
                        new ParallelOptions
                        {
                            MaxDegreeOfParallelism = 5
                        },
                        folderInfo =>
                        {
                            filters.ForEach(filter =>
                            {
                                // If two filters share a name, both add into the first category
                                // with that title.
                                var category = categories.First(y => y.Title == filter.Name);
                                var filteredSize = FilterCategory(filter, folderInfo);

                                lock (lockObjects[categories.IndexOf(category)])
                                {
                                    category.Size += filteredSize;
                                }
                            });
                        });

            categories.ForEach(category =>
            {
                // Turns the summed MiB into GiB at two decimals, so 1536 becomes 1.5.
                category.Size = Math.Round(category.Size / 1024, 2, MidpointRounding.AwayFromZero);
            });

            return categories;
        }

        private double FilterCategory(StatsCategoryFilter filter, FolderInfo folderInfo)
        {
            double cat = 0;
            foreach (string s in filter.FolderFilters)
            {
                // The joined path and the pattern are both lowercased, and backslashes become
                // slashes, so matching ignores case and separator style.
                var path = (Path.Combine(folderInfo.Path, folderInfo.Name).ToLowerInvariant());
                var reg = new Regex(".*/" + s.ToLower());
                if (reg.IsMatch(path.Replace("\\", "/")))
                {
                    // Converts bytes to MiB; a folder adds its size once for each pattern it
                    // matches.
                    cat += folderInfo.Size / 1024 / 1024;
                }
            }
            return cat;
        }
    }
}
