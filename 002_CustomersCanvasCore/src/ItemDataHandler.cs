/*
 * Copies the optional values of one ItemData onto design items by visiting each item and
 * dispatching on its concrete type. Each Visit overload runs the Apply steps that fit that type.
 * Nearly every step returns without change when its ItemData value is null, so only the values
 * that are set override the item. Placeholders get the most work: their size, location and opacity
 * also reach their content and frames. Their content is rebuilt as a gallery or remote image, or
 * as a generated barcode. The gallery folders, remote loader and rendering config given at
 * construction are used only for images and barcodes.
 */
using System;
using System.IO;
using System.Linq;
using System.Drawing;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ItemHandlers;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.Services;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.Exceptions;
using Autofac;
using VectorStroke = Aurigma.GraphicsMill.AjaxControls.VectorObjects.BaseTextVObject.StrokeSettings;
using VectorShadow = Aurigma.GraphicsMill.AjaxControls.VectorObjects.BaseTextVObject.ShadowSettings;

namespace CustomersCanvas.Core
{
    /// <summary>
    /// Applies one ItemData to whichever items are passed to it. Some steps write back into that
    /// ItemData (barcode format and subtype), so reusing one handler on several placeholders
    /// carries those values forward.
    /// </summary>
    public class ItemDataHandler : CustomersCanvas.Core.Convert.VectorObjects.ItemVisitor
    {
        /// <summary>
        /// Holds the override values; a null member means "keep the item's current value".
        /// </summary>
        private readonly ItemData _itemData;

        /// <summary>
        /// Base folder for "public:" image references; an empty or null value makes
        /// GetGalleryFilePath use the current directory.
        /// </summary>
        private readonly string _publicGalleryFolderPath;
        private readonly string _userGalleryFolderPath;

        private readonly RenderingConfig _renderingConfig;
        
        /// <summary>
        /// May be null; then "http" image references are never loaded remotely and end in a
        /// not-found error unless a gallery path matched.
        /// </summary>
        private readonly RemoteImageLoader _remoteImageLoader;

        /// <summary>
        /// Uses empty gallery folders and no remote loader, so "public:" and "user:" references
        /// resolve against the current directory.
        /// </summary>
        public ItemDataHandler(ItemData itemData, RenderingConfig renderingConfig = null) : 
                this(itemData, string.Empty, string.Empty, null, renderingConfig)
        {
            
        }

        public ItemDataHandler(ItemData itemData, string publicGalleryFolderPath, string userGalleryFolderPath, RemoteImageLoader remoteImageLoader = null, RenderingConfig renderingConfig = null)
        {
            // Every Apply step reads _itemData without a null check, so it is rejected here.
            if (itemData == null)
            {
                throw new ArgumentNullException("itemData");
            }

            _publicGalleryFolderPath = publicGalleryFolderPath;
            
            _itemData = itemData;
            _remoteImageLoader = remoteImageLoader;

            _userGalleryFolderPath = userGalleryFolderPath;

            _renderingConfig = renderingConfig;
        }

        /// <summary>
        /// Smart items are left unchanged.
        /// </summary>
        public override void Visit(SmartItem smart)
        {
        }

        /// <summary>
        /// Runs the shape steps only; the barcode's image is not touched here.
        /// </summary>
        public override void Visit(BarcodeItem barcode)
        {
            ApplySize(barcode);
            ApplyLocation(barcode);
            ApplyOpacity(barcode);
            ApplyBorderWidth(barcode);
            ApplyBorderColor(barcode);
        }

        public override void Visit(ImageItem image)
        {
            ApplySize(image);
            ApplyLocation(image);
            ApplyImage(image);
            ApplyOpacity(image);
            ApplyBorderWidth(image);
            ApplyBorderColor(image);
            // For images, Color becomes the overlay colour rather than a fill.
            ApplyColor(image);
            ApplyFillColor(image);
        }

        public override void Visit(DashedLineItem dashedLine)
        {
            ApplyOpacity(dashedLine);
            ApplyColor(dashedLine);
            ApplyWidth(dashedLine);
            ApplyAltColor(dashedLine);
            ApplyDashWidth(dashedLine);
            ApplyAltDashWidth(dashedLine);
            ApplySourcePoint0(dashedLine);
            ApplySourcePoint1(dashedLine);
        }

        public override void Visit(LineItem line)
        {
            ApplyOpacity(line);
            ApplyColor(line);
            ApplyWidth(line);
            ApplySourcePoint0(line);
            ApplySourcePoint1(line);
        }

        /// <summary>
        /// Border and fill come before the transform steps, and location is translated before size
        /// is scaled, which is the reverse of the image order above.
        /// </summary>
        public override void Visit(EllipseItem ellipse)
        {
            ApplyBorderWidth(ellipse);
            ApplyBorderColor(ellipse);
            ApplyFillColor(ellipse);
            ApplyOpacity(ellipse);
            ApplyLocation(ellipse);
            ApplySize(ellipse);
        }

        public override void Visit(PolylineItem polyline)
        {
            ApplyOpacity(polyline);
            ApplyColor(polyline);
            ApplyWidth(polyline);
        }

        public override void Visit(RectangleItem rectangle)
        {
            ApplyBorderWidth(rectangle);
            ApplyBorderColor(rectangle);
            ApplyFillColor(rectangle);
            ApplyOpacity(rectangle);
            ApplyLocation(rectangle);
            ApplySize(rectangle);
        }

        public override void Visit(PlainTextItem plainText)
        {
            // PlainTextItem is the first type checked in ApplyIsVertical, so the flag lands there
            // directly.
            ApplyBaseTextProperties(plainText);

            ApplyIsVertical(plainText);
        }

        public override void Visit(BoundedTextItem boundedText)
        {
            this.ApplyBaseTextProperties(boundedText);

            this.ApplyIsVertical(boundedText);
            // Only bounded text takes a vertical alignment.
            ApplyTextVerticalAlign(boundedText);
        }

        public override void Visit(CurvedTextItem curvedText)
        {
            // Curved text gets no IsVertical step.
            ApplyBaseTextProperties(curvedText);
        }

        public override void Visit(PathBoundedTextItem pathBoundedText)
        {
            ApplyBaseTextProperties(pathBoundedText);

            ApplyIsVertical(pathBoundedText);
        }

        public override void Visit(AutoScaledTextItem autoScaledText)
        {
            ApplyBaseTextProperties(autoScaledText);

            ApplyIsVertical(autoScaledText);
        }

        /// <summary>
        /// Shared steps for all text kinds, ending with the fill and border steps that text items
        /// inherit from shapes.
        /// </summary>
        private void ApplyBaseTextProperties(BaseTextItem text)
        {
            ApplyText(text);
            ApplyFont(text);
            ApplyUnderline(text);
            ApplyColor(text);
            ApplyTextAlign(text);
            ApplyLeading(text);
            ApplyTracking(text);
            ApplySize(text);
            ApplyLocation(text);
            ApplyShadow(text);
            ApplyStroke(text);
            ApplyOpacity(text);
            ApplyBorderColor(text);

            // TextFillColor takes precedence; FillColor is used only when TextFillColor is null,
            // so both are never applied together.
            if (_itemData.TextFillColor != null)
            {
                ApplyTextFillColor(text);
            }
            else
            {
                ApplyFillColor(text);
            }

            ApplyBorderWidth(text);
        }

        public override void Visit(GridItem grid)
        {
            ApplyOpacity(grid);
            ApplyColor(grid);
        }

        /// <summary>
        /// Size and location run before ApplyContent, so they move the old content; the new content
        /// is then fitted by UpdateRectangle. ApplyOpacity runs after, so the new content does get
        /// the opacity.
        /// </summary>
        public override void Visit(PlaceholderItem placeholder)
        {
            ApplySize(placeholder);
            ApplyLocation(placeholder);
            ApplyContent(placeholder);
            ApplyOpacity(placeholder);

            ApplyBorderWidth(placeholder);
            ApplyBorderColor(placeholder);
            ApplyFillColor(placeholder);
        }

        public override void Visit(ShapeItem shape)
        {
            ApplyBorderWidth(shape);
            ApplyBorderColor(shape);
            ApplyFillColor(shape);
            ApplyOpacity(shape);
            ApplyLocation(shape);
            ApplySize(shape);
        }

        private void ApplyFillColor(ShapeItem shape)
        {
            if (_itemData.FillColor == null)
            {
                return;
            }

            shape.FillColor = Common.ParseWebColor(_itemData.FillColor);
        }

        private void ApplyTextFillColor(BaseTextItem text)
        {
            if (_itemData.TextFillColor == null)
            {
                return;
            }

            text.FillColor = Common.ParseWebColor(_itemData.TextFillColor);
        }

        /// <summary>
        /// IsVertical is set through each concrete type in turn, and the first match returns. Any
        /// other text type, such as curved text, is left as is.
        /// </summary>
        private void ApplyIsVertical(BaseTextItem baseText)
        {
            if (_itemData.IsVertical == null)
            {
                return;
            }

            var plainTextItem = baseText as PlainTextItem;
            if (plainTextItem != null)
            {
                plainTextItem.IsVertical = _itemData.IsVertical.Value;

                return;
            }

            var boundedTextItem = baseText as BoundedTextItem;
            if (boundedTextItem != null)
            {
                boundedTextItem.IsVertical = _itemData.IsVertical.Value;

                return;
            }

            var pathBoundedTextItem = baseText as PathBoundedTextItem;
            if (pathBoundedTextItem != null)
            {
                pathBoundedTextItem.IsVertical = _itemData.IsVertical.Value;

                return;
            }

            var autoScaledTextItem = baseText as AutoScaledTextItem;
            if (autoScaledTextItem != null)
            {
                autoScaledTextItem.IsVertical = _itemData.IsVertical.Value;
            }
        }

        private void ApplyUnderline(BaseTextItem textItem)
        {
            if (_itemData.Underline != null)
            {
                textItem.Underline = _itemData.Underline.Value;
            }
        }

        /// <summary>
        /// Changes only the font fields that are set, then assigns the font back so the item sees
        /// the edited value.
        /// </summary>
        private void ApplyFont(BaseTextItem textItem)
        {
            if (_itemData.Font == null)
            {
                return;
            }

            var font = textItem.Font;

            if (_itemData.Font.PostScriptName != null)
            {
                font.PostScriptName = _itemData.Font.PostScriptName;
            }

            if (_itemData.Font.Size != null)
            {
                font.Size = _itemData.Font.Size.Value;
            }

            if (_itemData.Font.FauxBold != null)
            {
                font.FauxBold = _itemData.Font.FauxBold.Value;
            }

            if (_itemData.Font.FauxItalic != null)
            {
                font.FauxItalic = _itemData.Font.FauxItalic.Value;
            }

            if (_itemData.Font.AllCaps != null)
            {
                font.AllCaps = _itemData.Font.AllCaps.Value;
            }

            textItem.Font = font;
        }

        /// <summary>
        /// Only recolours an existing shadow; if the item has none, the data cannot add one. Shadow
        /// is a nullable struct, so Value is a copy and must be assigned back.
        /// </summary>
        private void ApplyShadow(BaseTextItem text)
        {
            if (_itemData.Shadow == null || text.Shadow == null)
            {
                return;
            }

            var shadow = text.Shadow.Value;

            if (_itemData.Shadow.Color != null)
            {
                shadow.Color = Common.ParseWebColor(_itemData.Shadow.Color);
            }

            text.Shadow = shadow;
        }

        /// <summary>
        /// Same pattern as ApplyShadow: an existing stroke is recoloured on a copy that is then
        /// written back.
        /// </summary>
        private void ApplyStroke(BaseTextItem text)
        {
            if (_itemData.Stroke == null || text.Stroke == null)
            {
                return;
            }

            var stroke = text.Stroke.Value;

            if (_itemData.Stroke.Color != null)
            {
                stroke.Color = Common.ParseWebColor(_itemData.Stroke.Color);
            }

            text.Stroke = stroke;
        }

        private void ApplyColor(BaseTextItem textItem)
        {
            if (_itemData.Color == null)
            {
                return;
            }

            textItem.Color = Common.ParseWebColor(_itemData.Color);
        }

        private void ApplyColor(LineItem line)
        {
            if (_itemData.Color == null)
            {
                return;
            }

            line.Color = Common.ParseWebColor(_itemData.Color);
        }

        private void ApplyColor(PolylineItem line)
        {
            if (_itemData.Color == null)
            {
                return;
            }

            line.Color = Common.ParseWebColor(_itemData.Color);
        }

        private void ApplyColor(ImageItem image)
        {
            if (_itemData.Color == null)
            {
                return;
            }

            image.OverlayColor = Common.ParseWebColor(_itemData.Color);
        }

        /// <summary>
        /// Grids ignore Color and take separate horizontal and vertical line colours, each applied
        /// on its own.
        /// </summary>
        private void ApplyColor(GridItem grid)
        {
            if (_itemData.HorizontalLineColor != null)
            {
                grid.HorizontalLineColor = Common.ParseWebColor(_itemData.HorizontalLineColor);
            }

            if (_itemData.VerticalLineColor != null)
            {
                grid.VerticalLineColor = Common.ParseWebColor(_itemData.VerticalLineColor);
            }
        }

        private void ApplyWidth(LineItem line)
        {
            if (_itemData.Width == null)
            {
                return;
            }

            line.Width = _itemData.Width.Value;
        }

        private void ApplyWidth(PolylineItem line)
        {
            if (_itemData.Width == null)
            {
                return;
            }

            line.Width = _itemData.Width.Value;
        }

        private void ApplyAltColor(DashedLineItem dashedLine)
        {
            if (_itemData.AltColor == null)
            {
                return;
            }

            dashedLine.AltColor = Common.ParseWebColor(_itemData.AltColor);
        }

        private void ApplyDashWidth(DashedLineItem dashedLine)
        {
            if (_itemData.DashWidth == null)
            {
                return;
            }

            dashedLine.DashWidth = _itemData.DashWidth.Value;
        }

        private void ApplyAltDashWidth(DashedLineItem dashedLine)
        {
            if (_itemData.AltDashWidth == null)
            {
                return;
            }

            dashedLine.AltDashWidth = _itemData.AltDashWidth.Value;
        }

        /// <summary>
        /// Builds the placeholder's content from the data: an image when the placeholder has no
        /// BarcodeFormat, otherwise a generated barcode. Either way, it then fits and transforms
        /// that content. Missing Image or BarcodeData returns early and leaves the current content
        /// and its stub flag untouched.
        /// </summary>
        private void ApplyContent(PlaceholderItem placeholder)
        {
            ImageItem contentImage = null;

            //// If BarcodeFormat property is specified, setup the barcode instead of the image

            if (placeholder.BarcodeFormat == null)
            {
                if (_itemData.Image == null)
                {
                    return;
                }

                // The new image starts at the placeholder's source rectangle and keeps its content
                // effect.
                contentImage = new ImageItem(placeholder.SourceRectangle.Location, placeholder.SourceRectangle.Width, placeholder.SourceRectangle.Height)
                {
                    Effect = placeholder.ContentEffect
                };

                placeholder.Content = contentImage;
                // A missing file throws ItemDataImageNotFoundException from here, after Content
                // has already been replaced.
                this.ApplyImage(contentImage);
            }
            else
            {
                //// If BarcodeFormat is not explicitly specified in the item data, use Placeholder.BarcodeFormat
                
                if (_itemData.BarcodeData == null)
                {
                    return;
                }

                // This writes into the shared ItemData, so the placeholder's format sticks for
                // later uses of the same data.
                _itemData.BarcodeData.BarcodeFormat = _itemData.BarcodeData.BarcodeFormat ?? placeholder.BarcodeFormat;

                var barcodeService = Injector.Instance.Resolve<BarcodeService>();

                // A QR code with no subtype is treated as a URL.
                if (_itemData.BarcodeData.BarcodeFormat == ZXing.BarcodeFormat.QR_CODE)
                {
                    if (_itemData.BarcodeData.BarcodeSubType == BarcodeSubType.None)
                    {
                        _itemData.BarcodeData.BarcodeSubType = BarcodeSubType.Url;
                    }
                }

                string barcodeImageFilePath;

                try
                {
                    //// If DPI is not set for the product, use the default 300 DPI

                    var medium = placeholder.ParentContainer.ParentComponent as PrintArea;
                    // DPI falls back to 300 when the placeholder is not on a print area with a
                    // surface, or when there is no rendering config. A failing surface or output
                    // lookup throws inside the try and is reported as a barcode error.
                    var dpi = (medium == null || medium.ParentSurface == null
                        ? 300f
                        : this._renderingConfig?.GetSurfaceConfig(medium.ParentSurface).HiResOutput[medium.Name].Dpi) ?? 300f;

                    // The barcode is sized by the placeholder's shorter side, truncated to an int.
                    // For example, a 120.7 by 80.2 rectangle gives 80.
                    barcodeImageFilePath = barcodeService.GetBarcodeStorageId(_itemData.BarcodeData, dpi, (int)Math.Min(placeholder.SourceRectangle.Width, placeholder.SourceRectangle.Height), "Sample", "ArialMT");
                }
                catch (Exception ex)
                {
                    // Wraps any failure with the placeholder's name so the caller can tell which
                    // item failed.
                    throw new BarcodeGenerationException(string.Format("Error in '{0}' item: {1}", placeholder.Name, ex.Message), placeholder.Name, ex);
                }

                // The generated file's pixel size comes from the file cache and sizes the
                // barcode's image source.
                var barcodeImageParams = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.FileCache.GetSourceImageParams(barcodeImageFilePath, 0);

                var imageSource = new ImageItem.ImageSource(barcodeImageFilePath, barcodeImageParams.Width, barcodeImageParams.Height, null);

                // The QR_CODE fallback is only reached if both the data and the placeholder give
                // no format. The white fill sits behind the barcode image.
                contentImage = new BarcodeItem(
                    _itemData.BarcodeData.BarcodeFormat ?? ZXing.BarcodeFormat.QR_CODE,
                    _itemData.BarcodeData.ToString(),
                    imageSource,
                    placeholder.SourceRectangle.Location,
                    placeholder.SourceRectangle.Width,
                    placeholder.SourceRectangle.Height
                    )
                {
                    Effect = placeholder.ContentEffect,
                    FillColor = RgbColor.White
                };
                placeholder.Content = contentImage;
            }

            // Content starts at the placeholder's rotation before the resize mode and any extra
            // transform are applied.
            contentImage.Transform.Angle = placeholder.Transform.Angle;

            // An explicit resize mode is stored on the placeholder itself, so it also governs
            // later fitting.
            if (_itemData.ContentResizeMode != null)
            {
                placeholder.ContentResizeMode = _itemData.ContentResizeMode.Value;
            }

            // Fits the content to the placeholder according to its resize mode; ContentTransform
            // is applied afterwards, on top of the fitted result.
            contentImage.UpdateRectangle(false, placeholder.ContentResizeMode, placeholder);

            // ContentTransform is relative. The angle and offsets are added and the scales
            // multiplied. For example, a fitted ScaleX of 0.5 with data ScaleX 2 gives 1, and
            // TranslateX 10 moves the content 10 further.
            if (_itemData.ContentTransform != null)
            {
                contentImage.Transform.Angle += _itemData.ContentTransform.Angle;

                // A zero scale is rejected, but the extra angle has already been added to the
                // content by then.
                if (_itemData.ContentTransform.ScaleX == 0)
                {
                    throw new CcArgumentException("Incorrect argument value: scaleX can not be 0", "scaleX", contentImage.Name);
                }

                if (_itemData.ContentTransform.ScaleY == 0)
                {
                    throw new CcArgumentException("Incorrect argument value: scaleY can not be 0", "scaleY", contentImage.Name);
                }

                contentImage.Transform.ScaleX *= _itemData.ContentTransform.ScaleX;
                contentImage.Transform.ScaleY *= _itemData.ContentTransform.ScaleY;
                contentImage.Transform.TranslateX += _itemData.ContentTransform.TranslateX;
                contentImage.Transform.TranslateY += _itemData.ContentTransform.TranslateY;
            }

            // Reassigned for both branches, then the stub flag is cleared to mark the content as
            // real.
            placeholder.Content = contentImage;
            placeholder.IsStubContent = false;
        }

		/// <summary>
		/// Resolves the Image reference in order: a "public:" or "user:" gallery path is kept only
		/// if the file exists; an "http" URL goes through the remote loader and file cache. If
		/// neither yields a source, it throws ItemDataImageNotFoundException.
		/// </summary>
		private void ApplyImage(ImageItem image)
		{
            if (_itemData.Image == null)
            {
                return;
            }

			var imagePath = _itemData.Image;

			string path = null;

			if (imagePath.StartsWith("public:"))
			{
				// Replace strips the prefix text and passes the rest as a path relative to the
				// gallery folder.
				string fileName = GetGalleryFilePath(this._publicGalleryFolderPath, imagePath.Replace("public:", ""));

				if (fileName != null && File.Exists(fileName))
				{
					path = fileName;
				}
			}
			else if (imagePath.StartsWith("user:"))
			{
				string fileName = GetGalleryFilePath(this._userGalleryFolderPath, imagePath.Replace("user:", ""));

				if (fileName != null && File.Exists(fileName))
				{
					path = fileName;
				}
			}
			
			Uri imageUri;
			// This test uses the original string, so only unprefixed references can reach the
			// remote branch.
			if (imagePath.StartsWith("http") && this._remoteImageLoader != null && Uri.TryCreate(imagePath, UriKind.Absolute, out imageUri))
            {
                // A null cache name skips the remote attempt and falls through to the local path
                // check.
                var cacheName = this._remoteImageLoader.GetImageUrlCacheName(imageUri);

                if (cacheName != null)
                {
                    try
                    {
                        var srcImageParams = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.FileCache.GetSourceImageParams(cacheName, 0);
                        var isVectorImage = ImageVObject.VectorContentSupported(srcImageParams.FileFormat);
                        image.Source = new ImageItem.ImageSource(cacheName, srcImageParams.Width, srcImageParams.Height, isVectorImage, 0);

                        // Success returns here; a failure is only logged and falls through. An
                        // http reference leaves path null, so it then throws not found.
                        return;
                    }
                    catch (Exception ex)
                    {
                        Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.Logger.Error(string.Format(
                            "Apply remote image error! StorageId: '{0}', itemId: '{1}', Url: '{2}'.", cacheName, image.Id, imagePath), ex);
                    }
                }
            }

            if (path == null)
			{
				// The error names the parent placeholder when the image is placeholder content,
				// otherwise the image itself.
				throw new ItemDataImageNotFoundException(image.ParentPlaceholder != null ? image.ParentPlaceholder.Name : image.Name, imagePath);
			}

            // Adds the local file to the file cache and builds the image source from the reader's
            // size and format. The returned cache name is not used by the caller.
            Func<CcImageReader, string> getStorageId = imageReader =>
            {
                var cacheName = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Configuration.FileCache.AddFile(path, true);
                
                var isVectorImage = ImageVObject.VectorContentSupported(imageReader.FileFormat);
                
                image.Source = new ImageItem.ImageSource(cacheName, imageReader.Width, imageReader.Height, isVectorImage, 0);

                return cacheName;
            };

		    // The reader is disposed once the source has been built.
		    using (var imageReader = new CcImageReader(path))
		    {
                getStorageId(imageReader);
		    }
		}

        /// <summary>
        /// Joins a relative path to a gallery folder and normalises it, returning null when the
        /// result falls outside that folder. For example, with base /g, "a/b.png" gives /g/a/b.png,
        /// while "../x.png" gives /x.png and so null. An empty relative path resolves to the folder
        /// itself, which lacks the trailing separator and so also gives null.
        /// </summary>
        private static string GetGalleryFilePath(string folderPath, string relativePath)
        {
            var baseFolder = Path.GetFullPath(string.IsNullOrEmpty(folderPath) ? Directory.GetCurrentDirectory() : folderPath);
            var fullPath = Path.GetFullPath(Path.Combine(baseFolder, relativePath));
            var prefix = baseFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) ? baseFolder : baseFolder + Path.DirectorySeparatorChar;

            // Paths are compared without case.
            return fullPath.StartsWith(prefix, StringComparison.OrdinalIgnoreCase) ? fullPath : null;
        }

        /// <summary>
        /// Sets opacity on the placeholder, its current image content and every top and bottom
        /// frame.
        /// </summary>
        private void ApplyOpacity(PlaceholderItem placeholder)
        {
            if (_itemData.Opacity == null)
            {
                return;
            }

            placeholder.Opacity = _itemData.Opacity.Value;

            var image = placeholder.Content as ImageItem;
            if (image != null)
            {
                ApplyOpacity(image);
            }

            if (placeholder.TopFrames != null)
            {
                foreach (var frame in placeholder.TopFrames)
                {
                    ApplyOpacity(frame);
                }
            }

            if (placeholder.BottomFrames != null)
            {
                foreach (var frame in placeholder.BottomFrames)
                {
                    ApplyOpacity(frame);
                }
            }
        }

        private void ApplyOpacity(Item item)
        {
            if (_itemData.Opacity == null)
            {
                return;
            }

            item.Opacity = _itemData.Opacity.Value;
        }

        private void ApplyBorderWidth(ShapeItem shape)
        {
            if (_itemData.BorderWidth == null)
            {
                return;
            }

            shape.BorderWidth = _itemData.BorderWidth.Value;
        }

        private void ApplyBorderColor(ShapeItem shape)
        {
            if (_itemData.BorderColor == null)
            {
                return;
            }

            shape.BorderColor = Common.ParseWebColor(_itemData.BorderColor);
        }

        /// <summary>
        /// Scales the placeholder to the requested size and shifts it by half the size change. For
        /// example, a 100 by 50 source with Size 200 by 100 gives a scale of 2, 2 and a translation
        /// of 50, 25. The content image then gets the same absolute Size through
        /// ApplySize(ShapeItem). Frames get the placeholder's scale factors, not the absolute size,
        /// so they grow in proportion.
        /// </summary>
        private void ApplySize(PlaceholderItem placeholder)
        {
            if (_itemData.Size == null)
            {
                return;
            }

            var shapeSourceSize = placeholder.SourceRectangle.Size;

            var scaleX = _itemData.Size.Width / shapeSourceSize.Width;
            var scaleY = _itemData.Size.Height / shapeSourceSize.Height;

            var deltaWidth = _itemData.Size.Width - shapeSourceSize.Width;
            var deltaHeight = _itemData.Size.Height - shapeSourceSize.Height;

            placeholder.Transform.Scale(scaleX, scaleY);
            placeholder.Transform.Translate(deltaWidth / 2, deltaHeight / 2);

            var image = placeholder.Content as ImageItem;
            if (image != null)
            {
                this.ApplySize(image);
            }

            if (placeholder.TopFrames != null)
            {
                foreach (var frame in placeholder.TopFrames)
                {
                    this.ApplyFrameSize(frame, scaleX, scaleY);
                }
            }

            if (placeholder.BottomFrames != null)
            {
                foreach (var frame in placeholder.BottomFrames)
                {
                    this.ApplyFrameSize(frame, scaleX, scaleY);
                }
            }
        }

        /// <summary>
        /// Same calculation as for placeholders, applied to one shape. The source rectangle is the
        /// reference, so the result does not depend on earlier transforms.
        /// </summary>
        private void ApplySize(ShapeItem shape)
        {
            if (_itemData.Size == null)
            {
                return;
            }

            var shapeSourceSize = shape.SourceRectangle.Size;

            var scaleX = _itemData.Size.Width / shapeSourceSize.Width;
            var scaleY = _itemData.Size.Height / shapeSourceSize.Height;

            var deltaWidth = _itemData.Size.Width - shapeSourceSize.Width;
            var deltaHeight = _itemData.Size.Height - shapeSourceSize.Height;

            shape.Transform.Scale(scaleX, scaleY);
            shape.Transform.Translate(deltaWidth / 2, deltaHeight / 2);
        }

        /// <summary>
        /// Scales a frame by the placeholder's factors and shifts it by half its own growth. For
        /// example, a 40 by 20 frame at scale 2, 2 grows by 40, 20 and moves 20, 10.
        /// </summary>
        private void ApplyFrameSize(ShapeItem shape, float sx, float sy)
        {
            var originalSize = shape.SourceRectangle.Size;
            var finalSize = new SizeF(originalSize.Width * sx, originalSize.Height * sy);

            var dx = finalSize.Width - originalSize.Width;
            var dy = finalSize.Height - originalSize.Height;

            shape.Transform.Scale(sx, sy);
            shape.Transform.Translate(dx / 2, dy / 2);
        }

        /// <summary>
        /// Translates the placeholder by the gap between its source position and the requested
        /// location. Its content is placed by its own source rectangle, while frames move by the
        /// placeholder's delta. For example, source X 10 and location X 30 give a delta of 20.
        /// </summary>
        private void ApplyLocation(PlaceholderItem placeholder)
        {
            if (_itemData.Location == null)
            {
                return;
            }

            var sourceRectangle = placeholder.SourceRectangle;

            var deltaX = _itemData.Location.Value.X - sourceRectangle.X;
            var deltaY = _itemData.Location.Value.Y - sourceRectangle.Y;

            placeholder.Transform.Translate(deltaX, deltaY);
            var image = placeholder.Content as ImageItem;
            if (image != null)
            {
                ApplyLocation(image);
            }

            if (placeholder.TopFrames != null)
            {
                foreach (var frame in placeholder.TopFrames)
                {
                    this.ApplyFrameLocation(frame, deltaX, deltaY);
                }
            }

            if (placeholder.BottomFrames != null)
            {
                foreach (var frame in placeholder.BottomFrames)
                {
                    this.ApplyFrameLocation(frame, deltaX, deltaY);
                }
            }
        }

        private void ApplyFrameLocation(ContentItem frame, float dx, float dy)
        {
            frame.Transform.Translate(dx, dy);
        }

        /// <summary>
        /// The move is measured from the source rectangle, not the current transformed position.
        /// Any earlier translation, such as the one ApplySize adds, stays on top of it.
        /// </summary>
        private void ApplyLocation(ShapeItem shape)
        {
            if (_itemData.Location == null)
            {
                return;
            }

            var sourceRectangle = shape.SourceRectangle;

            var deltaX = _itemData.Location.Value.X - sourceRectangle.X;
            var deltaY = _itemData.Location.Value.Y - sourceRectangle.Y;

            shape.Transform.Translate(deltaX, deltaY);
        }

        private void ApplyTextAlign(BaseTextItem textItem)
        {
            if (_itemData.TextAlignment == null)
            {
                return;
            }

            textItem.Alignment = _itemData.TextAlignment.Value;
        }

        private void ApplyTextVerticalAlign(BoundedTextItem boundedText)
        {
            if (_itemData.TextVerticalAlignment == null)
            {
                return;
            }

            boundedText.VerticalAlignment = _itemData.TextVerticalAlignment.Value;
        }

        private void ApplyText(BaseTextItem textItem)
        {
            if (_itemData.Text == null)
            {
                return;
            }

            textItem.Text = _itemData.Text;
        }

        private void ApplyLeading(BaseTextItem textItem)
        {
            if (_itemData.Leading == null)
            {
                return;
            }

            textItem.Leading = _itemData.Leading.Value;
        }

        private void ApplyTracking(BaseTextItem textItem)
        {
            if (_itemData.Tracking == null)
            {
                return;
            }

            textItem.Tracking = _itemData.Tracking.Value;
        }

        /// <summary>
        /// The line's end points are replaced directly; no transform is involved.
        /// </summary>
        private void ApplySourcePoint0(LineItem line)
        {
            if (_itemData.SourcePoint0 == null)
            {
                return;
            }

            line.SourcePoint0 = _itemData.SourcePoint0.Value;
        }

        private void ApplySourcePoint1(LineItem line)
        {
            if (_itemData.SourcePoint1 == null)
            {
                return;
            }

            line.SourcePoint1 = _itemData.SourcePoint1.Value;
        }
    }
}
