/*
 * Sort keys for listing files: name, date or size.
 */
namespace SimplePolygraphy.Code.Controllers
{
    public enum FileOrderBy
    {
        Name,
        Date,
        Size
    }
}
