/*
 * Builds the adapters that sit between web requests and the dashboard services, each made from the
 * service provider, JSON serializer and data protection service given to the constructor. Every
 * factory method asks the provider's trust verification whether the client has full trust. The
 * storage adapter receives the answer as a flag, and the data service method falls back to a
 * restricted adapter. The data source storage, designer data service and wizard methods throw
 * DashboardRestrictedModeException instead.
 */
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DataAccess;
using DevExpress.DataAccess.ConnectionParameters;
using DevExpress.DataAccess.Wizard.Services;
using DevExpress.Utils;

namespace DevExpress.DashboardWeb.Native {
    public class AdaptersFactory {
        readonly IDashboardServiceProvider serviceProvider;
        readonly IJsonSerializer jsonSerializer;
        readonly IDataProtectionService dataProtectionService;

        public AdaptersFactory(IDashboardServiceProvider serviceProvider, IJsonSerializer jsonSerializer, IDataProtectionService dataProtectionService) {
            this.serviceProvider = serviceProvider;
            this.jsonSerializer = jsonSerializer;
            this.dataProtectionService = dataProtectionService;
        }

        public DashboardStorageAdapter CreateDashboardStorageAdapter() {
            // The trust check runs on each call, so every new adapter sees the provider's current
            // answer.
            return new DashboardStorageAdapter(serviceProvider.DashboardStorageService, jsonSerializer, dataProtectionService, serviceProvider.DashboardStateService, serviceProvider.ClientTrustLevelVerification.IsFullTrustLevel());
        }
        public DataSourceStorageAdapter CreateDataSourceRepositoryAdapter() {
            if (serviceProvider.ClientTrustLevelVerification.IsFullTrustLevel()) {
                return new DataSourceStorageAdapter(serviceProvider.DataSourceStorage, dataProtectionService);
            }
            throw new DashboardRestrictedModeException();
        }
        public RestrictedDataServiceAdapter CreateDataServiceAdapter() {
            // A new DataService over the shared DataServer.Instance is built on each call; both
            // adapter kinds load dashboards through the storage service's LoadDashboard delegate.
            DataService ds = new DataService(DataServer.Instance, serviceProvider.DataEventsProvider, serviceProvider.DataServiceConfigurator);
            // With full trust, a DataServiceAdapter is returned under the
            // RestrictedDataServiceAdapter type and also gets the data protection service;
            // otherwise the restricted adapter is built without it.
            if (serviceProvider.ClientTrustLevelVerification.IsFullTrustLevel())
                return new DataServiceAdapter(serviceProvider.DashboardStorageService.LoadDashboard, ds, jsonSerializer, dataProtectionService);
            return new RestrictedDataServiceAdapter(serviceProvider.DashboardStorageService.LoadDashboard, ds, jsonSerializer);
        }
        public DataServiceAdapter CreateDesignerReadyDataServiceAdapter() {
            if (serviceProvider.ClientTrustLevelVerification.IsFullTrustLevel()) {
                DataService ds = new DataService(DataServer.Instance, serviceProvider.DataEventsProvider, serviceProvider.DataServiceConfigurator);
                return new DataServiceAdapter(serviceProvider.DashboardStorageService.LoadDashboard, ds, jsonSerializer, dataProtectionService);
            }
            throw new DashboardRestrictedModeException();
        }
        public DataSourceWizardAdapter CreateDataSourceWizardAdapter() {
            if (serviceProvider.ClientTrustLevelVerification.IsFullTrustLevel()) {
                // DataEventsProvider is cast to IFillDataSourceEventsProvider, so an events
                // provider without that interface raises InvalidCastException here.
                return new DataSourceWizardAdapter(serviceProvider.SqlDataSourceWizardServiceCreator, ((IFillDataSourceEventsProvider)serviceProvider.DataEventsProvider).DataConnectionParametersProvider, serviceProvider.DBSchemaProvider, serviceProvider.ConnectionStringsProvider, jsonSerializer);
            }
            throw new DashboardRestrictedModeException();
        }
    }
}
