/*
 * Carries the ID and XML of a dashboard that has just been saved; both are set once in the
 * constructor and cannot be changed by callers.
 */
using System;
using System.Xml.Linq;

namespace DevExpress.DashboardWeb {
    public class SaveDashboardEventArgs : EventArgs {
        public string DashboardId { get; private set; }
        public XDocument DashboardXml { get; private set; }
        public SaveDashboardEventArgs(string dashboardId, XDocument dashboardXml) {
            DashboardId = dashboardId;
            DashboardXml = dashboardXml;
        }
    }
}
