using System.Collections.Generic;
using System.IO;
using System.Runtime.Caching;

namespace CustomersCanvas.Core
{
    /// <summary>
    /// Text of a configuration file, read once and kept in memory until the file changes.
    /// </summary>
    public static class CachedConfigReader
    {
        private const string KeyPrefix = "CachedConfigReader_";

        /// <summary>The file's text; throws FileNotFoundException when there is no such file.</summary>
        /// <param name="key">Cache key of this configuration.</param>
        public static string ReadConfig(string path, string key)
        {
            var cacheKey = KeyPrefix + key;
            if (MemoryCache.Default.Get(cacheKey) is string cached)
                return cached;

            var fullPath = Path.GetFullPath(path);
            if (!File.Exists(fullPath))
                throw new FileNotFoundException($"Configuration file {fullPath} not found", fullPath);

            var text = File.ReadAllText(fullPath);
            var policy = new CacheItemPolicy();
            policy.ChangeMonitors.Add(new HostFileChangeMonitor(new List<string> {fullPath}));
            MemoryCache.Default.Set(cacheKey, text, policy);
            return text;
        }
    }
}
