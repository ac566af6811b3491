/*
 * Contract for image metadata caching. It reads metadata for web images, synchronously or
 * asynchronously, and for local files. It updates or deletes metadata and files, opens stored
 * files as streams, removes per-user directories and cleans up with a timeout.
 */
using CustomersCanvas.Core;
using CustomersCanvas.Core.ProductModel.Items;
using System.IO;
using System.Threading.Tasks;

namespace SimplePolygraphy.Code.ImagePicker
{
    public interface IMetaDataCache
    {
        void CleanUp(int timeout);
        Task<ImageMetaData> GetWebImageMetaAsync(string url, string assetSourceName = null, AssetSourceParams assetSourceParams = null);
        ImageMetaData GetWebImageMeta(string url, string assetSourceName = null, AssetSourceParams assetSourceParams = null);
        void DeleteUserDirectory(string userId);
        Stream GetFile(string storageId);
        void DeleteFile(string filePath);
        void DeleteMetadata(string filePath);
        MetaData UpdateMetadata(string filePath);
        ImageMetaData GetImageMetaData(string filePath);
    }
}
