/*
 * Stores each dashboard as an XML file, named after its ID, in a working directory, and implements
 * the storage hooks of DashboardStorageBase. The directory is resolved again on every access. A
 * rooted path is used as is; any other path is mapped through the current HTTP request's server.
 * Loading, saving and ID checks all turn IDs into file paths through ResolveFileName, so they
 * agree on which file belongs to which ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Web;
using DevExpress.DataAccess.Native;

namespace DevExpress.DashboardWeb {
    public class DashboardFileStorage : DashboardStorageBase {
        [DevExpressDashboardWebLocalizedDescription("DashboardFileStorageWorkingDirectory")]
        public string WorkingDirectory { get; set; }
        protected virtual DirectoryInfo Directory {
            get {
                // A relative WorkingDirectory depends on HttpContext.Current, so it can only be
                // resolved while a web request is being handled.
                string path = Path.IsPathRooted(WorkingDirectory) ? WorkingDirectory : HttpContext.Current.Server.MapPath(WorkingDirectory);
                return new DirectoryInfo(path);
            }
        }
		public DashboardFileStorage() : this(null) { }
		public DashboardFileStorage(string workingDirectory) {
			WorkingDirectory = workingDirectory;
		}

        protected override IEnumerable<string> GetAvailableDashboardsID() {
            // Only files directly in the directory count, and only if their extension is .xml in
            // any letter case; "Sales.XML" is listed as the ID "Sales".
            return Directory.GetFiles().Where((file) => string.Equals(file.Extension, ".xml", StringComparison.OrdinalIgnoreCase)).Select((file) => Path.GetFileNameWithoutExtension(file.Name)).ToList();
        }

        protected override XDocument LoadDashboard(string dashboardID) {
            string fileName = ResolveFileName(dashboardID);
            return File.Exists(fileName) ? XDocument.Load(fileName) : null;
        }

        protected override bool IsDashboardIdValid(string newDashboardId, IEnumerable<string> avaliableDashboardId) {
            // The passed list is not consulted; the disk decides. If dashboard1.xml exists,
            // GenerateID moves on to try dashboard2.
            return !File.Exists(ResolveFileName(newDashboardId));
        }

        protected override void SaveDashboard(string dashboardID, XDocument dashboard, bool createNew) {
            string dashboardFile = ResolveFileName(dashboardID);
            // The XOR lets a write through in two cases: creating a file that does not exist yet,
            // or updating one that does. Creating over an existing file, or updating a missing
            // one, is dropped without error.
            if (createNew ^ File.Exists(dashboardFile)) {
                dashboard.Save(dashboardFile);
            }
        }

        protected virtual string ResolveFileName(string dashboardID) {
            string fileName = string.Format("{0}.xml", dashboardID);
            // Invalid file-name characters are stripped after ".xml" is appended, so "a/b" becomes
            // "ab.xml" and two different IDs can map to the same file.
            fileName = Path.GetInvalidFileNameChars().Aggregate(fileName, (current, c) => current.Replace(c.ToString(), string.Empty));
            return Path.Combine(Directory.FullName, fileName);
        }
    }
}
