/*
 * Re-publishes the data-related events of one DashboardConfigurator under service-style event
 * types. The constructor attaches a private handler to each of six configurator events. When the
 * matching public event has subscribers, each handler wraps the web event arguments in a new
 * Service...EventArgs object and raises the public event with this provider as the sender. The
 * wrapper is built inside each handler call, so subscribers get a new arguments object every time
 * the event is raised. The two Set methods pass providers straight through to the wrapped
 * configurator.
 */
using System.Web.UI;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DataAccess.Sql;
using DevExpress.DataAccess.Web;

namespace DevExpress.DashboardWeb {
 	public class DataApiProvider {
		/// <summary>
		/// The wrapped configurator. All event wiring and provider forwarding go through it.
		/// </summary>
		DashboardConfigurator dataApiProvider;
		internal DataApiProvider(DashboardConfigurator dataApiProvider) {
			this.dataApiProvider = dataApiProvider;
			// Handlers are attached here and never detached in this class, so the configurator
			// keeps a reference to this provider for as long as the configurator itself lives.
			this.dataApiProvider.ConfigureDataConnection += new ConfigureDataConnectionWebEventHandler(OnConfigureDataConnection);
			this.dataApiProvider.ConnectionError += new ConnectionErrorWebEventHandler(OnConnectionError);
			this.dataApiProvider.CustomAssemblyLoading += new CustomAssemblyLoadingWebEventHandler(OnCustomAssemblyLoading);
			this.dataApiProvider.CustomParameters += new CustomParametersWebEventHandler(OnCustomParameters);
			this.dataApiProvider.DataLoading += new DataLoadingWebEventHandler(OnDataLoading);
			this.dataApiProvider.ValidateCustomSqlQuery += new ValidateDashboardCustomSqlQueryWebEventHandler(OnValidateCustomSqlQuery);
		}

		public event DevExpress.DashboardCommon.ServiceConfigureDataConnectionEventHandler ConfigureDataConnection;

		void OnDataLoading(object sender, DataLoadingWebEventArgs e) {
			// The null check means no wrapper is built when nobody is subscribed, and the
			// configurator event then passes through without effect.
			if(DataLoading != null) {
				// Subscribers receive only the wrapper. The original e is given to its constructor
				// and is not used otherwise here.
				DataLoading(this, new DevExpress.DashboardCommon.ServiceDataLoadingEventArgs(e));
			}
		}

		public event DevExpress.DashboardCommon.ServiceDataLoadingEventHandler DataLoading;
		void OnCustomParameters(object sender, CustomParametersWebEventArgs e) {
			if(CustomParameters != null) {
				CustomParameters(this, new DevExpress.DashboardCommon.ServiceCustomParametersEventArgs(e));
			}
		}

		public event DevExpress.DashboardCommon.ServiceCustomParametersEventHandler CustomParameters;
		void OnCustomAssemblyLoading(object sender, CustomAssemblyLoadingWebEventArgs e) {
			if(CustomAssemblyLoading != null) {
				CustomAssemblyLoading(this, new DevExpress.DashboardCommon.ServiceCustomAssemblyLoadingEventArgs(e));
			}
		}

		public event DevExpress.DashboardCommon.ServiceCustomAssemblyLoadingEventHandler CustomAssemblyLoading;
		void OnConnectionError(object sender, ConnectionErrorWebEventArgs e) {
			if (ConnectionError != null) {
				ConnectionError(this, new DevExpress.DashboardCommon.ServiceConnectionErrorEventArgs(e));
			}
		}

		public event DevExpress.DashboardCommon.ServiceConnectionErrorEventHandler ConnectionError;
		void OnConfigureDataConnection(object sender, ConfigureDataConnectionWebEventArgs e) {
			if (ConfigureDataConnection != null) {
				ConfigureDataConnection(this, new DevExpress.DashboardCommon.ServiceConfigureDataConnectionEventArgs(e));
			}
		}
		void OnValidateCustomSqlQuery(object sender, ValidateDashboardCustomSqlQueryWebEventArgs e) {
			if (ValidateCustomSqlQuery != null) {
				ValidateCustomSqlQuery(this, new DevExpress.DashboardCommon.ServiceValidateDashboardCustomSqlQueryEventArgs(e));
			}
		}

		public event DevExpress.DashboardCommon.ServiceValidateDashboardCustomSqlQueryEventHandler ValidateCustomSqlQuery;
		
		/// <summary>
		/// Delegates directly to the configurator, so the provider applies to every consumer of
		/// that configurator. When this object was built by DashboardService, that configurator is
		/// DashboardConfigurator.Default.
		/// </summary>
		public void SetConnectionStringsProvider(IDataSourceWizardConnectionStringsProvider provider) {
			dataApiProvider.SetConnectionStringsProvider(provider);
		}
		
		public void SetDBSchemaProvider(IDBSchemaProvider provider) {
			dataApiProvider.SetDBSchemaProvider(provider);
		}
	}
}
