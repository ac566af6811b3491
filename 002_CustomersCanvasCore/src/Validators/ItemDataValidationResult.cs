/*
 * Validation results for the data of a single item, holding the item's name and a label for its
 * variable type. The label is worked out from the item's class. Subclasses add the name of a null
 * argument or the path of a missing image, and set the image message only when the result is an
 * error.
 */
using System;
using System.Linq;

using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

using CustomersCanvas.Core.ProductModel.Items;

namespace CustomersCanvas.Core.Validators
{
  public class ItemDataValidationResult : ValidationResult
  {
    public string ItemName;

    public string ItemVariableType;

    /// <summary>
    /// data item error.
    /// </summary>
    public ItemDataValidationResult(string itemName, bool error, string errorMessage = null) : base(error, errorMessage)
    {
      this.Error = error;
      this.ErrorMessage = errorMessage;
      this.ItemName = itemName;
      // With only a name and no item, the type cannot be derived, so it stays "Undefined".
      this.ItemVariableType = "Undefined";
    }

    /// <summary>
    /// Vector item error.
    /// </summary>
    public ItemDataValidationResult(BaseItem item, bool error, string errorMessage = null) : base(error, errorMessage)
    {
      this.Error = error;
      this.ErrorMessage = errorMessage;
      // A content item inside a placeholder reports the placeholder's name, so errors point to the
      // name that the item data uses.
      this.ItemName = ((item as ContentItem)?.ParentPlaceholder != null ? ((ContentItem)item).ParentPlaceholder.Name : item.Name);
      this.ItemVariableType = this.GetItemVariableType(item);
    }

    /// <summary>
    /// Image items give "Image"; placeholders give "BarcodePlaceholder" when a barcode format is
    /// set and "ImagePlaceholder" otherwise. Text items give "InString" when they have placeholders
    /// or any {{...}} token, for example "Hello {{name}}", and "Text" otherwise. Any other item
    /// type throws.
    /// </summary>
    private string GetItemVariableType(BaseItem item)
    {
      if (item is ImageItem)
      {
        return "Image";
      }

      var placeholderItem = item as PlaceholderItem;
      if (placeholderItem != null)
      {
        return placeholderItem.BarcodeFormat.HasValue ? "BarcodePlaceholder" : "ImagePlaceholder";
      }

      var baseTextItem = item as BaseTextItem;
      if (baseTextItem != null)
      {
        var textItem = baseTextItem;
        // Rich text is unescaped before the token search runs.
        var content = textItem.IsRichText ? Common.XmlUnescape(textItem.Text) : textItem.Text;
        var regex = new System.Text.RegularExpressions.Regex(@"\{\{(.+?)\}\}");
        var matches = regex.Matches(content);

        if (baseTextItem.Placeholders.Any() || matches.Count > 0)
          return "InString";

        return "Text";
      }

      throw new Exception("Unexpected variable item type in GetItemVariableType.");
    }
  }

  public class ItemDataNullArgumentValidationResult : ItemDataValidationResult
  {
    public string ArgumentName;

    public ItemDataNullArgumentValidationResult(BaseItem item, string argumentName, bool error, string errorMessage = null)
      : base(item, error, errorMessage)
    {
      this.Error = error;
      this.ErrorMessage = errorMessage;
      this.ArgumentName = argumentName;
    }
  }

  public class ItemDataImageNotFoundValidationResult : ItemDataValidationResult
  {
    public string ImagePath;

    public ItemDataImageNotFoundValidationResult(string itemName, string imagePath, bool error)
      : base(itemName, error)
    {
      this.ImagePath = imagePath;
      // When there is no error, ErrorMessage stays null as passed to the base constructor.
      if (!error)
        return;
      this.ErrorMessage = string.Format("Image not found: {0}", imagePath);
    }

    public ItemDataImageNotFoundValidationResult(BaseItem item, string imagePath, bool error)
      : base(item, error)
    {
      this.ImagePath = imagePath;
      if (!error)
        return;
      this.ErrorMessage = string.Format("Image not found: {0}", imagePath);
    }
  }
}
