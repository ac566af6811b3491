using System;
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using ColorConverter = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer.ColorConverter;

namespace CustomersCanvas.Core.Serialization.Json
{
    /// <summary>
    /// Reads and writes a product in camelCase JSON with the converters of its parts: items by "$type",
    /// the upgrades of older versions, image and path data kept in the serialization storage, and the
    /// program's colour converter when the caller hands none in.
    /// </summary>
    public class ProductJsonConverter : JsonConverter
    {
        public delegate ProductJsonConverter Factory(ISerializableStorage serializationStorage);

        private readonly ISerializableStorage _serializationStorage;

        public ProductJsonConverter(ISerializableStorage serializationStorage = null)
        {
            _serializationStorage = serializationStorage;
        }

        /// <summary>
        /// Upgrade converters come first, so that they read before the converters of the same types; a
        /// converter that cannot write is left out when writing.
        /// </summary>
        protected virtual IEnumerable<JsonConverter> CreateConverters()
        {
            var runTimeStorage = Configuration.FileCache;
            return new JsonConverter[]
            {
                new PlaceholderItemUpgradeConverter(),
                new PlainTextItemUpgradeConverter(),
                new PathBoundedTextItemUpgradeConverter(),
                new ShapeItemUpgradeConverter(),
                new SurfaceConverter(),
                new PlaceholderItemConverter(),
                new ShapeItemConverter(runTimeStorage, _serializationStorage),
                new ItemConverter(),
                new ImageSourceConverter(runTimeStorage, _serializationStorage),
                new MockupContainerConverter(),
                new PrintAreaContainerConverter(),
                new PathConverter(),
                new PointConverter(),
                new PointFConverter(),
                new MatrixConverter(),
                new Product.MarginConverter()
            };
        }

        private JsonSerializer CreateSerializer(JsonSerializer outer, bool writing)
        {
            var serializer = new JsonSerializer
            {
                ContractResolver = new CamelCasePropertyNamesContractResolver(),
                ReferenceLoopHandling = ReferenceLoopHandling.Ignore
            };
            var converters = CreateConverters().Concat(outer.Converters.Where(x => x != this)).ToList();
            if (!converters.OfType<ColorConverter>().Any())
                converters.Add(Injector.Instance.Resolve<ColorConverter>());

            foreach (var converter in converters)
            {
                if (writing ? converter.CanWrite : converter.CanRead)
                    serializer.Converters.Add(converter);
            }

            return serializer;
        }

        /// <summary>
        /// The product's tags (its components leave them out of their JSON) go with it as "tags": a saved state keeps
        /// the user's tag that the state list and the tags call read.
        /// </summary>
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var inner = CreateSerializer(serializer, true);
            var json = JObject.FromObject(value, inner);
            var tags = (value as Model.Product)?.Tags;
            if (tags?.Count > 0)
                json["tags"] = JObject.FromObject(tags, inner);
            json.WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;
            var inner = CreateSerializer(serializer, false);
            var json = JObject.Load(reader);
            var tags = json["tags"] as JObject;
            json.Remove("tags");
            var result = json.ToObject(objectType, inner);
            foreach (var tag in tags?.Properties() ?? Enumerable.Empty<JProperty>())
                ((Model.Product) result).Tags[tag.Name] = tag.Value.ToObject<object>(inner);
            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Model.Product).IsAssignableFrom(objectType);
        }
    }
}
