/*
 * Pairs a dashboard ID with its display name; storages return these when listing dashboards.
 */
namespace DevExpress.DashboardWeb {
    public class DashboardInfo {
        [DevExpressDashboardWebLocalizedDescription("DashboardInfoID")]
        public string ID { get; set; }
        [DevExpressDashboardWebLocalizedDescription("DashboardInfoName")]
        public string Name { get; set; }
    }
}
