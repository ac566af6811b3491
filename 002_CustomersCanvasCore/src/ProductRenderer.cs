/*
 * Turns a product model into image files and returns the path of a temporary file that the caller
 * then owns. There are four outputs: proof previews (optionally placed on a mockup, watermarked,
 * cropped, flipped and resized), high-resolution print output (one page per print area in PDF,
 * optionally followed by channel-container pages), thumbnails, and watermark images. Every path
 * builds vector canvases from temporary surfaces or print areas through the CreateCanvas
 * overloads, then renders them to bitmaps or straight into an image writer. Several helpers detach
 * containers or move parent links for the duration of a conversion and put them back afterwards.
 * RenderProofImage and RenderThumbnail permanently change the product they are given (surface
 * size, mockup containers, texts, flags). Watermarks are themselves rendered through
 * RenderProofImage and cached under a key derived from their config and size.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Templates;
using Aurigma.GraphicsMill.Transforms;
using Autofac;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using NLog;
using CustomersCanvas.Core.Convert.VectorObjects;
using CustomersCanvas.Core.ExtensionMethods;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using CustomersCanvas.Core.Validators;
using Bitmap = Aurigma.GraphicsMill.Bitmap;
using Color = Aurigma.GraphicsMill.Color;
using AdvancedDrawing = Aurigma.GraphicsMill.AdvancedDrawing;
using VectorObjects = Aurigma.GraphicsMill.AjaxControls.VectorObjects;

namespace CustomersCanvas.Core
{
    /// <summary>
    /// Holds no instance state: every member is static, so calls share only the file cache, the
    /// injector and the global vector-object configuration.
    /// </summary>
    public class ProductRenderer
    {
        private static readonly NLog.Logger _logger = NLog.LogManager.GetCurrentClassLogger();

        /// <summary>
        /// Points are 1/72 inch, so at this dpi one point maps to one pixel before any scaling.
        /// </summary>
        public const float ProofImageDpi = 72;
        /// <summary>
        /// Default width and height limit of the proof in pixels when the caller gives no maxSize;
        /// used as a 500x500 box.
        /// </summary>
        public const int ProofImageDefaultMaxSize = 500;
        /// <summary>
        /// Name of the up container that carries the watermark. IsServiceMockupContainer also uses
        /// it to recognise a service container, and the stub watermark draws it as its text.
        /// </summary>
        private const string _watermarkMockupName = "Watermark";

        public static readonly ColorSpace ProofImageColorSpace = ColorSpace.Rgb;
        public static readonly float ThumbnailDpi = 72.0f;
        public static readonly ColorSpace ThumbnailColorSpace = ColorSpace.Rgb;
        public static readonly Color ThumbnailBackgroundColor = RgbColor.White;
        public static readonly FileFormat ThumbnailFileFormat = FileFormat.Png;

        /// <summary>
        /// Forwards the state's product and rendering config. previewIndex becomes mockupIndex, and
        /// every other option takes its default.
        /// </summary>
        public static string RenderProofImage(Model.State state, int surfaceIndex = 0, int previewIndex = 0, Size? maxSize = null)
        {
            return RenderProofImage(state.Product, state.RenderingConfig, surfaceIndex, previewIndex, maxSize);
        }

        /// <summary>
        /// Prepares the chosen surface first: its mockup, its size, the watermark, stub or hint
        /// text, and the crop line. It then renders either a 3D smart-object preview or the down
        /// mockup with the print areas drawn over it. After that it overlays the printable up
        /// containers, crops or resizes, and writes the result through a pipeline to a temp file.
        /// The product, surface and mockup passed in are changed in place.
        /// </summary>
        public static string RenderProofImage(Model.Product product, RenderingConfig renderingConfig, int surfaceIndex = 0, int mockupIndex = 0, Size? maxSize = null, ResizeMode? resizeMode = null, bool isThumbnail = false, ResizeInterpolationMode? interpolationMode = null)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            if (renderingConfig == null)
            {
                throw new ArgumentNullException("renderingConfig");
            }

            // surfaceIndex must be a real index, so a product with no surfaces always throws here.
            if (surfaceIndex < 0 || surfaceIndex > product.Surfaces.Count - 1)
            {
                throw new ArgumentOutOfRangeException("surfaceIndex");
            }

            var surface = product.Surfaces[surfaceIndex];
            if (mockupIndex < 0 || (surface.PreviewMockupsCount > 0 && mockupIndex >= surface.PreviewMockupsCount))
            {
                throw new ArgumentOutOfRangeException("mockupIndex");
            }

            var sr = renderingConfig.GetSurfaceConfig(surface);
            var proofConfig = sr.ProofImage;
            // MockupEnabled must have a value; a null nullable throws InvalidOperationException on
            // .Value.
            var isMockupEnabled = proofConfig.MockupEnabled.Value;

            // ElementAtOrDefault yields null for an index past the preview list, which selects
            // surface.Mockup instead.
            var mockup = surface.PreviewMockups.ElementAtOrDefault(mockupIndex) ?? surface.Mockup;
            // First throws if the surface has no print areas, so every surface rendered here needs
            // at least one.
            var printArea = surface.PrintAreas.First();
            // Takes a snapshot array so that removing containers from the live lists below does
            // not disturb the enumeration.
            var containers = mockup.DownContainers.Concat(mockup.UpContainers).ToArray();

            var maxMockupSize = SizeF.Empty;
            // A mockup with no items, or with only service containers, has nothing to show, so it
            // is treated as disabled whatever the config says.
            if (IsEmptyMockup(mockup))
            {
                isMockupEnabled = false;
            }

            if (!isMockupEnabled)
            {
                // Lazy filter over the snapshot. Service containers (spine/folding lines and the
                // watermark) survive, and every other container is removed from both the down and
                // up lists.
                var stubContents = containers.Where(c => !IsServiceMockupContainer(c));
                foreach (var metaCollection in new[] { mockup.DownContainers, mockup.UpContainers })
                {
                    foreach (var item in stubContents)
                    {
                        metaCollection.Remove(item);
                    }
                }

                // Without a mockup the surface shrinks to the first print area's size. For
                // example, a 300x200 pt print area gives a 300x200 pt surface, and the print area
                // is drawn at the origin.
                maxMockupSize.Width = printArea.Bounds.Width;
                maxMockupSize.Height = printArea.Bounds.Height;
            }
            else
            {
                // With a mockup the surface grows to the largest container size, per dimension
                // independently. For example, containers of 400x300 and 350x500 give 400x500.
                foreach (var container in containers)
                {
                    if (container.Size.HasValue && proofConfig.MockupEnabled.Value)
                    {
                        maxMockupSize.Width = Math.Max(maxMockupSize.Width, container.Size.Value.Width);
                        maxMockupSize.Height = Math.Max(maxMockupSize.Height, container.Size.Value.Height);
                    }
                }
            }

            // If no container declared a size, the surface keeps its own dimensions.
            if (!maxMockupSize.IsEmpty)
            {
                surface.Width = maxMockupSize.Width;
                surface.Height = maxMockupSize.Height;
            }

            // Callers that pass nothing get a 500x500 box and the MinSizeMaintainingAspectRatio
            // mode.
            maxSize = maxSize ?? new Size(ProofImageDefaultMaxSize, ProofImageDefaultMaxSize);
            resizeMode = resizeMode ?? ResizeMode.MinSizeMaintainingAspectRatio;
            // The target pixel size comes from the surface's pixel size at 72 dpi (equal to its
            // size in points) fitted against maxSize by the chosen resize mode.
            var targetSize = Aurigma.GraphicsMill.Transforms.Resize.CalculateDimensions(
                new Size(
                    VectorObjects.Common.ConvertPointsToPixels(ProofImageDpi, surface.Width),
                    VectorObjects.Common.ConvertPointsToPixels(ProofImageDpi, surface.Height)),
                maxSize.Value,
                resizeMode.Value);
            // Pixels per point of the target, taking the tighter axis. For example, a 600x400 pt
            // surface with a 300x200 px target gives 0.5, so dpi = 72 * 0.5 = 36. ThumbnailDpi and
            // ProofImageDpi are both 72.
            var scale = (float)Math.Min(targetSize.Width / surface.Width, targetSize.Height / surface.Height);
            var dpi = (isThumbnail ? ThumbnailDpi : ProofImageDpi) * scale;

            // Increment the dpi if it would round down the image dimensions
            if (VectorObjects.Common.ConvertPointsToPixels(dpi, surface.Width) < targetSize.Width ||
                VectorObjects.Common.ConvertPointsToPixels(dpi, surface.Height) < targetSize.Height)
            {
                // Covers the case where float error leaves a converted dimension one pixel short
                // of targetSize; the tiny bump lifts it back without visibly changing the scale.
                dpi += 0.0005f;
            }

            // Add watermark if it is enabled
            if ((product.WatermarkConfig != null) && product.WatermarkConfig.Visibility.Proof)
            {
                // Drops a watermark container left by an earlier call on the same mockup, so that
                // repeated renders do not stack watermarks.
                var mockupContainer = mockup.UpContainers.FirstOrDefault(c => c.Name == _watermarkMockupName);
                if (mockupContainer != null)
                {
                    mockup.UpContainers.Remove(mockupContainer);
                }

                mockupContainer = new MockupContainer { Name = _watermarkMockupName };
                mockup.UpContainers.Add(mockupContainer);

                // Convert.ToInt32 rounds to the nearest integer (ties to even). These integers
                // form part of the watermark cache key and give the watermark item's size in
                // points.
                var width = System.Convert.ToInt32(surface.Width);
                var height = System.Convert.ToInt32(surface.Height);
                int renderedWidth;
                int renderedHeight;
                // The watermark comes back as a file-cache id and is placed at the origin,
                // stretched over the whole surface.
                var imageItem =
                    new Core.ProductModel.Items.ImageItem(
                        RenderWatermarkToStorageId(renderingConfig, product.WatermarkConfig, width, height, out renderedWidth, out renderedHeight),
                        new PointF(0, 0),
                        width,
                        height);
                mockupContainer.Items.Add(imageItem);
            }

            // Only an explicit true shows stub content. Placeholders stop being flagged as stubs,
            // and empty text placeholders get their original text back, with in-string placeholder
            // values substituted first when there are any.
            if (proofConfig.ShowStubContent == true)
            {
                foreach (var baseItem in product.AllItems)
                {
                    var placeholderItem = baseItem as PlaceholderItem;
                    if (placeholderItem != null)
                    {
                        placeholderItem.IsStubContent = false;
                    }

                    var item = baseItem as BaseTextItem;
                    if (item != null && item.IsTextPlaceholder && (item.Text == ""))
                    {
                        if (item.Placeholders.Any())
                        {
                            item.OriginalText = ProductHandler.ReplaceInStringPlaceholdersValueInText(item);
                        }
                        // For text placeholders without in-string placeholders, OriginalText is
                        // restored unchanged.
                        item.Text = item.OriginalText;
                    }
                }
            }
            else
            {
                // When stub content is hidden, empty interpolation placeholders are removed, and
                // the product returned replaces the local reference for the rest of the method.
                product = ProductHandler.RemoveEmptyInterpolationPlaceholders(product);
            }

            // Only an explicit false strips the hints; a null setting leaves them in place.
            if (proofConfig.InStringPlaceholderHintsEnabled == false)
            {
                ProductHandler.RemoveInStringPlaceholderHints(product);
            }

            // For each print area, looks up the safety line named by CropSafetyLineName, matching
            // case-insensitively. Its rectangle is built from area.Bounds, which is why later
            // steps subtract the bounds' origin to make it area-relative.
            var printAreasCropData = surface.PrintAreas
                .Select(area =>
                {
                    RectangleF? cropRectangle = null;
                    if (!string.IsNullOrWhiteSpace(proofConfig.CropSafetyLineName))
                    {
                        var line = area.SafetyLines
                            .FirstOrDefault(l => string.Equals(l.Name, proofConfig.CropSafetyLineName, StringComparison.InvariantCultureIgnoreCase));
                        if (line != null)
                        {
                            cropRectangle = line.GetRectangle(area.Bounds);
                        }
                    }

                    return new
                    {
                        PrintArea = area,
                        CropRectangle = cropRectangle
                    };
                })
                .ToArray();
            // The first print area that has a crop line decides whether the crop path is taken;
            // the value is null when none has one or no name is configured.
            var cropRect = printAreasCropData.FirstOrDefault(d => d.CropRectangle.HasValue);

            var colorSpace = isThumbnail ? ThumbnailColorSpace : ProofImageColorSpace;

            Bitmap renderedImage = null;

            // Set up output parameters for RenderWorkspace()
            var rwtp = new WorkspaceTransformParams
            {
                RotateMode = proofConfig.RotateMode ?? RotationType.None,
            };

            // The path is returned on success. On failure the file is deleted in the catch block.
            var tempFileName = VectorObjects.Common.GetTempFilePath(proofConfig.FileFormat.Value);

            try
            {
                // A container holding a SmartItem selects the 3D preview path. One found among the
                // up containers is moved to the down list, so it becomes the base image and drops
                // out of the up-container overlay below.
                var mockupContainer = mockup.DownContainers.FirstOrDefault(c => c.Items.Any(i => i is SmartItem));
                if (mockupContainer == null)
                {
                    var mockupContainer2 = mockup.UpContainers.FirstOrDefault(c => c.Items.Any(i => i is SmartItem));
                    if (mockupContainer2 != null)
                    {
                        mockup.UpContainers.Remove(mockupContainer2);
                        mockup.DownContainers.Add(mockupContainer2);
                        mockupContainer = mockupContainer2;
                    }
                }

                if (mockupContainer != null)
                {
                    var printArea2 = cropRect != null ? cropRect.PrintArea : surface.PrintAreas.First();
                    // The print area shown inside the smart object is the cropped one if there is
                    // one, otherwise the first. Its hi-res dpi entry must exist under its name and
                    // have a value.
                    renderedImage = Render3DPreviewMockup(mockupContainer, new SizeF(surface.Width, surface.Height), printArea2, sr.ProofImage, sr.HiResOutput[printArea2.Name].Dpi.Value, cropRect?.CropRectangle);
                }
                else
                {
                    // A fresh surface of the same size carries only the printable down containers,
                    // so the print areas are not rendered twice.
                    var surfaceCopy = new Surface(surface.Width, surface.Height);
                    surfaceCopy.Mockup.DownContainers.AddRange(mockup.DownContainers.Where(c => !c.NoPrint));

                    using (var surfaceCanvas = CreateCanvas(surfaceCopy))
                    {
                        // Thumbnails get a white background. Proofs get white for JPEG and
                        // transparent otherwise.
                        renderedImage = surfaceCanvas.RenderWorkspace(dpi, colorSpace, isThumbnail ? ThumbnailBackgroundColor : GetProofImageBackgroundColor(proofConfig.FileFormat.Value), false, transformParams: rwtp);
                    }

                    // Print areas are composited over the down-mockup rendering.
                    using (var g = renderedImage.GetAdvancedGraphics())
                    {
                        if (cropRect != null)
                        {
                            // With a crop line present, every print area is rendered on its own
                            // and masked to its crop rectangle where it has one.
                            foreach (var cropData in printAreasCropData)
                            {
                                var printArea2 = cropData.PrintArea;
                                var cropRectangle = cropData.CropRectangle;
                                var dpiValue2 = renderingConfig.GetHiResOutputRendering(printArea2).Dpi;

                                using (var bitmap = GetPrintAreaBitmap(printArea2, sr.ProofImage, dpi, dpiValue2.Value, cropRectangle))
                                {
                                    // Set up some placement parameters
                                    var printAreaLocation = isMockupEnabled ? printArea2.Bounds.Location : new PointF(0, 0);

                                    // Flip
                                    switch (proofConfig.FlipMode)
                                    {
                                        case FlipType.None:
                                            break;
                                        case FlipType.Vertically:
                                            // Mirrors the area's position inside the surface: Y' =
                                            // H - Y - h. For example, a surface 500 pt high with
                                            // an area at Y=50 and 100 pt high gives Y'=350. The
                                            // bitmap itself was already flipped inside
                                            // GetPrintAreaBitmap.
                                            printAreaLocation.Y = surface.Height - printAreaLocation.Y - printArea2.Bounds.Height;
                                            break;
                                        case FlipType.Horizontally:
                                            printAreaLocation.X = surface.Width - printAreaLocation.X - printArea2.Bounds.Width;
                                            break;
                                        case FlipType.Both:
                                            printAreaLocation.Y = surface.Height - printAreaLocation.Y - printArea2.Bounds.Height;
                                            printAreaLocation.X = surface.Width - printAreaLocation.X - printArea2.Bounds.Width;
                                            break;
                                        default:
                                            throw new UnexpectedException("Unknown flip type!");
                                    }

                                    // Convert printArea Y position to the pixel image of current DPI
                                    var graphicsLocation = new Point(
                                        VectorObjects.Common.ConvertPointsToPixels(dpi, printAreaLocation.X),
                                        VectorObjects.Common.ConvertPointsToPixels(dpi, printAreaLocation.Y));

                                    // The area bitmap is rendered at the same dpi as the mockup
                                    // image, so the pixel offset lines it up with the mockup.
                                    g.DrawImage(bitmap, graphicsLocation.X, graphicsLocation.Y);
                                }
                            }
                        }
                        else
                        {
                            // With the mockup disabled, the first print area is moved to the
                            // origin to match the shrunken surface. This changes the caller's
                            // print area permanently.
                            if (!isMockupEnabled)
                            {
                                printArea.Bounds = new RectangleF(0, 0, printArea.Bounds.Width, printArea.Bounds.Height);
                            }

                            // Without a crop line the whole surface is rendered in one pass, print
                            // areas and channel containers together, and laid over the mockup at
                            // the origin.
                            using (var bitmap = GetSurfaceBitmap(surface, sr, dpi))
                            {
                                g.DrawImage(bitmap, 0, 0);
                            }
                        }
                    }
                }

                // Render Up containers
                var containerFilterFunc = new Func<MockupContainer, bool>(x =>
                {
                    // Up containers marked NoPrint are skipped. When SpineAndFoldingLinesEnabled
                    // is explicitly false, the spine/folding container is skipped as well.
                    if (x.NoPrint)
                    {
                        return false;
                    }

                    // We do not need to show these lines now
                    return !(proofConfig.SpineAndFoldingLinesEnabled == false && x.Name == Utils.SpineAndFoldingContainerName);
                });

                // Up containers are rendered on a separate surface and drawn at full opacity on
                // top of the image built so far.
                if (mockup.UpContainers.Any(containerFilterFunc))
                {
                    using (var g = renderedImage.GetAdvancedGraphics())
                    {
                        var surfaceCopy = new Surface(surface.Width, surface.Height);
                        surfaceCopy.Mockup.UpContainers.AddRange(mockup.UpContainers.Where(containerFilterFunc));

                        var canvas = CreateCanvas(surfaceCopy);

                        if (mockupContainer != null)
                        {
                            // The 3D preview was rendered at the smart item's source dpi, so the
                            // overlay must use that dpi to match pixel for pixel.
                            dpi = mockupContainer.Items.OfType<SmartItem>().First().SourceDpi;
                        }

                        using (canvas)
                        using (var targetRendering = canvas.RenderWorkspace(dpi, colorSpace, null, false, transformParams: rwtp))
                        {
                            g.DrawImage(targetRendering, 0, 0, 1);
                        }
                    }
                }

                if (mockupContainer != null)
                {
                    // The 3D preview comes out at source resolution and is shrunk into maxSize
                    // with nearest-neighbour sampling.
                    renderedImage.Transforms.Resize(maxSize.Value, ResizeInterpolationMode.NearestNeighbor, ResizeMode.MaxSizeMaintainingAspectRatio);
                }
                else if ((cropRect != null) && !isMockupEnabled)
                {
                    // Fix crop rectangle so that it is correct inside gm image
                    var fixedCropRectangle = cropRect.CropRectangle.Value;
                    // With the mockup disabled, the image origin is the print area's origin, so
                    // the crop moves by the area's offset. For example, a crop at (20,30) in an
                    // area at (10,10) becomes (10,20).
                    fixedCropRectangle.X -= cropRect.PrintArea.Bounds.X;
                    fixedCropRectangle.Y -= cropRect.PrintArea.Bounds.Y;

                    renderedImage.Transforms.Crop(ConvertRectangleInPointsToPixels(dpi, fixedCropRectangle));
                }

                // Only the DPI metadata is set to 72; the pixel data keeps whatever resolution it
                // was rendered at.
                renderedImage.DpiX = ProofImageDpi;
                renderedImage.DpiY = ProofImageDpi;

                // An explicit interpolation mode wins over the config's. A null result means no
                // resampling happens at write time.
                var resize = GetResize(targetSize, resizeMode, interpolationMode ?? proofConfig.InterpolationMode);

                using (var writer = CreateImageWriter(tempFileName))
                {
                    // Pipeline order: source bitmap, then optional resize, then alpha removal for
                    // JPEG (which cannot store transparency), then the writer.
                    var pipeline = new Pipeline { renderedImage };
                    if (resize != null)
                    {
                        pipeline.Add(resize);
                    }
                    if (writer is JpegWriter)
                    {
                        pipeline.Add(new RemoveAlpha());
                    }
                    pipeline.Add(writer);
                    pipeline.Run();
                }
            }
            catch (Exception)
            {
                // Deletes a partly written file before the exception propagates, so a failed call
                // leaves no temp file behind.
                if (File.Exists(tempFileName))
                {
                    File.Delete(tempFileName);
                }
                throw;
            }
            finally
            {
                // The bitmap is disposed in every case; callers receive only the file path.
                renderedImage?.Dispose();
            }

            return tempFileName;
        }

        /// <summary>
        /// Decision table. Any mode other than MinSizeMaintainingAspectRatio resizes with that
        /// mode, using the interpolation mode when one is given. For MinSize or no mode, a given
        /// interpolation mode resizes with the library's default mode, and no interpolation mode
        /// means no resize.
        /// </summary>
        private static Resize GetResize(Size size, ResizeMode? resizeMode, ResizeInterpolationMode? interpolationMode)
        {
            if (resizeMode.HasValue && resizeMode != ResizeMode.MinSizeMaintainingAspectRatio && interpolationMode != null)
            {
                return new Resize(size, interpolationMode.Value, resizeMode.Value);
            }

            if (resizeMode.HasValue && (resizeMode != ResizeMode.MinSizeMaintainingAspectRatio))
            {
                return new Resize(size, resizeMode.Value);
            }

            if (!interpolationMode.HasValue)
            {
                // This situation is possible:
                // - prooImage.resizeMode = MinSizeMaintainingAspectRatio
                // - On the client we get proofimage with maxSize = 500x500 (generally desiredSize). By the way, maybe user zoom factor > 100%, so the view mockup size is bigger than 500x500.
                // - proofImage is rendered (with min size 500x500), then we crop it - so actual proofImage size is left smaller than maxSize.
                return null;
            }

            return new Resize(size, interpolationMode.Value);
        }

        /// <summary>
        /// Checks if mockup is empty.
        /// </summary>
        /// <returns>true - empty mockup</returns>
        private static bool IsEmptyMockup(SurfaceMockup mockup)
        {
            var containers = mockup.DownContainers.Concat(mockup.UpContainers).ToList();
            // All returns true on an empty sequence, so a mockup with no containers at all also
            // counts as empty.
            return containers.All(c => c.Items.Empty()) ||
                   containers.All(IsServiceMockupContainer);
        }

        private static bool IsServiceMockupContainer(MockupContainer container)
        {
            // Service containers are recognised purely by name: the spine/folding container or the
            // watermark container.
            return container.Name == Utils.SpineAndFoldingContainerName || container.Name == _watermarkMockupName;
        }

        /// <summary>
        /// Renders the watermark only when the file cache lacks the id. Otherwise it reuses the
        /// cached file and reads its actual pixel size back from the cache.
        /// </summary>
        public static string RenderWatermarkToStorageId(RenderingConfig renderingConfig, WatermarkConfig watermarkConfig, int width, int height, out int renderedWidth, out int renderedHeight)
        {
            var storageId = GetWatermarkStorageId(watermarkConfig, width, height);
            if (!VectorObjects.Configuration.FileCache.FileExists(storageId))
            {
                var renderedFilePath = RenderWatermark(renderingConfig, watermarkConfig, width, height, true);
                // The rendered temp file is registered under the derived id. A failure to delete
                // the local file afterwards is only logged, never thrown.
                VectorObjects.Configuration.FileCache.AddFileWithId(storageId, renderedFilePath, false);

                try
                {
                    File.Delete(renderedFilePath);
                }
                catch (Exception e)
                {
                    _logger.Warn(e, string.Format("Unable to delete {0} file.", renderedFilePath));
                }
            }

            var info = VectorObjects.Configuration.FileCache.GetSourceImageParams(storageId);
            renderedWidth = info.Width;
            renderedHeight = info.Height;
            return storageId;
        }

        /// <summary>
        /// Same config bytes and same size give the same name, which is what makes the cache
        /// lookups hit. An example name is watermark_&lt;hash&gt;_300x200.png.
        /// </summary>
        public static string GetWatermarkStorageId(WatermarkConfig watermarkConfig, int width, int height)
        {
            var configHash = Convert.Md5Utils.ComputeFileIdString(watermarkConfig.GetBytes());
            var fileName = string.Format("watermark_{0}_{1}x{2}.png", configHash, width, height);

            return fileName;
        }

        /// <summary>
        /// Builds a throwaway one-surface product holding a diagonal text and/or an image
        /// watermark, sizes it up towards Full HD, and renders it as a PNG proof through
        /// RenderProofImage.
        /// </summary>
        public static string RenderWatermark(RenderingConfig renderingConfig, WatermarkConfig watermarkConfig, float width, float height, bool upscaleEnabled = true)
        {
            var c = new Product(string.Format("watermark_{0:F0}x{1:F0}", width, height), "");
            // width and height are changed by ref. For example, 300x200 gives zoom 6.4 by width
            // and 5.4 by height, so the scale is 6.4 and the surface becomes 1920x1280.
            var upScale = upscaleEnabled ? CalculateWatermarkUpscaleDimensions(ref width, ref height) : 1;
            var container = new PrintAreaContainer();
            var pa = new PrintArea(new RectangleF(0, 0, width, height));
            pa.Containers.Add(container);
            var surface = new Surface(width, height);
            surface.PrintAreas.Add(pa);
            c.Surfaces.Add(surface);

            if (watermarkConfig.Text != null)
            {
                // Starts at font size 35 purely as a measuring size, which SetWatermarkTextSize
                // rescales. Opacity maps to alpha: 0.5 gives 127.5, which Convert.ToByte rounds to
                // 128.
                var text = new PlainTextItem()
                {
                    Text = watermarkConfig.Text.Text,
                    Font =
                    {
                        PostScriptName = watermarkConfig.Text.FontSettings.PostScriptName,
                        FauxBold = watermarkConfig.Text.FontSettings.FauxBold,
                        FauxItalic = watermarkConfig.Text.FontSettings.FauxItalic,
                        Size = 35,
                    },
                    Color = new RgbColor((Byte)0, (Byte)0, (Byte)0, System.Convert.ToByte(255 * watermarkConfig.Text.Opacity)),
                    BaselineLocation = new PointF(0, 0),
                };

                SetWatermarkTextSize(text, width, height, watermarkConfig);

                // Rotates the text by -45 degrees and moves it to the surface centre.
                text.Transform = new VectorObjects.Transform { Angle = -45, TranslateX = width / 2, TranslateY = height / 2 };

                container.Items.Add(text);
            }

            if (watermarkConfig.Image != null)
            {
                ImageItem.ImageSource imageSource = null;
                var actualPath = Path.Combine(watermarkConfig.WatermarkFolderPath, watermarkConfig.Image.Name);

                var watermarkWidth = 0f;
                var watermarkHeight = 0f;

                if (!File.Exists(actualPath))
                {
                    _logger.Error(string.Format("Watermark file {0} not found.", watermarkConfig.Image.Name));
                    // When the file is missing, a drawn stub replaces it and the error is logged.
                    // The stub's pixel dimensions are used directly as its size.
                    imageSource = CreateStubWatermarkImage(watermarkConfig, imageSource, upScale);
                    watermarkWidth = (float)imageSource.Width;
                    watermarkHeight = (float)imageSource.Height;
                }
                else
                {
                    imageSource = new ImageItem.ImageSource
                    {
                        FileSource = new FileInfo(actualPath)
                    };
                    using (var reader = new VectorObjects.CcImageReader(imageSource.FileSource.FullName))
                    {
                        // Pixel size is converted to points using the file's own dpi, then
                        // multiplied by upScale to keep its share of the upscaled surface. For
                        // example, 300 px at 150 dpi gives 144 pt before upscaling.
                        watermarkWidth = VectorObjects.Common.ConvertPixelsToPoints(reader.DpiX, ((float)imageSource.Width) * upScale);
                        watermarkHeight = VectorObjects.Common.ConvertPixelsToPoints(reader.DpiY, ((float)imageSource.Height) * upScale);
                    }
                }

                // Shrinks to fit by the larger overshoot ratio, keeping the aspect ratio. For
                // example, 400x100 on a 200x200 surface gives a ratio of 2 and a size of 200x50.
                if (watermarkWidth > surface.Width || watermarkHeight > surface.Height)
                {
                    var ratio = Math.Max(watermarkWidth / (float)surface.Width, watermarkHeight / (float)surface.Height);
                    watermarkWidth /= ratio;
                    watermarkHeight /= ratio;
                }

                if (watermarkConfig.Image.Repeat)
                {
                    // Tile counts round up so tiles cover the whole surface. For example, 1000 pt
                    // / 300 pt gives 4 columns, and the last one runs past the edge.
                    var stepX = System.Convert.ToInt32(Math.Ceiling(surface.Width / watermarkWidth));
                    var stepY = System.Convert.ToInt32(Math.Ceiling(surface.Height / watermarkHeight));
                    for (var x = 0; x < stepX; x++)
                    {
                        for (var y = 0; y < stepY; y++)
                        {
                            // Tiles are laid out in a grid at multiples of the tile size, starting
                            // at the origin.
                            var image = new ImageItem(imageSource, new PointF(x * watermarkWidth, y * watermarkHeight), watermarkWidth)
                            {
                                Opacity = watermarkConfig.Image.Opacity
                            };

                            container.Items.Add(image);
                        }
                    }
                }
                else
                {
                    //centered
                    var image = new ImageItem(imageSource, new PointF((surface.Width - watermarkWidth) / 2, (surface.Height - watermarkHeight) / 2), watermarkWidth)
                    {
                        Opacity = watermarkConfig.Image.Opacity
                    };
                    container.Items.Add(image);
                }
            }

            // Proof settings come from the caller's rendering config for the temporary surface,
            // with the format forced to PNG.
            var originalSurfRendering = renderingConfig.GetSurfaceConfig(c.Surfaces[0]);
            var r = new RenderingConfig { 
                DefaultProofRendering = originalSurfRendering.ProofImage,
            };
            r.DefaultProofRendering.FileFormat = FileFormat.Png; // png file format to support transparency

            // maxSize equals the upscaled size, so the watermark is produced at the resolution it
            // was laid out for.
            return RenderProofImage(c, r, 0, 0, new Size(System.Convert.ToInt32(width), System.Convert.ToInt32(height)));
        }

        private static ImageItem.ImageSource CreateStubWatermarkImage(WatermarkConfig watermarkConfig, ImageItem.ImageSource imageSource,
            float upScale)
        {
            // The incoming imageSource is ignored and replaced by a new source that holds the
            // drawn bitmap.
            imageSource = new ImageItem.ImageSource();
            // A transparent 175x100 canvas scaled by upScale; for example, upScale 2 gives 350x200
            // with an 36 pt font.
            var bitmap = new Bitmap(System.Convert.ToInt32(175 * upScale), System.Convert.ToInt32(100 * upScale), PixelFormat.Format32bppArgb);
            bitmap.Fill(RgbColor.Transparent);
            using (var g = bitmap.GetAdvancedGraphics())
            {
                var brush = new AdvancedDrawing.SolidBrush(RgbColor.Black);
                var fontSize = 18*upScale;
                var f = new AdvancedDrawing.PlainText(_watermarkMockupName, g.CreateFont("Arial", fontSize), brush);
                var box = f.GetBlackBox();
                // Centres the text's black box horizontally. The y value is a baseline, so
                // box.Height is added to centre the glyphs vertically.
                f.Position = new PointF((bitmap.Width - box.Width) / 2, (bitmap.Height - box.Height) / 2 + box.Height);
                g.DrawText(f);
            }

            imageSource.Bitmap = bitmap;
            return imageSource;
        }

        private static float CalculateWatermarkUpscaleDimensions(ref float width, ref float height)
        {
            //let's assume that the most appropriate resolution for watermark is FullHD
            const float windowWidth = 1920;
            const float windowHeight = 1080;

            // Zoom needed on each axis to reach 1920x1080.
            var zoomByWidth = windowWidth / width;
            var zoomByHeight = windowHeight / height;

            //the smallest ratio might be less than 100% then. Use 100% in such a case.
            var scale = Math.Max(Math.Max(zoomByWidth, zoomByHeight), 1);

            // The larger zoom is applied, but never below 1, so small surfaces grow and large ones
            // are left unchanged.
            width = width * scale;
            height = height * scale;

            return scale;
        }

        private static void SetWatermarkTextSize(BaseTextItem watermarkItem, float width, float height,
            WatermarkConfig watermarkConfig)
        {
            // Bounds are measured at the current font size and before rotation.
            var bounds = watermarkItem.Bounds;
            // Factor that makes the text span Scale of the width. For example, Scale 0.5, width
            // 1000 and bounds width 200 give 2.5.
            var scaleByWidth = watermarkConfig.Text.Scale/(bounds.Width/width);
            var scaleByHeight = watermarkConfig.Text.Scale/(bounds.Height/height);
            // The smaller factor keeps the text inside both limits. If the height factor were 7.5,
            // 35 * 2.5 = 87.5 becomes the font size.
            watermarkItem.Font.Size *= Math.Min(scaleByWidth, scaleByHeight);
        }

        /// <summary>
        /// Walks the container's items in order. Non-smart items are buffered and flushed as one
        /// layer before each smart item, so stacking order is preserved. The container must hold at
        /// least one SmartItem, because First throws otherwise.
        /// </summary>
        private static Bitmap Render3DPreviewMockup(MockupContainer mockup, SizeF surfaceSize, PrintArea printArea, RenderingConfig.ProofImageRendering proofRendering, float hiResDpi, RectangleF? crop)
        {
            Bitmap bitmap = null;

            // just to make it way less complex 
            var dpi = mockup.Items.OfType<SmartItem>().First().SourceDpi;

            // The first flush creates the bitmap with the proof background. Later flushes render
            // transparent layers and draw them on top.
            var renderRestOfTheItems = new Action<List<Item>>((items) =>
            {
                var itemsSurface = new Surface(surfaceSize.Width, surfaceSize.Height);
                itemsSurface.Mockup.DownContainers.Add(new MockupContainer(items));
                var canvas = CreateCanvas(itemsSurface);
                // Only the first layer gets the JPEG-white or transparent background; overlays
                // stay transparent.
                var transparentColor = (bitmap == null) ? GetProofImageBackgroundColor(proofRendering.FileFormat.Value) : RgbColor.Transparent;
                var bm = canvas.RenderWorkspace(dpi, ProofImageColorSpace, transparentColor);
                canvas.Dispose();
                if (bitmap != null)
                {
                    using (var g = bitmap.GetAdvancedGraphics())
                    {
                        g.DrawImage(bm, 0, 0);
                    }

                    bm.Dispose();
                }
                else
                {
                    bitmap = bm;
                }
            });

            var restOfItems = new List<Item>();
            foreach (var item in mockup.Items)
            {
                if (item is SmartItem)
                {
                    // Flushing even an empty buffer guarantees the bitmap exists before the first
                    // smart item is drawn on it.
                    renderRestOfTheItems(restOfItems);
                    restOfItems.Clear();

                    using (var g = bitmap.GetAdvancedGraphics())
                    {
                        DrawTransformedPrintArea(g, printArea, proofRendering, hiResDpi, (SmartItem)item, crop);
                    }
                }
                else if (item is Item)
                {
                    // Items that are not Item instances are neither buffered nor drawn.
                    restOfItems.Add((Item)item);
                }
            }

            // Items after the last smart item are flushed as a final layer.
            if (restOfItems.Count > 0)
            {
                renderRestOfTheItems(restOfItems);
            }

            return bitmap;
        }

        private static void DrawTransformedPrintArea(Aurigma.GraphicsMill.AdvancedDrawing.Graphics graphics, PrintArea printArea, RenderingConfig.ProofImageRendering proofRendering, float hiResDpi, SmartItem smartItem, RectangleF? cropRect)
        {
            // Ratio of the rectangle the smart object occupies to its native size. For example, a
            // width of 400 over 800 gives 0.5.
            var scaleByWidth = (float)smartItem.SmartObjectRectangle.Size.Width / (float)smartItem.SmartObjectSize.Width;
            var smartItemDpi = 1.0f;
            // just in case when user moved out previously resized image
            if (scaleByWidth < 1)
            {
                // Only shrinking lowers the render dpi. For example, 0.5 halves SmartObjectDpi,
                // and ratios of 1 or more keep it.
                smartItemDpi = scaleByWidth;
            }

            using (var bmpStream = VectorObjects.Configuration.FileCache.GetReadStream(smartItem.SmartObjectStorageId))
            {
                using (var bitmap = GetPrintAreaBitmap(printArea, proofRendering, smartItem.SmartObjectDpi * smartItemDpi, hiResDpi, cropRect))
                {
                    // The print-area render is stretched, with distortion allowed, to exactly
                    // SmartObjectSize before warping.
                    bitmap.Transforms.Resize(smartItem.SmartObjectSize, ResizeInterpolationMode.NearestNeighbor, ResizeMode.AllowDistortion);

                    var clipPaths = smartItem.VectorMask.Select(path => path.ToAdvancedPath()).ToList();

                    // Draws the print area into the smart frame using the warp points (if any),
                    // the projective transform, the vector-mask clip paths and the cached
                    // smart-object stream.
                    graphics.RenderSmartFrame(smartItem.WarpControlPoints != null ? new ReadOnlyCollection<PointF>(smartItem.WarpControlPoints) : null,
                        smartItem.ProjectiveTransform, new ReadOnlyCollection<AdvancedDrawing.Path>(clipPaths), smartItem.SmartObjectRectangle, smartItem.SmartObjectSize, bmpStream, bitmap);
                }
            }
        }

        /// <summary>
        /// Renders the regular containers of a print area at dpi, with the canvas target set to
        /// hiResDpi, then lays each channel container's preview rendering on top. When a crop
        /// rectangle is given, everything outside it becomes transparent.
        /// </summary>
        private static Bitmap GetPrintAreaBitmap(PrintArea printArea, RenderingConfig.ProofImageRendering proofRendering, float dpi, float hiResDpi, RectangleF? cropRect)
        {
            // Channel containers are collected here because CreateCanvas leaves them out of the
            // main canvas when no specific container is given.
            var mainContainers = printArea.Containers.Where(c => c.RenderingType != RenderingType.Regular).ToArray();
            var mainCanvas = CreateCanvas(printArea, hiResDpi, null, proofRendering.SafetyLinesEnabled.Value);
            if (mainCanvas == null)
            {
                return null;
            }

            if (proofRendering.SafetyLinesEnabled.Value)
            {
                // Safety lines are shown in the proof, except the one used as the crop line.
                EnablePrintingForSafetyLinesVObjects(mainCanvas, printArea, proofRendering.CropSafetyLineName);
            }

            var rwtp = new WorkspaceTransformParams
            {
                FlipMode = proofRendering.FlipMode ?? FlipType.None,
                RotateMode = proofRendering.RotateMode ?? RotationType.None,
            };
            Bitmap mainRendering;
            using (mainCanvas)
            {
                mainRendering = mainCanvas.RenderWorkspace(dpi, ProofImageColorSpace, null, false, transformParams: rwtp);
            }

            foreach (var container in mainContainers)
            {
                using (var canvas = CreateCanvas(container, dpi, ProofImageColorSpace, true))
                using (var rendering = canvas.RenderWorkspace(dpi, ProofImageColorSpace, null, false, transformParams: rwtp))
                using (var g = mainRendering.GetAdvancedGraphics())
                {
                    g.DrawImage(rendering, 0, 0, 1);
                }
            }

            if (cropRect != null)
            {
                try
                {
                    var fixedCropRect = cropRect.Value;
                    // The crop rectangle is made relative to the print area, because the
                    // rendering's origin is the print area's origin.
                    fixedCropRect.X -= printArea.Bounds.X;
                    fixedCropRect.Y -= printArea.Bounds.Y;

                    // The mask is black everywhere and white only inside the crop, so ScaleAlpha
                    // keeps the rendering inside the crop and clears it outside while the size
                    // stays the same.
                    var maskBitmap = new Bitmap(mainRendering.Width,
                        mainRendering.Height,
                        PixelFormat.Format8bppGrayscale,
                        RgbColor.Black);
                    maskBitmap.DpiX = dpi;
                    maskBitmap.DpiY = dpi;

                    using (var mask = maskBitmap)
                    {
                        using (var maskGraphics = mask.GetAdvancedGraphics())
                        {
                            maskGraphics.FillRectangle(new AdvancedDrawing.SolidBrush(RgbColor.White),
                                ConvertRectangleInPointsToPixels(dpi, fixedCropRect));

                            var resultBitmap = new Bitmap();

                            using (var transform = new ScaleAlpha(mask))
                            {
                                Pipeline.Run(mainRendering + transform + resultBitmap);
                            }

                            return resultBitmap;
                        }
                    }
                }
                finally
                {
                    // The unmasked rendering is replaced by resultBitmap and is disposed whether
                    // masking succeeds or fails.
                    mainRendering.Dispose();
                }

            }

            return mainRendering;
        }

        /// <summary>
        /// Renders the surface's regular content in one canvas, then draws each channel container's
        /// preview over it at the same dpi and transforms. The finally block restores every print
        /// area's original container list from the snapshot, even when the method returns null or
        /// throws.
        /// </summary>
        private static Bitmap GetSurfaceBitmap(Surface surface, RenderingConfig.SurfaceRendering surfaceRendering, float dpi)
        {
            ICanvas[] spotColorCanvases = null;
            ICanvas surfaceCanvas = null;
            // The per-print-area snapshot is restored by index, so the print area count and order
            // must not change during rendering.
            var allContainers = surface.PrintAreas.Select(p => p.Containers.ToArray()).ToArray();

            try
            {
                using (new PrintAreaParentRestorer(surface.PrintAreas))
                {
                    // Render
                    var surfaceCopy = new Surface(surface.Width, surface.Height, null, surface.PrintAreas);
                    // Channel containers are gathered before the print areas are reduced to their
                    // regular containers.
                    var spotColorContainers = surfaceCopy.PrintAreas
                        .SelectMany(p => p.Containers)
                        .ToArray()
                        .Where(c => c.RenderingType != RenderingType.Regular)
                        .ToArray();
                    if (spotColorContainers.Any())
                    {
                        foreach (var printArea in surfaceCopy.PrintAreas)
                        {
                            var regularContainers = printArea.Containers.Where(c => c.RenderingType == RenderingType.Regular).ToArray();
                            printArea.Containers.Clear();

                            printArea.Containers.AddRange(regularContainers);
                        }

                        // Each channel container gets its own preview canvas, which draws textures
                        // or spot-colour fills.
                        spotColorCanvases = spotColorContainers.Select(container => CreateCanvas(container, dpi, ProofImageColorSpace, true)).ToArray();
                    }

                    surfaceCanvas = CreateCanvas(surfaceCopy);

                    if (surfaceCanvas == null)
                    {
                        // The finally block still runs, restoring containers and disposing any
                        // channel canvases.
                        return null;
                    }

                    if (surfaceRendering.ProofImage.SafetyLinesEnabled.Value)
                    {
                        foreach (var printArea in surfaceCopy.PrintAreas)
                        {
                            EnablePrintingForSafetyLinesVObjects(surfaceCanvas, printArea, surfaceRendering.ProofImage.CropSafetyLineName);
                        }
                    }
                }

                var rwtp = new WorkspaceTransformParams
                {
                    FlipMode = surfaceRendering.ProofImage.FlipMode ?? FlipType.None,
                    RotateMode = surfaceRendering.ProofImage.RotateMode ?? RotationType.None,
                };
                // Flip and rotate come from the proof settings and are applied to every layer
                // alike, so the layers stay aligned.
                var bitmap = surfaceCanvas.RenderWorkspace(dpi, ProofImageColorSpace, null, false, transformParams: rwtp);

                if (spotColorCanvases != null)
                {
                    foreach (var canvas in spotColorCanvases)
                    {
                        using (var rendering = canvas.RenderWorkspace(dpi, ProofImageColorSpace, null, false, transformParams: rwtp))
                        using (var g = bitmap.GetAdvancedGraphics())
                        {
                            g.DrawImage(rendering, 0, 0, 1);
                        }
                    }
                }

                return bitmap;
            }
            finally
            {
                surfaceCanvas?.Dispose();
                for (var i = 0; i < allContainers.Length; i++)
                {
                    surface.PrintAreas[i].Containers.Clear();
                    surface.PrintAreas[i].Containers.AddRange(allContainers[i]);
                }
                if (spotColorCanvases != null)
                {
                    foreach (var canvas in spotColorCanvases)
                    {
                        canvas.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// Clears NoPrint on every object in the print area's safety-lines layer except the crop
        /// line's shape, so safety lines appear in the proof while the crop line stays hidden. With
        /// no crop line name nothing is changed.
        /// </summary>
        private static void EnablePrintingForSafetyLinesVObjects(ICanvas canvas, PrintArea printArea, string cropSafetyLineName)
        {
            //"NoPrint" option always causes a PDF rendering failure
            if (printArea.CorrespondingMetaPrintArea == null || string.IsNullOrEmpty(cropSafetyLineName))
            {
                return;
            }
            string cropSafetyLineVObjectsName = String.Format("{0}_shape", cropSafetyLineName); // Crop shape vobj create with suffix _shape in CropSafetyLines.ToCanvas method
            // Layers are matched by the meta print area's safety-lines layer id, and object names
            // are compared case-insensitively.
            foreach (var vo in canvas.Layers.Where(l => l != null && l.UniqueId == printArea.CorrespondingMetaPrintArea.SafetyLinesLayerId).SelectMany(l => l.VObjects).Where(x => !x.Name.Equals(cropSafetyLineVObjectsName, StringComparison.InvariantCultureIgnoreCase)))
            {
                vo.Permissions.NoPrint = false;
            }
        }

        private static Rectangle ConvertRectangleInPointsToPixels(float dpi, RectangleF rectangle)
        {
            // Converts each component separately, so position and size may each round
            // independently.
            return new Rectangle(
                VectorObjects.Common.ConvertPointsToPixels(dpi, rectangle.X),
                VectorObjects.Common.ConvertPointsToPixels(dpi, rectangle.Y),
                VectorObjects.Common.ConvertPointsToPixels(dpi, rectangle.Width),
                VectorObjects.Common.ConvertPointsToPixels(dpi, rectangle.Height));
        }

        /// <summary>
        /// -1 for both indices means every surface and every print area.
        /// </summary>
        public static string RenderHiResOutput(Model.State state, int surfaceIndex = -1, int printAreaIndex = -1)
        {
            if (state == null)
            {
                throw new ArgumentNullException("state cannot be null");
            }
            return RenderHiResOutput(state.Product, state.RenderingConfig, surfaceIndex, printAreaIndex);
        }

        /// <summary>
        /// Validates the indices, picks the print areas, fixes the config, then writes each print
        /// area into one writer. PDF output gets one page per area plus channel-container pages as
        /// configured. Other formats get only the first area. A PDF page-count mismatch is logged,
        /// not thrown.
        /// </summary>
        public static string RenderHiResOutput(Model.Product product, RenderingConfig renderingConfig, int surfaceIndex = -1, int printAreaIndex = -1, int? containerIndex = null)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            // -1 selects all surfaces; any other value must be a valid index.
            if (surfaceIndex < -1 || surfaceIndex > product.Surfaces.Count - 1)
            {
                throw new ArgumentOutOfRangeException("surfaceIndex");
            }

            // A print area can be picked only inside a picked surface.
            if (surfaceIndex == -1 && printAreaIndex > -1)
            {
                throw new ArgumentException("printAreaIndex cannot be greater than -1 if surfaceIndex is -1.", "printAreaIndex");
            }

            if (surfaceIndex > -1)
            {
                if (printAreaIndex < -1 || printAreaIndex > product.Surfaces[surfaceIndex].PrintAreas.Count - 1)
                {
                    throw new ArgumentOutOfRangeException("printAreaIndex");
                }
            }

            // A null or -1 containerIndex renders whole print areas; a value of 0 or more targets
            // one channel container.
            if(containerIndex < -1)
            {
                throw new ArgumentOutOfRangeException("containerIndex");
            }

            _logger.InfoExt("Start generating hires output");

            var surface = surfaceIndex > -1 ? product.Surfaces[surfaceIndex] : null;
            var printArea = surface != null && printAreaIndex > -1 ? surface.PrintAreas[printAreaIndex] : null;

            // GrPro tend to render a hi-res with a single printarea, so we create an array for orderly multi printerea render.
            var printAreas = printArea != null
                ? new[] { printArea }
                : (surface != null ? surface.PrintAreas.ToArray() : product.Surfaces.SelectMany(s => s.PrintAreas).ToArray());

            _logger.InfoExt(string.Format("PrintAreas count = {0}", printAreas.Length));

            if (!printAreas.Any())
            {
                return null;
            }

            // The first area's settings decide the file format, dpi and color space for the whole
            // file.
            var hiResRendering = renderingConfig.GetHiResOutputRendering(printAreas.First().ParentSurface, printAreas.First());
            var outputPdf = hiResRendering.FileFormat == FileFormat.PDF;

            // Only PDF can take several pages, so other formats keep just the first print area.
            if (printAreas.Length > 1 && !outputPdf)
            {
                _logger.WarnExt("HiResOutputRendering.FileFormat does not support multipage rendering. The first PrintArea will be actually rendered.");
                printAreas = new[] { printAreas.First() };
            }

            var tempFilePath = VectorObjects.Common.GetTempFilePath(hiResRendering.FileFormat.Value);
            var tempFileName = Path.GetFileName(tempFilePath);
            _logger.DebugExt(string.Format("FilePath: {0}", tempFilePath));

            // perform product and config validation (and fix them if they are not zen)
            var configValidator = new RenderingConfigValidator(_logger);
            // The validator may adjust the config and product in place before rendering.
            configValidator.ValidateConfig(renderingConfig, product);

            ProductHandler.RemoveEmptyInterpolationPlaceholders(product);
            if (hiResRendering.InStringPlaceholderHintsEnabled == false)
            {
                ProductHandler.RemoveInStringPlaceholderHints(product);
            }

            try
            {
                _logger.InfoExt(string.Format("[{0}] Start hires rendering", tempFileName));
                // A device color profile is resolved only when the global switch is on and a color
                // space is configured; otherwise it stays null.
                var colorProfile = VectorObjects.Configuration.Instance.PdfRenderDeviceProfileEnabled && hiResRendering.ColorSpace.HasValue ? ColorManagement.GetProfile(Injector.Instance.Resolve<ColorManagement>(), hiResRendering.ColorSpace.Value) : null;

                using (var writer = CreateImageWriter(tempFilePath, hiResRendering.Compression, hiResRendering.JpegCompressionQuality, hiResRendering.PdfMetadata, colorProfile))
                {
                    foreach (var p in printAreas)
                    {
                        var index = Array.IndexOf(printAreas, p);
                        _logger.DebugExt(string.Format("[{0}] Start rendering printarea index: {1}", tempFileName, index));

                        var channelContainers = p.Containers.Where(c => c.RenderingType != RenderingType.Regular).ToArray();
                        var pRendering = renderingConfig.GetHiResOutputRendering(p);
                        var rwtp = new WorkspaceTransformParams
                        {
                            FlipMode = pRendering.FlipMode ?? FlipType.None,
                            RotateMode = pRendering.RotateMode ?? RotationType.None,
                        };

                        var clipPaths = new List<Tuple<string, RectangleF>>();
                        if (outputPdf)
                        {
                            // Clip rectangles are built in print-area coordinates, with the origin
                            // at zero.
                            var areaRectangle = new RectangleF(PointF.Empty, p.Bounds.Size);
                            foreach (var safetyLine in p.SafetyLines)
                            {
                                if (safetyLine.PdfBox.HasValue)
                                {
                                    // Each safety line with a PDF box contributes a named clip
                                    // rectangle, keyed by that box's name.
                                    clipPaths.Add(new Tuple<string, RectangleF>(safetyLine.PdfBox.ToString(), safetyLine.GetRectangle(areaRectangle)));
                                }
                            }
                        }

                        // The full print area page is rendered unless a specific container index
                        // is requested.
                        if (!containerIndex.HasValue || containerIndex == -1)// or render only specific container
                        {
                            using (var printAreaCanvas = CreateCanvas(p, hiResRendering.Dpi.Value, hiResRendering.ColorSpace.Value))
                            {
                                printAreaCanvas?.RenderWorkspace(writer, hiResRendering.Dpi.Value, hiResRendering.ColorSpace.Value, hiResRendering.BackgroundColor, false, transformParams: rwtp, clipPaths: outputPdf ? clipPaths.ToArray() : null);
                            }
                        }

                        _logger.DebugExt(string.Format("[{0}] Finish rendering printarea index: {1}", tempFileName, index));

                        // Channel containers go to separate files when the config flag is true and
                        // no specific container was requested, so they are skipped here.
                        var separatedChannels = renderingConfig.HiResOutputChannelContainersToSeparateFiles.HasValue && renderingConfig.HiResOutputChannelContainersToSeparateFiles.Value && (containerIndex == -1 || !containerIndex.HasValue);
                        // Defaults to true when the config leaves it unset.
                        var renderEmptyPage = renderingConfig.HiResOutputChannelContainersRenderEmptyPage ?? true;

                        // Channel pages are skipped in three cases: for -1 with non-PDF output,
                        // when there are no channels and no empty page is wanted, and for
                        // separated channels. For example, with a null index, PDF output and two
                        // channels, both channels follow the main page.
                        if (!((containerIndex == -1 && !outputPdf) || (!channelContainers.Any() && !renderEmptyPage) || separatedChannels))
                        {
                            if (containerIndex.HasValue)
                            {
                                // An index past the last channel either skips this print area or
                                // yields one empty spot-colour page parented to it.
                                if (containerIndex >= channelContainers.Length)
                                {
                                    if (!renderEmptyPage)
                                        continue;
                                    channelContainers = new PrintAreaContainer[] { new SpotColorContainer { ParentComponent = p } };
                                }
                                else if (containerIndex != -1 && channelContainers.ElementAtOrDefault(containerIndex.Value) != null)
                                    channelContainers = new PrintAreaContainer[] { channelContainers[containerIndex.Value] };
                            }

                            foreach (var channelContainer in channelContainers)
                            {
                                // isPreview is false, so channel pages use the texture renderer
                                // without a preview bitmap.
                                using (var canvas = CreateCanvas(channelContainer, hiResRendering.Dpi.Value, hiResRendering.ColorSpace.Value, false))
                                {
                                    canvas.RenderWorkspace(writer, hiResRendering.Dpi.Value, hiResRendering.ColorSpace.Value, hiResRendering.BackgroundColor, false, transformParams: rwtp);
                                }
                            }
                        }
                    }
                }

                _logger.InfoExt(string.Format("[{0}] Finish hires rendering", tempFileName));

                if (outputPdf)
                {
                    using (var reader = new PdfReader(tempFilePath))
                    {
                        // Frames may be null, in which case the count is null and always differs
                        // from the print area count.
                        var pagesCount = reader.Frames?.Count;
                        var printAreasCount = printAreas.Length;
                        if (pagesCount != printAreasCount)
                        {
                            _logger.WarnExt(string.Format("[{0}] Pdf pages count {1} != printareas count {2}", tempFileName, reader.Frames?.Count, printAreas.Length));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Removes the partial output and logs before rethrowing.
                Utils.TryDeleteFile(tempFilePath);
                VectorObjects.Configuration.Logger.Error("Unable render hi-res", ex);
                throw;
            }

            return tempFilePath;
        }

        /// <summary>
        /// Strips the product down for speed and for visible-only content, then renders a PNG proof
        /// with a fresh config at the requested size. The product passed in is changed permanently.
        /// </summary>
        public static string RenderThumbnail(Product product, RenderingConfig renderingConfig, int surfaceIndex, Size size)
        {
            if (product == null)
            {
                throw new ArgumentNullException("product");
            }

            if (surfaceIndex < 0 || surfaceIndex > product.Surfaces.Count - 1)
            {
                throw new ArgumentOutOfRangeException("surfaceIndex");
            }

            // Zero is rejected as well as negative values.
            if (size.Width <= 0 || size.Height <= 0)
            {
                throw new ArgumentException("Size cannot be negative.", "size");
            }

            var surface = product.Surfaces[surfaceIndex];
            surface.PreviewMockups.Clear(); // reduce time for thumbnail generation
            foreach (var item in surface.AllItems.OfType<Item>())
            {
                // Items hidden from display are also excluded from the render, so the thumbnail
                // matches what is visible.
                item.VisualizationPermissions.NoPrint = item.VisualizationPermissions.NoShow; // Thumbnail of a template should contain only visible items
            }

            if (product.WatermarkConfig?.Visibility != null)
            {
                product.WatermarkConfig.Visibility.Proof = false; // proof contains watermarks by-default so we skip them for any thumbnails
            }

            return RenderProofImage(
                product,
                new RenderingConfig
                {
                    DefaultProofRendering = new RenderingConfig.ProofImageRendering()
                    {
                        CropSafetyLineName = "",
                        FileFormat = ThumbnailFileFormat,
                        FlipMode = FlipType.None,
                        MockupEnabled = !IsEmptyMockup(product.Surfaces[surfaceIndex].Mockup),
                        SafetyLinesEnabled = false,
                        ShowStubContent = false,
                        SpineAndFoldingLinesEnabled = true
                    }
                },
                surfaceIndex,
                0,
                size,
                ResizeMode.MinSizeMaintainingAspectRatio,
                true
            );
        }

        private static ICanvas CreateCanvas(Surface surface, float? dpi = null, PrintAreaContainer renderedContainer = null)
        {
            // Falls back to the default hi-res dpi when none is given.
            dpi = dpi ?? RenderingConfig.HiResOutputRendering.GetDefault().Dpi;
            if (surface == null)
            {
                return null;
            }

            // A specific rendered container switches the canvas to preview rendering with that
            // container's texture or colour.
            var result = new CanvasSlim(Injector.Instance.Resolve<ColorManagement>(),
                GetRenderer(renderedContainer, renderedContainer != null))
            {
                PrintColorManagementEnabled = true,
                TargetDpi = dpi
            };

            // The surface is wrapped in a temporary product only for conversion; the restorer
            // scope surrounds the conversion.
            using (new SurfaceParentRestorer(surface))
            {
                var product = new Model.Product();
                product.Surfaces.Add(surface);

                ProductConverter.Convert(product, result);
            }

            return result;
        }

        /// <summary>
        /// Wraps one container in a temporary print area with the original bounds. Non-preview
        /// requests go to the print-area canvas; preview requests go to a surface sized like the
        /// parent surface.
        /// </summary>
        private static ICanvas CreateCanvas(PrintAreaContainer container, float dpi, ColorSpace? targetColorSpace, bool isPreview = false)
        {
            var parent = container.ParentComponent;
            var printArea = parent as PrintArea;
            var components = new VectorObjects.Collection<PrintAreaContainer> { container };
            // If the parent is not a PrintArea, bounds are passed as null.
            var printAreaCopy = new PrintArea(printArea?.Bounds, components);

            try
            {
                if (!isPreview)
                {
                    return CreateCanvas(printAreaCopy, dpi, targetColorSpace, renderedContainer: container);
                }

                var surfaceCopy = new Surface {PrintAreas = {printAreaCopy}};
                // Uses the parent surface's size when there is one, otherwise the copy's own
                // bounds.
                surfaceCopy.Width = printArea?.ParentSurface.Width ?? printAreaCopy.Bounds.Width;
                surfaceCopy.Height = printArea?.ParentSurface.Height ?? printAreaCopy.Bounds.Height;
                return CreateCanvas(surfaceCopy, dpi, renderedContainer: container);
            }
            finally
            {
                // The copy took the container over; give it back to its print area.
                container.ParentComponent = parent;
            }
        }

        /// <summary>
        /// Converts one print area to a canvas, leaving out channel containers unless a specific
        /// container is being rendered. It then shifts every object by the print area's offset, so
        /// the area's top-left becomes the canvas origin, and sizes the workspace to the area.
        /// </summary>
        private static ICanvas CreateCanvas(PrintArea printArea, float dpi, ColorSpace? targetColorSpace, bool safetyLinesEnabled = false, PrintAreaContainer renderedContainer = null, bool isPreview = false)
        {
            if (printArea == null)
            {
                return null;
            }

            var result = new CanvasSlim(Injector.Instance.Resolve<ColorManagement>(),
                GetRenderer(renderedContainer, isPreview))
            {
                PrintColorManagementEnabled = true,
                TargetDpi = dpi
            };

            var allContainers = printArea.Containers.ToArray();
            // For a normal render, channel containers are pulled out temporarily so they do not
            // enter the main canvas.
            if (renderedContainer == null)
            {
                foreach (var container in printArea.Containers.Where(c => c.RenderingType != RenderingType.Regular).ToArray())
                {
                    printArea.Containers.Remove(container);
                }
            }

            using (new PrintAreaParentRestorer(printArea))
            {
                var product = new Model.Product();
                product.Surfaces.Add(new Surface {PrintAreas = {printArea}});
                ProductConverter.Convert(product, result);
            }

            // Fix somewhat ugly position fix.

            var layers = printArea.Containers.Select(c => c.CorrespondingMetaContainer).Select(m => m.CorrespondingLayer).ToArray();

            // Puts back the original container list, order included.
            if (renderedContainer == null)
            {
                printArea.Containers.Clear();
                printArea.Containers.AddRange(allContainers);
            }

            result.WorkspaceWidth = printArea.Bounds.Width;
            result.WorkspaceHeight = printArea.Bounds.Height;

            var fixPosition = new Action<Aurigma.GraphicsMill.AjaxControls.VectorObjects.VObject>(vo =>
            {
                // For example, a print area at (50,20) moves an object at (60,30) to (10,10).
                vo.Transform.Translate(-printArea.Bounds.X, -printArea.Bounds.Y);

                var wt = vo as Aurigma.GraphicsMill.AjaxControls.VectorObjects.IWrappedTextVObject;
                if (wt != null)
                {
                    // Wrapping rectangles are separate geometry and need the same shift.
                    foreach (var rect in wt.WrappingRectangles)
                    {
                        rect.Translate(-printArea.Bounds.X, -printArea.Bounds.Y);
                    }
                }
            });

            foreach (var vo in layers.SelectMany(l => l.VObjects))
            {
                fixPosition(vo);

                var phVObject = vo as Aurigma.GraphicsMill.AjaxControls.VectorObjects.PlaceholderVObject;

                if (phVObject != null)
                {
                    // Placeholder content and frames are shifted with the same offset.
                    phVObject.UpdateContentAndFrames(fixPosition);
                }

                if (VectorObjects.Configuration.Instance.PdfRenderDeviceProfileEnabled && targetColorSpace.HasValue)
                {
                    // Colors are converted to the target space, and the embedded profile is then
                    // cleared.
                    vo.ConvertColorProfile(Injector.Instance.Resolve<ColorManagement>(), targetColorSpace.Value);
                    vo.ClearColorProfile();
                }
            }

            // Fix somewhat ugly position fix (for SafetyLines @ CropMarks).

            var safetyLinesLayer = safetyLinesEnabled ? result.Layers.FirstOrDefault(l => l != null && l.UniqueId == printArea.CorrespondingMetaPrintArea.SafetyLinesLayerId) : null;

            if (safetyLinesLayer != null)
            {
                foreach (var vo in safetyLinesLayer.VObjects)
                    fixPosition(vo);
            }

            var cropMarksLayer = result.Layers.FirstOrDefault(x => x != null && x.UniqueId == printArea.CorrespondingMetaPrintArea.CropMarksLayerId);

            if (cropMarksLayer != null)
            {
                foreach (var vo in cropMarksLayer.VObjects)
                    fixPosition(vo);
            }

            return result;
        }

        /// <summary>
        /// Creates a writer from the file extension, or a PDF writer with an output intent when
        /// device profiles are enabled. It then applies compression, quality and metadata per
        /// writer type, and disposes the writer if configuration throws.
        /// </summary>
        private static ImageWriter CreateImageWriter(string filePath, CompressionType? compression = null, int? jpegQuality = null, RenderingConfig.PdfMeta pdfMetadata = null, ColorProfile hiResColorProfile = null)
        {
            ImageWriter result = null;
            if (VectorObjects.Configuration.Instance.PdfRenderDeviceProfileEnabled && filePath != null && filePath.ToLower().EndsWith(".pdf"))
            {
                result = new PdfWriter(filePath, new OutputIntent() {Profile = hiResColorProfile});
            }
            else
            {
                result = ImageWriter.Create(filePath);
            }

            try
            {
                if (result is PdfWriter)
                {
                    var writer = result as PdfWriter;
                    if (compression != null)
                    {
                        writer.Compression = compression.Value;
                    }

                    if (jpegQuality != null)
                    {
                        writer.Quality = jpegQuality.Value;
                    }

                    if (pdfMetadata != null)
                    {
                        // Metadata fields that are null keep the writer's existing values.
                        writer.Author = pdfMetadata.Author ?? writer.Author;
                        writer.Creator = pdfMetadata.Creator ?? writer.Creator;
                        writer.Keywords = pdfMetadata.Keywords ?? writer.Keywords;
                        writer.Subject = pdfMetadata.Subject ?? writer.Subject;
                        writer.Title = pdfMetadata.Title ?? writer.Title;
                    }
                }
                else if (result is TiffWriter)
                {
                    var writer = result as TiffWriter;

                    if (compression != null)
                    {
                        writer.Compression = compression.Value;
                    }

                    if (jpegQuality != null)
                    {
                        writer.Quality = jpegQuality.Value;
                    }
                }
                else if (result is JpegWriter)
                {
                    var writer = result as JpegWriter;

                    // JPEG defaults to quality 95 and is written progressive, without chroma
                    // subsampling.
                    writer.Quality = jpegQuality ?? 95;
                    writer.IsProgressive = true;
                    writer.UseSubsampling = false;
                }
            }
            catch (Exception)
            {
                result?.Dispose();
                throw;
            }

            return result;
        }

        private static Color GetProofImageBackgroundColor(FileFormat format)
        {
            //for jpeg transparent component should be replaced with some other color
            return (format == FileFormat.Jpg) ? RgbColor.White : RgbColor.Transparent;
        }

        private static Func<IRenderer> GetRenderer(PrintAreaContainer renderedContainer = null, bool isPreview = false)
        {
            var renderedContainerType = renderedContainer?.GetType();
            // A null or plain PrintAreaContainer gets the standard renderer; any subclass gets the
            // texture renderer. The preview bitmap is supplied only when isPreview is true.
            return renderedContainerType == null || renderedContainerType == typeof(PrintAreaContainer)
                ? new Func<IRenderer>(() => new VectorObjects.Renderer())
                : new Func<IRenderer>(() => isPreview ?
                    new VectorObjects.TextureContainerRenderer(GetTextureRendererBitmapFunc(renderedContainer)) :
                    new VectorObjects.TextureContainerRenderer(null));
        }

        /// <summary>
        /// Returns a factory rather than a bitmap, so nothing is loaded until the renderer asks for
        /// it. Containers that are neither texture nor spot-colour throw at once.
        /// </summary>
        private static Func<Bitmap> GetTextureRendererBitmapFunc(PrintAreaContainer container)
        {
            if (container == null)
            {
                throw new ArgumentNullException("container");
            }

            if (!(container is TextureContainer) && !(container is SpotColorContainer))
            {
                throw new ArgumentException(String.Format("Container with type {0} not supported. Container id: {1}.",
                                                          container.GetType(), container.Id));
            }

            return () =>
            {
                if (container is TextureContainer)
                {
                    var imageItemSource = ((TextureContainer)container).PreviewTextureSource;
                    // Texture sources are read either straight from a file or from the file cache
                    // by storage id.
                    if (imageItemSource.Type == ImageItem.ImageSource.SourceType.File)
                    {
                        return new Bitmap(imageItemSource.FileSource.FullName);
                    }
                    else
                    {
                        using (var imageItemStream = VectorObjects.Configuration.FileCache.GetReadStream(imageItemSource.StorageId))
                        {
                            return new Bitmap(imageItemStream);
                        }
                    }
                }

                // A spot-colour preview is a 10x10 tile at 72 dpi filled with the container's
                // preview colour.
                var previewColorBitmap = new Bitmap(10, 10, PixelFormat.Format24bppRgb)
                {
                    DpiX = ProofImageDpi,
                    DpiY = ProofImageDpi,
                };

                using (var g = previewColorBitmap.GetAdvancedGraphics())
                {
                    g.FillRectangle(new AdvancedDrawing.SolidBrush(((SpotColorContainer)container).PreviewColor), new RectangleF(0, 0, previewColorBitmap.Width, previewColorBitmap.Height));
                }

                return previewColorBitmap;
            };
        }
    }
}
