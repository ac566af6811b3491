using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization;
using CustomersCanvas.Core.Serialization.Json;

namespace SimplePolygraphy.Code.Serialization.Converter
{
    /// <summary>
    /// The program's product converter (registered in Global for ProductJsonConverter, so that the
    /// ProductJsonConverter.Factory delegate makes it). It adds nothing to the core's converter yet:
    /// no caller in the program asks for more.
    /// </summary>
    public class SpProductJsonConverter : ProductJsonConverter
    {
        public SpProductJsonConverter(ISerializableStorage serializationStorage = null) : base(serializationStorage)
        {
        }
    }
}
