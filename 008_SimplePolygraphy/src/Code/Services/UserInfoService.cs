/*
 * Turns editor item data into resolved values. A string prefixed "public:" or "user:" is mapped to
 * a file inside the public gallery or the user's image folder, and an "http" string is treated as
 * a web image; both are replaced by image metadata from the cache. A JSON object is read as
 * barcode data and paired with generated preview metadata. Failures are collected across all
 * entries and thrown together as one ItemsDataValidationException. The product-aware overloads
 * split out per-surface data under the "surfaces" key and use each surface's DPI and size.
 * Synchronous methods block on the async core with sync set, and validation runs an update and
 * returns any caught results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using ZXing;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Exceptions;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Serialization.Json;
using CustomersCanvas.Core.Services;
using CustomersCanvas.Core.Validators;
using MathUtils = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using SimplePolygraphy.Code.ImagePicker;

namespace SimplePolygraphy.Code.Services
{
    public class UserInfoService
    {
        /// <summary>
        /// This key holds nested per-surface item data, keyed by surface name.
        /// </summary>
        public const string SurfacesUserInfoKey = "surfaces";
        
        private readonly IMetaDataCache _metaDataCache;
        private readonly BarcodeService _barcodeService;
        private readonly StateSerializer _stateSerializer;

        public UserInfoService(IMetaDataCache metaDataCache, BarcodeService barcodeService, StateSerializer stateSerializer)
        {
            _metaDataCache = metaDataCache;
            _barcodeService = barcodeService;
            _stateSerializer = stateSerializer;
        }

        /// <summary>
        /// Values that are neither strings nor JSON objects are left out of the result. A null
        /// input returns null rather than throwing.
        /// </summary>
        private async Task<Dictionary<string, object>> UpdateUserInfoCore(Dictionary<string, object> userInfo, string userId, float? dpi = null, SizeF? printAreaSize = null, bool sync = false)
        {
            if (userInfo == null)
            {
                return null;
            }

            var result = new Dictionary<string, object>(userInfo.Count);
            var validationResults = new List<ValidationResult>();
            foreach (var pair in userInfo)
            {
                var stringValue = pair.Value as string;
                var barcodeInfoValue = pair.Value as JObject;

                if (stringValue != null)
                {
                    string filePath = null;
                    if (stringValue.StartsWith("public:"))
                    {
                        // The path after the prefix must stay inside the gallery folder; a value
                        // like "public:../x.png" resolves to null and is reported as not found.
                        string tempFilePath = CombineInsideFolder(SpConfiguration.Instance.PublicGalleryFolderPath, stringValue.Replace("public:", ""));
                        if (tempFilePath == null || !File.Exists(tempFilePath))
                        {
                            validationResults.Add(new ItemDataImageNotFoundValidationResult(pair.Key, stringValue, true));
                        }
                        else
                        {
                            filePath = tempFilePath;
                        }
                    }
                    else if (stringValue.StartsWith("user:"))
                    {
                        string tempFilePath = CombineInsideFolder(UserDataPathResolver.GetImageFolderPath(userId), stringValue.Replace("user:", ""));
                        if (tempFilePath == null || !File.Exists(tempFilePath))
                        {
                            validationResults.Add(new ItemDataImageNotFoundValidationResult(pair.Key, stringValue, true));
                        }
                        else
                        {
                            filePath = tempFilePath;
                        }
                    }
                    else if (stringValue.StartsWith("http"))
                    {
                        // Any string starting with "http", including "https", is passed on as a
                        // URL for web metadata lookup.
                        filePath = stringValue;
                    }

                    // Unprefixed strings are copied unchanged. A prefixed string whose file was
                    // not found is also copied, but its recorded validation result still makes the
                    // method throw at the end.
                    if (filePath == null)
                    {
                        result.Add(pair.Key, stringValue);
                    }
                    else
                    {
                        ImageMetaData metadata = null;

                        try
                        {
                            // URLs use the synchronous or asynchronous web lookup depending on
                            // sync, while local files always use the synchronous lookup.
                            metadata = filePath.StartsWith("http")
                                ? sync 
                                    ? _metaDataCache.GetWebImageMeta(filePath)
                                    : await _metaDataCache.GetWebImageMetaAsync(filePath)
                                : _metaDataCache.GetImageMetaData(filePath);
                        }
                        catch (Exception)
                        {
                            // Any lookup failure is reported as an image-not-found result, and no
                            // entry is added for that key.
                            validationResults.Add(new ItemDataImageNotFoundValidationResult(pair.Key, stringValue, true));
                        }

                        if (metadata != null)
                        {
                            result.Add(pair.Key, metadata);
                        }
                        
                        metadata = null;
                    }
                }
                else if (barcodeInfoValue != null)
                {
                    BarcodeData barcodeData = null;

                    try
                    {
                        // A deserialisation error lands in the catch below as a barcode validation
                        // result. A null result skips the entry without reporting it.
                        barcodeData = barcodeInfoValue.ToObject<BarcodeData>();
                        
                        if (barcodeData == null)
                        {
                            continue;
                        }

                        // A QR code with no subtype defaults to the Url subtype before metadata is
                        // generated.
                        if (
                            barcodeData.BarcodeFormat == BarcodeFormat.QR_CODE &&
                            barcodeData.BarcodeSubType == BarcodeSubType.None
                        )
                        {
                            barcodeData.BarcodeSubType = BarcodeSubType.Url;
                        }

                        // The DPI defaults to 300. The size is half the larger print-area side
                        // when a size is given, for example 1000x600 gives 500, and 300 otherwise.
                        var metadata = _barcodeService.GetBarcodeMetadata(
                            barcodeData: barcodeData,
                            dpi: dpi ?? 300,
                            size: printAreaSize != null
                                ? (int)(Math.Max(printAreaSize.Value.Width, printAreaSize.Value.Height) / 2)
                                : 300,
                            stubText: "Sample",
                            stubPostScriptName: "ArialMT"
                        );

                        result.Add(pair.Key, new
                        {
                            PreviewData = metadata,
                            BarcodeData = barcodeData
                        });
                    }
                    catch (Exception e)
                    {
                        validationResults.Add(new BarcodeDataValidationResult(pair.Key, true, e.Message));
                    }
                }
            }

            // Every entry is processed before throwing, so the exception carries all failures at
            // once.
            if (validationResults.Count > 0)
            {
                throw new ItemsDataValidationException(validationResults.ToArray());
            }

            return result;
        }
        
        public Dictionary<string, object> UpdateUserInfo(EditorInit.UpdateUserInfoData data)
        {
            // Passing true selects the synchronous web lookups, so blocking on the result does not
            // wait on an async web call.
            return UpdateUserInfoCore(data, true).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public Task<Dictionary<string, object>> UpdateUserInfoAsync(EditorInit.UpdateUserInfoData data)
        {
            return UpdateUserInfoCore(data);
        }

        private async Task<Dictionary<string, object>> UpdateUserInfoCore(EditorInit.UpdateUserInfoData data, bool sync = false)
        {
            // The serialized state supplies the product and rendering config that drive
            // per-surface DPI and size.
            var state = _stateSerializer.Deserialize<State>(data.SerializedState);
            return await UpdateUserInfoCore(data.UserInfo, data.UserId, state.Product, state.RenderingConfig, sync);
        }

        public Task<Dictionary<string,object>> UpdateUserInfoAsync(Dictionary<string, object> userInfo, string userId, float? dpi = null, SizeF? printAreaSize = null)
        {
            return UpdateUserInfoCore(userInfo, userId, dpi, printAreaSize);
        }

        public Dictionary<string, object> UpdateUserInfo(Dictionary<string, object> userInfo, string userId, float? dpi = null, SizeF? printAreaSize = null)
        {
            return UpdateUserInfoCore(userInfo, userId, dpi, printAreaSize, true).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public Dictionary<string, object> UpdateUserInfo(Dictionary<string, object> userInfo, string userId, Product product, RenderingConfig renderingConfig)
        {
            return UpdateUserInfoCore(userInfo, userId, product, renderingConfig, true).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        public Task<Dictionary<string, object>> UpdateUserInfoAsync(Dictionary<string, object> userInfo, string userId, Product product, RenderingConfig renderingConfig)
        {
            return UpdateUserInfoCore(userInfo, userId, product, renderingConfig);
        }

        /// <summary>
        /// The caller's dictionary is changed: the surfaces entry is removed from it. Surface names
        /// not found in the product, and values that are not JSON objects, are dropped.
        /// </summary>
        private async Task<Dictionary<string, object>> UpdateUserInfoCore(Dictionary<string, object> userInfo, string userId, Product product, RenderingConfig renderingConfig, bool sync = false)
        {
            if (userInfo == null)
            {
                return null;
            }

            var updatedSurfacesUserInfo = new Dictionary<string, object>();
            if (userInfo.ContainsKey(SurfacesUserInfoKey))
            {
                var surfaces = (userInfo[SurfacesUserInfoKey] as JObject)?.ToObject<Dictionary<string, object>>();
                if (surfaces != null)
                {
                    foreach (var pair in surfaces)
                    {
                        var surfaceUserInfo = (pair.Value as JObject)?.ToObject<Dictionary<string, object>>();
                        var surface = product.GetSurface(pair.Key);
                        if (surfaceUserInfo != null && surface != null)
                        {
                            // Surfaces are processed one at a time, and a validation exception
                            // from one surface propagates at once, so later surfaces and the
                            // top-level entries are not checked.
                            updatedSurfacesUserInfo[pair.Key] = await UpdateSurfaceUserInfoAsync(surfaceUserInfo, userId, surface, renderingConfig, sync);
                        }
                    }
                }

                userInfo.Remove(SurfacesUserInfoKey);
            }

            // Top-level entries use the first surface's settings, so the product needs at least
            // one surface; First throws on an empty sequence.
            var result = await UpdateSurfaceUserInfoAsync(userInfo, userId, product.Surfaces.First(), renderingConfig, sync);
            if (updatedSurfacesUserInfo.Count > 0)
            {
                result[SurfacesUserInfoKey] = updatedSurfacesUserInfo;
            }

            return result;
        }

        private async Task<Dictionary<string, object>> UpdateSurfaceUserInfoAsync(Dictionary<string, object> userInfo, string userId, Surface surface, RenderingConfig renderingConfig, bool sync)
        {
            // The DPI comes from the hi-res rendering of the first print area, or 300 when there
            // is none. The size is the whole surface, not the print area.
            float? dpi = surface.PrintAreas.Any() ? renderingConfig.GetHiResOutputRendering(surface.PrintAreas.First()).Dpi : 300;
            var printAreaSize = new SizeF(surface.Width, surface.Height);

            return await UpdateUserInfoCore(userInfo, userId, dpi, printAreaSize, sync);
        }

        public async Task<ValidationResult[]> ValidateUserInfoAsync(EditorInit.UpdateUserInfoData data)
        {
            return await ValidateUserInfoCoreAsync(data, false);
        }

        public ValidationResult[] ValidateUserInfo(EditorInit.UpdateUserInfoData data)
        {
            return ValidateUserInfoCoreAsync(data, true).ConfigureAwait(false).GetAwaiter().GetResult();
        }

        /// <summary>
        /// This returns the combined path only if its full form lies under the folder, and null
        /// otherwise. The appended separator stops a folder "C:\g" from accepting "C:\gx\a". The
        /// comparison ignores case, and an empty folder means the current directory.
        /// </summary>
        private static string CombineInsideFolder(string folderPath, string relativePath)
        {
            var combinedPath = Path.Combine(folderPath, relativePath);
            var basePath = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? "." : folderPath);
            if (!basePath.EndsWith(Path.DirectorySeparatorChar.ToString()))
            {
                basePath += Path.DirectorySeparatorChar;
            }

            var fullPath = Path.GetFullPath(combinedPath);
            return fullPath.StartsWith(basePath, StringComparison.OrdinalIgnoreCase) ? combinedPath : null;
        }

        /// <summary>
        /// Only validation exceptions become results; any other exception propagates. A successful
        /// update returns an empty array.
        /// </summary>
        private async Task<ValidationResult[]> ValidateUserInfoCoreAsync(EditorInit.UpdateUserInfoData data, bool sync)
        {
            try
            {
                if (sync)
                {
                    UpdateUserInfo(data);
                }
                else
                {
                    await UpdateUserInfoAsync(data);
                }
            }
            catch (ItemsDataValidationException ex)
            {
                return ex.ValidationResults;
            }

            return new ValidationResult[0];
        }
    }
}
