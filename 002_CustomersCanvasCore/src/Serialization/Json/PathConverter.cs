/*
 * Stores a Path as an SVG path string. An empty path is written as JSON null, and a JSON null
 * reads back as a new empty Path rather than null, so emptiness survives a round trip.
 */
using System;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class PathConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var pathVal = (Path)value;
            if (pathVal.IsEmpty)
            {
                writer.WriteNull();
                return;
            }

            new JsonSerializer().Serialize(writer, pathVal.ToSvgString());
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return new Path();

            // Deserialize without a type gives the raw token value. ToString yields its text for
            // Path.FromSvgString to parse.
            var pathStr = serializer.Deserialize(reader).ToString();
            return Path.FromSvgString(pathStr);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Path);
        }
    }
}
