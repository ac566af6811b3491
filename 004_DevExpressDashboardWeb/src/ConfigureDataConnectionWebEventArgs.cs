/*
 * Wraps the connection name, data source name and connection parameters passed to the common base
 * and adds the dashboard identifier, which is set once at construction.
 */
using DevExpress.DashboardCommon;
using DevExpress.DataAccess.ConnectionParameters;

namespace DevExpress.DashboardWeb {
    public class ConfigureDataConnectionWebEventArgs : DashboardConfigureDataConnectionEventArgs {
        public string DashboardId { get; private set; }

        internal ConfigureDataConnectionWebEventArgs(string dashboardId, string connectionName, string dataSourceName, DataConnectionParametersBase connectionParameters) 
            : base (connectionName, dataSourceName, connectionParameters) {
            DashboardId = dashboardId;
        }
    }
}
