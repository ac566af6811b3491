/*
 * Keeps dashboards in an in-process dictionary keyed by ID and raises DashboardSave whenever a
 * save is accepted. RegisterDashboard uses the same create-only path as adding a dashboard, so
 * registering an ID that already exists is ignored.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace DevExpress.DashboardWeb {
    public class DashboardInMemoryStorage : DashboardStorageBase {
        Dictionary<string, XDocument> dashboards = new Dictionary<string, XDocument>();
        public event DashboardSaveEventHandler DashboardSave;
        public void RegisterDashboard(string dashboardID, XDocument dashboard) {
            SaveDashboard(dashboardID, dashboard, true);
        }
        protected override IEnumerable<string> GetAvailableDashboardsID() {
            return dashboards.Keys;
        }

        protected override XDocument LoadDashboard(string dashboardID) {
            XDocument document = null;
            if (!dashboards.TryGetValue(dashboardID, out document))
                return null;
            return document;
        }

        protected override void SaveDashboard(string dashboardID, XDocument dashboard, bool createNew) {
            // A save is accepted only to create a new ID or to update an existing one. The event
            // fires only after the dictionary has changed, and its sender is null.
            if (createNew ^ dashboards.ContainsKey((dashboardID))) {
                dashboards[dashboardID] = dashboard;
                if(DashboardSave != null) {
                    DashboardSave(null, new SaveDashboardEventArgs(dashboardID, dashboard));
                }
            }
        }
    }
}
