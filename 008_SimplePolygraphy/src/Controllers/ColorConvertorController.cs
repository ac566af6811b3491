/*
 * Web API endpoints that convert a single color between CMYK and RGB using the injected
 * ColorManagement. CmykToRgb parses a CMYK web color and returns its RGB preview. RgbToCmyk
 * converts an RGB web color to CMYK through an sRGB-profiled converter and returns it in relative
 * CMYK notation together with its RGB preview. Both endpoints echo the caller's id unchanged and
 * reject null or wrongly typed input with 400.
 */
using System.Net;
using System.Net.Http;
using System.Web.Http;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using SimplePolygraphy.Code.Controllers;

namespace SimplePolygraphy.Controllers
{
   [ApiKeyAuthorizationFilter(false)]
   public class ColorConvertorController : ApiController
   {
      private readonly ColorManagement _colorManagement;

      public ColorConvertorController(ColorManagement colorManagement)
      {
         _colorManagement = colorManagement;
      }

      [HttpPost]
      public HttpResponseMessage CmykToRgb(string color, string id)
      {
         if (color == null)
         {
            throw ControllerHelper.CreateHttpResponseException("Parameter cmykColor cannot be null", HttpStatusCode.BadRequest);
         }

         // The as cast yields null when the string parses to a non-CMYK color, and that case is
         // rejected below as 400.
         var cmykColor = Common.ParseWebColor(color) as CmykColor;

         if (cmykColor == null)
         {
            throw ControllerHelper.CreateHttpResponseException("Parameter cmykColor not correct", HttpStatusCode.BadRequest);
         }
         var previewColor = ColorManagement.GetPreviewColor(_colorManagement, cmykColor);

         return ControllerHelper.ObjectToTextResponse(new
         {
            color = Common.ConvertToWebColor(previewColor),
            id = id
         });
      }

      [HttpPost]
      public HttpResponseMessage RgbToCmyk(string color, string id)
      {
         if (color == null)
         {
            throw ControllerHelper.CreateHttpResponseException("Parameter rgbColor cannot be null", HttpStatusCode.BadRequest);
         }

         // Non-RGB input, such as a CMYK string, becomes null here and is rejected as 400.
         var inputColor = Common.ParseWebColor(color) as RgbColor;

         if (inputColor == null)
         {
            throw ControllerHelper.CreateHttpResponseException("Parameter rgbColor not correct", HttpStatusCode.BadRequest);
         }
         
         // Builds a converter from RGB pixels tagged with the sRGB profile to the CMYK color
         // space, then applies it to the single color.
         var outputColor =
            ColorManagement.GetColorConverter(_colorManagement, new ColorManagement.ImageParams(ColorManagement.GetPixelFormat(ColorSpace.Rgb), 
            ColorManagement.GetSrgbProfile()), ColorSpace.Cmyk).ConvertColor(inputColor);
         
         // The CMYK result is previewed back to RGB so that the response carries both values in
         // one relative-CMYK string.
         var rgbPreviewColor = ColorManagement.GetPreviewColor(_colorManagement, outputColor);

         return ControllerHelper.ObjectToTextResponse(new
         {
            color = Common.ConvertToRelativeCmykWebColor(outputColor as CmykColor, Common.ConvertToWebColor(rgbPreviewColor)),
            id = id
         });
      }
   }
}
