/*
 * Static helpers used while turning frame configurations into product items. They resolve
 * per-frame settings against global configuration, where a non-null frame value generally wins and
 * the configuration supplies the default. They also pick the print-area container for a frame, set
 * resize grips per item kind, strip in-string placeholders from text and apply non-default color
 * profiles. Both public rich-text resolvers go through one private overload, so a non-Clip
 * overflow strategy overrides everything else.
 */
using System;
using System.Collections.Generic;
using System.Security.Cryptography;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.PsdParser;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using ColorProfile = Aurigma.GraphicsMill.ColorProfile;
using ResizeGripsPermissions = CustomersCanvas.Core.ProductModel.Items.ResizeGripsPermissions;

namespace CustomersCanvas.Core.Convert
{
    public class ParserHelper
    {
        /// <summary>
        /// Background is checked before Foreground, so a frame flagged as both lands in the
        /// background container. A frame with neither flag goes to the main container.
        /// </summary>
        public static BaseContainer GetContainer(PrintArea printArea, IFrameConfig config)
        {
            if (config.Background == true)
                return printArea.BgContainer;

            if (config.Foreground == true)
                return printArea.FgContainer;

            return printArea.MainContainer;
        }

        /// <summary>
        /// If the frame gives no mode, enabled paragraph text yields Auto and disabled yields
        /// False.
        /// </summary>
        public static BooleanAndAuto GetRichTextMode(ICcConfiguration configuration, IFrameConfig frameConfig)
        {
            var importMode = GetRichTextMode(frameConfig);
            if (importMode != null)
            {
                return importMode.Value;
            }

            return configuration.ParagraphTextEnabled ? BooleanAndAuto.Auto : BooleanAndAuto.False;
        }

        /// <summary>
        /// Like the IFrameConfig overload, but with paragraph text enabled a PSD frame whose
        /// ForceRichText is true gets True. A null or false ForceRichText gives Auto.
        /// </summary>
        public static BooleanAndAuto GetRichTextMode(ICcConfiguration configuration, IPsdFrameConfig frameConfig)
        {
            var importMode = GetRichTextMode((IFrameConfig)frameConfig);
            if (importMode != null)
            {
                return importMode.Value;
            }

            if (configuration.ParagraphTextEnabled)
            {
                return frameConfig.ForceRichText ?? false ? BooleanAndAuto.True : BooleanAndAuto.Auto;
            }

            return BooleanAndAuto.False;
        }

        /// <summary>
        /// For example, a frame with a non-Clip strategy and RichTextMode False still returns True.
        /// A null result tells callers that the frame made no choice.
        /// </summary>
        private static BooleanAndAuto? GetRichTextMode(IFrameConfig frameConfig)
        {
            if (frameConfig.OverflowStrategy != null
                && frameConfig.OverflowStrategy != BoundedTextVObject.OverflowStrategyMode.Clip)
            {
                return BooleanAndAuto.True;
            }
            return frameConfig.RichTextMode;
        }

        public static bool GetIsCoverMode(ICcConfiguration configuration, IFrameConfig frameConfig)
        {
            // Only a null frame value falls back to configuration, so the later ?? false never
            // takes effect.
            if (frameConfig.IsCoverMode == null)
                return configuration.DefaultPlaceholderCoverModeEnabled;
            return frameConfig.IsCoverMode ?? false;
        }

        public static PlaceholderType? GetPlaceholderType(IFrameConfig frameConfig)
        {
            // A null or false Placeholder flag returns null. A placeholder without an explicit
            // type defaults to Image.
            if (frameConfig.Placeholder == true)
                return frameConfig.PlaceholderType ?? PlaceholderType.Image;
            return null;
        }

        public static void ParseInStringPlaceholders(BaseTextItem textItem)
        {
            string text;
            // The unparsed text is saved before Text is replaced by the parser's output. Running
            // this twice on one item would record already-stripped text as the original.
            textItem.OriginalText = textItem.Text;
            textItem.Placeholders = textItem.IsRichText
                ? InStringPlaceholderParser.ParseRichText(textItem.Text, out text)
                : InStringPlaceholderParser.Parse(textItem.Text, out text);
            textItem.Text = text;
        }

        public static void ApplyManipulationPermissions(Item item, IFrameConfig frameConfig)
        {
            // Only an explicitly empty Corner array matches and disables every grip, for any item
            // type. A null ResizeGrips or Corner gives null here, not 0.
            if (frameConfig.ManipulationPermissions.ResizeGrips?.Corner?.Length == 0)
            {
                item.ManipulationPermissions.ResizeGrips = new ResizeGripsPermissions(false, false, false);
            }
            else if (item is ImageItem)
            {
                item.ManipulationPermissions.ResizeGrips = new ResizeGripsPermissions(true, false, true);
            }
            else if (item is BaseTextItem)
            {
                // Plain text gets the same grip set as images, while other text items enable all
                // three flags.
                item.ManipulationPermissions.ResizeGrips = item is PlainTextItem
                    ? new ResizeGripsPermissions(true, false, true)
                    : new ResizeGripsPermissions(true, true, true);
            }
            else
            {
                // For a placeholder, the grips go on its content rather than on the placeholder
                // itself. Empty placeholders and any other item kinds are left unchanged.
                var placeholder = item as PlaceholderItem;
                if (placeholder != null && !placeholder.IsEmptyContent)
                {
                    placeholder.Content.ManipulationPermissions.ResizeGrips =
                        new ResizeGripsPermissions(true, false, true);
                }
            }
        }

        public static void UpdateItemColorProfile(Item item, ColorProfile colorProfile)
        {
            // A null profile, or one equal to the default for its color space, leaves the item as
            // it is.
            if (colorProfile != null && !IsDefaultColorProfile(colorProfile))
            {
                item.SetColorProfile(colorProfile);
            }
        }

        private static bool IsDefaultColorProfile(ColorProfile colorProfile)
        {
            switch (colorProfile.ColorSpace)
            {
                case Aurigma.GraphicsMill.ColorSpace.Rgb:
                    return ColorManagement.CompareProfiles(ColorManagement.GetDefaultRgbProfile(), colorProfile);
                case Aurigma.GraphicsMill.ColorSpace.Grayscale:
                    return ColorManagement.CompareProfiles(ColorManagement.GetDefaultGrayscaleProfile(), colorProfile);
                case Aurigma.GraphicsMill.ColorSpace.Cmyk:
                    return ColorManagement.CompareProfiles(ColorManagement.GetDefaultCmykColorProfile(), colorProfile);
                // Color spaces other than RGB, grayscale and CMYK count as default, so their
                // profiles are never applied.
                default:
                    return true;
            }
        }

        public static bool CheckForceVectorContentInSmartFrame(ICcConfiguration configuration, IPsdFrameConfig frameConfig)
        {
            // Returns the inverse of the rasterize setting, taken from the frame when set and
            // otherwise from configuration. For example, a null frame value with
            // RasterizeVectorInSmartFrame false gives true.
            return frameConfig.RasterizeVectorContentInSmartFrame == null
                ? !configuration.RasterizeVectorInSmartFrame
                : !frameConfig.RasterizeVectorContentInSmartFrame.GetValueOrDefault();
        }

        public static Collection<PrintAreaContainer> GetDefaultPrintAreaContainers()
        {
            // The containers are added back to front: background, main, then foreground. Only the
            // background one uses the two-argument constructor.
            var result = new Collection<PrintAreaContainer>();

            result.Add(new PrintAreaContainer(null, true) { Name = Utils.BgContainerName });
            result.Add(new PrintAreaContainer { Name = Utils.MainContainerName });
            result.Add(new PrintAreaContainer { Name = Utils.FgContainerName });

            return result;
        }
    }
}
