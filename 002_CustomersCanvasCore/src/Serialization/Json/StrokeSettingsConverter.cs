/*
 * Converts text stroke settings to and from JSON. On write, the color converter is taken from the
 * caller's serializer, or resolved from the injector when absent. The object is then written
 * through a new serializer holding only that converter. On read, keys are matched regardless of
 * case, and an unparsable line join falls back to Round.
 */
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer;
using Autofac;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class StrokeSettingsConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var settings = (BaseTextVObject.StrokeSettings) value;

            // Try to find ColorConverter in Json.NET serializer first
            var colorConverter = serializer.Converters.OfType<ColorConverter>().FirstOrDefault();

            // ColorConverter is not found. Create a new one.
            if (colorConverter == null)
                colorConverter = Injector.Instance.Resolve<ColorConverter>();

            // Create a new Json.NET serializer because we cannot remove ColorConverter from the provided serializer
            var newSerializer = new JsonSerializer();
            // Only the color converter is registered, so no other converter or setting of the
            // caller applies to this object.
            newSerializer.Converters.Add(colorConverter);

            newSerializer.Serialize(writer, new
            {
                color = settings.Color,
                size = settings.Size,
                lineJoin = settings.LineJoin.ToString()
            });
        }

        public override object ReadJson(JsonReader reader, System.Type objectType, object existingValue, JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var settings = new BaseTextVObject.StrokeSettings();
            // This expects an object token; other token kinds fail the cast.
            var readedObject = (JObject) serializer.Deserialize(reader);

            foreach (var prop in readedObject)
            {
                // Lowercasing makes "lineJoin" from WriteJson match "linejoin".
                var propName = prop.Key.ToLower();
                switch (propName)
                {
                    case "color":
                        // The caller's serializer is passed on, so its color converter reads the
                        // color.
                        settings.Color = prop.Value.ToObject<Color>(serializer);
                        break;
                    case "size":
                        settings.Size = prop.Value.Value<float>();
                        break;
                    case "linejoin":
                        var readerValue = prop.Value.Value<string>();
                        try
                        {
                            // Enum.Parse also accepts numeric text. A null or unknown name throws,
                            // is logged, and yields Round.
                            settings.LineJoin = (LineJoin) Enum.Parse(typeof (LineJoin), readerValue);
                        }
                        catch (Exception ex)
                        {
                            Configuration.Logger.Error("Stroke's LineJoin parse error", ex);
                            settings.LineJoin = LineJoin.Round;
                        }
                        break;
                }
            }
            // Keys that are absent leave the StrokeSettings defaults.
            return settings;
        }

        public override bool CanConvert(System.Type objectType)
        {
            return objectType == typeof (BaseTextVObject.StrokeSettings);
        }
    }
}
