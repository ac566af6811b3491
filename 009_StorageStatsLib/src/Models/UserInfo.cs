/*
 * Columns read from AspNetUsers; UserPlanInfoId, stored as UserPlanId, links Plan, whose Limit
 * applies unless UseCustomUserPlan selects CustomLimit.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace StorageStatsLib.Models
{
    public class UserInfo
    {
        public string Id { get; set; }

        [Column("UserPlanId")]
        public int UserPlanInfoId { get; set; }

        public bool UseCustomUserPlan { get; set; }
        public int CustomLimit { get; set; }
        public virtual UserPlanInfo Plan { get; set; }
        public string DirectoryPath { get; set; }
    }
}
