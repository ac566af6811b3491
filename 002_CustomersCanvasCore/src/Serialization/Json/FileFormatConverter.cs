/*
 * Converts Graphics Mill FileFormat values to and from JSON strings: writing stores the value's
 * ToString text, and reading matches enum names case-insensitively, with "jpg" accepted as a
 * spelling of jpeg.
 */
using System;
using Aurigma.GraphicsMill.Codecs;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class FileFormatConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value.ToString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.Value == null)
                return null;

            string format = reader.Value.ToString();

            if (String.Equals(format, "jpg", StringComparison.InvariantCultureIgnoreCase))
                format = "jpeg";

            FileFormat fileFormat;

            // Unparsable names and Unknown both fall back to existingValue; without one, the
            // result is Unknown for a plain FileFormat target and null for any other target type.
            return Enum.TryParse(format, true, out fileFormat) && fileFormat != FileFormat.Unknown
                ? fileFormat
                : existingValue ?? (objectType == typeof(FileFormat) ? FileFormat.Unknown : (FileFormat?)null);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(FileFormat);
        }
    }
}
