/*
 * A single configuration object for the web dashboard service: it holds the dashboard storage,
 * data source storage, connection-string, schema and fill providers, and exposes the public events
 * that customize data access, export, palettes and trust checks. The service reaches everything
 * through the explicitly implemented provider interfaces, and most of them return this
 * configurator. Most data hooks run in a fixed order: first the customer dashboard storage, if it
 * also implements the matching provider interface, then the public event. Each hook feeds its
 * result into the next stage, and whatever the last stage leaves is what gets returned. The
 * storage must be set through SetDashboardStorage before these hooks run, because they read the
 * container that call builds.
 */
using System;
using System.Collections.Generic;

namespace DevExpress.DashboardWeb {
    using DevExpress.Compatibility.System.Web.UI;
    using System.ComponentModel;
    using DevExpress.DashboardWeb.Native;
    using DevExpress.Data;
    using DevExpress.Data.Filtering;
    using DevExpress.DashboardCommon;
    using DevExpress.DataAccess;
    using DevExpress.DataAccess.ConnectionParameters;
    using DevExpress.DataAccess.Sql;
    using DevExpress.DataAccess.Web;
    using DevExpress.DataAccess.Native.Sql;
    using DevExpress.DataAccess.EntityFramework;
    using DevExpress.DataAccess.Excel;
    using DevExpress.DataAccess.Native;
    using DevExpress.DashboardCommon.Native.DashboardRestfulService;

    public class DashboardConfigurator : IDashboardServiceProvider, IExportDocumentCustomizationService, IDataEventsProvider,
        IFillDataSourceEventsProvider, IDataSourceKeyEventsProvider, IServiceDataConnectionParametersProvider, IServiceCustomParametersProvider,
        ICustomPaletteProvider, IDataSourceLifeCycleConfigurator, IDataServiceConfigurator, ICustomizeItemDataCalculationService,
        IDashboardCustomizationService, IDashboardCustomizationProvider, IClientTrustLevelVerification, IDataSourceWizardCustomizationProvider {

        /// <summary>
        /// Backing field for Default; it stays null until Default is first read.
        /// </summary>
        static DashboardConfigurator defaultInstance;
        /// <summary>
        /// Created on first read and then reused, so every caller of Default shares one
        /// configurator and its storages and event subscriptions.
        /// </summary>
        public static DashboardConfigurator Default {
            get {
                if(defaultInstance == null) {
                    defaultInstance = new DashboardConfigurator();
                }
                return defaultInstance;
            }
        }

        /// <summary>
        /// Keeps the customer storage together with the two storage services built from it, so they
        /// always wrap the same storage instance. SetDashboardStorage swaps the whole container
        /// rather than editing it.
        /// </summary>
        class DashboardStorageContainer {
            public IDashboardStorage CustomerStorage { get; private set; }
            public IDashboardStorageService Service { get; private set; }
            public IDashboardStorageService ServiceSkipCredentialsValidation { get; private set; }
            public DashboardStorageContainer(IDashboardStorage customerStorage) {
                CustomerStorage = customerStorage;
                Service = DashboardStorageService.NewService(customerStorage);
                ServiceSkipCredentialsValidation = DashboardStorageService.NewServiceSkipCredentialsValidation(customerStorage);
            }
        }

        /// <summary>
        /// Readonly, but the internal constructor can still overwrite it. The public constructor
        /// keeps the empty consumer.
        /// </summary>
        readonly IDataSessionConsumer dataSessionConsumer = new EmptyDataSessionConsumer();
        /// <summary>
        /// Used only by RaiseConfigureDataConnection to resolve named connections at data-load
        /// time. The field at 50 is the one exposed to the data source wizard.
        /// </summary>
        IDataSourceWizardConnectionStringsProvider dataServiceConnectionStringProvider = new ConfigFileConnectionStringsProvider();
        /// <summary>
        /// Exposed through IDashboardServiceProvider.ConnectionStringsProvider.
        /// SetConnectionStringsProvider overwrites this field and the one at 49 with the same
        /// provider.
        /// </summary>
        IDataSourceWizardConnectionStringsProvider dataSourceWizardConnectionStringProvider = new ExceptionConnectionStringsProvider();
        IDBSchemaProviderEx dbSchemaProvider = new DBSchemaProviderEx();
        IObjectDataSourceCustomFillService objectDataSourceCustomFillService;
        IDashboardCustomizationService dashboardCustomizationService;
        ISqlDataSourceWizardServiceCreator sqlDataSourceWizardServiceCreator = new DefaultSqlDataSourceWizardServiceCreator();
        DashboardStorageContainer dashboardStorageContainer;
        IDashboardStateService stateService;

        /// <summary>
        /// Unlike the public constructor, this sets neither a dashboard storage nor a data source
        /// storage. SetDashboardStorage must run before DashboardStorage or any storage-backed hook
        /// is used, because those read dashboardStorageContainer.
        /// </summary>
        internal DashboardConfigurator(IDataSessionConsumer dataSessionConsumer) {
            this.dataSessionConsumer = dataSessionConsumer;
        }
        public DashboardConfigurator() {
            // In-memory storages are the defaults, so a new configurator can serve requests at
            // once.
            SetDashboardStorage(new DashboardInMemoryStorage());
            DataSourceStorage = new DataSourceInMemoryStorage();
        }

        /// <summary>
        /// Static, so one value is shared by all configurators rather than kept per instance.
        /// </summary>
        [DevExpressDashboardWebLocalizedDescription("DashboardConfiguratorPassCredentials")]
        public static bool PassCredentials { get; set; }

        public event ConfigureDataConnectionWebEventHandler ConfigureDataConnection;
        public event DataLoadingWebEventHandler DataLoading;
        public event ConnectionErrorWebEventHandler ConnectionError;
        public event ValidateDashboardCustomSqlQueryWebEventHandler ValidateCustomSqlQuery;
        public event CustomParametersWebEventHandler CustomParameters;
        public event CustomAssemblyLoadingWebEventHandler CustomAssemblyLoading;
        public event CustomExportWebEventHandler CustomExport;
        public event BeforeExportDocumentWebEventHandler BeforeExportDocument;
        public event CustomizeExportDocumentWebEventHandler CustomizeExportDocument;
        public event CustomPaletteWebEventHandler CustomPalette;
        public event ConfigureItemDataCalculationWebEventHandler ConfigureItemDataCalculation;
        public event CustomFilterExpressionWebEventHandler CustomFilterExpression;
        public event VerifyClientTrustLevelEventHandler VerifyClientTrustLevel;
        public event ConfigureDataReloadingTimeoutWebEventHandler ConfigureDataReloadingTimeout;

        public event ExcelDataSourceBeforeFillWebEventHandler ExcelDataSourceBeforeFill;

        /// <summary>
        /// Defaults to false. RaiseValidateCustomSql then throws for every custom SQL query until
        /// this is set to true.
        /// </summary>
        [DevExpressDashboardWebLocalizedDescription("DashboardConfiguratorAllowExecutingCustomSql")]
        public bool AllowExecutingCustomSql { get; set; }

        [DevExpressDashboardWebLocalizedDescription("DashboardConfiguratorDashboardStorage")]
        public IDashboardStorage DashboardStorage {
            get { return dashboardStorageContainer.CustomerStorage; }
        }


        [DevExpressDashboardWebLocalizedDescription("DashboardConfiguratorDataSourceStorage")]
        public IDataSourceStorage DataSourceStorage { get; private set; }

        /// <summary>
        /// The cast makes the call bind to the IDashboardStorage overload at 107. Without it, the
        /// call would resolve to this same method and recurse forever. The same holds for the
        /// overloads at 101 and 110.
        /// </summary>
        public void SetDashboardStorage(DashboardInMemoryStorage inMemoryStorage) {
            SetDashboardStorage((IDashboardStorage)inMemoryStorage);
        }
        public void SetDashboardStorage(DashboardFileStorage fileStorage) {
            SetDashboardStorage((IDashboardStorage)fileStorage);
        }
        /// <summary>
        /// stateService stays null until this is called, and
        /// IDashboardServiceProvider.DashboardStateService returns whatever is stored here, null
        /// included.
        /// </summary>
        public void SetDashboardStateService(IDashboardStateService service) {
            this.stateService = service;
        }
        /// <summary>
        /// Builds a new container, so both storage services are recreated around the new storage
        /// and the earlier ones are dropped.
        /// </summary>
        public void SetDashboardStorage(IDashboardStorage customStorage) {
            dashboardStorageContainer = new DashboardStorageContainer(customStorage);
        }
        public void SetDashboardStorage(IEditableDashboardStorage customStorage) {
            SetDashboardStorage((IDashboardStorage)customStorage);
        }
        /// <summary>
        /// The cast selects the interface overload and avoids self-recursion, as at 98.
        /// </summary>
        public void SetDataSourceStorage(DataSourceInMemoryStorage inMemoryStorage) {
            SetDataSourceStorage((IDataSourceStorage)inMemoryStorage);
        }
        public void SetDataSourceStorage(IDataSourceStorage customStorage) {
            DataSourceStorage = customStorage;
        }
        public void SetConnectionStringsProvider(IDataSourceWizardConnectionStringsProvider provider) {
            this.dataServiceConnectionStringProvider = provider;
            this.dataSourceWizardConnectionStringProvider = provider;
        }
        [EditorBrowsable(EditorBrowsableState.Never)]
        public void SetDBSchemaProvider(IDBSchemaProvider provider) {
            this.dbSchemaProvider = DBSchemaProviderExFactory.GetIDBSchemaProviderEx(provider, null);
        }
        public void SetDBSchemaProvider(IDBSchemaProviderEx provider) {
            this.dbSchemaProvider = provider;
        }
        /// <summary>
        /// Stays null until set, and
        /// IFillDataSourceEventsProvider.CustomObjectDataSourceFillService returns it as is.
        /// </summary>
        public void SetObjectDataSourceCustomFillService(IObjectDataSourceCustomFillService objectDataSourceCustomFillService) {
            this.objectDataSourceCustomFillService = objectDataSourceCustomFillService;
        }

        /// <summary>
        /// The three export callbacks only wrap the arguments with the dashboard id for the web
        /// event. Nothing happens when no handler is subscribed.
        /// </summary>
        void IExportDocumentCustomizationService.OnCustomExport(string dashboardId, CustomExportEventArgs args) {
            if(CustomExport != null) {
                CustomExport(this, new CustomExportWebEventArgs(dashboardId, args));
            }
        }
        void IExportDocumentCustomizationService.OnCustomizeExportDocument(string dashboardId, CustomizeExportDocumentEventArgs args) {
            if(CustomizeExportDocument != null) {
                CustomizeExportDocument(this, new CustomizeExportDocumentWebEventArgs(dashboardId, args));
            }
        }
        void IExportDocumentCustomizationService.OnBeforeExportDocument(string dashboardId, BeforeExportDocumentEventArgs args) {
            if(BeforeExportDocument != null) {
                BeforeExportDocument(this, new BeforeExportDocumentWebEventArgs(dashboardId, args));
            }
        }

        IDashboardStorageService IDashboardServiceProvider.DashboardStorageService { get { return dashboardStorageContainer.Service; } }
        IDashboardStorageService IDashboardServiceProvider.DashboardStorageServiceSkipCredentialsValidation { get { return dashboardStorageContainer.ServiceSkipCredentialsValidation; } }
        IDashboardStateService IDashboardServiceProvider.DashboardStateService { get { return stateService; } }
        IDataSourceStorage IDashboardServiceProvider.DataSourceStorage { get { return DataSourceStorage; } }
        IDBSchemaProviderEx IDashboardServiceProvider.DBSchemaProvider { get { return dbSchemaProvider; } }
        IDataSourceWizardConnectionStringsProvider IDashboardServiceProvider.ConnectionStringsProvider { get { return dataSourceWizardConnectionStringProvider; } }
        IDataEventsProvider IDashboardServiceProvider.DataEventsProvider { get { return this; } }
        IDataServiceConfigurator IDashboardServiceProvider.DataServiceConfigurator { get { return this; } }

        /// <summary>
        /// The storage hook runs first and the event runs second, so a handler sees the list the
        /// storage returned. For example, if the storage adds one parameter to two, the handler
        /// receives three. The handler's args.Parameters is returned in place of that list.
        /// </summary>
        List<IParameter> IServiceCustomParametersProvider.CustomizeParameters(string dashboardId, List<IParameter> parameters) {
            IServiceCustomParametersProvider customParametersService = dashboardStorageContainer.CustomerStorage as IServiceCustomParametersProvider;
            if(customParametersService != null) {
                parameters = customParametersService.CustomizeParameters(dashboardId, parameters);
            }
            if(CustomParameters != null) {
                CustomParametersWebEventArgs args = new CustomParametersWebEventArgs(dashboardId, parameters);
                CustomParameters(this, args);
                return args.Parameters;
            }
            return parameters;
        }
        /// <summary>
        /// The permission check comes first, so when custom SQL is disallowed neither the storage
        /// nor the event handler is consulted. The exception carries the data source name.
        /// </summary>
        void IServiceDataConnectionParametersProvider.RaiseValidateCustomSql(string dashboardId, ValidateDashboardCustomSqlQueryEventArgs args) {
            if(!AllowExecutingCustomSql) {
                throw new DashboardCustomSqlExecutingException(args.DataSourceName);
            }
            IServiceDataConnectionParametersProvider connectionParametersProvider = dashboardStorageContainer.CustomerStorage as IServiceDataConnectionParametersProvider;
            if(connectionParametersProvider != null) {
                connectionParametersProvider.RaiseValidateCustomSql(dashboardId, args);
            }
            if(ValidateCustomSqlQuery != null) {
                ValidateCustomSqlQuery(this, new ValidateDashboardCustomSqlQueryWebEventArgs(args));
            }
        }
        /// <summary>
        /// The decision starts from the incoming AllowLoading and may be replaced by the storage.
        /// The event receives the current decision as its initial value. For example, if
        /// eventArgs.AllowLoading is false and the storage returns true, the handler starts from
        /// true. If it then sets false, false is returned.
        /// </summary>
        bool IServiceDataConnectionParametersProvider.RaiseCustomAssemblyLoading(string dashboardId, string dataSourceName, string dataSourceComponentName, BeforeLoadCustomAssemblyEventArgs eventArgs) {
            bool result = eventArgs.AllowLoading;
            IServiceDataConnectionParametersProvider customStorage = dashboardStorageContainer.CustomerStorage as IServiceDataConnectionParametersProvider;
            if(customStorage != null) {
                result = customStorage.RaiseCustomAssemblyLoading(dashboardId, dataSourceName, dataSourceComponentName, eventArgs);
            }
            if(CustomAssemblyLoading != null) {
                CustomAssemblyLoadingWebEventArgs args = new CustomAssemblyLoadingWebEventArgs(dashboardId, dataSourceName, dataSourceComponentName, eventArgs.ContextName, eventArgs.AssemblyPath, result);
                CustomAssemblyLoading(this, args);
                return args.AllowLoading;
            }
            return result;
        }
        /// <summary>
        /// Data starts as null and is set only if the storage provides something. The event's Data
        /// is seeded with the storage result, so a handler can keep it, replace it or clear it, and
        /// its final Data is returned.
        /// </summary>
        object IServiceDataConnectionParametersProvider.RaiseDataLoading(string dashboardId, string dataSourceComponentName, string dataSourceName, IEnumerable<IParameter> parameters) {
            IServiceDataConnectionParametersProvider customParametersProvider = dashboardStorageContainer.CustomerStorage as IServiceDataConnectionParametersProvider;
            object result = null;
            if(customParametersProvider != null) {
                result = customParametersProvider.RaiseDataLoading(dashboardId, dataSourceComponentName, dataSourceName, parameters);
            }
            if(DataLoading != null) {
                DataLoadingWebEventArgs args = new DataLoadingWebEventArgs(dashboardId, dataSourceComponentName, dataSourceName, parameters) { Data = result };
                DataLoading(this, args);
                return args.Data;

            }
            return result;
        }
        /// <summary>
        /// Three stages in order. First, a named connection known to the config provider replaces
        /// the passed parameters. Then the storage can adjust them, and finally the event. A null
        /// connectionName or an unknown name skips the first stage and keeps the caller's
        /// parameters.
        /// </summary>
        DataConnectionParametersBase IServiceDataConnectionParametersProvider.RaiseConfigureDataConnection(string dashboardId, string connectionName, string dataSourceName, DataConnectionParametersBase parameters) {
            if(dataServiceConnectionStringProvider != null && connectionName != null && dataServiceConnectionStringProvider.GetConnectionDescriptions().ContainsKey(connectionName)) {
                parameters = dataServiceConnectionStringProvider.GetDataConnectionParameters(connectionName);
            }
            IServiceDataConnectionParametersProvider connectionParametersProvider = dashboardStorageContainer.CustomerStorage as IServiceDataConnectionParametersProvider;
            if(connectionParametersProvider != null) {
                parameters = connectionParametersProvider.RaiseConfigureDataConnection(dashboardId, connectionName, dataSourceName, parameters);
            }
            if(ConfigureDataConnection != null) {
                ConfigureDataConnectionWebEventArgs args = new ConfigureDataConnectionWebEventArgs(dashboardId, connectionName, dataSourceName, parameters);
                ConfigureDataConnection(this, args);
                return args.ConnectionParameters;
            }
            return parameters;
        }
        /// <summary>
        /// returnValue starts as the parameters already in args, and the storage may replace it.
        /// With a subscriber, the storage result plus the current Handled and Cancel flags are
        /// passed to the event. All three are then copied back into args so the caller sees the
        /// handler's decisions. Without a subscriber, args is not written back here.
        /// </summary>
        DataConnectionParametersBase IServiceDataConnectionParametersProvider.RaiseHandleConnectionError(string dashboardId, string dataSourceName, ConnectionErrorEventArgs args) {
            DataConnectionParametersBase returnValue = args.ConnectionParameters;
            IServiceDataConnectionParametersProvider customParametersProvider = dashboardStorageContainer.CustomerStorage as IServiceDataConnectionParametersProvider;
            if(customParametersProvider != null) {
               returnValue = customParametersProvider.RaiseHandleConnectionError(dashboardId, dataSourceName, args);
            }
            if(ConnectionError != null) {
                ConnectionErrorWebEventArgs eventArgs = new ConnectionErrorWebEventArgs(dashboardId, dataSourceName, args.ConnectionName, returnValue, args.Exception) { Handled = args.Handled, Cancel = args.Cancel };
                ConnectionError(this, eventArgs);
                args.Handled = eventArgs.Handled;
                args.Cancel = eventArgs.Cancel;
                args.ConnectionParameters = eventArgs.ConnectionParameters;
                return args.ConnectionParameters;
            }
            return returnValue;
        }
        /// <summary>
        /// The filter expression travels inside eventArgs itself. The storage result is stored
        /// there, the event is seeded from it, and the handler's result is written back, so the
        /// caller's args and the return value agree.
        /// </summary>
        CriteriaOperator IServiceDataConnectionParametersProvider.RaiseCustomFilterExpression(string dashboardId, CustomFilterExpressionEventArgs eventArgs) {
            IServiceDataConnectionParametersProvider customParametersProvider = dashboardStorageContainer.CustomerStorage as IServiceDataConnectionParametersProvider;
            if(customParametersProvider != null) {
                eventArgs.FilterExpression = customParametersProvider.RaiseCustomFilterExpression(dashboardId, eventArgs);
            }
            if(CustomFilterExpression != null) {
                CustomFilterExpressionWebEventArgs args = new CustomFilterExpressionWebEventArgs(dashboardId, eventArgs.DataSourceComponentName, eventArgs.DataSourceName, eventArgs.TableName) { FilterExpression = eventArgs.FilterExpression };
                CustomFilterExpression(this, args);
                eventArgs.FilterExpression = args.FilterExpression;
            }
            return eventArgs.FilterExpression;
        }
        /// <summary>
        /// Only the storage can react to data loading errors. There is no public event for this
        /// stage.
        /// </summary>
        void IServiceDataConnectionParametersProvider.RaiseDataLoadingError(string dashboardId, DataLoadingErrorEventArgs eventArgs) {
            IServiceDataConnectionParametersProvider customParametersProvider = dashboardStorageContainer.CustomerStorage as IServiceDataConnectionParametersProvider;
            if(customParametersProvider != null) {
                customParametersProvider.RaiseDataLoadingError(dashboardId, eventArgs);
            }
        }
        /// <summary>
        /// Only the public event is raised here. The storage has no part in the Excel before-fill
        /// step.
        /// </summary>
        void IServiceDataConnectionParametersProvider.RaiseExcelDataSourceBeforeFill(string dashboardId, string dataSourceComponentName, string dataSourceName, BeforeFillEventArgs e) {
            if(ExcelDataSourceBeforeFill != null) {
                ExcelDataSourceBeforeFill(this, new ExcelDataSourceBeforeFillWebEventArgs(dashboardId, dataSourceComponentName, dataSourceName, e));
            }
        }
        TimeSpan IDataSourceLifeCycleConfigurator.GetRefreshTimeout(string dashboardId, string dataSourceId, string queryName, TimeSpan defaultRefreshTimeout) {
            // The args receive the default timeout and are built before the subscriber check, so
            // the returned value comes from them whether or not a handler ran.
            ConfigureDataReloadingTimeoutWebEventArgs eventArgs = new ConfigureDataReloadingTimeoutWebEventArgs(dashboardId, dataSourceId, queryName, defaultRefreshTimeout);
            if(ConfigureDataReloadingTimeout != null) {
                ConfigureDataReloadingTimeout(this, eventArgs);
            }
            return eventArgs.DataReloadingTimeout;
        }
       
        void ICustomPaletteProvider.RequestCustomPalette(string dashboardId, CustomPaletteEventArgs eventArgs) {
            if(CustomPalette != null) {
                CustomPalette(this, new CustomPaletteWebEventArgs(dashboardId, eventArgs));
            }
        }
       
        /// <summary>
        /// As with the timeout, the args exist before the subscriber check, and their
        /// CalculateAllTotals is returned even when no handler is attached.
        /// </summary>
        bool ICustomizeItemDataCalculationService.GetCalculateAllTotals(string dashboardId, string itemId) {
            ConfigureItemDataCalculationWebEventArgs args = new ConfigureItemDataCalculationWebEventArgs(dashboardId, itemId);
            if(ConfigureItemDataCalculation != null) {
                ConfigureItemDataCalculation(this, args);
            }
            return args.CalculateAllTotals;
        }

        /// <summary>
        /// The configurator itself serves as the data connection, custom parameter, lifecycle,
        /// palette, item calculation, export, customization and trust-level provider. Only the fill
        /// service, schema provider, session consumer and wizard service creator come from fields,
        /// and those are returned without null checks.
        /// </summary>
        IServiceDataConnectionParametersProvider IFillDataSourceEventsProvider.DataConnectionParametersProvider => this;
        IObjectDataSourceCustomFillService IFillDataSourceEventsProvider.CustomObjectDataSourceFillService => objectDataSourceCustomFillService;
        IDBSchemaProviderEx IFillDataSourceEventsProvider.DbSchemaProviderEx => dbSchemaProvider;
        IServiceCustomParametersProvider IDataSourceKeyEventsProvider.CustomParametersProvider => this;
        IDataSessionConsumer IDataSourceKeyEventsProvider.DataSessionConsumer => dataSessionConsumer;
        IDataSourceLifeCycleConfigurator IDataEventsProvider.LifeCycleConfigurator => this;
        ICustomPaletteProvider IDataServiceConfigurator.CustomPaletteProvider => this;
        ICustomizeItemDataCalculationService IDataServiceConfigurator.CustomizeItemDataCalculationService => this;
        IExportDocumentCustomizationService IDataServiceConfigurator.ExportDocumentCustomizationService => this;
        IDashboardCustomizationService IDataServiceConfigurator.DashboardCustomizationService => this;
        IClientTrustLevelVerification IDashboardServiceProvider.ClientTrustLevelVerification => this;
        ISqlDataSourceWizardServiceCreator IDashboardServiceProvider.SqlDataSourceWizardServiceCreator => sqlDataSourceWizardServiceCreator;


        void IDashboardCustomizationService.CustomizeDataSourceOnDataRequest(CustomizeDataSourceEventArgs args) {
            if(dashboardCustomizationService != null) {
                dashboardCustomizationService.CustomizeDataSourceOnDataRequest(args);
            }
        }

        void IDashboardCustomizationService.CustomizeFieldList(CustomizeFieldListEventArgs fieldListEventArgs) {
            if(dashboardCustomizationService != null) {
                dashboardCustomizationService.CustomizeFieldList(fieldListEventArgs);
            }
        }
        /// <summary>
        /// Replaces any earlier customization service. Passing null turns the forwarding members
        /// back into no-ops.
        /// </summary>
        void IDashboardCustomizationProvider.SetDashboardCustomizationService(IDashboardCustomizationService customizationService) {
            dashboardCustomizationService = customizationService;
        }
        void IDashboardCustomizationService.CustomizeDashboardItemOnDataRequest(CustomizeDashboardItemEventArgs args) {
            if(dashboardCustomizationService != null) {
                dashboardCustomizationService.CustomizeDashboardItemOnDataRequest(args);
            }
        }
        /// <summary>
        /// Returns true only when ClientTrustLevel equals Full after the handlers run. With no
        /// handler, the result depends on the value the args start with.
        /// </summary>
        bool IClientTrustLevelVerification.IsFullTrustLevel() {
            VerifyClientTrustLevelEventArgs eventArgs = new VerifyClientTrustLevelEventArgs();
            if(VerifyClientTrustLevel != null) {
                VerifyClientTrustLevel(this, eventArgs);
            }
            return eventArgs.ClientTrustLevel == ClientTrustLevel.Full;
        }
        /// <summary>
        /// Replaces the default SQL wizard service creator.
        /// IDashboardServiceProvider.SqlDataSourceWizardServiceCreator returns whatever was set
        /// last, null included.
        /// </summary>
        void IDataSourceWizardCustomizationProvider.SetSqlDataSourceWizardServiceCreator(ISqlDataSourceWizardServiceCreator creator) {
            this.sqlDataSourceWizardServiceCreator = creator;
        }
    }
}
