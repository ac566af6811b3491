/*
 * Declares a set of per-frame settings, most of them nullable, and an ApplyTo method that takes a
 * BaseItem. IIdmlFrameConfig inherits that contract with nothing added, while IPsdFrameConfig
 * extends it with more text, image and item options. Only signatures are fixed here: which values
 * ApplyTo reads, and what it does with a property that holds no value, is left to each
 * implementation.
 */
using System.Collections.Generic;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.PsdParser;
using CustomersCanvas.Core.ProductModel.Items;
using ZXing;

namespace CustomersCanvas.Core.Convert
{
    public interface IFrameConfig
    {
        /// <summary>
        /// Nullable bool, like most settings here, so a value can be absent as well as true or
        /// false, and code that reads these must handle the absent case.
        /// </summary>
        bool? Background { get; set; }
        bool? Foreground { get; set; }
        bool? Region { get; set; }
        /// <summary>
        /// Typed as BooleanAndAuto? rather than bool?, so it takes that type's values instead of
        /// true or false.
        /// </summary>
        BooleanAndAuto? RichTextMode { get; set; }
        bool? TextPlaceholder { get; set; }
        int? TextMaxLineLength { get; set; }
        int? TextMaxLineCount { get; set; }
        bool? Frame { get; set; }
        bool? Placeholder { get; set; }
        bool? IsCoverMode { get; set; }
        bool? FixedStubContentSize { get; set; }
        PlaceholderType? PlaceholderType { get; set; }
        BarcodeFormat? BarcodePlaceholderType { get; set; }
        string PlaceholderLinkId { get; set; }
        PlaceholderItem.ResizeMode? PlaceholderResizeMode { get; set; }
        PlaceholderItem.VerticalContentAlignment? PlaceholderContentVerticalAlign { get; set; }
        PlaceholderItem.HorizontalContentAlignment? PlaceholderContentHorizontalAlign { get; set; }

        BoundedTextVObject.ShrinkMode? TextShrinkMode { get; set; }
        BoundedTextVObject.OverflowStrategyMode? OverflowStrategy { get; set; }
        TextWrappingMode? TextWrappingMode { get; set; }
        TextVerticalAlignment? TextVerticalAlignment { get; set; }

        int? RichTextCharacterLimit { get; set; }
        bool? CheckTextCrop { get; set; }

        string ImageAllowedPublicGallerySubfolder { get; set; }
        string ImageAllowedGallerySubfolder { get; set; }
        List<string> AllowedTabs { get; set; }

        ImageEffect? ImageEffect { get; set; }

        bool? Locked { get; set; }

        /// <summary>
        /// The permission groups and the theme binding are typed by members of TemplateConfig and
        /// are not declared with the nullable marker.
        /// </summary>
        TemplateConfig.ManipulationPermissions ManipulationPermissions { get; set; }
        TemplateConfig.VisualizationPermissions VisualizationPermissions { get; set; }
        TemplateConfig.TextPermissions TextPermissions { get; set; }
        TemplateConfig.PlaceholderPermissions PlaceholderPermissions { get; set; }
        TemplateConfig.ShapePermissions ShapePermissions { get; set; }
        TemplateConfig.BarcodePermissions BarcodePermissions { get; set; }
        TemplateConfig.FrontendPermissions FrontendPermissions { get; set; }
        TemplateConfig.PathBoundedTextPermissions PathBoundedTextPermissions { get; set; }
        TemplateConfig.ItemPermissions ItemPermissions { get; set; }
        TemplateConfig.ImagePermissions ImagePermissions { get; set; }
        TemplateConfig.ThemeBinding ThemeBinding { get; set; }
        /// <summary>
        /// Plain bool, unlike the other flags, so it always holds true or false.
        /// </summary>
        bool IsVariable { get; set; }
        /// <summary>
        /// Takes the target item; the contract does not say which settings are copied or in what
        /// order.
        /// </summary>
        void ApplyTo(BaseItem baseItem);
    }

    public interface IIdmlFrameConfig : IFrameConfig
    {
    }

    public interface IPsdFrameConfig : IFrameConfig
    {
        bool? RasterizeVectorContentInSmartFrame { get; set; }
        string BackgroundImage { get; set; }
        bool? MultiValueItem { get; set; }
        bool? MultiValueItemKeepTransformation { get; set; }
        /// <summary>
        /// Plain int, so unlike the nullable members it always holds a number.
        /// </summary>
        int MviFirstItemIndex { get; set; }
        bool? AutoScaledText { get; set; }
        bool? PathBoundedText { get; set; }
        string ContainerName { get; set; }
        string TextureFilePath { get; set; }
        string PreviewSpotColor { get; set; }
        string TranslationKey { get; set; }
        int? TextColumnCount { get; set; }
        bool? ForceRichText { get; set; }
    }
}
