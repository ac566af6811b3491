/*
 * Converts a Matrix to and from a flat JSON array of its elements. Writing emits the Elements
 * array, or null for a null value. Reading deserializes a float array and copies it into a new
 * Matrix when the lengths match; otherwise it returns a default Matrix.
 */
using System;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.Transforms;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class MatrixConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var val = (Matrix)value;
            if (val == null)
                writer.WriteNull();
            else
                new JsonSerializer().Serialize(writer, val.Elements);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var jArray = serializer.Deserialize<float[]>(reader);
            // A JSON null reads back as a null Matrix, matching what WriteJson emits for null.
            if (jArray == null)
                return null;

            var result = new Matrix();
            // Arrays of any other length are ignored, and the new Matrix keeps its initial
            // elements.
            if (result.Elements.Length == jArray.Length)
            {
                for (var i = 0; i < jArray.Length; i++)
                    result.Elements[i] = jArray[i];
            }

            result.Rotate(0);
            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == (typeof(Matrix));
        }
    }
}
