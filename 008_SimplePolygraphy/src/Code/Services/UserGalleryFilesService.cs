/*
 * Builds date categories from the files in a user's image folder. Files are filtered by extension
 * and grouped by their last-write date, shifted by the server time-zone offset. Each group's key
 * is turned into a UTC JSON date string, which serves as both the category Id and DateCreated.
 * GetDateCategoryFiles recomputes the groups from disk and matches on that same string, so a
 * category Id is only useful against the folder contents as they are when it is queried.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using SimplePolygraphy.Code.ImagePicker;

namespace SimplePolygraphy.Code.Services
{
    public class UserGalleryFilesService : IUserGalleryFilesService
    {
        /// <summary>
        /// Adds an empty today category when none exists, unless ensureCreateTodayCategory is
        /// false. Name is left unset on all categories.
        /// </summary>
        public IEnumerable<DateGalleryCategory> GetDateCategories(string userId, string[] allowedExtensions, bool orderByDescending = true, bool ensureCreateTodayCategory = true)
        {
            IEnumerable<IGrouping<DateTime, string>> groups = GetUserFileGroups(userId, allowedExtensions);
            groups = orderByDescending
                ? groups.OrderByDescending(g => g.Key)
                : groups.OrderBy(g => g.Key);

            // This query is deferred: the Any check and each enumeration by the caller rescan the
            // directory, unless the list at the later branch is built.
            IEnumerable<DateGalleryCategory> categories = groups.Select(g =>
            {
                var utcJsonDate = GetUtcJsonDate(g.Key);
                return new DateGalleryCategory
                {
                    Id = utcJsonDate,
                    FileCount = g.Count(),
                    DateCreated = utcJsonDate
                };
            });

            // Today's key comes from the local date directly, without the hour shift applied to
            // file dates.
            DateTime today = DateTime.Now.Date;
            var todayUtcDate = GetUtcJsonDate(today);

            if (!ensureCreateTodayCategory || categories.Any(c => c.Id.Equals(todayUtcDate)))
            {
                return categories;
            }

            var result = categories.ToList();
            var todayCategory = new DateGalleryCategory
            {
                Id = todayUtcDate,
                DateCreated = todayUtcDate
            };

            if (orderByDescending)
            {
                // In descending order the today category is placed first; in ascending order it is
                // placed last. In both cases it sits at the newest end.
                result.Insert(0, todayCategory);
            }
            else
            {
                result.Add(todayCategory);
            }

            return result;
        }

        public IEnumerable<FileInfo> GetDateCategoryFiles(string userId, string categoryId, string[] allowedExtensions)
        {
            // A category Id matches a group only when it equals the same GetUtcJsonDate output
            // that GetDateCategories produced for it. Unknown Ids yield an empty sequence.
            var firstOrDefault = GetUserFileGroups(userId, allowedExtensions)
                .FirstOrDefault(g => GetUtcJsonDate(g.Key).Equals(categoryId));

            if (firstOrDefault == null)
            {
                return Enumerable.Empty<FileInfo>();
            }

            return firstOrDefault.Select(file => new FileInfo(file));
        }
        
        private IEnumerable<IGrouping<DateTime, string>> GetUserFileGroups(string userId, string[] allowedExtensions)
        {
            return GetUserFiles(userId, allowedExtensions)
                .GroupBy(filePath =>
                {
                    var date = File.GetLastWriteTime(filePath);
                    // The last-write time is moved back by the configured offset in hours before
                    // taking the date, so a file written near midnight can land on the
                    // neighbouring day.
                    date = date.AddHours(-TimeUtils.GetServerTimeZoneUtcOffset());

                    return date.Date;
                });
        }

        /// <summary>
        /// The optional path is a subfolder combined under the user's image folder. Only files
        /// directly in that folder are listed, and a missing folder yields an empty sequence.
        /// </summary>
        private IEnumerable<string> GetUserFiles(string userId, string[] allowedExtensions, string path = null)
        {
            string imageFolderPath = UserDataPathResolver.GetImageFolderPath(userId);
            string destinationPath = path != null
                ? Path.Combine(imageFolderPath, path)
                : imageFolderPath;

            if (!Directory.Exists(destinationPath))
            {
                return Enumerable.Empty<string>();
            }

            var files = Directory.EnumerateFiles(destinationPath);
            // A null filter returns every file, while an empty array leaves nothing after
            // filtering.
            if (allowedExtensions == null)
            {
                return files;
            }

            // Entries are normalised by dropping null or empty values, upper-casing and removing
            // duplicates, so "jpg" and "JPG" count once.
            allowedExtensions = allowedExtensions
                .Where(e => !string.IsNullOrEmpty(e))
                .Select(e => e.ToUpper())
                .Distinct()
                .ToArray();

            // The file extension loses its dot and is upper-cased before the lookup: "a.Png"
            // becomes "PNG". A filter entry written as ".png" therefore never matches, and files
            // without an extension are excluded.
            files = files.Where(f => allowedExtensions.Contains(Path.GetExtension(f)?.Replace(".", "").ToUpper()));

            return files;
        }

        private static string GetUtcJsonDate(DateTime date)
        {
            return TimeUtils.JsonUtcDateString(TimeUtils.MilliTimeStampFromCompEra(date));
        }

        public IEnumerable<FileInfo> GetFiles(string userId, string[] allowedExtensions, string path = null)
        {
            return GetUserFiles(userId, allowedExtensions, path).Select(x => new FileInfo(x));
        }
    }
}
