/*
 * Carries one history entry's time and data, both as text.
 */
namespace StorageStatsLib.Models
{
    public class StorageUsageHistoryDto
    {
        public string TimeStamp { get; set; }
        public string Data { get; set; }
    }
}
