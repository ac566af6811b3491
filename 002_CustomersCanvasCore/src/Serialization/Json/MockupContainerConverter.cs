/*
 * Serializes MockupContainer objects with default handling, and when reading, turns a "for
 * preview" tag into visibility flags. Both directions remove this converter from the serializer
 * before the nested FromObject or ToObject call, so that call does not come back into this
 * converter for the same type. The converter is re-added in a finally block, so the serializer's
 * converter list is restored even when deserialization throws.
 */
using System;
using System.Collections.Generic;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Newtonsoft.Json;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    internal class MockupContainerConverter : JsonConverter
    {
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Converters.Remove(this);
            try
            {
                var jObject = JObject.FromObject(value, serializer);
                jObject.WriteTo(writer);
            }
            finally
            {
                serializer.Converters.Add(this);
            }
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            var mockupContainerJObject = JObject.Load(reader);

            serializer.Converters.Remove(this);
            MockupContainer mockupContainer;
            try
            {
                mockupContainer = mockupContainerJObject.ToObject<MockupContainer>(serializer);
            }
            finally
            {
                // Add appends to the end of the list, so the converter may end up in a different
                // position than before the call.
                serializer.Converters.Add(this);
            }

            if (mockupContainer != null)
            {
                // A container tagged "for preview" gets Utils.MockupContainerName as its name when
                // it has none. A tag value of boolean true sets NoShow. Any other value, including
                // false or a string such as "true", sets NoPrint instead.
                if (mockupContainer.Tags.ContainsKey("for preview"))
                {
                    if (string.IsNullOrEmpty(mockupContainer.Name))
                        mockupContainer.Name = Utils.MockupContainerName;
                    var tag = mockupContainer.Tags["for preview"];
                    if (tag is bool && (bool)tag)
                        mockupContainer.NoShow = true;
                    else
                        mockupContainer.NoPrint = true;
                }
            }

            return mockupContainer;
        }

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(MockupContainer);
        }
    }
}
