/*
 * Builds image metadata from a storage id by reading the stored image's pixel size for one page.
 */
using System.Drawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

namespace CustomersCanvas.Core.ProductModel.Items
{
    public class ImageMetaData
    {
        public string StorageId;
        public AvoSize Size;
        public string Name;
        public int PageIndex;
        public bool IsVector;

        public static ImageMetaData Create(string storageId, string fileName = "tmp", int pageIndex = 0, bool isVector = false)
        {
            // Size comes back in pixels and is wrapped in AvoSize; the DPI values are read but not
            // kept.
            Aurigma.GraphicsMill.AjaxControls.VectorObjects.Common.GetImageSize(storageId, pageIndex, out Size sizeInPixels, out float dpiX, out float dpiY);
            return new ImageMetaData
            {
                StorageId = storageId,
                Size = new AvoSize(sizeInPixels),
                Name = fileName,
                PageIndex = pageIndex,
                IsVector = isVector
            };
        }
    }
}
