/*
 * Gathers the services a dashboard back end draws on into one set of read-only properties. These
 * cover two dashboard storage services, data source storage, dashboard state, the database schema,
 * connection strings, data events, data service configuration, trust-level checking and the SQL
 * wizard service creator.
 */
using System.Web;
using DevExpress.DataAccess.Web;
using DevExpress.DataAccess.Native.Web;
using DevExpress.DataAccess.Sql;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;

namespace DevExpress.DashboardWeb.Native {
    public interface IDashboardServiceProvider {
        IDashboardStorageService DashboardStorageService { get; }
        IDashboardStorageService DashboardStorageServiceSkipCredentialsValidation { get; }
        IDataSourceStorage DataSourceStorage { get; }
        IDashboardStateService DashboardStateService { get; }
        IDBSchemaProviderEx DBSchemaProvider { get; }
        IDataSourceWizardConnectionStringsProvider ConnectionStringsProvider { get; }
        IDataEventsProvider DataEventsProvider { get; }
        IDataServiceConfigurator DataServiceConfigurator { get; }
        IClientTrustLevelVerification ClientTrustLevelVerification { get; }
        ISqlDataSourceWizardServiceCreator SqlDataSourceWizardServiceCreator { get; }
    }
}
