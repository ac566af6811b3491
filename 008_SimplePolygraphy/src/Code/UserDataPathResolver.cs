/*
 * Maps user and state identifiers to folders under the configured user data folder. It creates the
 * per-user state and image folders when they are first requested, and also one shared state file
 * cache folder. User ids go through CleanFolderName before joining, so a rooted or dot-only name
 * is rewritten first.
 */
using System;
using System.IO;
using System.Linq;
using CustomersCanvas.Core;

namespace SimplePolygraphy.Code
{
    public class UserDataPathResolver
    {
        private const string _stateFolder = "states";
        private const string _imageFolder = "images";
        private const string _stateFileCacheFolder = "StateFileCache";

        public static string GetUserFolderPath(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentException("Parameter userId cannot be null or an empty string.");
            }

            var str = Path.Combine(SpConfiguration.Instance.UserDataFolderAbsolutePath, CleanFolderName(userId));
            // new Uri needs an absolute path here. The long-path prefix is added only to local
            // paths, not to UNC shares.
            var longPathPrefix = new Uri(str).IsUnc ? string.Empty : Utils.GetLongPathPrefix();
            return longPathPrefix + str;
        }

        public static string GetStateFolderPath(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentException("Parameter userId cannot be null or an empty string.");
            }

            var path = Path.Combine(GetUserFolderPath(userId), _stateFolder);
            if (!Directory.Exists(path))
            {
                // CreateDirectory also creates the user folder itself if it is missing.
                Directory.CreateDirectory(path);
            }
            return path;
        }

        public static string GetImageFolderPath(string userId)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentException("Parameter userId cannot be null or an empty string.");
            }

            var path = Path.Combine(GetUserFolderPath(userId), _imageFolder);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }

        private static string GetStatePathWithoutExt(string userId, string stateId)
        {
            if (string.IsNullOrEmpty(stateId))
            {
                throw new ArgumentException("Parameter stateId cannot be null or an empty string.");
            }
            // Checks only for a null or empty stateId; the user id check happens inside
            // GetStateFolderPath.
            return Path.Combine(GetStateFolderPath(userId), stateId);
        }

        public static string GetStateFileCachePath()
        {
            // Not per user: one cache folder sits directly under the user data folder.
            var path = Path.Combine(SpConfiguration.Instance.UserDataFolderAbsolutePath, _stateFileCacheFolder);
            if (!Directory.Exists(path))
            {
                Directory.CreateDirectory(path);
            }
            return path;
        }


        protected static string CleanFolderName(string folderName)
        {
            // First pass: invalid path characters become '_'. 'alice' and 'a/b' pass the test
            // below unchanged, the latter as a nested folder.
            var cleanName = Path.GetInvalidPathChars().Aggregate(folderName, (current, c) => current.Replace(c.ToString(), "_"));
            // A name that would lead out of the user data folder, or to it, keeps no separators or dot-only segments.
            if (!Path.IsPathRooted(cleanName) && cleanName.Split('/', '\\').All(segment => segment.Trim('.').Length > 0))
                return cleanName;
            // The fallback turns separators into underscores. '..' gives '__' below. '../x' gives
            // '.._x', since '/' is an invalid file-name character on Windows. 'a//b' fails the
            // empty-segment test and becomes 'a__b'.
            cleanName = Path.GetInvalidFileNameChars().Aggregate(folderName.Replace('\\', '_'), (current, c) => current.Replace(c.ToString(), "_"));
            return cleanName.Trim('.').Length == 0 ? cleanName.Replace('.', '_') : cleanName;
        }
    }
}
