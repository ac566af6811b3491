/*
 * Declares an empty UI configuration class with no members or behavior.
 */
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CustomersCanvas.Core
{
    public class UiConfig
    {
    }
}
