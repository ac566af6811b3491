// Stand-in for the Elmah error log: the error log named by the elmah/errorLog section (type + settings), and the XML-file log's folder.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Web;
using System.Web.Hosting;
using System.Xml;

namespace Elmah
{
    /// <summary>
    /// The error log of the application: <c>&lt;elmah&gt;&lt;errorLog type="Elmah.XmlFileErrorLog, Elmah" logPath="~/App_Data/errors" /&gt;&lt;/elmah&gt;</c>,
    /// the section declared with <see cref="ErrorLogSectionHandler"/>.
    /// </summary>
    public abstract class ErrorLog
    {
        private static readonly object _lock = new object();
        private static ErrorLog _default;
        private static bool _read;

        /// <summary>The configured error log, or null when the section is missing.</summary>
        public static ErrorLog GetDefault(HttpContext context)
        {
            lock (_lock)
            {
                if (!_read)
                {
                    _default = Create(ConfigurationManager.GetSection("elmah/errorLog") as IDictionary);
                    _read = true;
                }
                return _default;
            }
        }

        private static ErrorLog Create(IDictionary settings)
        {
            var typeName = settings?["type"] as string;
            if (string.IsNullOrEmpty(typeName))
                return null;
            var type = Type.GetType(typeName, true);
            return (ErrorLog) Activator.CreateInstance(type, settings);
        }
    }

    /// <summary>Error log kept as XML files in the folder of the "logPath" setting (an app-relative "~/" path is mapped).</summary>
    public class XmlFileErrorLog : ErrorLog
    {
        public XmlFileErrorLog(IDictionary config)
            : this(config?["logPath"] as string)
        {
        }

        public XmlFileErrorLog(string logPath)
        {
            if (string.IsNullOrEmpty(logPath))
                throw new ConfigurationErrorsException("The XML-file error log needs a logPath.");
            // Joined to the application's folder: Mono's MapPath gives "" outside a request (the clean-up timer's thread).
            LogPath = logPath.StartsWith("~/", StringComparison.Ordinal) && HostingEnvironment.IsHosted
                ? Path.Combine(HostingEnvironment.ApplicationPhysicalPath, logPath.Substring(2))
                : Path.GetFullPath(logPath);
        }

        public string LogPath { get; }
    }

    /// <summary>Reads a section's attributes into a dictionary (the settings of <see cref="ErrorLog"/>).</summary>
    public class ErrorLogSectionHandler : IConfigurationSectionHandler
    {
        public object Create(object parent, object configContext, XmlNode section)
        {
            var settings = new Dictionary<string, string>();
            if (section?.Attributes != null)
            {
                foreach (XmlAttribute attribute in section.Attributes)
                    settings[attribute.Name] = attribute.Value;
            }
            return new Hashtable(settings);
        }
    }
}
