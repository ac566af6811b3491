/*
 * Lets Json.NET read a double field that may arrive as null, an empty string or text, and writes
 * it back as a plain number.
 */
using System;
using System.Globalization;
using Newtonsoft.Json;

namespace StorageStatsLib.Converters
{
    public class NullOrEmptyStringToDoubleConverter : JsonConverter
    {
        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            // Null or "" yields 0; anything else parses in invariant culture, so "1234.5" reads as
            // 1234.5 on any locale.
            return string.IsNullOrEmpty(reader.Value?.ToString()) ? 0d : Convert.ToDouble(reader.Value, CultureInfo.InvariantCulture);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteValue((double) value);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof (double);
        }
    }
}
