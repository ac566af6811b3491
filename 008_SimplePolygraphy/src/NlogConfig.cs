using System.Linq;
using NLog;
using NLog.Config;
using NLog.Targets;

namespace SimplePolygraphy
{
    public static class NlogConfig
    {
        /// <summary>
        /// Makes the named logger write (Info and above) even when the NLog configuration has no rule for it:
        /// into App_Data/logs/&lt;logger&gt;-&lt;date&gt;.log under the application folder.
        /// </summary>
        public static void ForceLogging(string loggerName)
        {
            var config = LogManager.Configuration ?? new LoggingConfiguration();
            if (config.LoggingRules.Any(rule => rule.NameMatches(loggerName) && rule.IsLoggingEnabledForLevel(LogLevel.Info)))
                return;

            var target = new FileTarget("forced_" + loggerName)
            {
                FileName = "${basedir}/App_Data/logs/${logger}-${shortdate}.log"
            };
            config.AddRule(LogLevel.Info, LogLevel.Fatal, target, loggerName);
            LogManager.Configuration = config;
        }
    }
}
