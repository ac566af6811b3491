/*
 * Passes data source component, data source and table names to the common base and adds a
 * dashboard identifier fixed by the internal constructor.
 */
using DevExpress.DataAccess;
namespace DevExpress.DashboardWeb {
    public class CustomFilterExpressionWebEventArgs : CustomFilterExpressionEventArgs {
        public string DashboardId { get; private set; }

        internal CustomFilterExpressionWebEventArgs(string dashboardId, string dataSourceComponentName, string dataSourceName, string tableName) 
            : base(dataSourceComponentName, dataSourceName, tableName) {
            DashboardId = dashboardId;
        }
    }
}
