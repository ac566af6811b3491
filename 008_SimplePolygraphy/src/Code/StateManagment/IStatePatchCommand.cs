/*
 * Asynchronous patch applied to a state. JSON reads and writes implementations through
 * StatePatchCommandConverter.
 */
using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using System.Threading.Tasks;

namespace SimplePolygraphy.Code.StateManagment
{
    [Newtonsoft.Json.JsonConverter(typeof(StatePatchCommandConverter))]
    public interface IStatePatchCommand
    {
        Task Patch(SpState state);
    }
}
