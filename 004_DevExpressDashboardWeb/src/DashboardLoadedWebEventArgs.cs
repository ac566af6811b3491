/*
 * Carries a dashboard identifier and its Dashboard object in readonly fields exposed through
 * getters; unlike the sibling argument types it derives directly from EventArgs and its
 * constructor is public.
 */
using DevExpress.DashboardCommon;
using System;

namespace DevExpress.DashboardWeb {
    public class DashboardLoadedWebEventArgs : EventArgs {
        private readonly Dashboard dashboard;
        private readonly string dashboardId;

        public Dashboard Dashboard {
            get { return this.dashboard; }
        }
        public string DashboardId {
            get { return this.dashboardId; }
        }

        public DashboardLoadedWebEventArgs(string dashboardId, Dashboard dashboard) {
            this.dashboardId = dashboardId;
            this.dashboard = dashboard;
        }
    }
}
