/*
 * Its Categories matches the categories key that StatsCollector writes into UsageStatsAsJson.
 */
using System.Collections.Generic;

namespace StorageStatsLib.Models
{
    public class StorageUsageHistoryRawData
    {
        public List<StorageStatsCategory> Categories { get; set; }
    }
}
