/*
 * Starts with only a dashboard identifier; handlers may fill in the dashboard XML or type through
 * the public setters.
 */
using System;
namespace DevExpress.DashboardWeb {
    public class DashboardLoadingEventArgs : EventArgs {
        public string DashboardId { get; private set; }
        public string DashboardXml { get; set; }
        public Type DashboardType { get; set; }

        internal DashboardLoadingEventArgs(string dashboardId) {
            DashboardId = dashboardId;
        }
    }
}
