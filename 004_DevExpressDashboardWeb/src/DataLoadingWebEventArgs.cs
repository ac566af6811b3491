/*
 * Passes data source component name, data source name and parameters to the common loading base,
 * adding a dashboard identifier set only by the internal constructor.
 */
using System.Collections.Generic;
using DevExpress.DashboardCommon;
using DevExpress.Data;

namespace DevExpress.DashboardWeb {
    public class DataLoadingWebEventArgs : DataLoadingEventArgs {
        public string DashboardId { get; private set; }

        internal DataLoadingWebEventArgs(string dashboardId, string dataSourceComponentName, string dataSourceName, IEnumerable<IParameter> parameters) 
            : base(dataSourceComponentName, dataSourceName, parameters) {
            DashboardId = dashboardId;
        }
    }
}
