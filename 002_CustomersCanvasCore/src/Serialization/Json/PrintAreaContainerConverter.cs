using System;
using CustomersCanvas.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    /// <summary>
    /// Reads a print area's container as the kind its "type" names (SpotColorContainer, TextureContainer), so that
    /// a cached product or a saved state keeps its preview colours and textures; writing is left to the serializer.
    /// </summary>
    internal class PrintAreaContainerConverter : JsonConverter
    {
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(PrintAreaContainer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
                return null;

            var type = objectType.Assembly.GetType(objectType.Namespace + "." + (string) token["type"]);
            var container = Activator.CreateInstance(type != null && objectType.IsAssignableFrom(type) ? type : objectType);
            serializer.Populate(token.CreateReader(), container);
            return container;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
