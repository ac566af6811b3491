/*
 * Builds the SQL data source wizard service for the dashboard web back end and exposes it through
 * DataSourceWizardAdapter, which lists configured connection strings and forwards wizard requests.
 * One connection parameters provider feeds the connection service, the custom SQL validator and
 * the customization service that holds that validator. Custom SQL checks run the base validation
 * first, then let the provider's event handlers decide the final result.
 */
using System.Collections.Specialized;
using System.Web;
using System.Linq;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DataAccess.Native.Sql;
using DevExpress.DataAccess.Native.Web;
using DevExpress.DataAccess.Sql;
using DevExpress.DataAccess.Web;
using DevExpress.DashboardCommon.Native;
using DevExpress.DataAccess.ConnectionParameters;
using System;
using System.Collections;
using DevExpress.DataAccess.Wizard.Services;

namespace DevExpress.DashboardWeb.Native {
	public class DashboardSqlDataSourceWizardCustomizationService : ISqlDataSourceWizardCustomizationService {
		const bool DefaultIsCustomSqlDisabled = false;
		readonly DashboardServiceCustomQueryValidator customQueryValidator;
		public DashboardSqlDataSourceWizardCustomizationService(IServiceDataConnectionParametersProvider eventsProvider) {
			// Custom SQL stays enabled unless a caller sets IsCustomSqlDisabled afterwards.
			IsCustomSqlDisabled = DefaultIsCustomSqlDisabled;
			customQueryValidator = new DashboardServiceCustomQueryValidator(eventsProvider);
		}
		public bool IsCustomSqlDisabled { get; set; }
		public ICustomQueryValidator CustomQueryValidator { get { return customQueryValidator; } }
	}
	public class DashboardServiceCustomQueryValidator : CustomQueryValidator {
		readonly IServiceDataConnectionParametersProvider eventsProvider;
		public DashboardServiceCustomQueryValidator(IServiceDataConnectionParametersProvider eventsProvider) {
			this.eventsProvider = eventsProvider;
		}
		public override bool Validate(DataConnectionParametersBase connectionParameters, string sql, ref string message) {
			// The base verdict is only a starting value. It goes into the event args, handlers
			// raised under the args' dashboard ID can change Valid, and Valid is what gets
			// returned. The message filled by the base check is not changed after that in this
			// method.
			var validateResult = base.Validate(connectionParameters, sql, ref message);
			var customSqlQuery = new CustomSqlQuery(string.Empty, sql);
			var args = new ValidateDashboardCustomSqlQueryEventArgs(connectionParameters, new ValidateCustomSqlQueryEventArgs(customSqlQuery, validateResult));
			eventsProvider.RaiseValidateCustomSql(args.DashboardId, args);
			return args.Valid;
		}
	}
	public class DefaultSqlDataSourceWizardServiceCreator : ISqlDataSourceWizardServiceCreator
	{
		public SqlDataSourceWizardService CreateSqlDataSourceWizardService(SqlDataSourceWizardServiceContext context)
		{
			return new SqlDataSourceWizardService(context);
		}
	}
	
	public class DataSourceWizardAdapter : ISqlDataSourceLogger {
		readonly SqlDataSourceWizardService dataSourceService;
		readonly IDataSourceWizardConnectionStringsProvider connectionStringsProvider;
		readonly IJsonSerializer jsonSerializer;
		public DataSourceWizardAdapter(ISqlDataSourceWizardServiceCreator creator, IServiceDataConnectionParametersProvider dataConnectionService, IDBSchemaProviderEx DBSchemaProvider, IDataSourceWizardConnectionStringsProvider connectionStringsProvider, IJsonSerializer jsonSerializer) {
			this.connectionStringsProvider = connectionStringsProvider;
			this.jsonSerializer = jsonSerializer;
			// The adapter passes itself as the wizard's logger, and its LogException has an empty
			// body, so logged exceptions are dropped.
			dataSourceService = creator.CreateSqlDataSourceWizardService(new SqlDataSourceWizardServiceContext {
				DataSourceSerializer = new DataSourceSerializationService(null),
				DBSchemaProviderFactory = new DBSchemaProviderFactory(DBSchemaProvider),
				DataConnectionService = new DataSourceWizardConnectionParametersService(dataConnectionService),
				DataSourceWizardCustomizationService = new DashboardSqlDataSourceWizardCustomizationService(dataConnectionService),
				Logger = this
			});
		}
		public string GetConnectionStrings() {
			if(connectionStringsProvider != null) {
				return jsonSerializer.ObjectToJson(connectionStringsProvider.GetConnectionDescriptions().Select(info => new {
					name = info.Key,
					description = info.Value,
					type = DataSourceHelper.IsOlapConnection(connectionStringsProvider.GetDataConnectionParameters(info.Key)) ? "Olap" : "Sql"
				}));
			}
			// With no provider the reply is an empty JSON array, "[]".
			return jsonSerializer.ObjectToJson(new object[] { });
		}
		public string Execute(string requestJson) {
			Hashtable requestParameters = jsonSerializer.JsonToHashtable(requestJson);
			var args = new NameValueCollection();
			foreach(string key in requestParameters.Keys) {
				// Every value is cast to string and URL-decoded before the wizard sees it; for
				// example, "a%20b+c" becomes "a b c".
				args.Add(key, HttpUtility.UrlDecode((string)requestParameters[key]));
			}
			return this.dataSourceService.Execute(args);
		}
		void ISqlDataSourceLogger.LogException(Exception exception) { }
	}
	public class DataSourceWizardConnectionParametersService : IDataConnectionParametersService {
		IServiceDataConnectionParametersProvider dashboardParametersProvider;
		public DataSourceWizardConnectionParametersService(IServiceDataConnectionParametersProvider dashboardParametersProvider) {
			this.dashboardParametersProvider = dashboardParametersProvider;
		}
	  DataConnectionParametersBase IDataConnectionParametersService.RaiseConfigureDataConnection(string connectionName, DataConnectionParametersBase connectionParameters) {
			// Only the connection name and parameters are forwarded, and the provider's other two
			// arguments are passed as null.
			return dashboardParametersProvider.RaiseConfigureDataConnection(null, connectionName, null, connectionParameters);
		}
		DataConnectionParametersBase IDataConnectionParametersService.RaiseHandleConnectionError(ConnectionErrorEventArgs args) {
			// The args are passed through with null in both leading arguments.
			return dashboardParametersProvider.RaiseHandleConnectionError(null, null, args);
		}
	}
	public class DBSchemaProviderFactory : IDataSourceWizardDBSchemaProviderExFactory {
		IDBSchemaProviderEx DBSchemaProvider;
		public DBSchemaProviderFactory(IDBSchemaProviderEx provider) {
			// A null provider is rejected when the factory is built, not when Create is called.
			Guard.ArgumentNotNull(provider, nameof(provider));
			this.DBSchemaProvider = provider;
		}
		/// <summary>
		/// Returns the same provider instance on every call, so all schema requests share it.
		/// </summary>
		public IDBSchemaProviderEx Create() {
			return this.DBSchemaProvider;
		}
	}
}
