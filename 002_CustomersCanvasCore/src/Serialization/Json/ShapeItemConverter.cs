using System.IO;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimplePolygraphy.Code;
using ISerializableStorage = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.ISerializableStorage;
using System.Text;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class ShapeItemConverter : ItemConverter
    {
        private const string _typePropertyName = "$type";

        private const string _sourcePathPropertyName = "sourcePath";

        /// <summary>
        /// This is a limit in bytes of UTF-8 SVG path text, not in characters.
        /// </summary>
        private const int _maxPathLength = 15360;

        private const string _sourcePathFileExtension = "txt";

        private readonly ISerializableStorage _runTimeStorage;

        private readonly ISerializableStorage _serializationStorage;

        public ShapeItemConverter(ISerializableStorage runTimeStorage = null, ISerializableStorage serializationStorage = null)
        {
            _serializationStorage = serializationStorage;
            _runTimeStorage = runTimeStorage;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var shape = (ShapeItem) value;

            // For example, SVG text that encodes to 20000 bytes, with run-time storage present,
            // takes the external branch. Text of 10000 bytes, or any size without run-time
            // storage, goes to the base writer.
            var buffer = Encoding.UTF8.GetBytes(shape.SourcePath.ToSvgString());

            if (buffer.Length > _maxPathLength && _runTimeStorage != null)
            {
                string stub;
                using (var stream = new MemoryStream(buffer))
                {
                    // The id is the MD5 of the path bytes plus ".txt", so identical paths map to
                    // one stored file.
                    stub = Common.CalculateMD5(stream) + '.' + _sourcePathFileExtension;
                    _runTimeStorage.AddFileWithId(stub, stream);
                }
                // SourcePathId is set on the shape object itself, so it goes into the JSON and
                // stays set after this call.
                shape.SourcePathId = stub;

                // This converter is removed while JObject.FromObject runs, so serializing the same
                // ShapeItem does not reenter WriteJson. The finally block restores it even on
                // failure; Add places it at the end of the converter list.
                serializer.Converters.Remove(this);
                try
                {
                    var jObject = JObject.FromObject(shape, serializer);
                    // The full path is replaced by a rectangle built from SourceRectangle.
                    // ReadJson swaps the stored path back in.
                    jObject[_sourcePathPropertyName] = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path.CreateRectanglePath(shape.SourceRectangle).ToSvgString();
                    jObject[_typePropertyName] = shape.GetType().Name;
                    jObject.WriteTo(writer);
                }
                finally
                {
                    serializer.Converters.Add(this);
                }

                // Only run when serialization storage is present and lacks the file, so repeated
                // saves do not copy it again.
                if (_serializationStorage != null && !_serializationStorage.FileExists(stub))
                {
                    using (var stream = _runTimeStorage.GetReadStream(stub))
                    {
                        _serializationStorage.AddFileWithId(stub, stream);
                    }
                }
            }
            else
            {
                base.WriteJson(writer, value, serializer);
            }
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            var item = base.ReadJson(reader, objectType, existingValue, serializer);
            var shapeItem = item as ShapeItem;
            if (shapeItem != null && shapeItem.SourcePathId != null && _runTimeStorage != null)
            {
                var pathId = shapeItem.SourcePathId;
                // Serialization storage feeds run-time storage first, so the text below is always
                // read from run-time storage.
                if (_serializationStorage != null && _serializationStorage.FileExists(pathId))
                {
                    if (!_runTimeStorage.FileExists(pathId))
                    {
                        using (var stream = _serializationStorage.GetReadStream(pathId))
                        {
                            _runTimeStorage.AddFileWithId(pathId, stream);
                        }
                    }
                }

                if (_runTimeStorage.FileExists(pathId))
                {
                    using (var stream = _runTimeStorage.GetReadStream(pathId))
                    {
                        using (var reader2 = new StreamReader(stream))
                        {
                            string svgPath = reader2.ReadToEnd();
                            shapeItem.SourcePath = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path.FromSvgString(svgPath);
                        }
                    }
                }
                else
                {
                    // A referenced path file found in neither storage fails deserialization.
                    throw new FileStorageFileNotFound(string.Format("Path with id {0} not found in storage {1}!", pathId, _runTimeStorage.GetType()));
                }
            }
            return item;
        }

        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof (ShapeItem);
        }
    }
}
