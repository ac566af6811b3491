/*
 * Contract for browsing a user's gallery. Date categories come in descending order by default, and
 * today's category is ensured unless the caller opts out. It also lists files per category or
 * path, filtered by allowed extensions.
 */
using SimplePolygraphy.Code.ImagePicker;
using System.Collections.Generic;
using System.IO;

namespace SimplePolygraphy.Code.Services
{
    public interface IUserGalleryFilesService
    {
        IEnumerable<DateGalleryCategory> GetDateCategories(string userId, string[] allowedExtensions, bool orderByDescending = true, bool ensureCreateTodayCategory = true);
        IEnumerable<FileInfo> GetDateCategoryFiles(string userId, string categoryId, string[] allowedExtensions);
        IEnumerable<FileInfo> GetFiles(string userId, string[] allowedExtensions, string path = null);
    }
}
