/*
 * Turns the frames of a layered PSD document into product-model items. It has two entry points:
 * one fills a mockup container, and the other fills a print area's containers from a template.
 * Each frame's marker-driven config, obtained from the frame config handler, decides how the frame
 * is parsed. CreateItem is the common path for all of them: it builds a vector object through the
 * PSD vector-object parser, converts it to an item, then adjusts that item according to the
 * config. Group frames are sent to multi-value, path-bounded text, placeholder, channel-container
 * or flattened-children handling. Spot channels are handled last and become their own containers.
 * The print-area path returns the background image and texture file names it collects.
 */
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Codecs.Psd;
using CustomersCanvas.Core.Convert.VectorObjects;
using CustomersCanvas.Core.Exceptions;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel.Items;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CustomersCanvas.Core.Convert.Psd
{
    using Autofac;
    using PlaceholderType = Aurigma.GraphicsMill.AjaxControls.VectorObjects.PsdParser.PlaceholderType;
    using VObjectPsdParser = Aurigma.GraphicsMill.AjaxControls.VectorObjects.PsdParser;
    using Path = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.Path;
    using PointF = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF;
    using RectangleF = System.Drawing.RectangleF;
    using ResizeGripsPermissions = CustomersCanvas.Core.ProductModel.Items.ResizeGripsPermissions;

    /// <summary>
    /// Every field is readonly and no per-call state is stored, so one instance can serve repeated
    /// parse calls.
    /// </summary>
    public class PsdParser
    {
        private readonly ICcConfiguration _configuration;
        private readonly FrameConfigHandler _frameConfigHandler;
        /// <summary>
        /// Copied from the config handler's static pattern so that vector-object naming and config
        /// lookup use the same markers.
        /// </summary>
        private readonly Regex _markersRegex;
        private readonly string _designImagesPath;
        /// <summary>
        /// Used as the frame filter for both mockups and print areas; the only thing it rejects is
        /// a null frame.
        /// </summary>
        private readonly Func<PsdFrame, bool> _isValidFrame = f => f != null;


        public PsdParser(ICcConfiguration configuration)
        {
            _designImagesPath = configuration.DesignImagesPath;
            _markersRegex = FrameConfigHandler._markersRegex;
            _configuration = configuration;
            // The handler comes from the global dependency container rather than the constructor
            // arguments, so the container must be built before any parser is created.
            _frameConfigHandler = Injector.Instance.Resolve<FrameConfigHandler>();
        }


        /// <summary>
        /// Walks the reader's flat frame list in order. Smart objects accepted by the handler as
        /// design placeholders become SmartItems backed by their raw embedded data. Every other
        /// frame goes through CreateItem with a default config, and frames that produce no item are
        /// dropped.
        /// </summary>
        public MockupContainer CreateMockupContainer(PsdReader psdReader)
        {
            var items = new List<BaseItem>();
            var mockupContainer = new MockupContainer();

            foreach (var psdFrame in psdReader.Frames.Where(_isValidFrame))
            {
                if (psdFrame.Type == FrameType.SmartObject && _frameConfigHandler.CheckDesignPlaceholder(psdFrame.Name))
                {
                    var smartFrame = (PsdSmartFrame)psdFrame;
                    FileFormat format;

                    // This stream is opened only to recognise the image format and is disposed
                    // right after, which is why GetData is called again below to supply the data
                    // that gets cached.
                    using (var stream = smartFrame.GetData())
                        format = ImageReader.RecognizeFormat(stream);

                    // The cached file's extension comes from the recognised format, and the
                    // returned id is what the SmartItem stores to refer to the embedded image.
                    var fileId = Configuration.FileCache.AddFile(
                        Common.GetImageExtension(format), smartFrame.GetData(), false);

                    // Collects the vector mask of the smart object and of every ancestor group,
                    // innermost first. For example, a masked smart object inside a masked group
                    // yields [own mask, group mask], so clipping from outer groups is kept too.
                    var path = new List<Path>();
                    for (PsdFrame frame = smartFrame; frame != null; frame = frame.Parent)
                    {
                        if (frame.VectorMask != null)
                            path.Add(Path.FromAdvancedPath(frame.VectorMask));
                    }

                    items.Add(new SmartItem
                    {
                        Name = VObjectPsdParser.GetVObjectName(smartFrame, false, _markersRegex),
                        SourceDpi = smartFrame.DpiX,
                        SmartObjectDpi = smartFrame.OriginalDpiX,
                        SmartObjectStorageId = fileId,
                        SmartObjectRectangle = smartFrame.BoundingRect,
                        SmartObjectSize = smartFrame.OriginalSize,
                        WarpControlPoints = smartFrame.WarpControlPoints?.ToArray(),
                        ProjectiveTransform = smartFrame.ProjectiveTransform,
                        VectorMask = path.ToArray()
                    });

                    // Skips the generic CreateItem path, so a design placeholder never also
                    // produces an ordinary item.
                    continue;
                }
                BaseItem item = CreateItem(psdFrame, psdReader);
                if (item != null)
                {
                    items.Add(item);
                }
            }

            mockupContainer.Items.AddRange(items);
            return mockupContainer;
        }

        /// <summary>
        /// Only the top level of the grouped frame tree is walked here; each group's markers pick
        /// one handling branch, and anything deeper is handled inside that branch. A missing
        /// template config becomes an empty one, and shortcuts are set on it before the first
        /// GetConfig call that uses it.
        /// </summary>
        public List<string> FillPrintAreaContainers(PsdReader psdReader, PrintArea printArea, TemplateConfig templateConfig)
        {
            templateConfig = templateConfig ?? new TemplateConfig();
            templateConfig.SetShortcuts(_frameConfigHandler.TemplateShortcuts);
            var additionalData = new List<string>();
            
            foreach (PsdFrame psdFrame in psdReader.GroupedFrames)
            {
                var groupFrame = psdFrame as PsdGroupFrame;
                if (groupFrame != null)
                {
                    IPsdFrameConfig frameConfig = _frameConfigHandler.GetConfig(groupFrame, templateConfig);
                    
                    // Multi-value item: the group's non-group children are the variants. The child
                    // selected by MviFirstItemIndex becomes the visible item, and every variant is
                    // stored as one of its values.
                    if (frameConfig.MultiValueItem == true)
                    {
                        var frames = groupFrame.Frames.Where(f => !(f is PsdGroupFrame)).ToArray();
                        if (!frames.Any())
                            continue;

                        Type[] valueItemTypes = { typeof(BaseTextItem), typeof(ImageItem) };
                        // The index is clamped into range. With 3 frames, an index of 5 becomes 2
                        // and an index of -1 becomes 0.
                        frameConfig.MviFirstItemIndex = Math.Max(0, frameConfig.MviFirstItemIndex);
                        frameConfig.MviFirstItemIndex = Math.Min(frameConfig.MviFirstItemIndex, frames.Length - 1);

                        // The frames are reversed before items are built, so the index counts from
                        // the end of the group's list. With frames [A, B, C], index 0 selects C's
                        // item. Each variant is created with the default config and without the
                        // group prefix.
                        var values = frames.Reverse().Select(f => CreateItem(f, psdReader, null, true)).ToArray();
                        BaseItem multiValueItem = values[frameConfig.MviFirstItemIndex];

                        // If the chosen variant is null or is neither text nor image, the first
                        // text or image variant is used instead, and the stored index is moved to
                        // match it.
                        if (multiValueItem == null || valueItemTypes.All(t => !t.IsInstanceOfType(multiValueItem)))
                        {
                            Configuration.Logger.Warning($"MVI: Default item for {groupFrame.Name} has incorrect type");
                            for (var i = 0; i < values.Length; i++)
                            {
                                BaseItem valueItem = values[i];
                                if (valueItemTypes.Any(t => t.IsInstanceOfType(valueItem)))
                                {
                                    multiValueItem = valueItem;
                                    frameConfig.MviFirstItemIndex = i;
                                    break;
                                }
                            }
                        }

                        if (multiValueItem == null)
                        {
                            Configuration.Logger.Warning($"MVI: Default item for {groupFrame.Name} not found");
                            continue;
                        }
                        
                        // The last frame in the list, which is also the source of values[0],
                        // supplies the config and container. The already-built item is passed in
                        // so that Parse adds it instead of creating a new one.
                        PsdFrame bottomFrame = frames.Last();

                        Parse(bottomFrame, psdReader, templateConfig, printArea, true, multiValueItem);
                        // Values are filled only after Parse has applied the config, and they are
                        // taken from every variant, including the visible one.
                        FillMultiValueItem(multiValueItem, values, frameConfig.MultiValueItemKeepTransformation ?? false);
                    }
                    else if (frameConfig.PathBoundedText == true)
                    {
                        ParsePathBoundedTextItem(groupFrame, psdReader, printArea, templateConfig);
                    }
                    else if (frameConfig.Placeholder == true)
                    {
                        ParsePlaceholderItem(groupFrame, psdReader, printArea, templateConfig);
                    }
                    else if (frameConfig.ContainerName != null)
                    {
                        var additionalDataFromFrame = ParseChannelContainer(groupFrame, psdReader, printArea, templateConfig);
                        if (additionalDataFromFrame != null)
                            additionalData.Add(additionalDataFromFrame);
                    }
                    else
                    {
                        // An unmarked group is flattened depth-first: nested groups are expanded
                        // in place and their own markers are not consulted here. Each leaf frame
                        // is then parsed independently with its own config.
                        var childFramesFlatList = new List<PsdFrame>();
                        Action<IEnumerable<PsdFrame>> flattenFramesCollection = null;
                        flattenFramesCollection = nonFlattenCollection =>
                        {
                            foreach (var currentFrame in nonFlattenCollection)
                            {
                                var fl = currentFrame as PsdGroupFrame;
                                if (fl != null)
                                {
                                    flattenFramesCollection(fl.Frames);
                                    continue;
                                }
                                childFramesFlatList.Add(currentFrame);
                            }
                        };

                        flattenFramesCollection(groupFrame.Frames);

                        foreach (var childFrame in childFramesFlatList
                                                       .Where(_isValidFrame))
                        {
                            Parse(childFrame, psdReader, templateConfig, printArea);
                        }
                    }
                }
                else
                {
                    // Ungrouped frames are parsed directly, and any background image name their
                    // config carries is returned to the caller.
                    if (_isValidFrame(psdFrame))
                    {
                        string additionalDataFromFrame = Parse(psdFrame, psdReader, templateConfig, printArea);
                        if (additionalDataFromFrame != null)
                            additionalData.Add(additionalDataFromFrame);
                    }
                }
            }

            // Each spot channel becomes a separate spot colour container holding one item built
            // from the channel's own config. Its preview colour is converted to 32-bpp RGB, and
            // these containers are appended after every frame-derived container.
            var spotChannels = psdReader.SpotChannels;
            if (!psdReader.SpotChannels.Any()) 
                return additionalData;

            foreach (var channel in spotChannels)
            {
                SpotColorContainer spotColorContainer = new SpotColorContainer
                {
                    Name = VObjectPsdParser.GetVObjectName(channel, false, _markersRegex),
                    PreviewColor = channel.Color.Convert(PixelFormat.Format32bppRgb) as RgbColor
                };
                spotColorContainer.Items.Add(CreateItem(channel, psdReader, _frameConfigHandler.GetConfig(channel, templateConfig)));
                printArea.Containers.Add(spotColorContainer);
            }
            return additionalData;
        }

        /// <summary>
        /// Resolves the frame's config and target container. A region frame on the main container
        /// sets that container's region and produces no item. Otherwise the item is created (unless
        /// one is supplied), the config is applied, and the item is added if a container was
        /// resolved. The config's background image is returned even when no item results.
        /// </summary>
        private string Parse(PsdFrame frame, PsdReader psdReader, TemplateConfig templateConfig, PrintArea printArea, bool skipGroupPrefix = false, BaseItem item = null)
        {
            IPsdFrameConfig frameConfig = _frameConfigHandler.GetConfig(frame, templateConfig);
            BaseContainer container = ParserHelper.GetContainer(printArea, frameConfig);

            if (container != null && container == printArea.MainContainer && frameConfig.Region == true)
            {
                // Only the first region frame counts; later region frames for the main container
                // are silently ignored.
                if (!container.Region.HasValue)
                    container.Region = ParseRegion(frame);
                return null;
            }

            if (item == null)
                item = CreateItem(frame, psdReader, frameConfig, skipGroupPrefix);
            if (item != null)
            {
                frameConfig.ApplyTo(item);

                if(container != null)
                    container.Items.Add(item);

                // This only logs; nothing is reordered here.
                CheckItemHigherThanChannelContainers(printArea, item);
            }

            return frameConfig.BackgroundImage;
        }

        private void CheckItemHigherThanChannelContainers(PrintArea printArea, BaseItem item)
        {
            if (IsChannelContainersHasElements(printArea))
                Configuration.Logger.Warning($"Item '{item.Name}' is higher than the channel container. Channel containers must have highest order. Item moved below.");
        }

        /// <summary>
        /// Returns true as soon as any container whose rendering type is not Normal holds at least
        /// one item, whichever call added that item.
        /// </summary>
        private bool IsChannelContainersHasElements(PrintArea printArea)
        {
            var channelContainers = printArea.Containers.Where(c => c.RenderingType != RenderingType.Normal).ToArray();

            if (!channelContainers.Any())
                return false;

            var items = channelContainers.SelectMany(c => c.Items).ToArray();
            return items.Length != 0;
        }

        /// <summary>
        /// All four values, height included, are converted with the horizontal DPI.
        /// </summary>
        private static RectangleF ParseRegion(PsdFrame frame)
        {
            return new RectangleF(
                Common.ConvertPixelsToPoints(frame.DpiX, frame.X),
                Common.ConvertPixelsToPoints(frame.DpiX, frame.Y),
                Common.ConvertPixelsToPoints(frame.DpiX, frame.Width),
                Common.ConvertPixelsToPoints(frame.DpiX, frame.Height));
        }

        /// <summary>
        /// Builds a uniquely named texture or spot colour container from a group. It adds the
        /// container to the print area, then fills it with one item per direct child, each created
        /// without its group prefix and given its own config. Returns the texture file name, or
        /// null for a spot colour container.
        /// </summary>
        private string ParseChannelContainer(PsdGroupFrame groupFrame, PsdReader psdReader, PrintArea printArea, TemplateConfig templateConfig)
        {
            IPsdFrameConfig groupFrameConfig = _frameConfigHandler.GetConfig(groupFrame, templateConfig);
            var existsContainer = printArea.Containers.FirstOrDefault(c => c.Name == groupFrameConfig.ContainerName);
            if (existsContainer != null)
                throw new TemplateParseException(string.Format("There can not be two containers with the same name (containers with name '{0}')!", groupFrameConfig.ContainerName));

            // Exactly one of the texture path and the preview spot colour must be set; having
            // neither or both throws.
            if ((groupFrameConfig.TextureFilePath == null && groupFrameConfig.PreviewSpotColor == null)
                ||(groupFrameConfig.TextureFilePath != null && groupFrameConfig.PreviewSpotColor != null))
                throw new TemplateParseException("Channel container must have TextureFilePath (TFP marker) or PreviewSpotColor(PSC marker), not both!");

            PrintAreaContainer container = null;
            if (groupFrameConfig.TextureFilePath != null)
                container = new TextureContainer
                {
                    Name = groupFrameConfig.ContainerName,
                    PreviewTextureName = groupFrameConfig.TextureFilePath,
                    PreviewTextureSource = new ImageItem.ImageSource(new FileInfo(System.IO.Path.Combine(_designImagesPath, groupFrameConfig.TextureFilePath)))
                };

            if (groupFrameConfig.PreviewSpotColor != null)
                container = new SpotColorContainer
                {
                    Name = groupFrameConfig.ContainerName,
                    PreviewColor = Common.ParseWebColor(groupFrameConfig.PreviewSpotColor).Convert(PixelFormat.Format32bppRgb) as RgbColor
                };

            if (container == null)
                return null;

            // Nested groups among the children are not flattened; each is passed to CreateItem as
            // a single frame.
            printArea.Containers.Add(container);
            container.TranslationKey = groupFrameConfig.TranslationKey;
            foreach (var psdChannelFrame in groupFrame.Frames)
            {
                IPsdFrameConfig frameConfig = _frameConfigHandler.GetConfig(psdChannelFrame, templateConfig);
                var item = CreateItem(psdChannelFrame, psdReader, frameConfig, true);
                if (item == null)
                    continue;
                frameConfig.ApplyTo(item);
                container.Items.Add(item);
            }

            // The texture file name ends up in the list returned by FillPrintAreaContainers.
            return (container as TextureContainer)?.PreviewTextureSource.FileSource.Name;
        }

        /// <summary>
        /// Assembles a placeholder from a group. Among the children without a frame marker it looks
        /// for a content image (a raster layer, or a smart object that converts to an image) and a
        /// shape (a vector layer, or a smart object that converts to a shape). Children marked as
        /// frames become top or bottom decorations. Smart objects must agree on one rotation angle.
        /// </summary>
        private void ParsePlaceholderItem(PsdGroupFrame groupFrame, PsdReader psdReader,
            PrintArea printArea, TemplateConfig templateConfig)
        {
            IPsdFrameConfig groupFrameConfig = _frameConfigHandler.GetConfig(groupFrame, templateConfig);

            var pbFrames = groupFrame.Frames.ToArray();
            // Frame-marked children are excluded, and the rest are reversed, so each
            // FirstOrDefault below picks the last matching child in the group's order.
            var reverseChildFrames = pbFrames.Where(f =>
            {
                var fr = _frameConfigHandler.GetConfig(f, templateConfig).Frame;
                return fr != true;
            }).Reverse().ToList();

            // For smart objects, the predicate builds a throwaway item with the default config
            // just to test its type. The chosen frame is built again below with its real config.
            PsdFrame contentCandidate = reverseChildFrames.FirstOrDefault(f => f.Type == FrameType.RasterLayers
                                                                                || (f.Type == FrameType.SmartObject &&
                                                                                    CreateItem(f, psdReader) is
                                                                                        ImageItem));

            IPsdFrameConfig originalFrameItemConfig = null;

            ImageItem originalFrameItem = null;
            float? rotateAngleVal = null;

            if (contentCandidate != null)
            {
                originalFrameItemConfig = _frameConfigHandler.GetConfig(contentCandidate, templateConfig);
                // Cleared because CreateItem derives a placeholder type from the config, and the
                // content should come back as a plain image item.
                originalFrameItemConfig.Placeholder = false;

                originalFrameItem = (ImageItem)CreateItem(
                   contentCandidate, psdReader, originalFrameItemConfig, true);

                // Only smart-object content supplies a rotation angle; a raster candidate leaves
                // the angle unset.
                if ((contentCandidate.Type == FrameType.SmartObject) && contentCandidate is PsdSmartFrame)
                {
                    rotateAngleVal = (float)originalFrameItem.Transform.Angle;
                }
            }

            PsdFrame vObjFrame = reverseChildFrames.FirstOrDefault(f => f.Type == FrameType.Vector
                                                                         || (f.Type == FrameType.SmartObject &&
                                                                                    CreateItem(f, psdReader) is
                                                                                        ShapeItem));
            IPsdFrameConfig shapeItemConfig = null;
            ShapeItem vObjItem = null;
            if (vObjFrame != null)
            {
                shapeItemConfig = _frameConfigHandler.GetConfig(vObjFrame, templateConfig);
                shapeItemConfig.Placeholder = false;

                vObjItem = (ShapeItem)CreateItem(vObjFrame, psdReader, shapeItemConfig, true);

                // A smart-object shape must match an existing angle within 0.1 or parsing throws.
                // If no angle is known yet, the shape's angle becomes the reference and is copied
                // onto the content.
                if (vObjFrame.Type == FrameType.SmartObject)
                {
                    if (rotateAngleVal != null &&
                        !Utils.EqualsOfFloatNumbers(vObjItem.Transform.Angle, (float)rotateAngleVal, 0.1f))
                        throw new Exception(
                            "Placeholder content, placeholder path and placeholder frames should have the same angle!");
                    if (rotateAngleVal == null)
                    {
                        rotateAngleVal = vObjItem.GetTransformedRectangle().Angle;
                        if (originalFrameItem != null)
                            originalFrameItem.Transform.Angle = (float)rotateAngleVal;
                    }
                }
            }
            List<ContentItem> topFrames = new List<ContentItem>();
            List<ContentItem> bottomFrames = new List<ContentItem>();

            if (originalFrameItem == null && vObjItem == null)
            {
                Configuration.Logger.Warning(
                    "Unxpected placeholder source. Both image and shape cannot be null.");
                return;
            }

            // The shape frame is preferred as the layer that splits decorations. For example, with
            // frames [FR1, Content, FR2] and no shape, FR1 goes to BottomFrames and FR2 goes to
            // TopFrames.
            PsdFrame topLayer = vObjFrame ?? contentCandidate;
            bool isBottomLayer = true;

            foreach (PsdFrame childFrame in pbFrames)
            {
                if (childFrame.Equals(topLayer))
                    isBottomLayer = false;
                else
                {
                    IPsdFrameConfig frameConfigTmp = _frameConfigHandler.GetConfig(childFrame, templateConfig);
                    if (frameConfigTmp.Frame != null && frameConfigTmp.Frame.Value)
                    {
                        // A child that carries both a frame marker and an explicit placeholder
                        // marker is not treated as a decoration.
                        if (! frameConfigTmp.Placeholder.HasValue)
                        {
                            if (childFrame.Type != FrameType.RasterLayers && childFrame.Type != FrameType.SmartObject)
                                Configuration.Logger.Warning(
                                "Unxpected frame type. Frame with a <FR> marker must be raster or smart object.");
                            else
                            {
                                var frameConfig = _frameConfigHandler.GetConfig(childFrame, templateConfig);
                                ContentItem frameItem = (ContentItem)CreateItem(childFrame, psdReader, frameConfig, true);
                                if (frameItem != null)
                                {
                                    // A smart-object decoration is checked against the reference
                                    // angle, or sets it if none exists yet. A raster decoration is
                                    // given the reference angle instead.
                                    if (childFrame.Type == FrameType.SmartObject)
                                    {
                                        if (rotateAngleVal != null && !Utils.EqualsOfFloatNumbers(frameItem.Transform.Angle, (float)rotateAngleVal, 0.1f))
                                            throw new Exception("Placeholder content, placeholder path and placeholder frames should have the same angle!");
                                        if (rotateAngleVal == null)
                                        {
                                            rotateAngleVal = frameItem.GetTransformedRectangle().Angle;
                                            if (originalFrameItem != null)
                                                originalFrameItem.Transform.Angle = (float)rotateAngleVal;
                                        }
                                    }
                                    else if (rotateAngleVal != null)
                                    {
                                        frameItem.Transform.Angle = (float)rotateAngleVal;
                                    }

                                    // The decoration's theme binding is copied from its config,
                                    // because this item is not passed through ApplyTo.
                                    frameConfig.ThemeBinding.CopyTo(frameItem.ThemeBinding);
                                    if (isBottomLayer)
                                        bottomFrames.Add(frameItem);
                                    else
                                        topFrames.Add(frameItem);
                                }
                            }
                        }
                    }
                }
            }

            // A plain vector shape has its angle baked into its path. The path is rotated back by
            // the angle around its centre and the angle is moved into Transform. That shifts the
            // transformed centre, so the drift is rotated into the unrotated frame and translated
            // away. Angles within 0.0001 of zero are left alone.
            if (vObjItem != null && vObjFrame.Type != FrameType.SmartObject)
            {
                if (rotateAngleVal != null && !Utils.EqualsOfFloatNumbers((float)rotateAngleVal, 0f, 0.0001f))
                {
                    //rotating path here
                    PointF center = vObjItem.GetTransformedRectangle().Center;
                    vObjItem.SourcePath.RotateAt(-(float)rotateAngleVal, center);
                    vObjItem.Transform.Angle = (float)rotateAngleVal;
                    PointF drift = vObjItem.GetTransformedRectangle().Center;

                    var deltaRot = new Aurigma.GraphicsMill.AjaxControls.VectorObjects.Math.PointF(drift.X - center.X, drift.Y - center.Y);
                    deltaRot.Rotate(-(float)rotateAngleVal);
                    vObjItem.Transform.Translate(-deltaRot.X, -deltaRot.Y);
                }
            }

            // The shape supplies the geometry when it exists; otherwise the content image does.
            var item = vObjItem ?? originalFrameItem;

            // The name comes from the content when there is one. Content is dropped for RandomStub
            // placeholders, and IsStubContent is set only for Content placeholders that have
            // content. The border width is kept only for MenuSymbol placeholders. The path and
            // transform are cloned so that the placeholder does not share them with the source
            // item.
            var placeholderItem = new PlaceholderItem
            {
                Name = originalFrameItem != null ? originalFrameItem.Name : vObjItem.Name,
                Content = groupFrameConfig.PlaceholderType != PlaceholderType.RandomStub ? originalFrameItem : null,
                IsStubContent = groupFrameConfig.PlaceholderType == PlaceholderType.Content && originalFrameItem != null,
                SourcePath = (Path)item.SourcePath.Clone(),
                SourceRectangle = item.SourceRectangle,
                Transform = item.Transform.Clone(),
                BorderWidth = groupFrameConfig.PlaceholderType == PlaceholderType.MenuSymbol ? item.BorderWidth : 0,
                BorderColor = item.BorderColor,
                TopFrames = topFrames,
                BottomFrames = bottomFrames
            };
            // Either of the first two configs can be null when the content or the shape is
            // missing. The merged result is applied, and the container is chosen from the group's
            // config.
            TemplateConfig.FrameConfig config = TemplateConfig.FrameConfig.Merge(
                (TemplateConfig.FrameConfig)originalFrameItemConfig,
                (TemplateConfig.FrameConfig)shapeItemConfig,
                (TemplateConfig.FrameConfig)groupFrameConfig);
            var placeholderContainer = ParserHelper.GetContainer(printArea, groupFrameConfig);
            config.ApplyTo(placeholderItem);
            if (placeholderContainer != null)
                placeholderContainer.Items.Add(placeholderItem);

            CheckItemHigherThanChannelContainers(printArea, placeholderItem);
        }

        /// <summary>
        /// The last child of the group must be a bounded text frame. Shape children with vector
        /// masks become its bounding paths, and if there are none, one rectangle matching the text
        /// is used.
        /// </summary>
        private void ParsePathBoundedTextItem(PsdGroupFrame groupFrame, PsdReader psdReader,
            PrintArea printArea, TemplateConfig templateConfig)
        {
            PsdTextFrame textFrame = groupFrame.Frames.Reverse().FirstOrDefault() as PsdTextFrame;
            if (textFrame == null)
            {
                Configuration.Logger.Warning("Unxpected frame type. The first frame within a <PBT> group must be a text.");
                return;
            }

            IPsdFrameConfig frameConfig = _frameConfigHandler.GetConfig(textFrame, templateConfig);
            var boundedText = CreateItem(textFrame, psdReader, frameConfig, true) as BoundedTextItem;
            if (boundedText == null)
            {
                Configuration.Logger.Warning("Unxpected text type. The first text frame within a <PBT> group must be a bounded text.");
                return;
            }

            Func<PsdShapeFrame, Path> createPath = shapeFrame =>
            {
                // Mask coordinates are in pixels and are scaled to points by 72 divided by the DPI
                // on each axis. At 300 DPI the factor is 0.24, so 300 px becomes 72 pt.
                Path path = Path.FromAdvancedPath(shapeFrame.VectorMask);
                path.Scale(72f / shapeFrame.DpiX, 72f / shapeFrame.DpiY);
                return path;
            };

            // Paths follow the group's reversed order; shapes without a vector mask are skipped.
            var paths = groupFrame.Frames
                              .OfType<PsdShapeFrame>()
                              .Reverse()
                              .Where(f => f.VectorMask != null)
                              .Select(f => createPath(f))
                              .ToList();

            var pathBoundedText = CreatePathBoundedTextItem(boundedText, paths);

            // The container and config come from the text frame, not from the group.
            var container = ParserHelper.GetContainer(printArea, frameConfig);
            frameConfig.ApplyTo(pathBoundedText);
            if (container != null)
                container.Items.Add(pathBoundedText);

            CheckItemHigherThanChannelContainers(printArea, pathBoundedText);
        }

        /// <summary>
        /// Copies every variant of the multi-value item's own family into its values; nulls and
        /// items of the other family are dropped by OfType. Image values keep their source and
        /// transformed rectangle, and text values keep only their text. The keep-transform flag
        /// applies only to images.
        /// </summary>
        private static void FillMultiValueItem(BaseItem multiValueItem, IEnumerable<BaseItem> values, bool keepTemplateTransformation)
        {
            var imageItem = multiValueItem as ImageItem;
            var baseTextItem = multiValueItem as BaseTextItem;

            if (imageItem != null)
            {
                imageItem.MviKeepTemplateTransform = keepTemplateTransformation;
                imageItem.Values = values.OfType<ImageItem>()
                    .Select(i => new ImageItem.ImageItemValue
                    {
                        Name = i.Name,
                        Value = i.Source,
                        TransformedRectangle = i.GetTransformedRectangle()
                    }).ToArray();
            }
            else if (baseTextItem != null)
            {
                baseTextItem.Values = values.OfType<BaseTextItem>()
                    .Select(t => new BaseTextItem.BaseTextValue
                    {
                        Name = t.Name,
                        Text = t.Text
                    }).ToArray();
            }
        }

        /// <summary>
        /// Chooses how to build the vector object, in this order: text frames first, then frames
        /// whose config yields a placeholder type, then background images, then everything else. A
        /// null config is replaced by an empty one, so every check below reads defaults.
        /// </summary>
        private BaseItem CreateItem(Frame frame, PsdReader psdReader, IPsdFrameConfig frameConfig = null, bool skipGroupPrefix = false)
        {
            frameConfig = frameConfig ?? new TemplateConfig.FrameConfig();

            PlaceholderType? placeholderType = ParserHelper.GetPlaceholderType(frameConfig);
            var backgroundImagePath = frameConfig.BackgroundImage != null
                ? System.IO.Path.Combine(_designImagesPath, frameConfig.BackgroundImage)
                : null;

            PsdFrame psdFrame = frame as PsdFrame;

            // Only PSD frames and spot channels are accepted; any other frame type is logged and
            // yields null.
            if (!(frame is PsdSpotChannel) && psdFrame == null)
            {
                Configuration.Logger.Error("frame type must be PsdFrame or PsdSpotChannel");
                return null;
            }

            VObject vObject;
            if (psdFrame != null && psdFrame.Type == FrameType.Text)
            {
                vObject = VObjectPsdParser.CreateTextVObject(frame as PsdTextFrame,
                    ParserHelper.GetRichTextMode(_configuration, frameConfig), true, skipGroupPrefix, _markersRegex);
            }
            else if (placeholderType != null)
            {
                bool isBarcode = frameConfig.BarcodePlaceholderType != null;
                // Barcode placeholders are always built as Content placeholders, and the flag is
                // then put on the content.
                vObject = VObjectPsdParser.CreatePlaceholderVObject(frame, isBarcode ? PlaceholderType.Content : placeholderType.Value, psdReader, skipGroupPrefix,
                    _markersRegex, ParserHelper.CheckForceVectorContentInSmartFrame(_configuration, frameConfig));
                var content = ((PlaceholderVObject)vObject).Content;
                if (content != null)
                    content.IsBarcode = isBarcode;
            }
            else if (backgroundImagePath != null)
            {
                // The design image must exist under the design images folder. The error message
                // names only the file, not the full path.
                if (!File.Exists(backgroundImagePath))
                    throw new Exception(string.Format("Design image {0} not found", System.IO.Path.GetFileName(backgroundImagePath)));
                vObject = VObjectPsdParser.CreateBgVObject(frame, backgroundImagePath,
                    new Size(psdReader.Width, psdReader.Height), skipGroupPrefix, _markersRegex);
            }
            else
            {
                vObject = VObjectPsdParser.CreateVObject(frame, psdReader, skipGroupPrefix, _markersRegex,
                    ParserHelper.CheckForceVectorContentInSmartFrame(_configuration, frameConfig));
            }

            // A converter result that is not an Item is treated the same as a missing vector
            // object.
            var item = (vObject != null ? new VObjectConverter().Convert(vObject) as Item : null);
            if (item == null)
                return null;

            // The vector object's name is preferred because it was produced with the group prefix
            // and marker settings.
            item.Name = vObject.Name ?? item.Name;

            ParserHelper.ApplyManipulationPermissions(item, frameConfig);

            // Image items are excluded; only the other shape items take the frame's colour
            // profile.
            if (item is ShapeItem && !(item is ImageItem))
            {
                ParserHelper.UpdateItemColorProfile(item, frame.ColorProfile);
            }

            var placeholderItem = item as PlaceholderItem;

            if (placeholderItem != null)
            {
                // The content name is copied from the vector object's content, since conversion
                // may not carry it across.
                if (!placeholderItem.IsEmptyContent)
                    placeholderItem.Content.Name = ((PlaceholderVObject)vObject).Content.Name;
                placeholderItem.IsCoverMode = ParserHelper.GetIsCoverMode(_configuration, frameConfig);
            }

            if (item is BaseTextItem)
            {
                ParserHelper.ParseInStringPlaceholders((BaseTextItem)item);

                if (item is BoundedTextItem)
                {
                    // A positive column count replaces the bounded text with path-bounded text
                    // laid out in that many rectangular columns.
                    if (frameConfig.TextColumnCount != null && frameConfig.TextColumnCount > 0)
                    {
                        item = CreatePathBoundedTextItem((BoundedTextItem)item, columnCount: frameConfig.TextColumnCount);
                    }
                }
                else if (item is PlainTextItem && vObject is PlainTextVObject)
                {
                    // Auto-scaled text is measured with UpdateSize. A missing font is rethrown as
                    // an auto-scaled-text error that names the font and the frame. The wrapped
                    // item is given resize grips built with all three flags set to true.
                    if (frameConfig.AutoScaledText == true)
                    {
                        var sourceTextVObject = (PlainTextVObject)vObject;
                        try
                        {
                            sourceTextVObject.UpdateSize();
                        }
                        catch (FontMissingException ex)
                        {
                            var autoScaledMissingFontEx = new AutoScaledTextFontMissingException(
                            $"The font {sourceTextVObject.Font.PostScriptName} used in the auto scaled text item ({psdFrame?.Name}) is missing.", ex);
                            autoScaledMissingFontEx.MissedFonts = new[] {sourceTextVObject.Font.PostScriptName};
                            throw autoScaledMissingFontEx;
                        }

                        item = new AutoScaledTextItem((PlainTextItem)item, sourceTextVObject.SourceRectangle)
                        { ManipulationPermissions = { ResizeGrips = new ResizeGripsPermissions(true, true, true) } };
                    }
                }
            }

            return item;
        }

        /// <summary>
        /// With no paths given, the text's transformed rectangle is split into columns with a gap
        /// of 10. For example, width 310 with 3 columns gives (310 - 20) / 3 = 96.67 per column,
        /// with left edges at L, L + 106.67 and L + 213.33. A null or non-positive column count
        /// gives one full-width column.
        /// </summary>
        private static PathBoundedTextItem CreatePathBoundedTextItem(BoundedTextItem boundedText, List<Path> paths = null, int? columnCount = null)
        {
            var pathBoundedText = new PathBoundedTextItem(boundedText);
            if (paths == null || !paths.Any())
            {
                int scCount = Math.Max(1, columnCount ?? 1);
                int gap = 10;

                var rect = boundedText.GetTransformedRectangle().ToRectangleF();
                float columnWidth = (rect.Width - gap*(scCount - 1))/scCount;

                paths = new List<Path>(scCount);
                for (var i = 0; i < scCount; i++)
                {
                    var left = rect.Left + (columnWidth + gap)*i;
                    var top = rect.Top;
                    var right = left + columnWidth;
                    var bottom = top + rect.Height;
                    // Each column is drawn as a closed rectangle, starting at the top-left corner
                    // and ending with an explicit line back to it.
                    var p = new Path();
                    p.MoveTo(left, top);
                    p.LineTo(right, top);
                    p.LineTo(right, bottom);
                    p.LineTo(left, bottom);
                    p.LineTo(left, top);
                    paths.Add(p);
                }
            }

            // Given paths are used as they are, so the column count is ignored whenever paths are
            // supplied.
            pathBoundedText.BoundingPaths = paths.ToArray();
            return pathBoundedText;
        }
    }
}
