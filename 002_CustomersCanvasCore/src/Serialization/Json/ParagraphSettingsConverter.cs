/*
 * Maps ParagraphSettings to a JSON object that holds only FirstLineIndent, SpaceAfter and
 * SpaceBefore, and maps it back. Reading always starts from a new ParagraphSettings, so a JSON
 * null or a missing key leaves the constructor's defaults in place. Keys other than the three
 * known ones are skipped.
 */
using System;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class ParagraphSettingsConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            var val = (ParagraphSettings)value;
            // The anonymous object limits the output to the three spacing values. The separate
            // serializer keeps the caller's converters and settings out of this output.
            new JsonSerializer().Serialize(writer, new
                {
                    val.FirstLineIndent,
                    val.SpaceAfter,
                    val.SpaceBefore
                }
            );
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var res = new ParagraphSettings();
            if (reader.TokenType != JsonToken.Null)
            {
                // Deserializing without a target type yields a JObject for a JSON object. Each
                // known key is read as a float, so {"SpaceAfter": 4} sets only SpaceAfter to 4.
                var paragraphSettingsJObject = (JObject)serializer.Deserialize(reader);
                foreach (var parameter in paragraphSettingsJObject)
                {
                    switch (parameter.Key)
                    {
                        case "FirstLineIndent":
                            res.FirstLineIndent = parameter.Value.Value<Single>();
                            break;
                        case "SpaceAfter":
                            res.SpaceAfter = parameter.Value.Value<Single>();
                            break;
                        case "SpaceBefore":
                            res.SpaceBefore = parameter.Value.Value<Single>();
                            break;
                    }
                }
            }

            return res;
        }
 
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(ParagraphSettings);
        }
    }
}
