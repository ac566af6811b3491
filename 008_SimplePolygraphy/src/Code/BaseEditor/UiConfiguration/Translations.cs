/*
 * Serves UI translation objects per language from a JSON bundle file that maps language codes to
 * JSON objects. The parsed bundle is kept in MemoryCache.Default under the key "translations" and
 * is loaded on first use under a lock. The cache is checked again inside the lock, so concurrent
 * first calls read the file only once. A file change monitor evicts the entry when the bundle file
 * changes, and the next call rereads it.
 */
using System.Collections.Generic;
using System.IO;
using System.Runtime.Caching;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
	public class Translations
	{
		private static readonly object _lock = new object();
		public static string FallbackLanguage = "en";

		/// <summary>
		/// A null or missing language gets a new empty object. A found language returns the cached
		/// JObject itself, so changes made to it are seen by later callers until the cache entry is
		/// dropped. Lookup is case-sensitive, so "EN" does not match "en".
		/// </summary>
		public static JObject GetTranslationForLang(string lang)
		{
			var translations = GetTranslations();
			if (lang == null || !translations.ContainsKey(lang))
			{
				return new JObject();
			}

			return translations[lang];
		}

        private static Dictionary<string, JObject> GetTranslations()
        {
            var cache = MemoryCache.Default;
            var translations = cache["translations"] as Dictionary<string, JObject>;
            if (translations == null)
			{
                lock (_lock)
                {
					translations = cache["translations"] as Dictionary<string, JObject>;
                    if (translations != null)
					{
                        return translations;
					}
					
                    if (SpConfiguration.Instance.TranslationsBundleFile != null)
                    {
                        translations = JsonConvert.DeserializeObject<Dictionary<string, JObject>>(
                            File.ReadAllText(SpConfiguration.Instance.TranslationsBundleFile));
                        var cacheItemPolicy = new CacheItemPolicy();
                        cacheItemPolicy.ChangeMonitors.Add(new HostFileChangeMonitor(
                            new List<string>
                                {
                                    SpConfiguration.Instance.TranslationsBundleFile
                                }));
                        cache.Set("translations", translations, cacheItemPolicy);
                    }
                    else
                    {
                        // Without a configured bundle file nothing is cached, so every call takes
                        // the lock and checks again.
                        translations = new Dictionary<string, JObject>();
                    }
                }
            }

            return translations;
        }

    }
}
