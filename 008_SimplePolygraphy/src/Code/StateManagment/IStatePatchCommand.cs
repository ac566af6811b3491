using SimplePolygraphy.Code.Serialization.LongTimeStorage;
using System.Threading.Tasks;

namespace SimplePolygraphy.Code.StateManagment
{
    public interface IStatePatchCommand
    {
        Task Patch(SpState state);
    }
}
