/*
 * Wraps an optional dashboard storage so that each storage operation also raises a matching event
 * on an IEventStorageProvider. For adding and saving, the event runs first, and a handler that
 * sets Handled replaces the storage call. For listing and loading, the inner storage is queried
 * first and the event then decides the result. When there is neither a handler nor a suitable
 * inner storage, add and save throw InvalidOperationException.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DashboardWeb;
namespace DevExpress.DashboardWeb.Native {
    internal interface IEventStorageProvider {
        void RaiseDashboardLoading(DashboardLoadingWebEventArgs args);
        void RaiseDashboardAdding(DashboardAddingWebEventArgs args);
        void RaiseDashboardSaving(DashboardSavingWebEventArgs args);
        void RaiseRequestDashboardIDs(RequestDashboardIDsWebEventArgs args);
    }
    internal class EventDashboardStorageWrapper : IEditableDashboardStorage {
        readonly IEventStorageProvider events;
        readonly IDashboardStorage innerStorage;
        public IDashboardStorage InnerStorage {
            get { return this.innerStorage; }
        }
        public EventDashboardStorageWrapper(IEventStorageProvider events, IDashboardStorage dashboardStorage) {
            this.events = events;
            this.innerStorage = dashboardStorage;
        }
        /// <summary>
        /// If the handler sets Handled, the ID it placed in the args is returned. Otherwise the XML
        /// taken from the args goes to the inner storage, which must implement
        /// IEditableDashboardStorage.
        /// </summary>
        string IEditableDashboardStorage.AddDashboard(XDocument dashboard, string dashboardName) {
            var args = new DashboardAddingWebEventArgs(dashboard, dashboardName);
            events.RaiseDashboardAdding(args);
            IEditableDashboardStorage editableStorage = innerStorage as IEditableDashboardStorage;
            if(!args.Handled) {
                if(editableStorage != null) {
                    return editableStorage.AddDashboard(args.DashboardXml, dashboardName);
                }
                throw new System.InvalidOperationException("The dashboard cannot be added. To add the dashboard, handle the DashboardAdding event or implement the IEditableDashboardStorage interface, create an instance with the corresponding type and pass it to ASPxDashboard.SetDashboardStorage.");
            }
            return args.DashboardId;
        }
        void IDashboardStorage.SaveDashboard(string dashboardID, XDocument dashboard) {
            var args = new DashboardSavingWebEventArgs(dashboardID, dashboard);
            events.RaiseDashboardSaving(args);
            // An unhandled save goes to the inner storage with the document passed to this method,
            // not one read from the args.
            if(!args.Handled) {
                if(innerStorage != null) {
                    innerStorage.SaveDashboard(dashboardID, dashboard);
                    return;
                }
                throw new System.InvalidOperationException("The dashboard cannot be saved. To save the dashboard, handle the DashboardSaving event or specify a dashboard storage using ASPxDashboard.SetDashboardStorage.");
            }
        }
        IEnumerable<DashboardInfo> IDashboardStorage.GetAvailableDashboardsInfo() {
            // With no inner storage the event receives an empty list, and whatever DashboardIDs
            // holds after the event is returned.
            List<DashboardInfo> innerDashboards = new List<DashboardInfo>();
            if(innerStorage != null) {
                innerDashboards = innerStorage.GetAvailableDashboardsInfo().ToList();
            }
            var args = new RequestDashboardIDsWebEventArgs(innerDashboards);
            events.RaiseRequestDashboardIDs(args);
            return args.DashboardIDs;
        }
        XDocument IDashboardStorage.LoadDashboard(string dashboardID) {
            // Stays null when there is no inner storage. The loading event then decides the
            // result, and null is returned if the event supplies no XML.
            XDocument xml = null;
            if(innerStorage != null) {
                xml = innerStorage.LoadDashboard(dashboardID);
            }
            var args = new DashboardLoadingWebEventArgs(dashboardID, xml);
            events.RaiseDashboardLoading(args);
            return args.DashboardXml;
        }
    }
}
