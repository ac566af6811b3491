/*
 * Registers ASP.NET optimization bundles for styles and scripts, some at startup and some per
 * editor theme on its first request. RegisterBundles must run first: it keeps the BundleCollection
 * in a static field and installs the custom resolver, and GetBundleUrl later adds theme bundles to
 * that same collection. A theme's bundles come from the shared styles.json and scripts.json lists,
 * whose "$" placeholder entries are replaced by URL lists from the theme's own *.theme.json file.
 * Each theme is built once under a lock, and the files of bundles made through CreateStyleBundle
 * or CreateScriptsBundle are checked to exist before the bundle is created.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Hosting;
using System.Web.Optimization;
using BundleTransformer.Core.Bundles;
using BundleTransformer.Core.Builders;
using BundleTransformer.Core.Orderers;
using BundleTransformer.Core.Resolvers;
using BundleTransformer.Core.Transformers;
using Newtonsoft.Json;

namespace SimplePolygraphy
{
    public class BundleConfig
    {
        /// <summary>
        /// Only members marked with JsonProperty are read, so source, the list of file paths of a
        /// bundle, is the one value taken from a bundle JSON file.
        /// </summary>
        [JsonObject(MemberSerialization.OptIn)]
        private class FileBundleJson
        {
            [JsonProperty]
            public string[] source { get; set; }
        }
        
        /// <summary>
        /// Shape of a theme's *.theme.json file: each key is a placeholder entry of styles.json or
        /// scripts.json, and its value lists the files that take its place.
        /// </summary>
        private class ThemeConfig
        {
            public IDictionary<string, IEnumerable<string>> Scripts;
            public IDictionary<string, IEnumerable<string>> Styles;

            public static ThemeConfig CreateFrom(string json)
            {
                return JsonConvert.DeserializeObject<ThemeConfig>(json);
            }
        }

        /// <summary>
        /// Ordereraren som ska användas i bundles, den gör ingenting förutom att man måste ange det
        /// </summary>
        private static readonly IBundleOrderer _nullOrderer = new NullOrderer();

        /// <summary>
        /// Builderaren som ska användas i bundles, den gör ingenting förutom att man måste ange den
        /// </summary>
        private static readonly IBundleBuilder _nullBuilder = new NullBuilder();

        /// <summary>
        /// Transformern som ska användas i stylebundles
        /// </summary>
        private static readonly IBundleTransform _styleTransformer = new StyleTransformer();

        /// <summary>
        /// Transformern som ska användas i scriptbundles
        /// </summary>
        private static readonly IBundleTransform _scriptTransformer = new ScriptTransformer();
        
        /// <summary>
        /// Avgör om bundle konfigurationen ska vara debug eller optimerad
        /// </summary>
        private static readonly bool _debugConfiguration = false;

        /// <summary>
        /// Teman vars bundles redan har registrerats
        /// </summary>
        private static readonly IList<string> _initializedThemes = new List<string>();

        /// <summary>
        /// Thrown by CheckBundleFilesExistence with the physical path of the first missing file.
        /// </summary>
        public class BundleFileNotFoundException : Exception
        {
            public BundleFileNotFoundException() { }
            public BundleFileNotFoundException(string message) : base(message) { }
            public BundleFileNotFoundException(string message, Exception innerException) : base(message, innerException) { }
        }
        /// <summary>
        /// Set by RegisterBundles and used later by InitThemeBundles, so theme bundles can only be
        /// added after startup registration has run.
        /// </summary>
        private static BundleCollection _bundles;
        public static void RegisterBundles(BundleCollection bundles)
        {
            _bundles = bundles;
            
            BundleResolver.Current = new CustomBundleResolver();

            RegisterSpEditorBundles(bundles);
            RegisterDemoPagesBundles(bundles);
        }
        
        private static void RegisterSpEditorBundles(BundleCollection bundles)
        {
            // Files are checked for existence here, so a missing library file stops startup with
            // BundleFileNotFoundException.
            bundles.Add(CreateScriptsBundle("~/Resources/bundles/es6Promise", new[]
            {
                "~/Resources/Libs/es6-promise/es6-promise.js",
                "~/Resources/Libs/es6-promise/auto-polyfill-es6-promise.js",

            }));

            var bundleUrl = "~/Resources/SPEditor/Styles/Pages/standalone.less";
            bundles.Add(CreateStyleBundle("~/Resources/Bundles/SPEditor/standalonePageStyles", new[] { bundleUrl }));

            bundleUrl = "~/Resources/SPEditor/Styles/Pages/iframe.less";
            bundles.Add(CreateStyleBundle("~/Resources/Bundles/SPEditor/iframePageStyles", new[] { bundleUrl }));
        }


        private static void RegisterDemoPagesBundles(BundleCollection bundles)
        {
            // Entries in this JSON are relative to the app root; GetJsonBundleSourceFiles adds the
            // "~/" prefix.
            var stylesFiles = GetJsonBundleSourceFiles("~/Resources/bundles/DemoPages/Index.aspx.css.json");
            bundles.Add(CreateStyleBundle("~/Resources/Export/Index.aspx Styles", stylesFiles));

            var scriptsFiles = GetJsonBundleSourceFiles("~/Resources/bundles/DemoPages/Index.aspx.js.json");
            // This script bundle is built directly rather than through CreateScriptsBundle, so its
            // files are not checked for existence here and only the orderer is set.
            bundles.Add(new CustomScriptBundle("~/Resources/Export/Index.aspx Scripts") { Orderer = _nullOrderer }
                .Include(scriptsFiles));
        }
        
        /// <summary>
        /// Returns the virtual path of a theme's "scripts" or "styles" bundle, building and
        /// registering both bundles of that theme first if no earlier call has. Any other name
        /// throws before the theme is touched. For name "styles" and theme "MDLight" the result is
        /// "~/Resources/Bundles/SPEditor/MDLight_styles", with the name part in the caller's
        /// casing.
        /// </summary>
        public static string GetBundleUrl(string name, string theme)
        {
            if (!new[] { "scripts", "styles" }.Contains(name, StringComparer.InvariantCultureIgnoreCase))
            {
                throw new Exception("Unknown bundle name " + name);
            }

            var bundleName = GetThemeBundleName(name, theme);
            // Check and build happen under one lock, so concurrent first requests for a theme add
            // its bundles only once; if building throws, the theme stays unrecorded and the next
            // call tries again.
            lock (_initializedThemes)
            {
                // Theme names are compared without regard to case.
                if (!_initializedThemes.Contains(theme, StringComparer.InvariantCultureIgnoreCase))
                {
                    InitThemeBundles(theme);
                }
            }

            return bundleName;
        }

        private static string GetThemeBundleName(string name, string theme)
        {
            return string.Format("~/Resources/Bundles/SPEditor/{0}_{1}", theme, name);
        }

        private static void InitThemeBundles(string theme)
        {
            var themeRelativeFolderPath = string.Format("~/Configuration/Themes/{0}", theme);
            // The root gets exactly one trailing separator so the prefix test below accepts only
            // folders strictly inside it: with root C:\site\Configuration\Themes\, a theme of
            // "..\ThemesOld" maps outside and fails, and an empty theme maps to the root itself
            // without the separator and also fails.
            var themesRootPath = Path.GetFullPath(HostingEnvironment.MapPath("~/Configuration/Themes"))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            var themePath = Path.GetFullPath(HostingEnvironment.MapPath(themeRelativeFolderPath))
                .TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            if (!themePath.StartsWith(themesRootPath, StringComparison.OrdinalIgnoreCase) || !Directory.Exists(themePath)) {
                throw new Exception("Theme directory not found!");
            }

            // Only one config file is used; when several match, which one comes first depends on
            // the file system's enumeration order.
            var themeConfigFilePath = Directory.EnumerateFiles(themePath, "*.theme.json").FirstOrDefault();
            if (themeConfigFilePath == null)
            {
                throw new Exception("Theme config file not found!");
            }

            var json = File.ReadAllText(themeConfigFilePath);
            // Both Styles and Scripts must be present in the JSON, since NormalizeThemeUrls
            // iterates each of them.
            var config = ThemeConfig.CreateFrom(json);
            config.Styles = NormalizeThemeUrls(config.Styles, themeRelativeFolderPath);
            config.Scripts = NormalizeThemeUrls(config.Scripts, themeRelativeFolderPath);

            var stylesBundle = DeserializeJson("~/Resources/Bundles/SPEditor/styles.json");
            var scriptsBundle = DeserializeJson("~/Resources/Bundles/SPEditor/scripts.json");
            // Placeholders in the shared lists are replaced by the theme's files, and unmatched
            // "$" entries are dropped.
            stylesBundle = SubstituteBundlePlaceholders(stylesBundle, config.Styles);
            scriptsBundle = SubstituteBundlePlaceholders(scriptsBundle, config.Scripts);

            // Both bundles are built, and their files checked, before either is added, so a
            // missing file leaves the collection and the theme list unchanged.
            var styleBundle = CreateStyleBundle(GetThemeBundleName("Styles", theme), stylesBundle.source);
            var scriptBundle = CreateScriptsBundle(GetThemeBundleName("Scripts", theme), scriptsBundle.source);

            _bundles.Add(styleBundle);
            _bundles.Add(scriptBundle);
            // Recorded last, so only a theme whose bundles were both added counts as initialized.
            _initializedThemes.Add(theme);
        }

        /// <summary>
        /// Returns a new dictionary with the same keys, keeping each URL that begins with "~" and
        /// making any other relative to the theme folder, e.g. "css/main.less" for theme MDLight
        /// becomes "~/Configuration/Themes/MDLight/css/main.less".
        /// </summary>
        private static IDictionary<string, IEnumerable<string>> NormalizeThemeUrls(IDictionary<string, IEnumerable<string>> themeUrls, string themeRelativePath)
        {
            Dictionary<string,IEnumerable<string>> normalizedUrls = new Dictionary<string, IEnumerable<string>>();
            foreach (var urlPair in themeUrls)
            {
                var normalizedUrlsList = new List<string>();
                // The list is stored before it is filled, so a key with no URLs still maps to an
                // empty list.
                normalizedUrls[urlPair.Key] = normalizedUrlsList;
                
                foreach (var url in urlPair.Value)
                {
                    string normalizedUrl;
                    if (url.StartsWith("~"))
                    {
                        normalizedUrl = url;
                    }
                    else
                    {
                        normalizedUrl = themeRelativePath + "/" +  url;
                    }

                    normalizedUrlsList.Add(normalizedUrl);
                }
            }

            return normalizedUrls;
        }

        /// <summary>
        /// Replaces each source entry that is a key of substituteUrls by that key's URLs, drops
        /// other entries starting with "$" and keeps the rest in order. With source ["~/a.js",
        /// "$theme", "$unused"] and {"$theme": [x, y]} the result is ["~/a.js", x, y]. The given
        /// bundle object is changed and returned.
        /// </summary>
        private static FileBundleJson SubstituteBundlePlaceholders(FileBundleJson bundle, IDictionary<string, IEnumerable<string>> substituteUrls)
        {
            var urlsList = new List<string>();
            foreach (var url in bundle.source)
            {
                // Lookup uses the dictionary's comparer, which after NormalizeThemeUrls is the
                // default case-sensitive one.
                if (substituteUrls.ContainsKey(url))
                {
                    urlsList.AddRange(substituteUrls[url]);
                }
                else if (!url.StartsWith("$"))
                {
                    urlsList.Add(url);
                }
            }

            bundle.source = urlsList.ToArray();
            return bundle;
        }

        /// <summary>
        /// Skapar en Bundle med de filer som anges i parmetern, det kollas även att alla de angivna filerna finns
        /// </summary>
        /// <param name="virtualPath">Virtuell path för bundlen</param>
        /// <param name="stylesFiles">Filer som ska ingå i Bundlen</param>
        /// <returns></returns>
        private static Bundle CreateStyleBundle(string virtualPath, string[] stylesFiles)
        {
            CheckBundleFilesExistence(stylesFiles);
            // The files are checked before the bundle exists, and the null orderer keeps them in
            // the order given.
            return new Bundle(virtualPath)
            {
                Orderer = _nullOrderer,
                Builder = _nullBuilder,
                Transforms = { _styleTransformer },
            }.Include(stylesFiles);
        }

        /// <summary>
        /// Skapar en Bundle med de filer som anges i parmetern, det kollas även att alla de angivna filerna finns
        /// </summary>
        /// <param name="virtualPath">Virtuell path för bundlen</param>
        /// <param name="scriptsFiles">Filer som ska ingå i Bundlen</param>
        /// <returns></returns>
        private static Bundle CreateScriptsBundle(string virtualPath, string[] scriptsFiles)
        {
            CheckBundleFilesExistence(scriptsFiles);
            // Files keep their listed order; the script transformer is the one transform added
            // here.
            Bundle bundle = new CustomScriptBundle(virtualPath) { Orderer = _nullOrderer };
            bundle.Transforms.Add(_scriptTransformer);
            return bundle.Include(scriptsFiles);
        }

        /// <summary>
        /// Maps each virtual path to a physical one and throws on the first that does not exist; an
        /// empty list passes.
        /// </summary>
        private static void CheckBundleFilesExistence(IEnumerable<string> bundleFiles)
        {
            foreach (string filePath in bundleFiles.Select(HostingEnvironment.MapPath))
            {
                if (!File.Exists(filePath))
                    throw new BundleFileNotFoundException("File " + filePath + " not found");
            }
        }

        /// <summary>
        /// Reads and parses a bundle JSON file given as an app-relative virtual path.
        /// </summary>
        private static FileBundleJson DeserializeJson(string bundleAppRealtivePath)
        {
            var path = HostingEnvironment.MapPath(bundleAppRealtivePath);
            return JsonConvert.DeserializeObject<FileBundleJson>(File.ReadAllText(path));
        }

        /// <summary>
        /// Prefixes every source entry with "~/", e.g. "Libs/a.js" becomes "~/Libs/a.js", so
        /// entries must be written relative to the app root without a leading "~/".
        /// </summary>
        private static string[] GetJsonBundleSourceFiles(string bundleAppRealtivePath)
        {
            return DeserializeJson(bundleAppRealtivePath).source.Select(path => "~/" + path).ToArray();            
        }
    }
}
