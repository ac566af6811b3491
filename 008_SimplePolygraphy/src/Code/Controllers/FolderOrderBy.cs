/*
 * Sort keys for listing folders: name or date, with no size option.
 */
namespace SimplePolygraphy.Code.Controllers
{
    public enum FolderOrderBy
    {
        Name,
        Date
    }
}
