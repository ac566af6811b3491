/*
 * Converts design and mockup files (PSD, IDML, SVG or other raster images) into a Product model
 * made of surfaces, print areas and mockup containers. A list of surface templates is converted in
 * parallel tasks, one per template, and each task builds a Surface. A template with a size gets a
 * blank surface; otherwise the surface takes the largest size found among its mockups and its
 * design. A multipage template at the head of the list goes to the IDML parser, which fills the
 * whole product instead. Every path then applies folding lines and spines from the templates, and
 * can split the background into folded panels. Design parsing ends by working out text wrapping
 * rectangles from the items that come before each text item in a fixed visiting order. The PSD
 * parser, IDML parser and font substitution service are held in fields and shared by all calls,
 * including the parallel tasks.
 */
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AdvancedDrawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Codecs.Idml;
using Aurigma.GraphicsMill.Codecs.Psd;
using CustomersCanvas.Core.Convert.Idml;
using CustomersCanvas.Core.Convert.Psd;
using CustomersCanvas.Core.ExtensionMethods;
using CustomersCanvas.Core.FontSubstitutionService;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Bitmap = Aurigma.GraphicsMill.Bitmap;
using Path = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;
using PsdParser = CustomersCanvas.Core.Convert.Psd.PsdParser;
using PointF = System.Drawing.PointF;
using Point = System.Drawing.Point;

namespace CustomersCanvas.Core.Convert
{
    public class TemplateConverter
    {
        /// <summary>
        /// Both parsers are built once in the constructor from the same configuration and reused by
        /// every conversion, so the concurrent surface tasks call into the same parser instances.
        /// </summary>
        private readonly PsdParser _psdParser;
        private readonly IdmlParser _idmlParser;
        /// <summary>
        /// Used only while computing wrapping rectangles, to measure text items whose fonts are not
        /// all available.
        /// </summary>
        private readonly IFontSubstitutionService _fontSubstitution;
        /// <summary>
        /// Supplies the font substitution switch and fallback font name for IDML readers; the same
        /// object is also handed to both parsers.
        /// </summary>
        private readonly ICcConfiguration _configuration;

        public TemplateConverter(IFontSubstitutionService fontSubstitution, ICcConfiguration configuration)
        {
            _fontSubstitution = fontSubstitution;
            _configuration = configuration;
            _psdParser = new PsdParser(_configuration);
            _idmlParser = new IdmlParser(_configuration);
        }

        /// <summary>
        /// A null file name is dropped by the overload below, so it gives a product with no
        /// surfaces.
        /// </summary>
        public Product Convert(string designFileName)
        {
            return Convert(new [] {designFileName});
        }

        public Product Convert(IEnumerable<string> designFileNames)
        {
            // Each non-null name becomes a SurfaceTemplate with only DesignFilename set, so the
            // surface size comes from the design; the collected design image names are discarded
            // by taking Item1.
            IEnumerable<SurfaceTemplate> surfaceTemplates =
                designFileNames?
                    .Where(p => p != null).Select(t => new SurfaceTemplate { DesignFilename = t });
            return Convert(surfaceTemplates).Item1;
        }

        /// <summary>
        /// Item2 holds the image file names reported by the surface conversions. Only the first
        /// template decides the mode: if it is a MultipageTemplate the whole product comes from it,
        /// and the list is still used afterwards for folding lines and spines.
        /// </summary>
        public Tuple<Product, List<string>> Convert(IEnumerable<BaseTemplate> productTemplates)
        {
            var designImages = new List<string>();
            Product product;
            // Materialized once, because the sequence from the overload above is a lazy Select
            // that would build new SurfaceTemplate objects on every enumeration; FirstOrDefault,
            // OfType and the index lookups in ApplyBaseTemplateParameters must all see the same
            // instances.
            var templates = productTemplates as IList<BaseTemplate> ?? productTemplates.ToList();
            if (templates.FirstOrDefault() is MultipageTemplate multipageTemplate)
            {
                product = Convert(multipageTemplate);
            }
            else
            {
                product = new Product();
                // Templates that are not SurfaceTemplate are left out of the surface conversion.
                var surfaces = templates.OfType<SurfaceTemplate>().ToList();
                var tasks = new List<Task>();
                // Results go into slots indexed by template position, so surface order follows
                // input order whatever order the tasks finish in.
                var products = new Surface[surfaces.Count];
                for (var i = 0; i < templates.Count; i++)
                {
                    // A copy of the loop variable is needed because the lambda runs later;
                    // capturing i directly would see whatever value the shared loop variable holds
                    // by then.
                    var index = i;
                    var surfaceParams = surfaces[i];
                    tasks.Add(Task.Factory.StartNew(
                        () =>
                        {
                            var res = Convert(surfaceParams);
                            var surface = res.Item1;
                            var images = res.Item2;
                            lock (products)
                            {
                                products[index] = surface;
                            }

                            if (images != null)
                            {
                                // List<T> is not safe for concurrent writes, so AddRange is
                                // serialized; the order of the names depends on task completion
                                // order, and the same name can come from several surfaces.
                                lock (designImages)
                                {
                                    designImages.AddRange(images);
                                }
                            }
                        }));
                }
                // Blocks until every surface is converted; an exception thrown in a task surfaces
                // here wrapped in an AggregateException.
                Task.WaitAll(tasks.ToArray());
                product.Surfaces.AddRange(products);
            }

            // Runs for both the multipage and the per-surface branch.
            ApplyBaseTemplateParameters(product, templates);

            return new Tuple<Product, List<string>>(product, designImages);
        }

        /// <summary>
        /// Pairs surface i with template i and falls back to the first template when there are
        /// fewer templates than surfaces. For example, one multipage template that yields four
        /// surfaces gives all four surfaces that template's folding lines, spines and background
        /// folding mode.
        /// </summary>
        private static void ApplyBaseTemplateParameters(Product product, IList<BaseTemplate> templates)
        {
            for (var i = 0; i < product.Surfaces.Count; i++)
            {
                var template = templates.ElementAtOrDefault(i) ?? templates.FirstOrDefault();
                if (template != null)
                {
                    var surface = product.Surfaces[i];
                    // A fresh container per surface; it is attached only if it received items, so
                    // surfaces without folding lines or spines get no empty container.
                    var spineAndFoldingContainer = new MockupContainer
                    {
                        Name = Utils.SpineAndFoldingContainerName
                    };
                    if (template.FoldingLines != null)
                    {
                        foreach (var foldingLine in template.FoldingLines)
                        {
                            // Folding lines and spines are positioned from the surface size, so
                            // they scale with each surface.
                            spineAndFoldingContainer.Items.Add(foldingLine.CreateItem(surface.Size));
                        }
                    }
                    if (template.Spines != null)
                    {
                        foreach (var spine in template.Spines)
                        {
                            spineAndFoldingContainer.Items.AddRange(spine.CreateItems(surface.Size));
                        }
                    }
                    if (spineAndFoldingContainer.Items.Any())
                    {
                        surface.Mockup.UpContainers.Add(spineAndFoldingContainer);
                    }

                    // At least one folding line is required because ApplyBgFoldingMode reads the
                    // first line to choose between vertical and horizontal panels.
                    if (template.BgFoldingMode?.Enabled == true && template.FoldingLines?.Any() == true)
                    {
                        ApplyBgFoldingMode(surface, template.FoldingLines, template.BgFoldingMode);
                    }
                }
            }
        }

        /// <summary>
        /// Parses mockup file and adds it to designs container.
        /// </summary>
        /// <param name="filename">Absolute path to mockup file to parse.</param>
        /// <param name="container">Mockup container.</param>
        /// <returns>mockup size</returns>
        protected virtual SizeF? ParseMockup(string filename, Collection<MockupContainer> container)
        {
            // A null file name or a null parse result leaves the collection untouched and returns
            // null, which MaxSizeF treats as no size.
            var mockupContainer = filename != null ? ParseMockup(filename) : null;
            if (mockupContainer == null) return null;
            container.Add(mockupContainer);
            return mockupContainer.Size;
        }

        protected void ParsePreviewMockups(SurfaceTemplate template, Surface surface)
        {
            // One preview mockup is created per index up to the longer of the two file lists. For
            // example, two down files and three up files give three preview mockups, and the third
            // one has only an up container. Names are matched by index and are null when the names
            // list is shorter.
            var maxLength = template.PreviewMockupsFileNamesDown?.Count ?? 0;
            maxLength = Math.Max(maxLength, template.PreviewMockupsFileNamesUp?.Count ?? 0);

            for (int i = 0; i < maxLength; ++i)
            {
                surface.PreviewMockups.Add(new SurfaceMockup
                {
                    Name = template.PreviewMockupsNames.ElementAtOrDefault(i)
                });
            }

            for (int i = 0; i < template.PreviewMockupsFileNamesDown.Count; ++i)
            {
                // A null entry leaves that preview mockup's down collection empty but keeps the
                // index alignment with the names and the up list.
                if (template.PreviewMockupsFileNamesDown[i] != null)
                {
                    ParseMockup(template.PreviewMockupsFileNamesDown[i], surface.PreviewMockups[i].DownContainers);
                    // Last() is taken as the container ParseMockup just added; it is flagged
                    // NoShow.
                    surface.PreviewMockups[i].DownContainers.Last().NoShow = true;
                }
            }

            for (int i = 0; i < template.PreviewMockupsFileNamesUp.Count; ++i)
            {
                if (template.PreviewMockupsFileNamesUp[i] != null)
                {
                    // Same as the down list: the up container just added is flagged NoShow, and
                    // null entries leave the slot empty.
                    ParseMockup(template.PreviewMockupsFileNamesUp[i], surface.PreviewMockups[i].UpContainers);
                    surface.PreviewMockups[i].UpContainers.Last().NoShow = true;
                }
            }
        }

        /// <summary>
        /// Parses design file into the print area.
        /// </summary>
        /// <param name="designFileName">Absolute path to design file to parse.</param>
        /// <param name="printArea">Print area to fill with containers having parsed items.</param>
        /// <param name="template">Surface template the design belongs to.</param>
        /// <param name="designImages">Receives the images used by the design.</param>
        /// <returns>An object with size of the design.</returns>
        protected virtual SizeF? ParseDesign(string designFileName, PrintArea printArea, SurfaceTemplate template, ref List<string> designImages)
        {
            // The JSON config is optional; when the file is absent the parsers receive a null
            // config.
            TemplateConfig templateConfig = null;
            if (File.Exists(template.ConfigFileName))
            {
                templateConfig = JsonConvert.DeserializeObject<TemplateConfig>(File.ReadAllText(template.ConfigFileName));
            }

            try
            {
                // The design size in points sets the print area bounds, offset by the template
                // location. Default containers are added before filling so the parsers have
                // containers to fill.
                var size = GetTemplateSize(designFileName);
                var point = template.Location ?? PointF.Empty;
                printArea.Bounds = new RectangleF(point.X, point.Y, size.Width, size.Height);
                printArea.Containers.AddRange(ParserHelper.GetDefaultPrintAreaContainers());
                // Only the PSD branch returns image names; IDML and plain images give null, which
                // becomes an empty list here.
                designImages = FillPrintAreaContainers(designFileName, printArea, templateConfig) ?? new List<string>();

                //allow to customize some containers
                if (template.Containers.Any())
                {
                    // A template container whose name matches a default container replaces it at
                    // the same index, so the container order is kept, and it takes over the parsed
                    // items after any items it already had. Containers with a new name are
                    // appended at the end.
                    foreach (var channelContainer in template.Containers)
                    {
                        var existingContainer = printArea.Containers.FirstOrDefault(c => c.Name == channelContainer.Name);
                        if (existingContainer != null)
                        {
                            var index = printArea.Containers.IndexOf(existingContainer);
                            var items = existingContainer.Items;
                            printArea.Containers.RemoveAt(index);
                            channelContainer.Items.AddRange(items);
                            printArea.Containers.Insert(index, channelContainer);
                        }
                        else
                        {
                            printArea.Containers.Add(channelContainer);
                        }

                        // A texture's preview file name is recorded once, even if several
                        // containers use it.
                        if (channelContainer is TextureContainer texture)
                        {
                            if (!designImages.Contains(texture.PreviewTextureSource.FileSource.Name))
                                designImages.Add(texture.PreviewTextureSource.FileSource.Name);
                        }
                    }
                }

                // Runs after the customization above, so a background container supplied by the
                // template is normalized too.
                NormalizeBgContainer(size, printArea.BgContainer);
                return size;
            }
            catch (TemplateParseException e)
            {
                e.DesignName = System.IO.Path.GetFileName(designFileName);
                throw;
            }
            catch (MediaUnsupportedException e)
            {
                throw new TemplateParseException(e.Message, System.IO.Path.GetFileName(designFileName));
            }
        }

        /// <summary>
        /// Wraps each background item in a PlaceholderItem. Content items get a path covering the
        /// whole print area, shape items are turned into image items that keep the shape's fill and
        /// path, and any other item is kept as it is.
        /// </summary>
        private static void NormalizeBgContainer(SizeF printAreaSize, PrintAreaContainer bgContainer)
        {
            if (bgContainer == null)
            {
                return;
            }

            // Permissions are cloned so the placeholder and its content never share permission
            // objects. FrontendPermissions are copied only when the source has them, so the
            // placeholder otherwise keeps its own default.
            Action<PlaceholderItem, ContentItem> copyPermissions = (dst, src) =>
            {
                dst.ItemPermissions = src.ItemPermissions.Clone();

                if (src.FrontendPermissions != null)
                {
                    dst.FrontendPermissions = src.FrontendPermissions.Clone();
                }

                dst.ManipulationPermissions = (ManipulationPermissions)src.ManipulationPermissions.Clone();
                dst.ShapePermissions = src.ShapePermissions.Clone();
                dst.VisualizationPermissions = src.VisualizationPermissions.Clone();

                dst.ShapePermissions = src.ShapePermissions.Clone();
                if (src is ImageItem srcImageItem)
                {
                    dst.ContentPermissions.ImagePermissions = srcImageItem.ImagePermissions.Clone();
                }
            };

            // ToList runs the whole projection before Clear below; a lazy sequence would read the
            // collection after it had been emptied.
            var newItems = bgContainer.Items
                .Select(item =>
                {
                    var normalized = NormalizeBgItem(item, printAreaSize);
                    var content = normalized.Item1;
                    var contentPath = normalized.Item2;
                    if (content != null)
                    {
                        var placeholder = new PlaceholderItem
                        {
                            Name = content.Name,
                            SourcePath = contentPath,
                            Content = content,
                            ThemeBinding = content.ThemeBinding
                        };
                        // An image with no stored source, such as one made from a shape, passes
                        // its fill color to the placeholder so the area is still painted.
                        if (content is ImageItem innerImageItem && innerImageItem.Source.StorageId == null)
                        {
                            placeholder.FillColor = innerImageItem.FillColor;
                        }
                        copyPermissions(placeholder, content);
                        item = placeholder;
                    }
                    return item;
                }).ToList();

            bgContainer.Items.Clear();
            bgContainer.Items.AddRange(newItems);
        }

        /// <summary>
        /// Item1 is the content to place in a placeholder and Item2 is the placeholder path; (null,
        /// null) means the item is left unwrapped. The full-area path is in print area coordinates,
        /// so a 300×200 print area gives the rectangle 0,0,300,200.
        /// </summary>
        private static Tuple<ContentItem, Path> NormalizeBgItem(BaseItem item, SizeF printAreaSize)
        {
            if (item is ContentItem contentItem)
            {
                var fullAreaPath = Utils.CreateRectanglePath(new RectangleF(new Point(0, 0), printAreaSize));
                return Tuple.Create<ContentItem, Path>(contentItem, fullAreaPath);
            }

            if (item is ShapeItem shapeItem)
            {
                return Tuple.Create<ContentItem, Path>(new ImageItem
                {
                    FillColor = shapeItem.FillColor,
                    SourcePath = shapeItem.SourcePath,
                    Name = shapeItem.Name
                }, shapeItem.SourcePath);
            }

            return Tuple.Create<ContentItem, Path>(null, null);
        }

        /// <summary>
        /// Takes the maximum of each dimension separately and treats a missing size as 0×0; it
        /// returns null only when both are missing. For example, (100,50) and (80,120) give
        /// (100,120), and (100,50) with null gives (100,50).
        /// </summary>
        private static SizeF? MaxSizeF(SizeF? lhs, SizeF? rhs)
        {
            if (!lhs.HasValue && !rhs.HasValue)
                return null;

            if (!lhs.HasValue)
                lhs = SizeF.Empty;
            if (!rhs.HasValue)
                rhs = SizeF.Empty;

            var width = Math.Max(lhs.Value.Width, rhs.Value.Width);
            var height = Math.Max(lhs.Value.Height, rhs.Value.Height);
            return new SizeF(width, height);
        }

        /// <summary>
        /// Builds every surface of the product from one IDML file. The optional JSON config is read
        /// first, and the reader is disposed once the parser has filled the product.
        /// </summary>
        public Product Convert(MultipageTemplate multipageTemplate)
        {
            var product = new Product();
            TemplateConfig templateConfig = null;
            if (File.Exists(multipageTemplate.ConfigFileName))
            {
                templateConfig =
                    JsonConvert.DeserializeObject<TemplateConfig>(File.ReadAllText(multipageTemplate.ConfigFileName));
            }

            using (var reader = CreateIdmlReader(multipageTemplate.Filename))
            {
                _idmlParser.FillProduct(reader, product, multipageTemplate, templateConfig);
            }
            return product;
        }

        /// <summary>
        /// A template with a non-empty Size gets a blank surface of that size: default containers
        /// plus the template's containers, and a print area equal to Area or to the full surface.
        /// Otherwise mockups and the design are parsed, and the surface takes the largest of their
        /// sizes.
        /// </summary>
        private Tuple<Surface, List<string>> Convert(SurfaceTemplate template)
        {
            Surface surface;
            List<string> designImages = null;

            var printAreaRectangle = template.Area ?? RectangleF.Empty;
            var size = template.Size ?? SizeF.Empty;

            // SizeF.IsEmpty is true only when both width and height are zero.
            if (!size.IsEmpty)
            {
                var containers = ParserHelper.GetDefaultPrintAreaContainers();
                if (template.Containers != null)
                {
                    containers.AddRange(template.Containers);
                }

                surface = new Surface(size.Width, size.Height)
                {
                    Name = template.Name,
                    PrintAreas =
                    {
                        new PrintArea(!printAreaRectangle.IsEmpty ? printAreaRectangle : new RectangleF(0, 0, size.Width, size.Height), containers)
                        {
                            Name = template.PrintAreaName
                        }
                    }
                };
            }
            else
            {
                var designFileName = template.DesignFilename;
                SizeF? maxSize = null;
                var mockup = new SurfaceMockup
                {
                    Name = template.MockupName
                };

                if (template.MockupFileNameUp != null)
                {
                    var mockupSize = ParseMockup(template.MockupFileNameUp, mockup.UpContainers);
                    maxSize = MaxSizeF(maxSize, mockupSize);
                }

                if (template.MockupFileNameDown != null)
                {
                    var mockupSize = ParseMockup(template.MockupFileNameDown, mockup.DownContainers);
                    maxSize = MaxSizeF(maxSize, mockupSize);
                }

                // The bounds start as the template Area, which may be empty; ParseDesign replaces
                // them with the design size at the template location.
                var printArea = new PrintArea(printAreaRectangle)
                {
                    Name = template.PrintAreaName
                };

                if (designFileName != null)
                {
                    var designSize = ParseDesign(designFileName, printArea, template, ref designImages);
                    maxSize = MaxSizeF(maxSize, designSize);

                    // An IDML design with no down mockup supplies its own background mockup, read
                    // from the same file.
                    if (!mockup.DownContainers.Any() && File.Exists(designFileName) && ImageReader.RecognizeFormat(designFileName) == FileFormat.Idml)
                    {
                        ParseBackgroundMockup(designFileName, mockup.DownContainers);
                    }
                } 
                else if (printArea.Bounds.IsEmpty && maxSize.HasValue)
                {
                    printArea.Bounds = new RectangleF(0f, 0f, maxSize.Value.Width, maxSize.Value.Height);
                }

                var firstMockupFileName = template.MockupFileNameUp ?? template.MockupFileNameDown;
                var firstPreviewMockupFileName = template.PreviewMockupsFileNamesUp ??
                                                 template.PreviewMockupsFileNamesDown;
                // With no mockup and no design the surface is 0×0.
                maxSize = maxSize ?? SizeF.Empty;

                surface = new Surface(maxSize.Value.Width, maxSize.Value.Height, mockup, new Collection<PrintArea>
                {
                    printArea
                })
                {
                    // The name falls back, in order, to the design file name, then the up mockup,
                    // then the down mockup, then the first preview mockup file (up list before
                    // down list). GetFileName keeps only the file name part.
                    Name = !string.IsNullOrWhiteSpace(template.Name)
                        ? template.Name
                        : System.IO.Path.GetFileName(designFileName
                                           ?? firstMockupFileName
                                           ?? firstPreviewMockupFileName?.FirstOrDefault())
                };

                ParsePreviewMockups(template, surface);
            }

            // Texture images are collected in both modes. In the design mode ParseDesign may
            // already have listed them, and the Contains check stops repeats.
            if (template.Containers != null)
            {
                designImages = designImages ?? new List<string>();
                foreach (var c in template.Containers)
                {
                    if (c is TextureContainer texture)
                    {
                        if (!designImages.Contains(texture.PreviewTextureSource.FileSource.Name))
                            designImages.Add(texture.PreviewTextureSource.FileSource.Name);
                    }
                }
            }

            return new Tuple<Surface, List<string>>(surface, designImages);
        }

        /// <summary>
        /// Replaces the background with one placeholder per panel between consecutive folding
        /// lines. All panels share the image source of the first background shape, each panel image
        /// is sized to cover its panel, and every other panel can optionally be flipped.
        /// </summary>
        private static void ApplyBgFoldingMode(Surface surface, IReadOnlyList<SurfaceTemplate.FoldingLine> templateFoldingLines, SurfaceTemplate.BgFoldingModeParams modeParams)
        {
            // Cover fit: the image keeps its aspect ratio, is scaled until it fills both panel
            // dimensions, and is centered on the panel. For example, a 400×200 image (ratio 2) in
            // a 100×100 panel (ratio 1) gets height 100 and width 200, centered at (50,50), which
            // gives -50,0,200,100. An image with no source keeps the panel rectangle.
            Action<ImageItem, RectangleF> fitImage = (imgItem, phRect) =>
            {
                var source = imgItem.Source;
                if (source.Type == ImageItem.ImageSource.SourceType.None)
                {
                    return;
                }

                var imageRatio = (float)source.Width.Value / source.Height.Value;
                var placeholderRatio = phRect.Width / phRect.Height;
                float width, height;
                if (imageRatio < placeholderRatio)
                {
                    width = phRect.Width;
                    height = width / imageRatio;
                }
                else
                {
                    height = phRect.Height;
                    width = height * imageRatio;
                }

                var phRotatedRect = new RotatedRectangleF(phRect, 0f);
                imgItem.SourceRectangle = new RotatedRectangleF(phRotatedRect.CenterX, phRotatedRect.CenterY, width, height, 0f).ToRectangleF();
            };

            // Reads the first print area's background container, and the first shape in it
            // supplies the image source, frontend permissions and theme binding for every panel.
            var bgContainer = surface.PrintAreas.First().Containers.First(c => c.Name == Utils.BgContainerName);
            var foldingShape = bgContainer.Items.OfType<ShapeItem>().FirstOrDefault();
            // Returns the source of an ImageItem, or of a placeholder's image content; a null
            // shape gives a null source, and any other shape type throws.
            var foldingShapeImage = (new Func<ShapeItem, ImageItem.ImageSource>(item => {
                if (item == null)
                {
                    return null;
                }

                if (item is ImageItem imageItem)
                {
                    return imageItem.Source;
                }

                if (item is PlaceholderItem placeholder)
                {
                    return (placeholder?.Content as ImageItem).Source;
                }

                throw new Exception($"Unknown type {item.GetType()}");
            }))(foldingShape);
            var foldingPlaceholderData = new
            {
                ImageSource = foldingShapeImage,
                FrontPermissions = foldingShape?.FrontendPermissions,
                ThemeBinding = foldingShape?.ThemeBinding
            };
            // The first folding line fixes the orientation, and lines of the other orientation are
            // ignored.
            var foldingsVertical = templateFoldingLines[0].IsVertical;
            var printAreaBounds = surface.PrintAreas.First().Bounds;

            // Each margin is computed against the surface size and kept only if it lies within the
            // print area, edges included.
            var templateFoldingLinesFiltered =
                templateFoldingLines.Where(fl => fl.IsVertical == foldingsVertical)
                    .Select(fl => (float)fl.CalcMargin(surface.Size))
                    .Where(margin =>
                        foldingsVertical
                            ? (margin >= printAreaBounds.Left && margin <= printAreaBounds.Right)
                            : (margin >= printAreaBounds.Top && margin <= printAreaBounds.Bottom));
            // The boundaries are the print area's start edge, the kept margins and the end edge,
            // shifted into print area coordinates. For example, vertical lines with the print area
            // from X 10 to 310 and margins 110 and 210 give [10,110,210,310], which becomes
            // [0,100,200,300], that is three panels.
            var foldingLines = new[] { foldingsVertical ? printAreaBounds.Left : printAreaBounds.Top }
                .Concat(templateFoldingLinesFiltered)
                .Concat(new[] { foldingsVertical ? printAreaBounds.Right : printAreaBounds.Bottom })
                .Select(pos => pos - (foldingsVertical ? printAreaBounds.X : printAreaBounds.Y))
                .ToArray();

            var newPhs = new List<PlaceholderItem>();
            for (var i = 1; i < foldingLines.Length; i++)
            {
                var rightBound = foldingLines[i];
                var leftBound = foldingLines[i - 1];

                // Adding 1 makes each panel one unit longer than the gap between its boundaries,
                // so it overlaps the next panel; a 0–100 panel is 101 wide.
                var cellRect = foldingsVertical
                    ? new RectangleF(leftBound, 0, (rightBound - leftBound) + 1, printAreaBounds.Height)
                    : new RectangleF(0, leftBound, printAreaBounds.Width, (rightBound - leftBound) + 1);

                var ph = new PlaceholderItem
                {
                    SourcePath = Path.CreateRectanglePath(cellRect),
                    ThemeBinding = foldingPlaceholderData.ThemeBinding,
                    FrontendPermissions = foldingPlaceholderData.FrontPermissions ?? new FrontendPermissions(true)
                };

                var img = new ImageItem
                {
                    SourceRectangle = cellRect,
                    Source = foldingPlaceholderData.ImageSource
                };

                fitImage(img, cellRect);
                ph.Content = img;

                newPhs.Add(ph);
            }

            if (modeParams.Flip?.Enabled == true)
            {
                // Even order flips the panels with odd zero-based index (the second, fourth, …);
                // any other order flips indexes 0, 2, … Vertical folds mirror horizontally and
                // horizontal folds mirror vertically.
                var flippedPhs = newPhs
                    .Where((ph, index) => modeParams.Flip.Order == SurfaceTemplate.BgFoldingModeParams.FlipOrder.Even
                        ? index % 2 != 0
                        : index % 2 == 0)
                    .Select(ph => (ImageItem) ph.Content);

                foreach (var imageItem in flippedPhs)
                {
                    imageItem.Effect = foldingsVertical ? ImageEffect.FlipHorizontal : ImageEffect.FlipVertical;
                }
            }

            // The panels replace every item in the background container, not only the shape they
            // were built from.
            bgContainer.Items.Clear();
            bgContainer.Items.AddRange(newPhs);
        }

        /// <summary>
        /// The format is recognized from the file. PSD and IDML files go to their parsers. SVG
        /// files are added to the file cache as one image item of the template size. Any other
        /// format is decoded, re-encoded as LZW-compressed TIFF in memory and cached. The
        /// container's name and its size in points are set last, for every branch.
        /// </summary>
        private MockupContainer ParseMockup(string mockupFileName)
        {
            var templateSize = GetTemplateSize(mockupFileName);
            var format = ImageReader.RecognizeFormat(mockupFileName);

            MockupContainer mockupContainer;
            switch (format)
            {
                case FileFormat.Psd:
                    using (var reader = new PsdReader(mockupFileName))
                    {
                        mockupContainer = _psdParser.CreateMockupContainer(reader);
                    }
                    break;
                case FileFormat.Idml:
                    using (var reader = CreateIdmlReader(mockupFileName))
                    {
                        mockupContainer = _idmlParser.CreateMockupContainer(reader);
                    }
                    break;
                case FileFormat.Svg:
                    using (new SvgReader(mockupFileName))
                    {
                        var fileId = Configuration.FileCache.AddFile(mockupFileName);
                        var items = new Collection<Item>
                        {
                            new ImageItem(fileId, new PointF(0, 0), templateSize.Width, templateSize.Height, 0)
                        };
                        mockupContainer = new MockupContainer(items);
                    }
                    break;
                default:
                    using (var reader = new CcImageReader(mockupFileName))
                    using (var ms = new MemoryStream())
                    {
                        var p = reader.GetPipeline();
                        p.Add(new TiffWriter(ms)
                        {
                            Compression = CompressionType.Lzw
                        });

                        try
                        {
                            // The finally block disposes the pipeline elements even when encoding
                            // throws.
                            p.Run();
                        }
                        finally
                        {
                            p.DisposeAllElements();
                        }

                        // The stream is rewound so the cache reads the TIFF from its first byte.
                        ms.Position = 0;

                        var id = Configuration.FileCache.AddFile("tiff", ms, true);
                        var items = new Collection<Item>
                        {
                            new ImageItem(id, new PointF(0, 0), templateSize.Width, templateSize.Height, 0)
                        };
                        mockupContainer = new MockupContainer(items);
                    }
                    break;
            }

            mockupContainer.Name = Utils.MockupContainerName;
            mockupContainer.Size = templateSize;
            return mockupContainer;
        }

        /// <summary>
        /// Opens the IDML file without the custom font registry that CreateIdmlReader adds. A null
        /// result adds nothing.
        /// </summary>
        private void ParseBackgroundMockup(string filename, Collection<MockupContainer> container)
        {
            using (var reader = new IdmlReader(filename))
            {
                var mockupContainer = _idmlParser.CreateBackgroundMockupContainer(reader);
                if (mockupContainer != null)
                {
                    container.Add(mockupContainer);
                }
            }
        }

        /// <summary>
        /// PSD designs return image names, IDML designs fill the containers directly, and any other
        /// format is placed as one raster image in the background. Wrapping rectangles are then
        /// computed for every format.
        /// </summary>
        private List<string> FillPrintAreaContainers(string designFilename, PrintArea printArea, TemplateConfig templateConfig)
        {
            List<string> designImages = null;
            var format = ImageReader.RecognizeFormat(designFilename);

            switch (format)
            {
                case FileFormat.Psd:
                    using (var reader = new PsdReader(designFilename))
                    {
                        designImages = _psdParser.FillPrintAreaContainers(reader, printArea, templateConfig);
                    }
                    break;
                case FileFormat.Idml:
                    using (var reader = CreateIdmlReader(designFilename))
                    {
                        _idmlParser.FillPrintAreaContainers(reader, printArea, templateConfig);
                    }
                    break;
                default:
                    ParseImageTemplate(designFilename, printArea);
                    break;
            }

            CalculateWrappingRectangles(printArea);
            return designImages;
        }

        private static void ParseImageTemplate(string templateFilename, PrintArea printArea)
        {
            using (var reader = new CcImageReader(templateFilename))
            {
                // The bitmap takes the reader's dimensions and pixel format and receives the
                // decoded image as the last pipeline element.
                var b = new Bitmap(reader.Width, reader.Height, reader.PixelFormat);
                var p = reader.GetPipeline();
                p.Add(b);
                try
                {
                    p.Run();
                    printArea.BgContainer.Items.Add(
                        new ImageItem(b, new PointF(0, 0),
                                      Common.ConvertPixelsToPoints(reader.DpiX, reader.Width),
                                      Common.ConvertPixelsToPoints(reader.DpiX, reader.Height)));
                }
                finally
                {
                    // The bitmap is taken out of the pipeline before DisposeAllElements, so it is
                    // not disposed while the ImageItem still holds it.
                    p.Remove(b);
                    p.DisposeAllElements();
                }
            }
        }

        /// <summary>
        /// Wraps the global font registry for this reader; when substitution is enabled the
        /// configured PostScript font is added as a fallback for fonts the file uses but the
        /// registry lacks.
        /// </summary>
        private IdmlReader CreateIdmlReader(string filename)
        {
            var fontRegistry = new CustomFontRegistry(Configuration.Instance.FontRegistry);
            if (_configuration.FontSubstitutionEnabled)
            {
                fontRegistry.FallbackFonts.Add(_configuration.SubstitutionFontPostScriptName);
            }
            return new IdmlReader(filename, fontRegistry);
        }

        /// <summary>
        /// IDML sizes come from the IDML parser; other files convert pixel dimensions to points
        /// using the horizontal DPI. For example, 600 px at 300 DPI is 2 inches, which is 144
        /// points.
        /// </summary>
        private static SizeF GetTemplateSize(string templateFilename)
        {
            if (ImageReader.RecognizeFormat(templateFilename) == FileFormat.Idml)
            {
                return IdmlParser.GetTemplateSize(templateFilename);
            }

            using (var reader = new CcImageReader(templateFilename))
            {
                return new SizeF(Common.ConvertPixelsToPoints(reader.DpiX, reader.Width),
                                 Common.ConvertPixelsToPoints(reader.DpiX, reader.Height));
            }
        }

        /// <summary>
        /// Visits items in GetAllItemsReversed order with one shared rectangle list. Each text item
        /// collects the intersecting rectangles of items visited before it and then adds its own.
        /// For example, background [A] and main [T, B] are visited as A, B, T, so T wraps around A
        /// and B wherever they intersect it.
        /// </summary>
        private void CalculateWrappingRectangles(PrintArea printArea)
        {
            var currentRectangles = new List<RotatedRectangleF>();

            foreach (var item in GetAllItemsReversed(printArea))
            {
                SetBoundedTextItemWrappingRectangles(item, currentRectangles);
                // Called after the wrapping rectangles are set, so a text item never wraps around
                // its own rectangle.
                UpdateCurrentWrappingBounds(item, currentRectangles);
            }
        }

        /// <summary>
        /// Order: background, then main, then foreground, each container read from its last item to
        /// its first; a missing container or item list is skipped.
        /// </summary>
        private static IEnumerable<Item> GetAllItemsReversed(PrintArea printArea)
        {
            var items = new List<Item>();

            if (printArea.BgContainer?.Items != null)
                items.AddRange(printArea.BgContainer.Items.OfType<Item>().Reverse());
            if (printArea.MainContainer?.Items != null)
                items.AddRange(printArea.MainContainer.Items.OfType<Item>().Reverse());
            if (printArea.FgContainer?.Items != null)
                items.AddRange(printArea.FgContainer.Items.OfType<Item>().Reverse());

            return items;
        }

        /// <summary>
        /// Items with no wrapping mode, or marked NoShow, contribute nothing. The "without
        /// transformation" mode uses the raw unrotated Bounds.
        /// </summary>
        private static void UpdateCurrentWrappingBounds(Item item, ICollection<RotatedRectangleF> currentRectangles)
        {
            if (item.TextWrappingMode == TextWrappingMode.None)
                return;

            if (item.VisualizationPermissions.NoShow)
                return;

            if (item.TextWrappingMode == TextWrappingMode.BoundingBoxRectWithoutTransformation)
            {
                var itemWrappingRect = new RotatedRectangleF(item.Bounds, 0f);
                currentRectangles.Add(itemWrappingRect);
                return;
            }

            // BoundingBoxRectWithTransformation is default mode...
            var itemRect = item.GetTransformedRectangle();
            currentRectangles.Add(itemRect);
        }

        /// <summary>
        /// Only IWrappedTextItem items get wrapping rectangles, and nothing is done while the list
        /// is still empty. The item is assumed to also be a BaseTextItem.
        /// </summary>
        private void SetBoundedTextItemWrappingRectangles(Item item, List<RotatedRectangleF> currentRectangles)
        {
            if (item is IWrappedTextItem wrappableTextItem && currentRectangles.Any())
            {
                var rect = SafeGetTransformedRectangle((BaseTextItem)wrappableTextItem);

                foreach (var currentRect in currentRectangles)
                {
                    if (rect.IntersectsWith(currentRect))
                    {
                        wrappableTextItem.WrappingRectangles.Add(currentRect);
                    }
                }
            }
        }

        /// <summary>
        /// When fonts are missing, the item is measured on a shallow clone with substituted fonts,
        /// because the rectangle depends on font metrics; the original item keeps its fonts.
        /// </summary>
        private RotatedRectangleF SafeGetTransformedRectangle(BaseTextItem textItem)
        {
            if (!_fontSubstitution.AllFontsAvalible(textItem))
            {
                textItem = BaseItem.ShallowClone(textItem);
                _fontSubstitution.SubstituteFonts(textItem);
            }

            return textItem.GetTransformedRectangle();
        }
    }
}
