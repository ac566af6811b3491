/*
 * Holds one dashboard document under the fixed ID DashboardID and refuses adds and saves, so
 * editing must go through the adding and saving events.
 */
using DevExpress.DashboardWeb;
using System.Collections.Generic;
using System.Xml.Linq;
namespace DevExpress.DashboardWeb.Native {
	public class SingleDashboardStorage : IEditableDashboardStorage {
		public const string SingleDashboardId = "DashboardID";
		XDocument dashboard;
		public SingleDashboardStorage(XDocument dashboard) {
			this.dashboard = dashboard;
		}
		public string AddDashboard(XDocument dashboard, string dashboardName) {
			throw new System.Exception("The dashboard cannot be added. To add the dashboard, handle the DashboardAdding event.");
		}
		public IEnumerable<DashboardInfo> GetAvailableDashboardsInfo() {
			// Always a single entry, whose ID and name are both the constant.
			return new DashboardInfo[] { new DashboardInfo() { ID = SingleDashboardId, Name = SingleDashboardId } };
		}
		public XDocument LoadDashboard(string dashboardID) {
			// The match is ordinal and case-sensitive: dashboardid, or any other ID, yields null.
			if(dashboardID == SingleDashboardId) {
				return dashboard;
			}
			return null;
		}
		public void SaveDashboard(string dashboardID, XDocument dashboard) {
			throw new System.Exception("The dashboard cannot be saved. To save the dashboard, handle the DashboardSaving event.");
		}
	}
}
