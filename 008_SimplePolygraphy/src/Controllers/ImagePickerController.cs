using System;
using System.Drawing;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Transforms;
using Autofac;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;
using CustomersCanvas.Core.Model;
using Newtonsoft.Json;
using SimplePolygraphy.Code;
using SimplePolygraphy.Code.Controllers;
using SimplePolygraphy.Code.ImagePicker;
using Path = System.IO.Path;

namespace SimplePolygraphy.Controllers
{
    // Inside the namespace, so that FileCache names the library's static accessor, not its type.
    using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;

    /// <summary>
    /// Gallery images: previews, uploads into the user's gallery, gallery items and shapes from SVG files.
    /// </summary>
    public class ImagePickerController : ApiController
    {
        /// <summary>How a PSD file is shown: as the design its layers make (themed), or as its merged image.</summary>
        public enum PsdActionMode
        {
            Design,
            Image
        }

        /// <summary>How an SVG file is placed: as a vector image, or as a shape item made of its outline.</summary>
        public enum SvgActionMode
        {
            Vector,
            Shape
        }

        /// <summary>How a PDF page is placed: as a vector image.</summary>
        public enum PdfActionMode
        {
            Vector
        }

        /// <summary>
        /// A PNG preview of the cached file (of its page) that fits in width × height and is never enlarged; a PSD in Design
        /// mode is rendered as a product, with the theme applied; SVGs and PDF pages are drawn as they are, whatever their mode.
        /// Previews stay in the file cache for the next call.
        /// </summary>
        public HttpResponseMessage GetGalleryPreview(string storageId, int width, int height, PsdActionMode psdAction,
            SvgActionMode svgAction, PdfActionMode pdfAction, ProductThemeConfig themeConfig, int pageIndex)
        {
            if (width <= 0 || height <= 0)
                return ControllerHelper.ErrorMessageToResponse("The width and height must be positive", HttpStatusCode.BadRequest);
            if (!FileCache.FileExists(storageId))
                return ControllerHelper.ErrorMessageToResponse($"Cannot find file with {storageId} id", HttpStatusCode.NotFound);

            var size = new Size(width, height);
            var sourceParams = FileCache.GetSourceImageParams(storageId);
            if (pageIndex < 0 || pageIndex >= Math.Max(1, sourceParams.PageCount))
                return ControllerHelper.ErrorMessageToResponse($"The file has no page {pageIndex}", HttpStatusCode.BadRequest);

            var asDesign = sourceParams.FileFormat == FileFormat.Psd && psdAction == PsdActionMode.Design;
            var previewId = "gallerypreview_" + Common.CalculateMD5(string.Join("|", storageId, width, height, pageIndex,
                asDesign, asDesign ? JsonConvert.SerializeObject(themeConfig) : null)) + ".png";

            if (!FileCache.FileExists(previewId))
            {
                if (asDesign)
                    RenderDesignPreview(storageId, size, themeConfig, previewId);
                else
                    RenderPagePreview(storageId, pageIndex, size, previewId);
            }

            return ControllerHelper.CacheFileToResponse(previewId);
        }

        private static void RenderDesignPreview(string storageId, Size size, ProductThemeConfig themeConfig, string previewId)
        {
            var product = Injector.Instance.Resolve<TemplateConverter>().Convert(FileCache.GetFilePath(storageId));
            var renderingConfig = RenderingConfig.GetDefault();
            if (themeConfig != null)
                ProductHandler.ApplyProductTheme(product, themeConfig, renderingConfig);

            // The thumbnail covers the box it is given: a box of the design's shape, shrunk to fit, keeps it inside the size.
            var surface = product.Surfaces[0];
            var box = Resize.CalculateDimensions(new Size(Common.ConvertPointsToPixels(ProductRenderer.ThumbnailDpi, surface.Width),
                Common.ConvertPointsToPixels(ProductRenderer.ThumbnailDpi, surface.Height)), size, ResizeMode.ShrinkOnly);
            var filePath = ProductRenderer.RenderThumbnail(product, renderingConfig, 0, box);
            try
            {
                FileCache.AddFileWithId(previewId, filePath);
            }
            finally
            {
                File.Delete(filePath);
            }
        }

        private static void RenderPagePreview(string storageId, int pageIndex, Size size, string previewId)
        {
            using (var stream = FileCache.GetReadStream(storageId, true))
            using (var reader = new CcImageReader(stream, pageIndex))
            {
                var pipeline = reader.GetPipeline();
                try
                {
                    using (var buffer = new MemoryStream())
                    {
                        pipeline.Add(new Resize(size, ResizeInterpolationMode.High, ResizeMode.ShrinkOnly));
                        pipeline.Add(new PngWriter(buffer));
                        pipeline.Run();
                        pipeline.DisposeAllElements();
                        buffer.Position = 0;
                        FileCache.AddFileWithId(previewId, buffer);
                    }
                }
                finally
                {
                    pipeline.DisposeAllElements();
                }
            }
        }

        /// <summary>Saves the uploaded file into the folder (of the user's images), over a file of that name or under a new name; returns the saved file's path.</summary>
        public string SaveImage(HttpPostedFileBase file, string fileName, string folder, bool overwriteExistingFiles)
        {
            var filePath = overwriteExistingFiles ? Path.Combine(folder, fileName) : GetUniqueFilePath(folder, fileName);
            file.SaveAs(filePath);
            return filePath;
        }

        /// <summary>The gallery's item of a file (of its page); an SVG placed as a shape has the size of its outline.</summary>
        public static GalleryItem CreateGalleryItem(MetaData metaData, string name, string originalUrl, string previewUrl, bool isUserImage,
            string userId, string path, SvgActionMode svgAction, int pageIndex)
        {
            var asShape = svgAction == SvgActionMode.Shape && metaData.ShapeWidth > 0 && metaData.ShapeHeight > 0;
            // The metadata holds the first page's size.
            var page = pageIndex > 0 ? FileCache.GetSourceImageParams(metaData.SourceStorageId, pageIndex) : null;
            return new GalleryItem
            {
                StorageId = metaData.SourceStorageId,
                Name = name,
                Path = path,
                Width = asShape ? metaData.ShapeWidth : page?.Width ?? metaData.Width,
                Height = asShape ? metaData.ShapeHeight : page?.Height ?? metaData.Height,
                DateCreated = TimeUtils.JsonUtcDateString(metaData.DateCreated),
                EditingEnabled = metaData.EditingEnabled,
                IsUserImage = isUserImage,
                IsVector = metaData.IsVector,
                OriginalUrl = originalUrl,
                PreviewUrl = previewUrl,
                DeleteUrl = isUserImage && userId != null ? originalUrl.Split('?')[0] : null,
                PageIndex = pageIndex
            };
        }

        /// <summary>A black shape of the SVG's outline, without a border, at the place and size the SVG draws it.</summary>
        public static ShapeVObject CreateShapeItemFromSvg(SvgReader svgReader)
        {
            return new ShapeVObject(Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path.FromAdvancedPath(svgReader.GetPath()))
            {
                BorderWidth = 0,
                FillColor = RgbColor.Black
            };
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
