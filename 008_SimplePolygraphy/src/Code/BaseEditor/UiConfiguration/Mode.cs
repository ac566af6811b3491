/*
 * Editor UI modes, written to and read from JSON as their names.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum Mode
    {
        Simple,
        Advanced,
        SimpleOnly
    }
}
