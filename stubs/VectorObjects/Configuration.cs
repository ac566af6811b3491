// Stand-in for the vector-object library: the library's settings (appSettings), its file cache, logger and fonts.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Web.Hosting;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Logger;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    /// <summary>
    /// appSettings keys: FileCacheFolder (default ~/App_Data/FileCache), FontsFolder (default ~/App_Data/Fonts),
    /// SystemFontsEnabled (default true), PdfRenderDeviceProfileEnabled (default false). Paths go through GetAbsolutePath.
    /// </summary>
    public class Configuration : IConfiguration
    {
        public const string BG_CONTAINER_NAME = "Background";

        private static readonly object _staticLock = new object();
        private static IConfiguration _instance;
        private static FileCache _fileCache;
        private static ILogger _logger;

        private readonly object _localFontsLock = new object();
        private readonly object _registryLock = new object();
        private readonly Lazy<IReadOnlyDictionary<string, IList<FontData>>> _systemFonts;
        private IReadOnlyDictionary<string, IList<FontData>> _localFonts;
        private FontRegistry _fontRegistry;

        public Configuration()
        {
            FileCacheFolder = GetAbsolutePath(ReadSetting("FileCacheFolder", "~/App_Data/FileCache"));
            FontsFolder = GetAbsolutePath(ReadSetting("FontsFolder", "~/App_Data/Fonts"));
            SystemFontsEnabled = ReadBoolSetting("SystemFontsEnabled", true);
            PdfRenderDeviceProfileEnabled = ReadBoolSetting("PdfRenderDeviceProfileEnabled", false);
            _systemFonts = new Lazy<IReadOnlyDictionary<string, IList<FontData>>>(
                () => SystemFontsEnabled ? GroupByFamily(GetSystemFontFolders().SelectMany(f => ScanFolder(f, true))) : GroupByFamily(new FontData[0]));
        }

        /// <summary>The settings in use; the first read makes them from appSettings.</summary>
        public static IConfiguration Instance
        {
            get
            {
                lock (_staticLock)
                    return _instance ?? (_instance = new Configuration());
            }
            set
            {
                lock (_staticLock)
                {
                    _instance = value;
                    _fileCache = null;
                }
            }
        }

        /// <summary>The file cache kept in Instance.FileCacheFolder.</summary>
        public static FileCache FileCache
        {
            get
            {
                var configuration = Instance;
                lock (_staticLock)
                    return _fileCache ?? (_fileCache = new FileCache(configuration.FileCacheFolder));
            }
            set
            {
                lock (_staticLock)
                    _fileCache = value;
            }
        }

        /// <summary>The library's logger; by default it writes through NLog (logger name "VectorObjects").</summary>
        public static ILogger Logger
        {
            get
            {
                lock (_staticLock)
                    return _logger ?? (_logger = new NLogLogger());
            }
            set
            {
                lock (_staticLock)
                    _logger = value;
            }
        }

        public string FileCacheFolder { get; }

        public string FontsFolder { get; }

        public bool SystemFontsEnabled { get; }

        public bool PdfRenderDeviceProfileEnabled { get; }

        public object LocalFontsLockObject
        {
            get { return _localFontsLock; }
        }

        public IReadOnlyDictionary<string, IList<FontData>> LocalFonts
        {
            get
            {
                lock (_localFontsLock)
                    return _localFonts ?? (_localFonts = GroupByFamily(ScanFolder(FontsFolder, false)));
            }
        }

        public IReadOnlyDictionary<string, IList<FontData>> SystemFonts
        {
            get { return _systemFonts.Value; }
        }

        public FontRegistry FontRegistry
        {
            get
            {
                lock (_registryLock)
                    return _fontRegistry ?? (_fontRegistry = CreateFontRegistry());
            }
        }

        /// <summary>Reads the application's font folder again (fonts added or removed since) and renews the font registry.</summary>
        public void UpdateLocalFonts()
        {
            lock (_localFontsLock)
                _localFonts = GroupByFamily(ScanFolder(FontsFolder, false));
            lock (_registryLock)
                _fontRegistry = null;
        }

        private FontRegistry CreateFontRegistry()
        {
            var registry = new CustomFontRegistry();
            List<FontData> local;
            lock (_localFontsLock)
                local = LocalFonts.SelectMany(p => p.Value).ToList();
            foreach (var file in local.Concat(SystemFonts.SelectMany(p => p.Value)).Select(f => f.FilePath).Distinct())
            {
                try
                {
                    registry.Add(file);
                }
                catch (Exception ex)
                {
                    Logger.Warning(string.Format("Unable to register font file {0}.", file), ex);
                }
            }
            return registry;
        }

        /// <summary>
        /// An absolute path: "~/..." is taken from the web application's root (or the program's base folder outside
        /// ASP.NET), a relative path from the base folder. Backslashes become the platform's separator.
        /// </summary>
        public static string GetAbsolutePath(string path)
        {
            var baseFolder = AppDomain.CurrentDomain.BaseDirectory;
            if (string.IsNullOrEmpty(path))
                return baseFolder;

            if (System.IO.Path.DirectorySeparatorChar != '\\')
                path = path.Replace('\\', System.IO.Path.DirectorySeparatorChar);

            if (path.StartsWith("~", StringComparison.Ordinal))
            {
                if (HostingEnvironment.IsHosted)
                {
                    var mapped = HostingEnvironment.MapPath(path.Replace('\\', '/'));
                    if (mapped != null)
                        return mapped;
                }
                path = path.Substring(1).TrimStart('/', '\\');
            }

            return System.IO.Path.GetFullPath(System.IO.Path.IsPathRooted(path) ? path : System.IO.Path.Combine(baseFolder, path));
        }

        private static string ReadSetting(string key, string defaultValue)
        {
            var value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrWhiteSpace(value) ? defaultValue : value;
        }

        private static bool ReadBoolSetting(string key, bool defaultValue)
        {
            return bool.TryParse(ConfigurationManager.AppSettings[key], out var value) ? value : defaultValue;
        }

        private static IEnumerable<string> GetSystemFontFolders()
        {
            var folders = new List<string> { Environment.GetFolderPath(Environment.SpecialFolder.Fonts) };
            if (System.IO.Path.DirectorySeparatorChar == '/')
            {
                var home = Environment.GetEnvironmentVariable("HOME") ?? string.Empty;
                folders.AddRange(new[]
                {
                    "/usr/share/fonts", "/usr/local/share/fonts", "/Library/Fonts", "/System/Library/Fonts",
                    System.IO.Path.Combine(home, ".fonts"), System.IO.Path.Combine(home, ".local/share/fonts")
                });
            }
            return folders.Where(f => !string.IsNullOrEmpty(f) && Directory.Exists(f)).Distinct();
        }

        private static IEnumerable<FontData> ScanFolder(string folder, bool system)
        {
            if (string.IsNullOrEmpty(folder) || !Directory.Exists(folder))
                return Enumerable.Empty<FontData>();

            var files = Directory.EnumerateFiles(folder, "*", SearchOption.AllDirectories)
                .Where(FontFileReader.IsFontFile)
                .OrderBy(f => f, StringComparer.Ordinal)
                .ToList();
            // Mono's libgdiplus measures and draws a family only when fontconfig finds it by name (a private collection's family has no metrics)
            if (!system && System.IO.Path.DirectorySeparatorChar == '/')
                files.ForEach(f => FcConfigAppFontAddFile(IntPtr.Zero, f));
            return files.SelectMany(f => FontFileReader.ReadFonts(f, system)).ToList();
        }

        [System.Runtime.InteropServices.DllImport("libfontconfig.so.1")]
        private static extern bool FcConfigAppFontAddFile(IntPtr config, string file);

        private static IReadOnlyDictionary<string, IList<FontData>> GroupByFamily(IEnumerable<FontData> fonts)
        {
            var result = new Dictionary<string, IList<FontData>>(StringComparer.OrdinalIgnoreCase);
            foreach (var font in fonts)
            {
                if (!result.TryGetValue(font.Family, out var list))
                    result[font.Family] = list = new List<FontData>();
                if (!list.Any(f => string.Equals(f.PostScriptName, font.PostScriptName, StringComparison.Ordinal)))
                    list.Add(font);
            }
            return result;
        }
    }
}
