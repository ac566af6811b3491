/*
 * Contract for listing image picker categories, optionally under a subfolder or root folder,
 * filtered by extension and, by default, without empty categories. It can also find a category by
 * a directory hash.
 */
using System.Collections.Generic;
using static SimplePolygraphy.Code.ImagePicker.CategoriesManager;

namespace SimplePolygraphy.Code.ImagePicker
{
    public interface ICategoriesManager
    {
        IEnumerable<Category> GetCategories(string subfolder = null, string rootFolder = null, string[] allowedExtensions = null, bool filterEmptyCategory = true);
        Category GetTreeItemByHash(string parentDirHash);
    }
}
