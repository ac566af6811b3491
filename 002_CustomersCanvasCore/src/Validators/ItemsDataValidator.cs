/*
 * Checks the supplied item data against the items. Items are grouped by name without regard to
 * case, and an ItemDataValidator visitor runs on each item whose name has a data entry. Every
 * result is collected, and if any of them is an error, an ItemsDataValidationException carrying
 * all results is thrown. Data keys with no matching item, and items with no data, produce no
 * result. Nothing is returned on success.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Logger;

using CustomersCanvas.Core.ItemHandlers;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;

namespace CustomersCanvas.Core.Validators
{
  /// <summary>
  /// Validates items and item data.
  /// 
  /// Validates:
  /// - Whether all expected items are there in item data
  /// - Whether there are any extra items in item data
  /// - Whether all image files are there
  /// - Whether all text replacements succeeded for text items
  /// </summary>
  public class ItemsDataValidator
  {
    private readonly IEnumerable<BaseItem> _items;
    private readonly IDictionary<string, ItemData> _itemsData;

    private readonly string _publicGalleryFolderPath;
    private readonly string _userGalleryFolderPath;

    private readonly ILogger _logger;

    private readonly RemoteImageLoader _remoteImageLoader;

    public ItemsDataValidator(IEnumerable<BaseItem> items, IDictionary<string, ItemData> itemsData, string publicGalleryFolderPath, string userGalleryFolderPath, RemoteImageLoader remoteImageLoader, ILogger logger)
    {
      this._itemsData = itemsData;
      this._items = items;

      this._publicGalleryFolderPath = publicGalleryFolderPath;
      this._userGalleryFolderPath = userGalleryFolderPath;

      this._remoteImageLoader = remoteImageLoader;
      this._logger = logger;
    }

    /// <summary>
    /// Performs validation.
    /// </summary>
    /// <exception cref="ItemsDataValidationException"/>
    public void Validate()
    {
      // The comparer uses the current culture and ignores case, so "Logo" and "logo" land in one
      // list and both are validated against the same data entry.
      var itemsByName = new Dictionary<string, List<BaseItem>>(StringComparer.CurrentCultureIgnoreCase);
      foreach (var item in _items)
      {
        if (!itemsByName.ContainsKey(item.Name))
        {
          itemsByName.Add(item.Name, new List<BaseItem>());
        }

        itemsByName[item.Name].Add(item);
      }

      var allResults = new List<ValidationResult>(0);

      // Iteration is driven by the data entries, so an item without data is never visited.
      foreach (var pair in _itemsData)
      {
        if (itemsByName.ContainsKey(pair.Key))
        {
          foreach (var item in itemsByName[pair.Key])
          {
            // Each item gets a fresh validator built from this entry's data; the last constructor
            // argument is passed as null.
            var validator = new ItemDataValidator(pair.Value, _publicGalleryFolderPath, _userGalleryFolderPath, _remoteImageLoader, _logger, null);
            var results = item.Accept(validator);
            allResults.AddRange(results);
          }
        }
      }

      // Non-error results go into the exception as well, so callers see the full set.
      if (allResults.Any(result => result.Error))
      {
        throw new ItemsDataValidationException(allResults.ToArray());
      }
    }
  }

  public class ItemsDataValidationException : Exception
  {
    /// <summary>
    /// All results from one Validate call, errors and non-errors together.
    /// </summary>
    public ValidationResult[] ValidationResults;

    public ItemsDataValidationException(ValidationResult[] validationResults)
    {
      this.ValidationResults = validationResults;
    }
  }
}
