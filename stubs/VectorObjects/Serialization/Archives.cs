// Stand-in for the vector-object library: state files as tar archives of named files (over SharpZipLib), and the shared store of state resources.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Text;
using ICSharpCode.SharpZipLib.Tar;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization
{
    /// <summary>An archive read from a stream: its files, found by name.</summary>
    public abstract class BaseArchive : ISerializableStorage, IDisposable
    {
        /// <summary>Reads the archive in the stream (from its current position); the stream stays open.</summary>
        public static BaseArchive CreateArchive(Stream stream)
        {
            return new TarArchive(stream, TarArchive.Mode.Reading);
        }

        public abstract void AddFileWithId(string id, Stream stream, bool autoCreatePath = true);

        public abstract bool FileExists(string id);

        public abstract Stream GetReadStream(string id, bool updateAccessTime = false);

        public virtual void Dispose()
        {
        }
    }

    /// <summary>A tar archive: written entry by entry, or read whole into memory.</summary>
    public class TarArchive : BaseArchive
    {
        public enum Mode
        {
            Reading,
            Writing
        }

        private readonly Mode _mode;
        private readonly Dictionary<string, byte[]> _files = new Dictionary<string, byte[]>(StringComparer.Ordinal);
        private readonly TarOutputStream _output;

        public TarArchive(Stream stream, Mode mode)
        {
            if (stream == null)
                throw new ArgumentNullException(nameof(stream));
            _mode = mode;
            if (mode == Mode.Writing)
            {
                _output = new TarOutputStream(stream, Encoding.UTF8) {IsStreamOwner = false};
                return;
            }

            using (var input = new TarInputStream(stream, Encoding.UTF8) {IsStreamOwner = false})
            {
                TarEntry entry;
                while ((entry = input.GetNextEntry()) != null)
                {
                    if (entry.IsDirectory)
                        continue;
                    using (var content = new MemoryStream())
                    {
                        input.CopyEntryContents(content);
                        _files[entry.Name] = content.ToArray();
                    }
                }
            }
        }

        public override void AddFileWithId(string id, Stream stream, bool autoCreatePath = true)
        {
            if (_mode != Mode.Writing)
                throw new InvalidOperationException("The archive was opened for reading.");

            using (var content = new MemoryStream())
            {
                stream.CopyTo(content);
                var entry = TarEntry.CreateTarEntry(id);
                entry.Size = content.Length;
                entry.ModTime = DateTime.UtcNow;
                _output.PutNextEntry(entry);
                content.Position = 0;
                content.CopyTo(_output);
                _output.CloseEntry();
            }
            _files[id] = null;
        }

        public override bool FileExists(string id)
        {
            return id != null && _files.ContainsKey(id);
        }

        public override Stream GetReadStream(string id, bool updateAccessTime = false)
        {
            if (_mode != Mode.Reading)
                throw new InvalidOperationException("The archive was opened for writing.");
            return id != null && _files.TryGetValue(id, out var content) ? new MemoryStream(content, false) : null;
        }

        public override void Dispose()
        {
            if (_output != null)
                _output.Close();
        }
    }

    /// <summary>
    /// The shared store of the resources (images, paths) of optimized states: a file cache in the folder
    /// of the appSettings key StateStorageFolder (default ~/App_Data/StateStorage).
    /// </summary>
    public class StateStorage : FileCache
    {
        public StateStorage()
            : base(Configuration.GetAbsolutePath(ConfigurationManager.AppSettings["StateStorageFolder"] ?? "~/App_Data/StateStorage"))
        {
        }
    }
}
