using System;
using System.IO;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core;
using SimplePolygraphy.Code.Controllers;
using SimplePolygraphy.Code.ImagePicker;

namespace SimplePolygraphy.Controllers
{
    /// <summary>
    /// Gallery images: previews, uploads, gallery items.
    /// MINIMAL, TO BE COMPLETED: only the members other code calls; previews, uploads and SVG shapes are not written yet.
    /// </summary>
    public class ImagePickerController : ApiController
    {
        public enum PsdActionMode
        {
            Design
        }

        public enum SvgActionMode
        {
            Vector
        }

        public enum PdfActionMode
        {
            Vector
        }

        public HttpResponseMessage GetGalleryPreview(string storageId, int width, int height, PsdActionMode psdAction,
            SvgActionMode svgAction, PdfActionMode pdfAction, ProductThemeConfig themeConfig, int pageIndex)
        {
            throw new NotImplementedException("ImagePickerController.GetGalleryPreview is not written yet.");
        }

        /// <summary>Saves the uploaded file into the user's images; returns the saved file's path.</summary>
        public string SaveImage(HttpPostedFileBase file, string fileName, string userId, bool overwriteExistingFiles)
        {
            throw new NotImplementedException("ImagePickerController.SaveImage is not written yet.");
        }

        public static GalleryItem CreateGalleryItem(MetaData metaData, string name, string originalUrl, string previewUrl, bool isUserImage,
            string userId, string path, SvgActionMode svgAction, int pageIndex)
        {
            throw new NotImplementedException("ImagePickerController.CreateGalleryItem is not written yet.");
        }

        public static ShapeVObject CreateShapeItemFromSvg(SvgReader svgReader)
        {
            throw new NotImplementedException("ImagePickerController.CreateShapeItemFromSvg is not written yet.");
        }

        /// <summary>
        /// A path in the folder for a file of the name that no file has yet: the name itself, or the name with " (n)" before its extension.
        /// </summary>
        public static string GetUniqueFilePath(string folder, string fileName)
        {
            var path = Path.Combine(folder, fileName);
            var name = Path.GetFileNameWithoutExtension(fileName);
            var extension = Path.GetExtension(fileName);
            for (var i = 1; File.Exists(path); i++)
                path = Path.Combine(folder, $"{name} ({i}){extension}");
            return path;
        }
    }
}
