/*
 * Periodically moves old ELMAH XML error logs into an Archive subfolder and deletes logs older
 * than a configured lifetime, with lifetimes and the interval read in minutes from
 * ICcConfiguration. The constructor checks the settings, only logging bad ones, and builds a
 * repeating timer. Init starts the timer, and each tick calls CleanUpInterval_Elapsed, which runs
 * archiving and then removal, catching and logging each step's exceptions separately. Both steps
 * find the log folder through the overridable GetLogPath and do nothing when it returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Timers;
using System.Web;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Logger;
using CustomersCanvas.Core;
using Elmah;

namespace SimplePolygraphy.Code
{
    public class CleanUpLogsService : IDisposable
    {
        public const string LogFileTemplate = "error-*.xml";
        /// <summary>
        /// TimeSpan.FromMinutes reads this as minutes, so the default archive age is 14 days.
        /// </summary>
        public const double DefaultLogLifetimeToArchiving = 20160d;
        /// <summary>
        /// Tick interval in minutes, used when LogCleanUpInterval is missing or not positive.
        /// </summary>
        private const double _defaultLogCleanUpInterval = 60;
        private const string _archiveFolderName = "Archive";
        private readonly Timer _cleanUpInterval;
        private readonly ICcConfiguration _configuration;

        private static readonly ILogger _logger = Configuration.Logger;

        public CleanUpLogsService(ICcConfiguration configuration)
        {
            _configuration = configuration;
            ValidateTimeValues();
            // AutoReset keeps the timer repeating, and a 60-minute interval becomes 3,600,000 ms.
            _cleanUpInterval = new Timer
            {
                AutoReset = true,
                Interval = TimeSpan.FromMinutes(IsValidTimeValue(_configuration.LogCleanUpInterval) ? _configuration.LogCleanUpInterval.Value : _defaultLogCleanUpInterval).TotalMilliseconds
            };
            _cleanUpInterval.Elapsed += CleanUpInterval_Elapsed;
        }

        public void Init()
        {
            _cleanUpInterval.Start();
        }

        public void CleanUpInterval_Elapsed(object sender = null, ElapsedEventArgs e = null)
        {
            // Archiving runs when its lifetime is set, or when no removal lifetime is set, so with
            // no settings at all logs are still archived after the default age; a setup that sets
            // only removal skips archiving.
            if (_configuration.LogLifetimeToArchiving.HasValue || !_configuration.LogLifetimeToRemoving.HasValue)
            {
                try
                {
                    ArchiveLogFolder();
                }
                catch (Exception ex)
                {
                    _logger.Error("Archive log error: " + ex.Message);
                }
            }

            if (_configuration.LogLifetimeToRemoving.HasValue)
            {
                try
                {
                    ClearLogFolder();
                }
                catch (Exception ex)
                {
                    _logger.Error("Clear log error: " + ex.Message);
                }
            }
        }

        private void ArchiveLogFolder()
        {
            var logPath = GetLogPath();
            if (logPath == null)
                return;

            var timeout =
                TimeSpan.FromMinutes(IsValidTimeValue(_configuration.LogLifetimeToArchiving) ? _configuration.LogLifetimeToArchiving.Value : DefaultLogLifetimeToArchiving).
                    TotalMilliseconds;
            string archivePath = GetArchivePath();
            string[] logFilesPaths = Directory.GetFiles(logPath, LogFileTemplate);
            DateTime now = DateTime.Now;
            foreach (string logFilePath in logFilesPaths)
            {
                // Age is judged by last write time against local now, so under the default a file
                // last written 20161 minutes ago is moved.
                if ((now - File.GetLastWriteTime(logFilePath)).TotalMilliseconds > timeout)
                {
                    // Files keep their names, and a name clash with an already archived file makes
                    // Move throw, which ends this pass and is logged by the caller.
                    File.Move(logFilePath, Path.Combine(archivePath, Path.GetFileName(logFilePath)));
                }
            }
        }

        private void ClearLogFolder()
        {
            var logPath = GetLogPath();
            // Removal needs a positive lifetime and, unlike archiving, has no default.
            if (logPath == null || !IsValidTimeValue(_configuration.LogLifetimeToRemoving))
                return;

            var timeout = TimeSpan.FromMinutes(_configuration.LogLifetimeToRemoving.Value).TotalMilliseconds;
            // Archived files come first, then unarchived ones; GetArchivePath also creates the
            // Archive folder if it is missing.
            IEnumerable<string> filesPaths = (Directory.GetFiles(GetArchivePath(), LogFileTemplate).ToList())
                .Concat(Directory.GetFiles(logPath, LogFileTemplate));

            DateTime now = DateTime.Now;
            foreach (string logFilePath in filesPaths)
            {
                if ((now - File.GetLastWriteTime(logFilePath)).TotalMilliseconds > timeout)
                {
                    File.Delete(logFilePath);
                }
            }
        }

        public virtual string GetLogPath()
        {
            // Returns null when ELMAH's default log is not an XmlFileErrorLog, which turns both
            // cleanup steps into no-ops.
            return (ErrorLog.GetDefault(null) as XmlFileErrorLog)?.LogPath;
        }

        public string GetArchivePath()
        {
            var logPath = GetLogPath();
            if (logPath == null)
                return null;

            var archivePath = Path.Combine(logPath, _archiveFolderName);
            if (!Directory.Exists(archivePath))
                Directory.CreateDirectory(archivePath);

            return archivePath;
        }

        private bool IsValidTimeValue(double? value)
        {
            // Null, zero and negative values are all invalid.
            return value != null && value > 0;
        }

        /// <summary>
        /// Only logs problems; invalid values stay in place and are replaced by defaults or skipped
        /// where they are used.
        /// </summary>
        private void ValidateTimeValues()
        {
            if (_configuration.LogLifetimeToArchiving != null && !IsValidTimeValue(_configuration.LogLifetimeToArchiving))
            {
                _logger.Error("Web.config: LogLifetimeToArchiving cannot be less than or equal to zero.");
            }
            if (_configuration.LogLifetimeToRemoving != null)
            {
                if (IsValidTimeValue(_configuration.LogLifetimeToRemoving))
                {
                    // Compares against the effective archive lifetime, including the default.
                    var archivedLifetime = IsValidTimeValue(_configuration.LogLifetimeToArchiving) ? _configuration.LogLifetimeToArchiving.Value : DefaultLogLifetimeToArchiving;
                    if (_configuration.LogLifetimeToRemoving.Value < archivedLifetime)
                    {
                        _logger.Error("Web.config: LogLifetimeToRemoving cannot be less than LogLifetimeToArchiving, so logs will be removed without archiving.");
                    }
                }
                else
                {
                    _logger.Error("Web.config: LogLifetimeToRemoving cannot be less than or equal to zero.");
                }
            }
            if (_configuration.LogCleanUpInterval != null && !IsValidTimeValue(_configuration.LogCleanUpInterval))
            {
                _logger.Error("Web.config: LogCleanUpInterval cannot be less than or equal to zero.");
            }
        }

        /// <summary>
        /// Releases the timer so no new ticks start.
        /// </summary>
        public void Dispose()
        {
            _cleanUpInterval.Dispose();
        }
    }
}
