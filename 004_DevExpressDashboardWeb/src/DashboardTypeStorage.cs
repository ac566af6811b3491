/*
 * Serves dashboards that are defined as compiled Dashboard types. Each registered type is
 * instantiated once and stored under an ID together with a display name. Loading serializes that
 * stored instance to XML, while adding and saving always throw, so callers can only read. The
 * service callbacks find the instance by dashboard ID, forward connection, assembly-loading,
 * data-loading, error, parameter and filter events to it, and return whatever the handlers left in
 * the event arguments.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using DevExpress.DashboardCommon;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DataAccess.Sql;
using DevExpress.Data;
using DevExpress.Data.Filtering;
using DevExpress.DataAccess;

namespace DevExpress.DashboardWeb {
    public class DashboardTypeStorage : IEditableDashboardStorage, IDashboardStorage, IServiceDataConnectionParametersProvider, IServiceCustomParametersProvider {
        Dictionary<string, DashboardRecord> dictionary = new Dictionary<string, DashboardRecord>();
        public DashboardTypeStorage() : base() {
        }
        /// <summary>
        /// Uses the type's short name as the display name.
        /// </summary>
        public void RegisterDashboard(Type dashboardType) {
            RegisterDashboard(dashboardType, dashboardType.Name);
        }
        public void RegisterDashboard(Type dashboardType, string dashboardName) {
            // The default ID is the full type name with dots replaced by hyphens, so
            // "Reports.SalesDashboard" becomes "Reports-SalesDashboard".
            RegisterDashboard(dashboardType, dashboardName, dashboardType.FullName.Replace(".", "-"));
        }
        public void RegisterDashboard(Type dashboardType, string dashboardName, string dashboardId) {
            // Registering the same ID again replaces the earlier record. The type needs a public
            // parameterless constructor and must derive from Dashboard, otherwise the call throws.
            dictionary[dashboardId] = new DashboardRecord {
                Dashboard = (Dashboard)Activator.CreateInstance(dashboardType),
                DashboardName = dashboardName
            };
        }
        protected Dashboard GetDashboard(string id) {
            // The dictionary indexer throws KeyNotFoundException for an ID that was never
            // registered.
            return dictionary[id].Dashboard;
        }
        class DashboardRecord {
            public Dashboard Dashboard { get; set; }
            public string DashboardName { get; set; }
        }
        string IEditableDashboardStorage.AddDashboard(XDocument dashboard, string dashboardName) {
            throw new Exception("Design time dashboards can`t be changed");
        }
        IEnumerable<DashboardInfo> IDashboardStorage.GetAvailableDashboardsInfo() {
            // Names come straight from registration; no dashboard is serialized to build this
            // list.
            return dictionary.Select(kv => new DashboardInfo() { ID = kv.Key, Name = kv.Value.DashboardName });
        }
        XDocument IDashboardStorage.LoadDashboard(string dashboardID) {
            // The shared instance is serialized on every call, so any changes made to it after
            // registration show up in later loads.
            return GetDashboard(dashboardID).SaveToXDocument();
        }
        public void SaveDashboard(string dashboardID, XDocument dashboard) {
            throw new Exception("Design time dashboards can`t be changed");
        }
        DataConnectionParametersBase IServiceDataConnectionParametersProvider.RaiseConfigureDataConnection(string dashboardId, string connectionName, string dataSourceName, DataConnectionParametersBase parameters) {
            // Handlers may replace ConnectionParameters. The value returned is whatever the args
            // hold afterwards, which is the original parameters if no handler changed them.
            DashboardConfigureDataConnectionEventArgs args = new DashboardConfigureDataConnectionEventArgs(connectionName, dataSourceName, parameters);
            var dashboard = GetDashboard(dashboardId);
            if (dashboard != null) {
                dashboard.RaiseConfigureDataConnection(args);
            }
            return args.ConnectionParameters;
        }
        bool IServiceDataConnectionParametersProvider.RaiseCustomAssemblyLoading(string dashboardId, string dataSourceName, string dataSourceComponentName, DevExpress.DataAccess.EntityFramework.BeforeLoadCustomAssemblyEventArgs eventArgs) {
            // The caller's AllowLoading is copied in, and the handlers' final decision is
            // returned.
            DashboardCustomAssemblyLoadingEventArgs args = new DashboardCustomAssemblyLoadingEventArgs(dataSourceName, dataSourceComponentName, eventArgs.ContextName, eventArgs.AssemblyPath, eventArgs.AllowLoading);
            var dashboard = GetDashboard(dashboardId);
            if (dashboard != null) {
                dashboard.RaiseCustomAssemblyLoading(args);
            }
            return args.AllowLoading;
        }
        object IServiceDataConnectionParametersProvider.RaiseDataLoading(string dashboardId, string dataSourceComponentName, string dataSourceName, IEnumerable<IParameter> parameters) {
            var dashboard = GetDashboard(dashboardId);
            if (dashboard != null) {
                // Picks the first data source whose ComponentName matches. If none matches, null
                // is passed on to RaiseDataLoading.
                var ds = dashboard.DataSources.FirstOrDefault(ds1 => ds1.ComponentName == dataSourceComponentName);
                return  dashboard.RaiseDataLoading(ds, parameters);
            }
            return null;
        }
        DataConnectionParametersBase IServiceDataConnectionParametersProvider.RaiseHandleConnectionError(string dashboardId, string dataSourceName, ConnectionErrorEventArgs eventArgs) {
            DashboardConnectionErrorEventArgs args = new DashboardConnectionErrorEventArgs(eventArgs.ConnectionName, dataSourceName, eventArgs.ConnectionParameters, eventArgs.Exception);
            // Handled and Cancel are copied in before the handlers run and copied back out
            // afterwards, so the caller's event args see any changes the handlers make.
            args.Handled = eventArgs.Handled;
            args.Cancel = eventArgs.Cancel;
            var dashboard = GetDashboard(dashboardId);
            if(dashboard != null) {
                dashboard.RaiseConnectionError(args);

                eventArgs.Handled = args.Handled;
                eventArgs.Cancel = args.Cancel;
            }
            return args.ConnectionParameters;
        }
        void IServiceDataConnectionParametersProvider.RaiseValidateCustomSql(string dashboardId, ValidateDashboardCustomSqlQueryEventArgs args) {
            var dashboard = GetDashboard(args.DashboardId);
            if (dashboard != null) {
                dashboard.RaiseValidateCustomSqlQuery(args);
            }
        }
        List<IParameter> IServiceCustomParametersProvider.CustomizeParameters(string dashboardId, List<IParameter> parameters) {
            // Handlers may add to, remove from or replace the parameter list. The list as they
            // leave it is returned.
            CustomParametersEventArgs args = new CustomParametersEventArgs(parameters);
            var dashboard = GetDashboard(dashboardId);
            if (dashboard != null) {
                dashboard.RaiseCustomParameters(args);
            }
            return args.Parameters;
        }

        CriteriaOperator IServiceDataConnectionParametersProvider.RaiseCustomFilterExpression(string dashboardId, CustomFilterExpressionEventArgs eventArgs) {
            var dashboard = GetDashboard(dashboardId);
            if (dashboard != null) {
                // The caller's own args are passed to the handlers, so the FilterExpression they
                // set is the one returned.
                dashboard.RaiseCustomFilterExpression(eventArgs);
            }
            return eventArgs.FilterExpression;
        }

        void IServiceDataConnectionParametersProvider.RaiseDataLoadingError(string dashboardId, DashboardCommon.DataLoadingErrorEventArgs eventArgs) {
            var dashboard = GetDashboard(dashboardId);
            if (dashboard != null) {
                dashboard.RaiseDataLoadingError(eventArgs);
            }
        }
        void IServiceDataConnectionParametersProvider.RaiseExcelDataSourceBeforeFill(string dashboardId, string dataSourceComponentName, string dataSourceName, DevExpress.DataAccess.Excel.BeforeFillEventArgs e) { }
    }
}
