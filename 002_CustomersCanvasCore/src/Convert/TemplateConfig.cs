/*
 * Holds per-frame settings, keyed by string and nested through Frames, and applies them to
 * product-model items. Frame dictionaries are normalized to case-insensitive keys on read.
 * SetShortcuts expands each frame's enabled shortcut flags into one merged FrameConfig that
 * replaces the original entry, so Frames should be assigned before SetShortcuts is called.
 * FrameConfig.ApplyTo dispatches on the runtime item type, from Item down to text, placeholder and
 * image subtypes. The nested permission classes copy their nullable values onto the item's
 * permission objects, and a null value leaves the destination's current value in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using static Aurigma.GraphicsMill.AjaxControls.VectorObjects.PsdParser;
using CustomersCanvas.Core.ProductModel.Items;
using AutoMapper;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using Newtonsoft.Json.Linq;
using ZXing;

namespace CustomersCanvas.Core.Convert
{
    public class TemplateConfig
    {
        /// <summary>
        /// Source of named shortcut configs used by ApplyShortcuts; it is read only there, so it
        /// must be non-null by the time any frame carries shortcut flags.
        /// </summary>
        private TemplateConfigShortcuts _templateShortcuts;

        /// <summary>
        /// Backing store for Frames; it may hold a dictionary with any comparer, or null, until the
        /// getter normalizes it.
        /// </summary>
        private Dictionary<string, FrameConfig> _frames;

        /// <summary>
        /// Returns a dictionary that uses ordinal case-insensitive keys: null becomes a new empty
        /// one, one that already uses OrdinalIgnoreCase is returned as is, and any other is copied.
        /// When copying, keys that differ only by case, such as "Logo" and "logo", make
        /// ToDictionary throw ArgumentException for the duplicate key.
        /// </summary>
        public static Dictionary<string, FrameConfig> NormalizeFramesDict(Dictionary<string, FrameConfig> frames)
        {
            if (frames == null)
            {
                frames = new Dictionary<string, FrameConfig>(StringComparer.OrdinalIgnoreCase);
            }
            // Equals compares the comparer instance, so a dictionary built with a different but
            // equivalent case-insensitive comparer is still copied.
            if (!Equals(frames.Comparer, StringComparer.OrdinalIgnoreCase))
            {
                frames = frames.ToDictionary(
                    p => p.Key,
                    p => p.Value,
                    StringComparer.OrdinalIgnoreCase);
            }
            return frames;
        }

        /// <summary>
        /// Stores the shortcut source and immediately rewrites the current frame tree. Frames
        /// assigned later through the setter are not expanded until this method is called again.
        /// </summary>
        public void SetShortcuts(TemplateConfigShortcuts templateShortcuts)
        {
            _templateShortcuts = templateShortcuts;
            // Passes the raw field rather than the Frames property, so a null tree is skipped
            // instead of being created. A top-level dictionary that is not yet case-insensitive is
            // rewritten as it stands.
            ApplyShortcuts(_frames);
        }

        /// <summary>
        /// Walks the tree depth-first and expands children before their parent. Each frame with
        /// shortcut flags is replaced by a new config built from the enabled shortcuts' configs,
        /// merged in flag order, with the frame itself merged last.
        /// </summary>
        private void ApplyShortcuts(Dictionary<string, FrameConfig> frames)
        {
            if (frames == null)
            {
                return;
            }
            // The key list is a snapshot, so the loop can overwrite frames[key] without
            // enumerating the live key collection it is changing.
            foreach (var key in frames.Keys.ToList())
            {
                var frame = frames[key];
                // Reading frame.Frames normalizes the child dictionary and stores it on the frame
                // before recursion.
                ApplyShortcuts(frame.Frames);
                // Shortcuts is the JSON extension-data bag, so any unrecognized property in the
                // frame's JSON puts a frame on this path. Only entries that GetEnabledShortcuts
                // accepts contribute configs.
                if (frame.Shortcuts != null && frame.Shortcuts.Any())
                {
                    FrameConfig processedConfig = new FrameConfig();
                    var shortcuts = frame.GetEnabledShortcuts();
                    foreach (var shortcut in shortcuts)
                    {
                        // Names with no matching config in the template shortcuts are skipped
                        // without error.
                        if (_templateShortcuts.ContainsShortcut(shortcut))
                        {
                            var shortcutCfg = _templateShortcuts.GetConfig(shortcut);
                            processedConfig = FrameConfig.Merge(processedConfig, shortcutCfg);
                        }
                    }
                    // The original frame goes in as the final merge argument, after every shortcut
                    // config.
                    processedConfig = FrameConfig.Merge(processedConfig, frame);
                    frames[key] = processedConfig;
                }
            }
        }

        /// <summary>
        /// Normalizes on every read and writes the result back, so callers that add entries through
        /// the returned dictionary change the stored one.
        /// </summary>
        public Dictionary<string, FrameConfig> Frames
        {
            get
            {
                _frames = NormalizeFramesDict(_frames);
                return _frames;
            }
            set
            {
                _frames = value;
            }
        }

        /// <summary>
        /// Settings for one frame, mostly nullable so that unset values leave item defaults alone.
        /// The permission and theme properties create empty instances lazily and never return null.
        /// </summary>
        public class FrameConfig : IPsdFrameConfig, IFrameConfig, IIdmlFrameConfig
        {
            public bool? Background { get; set; }
            public bool? Foreground { get; set; }
            public bool? Region { get; set; }
            public bool? ForceRichText { get; set; }

            public BooleanAndAuto? RichTextMode { get; set; }

            public bool? TextPlaceholder { get; set; }
            public int? TextMaxLineLength { get; set; }
            public int? TextMaxLineCount { get; set; }

            public bool? Frame { get; set; }
            public bool? RasterizeVectorContentInSmartFrame { get; set; }

            public bool? Placeholder { get; set; }

            public bool? IsCoverMode { get; set; }

            public bool? FixedStubContentSize { get; set; }

            [JsonConverter(typeof(StringEnumConverter))]
            public PlaceholderType? PlaceholderType { get; set; }
            public BarcodeFormat? BarcodePlaceholderType { get; set; }
            public string PlaceholderLinkId { get; set; }

            [JsonConverter(typeof(StringEnumConverter))]
            public PlaceholderItem.ResizeMode? PlaceholderResizeMode { get; set; }
            [JsonConverter(typeof(StringEnumConverter))]
            public PlaceholderItem.VerticalContentAlignment? PlaceholderContentVerticalAlign { get; set; }
            [JsonConverter(typeof(StringEnumConverter))]
            public PlaceholderItem.HorizontalContentAlignment? PlaceholderContentHorizontalAlign { get; set; }

            [JsonConverter(typeof(StringEnumConverter))]
            public BoundedTextVObject.ShrinkMode? TextShrinkMode { get; set; }

            [JsonConverter(typeof(StringEnumConverter))]
            public BoundedTextVObject.OverflowStrategyMode? OverflowStrategy { get; set; }

            [JsonConverter(typeof(StringEnumConverter))]
            public TextWrappingMode? TextWrappingMode { get; set; }

            [JsonConverter(typeof(StringEnumConverter))]
            public TextVerticalAlignment? TextVerticalAlignment { get; set; }
            
            public int? RichTextCharacterLimit { get; set; }
            public bool? CheckTextCrop { get; set; }

            public string ImageAllowedPublicGallerySubfolder { get; set; }
            public string ImageAllowedGallerySubfolder { get; set; }
            public List<string> AllowedTabs { get; set; }

            [JsonConverter(typeof(StringEnumConverter))]
            public ImageEffect? ImageEffect { get; set; }
            public string BackgroundImage { get; set; }
            public bool? MultiValueItem { get; set; }
            public bool? MultiValueItemKeepTransformation { get; set; }
            /// <summary>
            /// Non-nullable with an explicit default of zero, unlike most neighbouring settings.
            /// </summary>
            public int MviFirstItemIndex { get; set; } = 0;
            public bool? AutoScaledText { get; set; }
            public bool? PathBoundedText { get; set; }

            private ManipulationPermissions _manipulationPermissions;
            private VisualizationPermissions _visualizationPermissions;
            private TextPermissions _textPermissions;
            private PlaceholderPermissions _placeholderPermissions;
            private ShapePermissions _shapePermissions;
            private FrontendPermissions _frontendPermissions;
            private PathBoundedTextPermissions _pathBoundedTextPermissions;
            private ItemPermissions _itemPermissions;
            private ImagePermissions _imagePermissions;
            private BarcodePermissions _barcodePermissions;
            private ThemeBinding _themeBinding;

            /// <summary>
            /// Entry point for any item; only Item instances are accepted. Any other type throws
            /// ArgumentException, and a null argument fails on GetType with NullReferenceException.
            /// </summary>
            public void ApplyTo(BaseItem baseItem)
            {
                if (baseItem is Item)
                {
                    ApplyTo((Item)baseItem);
                    return;
                }
                throw new ArgumentException($"Unexpected item type {baseItem.GetType()}");
            }

            public void ApplyTo(Item item)
            {
                // IsVariable is a plain bool, so every item is overwritten, with false when the
                // config never set it.
                item.IsVariable = IsVariable;

                if (item is ShapeItem)
                {
                    ApplyTo((ShapeItem)item);
                }
            }

            /// <summary>
            /// Applies the shared shape settings, then the subtype settings. A PlaceholderItem gets
            /// placeholder settings and then a second pass over its image content, and an ImageItem
            /// gets image settings.
            /// </summary>
            private void ApplyTo(ShapeItem item)
            {
                // ContainerName and, later for placeholders, LinkId are assigned without a
                // HasValue check, so a config that omits them writes null over the item's value.
                item.ContainerName = ContainerName;
                ThemeBinding.CopyTo(item.ThemeBinding);
                if (Locked.HasValue)
                {
                    item.Locked = Locked.Value;
                }
                if (TextWrappingMode.HasValue)
                {
                    item.TextWrappingMode = TextWrappingMode.Value;
                }

                ItemPermissions.CopyTo(item.ItemPermissions);
                ManipulationPermissions.CopyTo(item.ManipulationPermissions);
                //ResizeGripsPermissions must be copied after computing default values
                //in the ManipulationPermissions.CopyTo above
                item.ManipulationPermissions = item.ManipulationPermissions;
                VisualizationPermissions.CopyTo(item.VisualizationPermissions);
                ShapePermissions.CopyTo(item.ShapePermissions);
                FrontendPermissions.CopyTo(item.FrontendPermissions);


                if (item is BaseTextItem)
                {
                    ApplyTo((BaseTextItem)item);
                }
                if (item is PlaceholderItem placeholder)
                {
                    ApplyTo(placeholder);
                    // Runs after ApplyTo(placeholder), whose own content callback has already set
                    // effect and permissions. This pass adds the subfolder, tabs and effect to
                    // content images, and it checks no emptiness condition.
                    placeholder.UpdateFramesAndContent(contentItem =>
                    {
                        if (contentItem is ImageItem imageItem)
                        {
                            ApplyTo(imageItem);
                        }
                    });
                }

                if (item is ImageItem)
                {
                    ApplyTo((ImageItem)item);
                }
            }

            /// <summary>
            /// Applies text permissions and the shared text flags first, then the bounded or
            /// path-bounded extras. Line limits apply only to plain text, because rich text returns
            /// before they are read.
            /// </summary>
            private void ApplyTo(BaseTextItem textItem)
            {
                TextPermissions.CopyTo(textItem.TextPermissions);

                // Marking a text placeholder also clears its current text to the empty string.
                if (TextPlaceholder == true)
                {
                    textItem.IsTextPlaceholder = true;
                    textItem.Text = "";
                }

                if (CheckTextCrop.HasValue)
                {
                    textItem.CheckTextCrop = CheckTextCrop.Value;
                }

                if (textItem is BoundedTextItem)
                {
                    ApplyTo((BoundedTextItem)textItem);
                }

                if (textItem is PathBoundedTextItem)
                {
                    ApplyTo((PathBoundedTextItem)textItem);
                }

                if (textItem.IsRichText)
                {
                    return;
                }

                // Values must be positive: TextMaxLineCount 3 sets MaxLineCount to 3, while 0 or
                // -1 throws. Settings applied earlier in this method and its callers stay applied
                // when it throws.
                if (TextMaxLineCount.HasValue)
                {
                    if (TextMaxLineCount.Value <= 0)
                    {
                        throw new MarkerArgumentOutOfRangeException($"The max line count in a '{textItem.Name}' text element cannot be less than or equal to zero.");
                    }
                    else
                    {
                        textItem.MaxLineCount = TextMaxLineCount.Value;
                    }
                }

                if (TextMaxLineLength.HasValue)
                {
                    if (TextMaxLineLength.Value <= 0)
                    {
                        throw new MarkerArgumentOutOfRangeException($"The max line length in a '{textItem.Name}' text element cannot be less than or equal to zero.");
                    }
                    else
                    {
                        textItem.MaxLineLength = TextMaxLineLength.Value;
                    }
                }
            }

            /// <summary>
            /// Vertical alignment applies to both kinds of text. The character limit applies only
            /// to rich text, and shrink mode and overflow strategy only to plain text.
            /// </summary>
            private void ApplyTo(BoundedTextItem boundedText)
            {
                if (TextVerticalAlignment.HasValue)
                {
                    boundedText.VerticalAlignment = TextVerticalAlignment.Value;
                }

                if (boundedText.IsRichText)
                {
                    if (RichTextCharacterLimit.HasValue)
                    {
                        boundedText.CharacterLimit = RichTextCharacterLimit.Value;
                    }
                }

                if (TextShrinkMode.HasValue && !boundedText.IsRichText)
                {
                    boundedText.TextShrinkMode = TextShrinkMode.Value;
                }

                if (OverflowStrategy.HasValue && !boundedText.IsRichText)
                {
                    boundedText.OverflowStrategy = OverflowStrategy.Value;
                }
            }

            /// <summary>
            /// Path-bounded text takes only its permissions and the rich-text character limit;
            /// shrink mode and overflow do not apply here.
            /// </summary>
            private void ApplyTo(PathBoundedTextItem pathTextItem)
            {
                PathBoundedTextPermissions.CopyTo(pathTextItem.PathBoundedTextPermissions);
                if (pathTextItem.IsRichText)
                {
                    if (RichTextCharacterLimit.HasValue)
                        pathTextItem.CharacterLimit = RichTextCharacterLimit.Value;
                }
            }

            /// <summary>
            /// Copies placeholder settings, then updates existing content through
            /// UpdateFramesAndContent. Cover mode and fixed stub size are set after that content
            /// pass.
            /// </summary>
            private void ApplyTo(PlaceholderItem placeholder)
            {
                PlaceholderPermissions.CopyTo(placeholder.PlaceholderPermissions);
                placeholder.LinkId = PlaceholderLinkId;
                if (PlaceholderResizeMode != null)
                    placeholder.ContentResizeMode = PlaceholderResizeMode.Value;
                if (BarcodePlaceholderType != null)
                    placeholder.BarcodeFormat = BarcodePlaceholderType;
                if (PlaceholderContentVerticalAlign != null)
                    placeholder.ContentVerticalAlignment = PlaceholderContentVerticalAlign.Value;
                if (PlaceholderContentHorizontalAlign != null)
                    placeholder.ContentHorizontalAlignment = PlaceholderContentHorizontalAlign.Value;
                // Subfolders are set only while the placeholder has no content. When both
                // subfolder settings are present, the gallery one assigned second wins.
                if (ImageAllowedPublicGallerySubfolder != null && placeholder.IsEmptyContent)
                    placeholder.AllowedSubfolder = ImageAllowedPublicGallerySubfolder;
                if (ImageAllowedGallerySubfolder != null && placeholder.IsEmptyContent)
                    placeholder.AllowedSubfolder = ImageAllowedGallerySubfolder;
                if (AllowedTabs != null)
                    placeholder.AllowedTabs = AllowedTabs;
                if (ImageEffect != null)
                    placeholder.ContentEffect = ImageEffect.Value;

                // The lazy getters never return null, so these blocks run on every call.
                if (ImagePermissions != null)
                {
                    ImagePermissions.CopyTo(placeholder.ContentPermissions.ImagePermissions);
                }
                if (BarcodePermissions != null)
                {
                    BarcodePermissions.CopyTo(placeholder.ContentPermissions.BarcodePermissions);
                }

                // Content images take the placeholder's ContentEffect, which is either the effect
                // set above or the placeholder's existing one. A barcode whose configured format
                // is QR_CODE gets the Url subtype, and other formats leave the subtype unchanged.
                placeholder.UpdateFramesAndContent(contentItem =>
                {
                    if (contentItem is ImageItem img)
                    {
                        img.Effect = placeholder.ContentEffect;
                        ImagePermissions.CopyTo(img.ImagePermissions);
                    }
                    if (contentItem is BarcodeItem barcode && BarcodePlaceholderType != null)
                    {
                        if (BarcodePlaceholderType == BarcodeFormat.QR_CODE)
                        {
                            barcode.BarcodeSubType = BarcodeSubType.Url;
                        }
                    }
                });

                if (IsCoverMode != null)
                    placeholder.IsCoverMode = IsCoverMode.Value;
                if (FixedStubContentSize != null)
                    placeholder.FixedStubContentSize = FixedStubContentSize.Value;
            }

            /// <summary>
            /// Unlike the placeholder path, subfolders are applied here whatever the item's
            /// content. As before, the gallery subfolder overrides the public one when both are
            /// set.
            /// </summary>
            private void ApplyTo(ImageItem imageItem)
            {
                if (imageItem == null)
                    return;
                ImagePermissions.CopyTo(imageItem.ImagePermissions);
                if (ImageAllowedPublicGallerySubfolder != null)
                    imageItem.AllowedSubfolder = ImageAllowedPublicGallerySubfolder;
                if (ImageAllowedGallerySubfolder != null)
                    imageItem.AllowedSubfolder = ImageAllowedGallerySubfolder;
                if (AllowedTabs != null)
                    imageItem.AllowedTabs = AllowedTabs;
                if (ImageEffect != null)
                    imageItem.Effect = ImageEffect.Value;
            }

            /// <summary>
            /// Yields only the extension-data keys whose JSON value is the boolean true. For {"a":
            /// true, "b": false, "c": "true"} only "a" is returned, because the string "true" is
            /// not a Boolean token.
            /// </summary>
            public IEnumerable<string> GetEnabledShortcuts()
            {
                if (Shortcuts == null)
                    yield break;

                foreach (var shortcut in Shortcuts)
                {
                    if ((shortcut.Value.Type == JTokenType.Boolean) && shortcut.Value.Value<bool>())
                    {
                        yield return shortcut.Key;
                    }
                }
            }

            public bool? Locked { get; set; }
            /// <summary>
            /// Returns the stored instance, or creates and keeps an empty one; assigning null
            /// resets it to a fresh empty instance on the next read. The same pattern is used by
            /// each permission property below and by ThemeBinding.
            /// </summary>
            public ManipulationPermissions ManipulationPermissions
            {
                get
                {
                    return _manipulationPermissions ?? (_manipulationPermissions = new ManipulationPermissions());
                }
                set
                {
                    _manipulationPermissions = value;
                }
            }

            public VisualizationPermissions VisualizationPermissions
            {
                get
                {
                    return _visualizationPermissions ?? (_visualizationPermissions = new VisualizationPermissions());
                }
                set
                {
                    _visualizationPermissions = value;
                }
            }
            public TextPermissions TextPermissions
            {
                get
                {
                    return _textPermissions ?? (_textPermissions = new TextPermissions());
                }
                set
                {
                    _textPermissions = value;
                }
            }
            public PlaceholderPermissions PlaceholderPermissions
            {
                get
                {
                    return _placeholderPermissions ?? (_placeholderPermissions = new PlaceholderPermissions());
                }
                set
                {
                    _placeholderPermissions = value;
                }
            }

            public string ContainerName { get; set; }
            public ShapePermissions ShapePermissions
            {
                get
                {
                    return _shapePermissions ?? (_shapePermissions = new ShapePermissions());
                }
                set
                {
                    _shapePermissions = value;
                }
            }

            public string TextureFilePath { get; set; }
            public FrontendPermissions FrontendPermissions
            {
                get
                {
                    return _frontendPermissions ?? (_frontendPermissions = new FrontendPermissions());
                }
                set
                {
                    _frontendPermissions = value;
                }
            }


            public PathBoundedTextPermissions PathBoundedTextPermissions
            {
                get
                {
                    return _pathBoundedTextPermissions ?? (_pathBoundedTextPermissions = new PathBoundedTextPermissions());
                }
                set
                {
                    _pathBoundedTextPermissions = value;
                }
            }


            public ItemPermissions ItemPermissions
            {
                get
                {
                    return _itemPermissions ?? (_itemPermissions = new ItemPermissions());
                }
                set
                {
                    _itemPermissions = value;
                }
            }


            public ImagePermissions ImagePermissions
            {
                get
                {
                    return _imagePermissions ?? (_imagePermissions = new ImagePermissions());
                }
                set
                {
                    _imagePermissions = value;
                }
            }


            public BarcodePermissions BarcodePermissions
            {
                get
                {
                    return _barcodePermissions ?? (_barcodePermissions = new BarcodePermissions());
                }
                set
                {
                    _barcodePermissions = value;
                }
            }

            public string PreviewSpotColor { get; set; }

            public ThemeBinding ThemeBinding
            {
                get
                {
                    return _themeBinding ?? (_themeBinding = new ThemeBinding());
                }
                set
                {
                    _themeBinding = value;
                }
            }

            public string TranslationKey { get; set; }
            public int? TextColumnCount { get; set; }

            /// <summary>
            /// Receives every JSON property that matches no member of FrameConfig during
            /// deserialization. ApplyShortcuts and GetEnabledShortcuts read these entries as
            /// shortcut flags.
            /// </summary>
            [JsonExtensionData]
            public IDictionary<string, JToken> Shortcuts;

            private Dictionary<string, FrameConfig> _frames;
            /// <summary>
            /// Child frames, normalized to case-insensitive keys on read just like the top-level
            /// Frames. ApplyShortcuts expands them before their parent.
            /// </summary>
            public Dictionary<string, FrameConfig> Frames
            {
                get
                {
                    _frames = NormalizeFramesDict(_frames);
                    return _frames;
                }
                set
                {
                    _frames = value;
                }
            }

            /// <summary>
            /// Delegates to Utils.Merge with the configs in the order given; ApplyShortcuts always
            /// passes the accumulated result first and the next config second.
            /// </summary>
            public static FrameConfig Merge(params FrameConfig[] configs)
            {
                return Utils.Merge(configs);
            }

            public bool IsVariable { get; set; }
        }

        /// <summary>
        /// Thrown by the text ApplyTo for a non-positive line count or line length, with the item
        /// name in the message, so these failures can be told apart from other argument errors.
        /// </summary>
        public class MarkerArgumentOutOfRangeException : Exception
        {
            public MarkerArgumentOutOfRangeException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// Base for the permission and theme classes; CopyTo maps this object's members onto an
        /// existing destination object by name. Because the mapper is a static field of a generic
        /// class, each TPerm/TCopyDest pair builds and keeps its own mapper on first use.
        /// </summary>
        public class BasePermissions<TPerm, TCopyDest>
        {


            static readonly IMapper _mapper = new MapperConfiguration(cfg =>
            {
                // A null bool? keeps the destination's current bool instead of writing false. With
                // AllowDelete null, a destination value of true stays true.
                cfg.CreateMap<bool?, bool>().ConvertUsing((src, dst) => src ?? dst);

                // Nested resize-grip settings merge member by member: a null Edge keeps the
                // destination edge, and Corner is cloned so that source and destination never
                // share one array. A null source returns the destination unchanged.
                cfg.CreateMap<TemplateConfig.ResizeGripsPermissions, CustomersCanvas.Core.ProductModel.Items.ResizeGripsPermissions>().ConvertUsing((src, dst) =>
                {
                    if (src != null)
                    {
                        return new CustomersCanvas.Core.ProductModel.Items.ResizeGripsPermissions
                        {
                            Edge = src.Edge ?? dst.Edge,
                            Corner = src.Corner != null ? (string[])src.Corner.Clone() : dst.Corner
                        };
                    }
                    return dst;
                });

                cfg.CreateMap<TPerm, TCopyDest>();
            }).CreateMapper();



            /// <summary>
            /// Overridden where a class needs custom merge rules. The overrides do not call this
            /// base mapping.
            /// </summary>
            public virtual void CopyTo(TCopyDest dst)
            {
                _mapper.Map(this, dst);
            }
        }
        public class ResizeGripsPermissions : BasePermissions<ResizeGripsPermissions, CustomersCanvas.Core.ProductModel.Items.ResizeGripsPermissions>
        {
            public bool? Edge;

            public string[] Corner;
        }

        public class ManipulationPermissions: BasePermissions<ManipulationPermissions, CustomersCanvas.Core.ProductModel.Items.ManipulationPermissions>
        {
            public bool? AllowDelete;
            public bool? AllowMoveHorizontal;
            public bool? AllowMoveVertical;
            public bool? AllowDragAndDrop;
            public bool? AllowRotate;
            public bool? AllowProportionalResize;
            public bool? AllowArbitraryResize;
            public ResizeGripsPermissions ResizeGrips;

            /// <summary>
            /// An explicit ResizeGrips object takes precedence, and the two resize flags are then
            /// ignored. Without it, AllowArbitraryResize false and AllowProportionalResize true
            /// give Edge false, CornerArbitrary false and CornerProportional true.
            /// </summary>
            public override void CopyTo(CustomersCanvas.Core.ProductModel.Items.ManipulationPermissions dst)
            {
                dst.AllowDelete = AllowDelete ?? dst.AllowDelete;
                dst.AllowMoveHorizontal = AllowMoveHorizontal ?? dst.AllowMoveHorizontal;
                dst.AllowMoveVertical = AllowMoveVertical ?? dst.AllowMoveVertical;
                dst.AllowRotate = AllowRotate ?? dst.AllowRotate;
                dst.AllowDragAndDrop = AllowDragAndDrop ?? dst.AllowDragAndDrop;
                if (ResizeGrips != null)
                {
                    dst.ResizeGrips.Edge = ResizeGrips.Edge ?? dst.ResizeGrips.Edge;
                    // Corner is cloned so that later changes to either array do not affect the
                    // other.
                    dst.ResizeGrips.Corner = ResizeGrips.Corner != null
                        ? (string[])ResizeGrips.Corner.Clone()
                        : dst.ResizeGrips.Corner;
                }
                else
                {
                    if (AllowArbitraryResize != null)
                    {
                        dst.ResizeGrips.Edge = AllowArbitraryResize.Value;
                        dst.ResizeGrips.CornerArbitrary = AllowArbitraryResize.Value;
                    }
                    if (AllowProportionalResize != null)
                    {
                        dst.ResizeGrips.CornerProportional = AllowProportionalResize.Value;
                    }
                }
            }
        }

        public class VisualizationPermissions : BasePermissions<VisualizationPermissions, CustomersCanvas.Core.ProductModel.Items.VisualizationPermissions>
        {
            public bool? NoPrint;
            public bool? NoShow;

            /// <summary>
            /// Every value is null, so copying this default leaves the destination's values
            /// unchanged.
            /// </summary>
            public static VisualizationPermissions GetDefault()
            {
                return new VisualizationPermissions { };
            }

        }

        public class TextPermissions: BasePermissions<TextPermissions, CustomersCanvas.Core.ProductModel.Items.TextPermissions>
        {
            public bool? AllowChangeText;
            public bool? AllowChangeFont;
            public bool? AllowChangeFontSize;
            public bool? AllowChangeFontColor;
            public bool? AllowChangeTextAlignment;
            public bool? AllowChangeTextBIU;
            public bool? AllowChangeShadow;
            public bool? AllowChangeStroke;
        }

        public class PlaceholderPermissions: BasePermissions<PlaceholderPermissions, CustomersCanvas.Core.ProductModel.Items.PlaceholderPermissions>
        {
            public bool? AllowEditContent;
            public bool? ShowSelectButton;
            public bool? ShowHandleButton;
            public bool? ShowDoneButton;
        }

        public class ShapePermissions: BasePermissions<ShapePermissions, CustomersCanvas.Core.ProductModel.Items.ShapePermissions>
        {
            public bool? AllowChangeBorderWidth;
            public bool? AllowChangeFillColor;
            public bool? AllowChangeBorderColor;
        }
        public class FrontendPermissions: BasePermissions<FrontendPermissions, CustomersCanvas.Core.ProductModel.Items.FrontendPermissions>
        {
            public bool? DisplayInObjectInspector;
            public bool? ShowOutOfRegionWarning;
        }
        public class PathBoundedTextPermissions: BasePermissions<PathBoundedTextPermissions, CustomersCanvas.Core.ProductModel.Items.PathBoundedTextPermissions>
        {
            public bool? AllowChangeColumnCount;
        }

        public class ItemPermissions : BasePermissions<ItemPermissions, CustomersCanvas.Core.ProductModel.Items.ItemPermissions>
        {
            public bool? AllowZOrderChange;
            public bool? AllowRemoveOnLayoutChange;
            public bool? AllowOpacityChange;

            /// <summary>
            /// Member-wise null-coalescing: each unset value keeps the destination's current value.
            /// </summary>
            public override void CopyTo(CustomersCanvas.Core.ProductModel.Items.ItemPermissions dst)
            {
                dst.AllowZOrderChange = AllowZOrderChange ?? dst.AllowZOrderChange;
                dst.AllowOpacityChange = AllowOpacityChange ?? dst.AllowOpacityChange;
                dst.AllowRemoveOnLayoutChange = AllowRemoveOnLayoutChange ?? dst.AllowRemoveOnLayoutChange;
            }
        }

        public class ImagePermissions: BasePermissions<ImagePermissions, CustomersCanvas.Core.ProductModel.Items.ImagePermissions>
        {
            public bool? AllowChangeImage;
            public bool? AllowEditImage;
            public bool? AllowKeepOverlayColor;
        }

        public class BarcodePermissions : BasePermissions<BarcodePermissions, CustomersCanvas.Core.ProductModel.Items.BarcodePermissions>
        {
            public bool? AllowChangeBarcodeType;
            public bool? AllowChangeBarcodeContent;
        }

        /// <summary>
        /// Mapped through the base CopyTo like the permission classes. Its members are strings and
        /// a string array rather than bool?, so the bool? rule that keeps destination values does
        /// not cover them.
        /// </summary>
        public class ThemeBinding : BasePermissions<ThemeBinding, CustomersCanvas.Core.ProductModel.Items.ThemeBinding>
        {
            public string Text;
            public string Stroke;
            public string Shadow;
            public string Img;
            public string Border;
            public string Fill;
            public string TextFill;
            public string Line;
            public string Altline;
            public string Horizontal;
            public string Vertical;
            public string[] Styles;
        }
    }
}
