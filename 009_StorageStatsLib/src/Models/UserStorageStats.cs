/*
 * Per-user categories with a used-space total that leaves out the category titled "Free space".
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace StorageStatsLib.Models
{
    public class UserStorageStats
    {
        public string UserId { get; set; }
        public List<StorageStatsCategory> Categories { get; set; } = new List<StorageStatsCategory>();
        public double TotalUsedSpace { get; set; }

        public double CalculateUsedSpace()
        {
            // Rounds to two places, so 1.234 plus 2.005 (3.239) becomes 3.24.
            TotalUsedSpace = Math.Round(Categories.Where(x => x.Title != "Free space").Sum(x => x.Size), 2, MidpointRounding.AwayFromZero);
            return TotalUsedSpace;
        }
    }
}
