/*
 * Keeps those files directly in the directory whose extension matches one of the given strings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CustomersCanvas.Core.ExtensionMethods
{
    public static class DirectoryInfoExtensionMethods
    {
        public static IEnumerable<FileInfo> GetFilesByExtensions(this DirectoryInfo dir, params string[] extensions)
        {
            if (extensions == null)
                throw new ArgumentNullException("extensions");

            // FileInfo.Extension includes the dot and the match is case-sensitive, so ".png" does
            // not match ".PNG".
            return dir.EnumerateFiles().Where(f => extensions.Contains(f.Extension));
        }
    }
}
