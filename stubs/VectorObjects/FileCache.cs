// Stand-in for the vector-object library: files kept on disk in one folder, each found again by its id (its file name there).
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public class FileCache : ISerializableStorage
    {
        private readonly ConcurrentDictionary<string, SourceImageParams> _imageParams =
            new ConcurrentDictionary<string, SourceImageParams>(StringComparer.Ordinal);

        // Two writers of one id may finish together: the delete and the move are done by one at a time.
        private readonly object _replaceLock = new object();

        public FileCache(string folder)
        {
            if (string.IsNullOrEmpty(folder))
                throw new ArgumentNullException(nameof(folder));
            Folder = System.IO.Path.GetFullPath(folder);
            Directory.CreateDirectory(Folder);
        }

        public string Folder { get; }

        /// <summary>Copies a file into the cache; the id is the MD5 of its content plus its extension, so equal files share one id.</summary>
        /// <param name="autoCreatePath">Create the cache folder if it went missing.</param>
        public string AddFile(string filePath, bool autoCreatePath = true)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException(string.Format("File {0} not found.", filePath), filePath);

            using (var stream = File.OpenRead(filePath))
                return AddFile(System.IO.Path.GetExtension(filePath), stream, autoCreatePath);
        }

        /// <summary>Stores the rest of the stream; the id is the MD5 of the content plus the extension (given with or without the dot).</summary>
        public string AddFile(string extension, Stream stream, bool autoCreatePath = true)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));

            using (var buffer = new MemoryStream())
            {
                stream.CopyTo(buffer);
                buffer.Position = 0;
                extension = (extension ?? string.Empty).TrimStart('.').ToLowerInvariant();
                var id = Common.CalculateMD5(buffer) + (extension.Length > 0 ? "." + extension : string.Empty);
                if (!FileExists(id))
                    AddFileWithId(id, buffer, autoCreatePath);
                return id;
            }
        }

        /// <summary>Stores the rest of the stream under the id, replacing a file with that id.</summary>
        public void AddFileWithId(string id, Stream stream, bool autoCreatePath = true)
        {
            WriteToStream(id, target => stream.CopyTo(target), autoCreatePath);
        }

        /// <summary>Copies the file into the cache under the id, replacing a file with that id.</summary>
        public void AddFileWithId(string id, string filePath, bool autoCreatePath = true)
        {
            using (var stream = File.OpenRead(filePath))
                AddFileWithId(id, stream, autoCreatePath);
        }

        /// <summary>Lets the writer fill the file of the id; the file appears only when the writer completed.</summary>
        public void WriteToStream(string id, Action<Stream> writer, bool autoCreatePath = true)
        {
            var path = GetPath(id);
            if (autoCreatePath)
                Directory.CreateDirectory(Folder);

            var temporary = path + "." + Guid.NewGuid().ToString("N") + ".tmp";
            try
            {
                using (var target = new FileStream(temporary, FileMode.CreateNew, FileAccess.Write))
                    writer(target);
                lock (_replaceLock)
                {
                    if (File.Exists(path))
                        File.Delete(path);
                    File.Move(temporary, path);
                }
            }
            finally
            {
                if (File.Exists(temporary))
                    File.Delete(temporary);
                ForgetParams(id);
            }
        }

        public bool FileExists(string id)
        {
            return IsValidId(id) && File.Exists(System.IO.Path.Combine(Folder, id));
        }

        /// <summary>A read stream of the file, or null when the cache has no file with the id.</summary>
        /// <param name="updateAccessTime">Record the access as the file's last access time.</param>
        public Stream GetReadStream(string id, bool updateAccessTime = false)
        {
            if (!FileExists(id))
                return null;
            var path = GetPath(id);
            if (updateAccessTime)
                File.SetLastAccessTimeUtc(path, DateTime.UtcNow);
            return new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite | FileShare.Delete);
        }

        /// <summary>The path of the cached file (it need not exist).</summary>
        public string GetFilePath(string id)
        {
            return GetPath(id);
        }

        public void RemoveFile(string id)
        {
            var path = GetPath(id);
            if (File.Exists(path))
                File.Delete(path);
            ForgetParams(id);
        }

        public void RemoveFilesWithPrefix(string prefix)
        {
            if (string.IsNullOrEmpty(prefix) || !Directory.Exists(Folder))
                return;
            foreach (var path in Directory.GetFiles(Folder)
                         .Where(p => System.IO.Path.GetFileName(p).StartsWith(prefix, StringComparison.Ordinal)))
            {
                RemoveFile(System.IO.Path.GetFileName(path));
            }
        }

        /// <summary>Size, resolution and format of the cached image (of one page of a multi-page file); read once, then remembered.</summary>
        public SourceImageParams GetSourceImageParams(string id, int pageIndex = 0)
        {
            if (!FileExists(id))
                throw new FileStorageException(string.Format(Localization.FileNotFound, id));

            return _imageParams.GetOrAdd(id + "|" + pageIndex, key =>
            {
                using (var stream = GetReadStream(id, false))
                {
                    return new SourceImageParams(stream, pageIndex);
                }
            });
        }

        private void ForgetParams(string id)
        {
            foreach (var key in _imageParams.Keys.Where(k => k.StartsWith(id + "|", StringComparison.Ordinal)))
                _imageParams.TryRemove(key, out _);
        }

        private string GetPath(string id)
        {
            if (!IsValidId(id))
                throw new FileStorageException(string.Format(Localization.InvalidFileId, id));
            return System.IO.Path.Combine(Folder, id);
        }

        /// <summary>An id is a plain file name: no folders, no "..", no characters a file name cannot hold.</summary>
        private static bool IsValidId(string id)
        {
            return !string.IsNullOrEmpty(id) && id != "." && id != ".." &&
                   id.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) < 0 && id.IndexOfAny(new[] { '/', '\\' }) < 0;
        }
    }

    public class SourceImageParams
    {
        public SourceImageParams()
        {
        }

        /// <summary>Reads the parameters of an image (of one page of a multi-page file) from a stream.</summary>
        public SourceImageParams(Stream stream, int pageIndex = 0)
        {
            using (var reader = new CcImageReader(stream, pageIndex))
            {
                Width = reader.Width;
                Height = reader.Height;
                DpiX = reader.DpiX;
                DpiY = reader.DpiY;
                FileFormat = reader.FileFormat;
                PixelFormat = reader.PixelFormat;
                PageCount = reader.PageCount;
            }
        }

        public SourceImageParams(int width, int height, float dpiX, float dpiY, Codecs.FileFormat fileFormat,
            PixelFormat pixelFormat = null, int pageCount = 1)
        {
            Width = width;
            Height = height;
            DpiX = dpiX;
            DpiY = dpiY;
            FileFormat = fileFormat;
            PixelFormat = pixelFormat;
            PageCount = pageCount;
        }

        public int Width { get; set; }

        public int Height { get; set; }

        public float DpiX { get; set; }

        public float DpiY { get; set; }

        public Codecs.FileFormat FileFormat { get; set; }

        public PixelFormat PixelFormat { get; set; }

        public int PageCount { get; set; }
    }
}
