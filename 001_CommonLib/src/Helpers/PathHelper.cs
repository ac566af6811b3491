namespace CommonLib.Helpers
{
    using System;
    using System.IO;

    /// <summary>
    /// Helper methods for paths
    /// </summary>
    public static class PathHelper
    {
        /// <summary>
        /// Turns a relative or app-relative (~/) path into an absolute one, based on the application folder
        /// </summary>
        /// <param name="path">Path</param>
        /// <returns></returns>
        public static string TransformPath(string path)
        {
            if (path.StartsWith("~"))
            {
                path = path.Substring(1).TrimStart('/', '\\');
            }

            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, path));
        }
    }
}
