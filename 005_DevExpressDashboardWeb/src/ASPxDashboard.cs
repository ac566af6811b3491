/*
 * Hosts a dashboard client widget in an ASP.NET Web Forms page and answers its server requests in
 * one of two ways. With UseDashboardConfigurator on, requests go through an HTTP handler module
 * bound once to the shared DashboardConfigurator.Default. With it off, the control owns its own
 * configurator, picks a dashboard storage during OnLoad and serves client callbacks and postbacks
 * through an ActionExecutor built at that point. Client options are view-state-backed properties,
 * handed to the client by passing the control itself as a JSON custom object. Configurator and
 * storage events are relayed to handlers kept in the control's own Events list, with the control
 * as sender.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.Drawing;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.UI;
using System.Web.UI.WebControls;
using System.Xml.Linq;
using System.ComponentModel;
using DevExpress.Utils;
using DevExpress.Utils.Design;
using DevExpress.Web;
using DevExpress.Web.Internal;
using DevExpress.Data;
using DevExpress.DashboardCommon;
using DevExpress.DashboardCommon.Native;
using DevExpress.DashboardCommon.Native.DashboardRestfulService;
using DevExpress.DashboardCommon.DataProcessing.QueryBuilder;
using DevExpress.DashboardCommon.DataProcessing.Execution;
using DevExpress.DashboardWeb;
using DevExpress.Utils.Filtering.Internal;
using DevExpress.DashboardWeb.Native;
using DevExpress.DataAccess.Web;
using DevExpress.DataAccess.Native.Web;
using DevExpress.DashboardCommon.ViewModel;
using DevExpress.Data.Utils;
using DevExpress.Web.Client;
using DevExpress.Web.Resources;
using DevExpress.DashboardExport;
using DevExpress.DashboardWeb.Native.Localization;
using DevExpress.Data.Browsing.Design;
using DevExpress.DataAccess.Sql;
using System.Linq;
using DevExpress.DataAccess.DataSource;
using DevExpress.DashboardWeb.Localization;
using DevExpress.DashboardWeb.Designer.Native;
using System.Collections.Specialized;
using System.ComponentModel.Design.Serialization;
using System.Drawing.Design;
using DevExpress.DashboardWeb.Native.Export;

namespace DevExpress.DashboardWeb {
    [Designer("DevExpress.DashboardWeb.Design.ASPxDashboardControlDesigner, DevExpress.Dashboard.v18.2.Web.Design, Version=18.2.4.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a")]
    [DXDocumentationProvider("Getting Started", "#Dashboard/CustomDocument115782")]
    [ToolboxTabName("DX.18.2: Data & Analytics"), DXWebToolboxItem(true), Description("A Web Dashboard control, which allows you to create new dashboards from scratch and display them to end-users.")]
    [LicenseProvider(typeof(DXDashboardLicenseProvider)), ToolboxBitmap(typeof(ASPxDashboard), "Bitmaps256.ASPxDashboardDesigner.bmp")]
    public class ASPxDashboard : ASPxWebClientUIControl, IJSONCustomObject, IDataSessionConsumer, IEventStorageProvider, IDashboardStateService {
        /// <summary>
        /// The handler file name. It is the default handler path, and CustomHandlerUri counts a
        /// backend Uri as this control's own handler only when the Uri ends with this name,
        /// compared case-insensitively.
        /// </summary>
        internal const string DefaultHandlerUri = "DXDD.axd";
        /// <summary>
        /// Guards isHandlerModuleSubscribed, so that concurrent first requests in configurator mode
        /// subscribe the handler module only once.
        /// </summary>
        static object lockObject = new object();
        static bool isHandlerModuleSubscribed = false;
        /// <summary>
        /// Static, so the HTTP handler section check is shared by every instance in the AppDomain
        /// through the IsHttpHandlerSectionVerified override.
        /// </summary>
        static bool isHttpHandlerSectionVerified = false;
        /// <summary>
        /// Built lazily by JSonPropertyInfo and cached afterwards. The conditional entries
        /// (endpoint or endpointCollection, ajaxRemoteService, isCallbackMode) are fixed at the
        /// first access.
        /// </summary>
        List<JSONPropertyInfo> jsonPropertyInfo;
        /// <summary>
        /// This instance's own configurator. ActualDashboardConfigurator uses it only when neither
        /// configurator mode nor MVC rendering applies.
        /// </summary>
        readonly DashboardConfigurator dashboardConfigurator;
        /// <summary>
        /// The four fields below are the alternative dashboard sources. InitializeControlMode reads
        /// them during OnLoad, and at most one of them may be set.
        /// </summary>
        string dashboardXmlPath;
        string dashboardStorageFolder;
        /// <summary>
        /// Holds the document given to OpenDashboard until InitializeControlMode turns it into
        /// single-dashboard storage.
        /// </summary>
        XDocument dashboardDocument;
        Type dashboardType;
        /// <summary>
        /// Null until InitializeControlMode runs. RaisePostBackEvent and RaiseCallbackEvent depend
        /// on it being set.
        /// </summary>
        ActionExecutor actionExecutor;

        /// <summary>
        /// Uses a double-checked flag under a lock. The first call builds a RequestManager over an
        /// ActionExecutor for DashboardConfigurator.Default and subscribes it to the HTTP handler
        /// module. Later calls do nothing, so every configurator-mode control in the application
        /// shares that one handler.
        /// </summary>
        public static void StaticInitialize() {
            lock (lockObject) {
                if (!isHandlerModuleSubscribed) {
                    RequestManager manager = new DevExpress.DashboardWeb.Native.RequestManager(new ActionExecutor(DashboardConfigurator.Default));
                    ASPxHttpHandlerModule.Subscribe(new DashboardControlHandlerSubscriber(manager));
                    isHandlerModuleSubscribed = true;
                }
            }
        }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public static Dictionary<string, string> GetClientLocalizedStrings() {
            return LocalizationInitializer.GetLocalization();
        }
        /// <summary>
        /// These objects serve only as keys into the Events handler list. Their identity matters,
        /// not their contents, so each event needs its own instance.
        /// </summary>
        static object dashboardLoading = new object();
        static object dashboardSaving = new object();
        static object requestDashboardIDs = new object();
        static object dashboardAdding = new object();
        static object setInitialDashboardState = new object();
        static object validateDashboardCustomSqlQuery = new object();
        static object dataLoading = new object();
        static object connectionError = new object();
        static object configureDataConnection = new object();
        static object customExport = new object();
        static object customizeExportDocument = new object();
        static object beforeExportDocument = new object();
        static object customPalette = new object();
        static object customParameters = new object();
        static object customAssemblyLoading = new object();
        static object configureDataReloadingTimeout = new object();
        static object configureItemDataCalculation = new object();
        static object customFilterExpression = new object();
        static object excelDataSourceBeforeFill = new object();
        /// <summary>
        /// Keys passed to the Get/Set…Property helpers. Several differ from their property names
        /// (WorkingMode is stored under "IsDesignMode", InitialDashboardId under "DashboardId").
        /// Renaming a key leaves values stored under the old key unread.
        /// </summary>
        const string PropertyInitialDashboardId = "DashboardId";
        const string PropertyWorkingMode = "IsDesignMode";
        const string PropertyInitialDashboardState = "DashboardState";
        const string PropertyIncludeDashboardIdToUrl = "IncludeDashboardIdToUrl";
        const string PropertyIncludeDashboardStateToUrl = "IncludeDashboardStateToUrl";
        const string PropertyAllowCreateNewDashboard = "AllowCreateNewDashboard";
        const string PropertyAllowOpenDashboard = "AllowOpenDashboard";
        const string PropertyEnableCustomSql = "EnableCustomSql";
        const string PropertyAllowExecutingCustomSql = "AllowExecutingCustomSql";
        const string PropertyShowConfirmationOnBrowserClosing = "ShowConfirmDialogOnClose";
        const string PropertyLimitVisibleDataMode = "LimitVisibleDataMode";
        const string PropertyUseCardLegacyLayout = "UseCardLegacyLayout";
        const string PropertyResizeByTimer = "UseResizeByTimer";
        const string PropertyLoadDefaultDashboard = "LoadDefaultDashboard";
        const string PropertyMobileLayoutEnabled = "MobileLayoutEnabled";
        const string PropertyAllowMaximizeItems = "AllowMaximizeItems";
        const string PropertyUseNeutralFilterMode = "UseNeutralFilterMode";
        /// <summary>
        /// Protected so that derived controls can read and write the configurator-mode flag under
        /// the same key.
        /// </summary>
        protected const string PropertyUseDashboardConfigurator = "UseDashboardConfigurator";
        /// <summary>
        /// Each default below is used both in a DefaultValue attribute and as the fallback passed
        /// to the property helpers, so the two uses stay in step.
        /// </summary>
        private const bool DefaultUseDashboardConfigurator = false;
        internal const bool DefaultUseCardLegacyLayout = false;
        internal const bool DefaultResizeByTimer = true;
        internal const WorkingMode DefaultWorkingMode = WorkingMode.Designer;
        internal const bool DefaultIncludeDashboardIdToUrl = false;
        internal const bool DefaultIncludeDashboardStateToUrl = false;
        internal const bool DefaultAllowCreateNewDashboard = true;
        internal const bool DefaultAllowOpenDashboard = true;
        internal const bool DefaultEnableCustomSql = false;
        internal const bool DefaultAllowExecutingCustomSql = false;
        internal const bool DefaultShowConfirmationOnBrowserClosing = true;
        internal const string DefaultInitialDashboardId = "";
        internal const string DefaultDashboardXmlPath = "";
        internal const string DefaultDashboardStorageFolder = "";
        internal const bool DefaultLoadDefaultDashboard = true;
        internal const bool DefaultAllowMaximizeItems = true;
        internal const bool DefaultUseNeutralFilterMode = false;
        internal const MobileLayoutMode DefaultMobileLayoutEnabled = MobileLayoutMode.Auto;
        internal const LimitVisibleDataMode DefaultLimitVisibleDataMode = LimitVisibleDataMode.AllData;
        /// <summary>
        /// Applied in the constructor: full width and a fixed height of 850 pixels.
        /// </summary>
        internal static readonly Unit DefaultWidth = Unit.Percentage(100);
        internal static readonly Unit DefaultHeight = Unit.Pixel(850);
        /// <summary>
        /// Runs once per AppDomain before first use. It initializes the base control statically,
        /// registers a font provider whose lambda rereads UseDevExtremeFontHandler on each use, and
        /// prepares the persistence cache. It does not call ASPxDashboard.StaticInitialize; OnLoad
        /// does that only in configurator mode.
        /// </summary>
        static ASPxDashboard() {
            ASPxWebClientUIControl.StaticInitialize();
            ASPxHttpHandlerModule.Subscribe(new DevExtremeFontProviderSubscriber(() => ASPxWebClientUIControl.UseDevExtremeFontHandler), true);
            ExtractCacheOptionsInitializer.InitializePersistenceCache();
        }

        /// <summary>
        /// The control renders as a div root element.
        /// </summary>
        protected override HtmlTextWriterTag TagKey { get { return HtmlTextWriterTag.Div; } }
        protected override string DefaultHandlerPath { get { return DefaultHandlerUri; } }
        /// <summary>
        /// Reads and writes the static flag, so one instance's verification result holds for all
        /// instances.
        /// </summary>
        protected override bool IsHttpHandlerSectionVerified { get { return ASPxDashboard.isHttpHandlerSectionVerified; } set { ASPxDashboard.isHttpHandlerSectionVerified = value; } }

        protected override string DisableHttpValidationPropertyDescription {
            get { return "DevExpress.DashboardWeb.ASPxDashboard.DisableHttpHandlerValidation"; }
        }

        /// <summary>
        /// The handler section is validated only in configurator mode outside MVC rendering. Only
        /// that mode sends requests through the handler module that StaticInitialize subscribes;
        /// the other mode uses page callbacks.
        /// </summary>
        protected override bool ShouldValidateHttpHandlerSection() {
            return UseDashboardConfigurator && !IsMvcRender() && base.ShouldValidateHttpHandlerSection();
        }

        /// <summary>
        /// Returns the storage as the user supplied it. It unwraps the EventDashboardStorageWrapper
        /// that the setter adds, and ValidateDashboardStorage compares this unwrapped value with
        /// null to detect a storage that is already set.
        /// </summary>
        internal IDashboardStorage DashboardStorageWrapper {
            get {
                IDashboardStorage actualStorage = dashboardConfigurator.DashboardStorage;
                EventDashboardStorageWrapper wrapper = actualStorage as EventDashboardStorageWrapper;
                return wrapper != null ? wrapper.InnerStorage : actualStorage;
            }
            // A DashboardTypeStorage is set unwrapped, which lets InitializeControlMode detect it
            // with an "is" check. Any other storage is wrapped with this control as the event
            // provider and passed on as IEditableDashboardStorage.
            set {
                if (value is DashboardTypeStorage)
                    dashboardConfigurator.SetDashboardStorage(value);
                else
                    dashboardConfigurator.SetDashboardStorage((IEditableDashboardStorage)new EventDashboardStorageWrapper(this, value));
            }
        }
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden)]
        public IServiceContainer ServiceContainer {
            get { return serviceContainer; }
        }
        /// <summary>
        /// Uses the shared Default configurator in configurator mode or under MVC rendering, and
        /// the instance's own configurator otherwise.
        /// </summary>
        internal DashboardConfigurator ActualDashboardConfigurator {
            get { return UseDashboardConfigurator || IsMvcRender() ? DashboardConfigurator.Default : dashboardConfigurator; }
        }

        /// <summary>
        /// Virtual so that a derived control can supply a different service provider. By default it
        /// is the configurator chosen above.
        /// </summary>
        protected virtual IDashboardServiceProvider ActualDashboardService {
            get { return ActualDashboardConfigurator; }
        }
        protected ActionExecutor ActionExecutor { get { return actionExecutor; } }
        /// <summary>
        /// Trims the backend Uri and keeps it only when it ends with the default handler name. For
        /// example, " ~/DXDD.axd " becomes "~/DXDD.axd", while "api/dashboard", a null Uri or any
        /// MVC rendering give an empty string.
        /// </summary>
        protected internal string CustomHandlerUri {
            get {
                string handlerUri = (BackendOptions.Uri ?? string.Empty).Trim();
                return IsMvcRender() || !handlerUri.EndsWith(DefaultHandlerUri, StringComparison.OrdinalIgnoreCase) ? string.Empty : handlerUri;
            }
        }
        /// <summary>
        /// Obsolete aggregate export options. The constructor links it to the three format-specific
        /// option objects below.
        /// </summary>
        DashboardExportOptions exportOptions = new DashboardExportOptions();
        DevExpress.DashboardCommon.DashboardPdfExportOptions pdfExportOptions = new DevExpress.DashboardCommon.DashboardPdfExportOptions();
        DevExpress.DashboardCommon.DashboardImageExportOptions imageExportOptions = new DevExpress.DashboardCommon.DashboardImageExportOptions();
        DevExpress.DashboardCommon.DashboardExcelExportOptions excelExportOptions = new DevExpress.DashboardCommon.DashboardExcelExportOptions();
        DashboardBackendOptions backendOptions = new DashboardBackendOptions();
        /// <summary>
        /// Each entry pairs a client option name with a getter. Getters run at serialization time,
        /// so values are current then, but which entries exist is decided on first access. The
        /// endpoint choice works like this: a non-empty Uri that is not this control's handler
        /// yields "endpoint" (for example "api/dashboard"). An empty Uri, or one ending in
        /// DXDD.axd, yields "endpointCollection" with URLs built by GetUrl.
        /// </summary>
        List<JSONPropertyInfo> JSonPropertyInfo {
            get {
                if (jsonPropertyInfo == null) {
                    jsonPropertyInfo = new List<JSONPropertyInfo>();
                    jsonPropertyInfo.Add(new JSONPropertyInfo("workingMode", () => WorkingMode));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("initialDashboardId", () => InitialDashboardId));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("initialDashboardState", () => InitialDashboardState));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("loadDefaultDashboard", () => LoadDefaultDashboard));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("encodeHtml", () => EncodeHtml));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("limitVisibleDataMode", () => LimitVisibleDataMode));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("useCardLegacyLayout", () => UseCardLegacyLayout));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("showConfirmationOnBrowserClosing", () => ShowConfirmationOnBrowserClosing));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("resizeByTimer", () => ResizeByTimer));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("allowCreateNewDashboard", () => AllowCreateNewDashboard));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("allowOpenDashboard", () => AllowOpenDashboard));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("allowMaximizeItems", () => AllowMaximizeItems));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("useNeutralFilterMode", () => UseNeutralFilterMode));
                    // The dictionary keys name client extensions, and the member names of these
                    // anonymous objects serve as option names. Renaming either changes what the
                    // client receives.
                    jsonPropertyInfo.Add(new JSONPropertyInfo("extensions", () => new Dictionary<string, object> {
                        {"url-state", new { includeDashboardIdToUrl = IncludeDashboardIdToUrl,
                                            includeDashboardStateToUrl = IncludeDashboardStateToUrl}},
                        {"dashboard-export", new { allowExportDashboard = AllowExportDashboard,
                                                    allowExportDashboardItems = AllowExportDashboardItems,
                                                    pdf = PdfExportOptions, image = ImageExportOptions, excel = ExcelExportOptions } },
                        {"data-source-wizard", new { enableCustomSql = EnableCustomSql } },
                        {"mobile-layout", new { mobileLayoutEnabled = MobileLayoutEnabled }}
                    }));
                    // This branch applies when the Uri points to an external backend rather than
                    // this control's handler. Only trailing whitespace is removed from the Uri.
                    if (!string.IsNullOrEmpty(BackendOptions.Uri) && string.IsNullOrEmpty(CustomHandlerUri))
                        jsonPropertyInfo.Add(new JSONPropertyInfo("endpoint", () => BackendOptions.Uri.TrimEnd()));
                    else
                        jsonPropertyInfo.Add(new JSONPropertyInfo("endpointCollection", () =>
                        new {
                            dashboardUrls = new UrlContainerAdapter(new DashboardUrls(GetUrl)),
                            dataServiceUrls = new UrlContainerAdapter(new DataServiceUrls(GetUrl)),
                            dataSourcesUrls = new UrlContainerAdapter(new DataSourcesUrls(GetUrl)),
                            dataSourceWizardUrls = new UrlContainerAdapter(new DataSourceWizardUrls(GetUrl))
                         }));
                    // Custom request headers are sent only when at least one is defined. An empty
                    // collection adds no ajaxRemoteService entry.
                    if (BackendOptions.RequestHttpHeaders.Count > 0)
                        jsonPropertyInfo.Add(new JSONPropertyInfo("ajaxRemoteService", () => new {
                            requestHttpHeaders = BackendOptions.RequestHttpHeaders
                        }));
                    jsonPropertyInfo.Add(new JSONPropertyInfo("localization", () => GetClientLocalizedStrings()));
                    // Marks the client to use page callbacks. This holds only when the control
                    // owns its configurator, is not rendered by MVC and has no backend Uri, which
                    // is the case served by RaiseCallbackEvent.
                    if(!UseDashboardConfigurator && !IsMvcRender() && string.IsNullOrEmpty(BackendOptions.Uri))
                        jsonPropertyInfo.Add(new JSONPropertyInfo("isCallbackMode", () => true));
                }
                return jsonPropertyInfo;
            }
        }
        /// <summary>
        /// Created with the control and exposed through ServiceContainer. It is queried once per
        /// InitializeControlMode.
        /// </summary>
        readonly IServiceContainer serviceContainer = new ServiceContainer();
        /// <summary>
        /// Validates the license, applies defaults, then builds the per-instance configurator. That
        /// configurator starts with an event wrapper holding no inner storage, in-memory data
        /// source storage, and this control as state service. The three option objects are attached
        /// to the aggregate export options before InitializeExportOptions runs.
        /// </summary>
        public ASPxDashboard() {
            DevExpress.Web.Internal.LicenseUtils.ValidateLicense(typeof(ASPxDashboard));
            Width = DefaultWidth;
            Height = DefaultHeight;
            InitialDashboardId = DefaultInitialDashboardId;
            DashboardXmlPath = DefaultDashboardXmlPath;
            DashboardStorageFolder = DefaultDashboardStorageFolder;
            LoadDefaultDashboard = DefaultLoadDefaultDashboard;
            dashboardConfigurator = new DashboardConfigurator(this);
            dashboardConfigurator.SetDashboardStorage(new EventDashboardStorageWrapper(this, null));
            dashboardConfigurator.SetDataSourceStorage(new DataSourceInMemoryStorage());
            dashboardConfigurator.SetDashboardStateService(this);
            exportOptions.PdfExportOptions = PdfExportOptions;
            exportOptions.ImageExportOptions = ImageExportOptions;
            exportOptions.ExcelExportOptions = ExcelExportOptions;
            exportOptions.InitializeExportOptions();
        }
        /// <summary>
        /// Resolves the path through FileHelper and returns the file text. InitializeControlMode
        /// parses that text as XML, so a missing file or malformed XML fails during OnLoad. It is
        /// virtual so that derived controls can load from elsewhere.
        /// </summary>
        protected virtual string LoadDashboardFromFile(string filePath) {
            return FileHelper.LoadFromFile(FileHelper.GetResolvedXmlPath(filePath));
        }
        /// <summary>
        /// DataBind runs first so that bound property expressions are evaluated before they are
        /// used. URL state is applied next and may override the initial id or state. Then either
        /// the shared handler is subscribed or the control-owned mode is set up.
        /// </summary>
        protected override void OnLoad(EventArgs e) {
            base.OnLoad(e);
            this.DataBind();
            InitializeUrlState();
            if(UseDashboardConfigurator) {
                StaticInitialize();
            } else {
                InitializeControlMode();
            }
        }
        /// <summary>
        /// Query string values override the configured ones only when the matching Include…ToUrl
        /// flag is on and the value is non-empty. For example, "?dashboardId=sales" with
        /// IncludeDashboardIdToUrl on sets InitialDashboardId to "sales", and a missing or empty
        /// parameter keeps the configured id.
        /// </summary>
        internal void InitializeUrlState() {
            if(IncludeDashboardIdToUrl) {
                string id = Request.QueryString["dashboardId"];
                if(!string.IsNullOrEmpty(id))
                    InitialDashboardId = id;
            }
            if(IncludeDashboardStateToUrl) {
                string dashboardState = Request.QueryString["dashboardState"];
                if(!string.IsNullOrEmpty(dashboardState))
                    InitialDashboardState = dashboardState;
            }
        }
        /// <summary>
        /// The sources are checked in a fixed order: the opened document, the XML path, the folder,
        /// then the type. Each calls ValidateDashboardStorage before setting storage, so a second
        /// source, or an earlier SetDashboardStorage call, throws the conflict message. After that
        /// the configurator receives the SQL flag, the fill service and all event relays, and the
        /// ActionExecutor is built last.
        /// </summary>
        internal void InitializeControlMode() {
            if(dashboardDocument != null) {
                ValidateDashboardStorage();
                InitializeSingleDashboardStorage(dashboardDocument);
            }
            if(!String.IsNullOrEmpty(dashboardXmlPath)) {
                ValidateDashboardStorage();
                InitializeSingleDashboardStorage(XDocument.Parse(LoadDashboardFromFile(dashboardXmlPath)));
            }
            if(!String.IsNullOrEmpty(dashboardStorageFolder)) {
                ValidateDashboardStorage();
                // Storage is backed by the given folder and wrapped through the
                // DashboardStorageWrapper setter, so the storage events are raised for it.
                SetDashboardStorage(new DashboardFileStorage(dashboardStorageFolder));
            }
            if(dashboardType != null) {
                ValidateDashboardStorage();
                // Registers the single given type. The storage is set unwrapped, which the next
                // check relies on.
                DashboardTypeStorage storage = new DashboardTypeStorage();
                storage.RegisterDashboard(dashboardType);
                SetDashboardStorage(storage);
            }
            // Type-based storage is accepted only in ViewerOnly mode. Any other working mode
            // throws here during OnLoad.
            if(WorkingMode != WorkingMode.ViewerOnly && DashboardStorageWrapper is DashboardTypeStorage) {
                throw new Exception("DashboardType/DashboardTypeStorage can be used if WorkingMode is set to the ViewerOnly mode.");
            }
            // AllowExecutingCustomSql goes to the server-side configurator, while EnableCustomSql
            // only reaches the client wizard options.
            dashboardConfigurator.AllowExecutingCustomSql = AllowExecutingCustomSql;
            // GetService returns null when no fill service was registered, and that null is passed
            // to the configurator as is.
            dashboardConfigurator.SetObjectDataSourceCustomFillService((IObjectDataSourceCustomFillService)ServiceContainer.GetService(typeof(IObjectDataSourceCustomFillService)));
            // Each configurator event is relayed to the control's own handlers. Dispose removes
            // this same set of 15, so a new subscription here also needs a matching removal there.
            dashboardConfigurator.ConfigureDataConnection += OnConfigureDataConnection;
            dashboardConfigurator.ConnectionError += OnConnectionError;
            dashboardConfigurator.DataLoading += OnDataLoading;
            dashboardConfigurator.ValidateCustomSqlQuery += OnValidateCustomSqlQuery;
            dashboardConfigurator.CustomParameters += OnCustomParameters;
            dashboardConfigurator.CustomAssemblyLoading += OnCustomAssemblyLoading;
            dashboardConfigurator.CustomExport += OnCustomExport;
            dashboardConfigurator.CustomizeExportDocument += OnCustomizeExportDocument;
            dashboardConfigurator.BeforeExportDocument += OnBeforeExportDocument;
            dashboardConfigurator.CustomPalette += OnCustomPalette;
            dashboardConfigurator.ConfigureDataReloadingTimeout += OnConfigureDataReloadingTimeout;
            dashboardConfigurator.ConfigureItemDataCalculation += OnConfigureItemDataCalculation;
            dashboardConfigurator.CustomFilterExpression += OnCustomFilterExpression;
            dashboardConfigurator.VerifyClientTrustLevel += OnVerifyClientTrustLevel;
            dashboardConfigurator.ExcelDataSourceBeforeFill += OnExcelDataSourceBeforeFill;
            // Created after the configurator is fully set up. Callbacks and postbacks arriving
            // before this point would find no executor.
            actionExecutor = new ActionExecutor(dashboardConfigurator);
        }
        /// <summary>
        /// ViewerOnly clients get read-only trust. Every other working mode gets full trust.
        /// </summary>
        void OnVerifyClientTrustLevel(object sender, VerifyClientTrustLevelEventArgs e) {
            e.ClientTrustLevel = WorkingMode == WorkingMode.ViewerOnly ? ClientTrustLevel.ClientRead : ClientTrustLevel.Full;
        }
        protected override string GetClientObjectClassName() {
            return "ASPxClientDashboard";
        }
        /// <summary>
        /// The control itself is the "initOptions" value, and its IJSONCustomObject members supply
        /// the option names and values.
        /// </summary>
        protected override void GetCreateClientObjectProperties(IDictionary properties) {
            base.GetCreateClientObjectProperties(properties);
            properties.Add("initOptions", this);
        }
        /// <summary>
        /// Resource HTML is emitted as a literal child control, but only at runtime and never in
        /// the designer.
        /// </summary>
        protected override void CreateControlHierarchy() {
            base.CreateControlHierarchy();
            if(!DesignMode) {
                WebFormsResourcesRegistrator resourcesRegistrator = new WebFormsResourcesRegistrator();
                Controls.Add(new LiteralControl(resourcesRegistrator.GetHtmlResources()));
            }
        }
        /// <summary>
        /// Base scripts and the registrator's scripts load before the three embedded dashboard
        /// scripts, which are registered in this order.
        /// </summary>
        protected override void RegisterIncludeScripts() {
            base.RegisterIncludeScripts();
            new WebFormsResourcesRegistrator().RegisterScripts(Page);
            DevExpress.Web.Internal.ResourceManager.RegisterScriptResource(Page, typeof(ASPxDashboard), "DevExpress.DashboardWeb.Scripts.ClientDataAPI.js");
            DevExpress.Web.Internal.ResourceManager.RegisterScriptResource(Page, typeof(ASPxDashboard), "DevExpress.DashboardWeb.Scripts.Common.js");
            DevExpress.Web.Internal.ResourceManager.RegisterScriptResource(Page, typeof(ASPxDashboard), "DevExpress.DashboardWeb.Scripts.DashboardDesigner.js");
        }
        protected override void RegisterScriptBlocks() {
            // The widgets theme is registered only for Web Forms rendering; MVC rendering skips
            // it.
            base.RegisterScriptBlocks();
            if(!IsMvcRender())
                new WebFormsResourcesRegistrator().RegisterWidgetsTheme(Page, UsefulColorScheme);
        }
        protected override void RegisterDefaultRenderCssFile() {
            // The designer gets no CSS registration.
            if(DesignMode) return;
            new WebFormsResourcesRegistrator().RegisterCss(Page, UsefulColorScheme);
        }
        protected override bool HasRootTag() {
            return true;
        }
        protected override bool HasFunctionalityScripts() {
            return true;
        }
        /// <summary>
        /// The postback argument goes straight to PerformExport. ValidateControlMode first rejects
        /// configurator mode, in which no executor exists.
        /// </summary>
        protected override void RaisePostBackEvent(string eventArgument) {
            ValidateControlMode();
            actionExecutor.PerformExport(eventArgument);
        }
        string response;
        /// <summary>
        /// The callback argument is JSON with "url", "method" and "data". The URL's query part is
        /// parsed and its "action" parameter selects the work. For example, url
        /// "/x?action=A&amp;id=1" gives action "A", and id stays in urlParams. A URL without "?"
        /// makes Substring(-1) throw, and a missing key gives a null that fails at ToString.
        /// </summary>
        protected override void RaiseCallbackEvent(string eventArgument) {
            ValidateControlMode();
            Hashtable jsonData = new WebFormsJsonSerializer().JsonToHashtable(eventArgument);
            string url = jsonData["url"].ToString();
            string method = jsonData["method"].ToString();
            string data = jsonData["data"].ToString();
            url = url.Substring(url.IndexOf("?"));
            NameValueCollection urlParams = HttpUtility.ParseQueryString(url);
            string action = urlParams["action"];
            // Data is passed as a lambda, so the executor reads it only when the action needs it.
            // The result is kept in the response field for GetCallbackResult.
            response = actionExecutor.Execute(action, method, urlParams, () => data);
        }
        /// <summary>
        /// Returns what RaiseCallbackEvent stored during the same callback, which the page requests
        /// after raising the event.
        /// </summary>
        protected override object GetCallbackResult() {
            return response;
        }
        protected override ClientSideEventsBase CreateClientSideEvents() {
            return new DashboardControlClientSideEvents();
        }
        /// <summary>
        /// Loads the shared CLDR supplemental data, then the data for the current thread culture by
        /// name and two-letter language, and only then sets the locale. For culture "de-DE" this
        /// ends with Globalize.locale('de-DE'). The culture data must be loaded before the locale
        /// is set.
        /// </summary>
        protected override string GetStartupScript() {
            StringBuilder result = new StringBuilder();
            result.Append(base.GetStartupScript());
            result.Append("Globalize.load(");
            result.Append(CldrDataUtils.GetSupplementalJson());
            result.Append(");");
            result.Append("\n");
            result.Append("Globalize.load(");
            result.Append(CldrDataUtils.GetCldrDataJson(Thread.CurrentThread.CurrentCulture.Name, Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName));
            result.Append(");");
            result.Append("\n");
            result.Append("Globalize.locale('");
            result.Append(Thread.CurrentThread.CurrentCulture.Name);
            result.Append("');");
            return result.ToString();
        }
        /// <summary>
        /// Callbacks are always enabled because the callback mode depends on them.
        /// </summary>
        protected internal override bool IsCallBacksEnabled() {
            return true;
        }
        /// <summary>
        /// Builds an action URL against CustomHandlerUri, which is empty unless a custom handler
        /// Uri is set. It is virtual so that derived controls can change the URLs in
        /// endpointCollection.
        /// </summary>
        protected virtual string GetUrl(string actionName) {
            return UrlGenerator.Generate(actionName, CustomHandlerUri, null);
        }
        /// <summary>
        /// Detaches the same 15 relays that InitializeControlMode attached. The configurator is
        /// created in the constructor, so the null check guards only against a failed construction
        /// path.
        /// </summary>
        public override void Dispose() {
            base.Dispose();
            if(dashboardConfigurator != null) {
                dashboardConfigurator.ConfigureDataConnection -= OnConfigureDataConnection;
                dashboardConfigurator.ConnectionError -= OnConnectionError;
                dashboardConfigurator.DataLoading -= OnDataLoading;
                dashboardConfigurator.ValidateCustomSqlQuery -= OnValidateCustomSqlQuery;
                dashboardConfigurator.CustomParameters -= OnCustomParameters;
                dashboardConfigurator.CustomAssemblyLoading -= OnCustomAssemblyLoading;
                dashboardConfigurator.CustomExport -= OnCustomExport;
                dashboardConfigurator.CustomizeExportDocument -= OnCustomizeExportDocument;
                dashboardConfigurator.BeforeExportDocument -= OnBeforeExportDocument;
                dashboardConfigurator.CustomPalette -= OnCustomPalette;
                dashboardConfigurator.ConfigureDataReloadingTimeout -= OnConfigureDataReloadingTimeout;
                dashboardConfigurator.ConfigureItemDataCalculation -= OnConfigureItemDataCalculation;
                dashboardConfigurator.CustomFilterExpression -= OnCustomFilterExpression;
                dashboardConfigurator.VerifyClientTrustLevel -= OnVerifyClientTrustLevel;
                dashboardConfigurator.ExcelDataSourceBeforeFill -= OnExcelDataSourceBeforeFill;
            }
        }
        /// <summary>
        /// Control-owned operations throw when UseDashboardConfigurator is on, because no
        /// ActionExecutor is built in that mode.
        /// </summary>
        void ValidateControlMode() {
            if(UseDashboardConfigurator)
                throw new InvalidOperationException("This operation is not supported if the UseDashboardService mode is used.");
        }
        protected override Type GetLicenseType() {
            return typeof(ASPxDashboard);
        }
        /// <summary>
        /// Static auto-property, so one value applies to every instance in the AppDomain.
        /// </summary>
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardHandleServerErrors")]
        public static bool HandleServerErrors {
            get;
            set;
        }

        /// <summary>
        /// Hidden alias that reads and writes InitialDashboardId.
        /// </summary>
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public string DashboardId {
            get { return InitialDashboardId; }
            set { InitialDashboardId = value; }
        }
        [DefaultValue(DefaultInitialDashboardId), Category("Dashboard Storage"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardInitialDashboardId")]
        public string InitialDashboardId {
            get { return GetStringProperty(PropertyInitialDashboardId, DefaultInitialDashboardId); }
            set { SetStringProperty(PropertyInitialDashboardId, DefaultInitialDashboardId, value); }
        }
        [DefaultValue(DefaultLoadDefaultDashboard), Category("Dashboard Storage"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardLoadDefaultDashboard")]
        public bool LoadDefaultDashboard {
            get { return GetBoolProperty(PropertyLoadDefaultDashboard, DefaultLoadDefaultDashboard); }
            set { SetBoolProperty(PropertyLoadDefaultDashboard, DefaultLoadDefaultDashboard, value); }
        }
        [DefaultValue(DefaultDashboardXmlPath), UrlProperty, AutoFormatEnable, AutoFormatUrlProperty
        , Category("Dashboard Storage"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardDashboardXmlPath")
        , Editor("System.Web.UI.Design.XmlUrlEditor", typeof(UITypeEditor)), Localizable(false)]
        public string DashboardXmlPath {
            get { return dashboardXmlPath; }
            set {
                dashboardXmlPath = value;
            }
        }
        [DefaultValue(DefaultDashboardStorageFolder), Category("Dashboard Storage"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardDashboardStorageFolder")]
        [Editor("System.Windows.Forms.Design.FolderNameEditor, System.Design", typeof(UITypeEditor))]
        public string DashboardStorageFolder {
            get { return dashboardStorageFolder; }
            set { dashboardStorageFolder = value; }
        }
        [DefaultValue(DefaultWorkingMode), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardWorkingMode")]
        public WorkingMode WorkingMode {
            get { return (WorkingMode)GetEnumProperty(PropertyWorkingMode, DefaultWorkingMode); }
            set { SetEnumProperty(PropertyWorkingMode, DefaultWorkingMode, value); }
        }
        /// <summary>
        /// Hidden alias that reads and writes InitialDashboardState.
        /// </summary>
        [Browsable(false), EditorBrowsable(EditorBrowsableState.Never)]
        public string DashboardState {
            get { return InitialDashboardState; }
            set { InitialDashboardState = value; }
        }
        [DefaultValue(DefaultInitialDashboardId), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardInitialDashboardState")]
        public string InitialDashboardState {
            get { return GetStringProperty(PropertyInitialDashboardState, String.Empty); }
            set { SetStringProperty(PropertyInitialDashboardState, String.Empty, value); }
        }
        [DefaultValue(null), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardDashboardType")]
        public Type DashboardType {
            get { return dashboardType; }
            set { dashboardType = value; }
        }
        [DefaultValue(DefaultIncludeDashboardIdToUrl), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardIncludeDashboardIdToUrl")]
        public bool IncludeDashboardIdToUrl {
            get { return GetBoolProperty(PropertyIncludeDashboardIdToUrl, DefaultIncludeDashboardIdToUrl); }
            set { SetBoolProperty(PropertyIncludeDashboardIdToUrl, DefaultIncludeDashboardIdToUrl, value); }
        }
        [DefaultValue(DefaultIncludeDashboardStateToUrl), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardIncludeDashboardStateToUrl")]
        public bool IncludeDashboardStateToUrl {
            get { return GetBoolProperty(PropertyIncludeDashboardStateToUrl, DefaultIncludeDashboardStateToUrl); }
            set { SetBoolProperty(PropertyIncludeDashboardStateToUrl, DefaultIncludeDashboardStateToUrl, value); }
        }
        [DefaultValue(DefaultAllowCreateNewDashboard), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardAllowCreateNewDashboard")]
        public bool AllowCreateNewDashboard {
            get { return GetBoolProperty(PropertyAllowCreateNewDashboard, DefaultAllowCreateNewDashboard); }
            set { SetBoolProperty(PropertyAllowCreateNewDashboard, DefaultAllowCreateNewDashboard, value); }
        }
        [DefaultValue(DefaultAllowOpenDashboard), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardAllowOpenDashboard")]
        public bool AllowOpenDashboard {
            get { return GetBoolProperty(PropertyAllowOpenDashboard, DefaultAllowOpenDashboard); }
            set { SetBoolProperty(PropertyAllowOpenDashboard, DefaultAllowOpenDashboard, value); }
        }
        [DefaultValue(true), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardAllowExportDashboard")]
        public bool AllowExportDashboard {
            get { return GetBoolProperty("AllowExportDashboard", true); }
            set {
                if(value != AllowExportDashboard)
                    SetBoolProperty("AllowExportDashboard", true, value);
            }
        }
        [DefaultValue(false), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardAllowExportDashboardItems")]
        public bool AllowExportDashboardItems {
            get { return GetBoolProperty("AllowExportDashboardItems", false); }
            set {
                if(value != AllowExportDashboardItems)
                    SetBoolProperty("AllowExportDashboardItems", false, value);
            }
        }
        [DefaultValue(DefaultLimitVisibleDataMode), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardLimitVisibleDataMode")]
        public LimitVisibleDataMode LimitVisibleDataMode {
            get { return (LimitVisibleDataMode)GetEnumProperty(PropertyLimitVisibleDataMode, DefaultLimitVisibleDataMode); }
            set { SetEnumProperty(PropertyLimitVisibleDataMode, DefaultLimitVisibleDataMode, value); }
        }
        [DefaultValue(DefaultEnableCustomSql), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardEnableCustomSql")]
        public bool EnableCustomSql {
            get { return GetBoolProperty(PropertyEnableCustomSql, DefaultEnableCustomSql); }
            set { SetBoolProperty(PropertyEnableCustomSql, DefaultEnableCustomSql, value);}
        }
        [DefaultValue(DefaultAllowExecutingCustomSql), Category("Behavior")]
        public bool AllowExecutingCustomSql {
            get { return GetBoolProperty(PropertyAllowExecutingCustomSql, DefaultAllowExecutingCustomSql); }
            set { SetBoolProperty(PropertyAllowExecutingCustomSql, DefaultAllowExecutingCustomSql, value);}
        }
        [Obsolete("This property is obsolete now. Use ASPxDashboard.PdfExportOptions, ASPxDashboard.ImageExportOptions and ASPxDashboard.ExcelExportOptions instead."), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardExportOptions")]
        [TypeConverter(typeof(ExpandableObjectConverter)), PersistenceMode(PersistenceMode.InnerProperty), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public DashboardExportOptions ExportOptions { get { return exportOptions; } }

        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardPdfExportOptions"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [TypeConverter(typeof(ExpandableObjectConverter)), PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Behavior")]
        public DevExpress.DashboardCommon.DashboardPdfExportOptions PdfExportOptions { get { return pdfExportOptions; } }

        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardImageExportOptions"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [TypeConverter(typeof(ExpandableObjectConverter)), PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Behavior")]
        public DevExpress.DashboardCommon.DashboardImageExportOptions ImageExportOptions { get { return imageExportOptions; } }

        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardExcelExportOptions"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [TypeConverter(typeof(ExpandableObjectConverter)), PersistenceMode(PersistenceMode.InnerProperty)]
        [Category("Behavior")]
        public DevExpress.DashboardCommon.DashboardExcelExportOptions ExcelExportOptions { get { return excelExportOptions; } }

        [DefaultValue(DefaultShowConfirmationOnBrowserClosing), Category("Behavior")]
        public bool ShowConfirmationOnBrowserClosing {
            get { return GetBoolProperty(PropertyShowConfirmationOnBrowserClosing, DefaultShowConfirmationOnBrowserClosing); }
            set { SetBoolProperty(PropertyShowConfirmationOnBrowserClosing, DefaultShowConfirmationOnBrowserClosing, value); }
        }
        [DefaultValue(""), AutoFormatDisable, Category("Client-Side"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardClientInstanceName")]
        public new string ClientInstanceName {
            get { return base.ClientInstanceNameInternal; }
            set { base.ClientInstanceNameInternal = value; }
        }
        [Category("Client-Side"), DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden), Browsable(false), AutoFormatDisable]
        public Dictionary<string, object> JSProperties {
            get { return JSPropertiesInternal; }
        }
        [Category("Client-Side"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardCustomJSProperties")]
        public new event CustomJSPropertiesEventHandler CustomJSProperties {
            add { Events.AddHandler(EventCustomJsProperties, value); }
            remove { Events.RemoveHandler(EventCustomJsProperties, value); }
        }
        [DefaultValue(DefaultUseDashboardConfigurator), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardUseDashboardConfigurator")]
        public virtual bool UseDashboardConfigurator {
            get { return GetBoolProperty(PropertyUseDashboardConfigurator, DefaultUseDashboardConfigurator); }
            set { SetBoolProperty(PropertyUseDashboardConfigurator, DefaultUseDashboardConfigurator, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardClientSideEvents"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [AutoFormatDisable, MergableProperty(false), PersistenceMode(PersistenceMode.InnerProperty)]
        public new DashboardControlClientSideEvents ClientSideEvents { get { return (DashboardControlClientSideEvents)base.ClientSideEventsInternal; } }
        [DefaultValue(DefaultResizeByTimer), Category("Behavior")]
        public bool ResizeByTimer {
            get { return GetBoolProperty(PropertyResizeByTimer, DefaultResizeByTimer); }
            set { SetBoolProperty(PropertyResizeByTimer, DefaultResizeByTimer, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardUseCardLegacyLayout")]
        [DefaultValue(DefaultUseCardLegacyLayout)]
        public bool UseCardLegacyLayout {
            get { return GetBoolProperty(PropertyUseCardLegacyLayout, DefaultUseCardLegacyLayout); }
            set { SetBoolProperty(PropertyUseCardLegacyLayout, DefaultUseCardLegacyLayout, value); }
        }
        [DefaultValue(DefaultMobileLayoutEnabled), Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardMobileLayoutEnabled")]
        public MobileLayoutMode MobileLayoutEnabled {
            get { return (MobileLayoutMode)GetEnumProperty(PropertyMobileLayoutEnabled, DefaultMobileLayoutEnabled); }
            set { SetEnumProperty(PropertyMobileLayoutEnabled, DefaultMobileLayoutEnabled, value); }
        }
        [DefaultValue(DefaultAllowMaximizeItems)]
        [Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardAllowMaximizeItems")]
        public bool AllowMaximizeItems {
            get { return GetBoolProperty(PropertyAllowMaximizeItems, DefaultAllowMaximizeItems); }
            set { SetBoolProperty(PropertyAllowMaximizeItems, DefaultAllowMaximizeItems, value); }
        }
        [DefaultValue(DefaultUseNeutralFilterMode)]
        [Category("Behavior"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardUseNeutralFilterMode")]
        public bool UseNeutralFilterMode {
            get { return GetBoolProperty(PropertyUseNeutralFilterMode, DefaultUseNeutralFilterMode); }
            set { SetBoolProperty(PropertyUseNeutralFilterMode, DefaultUseNeutralFilterMode, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardBackendOptions"), DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
        [PersistenceMode(PersistenceMode.InnerProperty), Category("Behavior"), TypeConverter(typeof(ExpandableObjectConverter))]
        public DashboardBackendOptions BackendOptions {
            get { return backendOptions; }
        }
        [Category("Dashboard Storage"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardDashboardLoading")]
        public event DashboardLoadingWebEventHandler DashboardLoading {
            add { Events.AddHandler(dashboardLoading, value); }
            remove { Events.RemoveHandler(dashboardLoading, value); }
        }
        [Category("Dashboard Storage"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardDashboardSaving")]
        public event DashboardSavingWebEventHandler DashboardSaving {
            add { Events.AddHandler(dashboardSaving, value); }
            remove { Events.RemoveHandler(dashboardSaving, value); }
        }
        [Category("Dashboard Storage")]
        public event RequestDashboardIDsWebEventHandler RequestDashboardIDs {
            add { Events.AddHandler(requestDashboardIDs, value); }
            remove { Events.RemoveHandler(requestDashboardIDs, value); }
        }
        [Category("Dashboard Storage"), DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardDashboardAdding")]
        public event DashboardAddingWebEventHandler DashboardAdding {
            add { Events.AddHandler(dashboardAdding, value); }
            remove { Events.RemoveHandler(dashboardAdding, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardValidateDashboardCustomSqlQuery")]
        public event ValidateDashboardCustomSqlQueryWebEventHandler ValidateDashboardCustomSqlQuery {
            add { Events.AddHandler(validateDashboardCustomSqlQuery, value); }
            remove { Events.RemoveHandler(validateDashboardCustomSqlQuery, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardDataLoading")]
        public event DataLoadingWebEventHandler DataLoading {
            add { Events.AddHandler(dataLoading, value); }
            remove { Events.RemoveHandler(dataLoading, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardConnectionError")]
        public event ConnectionErrorWebEventHandler ConnectionError {
            add { Events.AddHandler(connectionError, value); }
            remove { Events.RemoveHandler(connectionError, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardConfigureDataConnection")]
        public event ConfigureDataConnectionWebEventHandler ConfigureDataConnection {
            add { Events.AddHandler(configureDataConnection, value); }
            remove { Events.RemoveHandler(configureDataConnection, value); }
        }
        /// <summary>
        /// Uses the base control's key, so handlers join the inherited custom data callback event.
        /// </summary>
        public event CustomDataCallbackEventHandler CustomDataCallback {
            add { Events.AddHandler(ASPxWebControl.EventCustomDataCallback, value); }
            remove { Events.RemoveHandler(ASPxWebControl.EventCustomDataCallback, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardCustomExport")]
        public event CustomExportWebEventHandler CustomExport {
            add { Events.AddHandler(customExport, value); }
            remove { Events.RemoveHandler(customExport, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardCustomizeExportDocument")]
        public event CustomizeExportDocumentWebEventHandler CustomizeExportDocument {
            add { Events.AddHandler(customizeExportDocument, value); }
            remove { Events.RemoveHandler(customizeExportDocument, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardBeforeExportDocument")]
        public event BeforeExportDocumentWebEventHandler BeforeExportDocument {
            add { Events.AddHandler(beforeExportDocument, value); }
            remove { Events.RemoveHandler(beforeExportDocument, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardCustomPalette")]
        public event CustomPaletteWebEventHandler CustomPalette {
            add { Events.AddHandler(customPalette, value); }
            remove { Events.RemoveHandler(customPalette, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardCustomParameters")]
        public event CustomParametersWebEventHandler CustomParameters {
            add { Events.AddHandler(customParameters, value); }
            remove { Events.RemoveHandler(customParameters, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardCustomAssemblyLoading")]
        public event CustomAssemblyLoadingWebEventHandler CustomAssemblyLoading {
            add { Events.AddHandler(customAssemblyLoading, value); }
            remove { Events.RemoveHandler(customAssemblyLoading, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardConfigureDataReloadingTimeout")]
        public event ConfigureDataReloadingTimeoutWebEventHandler ConfigureDataReloadingTimeout {
            add { Events.AddHandler(configureDataReloadingTimeout, value); }
            remove { Events.RemoveHandler(configureDataReloadingTimeout, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardConfigureItemDataCalculation")]
        public event ConfigureItemDataCalculationWebEventHandler ConfigureItemDataCalculation {
            add { Events.AddHandler(configureItemDataCalculation, value); }
            remove { Events.RemoveHandler(configureItemDataCalculation, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardCustomFilterExpression")]
        public event CustomFilterExpressionWebEventHandler CustomFilterExpression {
            add { Events.AddHandler(customFilterExpression, value); }
            remove { Events.RemoveHandler(customFilterExpression, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardSetInitialDashboardState")]
        public event SetInitialDashboardStateEventHandler SetInitialDashboardState {
            add { Events.AddHandler(setInitialDashboardState, value); }
            remove { Events.RemoveHandler(setInitialDashboardState, value); }
        }
        [DevExpressDashboardWebWebFormsLocalizedDescription("ASPxDashboardExcelDataSourceBeforeFill")]
        public event ExcelDataSourceBeforeFillWebEventHandler ExcelDataSourceBeforeFill {
            add { Events.AddHandler(excelDataSourceBeforeFill, value); }
            remove { Events.RemoveHandler(excelDataSourceBeforeFill, value); }
        }

        /// <summary>
        /// Goes through the DashboardStorageWrapper setter, so the storage is wrapped unless it is
        /// a DashboardTypeStorage. Setting storage before OnLoad makes any other configured source
        /// fail the conflict check.
        /// </summary>
        public void SetDashboardStorage(IDashboardStorage dashboardStorage) {
            DashboardStorageWrapper = dashboardStorage;
        }
        public void SetDataSourceStorage(IDataSourceStorage dataSourceStorage) {
            // These calls configure only the control's own configurator. The shared Default one
            // used in configurator mode is not touched.
            dashboardConfigurator.SetDataSourceStorage(dataSourceStorage);
        }
        public void SetConnectionStringsProvider(IDataSourceWizardConnectionStringsProvider provider) {
            dashboardConfigurator.SetConnectionStringsProvider(provider);
        }
        /// <summary>
        /// Parses at once, so malformed XML throws here rather than at load time.
        /// </summary>
        public void OpenDashboard(string xml) {
            OpenDashboard(XDocument.Parse(xml));
        }
        /// <summary>
        /// The document is only stored here. InitializeControlMode uses it during OnLoad, so call
        /// this before OnLoad.
        /// </summary>
        public void OpenDashboard(XDocument document) {
            dashboardDocument = document;
        }
        /// <summary>
        /// Throws when a storage is already present, with a message listing the exclusive ways to
        /// supply dashboards. The constructor's wrapper must unwrap to null for the first source to
        /// pass.
        /// </summary>
        void ValidateDashboardStorage() {
            if(DashboardStorageWrapper != null) {
                StringBuilder message = new StringBuilder();
                message.AppendLine("Dashboard loading settings conflict. Use one of the following approaches to load a dashboard:");
                message.AppendLine("-Specify a path to the dashboard XML file using the DashboardXmlPath property.");
                message.AppendLine("-Call the OpenDashboard method.");
                message.AppendLine("-Provide a dashboard created at design time using the DashboardType property.");
                message.AppendLine("-Provide a path to a folder containing dashboards using DashboardStorageFolder.");
                message.AppendLine("-Use the SetDashboardStorage to specify a custom dashboard storage.");
                throw new Exception(message.ToString());
            }
        }
        /// <summary>
        /// A single dashboard is served under the fixed id "DashboardID", which becomes the initial
        /// id. Creating and opening other dashboards are turned off because the storage holds only
        /// one.
        /// </summary>
        void InitializeSingleDashboardStorage(XDocument dashboard) {
            InitialDashboardId = "DashboardID";
            AllowCreateNewDashboard = false;
            AllowOpenDashboard = false;
            DashboardStorageWrapper = new SingleDashboardStorage(dashboard);
        }
        [EditorBrowsable(EditorBrowsableState.Never), Browsable(false)]
        public void SetDBSchemaProvider(IDBSchemaProvider provider) {
            dashboardConfigurator.SetDBSchemaProvider(provider);
        }
        public void SetDBSchemaProvider(IDBSchemaProviderEx provider) {
            dashboardConfigurator.SetDBSchemaProvider(provider);
        }

        #region IJSONCustomObject Members

        int IJSONCustomObject.PropertiesCount {
            // These three members index into the cached JSonPropertyInfo list. Name and value at
            // the same index belong together, and the count fixes how many are read.
            get { return JSonPropertyInfo.Count; }
        }

        string IJSONCustomObject.GetPropertyName(int index) {
            return JSonPropertyInfo[index].Name;
        }

        object IJSONCustomObject.GetPropertyValue(int index) {
            // Invokes the getter, so the value reflects the property at serialization time.
            return JSonPropertyInfo[index].Getter();
        }

        #endregion
        /// <summary>
        /// Combines the page type's full name, the control's UniqueID and "_DX". For example, page
        /// type "ASP.default_aspx" and UniqueID "ASPxDashboard1" give
        /// "ASP.default_aspx_ASPxDashboard1_DX". Without a page it starts with "_".
        /// </summary>
        protected virtual string GetUniqueID() {
            return (Page != null ? Page.GetType().FullName : String.Empty) + "_" + this.UniqueID + "_DX";
        }
        #region IDataSessionConsumer Members

        /// <summary>
        /// The data session id is this page-and-control id, so the same control on the same page
        /// gets the same id across requests.
        /// </summary>
        string IDataSessionConsumer.GetDataSessionId() {
            return GetUniqueID();
        }

        #endregion

        [TypeConverter("DevExpress.Web.Design.ExtendedColorSchemeConverter, DevExpress.Web.v18.2.Design, Version=18.2.4.0, Culture=neutral, PublicKeyToken=b88d1754d700e49a")]
        public override string ColorScheme {
            get { return base.ColorScheme; }
            set { base.ColorScheme = value; }
        }

        #region IEventStorageProvider Members

        /// <summary>
        /// Called by the EventDashboardStorageWrapper that received this control. Each raise does
        /// nothing when no handler is attached.
        /// </summary>
        void IEventStorageProvider.RaiseDashboardLoading(DashboardLoadingWebEventArgs args) {
            DashboardLoadingWebEventHandler handler = (DashboardLoadingWebEventHandler)Events[dashboardLoading];
            if(handler != null) 
                handler(this, args);
        }
        void IEventStorageProvider.RaiseDashboardAdding(DashboardAddingWebEventArgs args) {
            DashboardAddingWebEventHandler handler = (DashboardAddingWebEventHandler)Events[dashboardAdding];
            if(handler != null)
                handler(this, args);
        }
        void IEventStorageProvider.RaiseDashboardSaving(DashboardSavingWebEventArgs args) {
            DashboardSavingWebEventHandler handler = (DashboardSavingWebEventHandler)Events[dashboardSaving];
            if(handler != null) 
                handler(this, args);
        }
        void IEventStorageProvider.RaiseRequestDashboardIDs(RequestDashboardIDsWebEventArgs args) {
            RequestDashboardIDsWebEventHandler handler = (RequestDashboardIDsWebEventHandler)Events[requestDashboardIDs];
            if(handler != null) 
                handler(this, args);
        }
        #endregion

        /// <summary>
        /// Raises the handlers registered for RequestDashboardIDs, the same list used by
        /// IEventStorageProvider.RaiseRequestDashboardIDs.
        /// </summary>
        void RaiseGetDashboardInitialState(RequestDashboardIDsWebEventArgs args) {
            RequestDashboardIDsWebEventHandler handler = (RequestDashboardIDsWebEventHandler)Events[requestDashboardIDs];
            if(handler != null)
                handler(this, args);
        }
        #region IDashboardStateService Members
        /// <summary>
        /// Wraps the id and document in event args, raises SetInitialDashboardState and returns
        /// whatever InitialState the handlers left. With no handler, the args' own initial value is
        /// returned.
        /// </summary>
        DevExpress.DashboardCommon.DashboardState IDashboardStateService.GetState(string dashboardId, XDocument dashboard) {
            SetInitialDashboardStateEventArgs args = new SetInitialDashboardStateEventArgs(dashboardId, dashboard);
            OnSetInitialDashboardState(this, args);
            return args.InitialState;
        }
        #endregion        
        /// <summary>
        /// Each relay below looks up its handler by key and calls it with this control as sender,
        /// replacing the configurator or wrapper that raised the original event. It skips the call
        /// when nothing is attached.
        /// </summary>
        void OnDashboardSaving(object sender, DashboardSavingWebEventArgs e) {
            DashboardSavingWebEventHandler handler = (DashboardSavingWebEventHandler)Events[dashboardSaving];
            if(handler != null) 
                handler(this, e);
        }
        void OnDashboardLoading(object sender, DashboardLoadingWebEventArgs e) {
            DashboardLoadingWebEventHandler handler = (DashboardLoadingWebEventHandler)Events[dashboardLoading];
            if(handler != null)
                handler(this, e);
        }
        void OnRequestDashboards(object sender, RequestDashboardIDsWebEventArgs e) {
            RequestDashboardIDsWebEventHandler handler = (RequestDashboardIDsWebEventHandler)Events[requestDashboardIDs];
            if(handler != null)
                handler(this, e);
        }
        /// <summary>
        /// Handlers can inspect the custom SQL query before the configurator runs it.
        /// </summary>
        void OnValidateCustomSqlQuery(object sender, ValidateDashboardCustomSqlQueryWebEventArgs e) {
            ValidateDashboardCustomSqlQueryWebEventHandler handler = (ValidateDashboardCustomSqlQueryWebEventHandler)Events[validateDashboardCustomSqlQuery];
            if(handler != null) 
                handler(this, e);
        }
        void OnDataLoading(object sender, DataLoadingWebEventArgs e) {
            DataLoadingWebEventHandler handler = (DataLoadingWebEventHandler)Events[dataLoading];
            if(handler != null)
                handler(this, e);
        }
        /// <summary>
        /// Attached to the configurator in InitializeControlMode, so it fires only in the
        /// control-owned mode.
        /// </summary>
        void OnConnectionError(object sender, ConnectionErrorWebEventArgs e) {
            ConnectionErrorWebEventHandler handler = (ConnectionErrorWebEventHandler)Events[connectionError];
            if(handler != null)
                handler(this, e);
        }
        void OnConfigureDataConnection(object sender, ConfigureDataConnectionWebEventArgs e) {
            ConfigureDataConnectionWebEventHandler handler = (ConfigureDataConnectionWebEventHandler)Events[configureDataConnection];
            if(handler != null)
                handler(this, e);
        }
        void OnCustomParameters(object sender, CustomParametersWebEventArgs e) {
            CustomParametersWebEventHandler handler = (CustomParametersWebEventHandler)Events[customParameters];
            if(handler != null)
                handler(this, e);
        }
        void OnCustomAssemblyLoading(object sender, CustomAssemblyLoadingWebEventArgs e) {
            CustomAssemblyLoadingWebEventHandler handler = (CustomAssemblyLoadingWebEventHandler)Events[customAssemblyLoading];
            if(handler != null)
                handler(this, e);
        }
        /// <summary>
        /// The three export relays are attached together, so export customization works only when
        /// the control owns its configurator.
        /// </summary>
        void OnCustomExport(object sender, CustomExportWebEventArgs e) {
            CustomExportWebEventHandler handler = (CustomExportWebEventHandler)Events[customExport];
            if(handler != null)
                handler(this, e);
        }
        void OnCustomizeExportDocument(object sender, CustomizeExportDocumentWebEventArgs e) {
            CustomizeExportDocumentWebEventHandler handler = (CustomizeExportDocumentWebEventHandler)Events[customizeExportDocument];
            if(handler != null)
                handler(this, e);
        }
        void OnBeforeExportDocument(object sender, BeforeExportDocumentWebEventArgs e) {
            BeforeExportDocumentWebEventHandler handler = (BeforeExportDocumentWebEventHandler)Events[beforeExportDocument];
            if(handler != null)
                handler(this, e);
        }
        void OnCustomPalette(object sender, CustomPaletteWebEventArgs e) {
            CustomPaletteWebEventHandler handler = (CustomPaletteWebEventHandler)Events[customPalette];
            if(handler != null)
                handler(this, e);
        }
        void OnConfigureDataReloadingTimeout(object sender, ConfigureDataReloadingTimeoutWebEventArgs e) {
            ConfigureDataReloadingTimeoutWebEventHandler handler = (ConfigureDataReloadingTimeoutWebEventHandler)Events[configureDataReloadingTimeout];
            if(handler != null)
                handler(this, e);
        }
        void OnExcelDataSourceBeforeFill(object sender, ExcelDataSourceBeforeFillWebEventArgs e) {
            ExcelDataSourceBeforeFillWebEventHandler handler = (ExcelDataSourceBeforeFillWebEventHandler)Events[excelDataSourceBeforeFill];
            if(handler != null)
                handler(this, e);
        }
        void OnConfigureItemDataCalculation(object sender, ConfigureItemDataCalculationWebEventArgs e) {
            ConfigureItemDataCalculationWebEventHandler handler = (ConfigureItemDataCalculationWebEventHandler)Events[configureItemDataCalculation];
            if(handler != null)
                handler(this, e);
        }
        void OnCustomFilterExpression(object sender, CustomFilterExpressionWebEventArgs e) {
            CustomFilterExpressionWebEventHandler handler = (CustomFilterExpressionWebEventHandler)Events[customFilterExpression];
            if(handler != null)
                handler(this, e);
        }
        /// <summary>
        /// Called by IDashboardStateService.GetState. Handlers set InitialState on the same args
        /// object that GetState then returns.
        /// </summary>
        void OnSetInitialDashboardState(object sender, SetInitialDashboardStateEventArgs e) {
            SetInitialDashboardStateEventHandler handler = (SetInitialDashboardStateEventHandler)Events[setInitialDashboardState];
            if(handler != null)
                handler(this, e);
        }
    }
}
