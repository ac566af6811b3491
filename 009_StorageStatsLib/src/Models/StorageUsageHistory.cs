/*
 * One stored snapshot of a user's usage: the database fills the Guid key, and the categories are
 * kept as a JSON string.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace StorageStatsLib.Models
{
    public class StorageUsageHistory
    {
        [DatabaseGenerated(DatabaseGeneratedOption.Identity)]
        public Guid Id { get; set; }
        [MaxLength(128)]
        public string UserId { get; set; }
        public DateTime TimeStamp { get; set; }
        public string UsageStatsAsJson { get; set; }
    }
}
