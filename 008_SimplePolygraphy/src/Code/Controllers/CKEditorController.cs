/*
 * Serves fonts to a CKEditor client over Web API without requiring an API key. Fonts turns an
 * optional request into one CSS string from CKEditorFontsService and returns it as text/css, and a
 * FontNotFoundException becomes an HTTP error through ControllerHelper. GetFont resolves a font
 * key to a path, opens that file as a stream and hands the stream and its MIME type to
 * ControllerHelper.StreamToResponse.
 */
using CustomersCanvas.Core.Model;

namespace SimplePolygraphy.Code.Controllers
{
    using System;
    using System.Collections.Generic;
    using System.Net;
    using System.Net.Http;
    using System.Net.Http.Headers;
    using System.Web.Http;
    using System.IO;

    /// <summary>
    /// The filter is applied with its requirement switched off, so these actions run without an API
    /// key.
    /// </summary>
    [ApiKeyAuthorizationFilter(isAuthorizationRequired: false)]
    public class CKEditorController : ApiController
    {
        public class FontsMethodData
        {
            public IEnumerable<string> requestedFontsByPsName;
            public bool advancedMode;
        }

        [HttpGet]
        [HttpPost]
        public HttpResponseMessage Fonts(FontsMethodData data)
        {
            try
            {
                // A GET with no body binds null; the default instance passes a null font list and
                // advancedMode false to GetFonts.
                if (data == null) data = new FontsMethodData();
                return CssResponse(CKEditorFontsService.GetFonts(data.requestedFontsByPsName, data.advancedMode));
            }
            catch (FontNotFoundException e)
            {
                // Only this exception becomes an HTTP error carrying its message; any other
                // exception propagates unchanged.
                throw ControllerHelper.CreateHttpResponseException(e.Message);
            }
        }

        [HttpGet]
        [ActionName("GetFont")]
        public HttpResponseMessage GetFont(string fontKey)
        {
            Stream fontStream = null;
            try
            {
                var f = CKEditorFontsService.GetFontPath(fontKey);
                // An empty or whitespace path means the key is unknown; the thrown
                // ArgumentException passes through the catch below and is rethrown.
                if (String.IsNullOrWhiteSpace(f))
                {
                    throw new ArgumentException($"Font key ({fontKey} is not registered)");
                }
                fontStream = CKEditorFontsService.GetFont(f);
                var fontMimeType = CKEditorFontsService.GetFontMimeType(f);
                return ControllerHelper.StreamToResponse(fontStream, fontMimeType);
            }
            catch (Exception)
            {
                // The stream is closed only on failure; on success the response takes it over.
                if (fontStream != null) fontStream.Close();
                throw;
            }
        }

        #region Private methods
        private static HttpResponseMessage CssResponse(string css)
        {
            var response = new HttpResponseMessage(HttpStatusCode.OK);
            response.Content = new StringContent(css);
            response.Content.Headers.ContentType = new MediaTypeHeaderValue("text/css");
            return response;
        }

        #endregion
    }
}
