/*
 * Reads a FontList from JSON in two shapes. A JSON object is bound field by field onto FontList,
 * and any other token, such as a plain array of font names, becomes its SingleFontList. Writing is
 * turned off, so serialization falls back to Json.NET's default behaviour.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
    public class FontListConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var result = new FontList();
            if (reader.TokenType == JsonToken.StartObject)
            {
                result = (FontList)JObject.Load(reader).ToObject(typeof(FontList));
            }
            else
            {
                // For example, ["Arial","Tahoma"] yields a FontList with only SingleFontList set
                // and both other lists null.
                result.SingleFontList = serializer.Deserialize<List<string>>(reader);
            }

            return result;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(FontList);
        }

        public override bool CanRead => true;

        public override bool CanWrite => false;
    }
}
