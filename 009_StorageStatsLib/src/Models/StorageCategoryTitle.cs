/*
 * Holds the category titles that the stats code uses to build categories and to look them up in
 * stored history JSON.
 */
using System.ComponentModel.DataAnnotations;

namespace StorageStatsLib.Models
{
    public static class StorageCategoryTitle
    {
        public const string Templates = "Templates";
        public const string PublicGallery = "Public gallery";
        public const string Fonts = "Fonts";
        public const string UserDesigns = "User designs";
        public const string Uploads = "Uploads";
        public const string FreeSpace = "Free space";
    }
}
