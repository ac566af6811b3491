/*
 * Supplies the application's settings through a lazily created process-wide singleton. Most
 * properties read the appSettings section when they are accessed and fall back to a built-in
 * default when the key is absent or does not parse. Folder paths become absolute through
 * Configuration.GetAbsolutePath unless a static factory delegate overrides them, and the user data
 * folder is created on demand. The resource paths are derived from the value passed to Init and
 * cached on first read, so Init has to run before they are used. A watcher on the Configuration
 * folder unloads the AppDomain when a .config file there is written, so the next request starts
 * with a new instance.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Web;
using System.Web.Hosting;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Effects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;
using CustomersCanvas.Core;
using SimplePolygraphy.Code.Authorization;
using Configuration = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

namespace SimplePolygraphy.Code
{
    public class SpConfiguration : ICcConfiguration
    {
        /// <summary>
        /// Auto-property initializers run once per instance, so these three paths are mapped when
        /// the object is built, not on each read.
        /// </summary>
        public virtual string ClientConfigPath { get; } = HostingEnvironment.MapPath("~/Configuration/clientConfig.json");
        public virtual string TemplateConfigShortcutsPath { get; } = HostingEnvironment.MapPath("~/Configuration/templateConfigShortcuts.json");
        public virtual string AssetSourcesConfigPath { get; } = HostingEnvironment.MapPath("~/Configuration/assetSourcesConfig.json");

        /// <summary>
        /// Volatile so the double-checked read in Instance never sees a partly constructed object
        /// published by another thread.
        /// </summary>
        private static volatile SpConfiguration _instance;
        /// <summary>
        /// These four folder settings are read once at construction; later changes to appSettings
        /// reach them only through a new instance, for example after the AppDomain restarts.
        /// </summary>
        private readonly string _designFolderPath = ConfigurationManager.AppSettings["DesignFolder"] ?? "~/ProductTemplates/designs";
        private readonly string _mockupFolderPath = ConfigurationManager.AppSettings["MockupFolder"] ?? "~/ProductTemplates/mockups";
        private readonly string _watermarkFolderPath = ConfigurationManager.AppSettings["WatermarkFolder"] ?? "~/ProductTemplates/watermarks";
        private readonly string _designImagesFolderPath = ConfigurationManager.AppSettings["DesignImagesFolder"] ?? "~/ProductTemplates/designImages";

        /// <summary>
        /// Left null until first read and then cached; see ResourcesAbsolutePath and
        /// AbsoluteResourcesVirtualPath.
        /// </summary>
        private string _resourcesAbsolutePath;
        private string _absoluteResourcesVirtualPath;
        private string _appRelativeResourcesVirtualPath = "";
        private ISerializableStorage _stateFileStorage;

        /// <summary>
        /// Protected, so instances come from Instance or from a subclass.
        /// </summary>
        protected SpConfiguration()
        {
            // The default factory resolves UserDataFolder and creates the directory if it is
            // missing, so every read of UserDataFolderAbsolutePath returns a folder that exists.
            GetUserDataFolderFactoryMethod = () =>
            {
                var userDataFolder = Configuration.GetAbsolutePath(UserDataFolder);
                if (!Directory.Exists(userDataFolder))
                {
                    Directory.CreateDirectory(userDataFolder);
                }
                return userDataFolder;
            };

            AddFileSystemWatcher();
        }

        /// <summary>
        /// Any write to a *.config file in ~/Configuration unloads the AppDomain, which restarts
        /// the application and rebuilds this singleton; JSON files in that folder, such as
        /// clientConfig.json, do not match the filter.
        /// </summary>
        private static void AddFileSystemWatcher()
        {
            var configurationFolder = HostingEnvironment.MapPath("~/Configuration");

            // MapPath can return null, or the folder can be absent; in either case no watcher is
            // set up.
            if (configurationFolder == null || !Directory.Exists(configurationFolder))
                return;

            //Monitor file change
            var watcher = new FileSystemWatcher(configurationFolder, "*.config") { NotifyFilter = NotifyFilters.LastWrite };
            watcher.Changed += (sender, args) => HttpRuntime.UnloadAppDomain();

            watcher.EnableRaisingEvents = true;
        }

        /// <summary>
        /// Double-checked locking: the outer test avoids the lock once the instance exists, and the
        /// inner test stops two threads that both saw null from building two instances.
        /// </summary>
        public static SpConfiguration Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_syncRoot)
                    {
                        if (_instance == null)
                        {
                            _instance = new SpConfiguration();
                        }
                    }
                }

                return _instance;
            }
            // The setter replaces the shared instance; assigning null makes the next read build a
            // fresh SpConfiguration.
            set { _instance = value; }
        }

        #region Parse Helpers

        /// <summary>
        /// Returns false when the value is missing or unparsable, because resultBool stays false
        /// when TryParse fails; "True" gives true, "yes" gives false.
        /// </summary>
        bool TryParseBool(string str)
        {
            bool resultBool;

            return bool.TryParse(str, out resultBool) & resultBool;
        }

        double? TryParseDouble(string str)
        {
            double resultDouble;

            // NumberStyles.Number allows a sign, a decimal point and group separators but no
            // exponent, so "0.5" gives 0.5 while "1e3" gives null.
            return double.TryParse(str, NumberStyles.Number,
                       CultureInfo.InvariantCulture, out resultDouble)
                ? resultDouble
                : new double?();
        }

        TEnum TryParseEnum<TEnum>(string stringEnum) where TEnum : struct
        {
            TEnum resultEnum;

            // Case-insensitive; a missing or unknown name yields default(TEnum), the zero value.
            // Enum.TryParse also accepts numeric strings, so "42" becomes (TEnum)42 even when no
            // member has that value.
            return Enum.TryParse(stringEnum, true, out resultEnum) ? resultEnum : default(TEnum);
        }

        #endregion

        /// <summary>
        /// Must be called before ResourcesAbsolutePath or AbsoluteResourcesVirtualPath is first
        /// read, because both cache the value derived from this path and a later Init does not
        /// refresh them.
        /// </summary>
        public virtual void Init(string appRelativeResourcesUrl)
        {
            _appRelativeResourcesVirtualPath = appRelativeResourcesUrl;
        }

        public string AppRelativeResourcesVirtualPath
        {
            get { return _appRelativeResourcesVirtualPath; }
        }

        public string ResourcesAbsolutePath
        {
            get { return _resourcesAbsolutePath ?? (_resourcesAbsolutePath = HostingEnvironment.MapPath(AppRelativeResourcesVirtualPath)); }
        }

        public string AbsoluteResourcesVirtualPath
        {
            get
            {
                if (_absoluteResourcesVirtualPath == null)
                    _absoluteResourcesVirtualPath = VirtualPathUtility.ToAbsolute(AppRelativeResourcesVirtualPath);
                return _absoluteResourcesVirtualPath;
            }
        }

        public virtual string TranslationsBundleFile
        {
            get { return HostingEnvironment.MapPath("~/Configuration/translations.json"); }
        }

        public string WidgetsTemplatesBundleFile
        {
            // Unlike ResourcesAbsolutePath, this maps the resources path again on every read
            // instead of using the cache.
            get { return Path.Combine(HostingEnvironment.MapPath(AppRelativeResourcesVirtualPath), @"Generated/WidgetsTemplates.html"); }
        }

        private static readonly object _syncRoot = new object();

        /// <summary>
        /// An instance-level hook; replacing it changes what UserDataFolderAbsolutePath returns,
        /// including whether the folder is created.
        /// </summary>
        public Func<string> GetUserDataFolderFactoryMethod { get; set; }

        public virtual string UserDataFolderAbsolutePath
        {
            get
            {
                return GetUserDataFolderFactoryMethod();
            }

        }

        /// <summary>
        /// Static, so it applies to whichever instance is current; when it is null, the configured
        /// DesignFolder path is resolved instead. The other static folder factories below follow
        /// the same rule.
        /// </summary>
        public static Func<string> GetDesignFolderPathFactoryMethod { get; set; }

        public string DesignFolderPath
        {
            get
            {
                return GetDesignFolderPathFactoryMethod == null
                    ? Configuration.GetAbsolutePath(_designFolderPath)
                    : GetDesignFolderPathFactoryMethod();
            }
        }

        public static Func<string> GetMockupFolderPathFactoryMethod { get; set; }
        public string MockupFolderPath
        {
            get
            {
                return GetMockupFolderPathFactoryMethod == null
                    ? Configuration.GetAbsolutePath(_mockupFolderPath)
                    : GetMockupFolderPathFactoryMethod();
            }
        }

        public static Func<string> GetPublicGalleryFolderPathFactoryMethod { get; set; }

        public string PublicGalleryFolderPath
        {
            get
            {
                return GetPublicGalleryFolderPathFactoryMethod == null
                    ? Configuration.GetAbsolutePath(PublicGalleryFolder)
                    : GetPublicGalleryFolderPathFactoryMethod();
            }
        }

        public static Func<string> GetSourceImagesFolderPathFactoryMethod { get; set; }

        public string SourceImagesFolderPath
        {
            get
            {
                return GetSourceImagesFolderPathFactoryMethod == null
                    ? Configuration.GetAbsolutePath(SourceImagesFolder)
                    : GetSourceImagesFolderPathFactoryMethod();
            }
        }

        public static Func<string> GetWatermarkFolderPathFactoryMethod { get; set; }

        public string WatermarkFolderPath
        {
            get
            {
                return GetWatermarkFolderPathFactoryMethod == null
                    ? Configuration.GetAbsolutePath(_watermarkFolderPath)
                    : GetWatermarkFolderPathFactoryMethod();
            }
        }

        /// <summary>
        /// Has no factory override; it always resolves the configured DesignImagesFolder value.
        /// </summary>
        public virtual string DesignImagesPath
        {
            get
            {
                return Configuration.GetAbsolutePath(_designImagesFolderPath);
            }
        }

        public ISerializableStorage StateFileStorage
        {
            get
            {
                // Built on first read and reused afterwards.
                return _stateFileStorage ?? (_stateFileStorage = new StateStorage());
            }
        }

        public virtual SepiaAlgorithm SepiaAlgorithm
        {
            // An absent or unknown setting falls back to the enum's zero value through
            // TryParseEnum.
            get { return TryParseEnum<SepiaAlgorithm>(ConfigurationManager.AppSettings["SepiaAlgorithm"]); }
        }

        public virtual HintingMode Hinting
        {
            get { return TryParseEnum<HintingMode>(ConfigurationManager.AppSettings["Hinting"]); }
        }

        public virtual bool LoadFontListAsPostScriptNames
        {
            get { return TryParseBool(ConfigurationManager.AppSettings["LoadFontListAsPostScriptNames"]); }
        }

        public virtual bool DemoModeEnabled
        {
            get { return TryParseBool(ConfigurationManager.AppSettings["DemoModeEnabled"]); }
        }

        public virtual bool AnonymousModeEnabled
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["AnonymousModeEnabled"]);
            }
        }

        public virtual bool SecureModeEnabled
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["SecureModeEnabled"]);
            }
        }

        public virtual string MasterUserId
        {
            get
            {
                return ConfigurationManager.AppSettings["MasterUserId"] ?? "masteruser";
            }
        }

        public virtual string DefaultUserId
        {
            get
            {
                return ConfigurationManager.AppSettings["DefaultUserId"] ?? "default";
            }
        }

        /// <summary>
        /// All category name is a service category name that lists all
        /// assets across all available categories, both public and private.
        /// </summary>
        public virtual string AllCategoryName
        {
            get
            {
                return ConfigurationManager.AppSettings["AllCategoryName"] ?? "all";
            }
        }

        /// <summary>
        /// Root category name is a service category name that lists all root-level public categories.
        /// </summary>
        public virtual string RootCategoryName
        {
            get
            {
                return ConfigurationManager.AppSettings["RootCategoryName"] ?? "root";
            }
        }

        public virtual string UserDataFolder
        {
            get
            {
                return ConfigurationManager.AppSettings["UserDataFolder"] ??
                       "UserDataFolder";
            }
        }

        public virtual string PublicGalleryFolder
        {
            get
            {
                return ConfigurationManager.AppSettings["PublicGalleryFolder"] ??
                       "PublicGalleryFolder";
            }
        }

        public virtual string SourceImagesFolder
        {
            get
            {
                return ConfigurationManager.AppSettings["SourceImagesFolder"] ??
                       "SourceImages";
            }
        }

        public virtual bool ParagraphTextEnabled
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["ParagraphTextEnabled"]);
            }
        }

        public virtual bool DefaultPlaceholderCoverModeEnabled
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["DefaultPlaceholderCoverModeEnabled"]);
            }
        }

        public virtual bool EmailingEnabled
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["EmailingEnabled"]);
            }
        }

        public virtual string OnCompleteCallbackUrl
        {
            get
            {
                // Returns null when the key is absent; there is no default.
                return ConfigurationManager.AppSettings["OnCompleteCallbackUrl"];
            }
        }

        public virtual bool DebugOnCompleteCallbackUrl
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["DebugOnCompleteCallbackUrl"]);
            }
        }

        public virtual string HttpHeaderAllowOriginDomains
        {
            get
            {
                // Defaults to "*" when the key is absent.
                return ConfigurationManager.AppSettings["HttpHeaderAllowOriginDomains"] ?? "*";
            }
        }

        public virtual string DefaultPage
        {
            get
            {
                // Defaults to an app-relative page path.
                return ConfigurationManager.AppSettings["DefaultPage"] ?? "~/Index.aspx";
            }
        }

        public virtual string AppUrl
        {
            get
            {
                return ConfigurationManager.AppSettings["AppUrl"];
            }
        }

        public virtual string ApiSecurityKey
        {
            get
            {
                return ConfigurationManager.AppSettings["ApiSecurityKey"];
            }
        }


        public virtual bool StateFileStorageEnabled
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["StateFileStorageEnabled"]);
            }
        }

        public virtual bool FontSubstitutionEnabled
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["FontSubstitutionEnabled"]);
            }
        }

        public virtual string IssueNotificationEmail
        {
            get
            {
                return ConfigurationManager.AppSettings["IssueNotificationEmail"];
            }
        }

        public virtual string SubstitutionFontPostScriptName
        {
            get
            {
                // Falls back to DefaultFontPostScriptName, which itself falls back to "ArialMT",
                // so with neither key set this returns "ArialMT".
                return ConfigurationManager.AppSettings["SubstitutionFontPostScriptName"] ??
                       DefaultFontPostScriptName;
            }
        }

        public virtual string DefaultFontPostScriptName
        {
            get
            {
                return ConfigurationManager.AppSettings["DefaultFontPostScriptName"] ?? "ArialMT";
            }
        }

        public virtual bool ProofImageDownloadEnabled
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["ProofImageDownloadEnabled"]);
            }
        }

        public virtual double? LogLifetimeToArchiving
        {
            get
            {
                // Null when the key is absent or not a plain decimal number; the three log
                // settings share this parsing.
                return TryParseDouble(ConfigurationManager.AppSettings["LogLifetimeToArchiving"]);
            }
        }

        public virtual double? LogLifetimeToRemoving
        {
            get
            {
                return TryParseDouble(ConfigurationManager.AppSettings["LogLifetimeToRemoving"]);
            }
        }

        public virtual double? LogCleanUpInterval
        {
            get
            {
                return TryParseDouble(ConfigurationManager.AppSettings["LogCleanUpInterval"]);
            }
        }

        public virtual bool UnsafeHttpWebApiEnabled
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["UnsafeHttpWebApiEnabled"]);
            }
        }

        public virtual bool RasterizeVectorInSmartFrame
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["RasterizeVectorInSmartFrame"]);
            }
        }

        public virtual bool IgnoreSslVerification
        {
            get
            {
                return TryParseBool(ConfigurationManager.AppSettings["IgnoreSslVerification"]);
            }
        }
        /// <summary>
        /// Tri-state and not virtual: null means the key is absent or unparsable, which lets
        /// callers tell "not configured" apart from an explicit false.
        /// </summary>
        public bool? DebugScriptModeEnabled
        {
            get
            {
                var value = ConfigurationManager.AppSettings["DebugScriptModeEnabled"];
                bool result;

                return bool.TryParse(value, out result) ? result : new bool?();
            }
        }

        /// <summary>
        /// Gets the authorization configuration.
        /// </summary>
        /// <value>The authorization configuration.</value>
        public virtual AuthConfig AuthConfig
        {
            get
            {
                // GetSection returns null when the section is not declared; the cast throws if the
                // section's handler produces another type.
                return (AuthConfig)ConfigurationManager.GetSection("AuthSettings");
            }
        }
    }
}
