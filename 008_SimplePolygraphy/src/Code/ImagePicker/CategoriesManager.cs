/*
 * Keeps an in-memory index of the folders under a root directory, with one Category per directory
 * holding its relative path, a display alias and its file names. The constructor scans the tree
 * once and then starts a FileSystemWatcher. Its handlers keep the list in step as files and
 * folders are created, deleted or renamed, and they evict metadata-cache entries when a file
 * changes. Watcher events arrive on other threads, so every read or write of the shared list takes
 * one lock. Callers either read clones through GetCategories, filtered by subfolder, root folder,
 * extension and emptiness, or look a category up by the SHA-256 hex of its relative path.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using CustomersCanvas.Core.ExtensionMethods;
using NLog;

namespace SimplePolygraphy.Code.ImagePicker
{
    public class CategoriesManager : ICategoriesManager, IDisposable
    {
        #region Categories

        /// <summary>
        /// When no subfolder is given, GetCategories skips any category whose path contains this
        /// marker. In the subfolder branch the marker is only stripped before the path is turned
        /// into a real directory.
        /// </summary>
        private const string _hiddenFolderPrefix = "[hidden]";
        /// <summary>
        /// Identity is the relative directory path alone: equality and hashing come from a SHA-256
        /// of ParentDirPath, so alias and files play no part.
        /// </summary>
        public class Category
        {
            private string _parentDirPath;
            private string _parentDirAlias;
            private byte[] _byteHashCode;

            /// <summary>
            /// Gives GetCategories a copy whose alias and file list can be changed without touching
            /// the shared cached instance; the cached hash array is reused.
            /// </summary>
            public Category Clone()
            {
                return new Category(null)
                {
                    _parentDirAlias = _parentDirAlias,
                    _parentDirPath = _parentDirPath,
                    _byteHashCode = _byteHashCode,
                    _files = new List<string>(_files)
                };
            }
            public string ParentDirPath
            {
                get
                {
                    return _parentDirPath ?? "";
                }
                set
                {
                    // Clearing the cached hash makes HashCodeString, GetHashCode and Equals follow
                    // the new path, which renamed directories depend on.
                    _parentDirPath = value;
                    ByteHashCode = null;
                }
            }

            public string ParentDirAlias
            {
                get
                {
                    // With no alias set, the alias falls back to the relative path, which is ""
                    // for a null path.
                    return _parentDirAlias ?? ParentDirPath;
                }
                set { _parentDirAlias = value; }
            }

            private List<string> _files = new List<string>();

            public Category(string parentDirPath, string parentDirAlias, IEnumerable<string> files)
            {
                ParentDirPath = parentDirPath;
                ParentDirAlias = parentDirAlias;

                _files.AddRange(files);
            }

            public Category(string parentDirPath)
            {
                ParentDirPath = parentDirPath;
            }

            public IReadOnlyCollection<string> Files
            {
                get
                {
                    // Re-creates the list if it is null, so the filter below never sees null.
                    _files = _files ?? (_files = new List<string>());

                    // Leaves out Windows and macOS folder-metadata files, ignoring case, and
                    // returns a new list. A folder holding only such files therefore counts as
                    // empty.
                    return _files.Where(f => f.ToLower() != "thumbs.db" && f.ToLower() != ".ds_store").ToList();
                }
            }

            public void FilterByExtensions(string[] allowedExtensions)
            {
                // The extension is compared without its dot and by exact string match. For
                // example, "a.JPG" yields "JPG" and is dropped when the allowed list holds only
                // "jpg". A file with no extension yields "", so it stays only if "" is allowed.
                _files = _files.Where(file => Array.IndexOf(allowedExtensions, Path.GetExtension(file)?.Replace(".", "")) != -1).ToList();
            }

            public void AddFile(string file)
            {
                _files.Add(file);
            }

            public void RemoveFile(string file)
            {
                _files.Remove(file);
            }

            public bool HasFile(string fileName)
            {
                // Matches the file name while ignoring case.
                return _files.Any(x => x.ToLower() == fileName.ToLower());
            }

            public string HashCodeString
            {
                get
                {
                    // Gives 64 uppercase hex characters without dashes; GetTreeItemByHash compares
                    // against this string.
                    return BitConverter.ToString(ByteHashCode).Replace("-", "");
                }
            }

            private byte[] ByteHashCode
            {
                get
                {
                    return _byteHashCode ?? (_byteHashCode = CreateByteHashCode(ParentDirPath));
                }
                set { _byteHashCode = value; }
            }

            private byte[] CreateByteHashCode(string data)
            {
                using (var sha = SHA256.Create())
                {
                    // A null path hashes as "", so it gets the same identity as the root
                    // category's empty path.
                    return sha.ComputeHash(Encoding.UTF8.GetBytes(data ?? ""));
                }
            }

            public override int GetHashCode()
            {
                // Uses the first four bytes of the digest as the hash code.
                return BitConverter.ToInt32(ByteHashCode, 0);
            }

            private bool Equals(Category other)
            {
                // Two categories are equal when those four-byte hash codes match. This lets a
                // fresh Category(path) act as a probe for IndexOf and Remove on the shared list.
                return GetHashCode() == other.GetHashCode();
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != GetType()) return false;
                return Equals((Category)obj);
            }

            public static bool operator ==(Category left, Category right)
            {
                // object.Equals handles null on either side before it calls the virtual Equals.
                return Equals(left, right);
            }

            public static bool operator !=(Category left, Category right)
            {
                return !Equals(left, right);
            }
        }

        #endregion

        private FileSystemWatcher _fileSystemWatcher;
        private readonly object _categoriesLock = new object();
        /// <summary>
        /// Shared by the watcher threads and callers. Guard it with _categoriesLock;
        /// FileSystemOnDeleted may replace it with a new list.
        /// </summary>
        protected List<Category> _categories = new List<Category>();
        private readonly string _rootPath;
        private readonly string _ignoreDirectoryName;
        private readonly IMetaDataCache _metaDataCache;
        private static readonly Logger _logger = LogManager.GetCurrentClassLogger();
        public CategoriesManager(string categoriesRoot, string ignoreDirectoryName, IMetaDataCache metaDataCache)
        {
            _rootPath = categoriesRoot;
            _ignoreDirectoryName = ignoreDirectoryName;
            _metaDataCache = metaDataCache;
            // With no root there is no scan and no watcher. The list stays empty, and Dispose
            // copes with the missing watcher.
            if (_rootPath == null)
                return;

            InitCategories();

            InitFileSystemWatcher();
        }

        public CategoriesManager.Category GetTreeItemByHash(string parentDirHash)
        {
            lock (_categoriesLock)
            {
                // Returns the shared instance itself, not a clone, so changes to it affect the
                // index.
                return _categories.FirstOrDefault(treeItem => treeItem.HashCodeString.Equals(parentDirHash));
            }
        }

        public IEnumerable<Category> GetCategories(string subfolder = null, string rootFolder = null, string[] allowedExtensions = null, bool filterEmptyCategory = true)
        {
            List<Category> categories;
            // Works on clones, so the alias rewriting and extension filtering below leave the
            // cached categories untouched.
            var localCategories = GetCategoriesCopy();

            if (subfolder == null)
            {
                // rootFolder is matched as a substring of the relative path, with
                // OrdinalIgnoreCase.
                categories = localCategories.Where(c => !c.ParentDirPath.Contains(_hiddenFolderPrefix) && (string.IsNullOrEmpty(rootFolder) || c.ParentDirPath.Contains(rootFolder, CompareOptions.OrdinalIgnoreCase, null))).ToList();
            }
            else
            {
                var allowedFolder = new DirectoryInfo(subfolder);
                var allowedCategories = localCategories.Where(c =>
                {
                    // Keeps the subfolder itself and its direct children only, compared as
                    // absolute paths. With root C:\img and subfolder C:\img\a, "a\b" is kept and
                    // "a\b\c" is not.
                    var dir = new DirectoryInfo(Path.Combine(_rootPath, c.ParentDirPath.Replace(_hiddenFolderPrefix, "")));
                    return (dir.FullName == allowedFolder.FullName ||
                           (dir.Parent != null && dir.Parent.FullName == allowedFolder.FullName)) 
                           && (string.IsNullOrEmpty(rootFolder) || c.ParentDirPath.Contains(rootFolder, CompareOptions.OrdinalIgnoreCase, null));
                }).ToList();

                foreach (var category in allowedCategories)
                {
                    var dir = new DirectoryInfo(Path.Combine(_rootPath, category.ParentDirPath.Replace(_hiddenFolderPrefix, "")));
                    // The subfolder itself takes the configured root name. A child takes its path
                    // relative to the subfolder, e.g. "b" for C:\img\a\b.
                    string alias = dir.FullName == allowedFolder.FullName ? SpConfiguration.Instance.RootCategoryName : dir.FullName.Replace(allowedFolder.FullName, "").TrimStart(Path.DirectorySeparatorChar);
                    category.ParentDirAlias = alias;
                }
                categories = allowedCategories;
            }

            if (allowedExtensions != null)
            {
                // Extension filtering runs before the emptiness check, so a category holding only
                // disallowed files is dropped when filterEmptyCategory is true.
                categories.ForEach(c => c.FilterByExtensions(allowedExtensions));
            }

            if (filterEmptyCategory)
            {
                categories = categories.Where(category => category.Files.Any()).ToList();
            }
            if (string.IsNullOrEmpty(rootFolder))
            {
                return categories;
            }
            foreach (var category in categories)
            {
                // Strips the root-folder prefix from aliases, e.g. rootFolder "shop" turns
                // "shop/logos" into "logos".
                category.ParentDirAlias = category.ParentDirAlias.Replace(rootFolder + "/", "");
            }
            return categories;
        }

        Category[] GetCategoriesCopy()
        {
            lock (_categoriesLock)
            {
                return _categories.Select(c => c.Clone()).ToArray();
            } 
        }

        protected virtual void InitCategories()
        {
            // add root to category list
            var rootListCategoryPath = new List<string>();
            // The root comes first, so it becomes a category with an empty path and the configured
            // root name.
            rootListCategoryPath.Add(_rootPath);

            // get all subdirs (with subdirs)
            var dirsPath = Directory.GetDirectories(_rootPath, "*", SearchOption.AllDirectories);
            var dirsPathWithRoot = rootListCategoryPath.Concat(dirsPath);

            foreach (var dirPath in dirsPathWithRoot)
            {
                if (IsIgnorePath(dirPath))
                {
                    continue;
                }
                // Directories with no files are still added here. UpdateFilesList, by contrast,
                // removes a category once its last file goes.
                var files = Directory.GetFiles(dirPath);

                var isRootDir = dirPath.Equals(_rootPath);
                var removeBasePath = isRootDir ? "" : RemoveBasePath(dirPath);
                var alias = isRootDir ? SpConfiguration.Instance.RootCategoryName : ConvertDirPathToAlias(removeBasePath);

                lock (_categoriesLock)
                {
                    // Only file names are stored; the directory is implied by ParentDirPath.
                    _categories.Add(new Category(removeBasePath, alias, files.Select(Path.GetFileName).ToList()));
                }
            }
        }

        private bool IsIgnorePath(string path)
        {
            // Matches _ignoreDirectoryName as a whole path segment, either in the middle or at the
            // end. With "tmp", C:\img\tmp\x.png and C:\img\tmp match, but C:\img\tmpx does not. An
            // empty path also counts as ignored.
            return string.IsNullOrEmpty(path) || path.Contains($"{Path.DirectorySeparatorChar}{_ignoreDirectoryName}{Path.DirectorySeparatorChar}") || path.EndsWith($"{Path.DirectorySeparatorChar}{_ignoreDirectoryName}");
        }

        protected virtual void InitFileSystemWatcher()
        {
            // Watches name changes for files and directories plus last-write changes across the
            // whole tree.
            _fileSystemWatcher = new FileSystemWatcher
            {
                Path = _rootPath,
                Filter = "*.*",
                NotifyFilter = NotifyFilters.FileName | NotifyFilters.DirectoryName | NotifyFilters.LastWrite,
                IncludeSubdirectories = true
            };

            _fileSystemWatcher.Created += FileSystemOnCreated;
            _fileSystemWatcher.Deleted += FileSystemOnDeleted;
            _fileSystemWatcher.Renamed += FileSystemOnRenamed;
            _fileSystemWatcher.Changed += FileSystemOnChanged;

            // Start watching.
            _fileSystemWatcher.EnableRaisingEvents = true;
        }

        private void FileSystemOnChanged(object sender, FileSystemEventArgs e)
        {
            // A content change only invalidates cached metadata for that file; the category list
            // is unchanged.
            if (IsIgnorePath(e.FullPath) || Directory.Exists(e.FullPath))
            {
                return;
            }
            _metaDataCache.DeleteMetadata(e.FullPath);
        }

        private void FileSystemOnCreated(object sender, FileSystemEventArgs e)
        {
            // New directories are skipped, so a folder appears only when its first file arrives
            // and UpdateFilesList creates its category.
            if (IsIgnorePath(e.FullPath) || Directory.Exists(e.FullPath))
            {
                return;
            }
            UpdateFilesList(e.FullPath, false);           
        }

        private void FileSystemOnDeleted(object sender, FileSystemEventArgs e)
        {
            if (IsIgnorePath(e.FullPath))
            {
                return;
            }
            // After a deletion the path can no longer be checked, so it is handled both as a file
            // and as a directory. The lock can be re-entered by the same thread, so the nested
            // lock in UpdateFilesList does not block.
            lock (_categoriesLock)
            {
                try
                {
                    UpdateFilesList(e.FullPath, true);

                    var delDdirPath = RemoveBasePath(e.FullPath);
                    var delDdirPathCategory = new Category(delDdirPath);
                    // Equality by path lets this fresh probe remove the stored category for the
                    // deleted directory, if there is one.
                    _categories.Remove(delDdirPathCategory);
                    // Descendant categories go as well, but the root category is kept, which the
                    // check on its alias ensures.
                    var subDirs = _categories.Where(i => i.ParentDirPath.StartsWith(delDdirPath + Path.DirectorySeparatorChar) && !i.ParentDirAlias.Equals(SpConfiguration.Instance.RootCategoryName)).ToList();
                    if (subDirs.Any())
                    {
                        _categories = _categories.Except(subDirs).ToList();
                    }
                }
                catch (Exception ex)
                {
                    _logger.Error(ex, ex.Message);
                }
            }
        }

        private void FileSystemOnRenamed(object sender, RenamedEventArgs e)
        {
            if (IsIgnorePath(e.FullPath))
            {
                return;
            }
            try
            {
                if (Directory.Exists(e.FullPath))
                {
                    var renamedFrom = RemoveBasePath(e.OldFullPath);
                    IEnumerable<Category> itemsForRemove;
                    var newPath = RemoveBasePath(e.FullPath);
                    lock (_categoriesLock)
                    {
                        // Selects the renamed directory and its descendants, matching on a
                        // separator boundary so that a sibling such as "ab" is not caught by "a".
                        // The root category is excluded.
                        itemsForRemove = _categories.Where(i => (i.ParentDirPath == renamedFrom || i.ParentDirPath.StartsWith(renamedFrom + Path.DirectorySeparatorChar)) && !i.ParentDirAlias.Equals(SpConfiguration.Instance.RootCategoryName)).ToList();

                        foreach (var cat in itemsForRemove)
                        {
                            // Rewrites the old prefix in place; the setter resets the cached hash,
                            // so lookups by the new path work. For example, renaming "a" to "z"
                            // turns "a\b" into "z\b".
                            cat.ParentDirPath = cat.ParentDirPath.ReplaceFirst(renamedFrom, newPath);
                            cat.ParentDirAlias = ConvertDirPathToAlias(cat.ParentDirPath);
                        }
                    }
                }
                else
                {
                    // A file rename is handled as an add under the new name followed by a remove
                    // of the old one.
                    UpdateFilesList(e.FullPath, false);
                    UpdateFilesList(e.OldFullPath, true);
                }
            }
            catch (Exception ex)
            {
                _logger.Error(ex, ex.Message);
            }
        }

        private static string ConvertDirPathToAlias(string path)
        {
            // Turns "a\b" into "a/b" on Windows; null or empty becomes "".
            return !string.IsNullOrEmpty(path) ? path.Replace(Path.DirectorySeparatorChar, '/') : string.Empty;
        }

        private string RemoveBasePath(string path)
        {
            // Gives the relative form kept in ParentDirPath, e.g. C:\img\a\b with root C:\img
            // becomes "a\b", with separators trimmed from both ends.
            return path.ReplaceFirst(_rootPath, "").Trim(Path.DirectorySeparatorChar);
        }

        private void UpdateFilesList(string path, bool remove)
        {
            lock (_categoriesLock)
            {
                int index;
                var dirPath = Path.GetDirectoryName(path);
                // The root directory is recognised by exact string equality with _rootPath and
                // maps to the empty path.
                var isRootDir = dirPath == _rootPath;
                var removeBasePath = isRootDir ? "" : RemoveBasePath(dirPath);
                var category = new Category(removeBasePath);
                var fileName = Path.GetFileName(path);
                // The probe matches any stored category with the same path; that stored instance
                // is then updated instead of the probe.
                if ((index = _categories.IndexOf(category)) != -1)
                {
                    category = _categories[index];
                }
                if (remove && index == -1)
                {
                    return;
                }
                if (remove)
                {
                    if (category.HasFile(fileName))
                    {
                        category.RemoveFile(fileName);
                        // Uses the filtered Files, so a folder whose only remaining file is a
                        // metadata file like Thumbs.db is also dropped.
                        if (category.Files.Count <= 0)
                        {
                            _categories.Remove(category);
                        }
                    }
                    return;
                }

                if (index == -1)
                {
                    // A file in an unknown directory creates its category, with an alias worked
                    // out the same way as in InitCategories.
                    category.ParentDirAlias = isRootDir ? SpConfiguration.Instance.RootCategoryName : ConvertDirPathToAlias(removeBasePath);
                    _categories.Add(category);
                }
                category.AddFile(fileName);
            }
        }

        public void Dispose()
        {
            // The watcher exists only when a root path was given.
            if (_fileSystemWatcher != null)
            {
                _fileSystemWatcher.Dispose();
            }
        }
    }
}
