/*
 * Defines the property bags that describe item appearance and content, plus the collections that
 * group them by key, surface and placeholder. Almost every value is nullable, so "not set" can be
 * told apart from false or zero; the theme merge depends on that and copies only non-null values.
 * Each class overrides GetHashCode with the same scheme: a per-class seed, then hash*397 XOR the
 * hash of each present value, computed unchecked so overflow wraps. Nested objects and collections
 * contribute their own hashes, so a change deep inside a surface changes the ItemsData hash.
 */
using System.Drawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;

namespace CustomersCanvas.Core.ProductModel
{
    /// <summary>
    /// Nullable fields let a style leave font attributes untouched, because the generic merge
    /// copies only non-null properties.
    /// </summary>
    public class FontSettings
    {
        public string PostScriptName { get; set; }
        public float? Size { get; set; }
        public bool? FauxBold { get; set; }
        public bool? FauxItalic { get; set; }
        public bool? AllCaps { get; set; }

        /// <summary>
        /// Seeded with 43, each non-null field is folded in declaration order. Example with only
        /// Size set: 43*397 = 17071, XORed with the hash of the size float.
        /// </summary>
        public override int GetHashCode()
        {
            const int value = 43;
            unchecked
            {
                var hash = value;
                if (PostScriptName != null) hash = (hash * 397) ^ PostScriptName.GetHashCode();
                if (Size != null) hash = (hash * 397) ^ Size.Value.GetHashCode();
                if (FauxBold != null) hash = (hash * 397) ^ FauxBold.Value.GetHashCode();
                if (FauxItalic != null) hash = (hash * 397) ^ FauxItalic.Value.GetHashCode();
                if (AllCaps != null) hash = (hash * 397) ^ AllCaps.Value.GetHashCode();
                return hash;
            }
        }
    }

    public class ItemSize
    {
        public float Width { get; set; }
        public float Height { get; set; }

        /// <summary>
        /// Both dimensions are always folded in because they are not nullable: 37*397 = 14689 XOR
        /// the Width hash, then that result times 397 XOR the Height hash.
        /// </summary>
        public override int GetHashCode()
        {
            unchecked
            {
                const int value = 37;
                var hash = (value * 397) ^ Width.GetHashCode();
                return (hash * 397) ^ Height.GetHashCode();
            }
        }
    }

    /// <summary>
    /// Carries only a color, and ApplyTHMBColors creates it when a binding names a shadow.
    /// </summary>
    public class ShadowSettings
    {
        public string Color { get; set; }
    }

    public class StrokeSettings
    {
        public string Color { get; set; }
    }

    public class ItemData
    {
        public string Text { get; set; }
        public float? Leading { get; set; }
        public float? Tracking { get; set; }
        public FontSettings Font { get; set; }
        public TextAlignment? TextAlignment { get; set; }
        public TextVerticalAlignment? TextVerticalAlignment { get; set; }
        public bool? IsVertical { get; set; }
        public bool? Underline { get; set; }
        public PointF? Location { get; set; }
        public ItemSize Size { get; set; }
        public string Color { get; set; }
        public string BorderColor { get; set; }
        public string FillColor { get; set; }
        public string TextFillColor { get; set; }
        public string AltColor { get; set; }
        public float? DashWidth { get; set; }
        public float? AltDashWidth { get; set; }
        public float? Width { get; set; }
        public string Image { get; set; }
        public float? Opacity { get; set; }
        public float? BorderWidth { get; set; }
        public PointF? SourcePoint0 { get; set; }
        public PointF? SourcePoint1 { get; set; }
        public string HorizontalLineColor { get; set; }
        public string VerticalLineColor { get; set; }
        /// <summary>
        /// JsonIgnore keeps Shadow and Stroke out of Json.NET serialization and deserialization, so
        /// JSON input never fills them.
        /// </summary>
        [JsonIgnore]
        public ShadowSettings Shadow { get; set; }
        [JsonIgnore]
        public StrokeSettings Stroke { get; set; }
        public PlaceholderItem.ResizeMode? ContentResizeMode { get; set; }
        public BarcodeData BarcodeData { get; set; }
        public Transform ContentTransform { get; set; }
        /// <summary>
        /// Seed 31, and null fields are skipped, so unset and null hash alike. TextFillColor,
        /// HorizontalLineColor, VerticalLineColor, Shadow and Stroke do not enter the hash, so
        /// values differing only there hash equal.
        /// </summary>
        public override int GetHashCode()
        {
            const int value = 31;
            unchecked
            {
                var hash = value;
                if (Text != null) hash = (hash * 397) ^ Text.GetHashCode();
                if (Leading != null) hash = (hash * 397) ^ Leading.Value.GetHashCode();
                if (Tracking != null) hash = (hash * 397) ^ Tracking.Value.GetHashCode();
                if (Font != null) hash = (hash * 397) ^ Font.GetHashCode();
                if (TextAlignment != null) hash = (hash * 397) ^ TextAlignment.Value.GetHashCode();
                if (TextVerticalAlignment != null) hash = (hash * 397) ^ TextVerticalAlignment.Value.GetHashCode();
                if (IsVertical != null) hash = (hash * 397) ^ IsVertical.Value.GetHashCode();
                if (Underline != null) hash = (hash * 397) ^ Underline.Value.GetHashCode();
                if (Location != null)
                {
                    // X and Y are folded separately, so Location adds two steps to the chain.
                    hash = (hash * 397) ^ Location.Value.X.GetHashCode();
                    hash = (hash * 397) ^ Location.Value.Y.GetHashCode();
                }
                if (Size != null) hash = (hash * 397) ^ Size.GetHashCode();
                if (Color != null) hash = (hash * 397) ^ Color.GetHashCode();
                if (BorderColor != null) hash = (hash * 397) ^ BorderColor.GetHashCode();
                if (FillColor != null) hash = (hash * 397) ^ FillColor.GetHashCode();
                if (AltColor != null) hash = (hash * 397) ^ AltColor.GetHashCode();
                if (DashWidth != null) hash = (hash * 397) ^ DashWidth.Value.GetHashCode();
                if (AltDashWidth != null) hash = (hash * 397) ^ AltDashWidth.Value.GetHashCode();
                if (Width != null) hash = (hash * 397) ^ Width.Value.GetHashCode();
                if (Image != null) hash = (hash * 397) ^ Image.GetHashCode();
                if (ContentResizeMode != null) hash = (hash * 397) ^ ContentResizeMode.GetHashCode();
                if (ContentTransform != null) hash = (hash * 397) ^ ContentTransform.GetHashCode();
                if (Opacity != null) hash = (hash * 397) ^ Opacity.Value.GetHashCode();
                if (BorderWidth != null) hash = (hash * 397) ^ BorderWidth.Value.GetHashCode();
                if (SourcePoint0 != null) hash = (hash * 397) ^ SourcePoint0.Value.GetHashCode();
                if (SourcePoint1 != null) hash = (hash * 397) ^ SourcePoint1.Value.GetHashCode();
                if (BarcodeData != null) hash = (hash * 397) ^ BarcodeData.GetHashCode();

                return hash;
            }
        }
    }

    public class ItemDataCollection : Dictionary<string, ItemData>
    {
        /// <summary>
        /// Folds key then value for each entry in enumeration order, so the same entries enumerated
        /// in a different order give a different hash.
        /// </summary>
        public override int GetHashCode()
        {
            const int value = 23;
            unchecked
            {
                var hash = value;
                foreach (var item in this)
                {
                    hash = (hash * 397) ^ item.Key.GetHashCode();
                    hash = (hash * 397) ^ item.Value.GetHashCode();
                }
                return hash;
            }
        }
    }

    /// <summary>
    /// Surfaces and Placeholders bind to JSON properties of those names; any other top-level JSON
    /// property lands in DataItems through JsonExtensionData.
    /// </summary>
    public class ItemsData
    {
        public Dictionary<string, ItemDataCollection> Surfaces { get; set; }

        public Dictionary<string, string> Placeholders { get; set; }

        [JsonExtensionData]
        public IDictionary<string, JToken> DataItems { get; set; }

        /// <summary>
        /// Builds a fresh collection on every read by converting each extension token to ItemData.
        /// It is empty when DataItems is null and never null itself, and edits to it are not stored
        /// back.
        /// </summary>
        public ItemDataCollection RootItems
        {
            get
            {
                var rootItems = new ItemDataCollection();
                if (DataItems != null)
                {
                    foreach (var di in DataItems)
                    {

                        var item = di.Value.ToObject<ItemData>();
                        rootItems.Add(di.Key, item);
                    }
                }
                return rootItems;

            }
        }
        /// <summary>
        /// Seed 17; folds surfaces, then placeholders, then root items, and reading RootItems here
        /// converts every extension token again each time the hash is taken.
        /// </summary>
        public override int GetHashCode()
        {
            const int value = 17;
            unchecked
            {
                var hash = value;
                if (Surfaces != null)
                {
                    foreach (var item in Surfaces)
                    {
                        hash = (hash * 397) ^ item.Key.GetHashCode();
                        hash = (hash * 397) ^ item.Value.GetHashCode();
                    }
                }

                if (Placeholders != null)
                {
                    foreach (var item in Placeholders)
                    {
                        hash = (hash * 397) ^ item.Key.GetHashCode();
                        hash = (hash * 397) ^ item.Value.GetHashCode();
                    }
                }

                if (RootItems != null) hash = (hash * 397) ^ RootItems.GetHashCode();
                return hash;
            }
        }
    }
}
