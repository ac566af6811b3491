/*
 * String helpers that turn absolute paths into root-relative forward-slash paths and turn forward
 * slashes into backslashes.
 */
using System.IO;
using System.Text;

namespace SimplePolygraphy.Code
{
    public static class PathUtils
    {
        public static string ExtractFilePath(string root, string absoluteFilePath)
        {
            // On Windows, root C:\a and path C:\a\b\c.png give b/c.png.
            return new StringBuilder(absoluteFilePath).Replace(root + Path.DirectorySeparatorChar, string.Empty).Replace(Path.DirectorySeparatorChar, '/').ToString();
        }

        public static string NormalizePath(string path)
        {
            path = path?.Replace('/', '\\');

            return path;
        }
    }
}
