/*
 * Wraps an IDashboardStorage so that dashboard XML passing through load, add and save first goes
 * through a transformer function. Each transformer parses the XML into a Dashboard object,
 * converts legacy data sources and writes it back to XML. With the NewService variant, dashboards
 * that keep sensitive connection data are also rejected while
 * DashboardConfigurator.PassCredentials is off. Adding works only when the storage also implements
 * IEditableDashboardStorage, which the constructor checks once.
 */
namespace DevExpress.DashboardWeb.Native {
    using System;
    using System.Collections.Generic;
    using System.Xml.Linq;

    using DevExpress.DataAccess;
    using DevExpress.DataProcessing;
    using DevExpress.DashboardCommon;
    using DevExpress.DashboardCommon.Native;

    using DevExpress.DashboardCommon.Server;

    /// <summary>
    /// Thrown by ToObj when Dashboard.LoadFromXDocument fails; the original exception is kept as
    /// the inner exception.
    /// </summary>
    public class DashboardXmlIsBrokenException : Exception {
        public DashboardXmlIsBrokenException(Exception inner) : base("Dashboard xml is broken", inner) { }
    }

    public class DashboardStorageService : IDashboardStorageService {

        static public IDashboardStorageService NewService(IDashboardStorage storage) {
            return new DashboardStorageService(storage, new Func<XDocument, XDocument>(ExternalToInternalRepresentation));
        }

        static public IDashboardStorageService NewServiceSkipCredentialsValidation(IDashboardStorage storage) {
            // Uses the same chain as ExternalToInternalRepresentation but without
            // ValidatePassCredentials, so dashboards with stored credentials pass without
            // DashboardUnsafeConnectionException.
            return new DashboardStorageService(storage, new Func<XDocument, XDocument>((xml) => ToXml(ConvertLegacyDataSources(ToObj(xml)))));
        }

        static public XDocument ExternalToInternalRepresentation(XDocument xml) {
            return ToXml(ValidatePassCredentials(ConvertLegacyDataSources(ToObj(xml))));
        }

        static Dashboard ToObj(XDocument xml) {
            try {
                Dashboard dashboard = new Dashboard();
                dashboard.LoadFromXDocument(xml);
                return dashboard;
            }
            catch (Exception e) {
                throw new DashboardXmlIsBrokenException(e);
            }
        }

        static XDocument ToXml(Dashboard dashboard) {
            return dashboard.SaveToXDocument();
        }

        static Dashboard ConvertLegacyDataSources(Dashboard dashboard) {
            // Only Initialize is called, with a null session; the same dashboard instance is
            // returned, so any change happens on it in place, and the manager is disposed on
            // return.
            using (var dataSourceConversion = new DataSourceConversionManager()) {
                dataSourceConversion.Initialize(null as DashboardSession, dashboard);
                return dashboard;
            }
        }

        static Dashboard ValidatePassCredentials(Dashboard dashboard) {
            // When credentials may not pass, the first data source flagged by
            // DataSourceHasSensitiveInfo, or else the first connection not storing its name only,
            // aborts the load with DashboardUnsafeConnectionException carrying its name.
            if (!DashboardConfigurator.PassCredentials) {
                foreach (var dataSource in dashboard.DataSources) {
                    if (DataSourceStorageAdapter.DataSourceHasSensitiveInfo(dataSource))
                        throw new DashboardUnsafeConnectionException(((IDashboardComponent)dataSource).Name);
                }

                foreach (var connection in dashboard.DataConnections) {
                    if (!connection.StoreConnectionNameOnly)
                        throw new DashboardUnsafeConnectionException(connection.Name);
                }
            }
            return dashboard;
        }

        readonly IDashboardStorage storage;
        readonly IEditableDashboardStorage editableStorage;
        readonly Func<XDocument, XDocument> xmlTransformer;

        public DashboardStorageService(IDashboardStorage storage, Func<XDocument, XDocument> xmlTransformer) {
            this.storage = storage;
            this.xmlTransformer = xmlTransformer;
            // editableStorage is null for a storage that is not editable; IsAddSupported reports
            // this and AddDashboard refuses it.
            this.editableStorage = storage as IEditableDashboardStorage;
        }

        #region IDashboardStorageService
        bool IDashboardStorageService.IsAddSupported {
            get { return editableStorage != null; }
        }

        IEnumerable<DashboardInfo> IDashboardStorageService.GetAvailableDashboardsInfo() {
            return storage.GetAvailableDashboardsInfo();
        }

        XDocument IDashboardStorageService.LoadDashboard(string dashboardID) {
            var xml = storage.LoadDashboard(dashboardID);
            // A null from storage bypasses the transformer and is returned as null; any other XML
            // is transformed and may throw DashboardXmlIsBrokenException or
            // DashboardUnsafeConnectionException.
            return xml != null ? xmlTransformer(xml) : xml;
        }

        string IDashboardStorageService.AddDashboard(XDocument dashboard, string dashboardName) {
            // Fails with NotSupportedException before the transformer runs when the storage is not
            // editable.
            DXContract.Requires<NotSupportedException>(editableStorage != null);
            return editableStorage.AddDashboard(xmlTransformer(dashboard), dashboardName);
        }

        void IDashboardStorageService.SaveDashboard(XDocument dashboard, string dashboardID) {
            // Saved XML is transformed first, so broken or rejected dashboards never reach
            // storage; the storage's SaveDashboard takes the ID before the XML.
            storage.SaveDashboard(dashboardID, xmlTransformer(dashboard));
        }
        #endregion
    }
}
