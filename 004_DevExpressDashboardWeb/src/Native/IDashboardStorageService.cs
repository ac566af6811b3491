/*
 * Stores dashboards as XML documents keyed by string IDs. AddDashboard returns a string, and
 * IsAddSupported reports whether adding is offered.
 */
using System.Collections.Generic;
using System.Xml.Linq;

namespace DevExpress.DashboardWeb.Native {
    public interface IDashboardStorageService {
        bool IsAddSupported { get; }
        IEnumerable<DashboardInfo> GetAvailableDashboardsInfo();
        XDocument LoadDashboard(string dashboardID);
        string AddDashboard(XDocument dashboard, string dashboardName);
        void SaveDashboard(XDocument dashboard, string dashboardID);
    }
}
