/*
 * Writes a PointF as a plain object with lower-case x and y. The converter is write-only, because
 * CanRead is false.
 */
using System.Drawing;
using Newtonsoft.Json;
using System;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class PointFConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var point = (PointF) value;
            // A fresh serializer is used, so the caller's converters and settings do not affect
            // the output.
            new JsonSerializer().Serialize(writer, new
            {
                x = point.X,
                y = point.Y
            });
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof (PointF);
        }

        /// <summary>
        /// With CanRead false, Json.NET never calls ReadJson, so the exception there is not reached
        /// through normal deserialization.
        /// </summary>
        public override bool CanRead
        {
            get { return false; }
        }
    }
}
