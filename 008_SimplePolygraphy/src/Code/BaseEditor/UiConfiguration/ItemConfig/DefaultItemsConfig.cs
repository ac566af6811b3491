/*
 * Defines the JSON shape of the default settings for each kind of design item, with one nested
 * object per kind gathered in DefaultItemsConfig. The types form an inheritance chain so that
 * shared keys are declared once. ItemDefaultConfig carries position, size, angle, opacity and the
 * permission groups, and ShapeItemDefaultConfig adds border and fill. RectangleItemDefaultConfig
 * and ContentItemDefaultConfig lead on to images, barcodes, galleries and text, while lines and
 * placeholders branch off separately. Most fields are nullable or references, so an omitted key
 * stays null; the few plain bool, enum and struct fields fall back to their zero values.
 */
using System.Collections.Generic;
using System.Drawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core;
using CustomersCanvas.Core.ProductModel.Items;
using JetBrains.Annotations;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration.ItemConfig
{
    public class BarcodePermissionsDefault
    {
        [JsonProperty("allowChangeBarcodeType")]
        public bool? AllowChangeBarcodeType;

        [JsonProperty("allowChangeBarcodeContent")]
        public bool? AllowChangeBarcodeContent;
    }

    /// <summary>
    /// Adds barcode settings on top of the image defaults. BarcodeContent is an untyped object
    /// here, so any JSON value is accepted as it comes, unlike the BarcodeData field of the gallery
    /// and placeholder configs.
    /// </summary>
    public class BarcodeItemDefaultConfig : ImageItemDefaultConfig
    {
        [JsonProperty("barcodePermissions")]
        public BarcodePermissionsDefault BarcodePermissons;

        [JsonProperty("barcodeContent")]
        public object BarcodeContent;
    }

    public class StrokeDefaultConfig
    {
        [JsonProperty("size")]
        public float? Size;
        [JsonProperty("color")]
        public string Color;
    }

    public class ShadowDefaultConfig
    {
        [JsonProperty("size")]
        public float? Size;
        [JsonProperty("angle")]
        public float? Angle;
        [JsonProperty("distance")]
        public float? Distance;
        [JsonProperty("color")]
        public string Color;
    }

    public class LocationDefaultConfig
    {
        [JsonProperty("x")]
        public string X;
        [JsonProperty("y")]
        public string Y;
        [JsonProperty("originX")]
        public string OriginX;
        [JsonProperty("originY")]
        public string OriginY;
    }

    public class TextPermissionsConfig
    {
        [JsonProperty("allowChangeText")]
        public bool? AllowChangeText;
        [JsonProperty("allowChangeFont")]
        public bool? AllowChangeFont;
        [JsonProperty("allowChangeFontSize")]
        public bool? AllowChangeFontSize;
        [JsonProperty("allowChangeFontColor")]
        public bool? AllowChangeFontColor;
        [JsonProperty("allowChangeTextAlignment")]
        public bool? AllowChangeTextAlignment;
        [JsonProperty("allowChangeTextBIU")]
        public bool? AllowChangeTextBIU;
        [JsonProperty("allowChangeShadow")]
        public bool? AllowChangeShadow;
        [JsonProperty("allowChangeStroke")]
        public bool? AllowChangeStroke;
    }

    public class FontDefaultSettings
    {
        /// <summary>
        /// <see cref="TextVObject.FontPostScriptName"/>
        /// </summary>
        [JsonProperty("postScriptName")] 
        public string PostScriptName;
        /// <summary>
        /// <see cref="TextVObject.FontSize"/>
        /// </summary>
        [JsonProperty("size")] 
        public float? Size;
        /// <summary>
        /// <see cref="TextVObject.FauxBold"/>
        /// </summary>
        [JsonProperty("fauxBold")] 
        public bool? FauxBold;
        /// <summary>
        /// <see cref="TextVObject.FauxItalic"/>
        /// </summary>
        [JsonProperty("fauxItalic")] 
        public bool? FauxItalic;
        /// <summary>
        /// <see cref="TextVObject.AllCapsEnabled"/>
        /// </summary>
        [JsonProperty("allCaps")] 
        public bool? AllCaps;
    }

    /// <summary>
    /// Alignment is a nullable enum with no string converter, so Json.NET writes it in its default
    /// numeric form, unlike ContentResizeMode, which travels as a name.
    /// </summary>
    public class BaseTextItemConfig : ContentItemDefaultConfig
    {
        [JsonProperty("text")]
        public string Text;
        [JsonProperty("font")] 
        public FontDefaultSettings Font;
        [JsonProperty("alignment")]
        public TextAlignment? Alignment;
        [JsonProperty("underline")]
        public bool? Underline;
        [JsonProperty("color")]
        public string Color;
        [JsonProperty("tracking")]
        public float? Tracking;
        [JsonProperty("leading")]
        public float? Leading;
        [JsonProperty("horizontalScale")]
        public float? HorizontalScale;
        [JsonProperty("verticalScale")]
        public float? VerticalScale;
        
        [JsonProperty("stroke")]
        public StrokeDefaultConfig Stroke;
        [JsonProperty("shadow")]
        public ShadowDefaultConfig Shadow;
        
        [JsonProperty("textPermissions")]
        public TextPermissionsConfig TextPermissions;
    }

    /// <summary>
    /// Adds mask opacity between the rectangle config and the image and text configs. Through
    /// RectangleItemDefaultConfig, those content items also inherit border, fill and shape
    /// permissions from ShapeItemDefaultConfig.
    /// </summary>
    public class ContentItemDefaultConfig : RectangleItemDefaultConfig
    {
        [JsonProperty("maskOpacity")]
        public float? MaskOpacity;
    }

    /// <summary>
    /// Carries the same placeholder fields as PlaceholderItemDefaultConfig but derives from the
    /// image config, so it also has image permissions, overlay color and image URL. The two classes
    /// share no base for these fields, so a new placeholder key has to be added to both to appear
    /// in both JSON objects.
    /// </summary>
    public class GalleryItemConfig : ImageItemDefaultConfig
    {
        [JsonProperty("placeholderPermissions")]
        public PlaceholderPermissonsDefault PlaceholderPermissions;
        [JsonProperty("contentPermissions")]
        public ContentPermissionsDefault ContentPermissions;

        /// <summary>
        /// StringEnumConverter makes the mode travel as its member name in JSON; the field is null
        /// when the key is absent.
        /// </summary>
        [JsonProperty("contentResizeMode")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlaceholderItem.ResizeMode? ContentResizeMode;

        [JsonProperty("barcodeContent")] [CanBeNull]
        public BarcodeData BarcodeContent;

        /// <summary>
        /// Plain bools default to false when the key is absent, unlike the nullable flags elsewhere
        /// in this file.
        /// </summary>
        [JsonProperty("isCoverMode")] public bool IsCoverMode;
        [JsonProperty("fixedStubSize")] public bool FixedStubContentSize;
        [JsonProperty("allowedSubfolder")] [CanBeNull] public string AllowedSubfolder;
        [JsonProperty("allowedTabs")] [CanBeNull] public List<string> AllowedTabs;

        [JsonProperty("contentImageUrl")]
        [CanBeNull]
        public string ContentImageUrl;

        /// <summary>
        /// Never read from or written to JSON; only code sets this value.
        /// </summary>
        [JsonIgnore]
        public bool IsStubContent;
    }

    /// <summary>
    /// Caution: This class is also used as a model for a JS library 
    /// </summary>
    public class DefaultItemsConfig
    {
        [JsonProperty("image")]
        public GalleryItemConfig Image;

        /// <summary>
        /// Plain text and rich text defaults share the TextConfig shape but are separate objects
        /// under different keys.
        /// </summary>
        [JsonProperty("text")]
        public TextConfig Text;

        [JsonProperty("richText")]
        public TextConfig RichText;

        [JsonProperty("barcode")]
        public BarcodeItemDefaultConfig Barcode;

        [JsonProperty("line")]
        public LineItemDefaultConfig Line;

        /// <summary>
        /// Some C# names differ from their JSON keys, such as Rectangle under "rect" and
        /// Placeholder under "placeholderItem". The serialized form uses only the keys.
        /// </summary>
        [JsonProperty("rect")]
        public RectangleItemDefaultConfig Rectangle;

        [JsonProperty("ellipse")]
        public EllipseItemDefaultConfig Ellipse;

        [JsonProperty("placeholderItem")]
        public PlaceholderItemDefaultConfig Placeholder;

        [JsonProperty("shape")]
        public ShapeItemDefaultConfig Shape;
    }

    /// <summary>
    /// Adds no members, so ellipse defaults have exactly the shape fields.
    /// </summary>
    public class EllipseItemDefaultConfig : ShapeItemDefaultConfig
    {
    }

    public class ImagePermissionsConfig
    {
        [JsonProperty("allowChangeImage")]
        public bool? AllowChangeImage;

        [JsonProperty("allowEditImage")]
        public bool? AllowEditImage;
    }

    public class ImageItemDefaultConfig : ContentItemDefaultConfig
    {
        [JsonProperty("imagePermissions")]
        public ImagePermissionsConfig ImagePermissions;

        [JsonProperty("addImageAsPlaceholder")]
        public bool? AddImageAsPlaceholder;

        [JsonProperty("overlayColor")]
        public string OverlayColor;

        [JsonProperty("imageUrl")]
        public string ImageUrl;
    }

    public class ManipulationPermissionsConfig
    {
        [JsonProperty("allowDelete")]
        public bool? AllowDelete;

        [JsonProperty("allowMoveHorizontal")]
        public bool? AllowMoveHorizontal;

        [JsonProperty("allowMoveVertical")]
        public bool? AllowMoveVertical;

        [JsonProperty("allowRotate")]
        public bool? AllowRotate;

        [JsonProperty("allowDragAndDrop")]
        public bool? AllowDragAndDrop;

        /// <summary>
        /// Handler's visibility configuration around "bounding" rectangle of this item
        /// </summary>
        [JsonProperty("resizeGrips")]
        public ResizeGripsPermissionsConfig ResizeGrips;
    }

    public class VisualizationPermissionsConfig
    {
        [JsonProperty("noPrint")]
        public bool? NoPrint;

        [JsonProperty("noShow")]
        public bool? NoShow;
    }

    public class ItemToolbarPermissions
    {
        [JsonProperty("showDeleteButton")]
        public bool? ShowDeleteButton;

        [JsonProperty("showEditButton")]
        public bool? ShowEditButton;

        [JsonProperty("showSelectButton")]
        public bool? ShowSelectButton;
    }

    public class ItemDefaultConfig
    {
        [JsonProperty("manipulationPermissions")]
        public ManipulationPermissionsConfig ManipulationPermissions;

        [JsonProperty("visualizationPermissions")]
        public VisualizationPermissionsConfig VisualizationPermissions;

        [JsonProperty("itemPermissions")]
        public ItemPermissionsConfig ItemPermissions;

        [JsonProperty("textWrappingMode")]
        public string TextWrappingMode;

        [JsonProperty("angle")]
        public float? Angle;

        [JsonProperty("opacity")]
        public float? Opacity;

        [JsonProperty("location")]
        public LocationDefaultConfig Location;

        [JsonProperty("name")]
        public string Name;

        [JsonProperty("themeBinding")]
        public ThemeBinding ThemeBinding;
        
        [JsonProperty("isVariable")]
        public bool? isVariable;
        
        /// <summary>
        /// LineItemDefaultConfig hides this string with a float? under the same JSON key. Reading
        /// Width through a LineItemDefaultConfig reference gives the number, while reading it
        /// through an ItemDefaultConfig reference gives this string.
        /// </summary>
        [JsonProperty("width")]
        public string Width;
        
        [JsonProperty("height")]
        public string Height;
    }

    /// <summary>
    /// Edge is a plain bool and so defaults to false when absent, while Corner is left null when
    /// absent.
    /// </summary>
    public class ResizeGripsPermissionsConfig
    {
        [JsonProperty("edge")] public bool Edge;
        [JsonProperty("corner")] public string[] Corner;
    }

    public class LinePermissionConfig
    {
        [JsonProperty("allowChangeLineWidth")]
        public bool? AllowChangeLineWidth;
        [JsonProperty("allowChangeLineColor")]
        public bool? AllowChangeLineColor;
    }
    /// <summary>
    /// Derives straight from ItemDefaultConfig, so lines get no border, fill or shape permissions;
    /// their look comes from Width, Color and LinePermissions.
    /// </summary>
    public class LineItemDefaultConfig : ItemDefaultConfig
    {
        [JsonProperty("width")]
        public new float? Width;

        [JsonProperty("color")]
        public string Color;
        
        [JsonProperty("fixedWidth")]
        public bool? FixedWidth;

        /// <summary>
        /// PointF is a struct, so an absent point reads as (0, 0) rather than null.
        /// </summary>
        [JsonProperty("point0")]
        public PointF Point0;

        [JsonProperty("point1")]
        public PointF Point1;
        
        [JsonProperty("linePermissions")]
        public LinePermissionConfig LinePermissions;
    }

    public class PlaceholderPermissonsDefault
    {
        [JsonProperty("allowEditContent")]
        public bool? AllowEditContent;

        [JsonProperty("showSelectButton")]
        public bool? ShowSelectButton;

        [JsonProperty("showHandleButton")]
        public bool? ShowHandleButton;
    }

    public class ContentPermissionsDefault
    {
        [JsonProperty("imagePermissions")]
        public ImagePermissionsConfig ImagePermissions;

        [JsonProperty("barcodePermissions")]
        public BarcodePermissionsDefault BarcodePermissons;
    }

    /// <summary>
    /// Placeholder defaults build on the shape settings and add content rules. The fields from
    /// ContentResizeMode on repeat those of GalleryItemConfig.
    /// </summary>
    public class PlaceholderItemDefaultConfig : ShapeItemDefaultConfig
    {
        [JsonProperty("placeholderPermissions")]
        public PlaceholderPermissonsDefault PlaceholderPermissions;

        [JsonProperty("contentPermissions")]
        public ContentPermissionsDefault ContentPermissions;

        [JsonProperty("contentResizeMode")]
        [JsonConverter(typeof(StringEnumConverter))]
        public PlaceholderItem.ResizeMode? ContentResizeMode;

        [JsonProperty("barcodeContent")]
        [CanBeNull]
        public BarcodeData BarcodeContent;

        [JsonProperty("isCoverMode")] public bool IsCoverMode;
        [JsonProperty("fixedStubSize")] public bool FixedStubContentSize;
        [JsonProperty("allowedSubfolder")] [CanBeNull] public string AllowedSubfolder;
        [JsonProperty("allowedTabs")] [CanBeNull] public List<string> AllowedTabs;

        [JsonProperty("contentImageUrl")]
        [CanBeNull]
        public string ContentImageUrl;

        [JsonIgnore]
        public bool IsStubContent;
    }

    /// <summary>
    /// Adds no members; content, image, barcode, gallery and text configs all derive from this
    /// type.
    /// </summary>
    public class RectangleItemDefaultConfig : ShapeItemDefaultConfig
    {
    }

    public class ShapePermissionsConfig
    {
        [JsonProperty("allowChangeBorderWidth")]
        public bool? AllowChangeBorderWidth;

        [JsonProperty("allowChangeFillColor")]
        public bool? AllowChangeFillColor;

        [JsonProperty("allowChangeBorderColor")]
        public bool? AllowChangeBorderColor;
    }

    public class ShapeItemDefaultConfig : ItemDefaultConfig
    {
        [JsonProperty("borderColor")]
        public string BorderColor;

        [JsonProperty("fillColor")]
        public string FillColor;

        [JsonProperty("borderWidth")]
        public float? BorderWidth;

        [JsonProperty("shapePermissions")]
        public ShapePermissionsConfig ShapePermissions;
    }

    public class ParagraphSettingsConfig
    {
        [JsonProperty("spaceBefore")]
        public float? SpaceBefore;
        [JsonProperty("spaceAfter")]
        public float? SpaceAfter;
        [JsonProperty("firstLineIndent")]
        public float? FirstLineIndent;
    }

    public class TextConfig : BaseTextItemConfig
    {
        [JsonProperty("maxLineCount")]
        public int? MaxLineCount;

        [JsonProperty("maxLineLength")]
        public int? MaxLineLength;

        [JsonProperty("isVertical")]
        public bool? IsVertical;

        /// <summary>
        /// RectangleF is a struct, so an absent key leaves an empty rectangle at the origin.
        /// </summary>
        [JsonProperty("textRectangle")]
        public RectangleF TextRectangle;

        [JsonProperty("wrappingMargin")]
        public float? WrappingMargin;
        
        [JsonProperty("paragraphSettings")]
        public ParagraphSettingsConfig ParagraphSettings;

        [JsonProperty("verticalAlignment")]
        public string VerticalAlignment;

        /// <summary>
        /// The field is unsigned, so only zero or a positive limit fits.
        /// </summary>
        [JsonProperty("characterLimit")]
        public uint? CharacterLimit;

        /// <summary>
        /// Unlike most settings, these two enums are not nullable, so an absent key gives each
        /// enum's zero value.
        /// </summary>
        [JsonProperty("overflowStrategy")]
        public BoundedTextVObject.OverflowStrategyMode OverflowStrategy;

        [JsonProperty("textShrinkMode")]
        public BoundedTextVObject.ShrinkMode TextShrinkMode;
    }
}
