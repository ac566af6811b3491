/*
 * Common contract for iframe API model components; each has a settable name.
 */
namespace SimplePolygraphy.Code.IframeApiModel
{
    public interface IModelComponent
    {
        string Name { get; set; }
    }
}
