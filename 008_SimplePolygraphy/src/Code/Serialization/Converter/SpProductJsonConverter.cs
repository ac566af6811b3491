using System;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Serialization.Json;

namespace SimplePolygraphy.Code.Serialization.Converter
{
    /// <summary>
    /// The program's product converter (registered in Global for ProductJsonConverter, so that the
    /// ProductJsonConverter.Factory delegate makes it). It also writes a lone item as the product writes
    /// its items, for the editor's item made from a file (GetItemFromFileApiController).
    /// </summary>
    public class SpProductJsonConverter : ProductJsonConverter
    {
        public SpProductJsonConverter(ISerializableStorage serializationStorage = null) : base(serializationStorage)
        {
        }

        public override bool CanConvert(Type objectType)
        {
            return base.CanConvert(objectType) || typeof(BaseItem).IsAssignableFrom(objectType);
        }
    }
}
