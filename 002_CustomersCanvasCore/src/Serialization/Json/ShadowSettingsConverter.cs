/*
 * Maps BaseTextVObject.ShadowSettings to a JSON object of Color, Angle, Distance and Size, and
 * maps it back. Writing uses a fresh serializer holding only a ColorConverter, so Color is written
 * in that converter's form. Reading walks the object's keys, passes Color to the caller's
 * serializer, and reads the other three as floats. A JSON null reads as null, missing keys keep
 * the constructor defaults, and unknown keys are ignored.
 */
using System;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Newtonsoft.Json;
using Autofac;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class ShadowSettingsConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var shadowSettings = (BaseTextVObject.ShadowSettings) value;

            // The first ColorConverter registered on the caller's serializer is reused, including
            // subclasses. Only when there is none is one resolved from Injector.Instance.
            var colorConverter = serializer.Converters.OfType<ColorConverter>().FirstOrDefault() ??
                                 Injector.Instance.Resolve<ColorConverter>();

            // This fresh serializer carries none of the caller's other converters or settings,
            // only the color converter.
            var jsonSerializer = new JsonSerializer();
            jsonSerializer.Converters.Add(colorConverter);
            
            // The anonymous object fixes the four property names that ReadJson's switch looks for.
            jsonSerializer.Serialize(writer, new
            {
                shadowSettings.Color,
                shadowSettings.Angle,
                shadowSettings.Distance,
                shadowSettings.Size
            });
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            if (reader.TokenType == JsonToken.Null)
                return null;

            var shadowSettings = new BaseTextVObject.ShadowSettings();
            // Deserializing without a target type gives a JObject for a JSON object, whose members
            // are then matched by exact key name.
            var paragraphSettingsJObject = (JObject)serializer.Deserialize(reader);
            foreach (var parameter in paragraphSettingsJObject)
            {
                switch (parameter.Key)
                {
                    case "Color":
                        // Color is read through the caller's serializer and its full converter
                        // list, unlike writing, which uses a serializer holding just the
                        // ColorConverter.
                        shadowSettings.Color = parameter.Value.ToObject<Color>(serializer);
                        break;
                    case "Angle":
                        // Angle, Distance and Size are read as floats, so {"Angle": 45} sets only
                        // Angle to 45.
                        shadowSettings.Angle = parameter.Value.Value<Single>();
                        break;
                    case "Distance":
                        shadowSettings.Distance = parameter.Value.Value<Single>();
                        break;
                    case "Size":
                        shadowSettings.Size = parameter.Value.Value<Single>();
                        break;
                }
            }

            return shadowSettings;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(BaseTextVObject.ShadowSettings);
        }
    }
}
