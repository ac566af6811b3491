/*
 * Rewrites the CMYK color strings in a UI configuration so each one carries an RGB preview next to
 * its CMYK values. Calculate walks the color picker palettes (top level and per section), the
 * product themes and the default item configs, and replaces each color in place with the result of
 * CalculatePreview. CalculatePreview finds which of three CMYK notations a string uses, computes
 * the RGB preview through the injected ColorManagement, and writes the color back in that same
 * notation with the preview. Strings in any other notation pass through unchanged. A flag set
 * during the walk records whether device-cmyk was seen, and one warning is logged at the end.
 */
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core;
using CustomersCanvas.Core.ProductModel;
using Newtonsoft.Json.Linq;
using NLog;
using SimplePolygraphy.Code.BaseEditor.UiConfiguration;
using SimplePolygraphy.Code.BaseEditor.UiConfiguration.ItemConfig;

namespace SimplePolygraphy.ColorProfiles
{
   public class CmykPreviewCalculator
   {
      private readonly ILogger _logger;
      private readonly ColorManagement _colorManagement;

      /// <summary>
      /// Set by CalculatePreview when it converts a device-cmyk color. It is reset at the start of
      /// each Calculate call and read at the end of that call to decide whether to log the warning.
      /// </summary>
      private bool _containsDeviceCmykScheme;

      /// <summary>
      /// The CMYK notation a color string matched. CalculatePreview uses it to pick the output
      /// formatter, so the rewritten color keeps its original notation.
      /// </summary>
      private enum CmykType
      {
         Undefined,
         DeviceCmyk,
         RelativeCmyk,
         PercentCmyk
      }

      public CmykPreviewCalculator(ColorManagement colorManagement)
      {
         _logger = LogManager.GetCurrentClassLogger();
         _colorManagement = colorManagement;
      }

      /// <summary>
      /// Mutates uiConfig in place and returns the same object. A null Widgets, ProductThemes or
      /// DefaultItemsConfig is skipped. isFromApi only changes the wording of the warning.
      /// </summary>
      public PublicApiConfig Calculate(PublicApiConfig uiConfig, bool isFromApi)
      {
         // Reset so that a device-cmyk color from an earlier call does not trigger the warning for
         // this configuration.
         _containsDeviceCmykScheme = false;

         // The dotted path reads Widgets.ColorPicker.palette and yields null when any step is
         // missing.
         var palette = uiConfig.Widgets?.SelectToken("ColorPicker.palette");
         if (palette != null)
         {
            ConvertColorPickerPalette(palette);
         }
         
         var sections = uiConfig.Widgets?.SelectToken("ColorPicker.sections");
         // Sections are walked only when they form a JSON array, and each section may carry its
         // own palette.
         if (sections != null && sections.Type == JTokenType.Array)
         {
            var sectionsCount = sections.Count();
            for (var i = 0; i < sectionsCount; i++)
            {
               palette = sections[i].SelectToken("palette");
               if (palette != null)
               {
                  ConvertColorPickerPalette(palette);
               }
            }
         }         

         if (uiConfig.ProductThemes != null)
         {
            uiConfig.ProductThemes = ConvertProductThemesColor(uiConfig.ProductThemes);
         }

         if (uiConfig.DefaultItemsConfig != null)
         {
            uiConfig.DefaultItemsConfig = CalculateItemsColorsPreview(uiConfig.DefaultItemsConfig);
         }

         if (_containsDeviceCmykScheme)
         {
            LogWarning(isFromApi);
         }

         return uiConfig;
      }

      /// <summary>
      /// The palette is treated as a list of rows. Each child that is a JSON array has its entries
      /// replaced in place, and other children are skipped. For example, the row ["#fff", a cmyk
      /// string] keeps "#fff" and rewrites only the cmyk entry.
      /// </summary>
      private void ConvertColorPickerPalette(JToken palette)
      {
         foreach (var token in palette)
         {
            if (token.Type != JTokenType.Array)
            {
               continue;
            }

            var colorsCount = token.Count();
            for (var j = 0; j < colorsCount; j++)
            {
               var color = token[j].ToObject<string>();
               token[j] = CalculatePreview(color);
            }
         }
      }

      /// <summary>
      /// Every value in each theme is rewritten. ItemData values get their individual color
      /// properties converted, and any other value is read back as a color through GetColor and
      /// replaced by its preview string.
      /// </summary>
      private Dictionary<string, ProductThemeConfig> ConvertProductThemesColor(Dictionary<string, ProductThemeConfig> productThemes)
      {
         var themeConfigs = productThemes.Values;
         foreach (var themeConfig in themeConfigs)
         {
            // Walks by index with ElementAt and writes back through the indexer under the same
            // key, so the entry count stays the same during the loop.
            for (var i = 0; i < themeConfig.Count; ++i)
            {
               var configKeyValue = themeConfig.ElementAt(i);

               if (configKeyValue.Value is ItemData item)
               {
                  themeConfig[configKeyValue.Key] = ConvertItemDataColors(item);
               }
               else
               {
                  themeConfig[configKeyValue.Key] = CalculatePreview(themeConfig.GetColor(configKeyValue.Key));
               }
            }
         }

         return productThemes;
      }

      /// <summary>
      /// Text and Image also go through CalculatePreview, which returns them unchanged unless they
      /// match a CMYK notation. Shadow and Stroke are optional and are converted only when present.
      /// </summary>
      private ItemData ConvertItemDataColors(ItemData itemData)
      {
         itemData.AltColor = CalculatePreview(itemData.AltColor);
         itemData.BorderColor = CalculatePreview(itemData.BorderColor);
         itemData.Color = CalculatePreview(itemData.Color);
         itemData.FillColor = CalculatePreview(itemData.FillColor);
         itemData.HorizontalLineColor = CalculatePreview(itemData.HorizontalLineColor);
         itemData.VerticalLineColor = CalculatePreview(itemData.VerticalLineColor);
         itemData.Text = CalculatePreview(itemData.Text);
         itemData.Image = CalculatePreview(itemData.Image);
         
         if (itemData.Shadow != null)
         {
            itemData.Shadow.Color = CalculatePreview(itemData.Shadow.Color);
         }

         if (itemData.Stroke != null)
         {
            itemData.Stroke.Color = CalculatePreview(itemData.Stroke.Color);
         }
         
         return itemData;
      }

      /// <summary>
      /// Converts each item kind that is present. The casts back to the specific types hold because
      /// every helper returns the same instance it was given.
      /// </summary>
      private DefaultItemsConfig CalculateItemsColorsPreview(DefaultItemsConfig defaultItemsConfig)
      {
         if (defaultItemsConfig.Image != null)
         {
            defaultItemsConfig.Image = (GalleryItemConfig)CalculateImageItemColorsPreview(defaultItemsConfig.Image);
         }

         if (defaultItemsConfig.Text != null)
         {
            defaultItemsConfig.Text = CalculateTextColorsPreview(defaultItemsConfig.Text);
         }

         if (defaultItemsConfig.RichText != null)
         {
            defaultItemsConfig.RichText = CalculateTextColorsPreview(defaultItemsConfig.RichText);
         }

         if (defaultItemsConfig.Barcode != null)
         {
            defaultItemsConfig.Barcode = (BarcodeItemDefaultConfig)CalculateImageItemColorsPreview(defaultItemsConfig.Barcode);
         }

         if (defaultItemsConfig.Line != null)
         {
            defaultItemsConfig.Line = CalculateLineItemColorsPreview(defaultItemsConfig.Line);
         }

         if (defaultItemsConfig.Rectangle != null)
         {
            defaultItemsConfig.Rectangle = (RectangleItemDefaultConfig)CalculateShapeColorsPreview(defaultItemsConfig.Rectangle);
         }

         if (defaultItemsConfig.Ellipse != null)
         {
            defaultItemsConfig.Ellipse = (EllipseItemDefaultConfig)CalculateShapeColorsPreview(defaultItemsConfig.Ellipse);
         }

         if (defaultItemsConfig.Placeholder != null)
         {
            defaultItemsConfig.Placeholder = (PlaceholderItemDefaultConfig)CalculateShapeColorsPreview(defaultItemsConfig.Placeholder);
         }

         if (defaultItemsConfig.Shape != null)
         {
            defaultItemsConfig.Shape = CalculateShapeColorsPreview(defaultItemsConfig.Shape);
         }

         return defaultItemsConfig;
      }

      private LineItemDefaultConfig CalculateLineItemColorsPreview(LineItemDefaultConfig lineItemDefaultConfig)
      {
         lineItemDefaultConfig.Color = CalculatePreview(lineItemDefaultConfig.Color);
         return lineItemDefaultConfig;
      }

      /// <summary>
      /// Converts the text, shadow and stroke colors, then the border and fill colors through
      /// CalculateShapeColorsPreview. The as cast returns the same TextConfig instance that was
      /// passed in.
      /// </summary>
      private TextConfig CalculateTextColorsPreview(TextConfig textConfig)
      {
         textConfig.Color = CalculatePreview(textConfig.Color);

         if (textConfig.Shadow != null)
         {
            textConfig.Shadow.Color = CalculatePreview(textConfig.Shadow.Color);
         }

         if (textConfig.Stroke != null)
         {
            textConfig.Stroke.Color = CalculatePreview(textConfig.Stroke.Color);
         }

         return CalculateShapeColorsPreview(textConfig) as TextConfig;
      }

      /// <summary>
      /// The overlay color is converted here, and the border and fill colors are handled by the
      /// shared shape helper.
      /// </summary>
      private ImageItemDefaultConfig CalculateImageItemColorsPreview(ImageItemDefaultConfig imageItemDefaultConfig)
      {
         imageItemDefaultConfig.OverlayColor = CalculatePreview(imageItemDefaultConfig.OverlayColor);
         return CalculateShapeColorsPreview(imageItemDefaultConfig) as ImageItemDefaultConfig;
      }

      private ShapeItemDefaultConfig CalculateShapeColorsPreview(ShapeItemDefaultConfig shapeItemDefaultConfig)
      {
         shapeItemDefaultConfig.BorderColor = CalculatePreview(shapeItemDefaultConfig.BorderColor);
         shapeItemDefaultConfig.FillColor = CalculatePreview(shapeItemDefaultConfig.FillColor);
         return shapeItemDefaultConfig;
      }

      /// <summary>
      /// A null or empty string is returned as is. The first pattern that matches decides the
      /// notation, in the order device, percent, relative. Any other string is returned unchanged
      /// before any parsing happens.
      /// </summary>
      private string CalculatePreview(string color)
      {
         if (string.IsNullOrEmpty(color))
         {
            return color;
         }

         var type = CmykType.Undefined;
         if (Common.HtmlDeviceCMYK.IsMatch(color))
         {
            type = CmykType.DeviceCmyk;
         }
         else if (Common.HtmlPercentCMYK.IsMatch(color))
         {
            type = CmykType.PercentCmyk;
         }
         else if (Common.HtmlRelativeCMYK.IsMatch(color))
         {
            type = CmykType.RelativeCmyk;
         }
         else
         {
            return color;
         }

         var cmykColor = Common.ParseWebColor(color) as CmykColor;
         // The RGB preview is computed once and then embedded by whichever formatter matches the
         // detected notation.
         var rgbPreviewColor = ColorManagement.GetPreviewColor(_colorManagement, cmykColor);

         switch (type)
         {
            case CmykType.DeviceCmyk:
               // The color stays in device notation; the flag only causes the warning to be logged
               // at the end of Calculate.
               _containsDeviceCmykScheme = true;
               return Common.ConvertToDeviceCmykWebColor(cmykColor, Common.ConvertToWebColor(rgbPreviewColor));
            case CmykType.RelativeCmyk:
               return Common.ConvertToRelativeCmykWebColor(cmykColor, Common.ConvertToWebColor(rgbPreviewColor));
            case CmykType.PercentCmyk:
               return Common.ConvertToPercentCmykWebColor(cmykColor, Common.ConvertToWebColor(rgbPreviewColor));
            default:
               return color;
         }
      }

      /// <summary>
      /// Logs one warning per Calculate call, naming either the API or the client config as the
      /// source.
      /// </summary>
      private void LogWarning(bool isFromApi)
      {
         var message =
            $"The configuration from the {(isFromApi ? "API" : "clientConfig")} contains the color scheme of the device-cmyk. This scheme is obsolete. Please use the cmyk scheme.";
         _logger.Warn(message);
      }
   }
}
