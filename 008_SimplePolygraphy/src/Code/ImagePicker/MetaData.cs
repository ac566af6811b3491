using System.IO;

namespace SimplePolygraphy.Code.ImagePicker
{
    /// <summary>
    /// Some additional information about image.
    /// </summary>
    public class MetaData
    {
        /// <summary>
        /// Image width.
        /// </summary>
        public float Width;

        /// <summary>
        /// Image height.
        /// </summary>
        public float Height;

        /// <summary>
        /// Creation date of the image.
        /// </summary>
        public double DateCreated;

        /// <summary>
        /// The file identifier from storage that specified this image.
        /// </summary>
        public string SourceStorageId;

        /// <summary>
        /// Flag indicating whether image file type is vector or not.
        /// </summary>
        public bool IsVector;

        /// <summary>
        /// The page count.
        /// </summary>
        public int PageCount;

        /// <summary>
        /// The calculated width of the shape.
        /// </summary>
        public float ShapeWidth;

        /// <summary>
        /// Newtonsoft leaves a member at its initialised value when the JSON has no such property,
        /// so files written without this flag load with editing enabled.
        /// </summary>
        public bool EditingEnabled = true;

        /// <summary>
        /// The calculated height of the shape.
        /// </summary>
        public float ShapeHeight;

        /// <summary>
        /// Saves to file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        public void SaveToFile(string filePath)
        {
            // The false argument overwrites rather than appends, so a shorter JSON leaves no
            // trailing bytes from the previous content.
            using (var fileWriter = new StreamWriter(filePath, false))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                serializer.Serialize(fileWriter, this);
            }
        }

        /// <summary>
        /// Loads from file.
        /// </summary>
        /// <param name="filePath">The file path.</param>
        /// <returns></returns>
        public static MetaData LoadFromFile(string filePath)
        {
            // Here false turns off byte-order-mark detection rather than append mode; the file is
            // read as UTF-8.
            using (var fileReader = new StreamReader(filePath, false))
            {
                var serializer = new Newtonsoft.Json.JsonSerializer();
                // An empty file deserialises to null, so callers must handle a null result.
                return serializer.Deserialize(fileReader, typeof(MetaData)) as MetaData;
            }
        }
    }
}
