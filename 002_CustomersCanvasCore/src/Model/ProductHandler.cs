/*
 * Reads the product metadata kept in a canvas's tags, maps product items to their vector objects,
 * and keeps surfaces in the process-wide MemoryCache under an MD5 key built from ids, proof
 * rendering settings, fonts and safety lines. It also collects fonts from text items and writes
 * incoming item data and placeholder values into product items. ApplyProductData validates first,
 * then applies root item data, then per-surface data matched by surface name, and placeholders
 * last. A text item takes placeholder values either through its own placeholder objects, rebuilt
 * from its original text, or by replacing {{name}} tokens in its current text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using static CustomersCanvas.Core.Convert.VectorObjects.Meta;
using CustomersCanvas.Core.ItemHandlers;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Validators;
using BaseItem = CustomersCanvas.Core.ProductModel.Items.BaseItem;

namespace CustomersCanvas.Core.Model
{
    public class ProductHandler
    {
        /// <summary>
        /// The only instance state; both instance methods read the product model and layers from
        /// this canvas.
        /// </summary>
        private readonly ICanvas _canvas;

        public ProductHandler(ICanvas canvas)
        {
            _canvas = canvas;
        }

        public IEnumerable<MetaBaseItem> GetAllMetaItems()
        {
            // A canvas without a product model gives an empty sequence rather than an error.
            if (!_canvas.Tags.ContainsKey("ProductModel"))
            {
                return Enumerable.Empty<MetaBaseItem>();
            }

            // The as-cast turns a tag of another type into null, which is handled just below.
            var product = _canvas.Tags["ProductModel"] as MetaProduct;

            if (product == null)
            {
                return Enumerable.Empty<MetaBaseItem>();
            }

            // Items come from every print area container of every surface first, then from each
            // surface's mockup down containers followed by its up containers.
            return product.Surfaces.SelectMany(s => s.PrintAreas)
                          .SelectMany(p => p.Containers)
                          .Cast<BaseMetaContainer>()
                          .Concat(product.Surfaces.Select(s => s.Mockup).SelectMany(m => m.DownContainers.Concat(m.UpContainers)))
                          .SelectMany(c => c.Items);
        }

        public BaseRectangleVObject FindVObjectForItem(CustomersCanvas.Core.ProductModel.Items.Item item)
        {
            // Matches by Id and takes the first hit; null comes back when no meta item matches, no
            // vector object has the linked id, or the found object is not a BaseRectangleVObject.
            var metaItem = GetAllMetaItems().OfType<MetaItem>().FirstOrDefault(i => i.Id == item.Id);

            if (metaItem == null)
            {
                return null;
            }

            return
                _canvas.Layers.SelectMany(l => l.VObjects)
                          .FirstOrDefault(vo => vo.UniqueId == metaItem.CorrespondigVObjectId) as BaseRectangleVObject;
        }

        /// <summary>
        /// Stores each surface under its computed key; a surface whose key is null (product or
        /// surface without an id) is not cached. The policy sets no expiration, and a later call
        /// with the same key overwrites the entry.
        /// </summary>
        public static void CacheSurfaces(Product product, RenderingConfig renderingConfig)
        {
            if (product == null)
                throw new ArgumentNullException("product");

            foreach (var surface in product.Surfaces)
            {
                var proofRendering = renderingConfig.GetSurfaceConfig(surface).ProofImage;
                string cacheId = GetInitialSurfaceCacheId(surface, proofRendering);

                if (cacheId != null)
                    System.Runtime.Caching.MemoryCache.Default.Set(cacheId, surface, new System.Runtime.Caching.CacheItemPolicy());
            }
        }

        /// <summary>
        /// Recomputes the key from the product passed in, so a hit needs the same ids, proof
        /// settings, fonts and safety lines as when CacheSurfaces ran. For a product with 2
        /// surfaces, index 2 throws; a null key, missing entry or non-Surface entry gives null.
        /// </summary>
        public static Surface GetCachedSurface(Product product, RenderingConfig renderingConfig, int surfaceIndex)
        {
            if (product == null)
                throw new ArgumentNullException("product");

            if (surfaceIndex < 0 || surfaceIndex > product.Surfaces.Count - 1)
                throw new ArgumentOutOfRangeException("surfaceIndex");

            var surface = product.Surfaces[surfaceIndex];
            var proofRendering = renderingConfig.GetSurfaceConfig(surface).ProofImage;
            string cacheId = GetInitialSurfaceCacheId(surface, proofRendering);

            if (cacheId == null)
                return null;

            return System.Runtime.Caching.MemoryCache.Default[cacheId] as Surface;
        }

        /// <summary>
        /// The key is the MD5 of bytes appended in a fixed order; changing that order or any
        /// included field changes every key, so earlier entries will no longer be found.
        /// </summary>
        public static string GetInitialSurfaceCacheId(Surface surface, RenderingConfig.ProofImageRendering proofRendering)
        {
            if (surface.ParentProduct == null || surface.ParentProduct.Id == null || surface.Id == null)
                return null;

            Func<string, byte[]> getBytes = str => Encoding.UTF8.GetBytes(str);
            var hashBytesList = new List<byte>(); //Save bytes for every next entity to be able to calc unique hash

            hashBytesList.AddRange(getBytes(surface.ParentProduct.Id));
            hashBytesList.AddRange(getBytes(surface.Id));

            // Enum values are written as their 4-byte integer form.
            hashBytesList.AddRange(BitConverter.GetBytes((int)proofRendering.FileFormat.Value));
            hashBytesList.AddRange(BitConverter.GetBytes((int)proofRendering.FlipMode.Value));

            // Watermark font, size and text only count while the watermark is enabled, so editing
            // them while it is off keeps the same key.
            if (proofRendering.WatermarkEnabled.Value)
            {
                hashBytesList.AddRange(getBytes(proofRendering.WatermarkFontPostScriptName));
                hashBytesList.AddRange(BitConverter.GetBytes(proofRendering.WatermarkFontSize.Value));
                hashBytesList.AddRange(getBytes(proofRendering.WatermarkText));
            }

            // GetSurfaceFonts returns distinct sorted names, so the order of items on the surface
            // does not change the key.
            hashBytesList.AddRange(getBytes(String.Join("", GetSurfaceFonts(surface))));

            // The crop safety line adds only its margin; other lines add margin, colors, step and
            // width only when SafetyLinesEnabled is true, and nothing when it is false or null.
            foreach (SafetyLine safetyLine in surface.PrintAreas.SelectMany(printArea => printArea.SafetyLines))
            {
                if (!string.IsNullOrEmpty(proofRendering.CropSafetyLineName) && safetyLine.Name == proofRendering.CropSafetyLineName)
                {
                    hashBytesList.AddRange(safetyLine.Margin.GetBytes());
                }
                else if (proofRendering.SafetyLinesEnabled == true)
                {
                    hashBytesList.AddRange(safetyLine.Margin.GetBytes());
                    hashBytesList.AddRange(BitConverter.GetBytes(safetyLine.Color.ToInt32()));
                    hashBytesList.AddRange(BitConverter.GetBytes(safetyLine.AltColor.ToInt32()));
                    hashBytesList.AddRange(BitConverter.GetBytes(safetyLine.StepPx));
                    hashBytesList.AddRange(BitConverter.GetBytes(safetyLine.WidthPx));
                }
            }

            return Aurigma.GraphicsMill.AjaxControls.VectorObjects.Common.CalculateMD5(hashBytesList.ToArray());
        }

        /// <summary>
        /// Each surface's fonts are sorted, then duplicates across surfaces are dropped, keeping
        /// the first occurrence.
        /// </summary>
        public static IEnumerable<string> GetProductFonts(Product product)
        {
            return product.Surfaces
                            .SelectMany(GetSurfaceFonts)
                            .Distinct();
        }

        /// <summary>
        /// Only text items count; the result is deduplicated and sorted so it can feed a stable
        /// hash.
        /// </summary>
        public static IEnumerable<string> GetSurfaceFonts(Surface surface)
        {
            return surface.AllItems
                            .Where(i => i is BaseTextItem)
                            .Cast<BaseTextItem>()
                            .SelectMany(GetItemFonts)
                            .Distinct()
                            .OrderBy(fn => fn);
        }

        /// <summary>
        /// The item's main font comes first; for rich text each span style adds its font-name, or
        /// its font-family when no font-name is set, taking the first value. Duplicates are
        /// possible here and are removed by the callers.
        /// </summary>
        public static IEnumerable<string> GetItemFonts(BaseTextItem item)
        {
            var fonts = new List<string> { item.Font.PostScriptName };

            if (item.IsRichText)
            {
                Common.ProcessSpanStyles(item.Text, style =>
                {
                    if (style.ContainsKey("font-name"))
                    {
                        fonts.Add(style["font-name"][0]);
                    }
                    else if (style.ContainsKey("font-family"))
                    {
                        fonts.Add(style["font-family"][0]);
                    }
                    return false;
                }, null);
            }

            return fonts;
        }

        /// <summary>
        /// Hashes the product id when present plus all distinct product fonts joined with ", ".
        /// </summary>
        private static string CalcFontsBasedHash(Product product)
        {
            List<byte> hashBytesList = new List<byte>();

            if (product.Id != null)
                hashBytesList.AddRange(System.Text.Encoding.UTF8.GetBytes(product.Id));

            hashBytesList.AddRange(System.Text.Encoding.UTF8.GetBytes(String.Join(", ", ProductHandler.GetProductFonts(product))));

            return Aurigma.GraphicsMill.AjaxControls.VectorObjects.Common.CalculateMD5(hashBytesList.ToArray());
        }

        /// <summary>
        /// Passes null as the third argument to the theme applier.
        /// </summary>
        public static void ApplyProductTheme(Product product, ProductThemeConfig theme, RenderingConfig renderingConfig)
        {
            new ProductThemeApplier().Apply(product, theme, null, renderingConfig);
        }

        /// <summary>
        /// Data is applied in three passes over the same items, so for an item named both at root
        /// and in a surface, the surface value is applied after the root value.
        /// </summary>
        public static void ApplyProductData(Product product, 
                                            ItemsData itemsData,
                                            string publicGalleryFolderPath,
                                            string userGalleryFolderPath, 
                                            RemoteImageLoader remoteImageLoader,
                                            RenderingConfig renderingConfig = null)
        {
            // Nothing to do when no kind of data is present.
            if (itemsData == null || (itemsData.DataItems == null && itemsData.Surfaces == null && itemsData.Placeholders == null))
                return;

            // Validate items
            var validator = new ItemsDataValidator(product.AllItems,
                                                   itemsData.RootItems,
                                                   publicGalleryFolderPath,
                                                   userGalleryFolderPath,
                                                   remoteImageLoader,
                                                   Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.Logger);

            // Validation runs against the product's items and the root data before any item is
            // changed.
            validator.Validate();

            ApplyItemsDataToItems(product.AllItems, itemsData.RootItems, publicGalleryFolderPath, userGalleryFolderPath, remoteImageLoader, renderingConfig);

            if (itemsData.Surfaces != null)
                // apply for surface items
                foreach (var itemsDataSurface in itemsData.Surfaces)
                {
                    // Surfaces are matched by exact Name, first match wins; data for an unknown
                    // surface name is ignored.
                    var surface = product.Surfaces.FirstOrDefault(x => x.Name == itemsDataSurface.Key);

                    if (surface != null)
                        ApplyItemsDataToItems(surface.AllItems, itemsDataSurface.Value, publicGalleryFolderPath, userGalleryFolderPath, remoteImageLoader, renderingConfig);
                }

            // Placeholders run last, so they work on text already set by item data.
            ApplyPlaceholdersDataToItems(product.AllItems, itemsData.Placeholders);
        }

        /// <summary>
        /// Builds a case-insensitive map from placeholder name to the text items using it, then
        /// applies each supplied value to those items.
        /// </summary>
        private static void ApplyPlaceholdersDataToItems(IEnumerable<BaseItem> productAllItems, Dictionary<string, string> itemsDataPlaceholders)
        {
            if (itemsDataPlaceholders == null || !itemsDataPlaceholders.Any())
            {
                return;
            }

            var itemsDictionary = new Dictionary<string, List<BaseTextItem>>(StringComparer.CurrentCultureIgnoreCase);

            Action<string, BaseTextItem> addPlaceholderItem = (name, baseTextItem) =>
            {
                if (!itemsDictionary.ContainsKey(name))
                {
                    itemsDictionary.Add(name, new List<BaseTextItem>());
                }
                itemsDictionary[name].Add(baseTextItem);
            };

            // populate items dictionary
            foreach (var textItem in productAllItems.OfType<BaseTextItem>())
            {
                // Items with placeholder objects are registered under those names; only items
                // without them are scanned for {{name}} tokens.
                if (textItem.Placeholders != null && textItem.Placeholders.Any())
                {
                    foreach (var inStringPlaceholder in textItem.Placeholders)
                    {
                        addPlaceholderItem(inStringPlaceholder.Name, textItem);
                    }
                }
                else
                {
                    // Rich text is unescaped first so the token pattern sees plain characters
                    // rather than markup escapes.
                    var text = textItem.IsRichText ? Common.XmlUnescape(textItem.Text) : textItem.Text;
                    // For text "Hi {{First}} {{Last}}", the item is registered under First and
                    // under Last.
                    foreach (Match match in InterpolationRegex.Matches(text))
                    {
                        addPlaceholderItem(match.Groups[1].Value, textItem);
                    }
                }
            }

            // apply placeholder values to items
            foreach (var itemsDataPlaceholder in itemsDataPlaceholders)
            {
                // Supplied placeholders that no item uses are ignored.
                if (itemsDictionary.ContainsKey(itemsDataPlaceholder.Key))
                {
                    foreach (var item in itemsDictionary[itemsDataPlaceholder.Key])
                    {
                        var placeholderName = itemsDataPlaceholder.Key;
                        var placeholderValue = itemsDataPlaceholder.Value;

                        ApplyPlaceholderToItem(placeholderName, placeholderValue, item);
                    }
                }
            }
        }

        /// <summary>
        /// Group 1 captures the name; the lazy match keeps "{{a}} {{b}}" as two matches instead of
        /// one spanning both.
        /// </summary>
        private static Regex InterpolationRegex
        {
            get { return new Regex("\\{\\{(.+?)\\}\\}"); }
        }

        /// <summary>
        /// Chooses the mode by whether the item has placeholder objects, the same test used when
        /// the map was built.
        /// </summary>
        private static void ApplyPlaceholderToItem(string placeholderName, string placeholderValue, BaseTextItem textItem)
        {
            if (textItem.Placeholders != null && textItem.Placeholders.Any())
            {
                foreach (var inStringPlaceholder in textItem.Placeholders)
                {
                    if (inStringPlaceholder.Name != null && inStringPlaceholder.Name.Equals(placeholderName, StringComparison.CurrentCultureIgnoreCase))
                    {
                        // Name comparison ignores case; for rich text the value is XML-escaped so
                        // it cannot break the markup.
                        inStringPlaceholder.Value = textItem.IsRichText ? Common.XmlEscape(placeholderValue) : placeholderValue;
                    }
                }
                // The text is rebuilt from the original text with all current values, so repeated
                // calls do not stack replacements.
                textItem.Text = ReplaceInStringPlaceholdersValueInText(textItem);
            }
            else
            {
                ApplyInterpolationPlaceholderToItem(placeholderName, placeholderValue, textItem);
            }
        }

        private static void ApplyInterpolationPlaceholderToItem(string placeholderName, string placeholderValue, BaseTextItem textItem)
        {
            string placeholderToReplace = CreateInterpolationPlaceholderId(placeholderName);
            // Rich text goes through RichTextBuilder so the replacement happens inside the XML;
            // plain text uses a direct string replace.
            textItem.Text = textItem.IsRichText ? RichTextBuilder.ReplaceTextInXml(textItem.Text, placeholderToReplace, placeholderValue) :
                textItem.Text.Replace(placeholderToReplace, placeholderValue);
        }

        private static string CreateInterpolationPlaceholderId(string name)
        {
            return "{{" + name + "}}";
        }

        /// <summary>
        /// Starting from OriginalText, each placeholder in list order replaces every occurrence of
        /// its Id with its Value; a placeholder with Id X and Value Y turns "a X b" into "a Y b".
        /// </summary>
        public static string ReplaceInStringPlaceholdersValueInText(BaseTextItem textItem)
        {
            return textItem.Placeholders.Aggregate(textItem.OriginalText,
                (current, inStringPlaceholder) => current.Replace(inStringPlaceholder.Id, inStringPlaceholder.Value));
        }

        /// <summary>
        /// Clears any {{name}} token still left after data was applied and returns the same
        /// instance; null in gives null out.
        /// </summary>
        public static Product RemoveEmptyInterpolationPlaceholders(Product product)
        {
            if (product == null) return null;

            var regex = InterpolationRegex;
            foreach (var textItem in product.AllItems.OfType<BaseTextItem>())
            {
                // Matches are taken from the text as it was when the loop started; each
                // replacement removes every copy of that token.
                foreach (Match match in regex.Matches(textItem.Text))
                {
                    string placeholderToReplace = CreateInterpolationPlaceholderId(match.Groups[1].Value);
                    textItem.Text = textItem.IsRichText ? RichTextBuilder.ReplaceTextInXml(textItem.Text, placeholderToReplace, String.Empty) :
                        textItem.Text.Replace(placeholderToReplace, String.Empty);
                }
            }

            return product;
        }

        /// <summary>
        /// Placeholders that report themselves empty get an empty value, then the item text is
        /// rebuilt so their hints disappear from the output.
        /// </summary>
        public static void RemoveInStringPlaceholderHints(Product product)
        {
            var textItems = product.AllItems.OfType<BaseTextItem>().Where(textItem => textItem.Placeholders.Any());
            foreach (var item in textItems)
            {
                foreach (var placeholder in item.Placeholders)
                {
                    if (placeholder.IsEmpty())
                    {
                        placeholder.Value = string.Empty;
                    }
                }
                item.Text = ReplaceInStringPlaceholdersValueInText(item);
            }
        }

        /// <summary>
        /// Items are grouped by name ignoring case, so every item sharing a name receives the same
        /// data entry.
        /// </summary>
        private static void ApplyItemsDataToItems(IEnumerable<BaseItem> items,
                                                  IDictionary<string, ItemData> itemsData,
                                                  string publicGalleryFolderPath,
                                                  string userGalleryFolderPath,
                                                  RemoteImageLoader remoteImageLoader,
                                                  RenderingConfig renderingConfig)
        {
            var itemsDictionary = new Dictionary<string, List<BaseItem>>(StringComparer.CurrentCultureIgnoreCase);

            // populate items dictionary
            foreach (var item in items)
            {
                if (!itemsDictionary.ContainsKey(item.Name))
                {
                    itemsDictionary.Add(item.Name, new List<BaseItem>());
                }

                itemsDictionary[item.Name].Add(item);
            }

            // apply dataItem values to items
            foreach (var itemDataItem in itemsData)
            {
                // Data keys with no matching item name are skipped.
                if (itemsDictionary.ContainsKey(itemDataItem.Key))
                {
                    // take items with such name
                    var items2Apply = itemsDictionary[itemDataItem.Key];

                    // set value to such items
                    foreach (var item in items2Apply)
                    {
                        // A new handler is made for each item, carrying the data value and the
                        // gallery, loader and rendering settings it may need.
                        var itemHandler = new ItemDataHandler(itemDataItem.Value, publicGalleryFolderPath, userGalleryFolderPath, remoteImageLoader, renderingConfig);
                        // The item dispatches to the handler method for its own type, which writes
                        // the data into it.
                        item.Accept(itemHandler);
                    }
                }
            }
        }
    }
}
