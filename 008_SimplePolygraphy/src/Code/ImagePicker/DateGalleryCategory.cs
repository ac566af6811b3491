/*
 * Plain data holder for one date-based group of gallery files.
 */
namespace SimplePolygraphy.Code.ImagePicker
{
    public class DateGalleryCategory
    {
        public string Id;
        public string Name;
        public int FileCount;
        public string DateCreated;
    }
}
