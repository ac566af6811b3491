/*
 * Resize modes, Fit or Fill, serialized to JSON by name.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SimplePolygraphy.Code.Model
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ResizeMode
    {
        Fit,
        Fill,
    }
}
