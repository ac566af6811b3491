/*
 * Serves font preview images over Web API. A GET passes the PostScript name, size, text and scale
 * to FontPreviewService, which renders a PNG once per distinct combination and reuses the cached
 * file afterwards; the resulting stream is wrapped in a response. A POST asks the injected font
 * service to refresh local fonts. Rendering failures are logged with every request argument and
 * become a 500 response instead of leaving the action.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using System;
using System.Net;
using System.Net.Http;
using System.Web.Http;
using CustomersCanvas.Core;
using SimplePolygraphy.Code.Controllers;

namespace SimplePolygraphy.Code
{
    // Inside the namespace, so that FileCache and Logger name the library's static accessors, not its types.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    [ApiKeyAuthorizationFilter(false)]
    public class FontPreviewController : ApiController
    {
        private readonly ICcFontService _ccFontService;

        public FontPreviewController(ICcFontService ccFontService)
        {
            _ccFontService = ccFontService;
        }

        [HttpGet]
        [ActionName("Default")]
        public HttpResponseMessage Get(string fontPsName, float fontSize, string previewText, float scale)
        {
            try
            {
                var stream = FontPreviewService.GetFontPreview(fontPsName, fontSize, previewText, scale);
                return ControllerHelper.StreamToResponse(stream, FontPreviewService.FontPreviewMimeType);
            }
            catch (Exception x)
            {
                // The log entry keeps all four arguments so a failing combination can be
                // reproduced, while the client message names only the exception type and the font.
                var message = string.Format("Exception in FontPreviewController.Get, " +
                    "postscript name: {0}, font size: {1}, text: {2}, scale: {3}, exception {4}: {5}.",
                    fontPsName, fontSize, previewText, scale, x.GetType(), x.Message);
                Logger.Error(message, x);
                return ControllerHelper.ErrorMessageToResponse(
                    string.Format("Sorry, {0} error occurred on load font: {1}.", x.GetType(), fontPsName), HttpStatusCode.InternalServerError);
            }
        }

        [HttpPost]
        public HttpResponseMessage UpdateLocalFonts()
        {
            // No exception handling here, unlike Get, so a failure propagates to Web API's own
            // error handling.
            _ccFontService.UpdateLocalFonts();
            return new HttpResponseMessage(HttpStatusCode.OK);
        }
    }
}
