/*
 * Reads a dashboard file as text and maps a virtual path to a physical one.
 */
using System.Web;
using System.IO;
using DevExpress.Web.Internal;
namespace DevExpress.DashboardWeb.Native {
    public static class FileHelper {
        /// <summary>
        /// Returns null when the file is missing, or when opening or reading throws, because the
        /// empty catch swallows every exception.
        /// </summary>
        public static string LoadFromFile(string filePath) {
            if(File.Exists(filePath)) {
                try {
                    using(Stream stream = new FileStream(filePath, FileMode.Open, FileAccess.Read)) {
                        using(StreamReader reader = new StreamReader(stream)) {
                            stream.Seek(0, SeekOrigin.Begin);
                            return reader.ReadToEnd();
                        }
                    }
                } catch {
                }
            }
            return null;
        }
        /// <summary>
        /// Null or empty input yields null rather than a resolved path.
        /// </summary>
        public static string GetResolvedXmlPath(string xml) {
            if (string.IsNullOrEmpty(xml))
                return null;
            else
                return UrlUtils.ResolvePhysicalPath(xml);
        }
    }
}
