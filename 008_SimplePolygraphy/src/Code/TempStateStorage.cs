/*
 * Stores editor states in the file cache, and next to each one it writes a per-user temp-state
 * JSON file listing every cache id the state depends on: the serialized state itself and the image
 * and shape resources it references. Those ids are reference-counted in an in-memory dictionary,
 * so a cache file counts as protected while any stored state still lists it; adding a state raises
 * the counts and removing one lowers them. Because the counts live only in memory,
 * GetDelayedTempStates, which may run only once, re-applies them from temp-state files already on
 * disk while skipping files this instance has written itself. Backup and rollback copy a cached
 * state to a temporary file and back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using NLog;
using SimplePolygraphy.Code.Controllers;
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using SimplePolygraphy.Code.Serialization;

namespace SimplePolygraphy.Code
{
    /// <summary>
    /// Provides functionality to store and retrieve <see cref="SpState"/> objects.
    /// </summary>
    public class TempStateStorage : ITempStateStorage, IFileProtectionProvider, IRollbackStateStorage
    {
        /// <summary>
        /// Set by the first GetDelayedTempStates call so that a second call throws.
        /// </summary>
        private bool _called;

        private readonly Logger _logger = LogManager.GetLogger("TempStateStorage");

        /// <summary>
        /// Temp-state files live at &lt;user data folder&gt;/&lt;folder name from
        /// CleanFolderName(userId)&gt;/tmpstates/&lt;stateId&gt;.json.
        /// </summary>
        public class UserDataTempStatePathResolver : UserDataPathResolver
        {
            private static string _tempStateFolder = "tmpstates";
            private static string _tempStateExtension = ".json";

            public static string GetTempStatePath(string userId, string stateId)
            {
                if (string.IsNullOrWhiteSpace(userId))
                {
                    throw new ArgumentException("Parameter userId cannot be null or an empty string.");
                }

                if (string.IsNullOrWhiteSpace(stateId))
                {
                    throw new ArgumentException("Parameter stateId cannot be null or an empty string.");
                }

                var userFolder = Path.Combine(SpConfiguration.Instance.UserDataFolderAbsolutePath, CleanFolderName(userId), _tempStateFolder);

                // The folder is created before stateId is validated, so a rejected id can still
                // leave an empty tmpstates folder behind.
                if (!Directory.Exists(userFolder))
                {
                    Directory.CreateDirectory(userFolder);
                }

                var tempStatePath = Path.Combine(userFolder, stateId + _tempStateExtension);
                // Rejects any stateId that resolves outside the tmpstates folder; for example
                // "..\x" resolves to a file whose parent is the user folder, not tmpstates, so it
                // throws.
                if (!IsDirectChildOf(userFolder, tempStatePath))
                {
                    throw new ArgumentException("Parameter stateId is not a valid state identifier.");
                }

                return tempStatePath;
            }

            private static bool IsDirectChildOf(string folder, string filePath)
            {
                // Trailing separators are trimmed because Path.GetDirectoryName returns the parent
                // without one; the comparison ignores case.
                var fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
                var fullFile = Path.GetFullPath(filePath);
                var parent = Path.GetDirectoryName(fullFile);

                return !string.IsNullOrEmpty(Path.GetFileName(fullFile)) &&
                       string.Equals(parent, fullFolder, StringComparison.OrdinalIgnoreCase);
            }

            public static KeyValuePair<string, string> GetTempStateIds(string filePath)
            {
                // The file's parent is tmpstates and its grandparent is the user folder, so the
                // returned user id is that folder's name, the cleaned form rather than the raw
                // userId.
                var userId = new DirectoryInfo(filePath).Parent.Parent.Name;
                var stateId = Path.GetFileNameWithoutExtension(filePath);

                return new KeyValuePair<string, string>(userId, stateId);
            }

            public static IEnumerable<string> GetTempStateFiles()
            {
                // Evaluated lazily while the caller iterates, and every file in each tmpstates
                // folder is returned, whatever its extension.
                var directories = Directory.GetDirectories(SpConfiguration.Instance.UserDataFolderAbsolutePath)
                    .Select(d => Path.Combine(d, _tempStateFolder))
                    .Where(Directory.Exists)
                    .SelectMany(Directory.GetFiles);

                return directories;
            }
        }

        /// <summary>
        /// Once this method is called, it sets file protection for all the temporary state files.
        /// </summary>
        public KeyValuePair<string, string>[] GetDelayedTempStates()
        {
            if (_called)
            {
                throw new InvalidOperationException("Method should be called once!");
            }

            _called = true;
            _logger.Trace("Begin GetDelayedTempStates");

            var sw = new Stopwatch();
            sw.Start();
            var idsList = new List<KeyValuePair<string, string>>();
            // Files written by AddState before this scan already hold their protections, so they
            // are skipped to avoid counting their ids twice.
            foreach (var tempStateFile in UserDataTempStatePathResolver.GetTempStateFiles())
            {
                lock (_newTempStateFilesLock)
                {
                    if (_newTempStateFiles.Contains(tempStateFile, StringComparer.InvariantCultureIgnoreCase)) continue;
                }
                // Raises the counts for a temp-state file left from earlier, since the in-memory
                // dictionary starts empty.
                SetProtectionOnTempState(tempStateFile, true);

                idsList.Add(UserDataTempStatePathResolver.GetTempStateIds(tempStateFile));
            }
            lock (_newTempStateFilesLock)
            {
                // After this, IsTempStateProtected always returns true and LogNewTempStateFile
                // stops recording, because every temp-state file on disk is now counted.
                _newTempStateFiles = null;
            }
            sw.Stop();
            _logger.Trace($"GetDelayedTempStates finished in {sw.Elapsed.TotalSeconds} seconds.");
            return idsList.ToArray();
        }

        /// <summary>
        /// True when this file's ids have been counted, either because the startup scan has
        /// finished or because AddState wrote the file during this run.
        /// </summary>
        private bool IsTempStateProtected(string file)
        {
            lock (_newTempStateFilesLock)
            {
                var newTempStateFiles = _newTempStateFiles;
                return newTempStateFiles == null ||
                       newTempStateFiles.Contains(file, StringComparer.InvariantCultureIgnoreCase);
            }
        }

        private void LogNewTempStateFile(string file)
        {
            lock (_newTempStateFilesLock)
            {
                var newTempStateFiles = _newTempStateFiles;
                if (newTempStateFiles == null)
                    return;

                newTempStateFiles.Add(file);
            }
        }

        public string AddState(string userId, string stateId, SpState state)
        {
            // Each resource id is protected as soon as it is found and collected in ids; if a
            // later resource is missing, SetProtectionToResource releases the ones already counted
            // and throws.
            _logger.Trace($"AddState(userId={userId}, stateId={stateId})");
            if (string.IsNullOrEmpty(stateId))
            {
                throw new ArgumentException("Parameter stateId cannot be bull or an empty string");
            }

            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentException("Parameter userId cannot be null or an empty string.");
            }

            if (state == null)
            {
                throw new ArgumentNullException("state");
            }

            List<String> ids = new List<String>();

            foreach (var bi in state.Product.AllItems)
            {
                if (bi is ImageItem)
                {
                    var img = bi as ImageItem;
                    SetProtectionToResource(img.Source.CacheImageSource(), ids);
                }
                else if (bi is PlaceholderItem)
                {
                    (bi as PlaceholderItem).UpdateFramesAndContent(
                        contentItem =>
                        {
                            var imageItem = contentItem as ImageItem;
                            // Content that is not an ImageItem passes null, which
                            // SetProtectionToResource ignores.
                            SetProtectionToResource(imageItem?.Source.CacheImageSource(), ids);
                        });
                }
                else if (bi is ShapeItem)
                {
                    var shape = bi as ShapeItem;
                    SetProtectionToResource(shape.SourcePathId, ids);
                }
            }

            var fileId = FileCacheStateSerializer.GetCacheId(userId, stateId);

            //We must delete previous state file, if it exists, 
            //because state could have been changed significaly
            if (Configuration.FileCache.FileExists(fileId))
            {
                Configuration.FileCache.RemoveFile(fileId);
            }

            // The serializer takes stateId by ref and produces the real cache id in fileId; the
            // stateId it leaves is the one used for the temp-state path below.
            FileCacheStateSerializer.Serialize(userId, state, ref stateId, out fileId);

            // The state's own cache entry is counted like a resource and listed in the same file,
            // so RemoveState releases it together with the rest.
            SetProtection(fileId, true);
            ids.Add(fileId);

            //We should lock the file here, so the DeleteUserFolder method 
            //won't remove non-protected files
            var padlock = UserController.GetFolderLock(userId);
            padlock.EnterReadLock();
            try
            {
                var filePath = UserDataTempStatePathResolver.GetTempStatePath(userId, stateId);
                // When an older temp-state file is overwritten, its previous counts are released
                // only if they were applied; releasing counts from an earlier run that the scan
                // has not yet counted would push them below their true value.
                if (System.IO.File.Exists(filePath) && IsTempStateProtected(filePath))
                {
                    SetProtectionOnTempState(filePath, false);
                }
                // Recorded before writing so that a GetDelayedTempStates scan running at the same
                // time skips this file instead of counting it a second time.
                LogNewTempStateFile(filePath);
                var content = JsonConvert.SerializeObject(ids);
                System.IO.File.WriteAllText(filePath, content);
            }
            finally
            {
                padlock.ExitReadLock();
            }
            return fileId;
        }

        /// <summary>
        /// Checks if state with specified Id exists in storage.
        /// </summary>
        public bool StateExists(string userId, string stateId)
        {
            var stateExists = System.IO.File.Exists(UserDataTempStatePathResolver.GetTempStatePath(userId, stateId));

            // Both the temp-state file and the cached state have to exist; either one alone
            // returns false.
            return stateExists &&
                   Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.FileCache.FileExists(FileCacheStateSerializer.GetCacheId(userId, stateId));
        }

        public byte[] GetStateFileBytes(string userId, string stateId)
        {
            var filePath = UserDataTempStatePathResolver.GetTempStatePath(userId, stateId);
            // The result is computed from the temp-state id list file, not from the cached state,
            // and is null when that file is missing.
            return System.IO.File.Exists(filePath)
                ? CustomersCanvas.Core.Convert.Md5Utils.ComputeFileId(filePath)
                : null;
        }

        /// <summary>
        /// The returned temporary file path is the rollback key accepted by RollbackState and
        /// RemoveStateBackup.
        /// </summary>
        public string BackupState(string userId, string stateId)
        {
            var tmpFile = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Common.GetTempFilePath(".backup");
            var fileId = FileCacheStateSerializer.GetCacheId(userId, stateId);

            using (var fs = System.IO.File.Create(tmpFile))
            using (var stream = Configuration.FileCache.GetReadStream(fileId, false))
            {
                stream.CopyTo(fs);
            }

            return tmpFile;
        }

        public void RollbackState(string userId, string stateId, string rollbackKey)
        {
            if (!System.IO.File.Exists(rollbackKey))
            {
                throw new InvalidOperationException($"Failed to rollback {rollbackKey}");
            }

            var fileId = FileCacheStateSerializer.GetCacheId(userId, stateId);

            using (var fs = System.IO.File.OpenRead(rollbackKey))
            {
                // The existing entry is removed first so that the restored copy replaces it under
                // the same id.
                if (Configuration.FileCache.FileExists(fileId))
                {
                    Configuration.FileCache.RemoveFile(fileId);
                }

                Configuration.FileCache.AddFileWithId(fileId, fs, false);
            }
        }

        public void RemoveStateBackup(string rollbackKey)
        {
            if (System.IO.File.Exists(rollbackKey))
            {
                System.IO.File.Delete(rollbackKey);
            }
        }

        private void SetProtectionToResource(string id, List<string> ids)
        {
            // A null id means the item has no cached source and is skipped without a count.
            if (id == null)
            {
                return;
            }

            if (!Configuration.FileCache.FileExists(id))
            {
                // Undoes the counts already added for this state so a failed AddState leaves the
                // counts as they were, then throws FileStorageFileNotFound.
                foreach (var i in ids)
                {
                    SetProtection(i, false);
                }

                throw new FileStorageFileNotFound($"Resource with id {id} not found in file storage");
            }

            SetProtection(id, true);
            ids.Add(id);
        }

        /// <summary>
        /// Pass false for userFolderReadLock only when the caller already holds this user's folder
        /// lock; otherwise the read lock is taken here and released in finally.
        /// </summary>
        public void RemoveState(string userId, string stateId, bool userFolderReadLock = true)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentException("Parameter userId cannot be null or an empty string.");
            }

            if (string.IsNullOrWhiteSpace(stateId))
            {
                throw new ArgumentException("Parameter stateId cannot be null or an empty string.");
            }

            Configuration.Logger.Trace($"TempStateStorage.RemoveState(userId={userId}, stateId={stateId}, userFolderReadLock={userFolderReadLock})");
            var padlock = UserController.GetFolderLock(userId);
            if (userFolderReadLock)
            {
                padlock.EnterReadLock();
            }

            try
            {
                var path = UserDataTempStatePathResolver.GetTempStatePath(userId, stateId);
                if (!System.IO.File.Exists(path))
                {
                    return;
                }

                // Counts are released before the temp-state file is deleted, because the list of
                // ids to release is read from that file.
                SetProtectionOnTempState(path, false);
                var fileId = FileCacheStateSerializer.GetCacheId(userId, stateId);
                Configuration.FileCache.RemoveFile(fileId);
                System.IO.File.Delete(path);
            }
            finally
            {
                if (userFolderReadLock)
                {
                    padlock.ExitReadLock();
                }
            }
        }

        public SpState GetState(string userId, string stateId, bool validate = false)
        {
            if (string.IsNullOrWhiteSpace(userId))
            {
                throw new ArgumentException("Parameter userId cannot be null or an empty string.");
            }

            if (string.IsNullOrWhiteSpace(stateId))
            {
                throw new ArgumentException("Parameter stateId cannot be null or an empty string.");
            }

            return FileCacheStateSerializer.Deserialize(userId, stateId, validate);
        }


        private void SetProtectionOnTempState(string tempStatePath, bool value)
        {
            // A file whose JSON content is null yields a null array and changes no counts.
            var ids = JsonConvert.DeserializeObject<string[]>(System.IO.File.ReadAllText(tempStatePath));
            if (ids == null)
                return;

            foreach (var id in ids)
            {
                SetProtection(id, value);
            }
        }

        #region FileDictionary

        /// <summary>
        /// Maps each cache id to the number of stored states that list it; IsProtected treats any
        /// count above zero as protected.
        /// </summary>
        private readonly ConcurrentDictionary<string, int> _fileDictionary = new ConcurrentDictionary<string, int>();

        /// <summary>
        /// Sets file protection.
        /// </summary>
        public void SetProtection(string fileId, bool value)
        {
            if (fileId == null) throw new ArgumentNullException(nameof(fileId));

            // Protecting a new id stores 1, and releasing an unknown id stores 0; otherwise the
            // count goes up or down by one. For example, two states using one image give 2, and
            // removing one of them leaves 1, so the image is still protected.
            _fileDictionary.AddOrUpdate(
                fileId,
                (value ? 1 : 0),
                (k, v) =>
                {
                    return value ? v + 1 : v - 1;
                });
        }

        /// <summary>
        /// Gets file protection.
        /// </summary>
        public bool IsProtected(string fileId)
        {
            if (fileId == null) throw new ArgumentNullException(nameof(fileId));

            int value;
            // A missing id leaves value at 0 and so reads as unprotected.
            _fileDictionary.TryGetValue(fileId, out value);
            return value > 0;
        }

        #endregion FileDictionary

        /// <summary>
        /// Temp-state files written by AddState before the startup scan; set to null once
        /// GetDelayedTempStates finishes, and always accessed under _newTempStateFilesLock.
        /// </summary>
        private volatile List<string> _newTempStateFiles = new List<string>();

        private readonly object _newTempStateFilesLock = new object();
    }
}
