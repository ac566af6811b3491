/*
 * Reads RenderingConfig.ProofImageRendering, first migrating an older watermarkFontName property.
 * The name is passed to FontService.FindSuitableFont, and the PostScript name of the returned
 * family is stored as watermarkFontPostScriptName. After that, the object is deserialized with
 * default handling. CanWrite is false, so writing never reaches this converter.
 */
using System;
using System.Collections.Generic;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer;
using Autofac;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class ProofImageRenderingConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var jObject = serializer.Deserialize<JObject>(reader);
            // The old key is removed so default deserialization does not see it. An existing
            // watermarkFontPostScriptName is overwritten by the looked-up name.
            var oldWatermarkFontName = jObject["watermarkFontName"];
            if (oldWatermarkFontName!=null)
            {
                jObject.Remove("watermarkFontName");
                var fontFamily = FontService.FindSuitableFont((string)oldWatermarkFontName);
                jObject["watermarkFontPostScriptName"] = fontFamily.PostScriptName;
            }

            // Removing this converter stops ToObject from calling it again for the same type. The
            // finally block puts it back even when deserialization throws.
            serializer.Converters.Remove(this);
            RenderingConfig.ProofImageRendering proofImageRendering;
            try
            {
               proofImageRendering = jObject.ToObject<RenderingConfig.ProofImageRendering>(serializer);
            }
            finally
            {
                serializer.Converters.Add(this);
            }
            return proofImageRendering;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(RenderingConfig.ProofImageRendering);
        }

        public override bool CanWrite => false;
    }
}
