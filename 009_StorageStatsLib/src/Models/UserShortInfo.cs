/*
 * Per-user values that StatsCollector projects: id, effective limit and directory path.
 */
namespace StorageStatsLib.Models
{
    public class UserShortInfo
    {
        public string Id { get; set; }
        public int Limit { get; set; }
        public string DirectoryPath { get; set; }
    }
}
