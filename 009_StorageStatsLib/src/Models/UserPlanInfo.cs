/*
 * A plan row from UserPlans; only its Id and Limit are mapped.
 */
namespace StorageStatsLib.Models
{
    public class UserPlanInfo
    {
        public int Id { get; set; }
        public int Limit { get; set; }
    }
}
