/*
 * Holds the products of a request, each either a saved state id or an inline product definition,
 * and reads and writes them as JSON. On reading, a string becomes a state id and an object becomes
 * a definition; the object's compact JSON text is kept as well. On writing, WriteJson emits the
 * state id first if there is one, else the kept JSON text as a raw value, else the serialized
 * definition. A single value not wrapped in an array is read as a one-item list.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimplePolygraphy.Code.IframeApiModel;

namespace SimplePolygraphy.Code.Model
{
    /// <summary>
    /// One product of a preview or hi-res request: a saved state id or an inline product definition (with its json)
    /// </summary>
    public class ProductDefinitionsItem
    {
        public string StateId { get; set; }
        public ProductDefinition ProductDefinition { get; set; }
        /// <summary>
        /// The item's JSON text as it was read; WriteJson writes it back in preference to
        /// serializing ProductDefinition again.
        /// </summary>
        public string ProductDefinitionJson { get; set; }
    }

    public class ProductDefinitionsCollection : IEnumerable<ProductDefinitionsItem>
    {
        private readonly List<ProductDefinitionsItem> _items = new List<ProductDefinitionsItem>();

        public void Add(ProductDefinitionsItem item)
        {
            _items.Add(item);
        }

        public IEnumerator<ProductDefinitionsItem> GetEnumerator()
        {
            return _items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Reads "productDefinitions": an array (or a single value) whose items are state ids (strings) or product definitions (objects)
    /// </summary>
    public class ProductDefinitionsCollectionConverter : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ProductDefinitionsCollection);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            // A JSON null gives a null collection, not an empty one.
            if (token.Type == JTokenType.Null)
                return null;

            var result = new ProductDefinitionsCollection();
            // For example, "abc" becomes one item with StateId "abc", and ["abc", {...}] becomes
            // two items in that order. Numbers, booleans and nested arrays throw.
            foreach (var itemToken in token is JArray array ? (IEnumerable<JToken>) array : new[] {token})
            {
                if (itemToken.Type == JTokenType.String)
                    result.Add(new ProductDefinitionsItem {StateId = itemToken.Value<string>()});
                else if (itemToken.Type == JTokenType.Object)
                    result.Add(new ProductDefinitionsItem
                    {
                        ProductDefinition = itemToken.ToObject<ProductDefinition>(serializer),
                        ProductDefinitionJson = itemToken.ToString(Formatting.None)
                    });
                else
                    throw new JsonSerializationException($"Unexpected product definition: {itemToken.Type}");
            }
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            writer.WriteStartArray();
            foreach (var item in (ProductDefinitionsCollection) value)
            {
                // If several properties are set, StateId wins, then the JSON text; an item with
                // neither is written by serializing ProductDefinition.
                if (item.StateId != null)
                    writer.WriteValue(item.StateId);
                else if (item.ProductDefinitionJson != null)
                    writer.WriteRawValue(item.ProductDefinitionJson);
                else
                    serializer.Serialize(writer, item.ProductDefinition);
            }
            writer.WriteEndArray();
        }
    }
}
