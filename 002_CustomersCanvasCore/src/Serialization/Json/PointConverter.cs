/*
 * Writes a Point as a JSON object with integer X and Y members and reads it back from such an
 * object.
 */
using System;
using System.Drawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class PointConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var point = (Point)value;
            // A JObject passed to Serialize is written as it is, so Point(3, 4) becomes
            // {"X":3,"Y":4}.
            serializer.Serialize(writer, new JObject
            {
                { "X", point.X },
                { "Y", point.Y }
            });
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var jObject = serializer.Deserialize<JObject>(reader);
            // Both X and Y must be present and convertible to int. Otherwise, the explicit
            // conversion throws.
            return new Point((int)jObject["X"], (int)jObject["Y"]);
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(Point);
        }
    }
}
