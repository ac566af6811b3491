/*
 * A named size total; DirectoriesSearchResult creates one per filter at 0 and adds into Size, and
 * UserStorageStats sums them by Title.
 */
namespace StorageStatsLib.Models
{
    public class StorageStatsCategory
    {
        public string Title { get; set; }
        public double Size { get; set; }

        public StorageStatsCategory()
        {
            Title = string.Empty;
            Size = 0.0;
        }

        public StorageStatsCategory(string title)
        {
            Title = title;
            Size = 0.0;
        }

        public StorageStatsCategory(string title, double size)
        {
            Title = title;
            Size = size;
        }
    }
}
