/*
 * Reads the iframe API model types. It loads each object, picks a concrete class from the
 * properties present, creates it and lets the serializer fill it. Property names match
 * case-insensitively.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimplePolygraphy.Code.IframeApiModel
{
    /// <summary>
    /// Reads the surfaces, print areas and containers of the iframe API model: the properties given decide the
    /// kind (file: multipage template; designFolder/mockupFolder: surfaces from folders; width/height: blank surface;
    /// bounds: empty print area; previewColor: spot colour container; texture: texture container).
    /// </summary>
    public class ModelJsonConverter : JsonConverter
    {
        /// <summary>
        /// With CanWrite false, Json.NET writes these types without this converter, so it does not
        /// call WriteJson.
        /// </summary>
        public override bool CanWrite => false;

        public override bool CanConvert(Type objectType)
        {
            return typeof(IModelComponent).IsAssignableFrom(objectType);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
                return null;

            // Any token other than null or an object fails this cast with InvalidCastException.
            var json = (JObject) token;
            bool Has(string name) => json.GetValue(name, StringComparison.OrdinalIgnoreCase) != null;

            // Checks run in order and the first match wins. A surface with both file and width
            // becomes SurfacesFromMultipageTemplate; one with none of the listed keys becomes
            // SurfaceTemplate. Any other requested type, for example MockupTemplate, is created as
            // is.
            var type = objectType == typeof(BaseSurfaceDefinition)
                ? Has("file") ? typeof(SurfacesFromMultipageTemplate)
                : Has("designFolder") || Has("mockupFolder") || Has("previewMockupFolder") ? typeof(SurfacesFromFolder)
                : Has("width") || Has("height") ? typeof(SurfaceDefinition)
                : typeof(SurfaceTemplate)
                : objectType == typeof(BasePrintAreaDefinition)
                    ? Has("bounds") ? typeof(PrintAreaDefinition) : typeof(PrintAreaTemplate)
                    : objectType == typeof(ContainerDefinition)
                        ? Has("previewColor") ? typeof(SpotColorContainerDefinition)
                        : Has("texture") ? typeof(TextureContainerDefinition)
                        : typeof(ContainerDefinition)
                        : objectType;

            var result = Activator.CreateInstance(type);
            // Populate fills the instance already created instead of letting the serializer choose
            // the type again.
            serializer.Populate(json.CreateReader(), result);
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
