/*
 * Base for dashboard storages. Subclasses supply listing, loading and saving by ID, and this class
 * builds the public storage interfaces on top of them. A new dashboard gets a generated ID, and
 * its title is set by parsing the XML into a Dashboard, renaming it and serializing it back.
 * Listing parses each stored dashboard only to read its title.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DashboardCommon;

namespace DevExpress.DashboardWeb {
    public abstract class DashboardStorageBase : IEditableDashboardStorage, IDashboardStorage {
        protected abstract IEnumerable<string> GetAvailableDashboardsID();
        protected abstract XDocument LoadDashboard(string dashboardID);
        protected abstract void SaveDashboard(string dashboardID, XDocument dashboard, bool createNew);
        /// <summary>
        /// Tries dashboard1, dashboard2 and so on until IsDashboardIdValid accepts one. If
        /// dashboard1 and dashboard2 are taken, the result is dashboard3. The list of existing IDs
        /// is fetched once, before the loop starts.
        /// </summary>
        protected virtual string GenerateID() {
            var availableDashboardId = GetAvailableDashboardsID();
            string genId;
            int idx = 1;
            do {
                genId = string.Format("{0}{1}", "dashboard", idx++);
            } while(!IsDashboardIdValid(genId, availableDashboardId));
            return genId;
        }

        protected virtual bool IsDashboardIdValid(string newDashboardId, IEnumerable<string> avaliableDashboardId) {
            return !avaliableDashboardId.Contains(newDashboardId);
        }

        protected string AddDashboard(XDocument dashboard) {
            string newDashboardId = GenerateID();
            SaveDashboard(newDashboardId, dashboard, true);
            return newDashboardId;
        }

        /// <summary>
        /// Returns null when the XML cannot be loaded into a Dashboard, disposing any partly built
        /// instance first. Callers treat null as a dashboard with no readable title.
        /// </summary>
        Dashboard CreateInstance(XDocument dashboard) {
            Dashboard d = null;
            try {
                d = new Dashboard();
                d.LoadFromXDocument(dashboard);
                return d;
            } catch {
                if(d != null)
                    d.Dispose();
                return null;
            }
        }
        IEnumerable<DashboardInfo> IDashboardStorage.GetAvailableDashboardsInfo() {
            var availableDashboards = GetAvailableDashboardsID() ?? new string[0];
            // The sequence is lazy: each dashboard is loaded and parsed only as the result is
            // enumerated. Name stays null for any ID whose XML cannot be parsed, because the using
            // block accepts a null instance.
            return availableDashboards.Select(id => {string name = null; using(Dashboard d = CreateInstance(LoadDashboard(id))) { if(d != null) name = d.Title.Text; }  return new DashboardInfo { ID = id, Name = name }; });
        }
        XDocument IDashboardStorage.LoadDashboard(string dashboardID) {
            return LoadDashboard(dashboardID);
        }
        void IDashboardStorage.SaveDashboard(string dashboardID, XDocument dashboard) {
            // Passes createNew as false, so in the file and in-memory storages this call only
            // updates entries that already exist.
            SaveDashboard(dashboardID, dashboard, false);
        }
        string IEditableDashboardStorage.AddDashboard(XDocument dashboard, string dashboardName) {
            // If the XML cannot be parsed, the dashboard is stored unchanged and the given name is
            // not applied.
            using(Dashboard d = CreateInstance(dashboard)) {
                if(d != null) {
                    d.Title.Text = dashboardName;
                    dashboard = d.SaveToXDocument();
                }
            }
            return AddDashboard(dashboard);
        }
    }
}
