/*
 * Writes items with a "$type" property holding the class's short name. When reading, it looks that
 * name up in Item's namespace to pick the concrete class. In both directions the converter takes
 * itself off the serializer for the inner call and puts itself back in finally. This keeps the
 * inner call from picking this converter again and recursing.
 */
using System;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    /// <summary>
    /// Writes an item with its class name in "$type" and reads it back as that class.
    /// </summary>
    public class ItemConverter : JsonConverter
    {
        private const string _typePropertyName = "$type";

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Converters.Remove(this);
            try
            {
                var jObject = JObject.FromObject(value, serializer);
                // Only the short class name is stored, so any item class read back must live in
                // Item's namespace.
                jObject[_typePropertyName] = value.GetType().Name;
                jObject.WriteTo(writer);
            }
            finally
            {
                serializer.Converters.Add(this);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var jObject = JObject.Load(reader);
            var typeName = jObject[_typePropertyName]?.Value<string>();
            // Without "$type" the declared type is used. An unknown name throws, because
            // Type.GetType is called with throwOnError set to true.
            var itemType = typeName == null ? objectType : Type.GetType($"{typeof(Item).Namespace}.{typeName}", true);

            serializer.Converters.Remove(this);
            try
            {
                return jObject.ToObject(itemType, serializer);
            }
            finally
            {
                serializer.Converters.Add(this);
            }
        }

        /// <summary>
        /// Placeholders and shapes have converters of their own, which write "$type" themselves.
        /// </summary>
        public override bool CanConvert(Type objectType)
        {
            return typeof(BaseItem).IsAssignableFrom(objectType) && objectType != typeof(PlaceholderItem) && objectType != typeof(ShapeItem);
        }
    }
}
