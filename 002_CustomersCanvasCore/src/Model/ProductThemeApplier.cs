/*
 * Applies a product theme to the items of a product by merging style and color settings into one
 * ItemData per item. Each item's ThemeBinding names theme styles, which are folded in order, and
 * then theme colors, which override the styles. Placeholders are handled recursively: their
 * content and frames are themed before the placeholder itself. The merged data is handed to each
 * item through Accept with an ItemDataHandler built from it and the optional rendering config.
 */
using System.Linq;
using System.Reflection;
using CustomersCanvas.Core.Convert.VectorObjects;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;


namespace CustomersCanvas.Core.Model
{
    public class ProductThemeApplier
    {
        /// <summary>
        /// A null product does nothing; only elements of AllItems that are Item are themed, each
        /// with the same theme, binding and rendering config.
        /// </summary>
        public void Apply(Product product, ProductThemeConfig theme, ThemeBinding themeBinding = null, RenderingConfig renderingConfig = null)
        {
            if (product == null) return;
            foreach (var item in product.AllItems.OfType<Item>())
            {
                Apply(item, theme, themeBinding, renderingConfig);
            }
        }

        public void Apply<T>(T item, ProductThemeConfig theme, ThemeBinding themeBinding = null, RenderingConfig renderingConfig = null) where T : Item
        {
            // An explicit binding wins over the item's own, and a null binding or theme leaves the
            // item untouched.
            themeBinding = themeBinding ?? item.ThemeBinding;

            if (item == null || theme == null || themeBinding == null) return;

            var colorBindingName = GetColorBindingByItemType(item, themeBinding);
            var itemData = GetMergedItemData(theme, themeBinding, colorBindingName);

            // Placeholder content and frames are themed before the placeholder itself receives its
            // merged data through Accept below.
            if (item is PlaceholderItem placeholder)
                ApplyPlaceholder(theme, themeBinding, placeholder, itemData, renderingConfig);

            var themeItem = new ItemDataHandler(itemData, renderingConfig);
            item.Accept(themeItem);
        }

        private void ApplyPlaceholder(ProductThemeConfig theme, ThemeBinding themeBinding, PlaceholderItem placeholder, ItemData itemData, RenderingConfig renderingConfig)
        {
            if (itemData.FillColor != null)
            {
                // With a fill color set and the placeholder inside the background container, an
                // image content loses its source, path id and user-image flag.
                if (placeholder.ParentContainer?.Name != null && placeholder.ParentContainer.Name.Equals(Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.BG_CONTAINER_NAME) &&
placeholder.Content is ImageItem content)
                {
                    content.Source = null;
                    content.SourcePathId = null;
                    content.IsUserImage = false;
                }
            }
            // Content is themed with the placeholder's binding, but frames get no binding
            // argument, so each frame falls back to its own ThemeBinding and is skipped when that
            // is null.
            Apply(placeholder.Content, theme, themeBinding, renderingConfig);
            placeholder.BottomFrames?.ForEach(content => Apply(content, theme, renderingConfig: renderingConfig));
            placeholder.TopFrames?.ForEach(content => Apply(content, theme, renderingConfig: renderingConfig));
        }

        /// <summary>
        /// Any BaseTextItem uses the Text binding, lines use Line and images use Img; other item
        /// types get null.
        /// </summary>
        private string GetColorBindingByItemType(Item item, ThemeBinding themeBinding)
        {
            if (item is BaseTextItem) return themeBinding.Text;
            if (item is LineItem) return themeBinding.Line;
            return item is ImageItem ? themeBinding.Img : null;
        }

        /// <summary>
        /// Starts from an empty ItemData and folds in each named style in binding order, skipping
        /// names the theme resolves to null. Example: styles [A, B], where A sets Color and Leading
        /// 1.1 and B sets only Leading 1.3, give A's Color and Leading 1.3.
        /// </summary>
        private ItemData GetMergedItemData(ProductThemeConfig theme, ThemeBinding themeBinding, string colorBindingName = null)
        {
            ItemData itemData = new ItemData();
            var styles = themeBinding.Styles?.Select(theme.GetItemData).Where(i => i != null);
            
            if (styles != null)
            {
                foreach (var style in styles)
                {
                    itemData = ApplyStyle(itemData, style);
                }
            }
            
            return ApplyTHMBColors(theme, themeBinding, colorBindingName, itemData);
        }

        /// <summary>
        /// A style field replaces the accumulated one only when non-null, so later styles win field
        /// by field, while Font, Shadow and Stroke are merged property by property.
        /// </summary>
        private ItemData ApplyStyle(ItemData itemData, ItemData style)
        {
            itemData.Color = style.Color ?? itemData.Color;
            itemData.FillColor = style.FillColor ?? itemData.FillColor;
            itemData.BorderColor = style.BorderColor ?? itemData.BorderColor;
            itemData.AltColor = style.AltColor ?? itemData.AltColor;
            itemData.Leading = style.Leading ?? itemData.Leading;
            itemData.Tracking = style.Tracking ?? itemData.Tracking;
            itemData.Underline = style.Underline ?? itemData.Underline;
            itemData.HorizontalLineColor = style.HorizontalLineColor ?? itemData.HorizontalLineColor;
            itemData.VerticalLineColor = style.VerticalLineColor ?? itemData.VerticalLineColor;
            itemData.Opacity = style.Opacity ?? itemData.Opacity;
            itemData.Font = Apply(itemData.Font, style.Font);
            itemData.Shadow = Apply(itemData.Shadow, style.Shadow);
            itemData.Stroke = Apply(itemData.Stroke, style.Stroke);
            return itemData;
        }

        /// <summary>
        /// Runs after the styles, so a color that the binding names and the theme resolves always
        /// beats a style color, while a name that resolves to null keeps the style value.
        /// </summary>
        private ItemData ApplyTHMBColors(ProductThemeConfig theme, ThemeBinding themeBinding, string colorBindingName, ItemData itemData)
        {
            itemData.FillColor = theme.GetColor(themeBinding.Fill) ?? itemData.FillColor;
            itemData.TextFillColor = theme.GetColor(themeBinding.TextFill) ?? itemData.TextFillColor;
            itemData.BorderColor = theme.GetColor(themeBinding.Border) ?? itemData.BorderColor;
            itemData.Color = theme.GetColor(colorBindingName) ?? itemData.Color;
            itemData.AltColor = theme.GetColor(themeBinding.Altline) ?? itemData.AltColor;
            itemData.HorizontalLineColor = theme.GetColor(themeBinding.Horizontal) ?? itemData.HorizontalLineColor;
            itemData.VerticalLineColor = theme.GetColor(themeBinding.Vertical) ?? itemData.VerticalLineColor;

            // Shadow and Stroke objects are created whenever the binding names them, even if the
            // theme returns no color, in which case their Color stays null.
            if (!string.IsNullOrEmpty(themeBinding.Shadow))
            {
                if (itemData.Shadow == null)
                    itemData.Shadow = new ShadowSettings();
                itemData.Shadow.Color = theme.GetColor(themeBinding.Shadow) ??
                    itemData.Shadow.Color;
            }

            if (!string.IsNullOrEmpty(themeBinding.Stroke))
            {
                if (itemData.Stroke == null)
                    itemData.Stroke = new StrokeSettings();
                itemData.Stroke.Color = theme.GetColor(themeBinding.Stroke) ??
                    itemData.Stroke.Color;
            }

            return itemData;
        }

        /// <summary>
        /// Copies every public property that is non-null in notApplied onto applied, so false or 0
        /// still overwrite. If either side is null the other is returned as is. Example: {Size 10,
        /// FauxBold true} overlaid with {Size 12} gives {Size 12, FauxBold true}, changed in place.
        /// </summary>
        private T Apply<T>(T applied, T notApplied) where T : class
        {
            if (notApplied == null) return applied;
            if (applied == null) return notApplied;

            foreach (var prop in typeof(T).GetProperties())
            {
                var o = prop.GetValue(notApplied);
                if (o != null)
                {
                    prop.SetValue(applied, o);
                }
            }
            return applied;
        }
    }
}
