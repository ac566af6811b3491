/*
 * Converts image source values to and from JSON and moves the image files between a run-time
 * storage and a serialization storage. On write, the image is first copied into serialization
 * storage if it is not already there, and then its id and size metadata are emitted. On read,
 * either an object or a bare id string is accepted. If the file exists in serialization storage,
 * it is either copied into run-time storage under the same id, or re-encoded with its EXIF
 * orientation entry reset and stored in the file cache under a new id.
 */
using System;
using System.IO;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimplePolygraphy.Code;
using System.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class ImageSourceConverter : JsonConverter
    {
        /// <summary>
        /// The key under which the EXIF dictionary is inspected and rewritten. ReadJson counts an
        /// image as oriented when the first item stored here has text other than "1".
        /// </summary>
        private const long _exifOrientationKey = 0xF0000112;

        private readonly ISerializableStorage _runTimeStorage;
        private readonly ISerializableStorage _serializationStorage;

        /// <summary>
        /// Both storages are optional. Unless both are given, WriteJson copies no file and ReadJson
        /// returns the stored id unchanged.
        /// </summary>
        public ImageSourceConverter(ISerializableStorage runTimeStorage = null, ISerializableStorage serializationStorage = null)
        {
            _serializationStorage = serializationStorage;
            _runTimeStorage = runTimeStorage;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var source = (ImageItem.ImageSource) value;
            // The id returned here is used both as the storage key and as the "id" value written
            // below.
            var imagePath = source.CacheImageSource();
            //cache image to the storage only when serialization storage is present
            if (!String.IsNullOrEmpty(imagePath) && _serializationStorage != null  && _runTimeStorage != null && !_serializationStorage.FileExists(imagePath))
            {
                // A file missing from run-time storage throws FileStorageFileNotFound, so
                // serialization stops instead of writing an id that has no copied file.
                if (!_runTimeStorage.FileExists(imagePath))
                {
                    throw new FileStorageFileNotFound(string.Format("Image with id {0} not found in storage {1}!", imagePath, _runTimeStorage.GetType()));
                }
                using (var stream = _runTimeStorage.GetReadStream(imagePath, true))
                {
                    _serializationStorage.AddFileWithId(imagePath, stream, true);
                }
            }

            // ReadJson matches keys case-sensitively against lower camel names such as "width" and
            // "pageIndex". It has no case for DpiX or DpiY, so those are not read back.
            serializer.Serialize(writer, new
            {
                id = imagePath,
                source.Width,
                source.Height,
                source.DpiX,
                source.DpiY,
                source.IsVector,
                source.PageIndex,
                source.Origin
            });
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            string imagePath = null;
            int? width = null;
            int? height = null;
            // These defaults hold when the object omits a key, and for the bare string form.
            var isVector = false;
            var pageIndex = 0;
            CustomersCanvas.Core.ProductModel.Items.ImageItem.SourceOrigin origin = null;
            var ignoreExifRotate = false;

            // support both, old and new formats
            if (reader.TokenType == JsonToken.StartObject)
            {
                // The whole object is loaded first, so keys may come in any order. Unknown keys
                // simply fall through the switch.
                var jObj = serializer.Deserialize(reader) as JObject;
                foreach (var prop in jObj)
                {
                    var propName = prop.Key;
                    switch (propName)
                    {
                        case "id":
                            imagePath = prop.Value.Value<string>();
                            break;
                        case "width":
                            width = prop.Value.Value<int?>();
                            break;
                        case "height":
                            height = prop.Value.Value<int?>();
                            break;
                        case "isVector":
                            // A null value counts as false.
                            isVector = prop.Value.Value<bool?>() ?? false;
                            break;
                        case "pageIndex":
                            pageIndex = prop.Value.Value<int>();
                            break;
                        case "origin":
                            origin = prop.Value.ToObject<CustomersCanvas.Core.ProductModel.Items.ImageItem.SourceOrigin>();
                            break;
                        case "ignoreExifRotate":
                            ignoreExifRotate = prop.Value.Value<bool?>() ?? false;
                            break;
                    }
                }
            }
            else if (reader.TokenType == JsonToken.String)
            {
                // A bare string is taken as the id alone; every other field keeps its default.
                imagePath = (string) reader.Value;
            }

            //getting image to cache only if serialization storage is present and image is no in cache, else return sourcewith existing image path (it will be restored after by serializer)
            if (!String.IsNullOrEmpty(imagePath) && _serializationStorage != null && _runTimeStorage != null && _serializationStorage.FileExists(imagePath))
            {
                var orientedFlag = false;
                // The file is opened here only to read its EXIF. It is opened again further down
                // because this reader is disposed at the end of the block.
                using (var stream = _serializationStorage.GetReadStream(imagePath, true))
                {
                    using (var imageReader = ImageReader.Create(stream))
                    {
                        // Missing EXIF or a missing key both count as not oriented.
                        orientedFlag = imageReader.Exif != null && imageReader.Exif.Contains(_exifOrientationKey) && ((object[]) imageReader.Exif.GetItemArray(_exifOrientationKey))[0].ToString() != "1";
                    }
                }

                // The file is copied unchanged under the same id unless the state asks to ignore
                // EXIF rotation on an image that is oriented. For example, ignoreExifRotate false
                // always copies; ignoreExifRotate true with the entry equal to "1" also copies.
                if (!ignoreExifRotate || !orientedFlag)
                {
                    if (!_runTimeStorage.FileExists(imagePath))
                    {
                        using (var stream = _serializationStorage.GetReadStream(imagePath, true))
                        {
                            _runTimeStorage.AddFileWithId(imagePath, stream, true);
                        }
                    }
                }
                else
                {
                    using (var stream = _serializationStorage.GetReadStream(imagePath, true))
                    {
                        using (var imageReader = ImageReader.Create(stream))
                        {
                            using (var ms = new MemoryStream())
                            {
                                var exifDictionary = imageReader.Exif;
                                // The entry is overwritten in the dictionary taken from the
                                // reader, which then goes to the writer.
                                exifDictionary.SetItemArray(_exifOrientationKey,
                                    new object[] {(byte) 1});
                                ImageWriter imageWriter;

                                // JPEG and TIFF get their dedicated writers. Any other format goes
                                // through ImageWriter.Create and logs a warning.
                                switch (imageReader.FileFormat)
                                {
                                    case FileFormat.Jpeg:
                                        imageWriter = new JpegWriter(ms);
                                        break;
                                    case FileFormat.Tiff:
                                        imageWriter = new TiffWriter(ms);
                                        break;
                                    default:
                                        imageWriter = ImageWriter.Create(imageReader.FileFormat, ms);
                                        Configuration.Logger.Warning(string.Format("Unknown file format type: '{0}'",
                                            imageReader.FileFormat));
                                        break;
                                }

                                //set EXIF only to tiff and jpeg
                                var metadataWriter = imageWriter as IMetadataWriter;
                                // Only writers implementing IMetadataWriter receive the changed
                                // EXIF. For other formats the entry change is not written.
                                if (metadataWriter != null)
                                    metadataWriter.Exif = exifDictionary;
                                try
                                {
                                    Pipeline.Run(imageReader + imageWriter);
                                }
                                catch (JpegMarkerException ex) when (metadataWriter != null)
                                {
                                    Configuration.Logger.Warning(string.Format("Unable to update EXIF: {0}", ex.Message));

                                    //can't transfer EXIF
                                    var newExifDictionary = new ExifDictionary();
                                    metadataWriter.Exif = newExifDictionary;

                                    Pipeline.Run(imageReader + imageWriter);
                                }
                                finally
                                {
                                    // The writer is disposed before the memory stream is read.
                                    imageWriter.Dispose();
                                }

                                // Rewind so AddFile reads the encoded image from its start.
                                ms.Position = 0;

                                // The re-encoded image goes to Configuration.FileCache rather than
                                // run-time storage, and the id returned here replaces the original
                                // id in the result.
                                imagePath = Configuration.FileCache.AddFile(Common.GetImageExtension(imageReader.FileFormat), ms, true);
                            }
                        }
                    }
                }
            }        

            // Width and height stay null when the JSON omits them.
            return new CustomersCanvas.Core.ProductModel.Items.ImageItem.ImageSource(imagePath, width, height, isVector, pageIndex, origin);
        }

        public override bool CanConvert(System.Type checkType)
        {
            // This matches the exact type only; subclasses are not handled.
            return checkType == typeof (CustomersCanvas.Core.ProductModel.Items.ImageItem.ImageSource);
        }
    }
}
