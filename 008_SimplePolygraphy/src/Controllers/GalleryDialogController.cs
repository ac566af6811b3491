/*
 * Serves gallery previews over HTTP by passing each request to
 * ImagePickerController.GetGalleryPreview. First it turns the theme name into a product theme
 * config from the client config service. The defaults pick the design view for PSD, vector for SVG
 * and PDF, and the first page.
 */
using System.Net.Http;
using System.Web.Http;
using SimplePolygraphy.Code;
using SimplePolygraphy.Code.Controllers;

namespace SimplePolygraphy.Controllers
{
    /// <summary>Previews of the images the gallery dialog shows, by their file cache id (api/GalleryDialog/GetGalleryPreview/{id}).</summary>
    [ApiKeyAuthorizationFilter(false)]
    public class GalleryDialogController : ApiController
    {
        private readonly ImagePickerController _imagePickerController;
        private readonly IClientConfigJsonService _clientConfigJsonService;

        public GalleryDialogController(ImagePickerController imagePickerController, IClientConfigJsonService clientConfigJsonService)
        {
            _imagePickerController = imagePickerController;
            _clientConfigJsonService = clientConfigJsonService;
        }

        [HttpGet]
        public HttpResponseMessage GetGalleryPreview(string id, int width, int height,
            ImagePickerController.PsdActionMode psdAction = ImagePickerController.PsdActionMode.Design,
            ImagePickerController.SvgActionMode svgAction = ImagePickerController.SvgActionMode.Vector,
            ImagePickerController.PdfActionMode pdfAction = ImagePickerController.PdfActionMode.Vector,
            string themeName = null,
            int pageIndex = 0)
        {
            // The size checks, the page check and the preview caching all happen in the called
            // method.
            return _imagePickerController.GetGalleryPreview(id, width, height, psdAction, svgAction, pdfAction,
                _clientConfigJsonService.GetProductTheme(themeName), pageIndex);
        }
    }
}
