/*
 * Checks an item's ItemData against the design item it will be applied to, using visitor double
 * dispatch so that each item type gets its own set of checks. Each Visit overload runs a fixed
 * list of per-property checks and merges their lists with AddNotNullRange. It then strips null
 * entries and returns the list. Only ValidateContent and ValidateImage can produce findings; every
 * other check returns null. ValidateImage resolves gallery-prefixed file names, then remote http
 * URLs through the loader's cache. ValidateContent also writes barcode defaults back into the
 * shared ItemData, so a validation pass can change the data it checks.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Autofac;
using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration;
using FileStorageException = Aurigma.GraphicsMill.AjaxControls.VectorObjects.FileStorageException;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Logger;
using CustomersCanvas.Core.Services;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Convert.VectorObjects;
using CustomersCanvas.Core.ItemHandlers;

namespace CustomersCanvas.Core.Validators
{
    /// <summary>
    /// Fast visitors to check for critical errors
    /// </summary>
    public class ItemDataValidator : ItemVisitor<List<ValidationResult>>
    {
        /// <summary>
        /// The data under test, shared by every Visit call on this instance; ValidateContent writes
        /// the barcode format and subtype back into it.
        /// </summary>
        private readonly ItemData _itemData;
        /// <summary>
        /// Base folder for "public:" image references; the short constructor sets it empty, and
        /// Path.Combine with an empty base returns the stripped name unchanged.
        /// </summary>
        private readonly string _publicGalleryFolderPath;
        /// <summary>
        /// Base folder for "user:" image references; it behaves the same as the public folder when
        /// empty.
        /// </summary>
        private readonly string _userGalleryFolderPath;
        private readonly ILogger _logger;
        /// <summary>
        /// Used to find the cache name of http images; when null, ValidateImage skips the remote
        /// lookup and reports any http image as not found.
        /// </summary>
        private readonly RemoteImageLoader _remoteImageLoader;

        /// <summary>
        /// Delegates with empty gallery folders and no remote loader, so an image passes only if
        /// its prefix-stripped name exists as a path on its own; http images are always reported as
        /// not found.
        /// </summary>
        public ItemDataValidator(ItemData itemData,  ILogger logger, RenderingConfig renderingConfig = null) : this(
            itemData, string.Empty, string.Empty, null, logger, renderingConfig)
        {
        }

        /// <summary>
        /// Only itemData is checked for null; the other arguments are stored as given, and a null
        /// logger matters only when ValidateImage hits an unexpected cache error.
        /// </summary>
        public ItemDataValidator(ItemData itemData, string publicGalleryFolderPath, string userGalleryFolderPath, RemoteImageLoader remoteImageLoader, ILogger logger, RenderingConfig renderingConfig = null)
        {
            if (itemData == null)
                throw new ArgumentException("itemData");
            _publicGalleryFolderPath = publicGalleryFolderPath;
            _itemData = itemData;
            _remoteImageLoader = remoteImageLoader;
            _userGalleryFolderPath = userGalleryFolderPath;
            _logger = logger;
        }

        /// <summary>
        /// Smart items return null instead of an empty list, so callers that visit mixed items must
        /// handle a null result for this type.
        /// </summary>
        public override List<ValidationResult> Visit(SmartItem smart)
        {
            return null;
        }
        
        /// <summary>
        /// Barcode items get geometry and border checks only; in this class, barcode data is
        /// exercised only through placeholders via ValidateContent.
        /// </summary>
        public override List<ValidationResult> Visit(BarcodeItem barcode)
        {
            var ret = new List<ValidationResult>();

            // AddNotNullRange skips checks that return null, so each list is built only from
            // checks that report something.
            AddNotNullRange(ret, ValidateSize(barcode));
            AddNotNullRange(ret, ValidateLocation(barcode));

            AddNotNullRange(ret, ValidateOpacity(barcode));
            AddNotNullRange(ret, ValidateBorderWidth(barcode));
            AddNotNullRange(ret, ValidateBorderColor(barcode));

            // Drops null entries that a returned list might contain, so the result holds only real
            // findings.
            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        /// <summary>
        /// Image items and placeholders are the only visits that reach ValidateImage, so an image
        /// item whose ItemData.Image cannot be found yields an
        /// ItemDataImageNotFoundValidationResult.
        /// </summary>
        public override List<ValidationResult> Visit(ImageItem image)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateSize(image));
            AddNotNullRange(ret, ValidateLocation(image));
            // ValidateImage reads the image from _itemData, not from the item; the item is passed
            // only so the result can name it.
            AddNotNullRange(ret, ValidateImage(image));
            AddNotNullRange(ret, ValidateOpacity(image));
            AddNotNullRange(ret, ValidateBorderWidth(image));
            AddNotNullRange(ret, ValidateBorderColor(image));
            AddNotNullRange(ret, ValidateColor(image));
            AddNotNullRange(ret, ValidateFillColor(image));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(DashedLineItem dashedLine)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateOpacity(dashedLine));
            AddNotNullRange(ret, ValidateColor(dashedLine));
            AddNotNullRange(ret, ValidateWidth(dashedLine));
            AddNotNullRange(ret, ValidateAltColor(dashedLine));
            AddNotNullRange(ret, ValidateDashWidth(dashedLine));
            AddNotNullRange(ret, ValidateAltDashWidth(dashedLine));
            AddNotNullRange(ret, ValidateSourcePoint0(dashedLine));
            AddNotNullRange(ret, ValidateSourcePoint1(dashedLine));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(LineItem line)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateOpacity(line));
            AddNotNullRange(ret, ValidateColor(line));
            AddNotNullRange(ret, ValidateWidth(line));
            AddNotNullRange(ret, ValidateSourcePoint0(line));
            AddNotNullRange(ret, ValidateSourcePoint1(line));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(EllipseItem ellipse)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateBorderWidth(ellipse));
            AddNotNullRange(ret, ValidateBorderColor(ellipse));
            AddNotNullRange(ret, ValidateFillColor(ellipse));
            AddNotNullRange(ret, ValidateOpacity(ellipse));

            AddNotNullRange(ret, ValidateLocation(ellipse));
            AddNotNullRange(ret, ValidateSize(ellipse));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(PolylineItem polyline)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateOpacity(polyline));
            AddNotNullRange(ret, ValidateColor(polyline));
            AddNotNullRange(ret, ValidateWidth(polyline));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(RectangleItem rectangle)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateBorderWidth(rectangle));
            AddNotNullRange(ret, ValidateBorderColor(rectangle));
            AddNotNullRange(ret, ValidateFillColor(rectangle));
            AddNotNullRange(ret, ValidateOpacity(rectangle));
            AddNotNullRange(ret, ValidateLocation(rectangle));
            AddNotNullRange(ret, ValidateSize(rectangle));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        /// <summary>
        /// The text visits differ only in which checks they include: only bounded text gets
        /// vertical alignment, curved text skips IsVertical, plain text skips Size, and
        /// path-bounded and auto-scaled text skip the border and fill colour checks.
        /// </summary>
        public override List<ValidationResult> Visit(PlainTextItem plainText)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateIsVertical(plainText));
            AddNotNullRange(ret, ValidateText(plainText));
            AddNotNullRange(ret, ValidateFont(plainText));
            AddNotNullRange(ret, ValidateUnderline(plainText));
            AddNotNullRange(ret, ValidateColor(plainText));
            AddNotNullRange(ret, ValidateTextAlign(plainText));
            AddNotNullRange(ret, ValidateLeading(plainText));
            AddNotNullRange(ret, ValidateTracking(plainText));
            AddNotNullRange(ret, ValidateLocation(plainText));
            AddNotNullRange(ret, ValidateShadow(plainText));
            AddNotNullRange(ret, ValidateStroke(plainText));
            AddNotNullRange(ret, ValidateOpacity(plainText));
            AddNotNullRange(ret, ValidateBorderColor(plainText));
            AddNotNullRange(ret, ValidateFillColor(plainText));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(BoundedTextItem boundedText)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateIsVertical(boundedText));
            AddNotNullRange(ret, ValidateText(boundedText));
            AddNotNullRange(ret, ValidateFont(boundedText));
            AddNotNullRange(ret, ValidateUnderline(boundedText));
            AddNotNullRange(ret, ValidateColor(boundedText));
            AddNotNullRange(ret, ValidateTextAlign(boundedText));
            AddNotNullRange(ret, ValidateTextVerticalAlign(boundedText));
            AddNotNullRange(ret, ValidateLeading(boundedText));
            AddNotNullRange(ret, ValidateTracking(boundedText));
            AddNotNullRange(ret, ValidateSize(boundedText));
            AddNotNullRange(ret, ValidateLocation(boundedText));
            AddNotNullRange(ret, ValidateShadow(boundedText));
            AddNotNullRange(ret, ValidateStroke(boundedText));
            AddNotNullRange(ret, ValidateOpacity(boundedText));
            AddNotNullRange(ret, ValidateBorderColor(boundedText));
            AddNotNullRange(ret, ValidateFillColor(boundedText));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(CurvedTextItem curvedText)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateText(curvedText));
            AddNotNullRange(ret, ValidateFont(curvedText));
            AddNotNullRange(ret, ValidateUnderline(curvedText));
            AddNotNullRange(ret, ValidateColor(curvedText));
            AddNotNullRange(ret, ValidateTextAlign(curvedText));
            AddNotNullRange(ret, ValidateLeading(curvedText));
            AddNotNullRange(ret, ValidateTracking(curvedText));
            AddNotNullRange(ret, ValidateSize(curvedText));
            AddNotNullRange(ret, ValidateLocation(curvedText));
            AddNotNullRange(ret, ValidateShadow(curvedText));
            AddNotNullRange(ret, ValidateStroke(curvedText));
            AddNotNullRange(ret, ValidateOpacity(curvedText));
            AddNotNullRange(ret, ValidateBorderColor(curvedText));
            AddNotNullRange(ret, ValidateFillColor(curvedText));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(GridItem grid)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateOpacity(grid));
            AddNotNullRange(ret, ValidateColor(grid));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        /// <summary>
        /// Placeholders are the only items whose content (barcode data, image and content
        /// transform) is checked, and this Visit may modify _itemData before any later use of it.
        /// </summary>
        public override List<ValidationResult> Visit(PlaceholderItem placeholder)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateSize(placeholder));
            AddNotNullRange(ret, ValidateLocation(placeholder));
            AddNotNullRange(ret, ValidateContent(placeholder));
            AddNotNullRange(ret, ValidateOpacity(placeholder));
            AddNotNullRange(ret, ValidateBorderWidth(placeholder));
            AddNotNullRange(ret, ValidateBorderColor(placeholder));
            AddNotNullRange(ret, ValidateFillColor(placeholder));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(ShapeItem shape)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateBorderWidth(shape));
            AddNotNullRange(ret, ValidateBorderColor(shape));
            AddNotNullRange(ret, ValidateFillColor(shape));
            AddNotNullRange(ret, ValidateOpacity(shape));
            AddNotNullRange(ret, ValidateLocation(shape));
            AddNotNullRange(ret, ValidateSize(shape));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(PathBoundedTextItem pathBoundedText)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateIsVertical(pathBoundedText));
            AddNotNullRange(ret, ValidateText(pathBoundedText));
            AddNotNullRange(ret, ValidateFont(pathBoundedText));
            AddNotNullRange(ret, ValidateUnderline(pathBoundedText));
            AddNotNullRange(ret, ValidateColor(pathBoundedText));
            AddNotNullRange(ret, ValidateTextAlign(pathBoundedText));
            AddNotNullRange(ret, ValidateLeading(pathBoundedText));
            AddNotNullRange(ret, ValidateTracking(pathBoundedText));
            AddNotNullRange(ret, ValidateSize(pathBoundedText));
            AddNotNullRange(ret, ValidateLocation(pathBoundedText));
            AddNotNullRange(ret, ValidateShadow(pathBoundedText));
            AddNotNullRange(ret, ValidateStroke(pathBoundedText));
            AddNotNullRange(ret, ValidateOpacity(pathBoundedText));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        public override List<ValidationResult> Visit(AutoScaledTextItem autoScaledText)
        {
            var ret = new List<ValidationResult>();

            AddNotNullRange(ret, ValidateIsVertical(autoScaledText));
            AddNotNullRange(ret, ValidateText(autoScaledText));
            AddNotNullRange(ret, ValidateFont(autoScaledText));
            AddNotNullRange(ret, ValidateUnderline(autoScaledText));
            AddNotNullRange(ret, ValidateColor(autoScaledText));
            AddNotNullRange(ret, ValidateTextAlign(autoScaledText));
            AddNotNullRange(ret, ValidateLeading(autoScaledText));
            AddNotNullRange(ret, ValidateTracking(autoScaledText));
            AddNotNullRange(ret, ValidateSize(autoScaledText));
            AddNotNullRange(ret, ValidateLocation(autoScaledText));
            AddNotNullRange(ret, ValidateShadow(autoScaledText));
            AddNotNullRange(ret, ValidateStroke(autoScaledText));
            AddNotNullRange(ret, ValidateOpacity(autoScaledText));

            ret.RemoveAll(ex => ex == null);
            return ret;
        }

        /// <summary>
        /// Like most checks below, this returns null, which AddNotNullRange treats as "no
        /// findings"; if it is changed to return a list, that list is merged into every Visit that
        /// calls it.
        /// </summary>
        private List<ValidationResult> ValidateFillColor(ShapeItem shape)
        {
            return null;
        }

        private List<ValidationResult> ValidateIsVertical(BaseTextItem baseText)
        {
            return null;
        }

        private List<ValidationResult> ValidateUnderline(BaseTextItem textItem)
        {
            return null;
        }

        private List<ValidationResult> ValidateFont(BaseTextItem textItem)
        {
            return null;
        }

        private List<ValidationResult> ValidateShadow(BaseTextItem text)
        {
            return null;
        }

        private List<ValidationResult> ValidateStroke(BaseTextItem text)
        {
            return null;
        }

        private List<ValidationResult> ValidateColor(BaseTextItem textItem)
        {
            return null;
        }

        private List<ValidationResult> ValidateColor(LineItem line)
        {
            return null;
        }

        private List<ValidationResult> ValidateColor(PolylineItem line)
        {
            return null;
        }

        private List<ValidationResult> ValidateColor(ImageItem image)
        {
            return null;
        }

        private List<ValidationResult> ValidateColor(GridItem grid)
        {
            return null;
        }

        private List<ValidationResult> ValidateWidth(LineItem line)
        {
            return null;
        }

        private List<ValidationResult> ValidateWidth(PolylineItem line)
        {
            return null;
        }

        private List<ValidationResult> ValidateAltColor(DashedLineItem dashedLine)
        {
            return null;
        }

        private List<ValidationResult> ValidateDashWidth(DashedLineItem dashedLine)
        {
            return null;
        }

        private List<ValidationResult> ValidateAltDashWidth(DashedLineItem dashedLine)
        {
            return null;
        }

        /// <summary>
        /// A placeholder with a BarcodeFormat is treated as a barcode holder and its data is
        /// rendered on trial; otherwise the image is checked. The content transform is checked in
        /// both cases.
        /// </summary>
        private List<ValidationResult> ValidateContent(PlaceholderItem placeholder)
        {
            var ret = new List<ValidationResult>();

            if (placeholder.BarcodeFormat != null)
            {
                // With a barcode format but no barcode data, nothing about the content is
                // reported, and the image branch is skipped because it is an else-if.
                if (_itemData.BarcodeData != null)
                {
                    // Fills in a missing format from the placeholder and stores it in the shared
                    // ItemData, so the caller's data keeps this default after validation.
                    _itemData.BarcodeData.BarcodeFormat = _itemData.BarcodeData.BarcodeFormat ??
                                                          placeholder.BarcodeFormat.Value;

                    // The barcode service comes from the global container on each call rather than
                    // through the constructor.
                    var barcodeService = Injector.Instance.Resolve<BarcodeService>();
                    try
                    {
                        //do check of barcode content because FormatException may be thrown 
                        if (_itemData.BarcodeData.BarcodeFormat == ZXing.BarcodeFormat.QR_CODE && _itemData.BarcodeData.BarcodeSubType == BarcodeSubType.None)
                        {
                            // Like the format default, this subtype change stays in the caller's
                            // ItemData after validation.
                            _itemData.BarcodeData.BarcodeSubType = BarcodeSubType.Url; // assuming that text is surely an url for qrcode           
                        }
                        // Renders the barcode on trial with its size set to the smaller side of
                        // the placeholder rectangle, truncated to int; for example, 250.7 × 120.4
                        // gives 120. The returned id is discarded, and only whether the call
                        // throws matters.
                        barcodeService.GetBarcodeStorageId(_itemData.BarcodeData, 300f,
                            (int) Math.Min(placeholder.SourceRectangle.Width,
                                placeholder.SourceRectangle.Height), "Sample", "ArialMT");
                    }
                    catch (Exception e)
                    {
                        // Any exception from the trial render, not only a FormatException, becomes
                        // one error result that carries the placeholder name and the exception
                        // message.
                        ret.Add(new BarcodeDataValidationResult(placeholder, true,
                            string.Format("Error in '{0}' item: {1}", placeholder.Name, e.Message)));
                    }
                }
            }
            else if (_itemData.Image != null)
            {
                // Reached only when the placeholder has no barcode format and an image is set; a
                // not-found result from ValidateImage is merged here, and unexpected cache errors
                // propagate.
                var imageValidationResults = ValidateImage(placeholder);
                if (imageValidationResults != null)
                {
                    AddNotNullRange(ret, imageValidationResults);
                }
            }
            
            // Each zero axis adds its own error, so a transform with both scales at 0 yields two
            // results; negative or small non-zero scales pass.
            if (_itemData.ContentTransform != null)
            {
                if (_itemData.ContentTransform.ScaleX == 0)
                {
                    ret.Add(new ItemDataNullArgumentValidationResult(placeholder, "scaleX", true,
                        "Incorrect argument value: scaleX can not be 0"));
                }

                if (_itemData.ContentTransform.ScaleY == 0)
                {
                    ret.Add(new ItemDataNullArgumentValidationResult(placeholder, "scaleY", true,
                        "Incorrect argument value: scaleY can not be 0"));
                }
            }

            // Unlike the other checks, this returns an empty list rather than null when nothing is
            // wrong.
            return ret;
        }

        /// <summary>
        /// Returns null when the image is found and a one-item not-found list otherwise. Gallery
        /// files are tried first, then the remote cache; any other string, such as a plain file
        /// name, falls through both and is reported.
        /// </summary>
        private List<ValidationResult> ValidateImage(Item item)
        {
            if (_itemData.Image == null)
            {
                return null;
            }
            var image = _itemData.Image;
            // For example, "public:flowers/rose.jpg" with the folder "C:\gallery" checks
            // "C:\gallery\flowers/rose.jpg"; if that file is missing, the remote check fails
            // because the string does not start with "http", and the image is reported.
            if (image.StartsWith("public:"))
            {
                var path = Path.Combine(_publicGalleryFolderPath, image.Replace("public:", ""));
                if (File.Exists(path))
                {
                    return null;
                }
            }
            else if (image.StartsWith("user:"))
            {
                var path = Path.Combine(_userGalleryFolderPath, image.Replace("user:", ""));
                if (File.Exists(path))
                {
                    return null;
                }
            }

            // Stays false unless a cache name exists and the file cache accepts it, so every
            // failed step ends in a not-found result.
            var imageExistsInFileCache = false;
            Uri imageUri;
            // The "http" prefix also matches "https" URLs; strings that do not parse as absolute
            // URIs skip the cache lookup entirely.
            if (image.StartsWith("http") && _remoteImageLoader != null && Uri.TryCreate(image, UriKind.Absolute, out imageUri))
            {
                // A null cache name leaves imageExistsInFileCache false, so the image is reported
                // as not found.
                var storageId = _remoteImageLoader.GetImageUrlCacheName(imageUri);
                if (storageId != null)
                {
                    imageExistsInFileCache = true;
                    try
                    {
                        // Only whether this call throws matters; its returned parameters are
                        // unused.
                        FileCache.GetSourceImageParams(storageId);
                    }
                    catch (FileStorageException)
                    {
                        // A storage exception is treated as "not in the cache" and becomes a
                        // not-found result instead of an error.
                        imageExistsInFileCache = false;
                    }
                    catch (Exception ex)
                    {
                        // Any other exception is logged with the storage id, item id and URL and
                        // then rethrown, so it aborts the whole Visit instead of becoming a
                        // result.
                        _logger.Error(
                            string.Format("Validate remote image error! StorageId: '{0}', itemId: '{1}', Url: '{2}'.",
                                storageId, item.Id, image), ex);
                        throw;
                    }
                }
            }

            if (imageExistsInFileCache)
            {
                return null;
            }

            // The result carries the raw image string as stored, including any "public:" or
            // "user:" prefix.
            return new List<ValidationResult>
            {
                new ItemDataImageNotFoundValidationResult(item, image, true)
            };
        }

        private List<ValidationResult> ValidateOpacity(PlaceholderItem placeholder)
        {
            return null;
        }

        private List<ValidationResult> ValidateOpacity(Item item)
        {
            return null;
        }

        private List<ValidationResult> ValidateBorderWidth(ShapeItem shape)
        {
            return null;
        }

        private List<ValidationResult> ValidateBorderColor(ShapeItem shape)
        {
            return null;
        }

        private List<ValidationResult> ValidateSize(PlaceholderItem placeholder)
        {
            return null;
        }

        private List<ValidationResult> ValidateSize(ShapeItem shape)
        {
            return null;
        }

        private List<ValidationResult> ValidateFrameSize(ShapeItem shape, float sx, float sy)
        {
            return null;
        }

        private List<ValidationResult> ValidateLocation(PlaceholderItem placeholder)
        {
            return null;
        }

        private List<ValidationResult> ValidateFrameLocation(ContentItem frame, float dx, float dy)
        {
            return null;
        }

        private List<ValidationResult> ValidateLocation(ShapeItem shape)
        {
            return null;
        }

        private List<ValidationResult> ValidateTextAlign(BaseTextItem textItem)
        {
            return null;
        }

        private List<ValidationResult> ValidateTextVerticalAlign(BoundedTextItem boundedText)
        {
            return null;
        }

        private List<ValidationResult> ValidateText(BaseTextItem textItem)
        {
            return null;
        }

        private List<ValidationResult> ValidateLeading(BaseTextItem textItem)
        {
            return null;
        }

        private List<ValidationResult> ValidateTracking(BaseTextItem textItem)
        {
            return null;
        }

        private List<ValidationResult> ValidateSourcePoint0(LineItem line)
        {
            return null;
        }

        private List<ValidationResult> ValidateSourcePoint1(LineItem line)
        {
            return null;
        }

        /// <summary>
        /// Treats a null range as empty, which lets checks return null for "no findings"; entries
        /// inside a range are added as they are, nulls included, which is why every Visit ends with
        /// RemoveAll.
        /// </summary>
        private void AddNotNullRange<T>(List<T> list, List<T> range)
        {
            if (range == null)
            {
                return;
            }

            list.AddRange(range);
        }
    }

    /// <summary>
    /// Base type for findings. Error marks a finding as critical, and every result built in this
    /// file passes true; the fields are public and can be changed after construction.
    /// </summary>
    public class ValidationResult
    {
        public bool Error;
        public string ErrorMessage;

        /// <summary>
        /// Leaves Error false and ErrorMessage null.
        /// </summary>
        public ValidationResult()
        {

        }

        /// <summary>
        /// The message is optional and defaults to null, so a result can flag an error without
        /// text.
        /// </summary>
        public ValidationResult(bool error, string errorMessage = null)
        {
            Error = error;
            ErrorMessage = errorMessage;
        }
    }
}
