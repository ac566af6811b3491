/*
 * Periodically deletes old files from the vector-object library's file cache folder.
 * InitializePeriodicCleanUp starts one repeating timer per instance, at an interval read from
 * appSettings. Each tick runs CleanUp, which removes every file whose later of last access and
 * last write is older than the configured lifetime. Files that the temp state storage reports as
 * protected are kept. Errors are logged and never leave CleanUp.
 */
using System;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Timers;
using Autofac;
using CustomersCanvas.Core;
using NLog;
using VoConfiguration = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

namespace SimplePolygraphy.Code
{
    /// <summary>
    /// The file cache of the vector-object library, cleaned up periodically: files not used for FileCacheLifetime minutes
    /// (appSettings, default 1440) go, except those that the temp state storage (an IFileProtectionProvider) protects.
    /// The check runs every FileCacheCleanUpInterval minutes (default 60).
    /// </summary>
    public class ProtectableFileStorage
    {
        private const int DefaultLifetime = 1440;
        private const int DefaultCleanUpInterval = 60;

        private static readonly Logger _logger = LogManager.GetLogger("ProtectableFileStorage");

        private readonly object _lock = new object();
        private Timer _timer;

        public void InitializePeriodicCleanUp()
        {
            lock (_lock)
            {
                // A second call does nothing, so each instance has one timer; the interval is read
                // only once, here.
                if (_timer != null)
                    return;

                _timer = new Timer
                {
                    AutoReset = true,
                    Interval = TimeSpan.FromMinutes(ReadMinutes("FileCacheCleanUpInterval", DefaultCleanUpInterval)).TotalMilliseconds
                };
                _timer.Elapsed += (sender, args) => CleanUp();
                _timer.Start();
            }
        }

        public void CleanUp()
        {
            try
            {
                var folder = VoConfiguration.FileCache.Folder;
                if (!Directory.Exists(folder))
                    return;

                // Resolved from the application container on each run rather than kept.
                IFileProtectionProvider protection = Injector.Instance.Resolve<ITempStateStorage>();
                // With the default 1440 minutes, a file last used more than 24 hours before now is
                // eligible.
                var expiry = DateTime.UtcNow - TimeSpan.FromMinutes(ReadMinutes("FileCacheLifetime", DefaultLifetime));

                foreach (var file in new DirectoryInfo(folder).EnumerateFiles())
                {
                    // Takes the later of the two times, so a file written recently but never read
                    // still counts as in use.
                    var lastUse = file.LastAccessTimeUtc > file.LastWriteTimeUtc ? file.LastAccessTimeUtc : file.LastWriteTimeUtc;
                    if (lastUse >= expiry || protection.IsProtected(file.Name))
                        continue;

                    try
                    {
                        VoConfiguration.FileCache.RemoveFile(file.Name);
                    }
                    catch (IOException ex)
                    {
                        // A file that cannot be removed is only logged, and the loop goes on to
                        // the next file.
                        _logger.Warn(ex, $"Unable to remove the cached file {file.Name}");
                    }
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, "File cache clean-up failed");
            }
        }

        private static double ReadMinutes(string key, double defaultValue)
        {
            // A missing, unparsable, zero or negative setting falls back to the default. For the
            // interval, "90" gives 90 and "-5" gives 60. The invariant culture makes "1.5" mean
            // one and a half minutes whatever the server's locale.
            return double.TryParse(ConfigurationManager.AppSettings[key], NumberStyles.Float, CultureInfo.InvariantCulture, out var value) && value > 0 ? value : defaultValue;
        }
    }
}
