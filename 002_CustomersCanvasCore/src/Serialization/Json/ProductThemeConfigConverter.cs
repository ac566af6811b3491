/*
 * Converts a ProductThemeConfig to and from a JSON object keyed by entry name. Writing emits one
 * property per pair and leaves each value to the serializer. Reading takes a string value as a
 * colour and an object value as ItemData, read with the same serializer, and rejects anything
 * else. Every reading failure, including that rejection, comes out as
 * ProductThemeConfigSerializationException with the cause inside.
 */
using System;
using CustomersCanvas.Core.Exceptions;
using CustomersCanvas.Core.ProductModel;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    /// <summary>
    /// A theme is a JSON object whose values are colours (strings) or item data (objects).
    /// </summary>
    public class ProductThemeConfigConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartObject();
            // The cast relies on CanConvert, which admits only ProductThemeConfig.
            foreach (var pair in (ProductThemeConfig) value)
            {
                writer.WritePropertyName(pair.Key);
                serializer.Serialize(writer, pair.Value);
            }
            writer.WriteEndObject();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var theme = new ProductThemeConfig();
            try
            {
                foreach (var property in JObject.Load(reader).Properties())
                {
                    switch (property.Value.Type)
                    {
                        case JTokenType.String:
                            // A colour is kept as its raw string; it is not parsed or checked
                            // here.
                            theme[property.Name] = property.Value.Value<string>();
                            break;
                        case JTokenType.Object:
                            theme[property.Name] = property.Value.ToObject<ItemData>(serializer);
                            break;
                        default:
                            // Numbers, arrays, booleans and nulls all land here, so one entry such
                            // as "main": 5 fails the whole theme.
                            throw new JsonSerializationException($"Theme value '{property.Name}' is neither a colour nor item data");
                    }
                }
            }
            catch (Exception e)
            {
                throw new ProductThemeConfigSerializationException("Cannot read the product theme", e);
            }

            return theme;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ProductThemeConfig);
        }
    }
}
