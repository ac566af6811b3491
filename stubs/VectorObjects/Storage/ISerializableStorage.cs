// Stand-in for the vector-object library: a store of named files used while (de)serialising states.
using System.IO;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization
{
    public interface ISerializableStorage
    {
        /// <summary>Stores the rest of the stream (from its current position) under the id, replacing an existing file.</summary>
        /// <param name="autoCreatePath">Create the storage's folder if it is missing.</param>
        void AddFileWithId(string id, Stream stream, bool autoCreatePath = true);

        bool FileExists(string id);

        /// <summary>A read stream of the file with the id, or null when there is none.</summary>
        /// <param name="updateAccessTime">Record the access as the file's last access time.</param>
        Stream GetReadStream(string id, bool updateAccessTime = false);
    }
}
