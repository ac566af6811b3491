/*
 * Turns the angle-bracket markers embedded in PSD layer, spot-channel and IDML item names into
 * frame configuration objects. A regex pulls markers such as <BG> or <PH_Data> out of a name. Each
 * marker is resolved in this order: first against the global shortcuts, then a case-insensitive
 * table of common setters, then a table of PSD-only setters. The resulting config is merged with
 * whatever the template config declares for the same frame, found by walking the frame's ancestor
 * names from the root down. The constructor must fill TemplateShortcuts and both tables before any
 * GetConfig or CheckDesignPlaceholder call, because every lookup reads them.
 */
using Autofac;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Codecs.Idml;
using Aurigma.GraphicsMill.Codecs.Psd;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.ProductModel;
using CustomersCanvas.Core.ProductModel.Items;
using Newtonsoft.Json;
using NLog;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using ZXing;
using Localization = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Localization;
using ResizeGripsPermissions = Aurigma.GraphicsMill.AjaxControls.VectorObjects.ResizeGripsPermissions;

namespace CustomersCanvas.Core.Convert
{
    /// <summary>
    /// Holds no per-call state besides the shortcuts and converter tables built once in the
    /// constructor, so one instance can serve many frames.
    /// </summary>
    public class FrameConfigHandler
    {
        /// <summary>
        /// Returns true when the name carries a DPH marker that is not explicitly switched off, so
        /// both &lt;DPH&gt; and &lt;DPH_x&gt; count but &lt;DPH_f&gt; does not.
        /// </summary>
        public bool CheckDesignPlaceholder(string name)
        {
            // DPH is not a common converter key, so ordering keeps it among the first group;
            // FindMarker then looks only at the first DPH occurrence.
            var markers = GetMarkersOrdered(name);

            return FindMarker(markers, "DPH") != null;
        }

        /// <summary>
        /// Group 1 and 2 capture name and value of &lt;name_value&gt;; group 3 captures a bare
        /// &lt;name&gt;. The value may hold spaces but no angle brackets or invalid path
        /// characters, so &lt;IASF_sub folder&gt; gives name IASF and value "sub folder". Because
        /// \w is greedy and also matches underscores, the name/value split lands on the last
        /// underscore that still leaves a valid value: &lt;A_B_C&gt; gives name A_B and value C.
        /// </summary>
        internal static readonly Regex _markersRegex = new Regex(
            string.Format("<(\\w+)_([^<>{0}]+)>|<(\\w+)>", new string(Path.GetInvalidPathChars())), 
            RegexOptions.Compiled | RegexOptions.Singleline | RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        
        /// <summary>
        /// Builds the config for a PSD frame or spot channel, letting PSD-only markers apply
        /// because psdOnly is passed as true.
        /// </summary>
        public IPsdFrameConfig GetConfig(Frame frame, TemplateConfig templateConfig)
        {
            var psdFrame = frame as PsdFrame;
            var spotChannel = frame as PsdSpotChannel;

            // Any other Frame subtype leaves the name null, which GetMarkers treats as an empty
            // string, so the name yields an empty config.
            var name = psdFrame?.Name ?? spotChannel?.Name;

            var config = GetConfigFromFrameName(name, true);

            // Spot channels keep a single-entry path because only PsdFrame exposes a Parent chain.
            var frameNames = new List<string> {name};

            // Parents are inserted at index 0 so the path reads root first; a layer "Logo" inside
            // group "Header" inside "Page" becomes ["Page", "Header", "Logo"].
            if (psdFrame != null)
            {
                var parent = psdFrame;

                while (parent.Parent != null)
                {
                    parent = parent.Parent;

                    frameNames.Insert(0, parent.Name);
                }
            }

            // The template config is searched along that root-first path, so nested Frames
            // dictionaries are matched level by level.
            var custConfig = GetConfigFromTemplateConfig(frameNames, templateConfig);

            return TemplateConfig.FrameConfig.Merge(config, custConfig);
        }

        /// <summary>
        /// IDML variant: PSD-only markers in the item name are logged and ignored because
        /// GetConfigFromFrameName runs with psdOnly false.
        /// </summary>
        public IIdmlFrameConfig GetConfig(SpreadItem idmlItem, TemplateConfig templateConfig)
        {
            // A null item gives a null name, which parses to an empty config; the resulting path
            // [null] makes the template lookup return null at once.
            var config = GetConfigFromFrameName(idmlItem?.Name);

            var frameNames = new List<string> {idmlItem?.Name};

            var parent = idmlItem;

            // Walks up the spread item hierarchy, prepending each ancestor so the path again runs
            // from root to the item itself.
            while (parent?.Parent != null)
            {
                parent = parent.Parent;

                frameNames.Insert(0, parent.Name);   
            }

            var custConfig = GetConfigFromTemplateConfig(frameNames, templateConfig);

            return TemplateConfig.FrameConfig.Merge(config, custConfig);
        }

        /// <summary>
        /// Global marker shortcuts, read once at construction; their keys are compared against a
        /// marker's full text, such as "BG_f".
        /// </summary>
        public TemplateConfigShortcuts TemplateShortcuts { get; }

        /// <summary>
        /// Loads shortcuts first, then builds the two converter tables that GetConfigFromFrameName
        /// dispatches to.
        /// </summary>
        public FrameConfigHandler(ITemplateConfigShortcutsService templateConfigShortcutsService)
        {
            // Resolved before the tables exist; no marker is parsed during construction, so this
            // order is not relied upon here.
            TemplateShortcuts = GetGlobalTemplateShortcuts(templateConfigShortcutsService);

            // Keys compare case-insensitively, so <bg> and <BG> both hit the same setter. A bare
            // marker passes a null value, which ParseBoolMarkerValue turns into true. TACS and
            // TACBIU set the same text permission, and PAEC and PSED set the same placeholder
            // permission. MRE and MRC pass their own literal name on so that the case-sensitive
            // switch in ParseResizeMarkers still matches when the marker was typed in lower case.
            _commonMarkerConverters = new Dictionary<string, Action<string, IFrameConfig>>(StringComparer.OrdinalIgnoreCase)
            {
                {
                    "BG",
                    (value, frameConfig) => { frameConfig.Background = ParseBoolMarkerValue(value); }
                },
                {
                    "FG",
                    (value, frameConfig) => { frameConfig.Foreground = ParseBoolMarkerValue(value); }
                },
                {
                    "R",
                    (value, frameConfig) => frameConfig.Region = ParseBoolMarkerValue(value)
                },
                {
                    "PH",
                    (value, frameConfig) => 
                    {
                        // The same value feeds both parsers: <PH> makes a placeholder with no
                        // type, while <PH_Data> sets Placeholder true and type Data, since "Data"
                        // is not "f".
                        frameConfig.Placeholder = ParseBoolMarkerValue(value);
                        // Enum parsing yields null when the value names no member, including the
                        // bare-marker case.
                        frameConfig.PlaceholderType = ParseEnumMarkerValue<PsdParser.PlaceholderType>(value);
                    }
                },
                {
                    "PCVA",
                    (value, frameConfig) => frameConfig.PlaceholderContentVerticalAlign = ParseEnumMarkerValue<PlaceholderItem.VerticalContentAlignment>(value)
                },
                {
                    "PCHA",
                    (value, frameConfig) => frameConfig.PlaceholderContentHorizontalAlign = ParseEnumMarkerValue<PlaceholderItem.HorizontalContentAlignment>(value)
                },
                {
                    "RT",
                    (value, frameConfig) => frameConfig.RichTextMode = ParseBoolAndAutoEnum(value)
                },

                {
                    "LC",
                    (value, frameConfig) => frameConfig.Locked = ParseBoolMarkerValue(value)
                },

                {
                    "MAD",
                    (value, frameConfig) => frameConfig.ManipulationPermissions.AllowDelete = ParseBoolMarkerValue(value)
                },
                {
                    "MAMH",
                    (value, frameConfig) => frameConfig.ManipulationPermissions.AllowMoveHorizontal = ParseBoolMarkerValue(value)
                },
                {
                    "MAMV",
                    (value, frameConfig) => frameConfig.ManipulationPermissions.AllowMoveVertical = ParseBoolMarkerValue(value)
                },
                {
                    "MAR",
                    (value, frameConfig) => frameConfig.ManipulationPermissions.AllowRotate = ParseBoolMarkerValue(value)
                },
                {
                    "MADND",
                    (value, frameConfig) => frameConfig.ManipulationPermissions.AllowDragAndDrop = ParseBoolMarkerValue(value)
                },
                {
                    "MAPR",
                    (value, frameConfig) => frameConfig.ManipulationPermissions.AllowProportionalResize = ParseBoolMarkerValue(value)
                },
                {
                    "MAAR",
                    (value, frameConfig) => frameConfig.ManipulationPermissions.AllowArbitraryResize = ParseBoolMarkerValue(value)
                },
                {
                    "MRE",
                    (value, frameConfig) => ParseResizeMarkers("MRE", value, frameConfig)
                },
                {
                    "MRC",
                    (value, frameConfig) => ParseResizeMarkers("MRC", value, frameConfig)
                },
                {
                    "VNP",
                    (value, frameConfig) => frameConfig.VisualizationPermissions.NoPrint = ParseBoolMarkerValue(value)
                },
                {
                    "VNS",
                    (value, frameConfig) => frameConfig.VisualizationPermissions.NoShow = ParseBoolMarkerValue(value)
                },

                {
                    "TACT",
                    (value, frameConfig) => frameConfig.TextPermissions.AllowChangeText = ParseBoolMarkerValue(value)
                },
                {
                    "TACF",
                    (value, frameConfig) => frameConfig.TextPermissions.AllowChangeFont = ParseBoolMarkerValue(value)
                },
                {
                    "TACFS",
                    (value, frameConfig) => frameConfig.TextPermissions.AllowChangeFontSize = ParseBoolMarkerValue(value)
                },
                {
                    "TACFC",
                    (value, frameConfig) => frameConfig.TextPermissions.AllowChangeFontColor = ParseBoolMarkerValue(value)
                },
                {
                    "TACA",
                    (value, frameConfig) => frameConfig.TextPermissions.AllowChangeTextAlignment = ParseBoolMarkerValue(value)
                },
                {
                    "TACS",
                    (value, frameConfig) => frameConfig.TextPermissions.AllowChangeTextBIU = ParseBoolMarkerValue(value)
                },
                {
                    "TACBIU",
                    (value, frameConfig) => frameConfig.TextPermissions.AllowChangeTextBIU = ParseBoolMarkerValue(value)
                },

                {
                    "FR",
                    (value, frameConfig) => frameConfig.Frame = ParseBoolMarkerValue(value)
                },

                {
                    "PACM",
                    (value, frameConfig) => frameConfig.IsCoverMode = ParseBoolMarkerValue(value)
                },

                {
                    "FSCS",
                    (value, frameConfig) => frameConfig.FixedStubContentSize = ParseBoolMarkerValue(value)
                },

                {
                    "TAESH",
                    (value, frameConfig) => frameConfig.TextPermissions.AllowChangeShadow = ParseBoolMarkerValue(value)
                },

                {
                    "TAEST",
                    (value, frameConfig) => frameConfig.TextPermissions.AllowChangeStroke = ParseBoolMarkerValue(value)
                },
                { "TPH", (value, frameConfig) => frameConfig.TextPlaceholder = ParseBoolMarkerValue(value)},

                {"CTC", (value, frameConfig) => frameConfig.CheckTextCrop = ParseBoolMarkerValue(value)},

                {
                    "TACCC", (value, frameConfig) => frameConfig.PathBoundedTextPermissions.AllowChangeColumnCount = ParseBoolMarkerValue(value)
                },

                {
                    "PAEC",
                    (value, frameConfig) => frameConfig.PlaceholderPermissions.AllowEditContent = ParseBoolMarkerValue(value)
                },
                {
                    "PSED",
                    (value, frameConfig) => frameConfig.PlaceholderPermissions.AllowEditContent = ParseBoolMarkerValue(value)
                },
                {
                    "PSSB",
                    (value, frameConfig) => frameConfig.PlaceholderPermissions.ShowSelectButton = ParseBoolMarkerValue(value)
                },

                {
                    "PLID",
                    (value, frameConfig) => frameConfig.PlaceholderLinkId = value
                },

                {
                    "OIAZC",
                    (value, frameConfig) => frameConfig.ItemPermissions.AllowZOrderChange = ParseBoolMarkerValue(value)
                },
                {
                    "ROLC",
                    (value, frameConfig) => frameConfig.ItemPermissions.AllowRemoveOnLayoutChange = ParseBoolMarkerValue(value)
                },
                {
                    "LACO",
                    (value, frameConfig) => frameConfig.ItemPermissions.AllowOpacityChange = ParseBoolMarkerValue(value)
                },

                {
                    "IACI",
                    (value, frameConfig) => frameConfig.ImagePermissions.AllowChangeImage = ParseBoolMarkerValue(value)
                },
                {
                    "IAEI",
                    (value, frameConfig) => frameConfig.ImagePermissions.AllowEditImage = ParseBoolMarkerValue(value)
                },
                {
                    "IAKOC",
                    (value, frameConfig) => frameConfig.ImagePermissions.AllowKeepOverlayColor = ParseBoolMarkerValue(value)
                },

                {
                    "SACBW",
                    (value, frameConfig) => frameConfig.ShapePermissions.AllowChangeBorderWidth = ParseBoolMarkerValue(value)
                },
                {
                    "SACFC",
                    (value, frameConfig) => frameConfig.ShapePermissions.AllowChangeFillColor = ParseBoolMarkerValue(value)
                },
                {
                    "SACBC",
                    (value, frameConfig) => frameConfig.ShapePermissions.AllowChangeBorderColor = ParseBoolMarkerValue(value)
                },

                {
                    "TWM",
                    (value, frameConfig) => frameConfig.TextWrappingMode = ParseEnumMarkerValue<TextWrappingMode>(value)
                },

                {
                    "IAPSF",
                    (value, frameConfig) => frameConfig.ImageAllowedPublicGallerySubfolder = value
                },
                {
                    "IASF",
                    (value, frameConfig) => frameConfig.ImageAllowedGallerySubfolder = value
                },
                {
                    "AT",
                    (value, frameConfig) => frameConfig.AllowedTabs = ParseStringListValue(value)
                },
                {
                    "IE",
                    (value, frameConfig) => frameConfig.ImageEffect = ParseEnumMarkerValue<ImageEffect>(value)
                },
                {
                    "PHRM",
                    (value, frameConfig) => frameConfig.PlaceholderResizeMode = ParseEnumMarkerValue<PlaceholderItem.ResizeMode>(value)
                },
                {
                    "TVA",
                    (value, frameConfig) => frameConfig.TextVerticalAlignment = ParseEnumMarkerValue<TextVerticalAlignment>(value)
                },
                {
                    "TCL",
                    (value, frameConfig) => frameConfig.RichTextCharacterLimit = ParseIntMarkerValue(value)
                },
                {
                    "TMLL",
                    (value, frameConfig) => frameConfig.TextMaxLineLength = ParseIntMarkerValue(value)
                },
                {
                    "TMLC",
                    (value, frameConfig) => frameConfig.TextMaxLineCount = ParseIntMarkerValue(value)
                },
                {
                    "OID", 
                    (value, frameConfig) => frameConfig.FrontendPermissions.DisplayInObjectInspector = ParseBoolMarkerValue(value)
                },

                {
                    "ORWS", 
                    (value, frameConfig) => frameConfig.FrontendPermissions.ShowOutOfRegionWarning = ParseBoolMarkerValue(value)
                },
                {
                    "THMB", 
                    (value, frameConfig) => frameConfig.ThemeBinding = ParseThemeMarkerTHMB(value, frameConfig.ThemeBinding)
                },
                {
                    "STYLE", 
                    (value, frameConfig) => frameConfig.ThemeBinding = ParseThemeMarker(value, frameConfig.ThemeBinding)
                },
                { 
                    "TSM",
                    (value, frameConfig) => frameConfig.TextShrinkMode = ParseEnumMarkerValue<BoundedTextVObject.ShrinkMode>(value)
                },
                {
                    "TOS",
                    (value, frameConfig) => frameConfig.OverflowStrategy = ParseEnumMarkerValue<BoundedTextVObject.OverflowStrategyMode>(value)
                },
                {
                    "BPH",
                    (value, frameConfig) =>
                    {
                        // BPH always forces a data placeholder, whatever its value.
                        frameConfig.Placeholder = true;
                        frameConfig.PlaceholderType = PsdParser.PlaceholderType.Data;
                        // Dashes become underscores and the name is matched case-insensitively, so
                        // <BPH_qr-code> selects QR_CODE; a bare <BPH> also defaults to QR_CODE. An
                        // unrecognised name makes Enum.Parse throw, and that exception leaves
                        // GetConfig.
                        frameConfig.BarcodePlaceholderType = value != null
                            ? Enum.Parse(typeof(BarcodeFormat), value.Replace("-", "_"), true) as BarcodeFormat?
                            : BarcodeFormat.QR_CODE;
                    }
                },
                {
                    "BACT",
                    (value, frameConfig) => frameConfig.BarcodePermissions.AllowChangeBarcodeType = ParseBoolMarkerValue(value)
                },
                {
                    "BACC",
                    (value, frameConfig) => frameConfig.BarcodePermissions.AllowChangeBarcodeContent = ParseBoolMarkerValue(value)
                },
                {
                    "VAR",
                    (value, frameConfig) => frameConfig.IsVariable = ParseBoolMarkerValue(value)
                },
            };

            // Setters that only exist on PSD frame configs; GetConfigFromFrameName reaches them
            // only for markers missing from the common table and only when psdOnly is true.
            _psdMarkerConverters = new Dictionary<string, Action<string, IPsdFrameConfig>>(StringComparer.OrdinalIgnoreCase)
            {
                {
                    "BGIMG",
                    (value, frameConfig) =>
                    {
                        // The value is kept as given, with no check that it names an existing
                        // file.
                        frameConfig.BackgroundImage = value;
                        // Setting the image also marks the frame as background, so <BGIMG_x> needs
                        // no separate <BG>.
                        frameConfig.Background = true;
                    }
                },
                {
                    "MVI",
                    (value, frameConfig) =>
                    {
                        // A numeric value is a one-based start index: <MVI_3> stores 2 and enables
                        // multi-value mode; <MVI_0> would store -1.
                        var intVal = ParseIntMarkerValue(value);
                        if (intVal != null)
                        {
                            frameConfig.MviFirstItemIndex = intVal.Value - 1;
                            frameConfig.MultiValueItem = true;
                        }
                        else
                        {
                            // A non-numeric value falls back to boolean handling, so <MVI> enables
                            // and <MVI_f> disables multi-value mode.
                            frameConfig.MultiValueItem = ParseBoolMarkerValue(value);
                        }
                    }
                },
                {
                    "MVIKT",
                    (value, frameConfig) =>
                    {
                        frameConfig.MultiValueItemKeepTransformation = ParseBoolMarkerValue(value);
                    }
                },
                {
                    "PBT",
                    (value, frameConfig) => frameConfig.PathBoundedText = ParseBoolMarkerValue(value)
                },
                {
                    "FRT",
                    (value, frameConfig) => frameConfig.ForceRichText = ParseBoolMarkerValue(value)
                },
                {
                    "TCC",
                    (value, frameConfig) => frameConfig.TextColumnCount = ParseIntMarkerValue(value)
                },
                {
                    "AST",
                    (value, frameConfig) => frameConfig.AutoScaledText = ParseBoolMarkerValue(value)
                },
                {
                    "RVC",
                    (value, frameConfig) => frameConfig.RasterizeVectorContentInSmartFrame = ParseBoolMarkerValue(value)
                },
                {
                    "CN",
                    (value, frameConfig) =>
                    {
                        // Both a bare <CN> (null value) and a whitespace-only value such as <CN_ >
                        // abort parsing with TemplateParseException.
                        if (string.IsNullOrWhiteSpace(value))
                        {
                            throw new TemplateParseException("The CN marker must have a non-empty value!");
                        }
                        frameConfig.ContainerName = value;
                    }
                },
                {
                    "TFP",
                    (value, frameConfig) => frameConfig.TextureFilePath = value
                },
                {
                    "PSC",
                    (value, frameConfig) => frameConfig.PreviewSpotColor = value
                },
                {
                    "TK",
                    (value, frameConfig) => frameConfig.TranslationKey = value
                },
            };
        }

        /// <summary>
        /// Common setters write through IFrameConfig and apply to PSD and IDML names alike.
        /// </summary>
        readonly Dictionary<string, Action<string, IFrameConfig>> _commonMarkerConverters;
        /// <summary>
        /// PSD-only setters; the FrameConfig instance built in GetConfigFromFrameName is passed to
        /// them too, so it must satisfy IPsdFrameConfig.
        /// </summary>
        readonly Dictionary<string, Action<string, IPsdFrameConfig>> _psdMarkerConverters;
        /// <summary>
        /// Used only for theme-binding warnings; other warnings go through Configuration.Logger.
        /// </summary>
        readonly NLog.Logger _logger = LogManager.GetCurrentClassLogger();

        /// <summary>
        /// One parsed marker occurrence from a frame name.
        /// </summary>
        protected class Marker
        {
            /// <summary>
            /// Marker key used for converter lookup, such as "BG" in &lt;BG_f&gt;.
            /// </summary>
            public string Name;

            /// <summary>
            /// Raw text after the name's underscore; null for a bare marker and never empty,
            /// because the regex needs at least one value character.
            /// </summary>
            public string Value;

            /// <summary>
            /// Whole marker text without the angle brackets, such as "BG_f"; this is what shortcut
            /// lookup compares.
            /// </summary>
            public string FullName;
        }

        /// <summary>
        /// Base for the handler types below, supplying string-to-typed value conversion.
        /// </summary>
        protected class MarkerHandler 
        {
            /// <summary>
            /// Converts a raw marker string to destType; failures are logged and replaced by a
            /// default rather than thrown.
            /// </summary>
            protected static object ConvertValue(string value, Type destType)
            {
                if (destType == typeof(bool))
                {
                    // A bare marker counts as true for boolean targets.
                    if (string.IsNullOrEmpty(value))
                    {
                        // marker without value
                        return true;
                    }
                    // Only "t" and "f", in any case, are recognised; ToLower uses the current
                    // culture.
                    switch (value.ToLower())
                    {
                        case "t":
                            return true;

                        case "f":
                            return false;

                        // Any other text, such as "yes", is logged and still treated as true.
                        default:
                            Configuration.Logger.Warning($"Unexpected marker value {value}");
                            return true;
                    }
                }
                try
                {
                    // Convert.ChangeType parses with the current culture, so numeric values such
                    // as "1,5" read differently across locales.
                    return System.Convert.ChangeType(value, destType);
                }
                catch (Exception ex)
                {
                    Configuration.Logger.Warning($"Unable to parse marker value {value}. Reason: {ex.Message}");
                    // On failure, value types get their default (0 for int) and reference types
                    // get null.
                    return destType.IsValueType ? Activator.CreateInstance(destType) : null;
                }
            }
        }

        /// <summary>
        /// Wraps a factory that builds a container from a marker's raw string value.
        /// </summary>
        protected class ContainerMarkerHandler : MarkerHandler
        {
            /// <summary>
            /// Receives the marker value, possibly null for a bare marker.
            /// </summary>
            public readonly Func<string, BaseContainer> CreateContainer;

            public ContainerMarkerHandler(Func<string, BaseContainer> createContainer)
            {
                CreateContainer = createContainer;
            }
        }

        /// <summary>
        /// Lets a container factory take an already-typed argument; the raw string is converted to
        /// T first, through ConvertValue's defaulting rules.
        /// </summary>
        protected class ContainerMarkerHandlerT<T> : ContainerMarkerHandler
        {
            /// <summary>
            /// The cast is safe even when conversion fails, because ConvertValue then returns
            /// default(T) or null.
            /// </summary>
            public ContainerMarkerHandlerT(Func<T, BaseContainer> createContainer):base(
                (value) => createContainer((T)ConvertValue(value, typeof (T)))
                )
            {
            }
        }

        /// <summary>
        /// Wraps a setter that applies a marker's raw value to an item.
        /// </summary>
        protected class ItemMarkerHandler : MarkerHandler
        {
            public readonly Action<string, BaseItem> SetProperty;

            public ItemMarkerHandler(Action<string, BaseItem> setProperty)
            {
                SetProperty = setProperty;
            }
        }

        /// <summary>
        /// Typed item setter that applies only to items of type TItem.
        /// </summary>
        protected class ItemMarkerHandlerT<TVal, TItem> : ItemMarkerHandler where TItem : BaseItem
        {
            public ItemMarkerHandlerT(Action<TVal, TItem> setProperty)
                : base(ToBaseSetProperty(setProperty))
            {
            }

            /// <summary>
            /// Builds the untyped adapter stored in the base class: type check first, then value
            /// conversion, then the typed setter.
            /// </summary>
            static Action<string, BaseItem> ToBaseSetProperty(Action<TVal, TItem> setProperty)
            {
                return (value, item) =>
                {
                    var itemForThisMarker = item as TItem;

                    // A marker placed on an item of another type is skipped with a trace message
                    // instead of failing.
                    if (itemForThisMarker == null)
                    {
                        Configuration.Logger.Trace($"Marker is not suitable for this item type");
                        return;
                    }

                    // Conversion happens only after the type check passes, so an unsuitable item
                    // never logs a parse warning.
                    var val = (TVal)ConvertValue(value, typeof(TVal));

                    setProperty(val, itemForThisMarker);
                };
            }
        }

        /// <summary>
        /// OrderBy is stable and false sorts before true, so shortcuts, PSD-only and unknown
        /// markers come first and common markers last, each group keeping its order in the name.
        /// </summary>
        IEnumerable<Marker> GetMarkersOrdered(string frameName)
        {
            // Materialised with ToList so the regex runs once per call, even though FindMarker and
            // the config loop each enumerate the result.
            return GetMarkers(frameName).OrderBy(x => _commonMarkerConverters.ContainsKey(x.Name)).ToList();
        }

        /// <summary>
        /// Returns the first marker with the given name, compared case-insensitively, unless that
        /// occurrence has the value "f".
        /// </summary>
        static FrameConfigHandler.Marker FindMarker(IEnumerable<Marker> markers, string name)
        {
            var marker = markers.FirstOrDefault(m => m.Name.Equals(name, StringComparison.InvariantCultureIgnoreCase));

            // Only the first match is checked: in "<DPH_f><DPH>" the result is null, even though a
            // later DPH is on.
            if (marker != null && marker.Value != null && marker.Value.Equals("f", StringComparison.InvariantCultureIgnoreCase))
            {
                return null;
            }

            return marker;
        }

        /// <summary>
        /// Reads the shortcut JSON from the service; when deserialisation yields null, such as for
        /// the JSON text null, an empty shortcut set is used instead.
        /// </summary>
        static TemplateConfigShortcuts GetGlobalTemplateShortcuts(ITemplateConfigShortcutsService service)
        {
            return JsonConvert.DeserializeObject<TemplateConfigShortcuts>(service?.Get()) ?? new TemplateConfigShortcuts();
        }

        /// <summary>
        /// Only "f", in any case, means false; null (a bare marker) and every other value, even
        /// "false" or "0", mean true.
        /// </summary>
        static bool ParseBoolMarkerValue(string value)
        {
            return value == null || !value.Equals("f", StringComparison.InvariantCultureIgnoreCase);
        }

        /// <summary>
        /// Case-insensitive enum parsing that returns null instead of throwing.
        /// </summary>
        static TEnum? ParseEnumMarkerValue<TEnum>(string value) where TEnum : struct
        {
            // The struct constraint still admits non-enum structs such as int, so the check
            // happens at run time.
            if (!typeof(TEnum).IsEnum)
            {
                throw new ArgumentException("TEnum must be an enumerated type");
            }

            TEnum result;

            // Enum.TryParse fails on null and unknown names, but it also accepts numeric text, so
            // "1" yields the member with value 1 even if no member is defined for it.
            if (!Enum.TryParse(value, true, out result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Returns null for a bare marker, non-numeric text, or a number outside the int range such
        /// as "99999999999".
        /// </summary>
        static int? ParseIntMarkerValue(string value)
        {
            int result;

            if (!int.TryParse(value, out result))
            {
                return null;
            }

            return result;
        }

        /// <summary>
        /// Splits on commas without trimming: "a,b" gives ["a","b"], while "a, b" gives ["a"," b"];
        /// a bare marker yields null.
        /// </summary>
        static List<string> ParseStringListValue(string value)
        {
            return value?.Split(',').ToList();
        }

        /// <summary>
        /// Three-way parse: "f" is False; any name of a BooleanAndAuto member, in any case, is that
        /// member; everything else, including a bare marker, is True.
        /// </summary>
        public static PsdParser.BooleanAndAuto ParseBoolAndAutoEnum(string value)
        {
            // Checked before TryParse so that "f" maps to False whatever the enum contains.
            if (! ParseBoolMarkerValue(value)) return PsdParser.BooleanAndAuto.False;

            PsdParser.BooleanAndAuto result;
            return Enum.TryParse(value, true, out result) ? result : PsdParser.BooleanAndAuto.True;
        }

        /// <summary>
        /// STYLE marker: adds comma-separated style names to an existing binding, creating the
        /// binding when none exists yet.
        /// </summary>
        TemplateConfig.ThemeBinding ParseThemeMarker(string styles, TemplateConfig.ThemeBinding themeBinding)
        {
            themeBinding = themeBinding ?? new TemplateConfig.ThemeBinding();
            themeBinding.Styles = JoinStyles(styles, themeBinding.Styles);

            return themeBinding;
        }

        /// <summary>
        /// THMB marker: reads "key:value" pairs separated by semicolons into the binding, for
        /// example "img:logo;text:title" sets Img and Text. Earlier THMB or STYLE markers on the
        /// same name are kept and extended.
        /// </summary>
        TemplateConfig.ThemeBinding ParseThemeMarkerTHMB(string value, TemplateConfig.ThemeBinding themeBinding)
        {
            var theme = themeBinding ?? new TemplateConfig.ThemeBinding();
            if (!string.IsNullOrEmpty(value))
            {

                // Empty entries from doubled or trailing semicolons are dropped.
                foreach (
                    string token in value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                    )
                {
                    if (!string.IsNullOrEmpty(token))
                    {
                        var keyValue = token.Split(':');
                        // A token without a colon selects the default branch and is logged. Keys
                        // are lowercased, so "IMG:x" works, and only the part after the first
                        // colon is kept, so "img:a:b" stores "a".
                        switch (keyValue.Length > 1 ? keyValue[0].ToLower() : string.Empty)
                        {
                            case "img":
                                theme.Img = keyValue[1];
                                break;
                            case "text":
                                theme.Text = keyValue[1];
                                break;
                            case "stroke":
                                theme.Stroke = keyValue[1];
                                break;
                            case "shadow":
                                theme.Shadow = keyValue[1];
                                break;
                            case "line":
                                theme.Line = keyValue[1];
                                break;
                            case "altline":
                                theme.Altline = keyValue[1];
                                break;
                            case "border":
                                theme.Border = keyValue[1];
                                break;
                            case "fill":
                                theme.Fill = keyValue[1];
                                break;
                            case "horizontal":
                                theme.Horizontal = keyValue[1];
                                break;
                            case "vertical":
                                theme.Vertical = keyValue[1];
                                break;
                            // Styles inside THMB are appended through the same dedup logic as the
                            // STYLE marker.
                            case "styles":
                                theme.Styles = JoinStyles(keyValue[1], theme.Styles);
                                break;
                            default:
                                _logger.Warn("Unsupported theme binding '{0}'", token);
                                break;
                        }
                    }
                }
            }
            return theme;
        }

        /// <summary>
        /// Appends new comma-separated style names to the existing ones. With existing ["a","b"]
        /// and styles "b,c" the result is ["a","b","c"].
        /// </summary>
        string[] JoinStyles(string styles, string[] toJoin)
        {
            // A null or empty styles string gives an empty array; empty pieces from ",," are
            // dropped.
            var updated = (styles ?? string.Empty).Split(new[] {','}, StringSplitOptions.RemoveEmptyEntries);

            // With no existing styles the split result is returned as is, so duplicates inside one
            // value such as "a,a" are kept.
            if (toJoin == null)
            {
                return updated;
            }

            var res = toJoin.ToList();
            res.AddRange(updated);

            // Distinct keeps the first occurrence and compares case-sensitively, so "A" and "a"
            // both stay.
            return res.Distinct().ToArray();
        }

        /// <summary>
        /// Handles MRE (edge grips on or off) and MRC (which corner grip modes are allowed) on a
        /// grip object shared by both markers.
        /// </summary>
        static void ParseResizeMarkers(string marker, string value, IFrameConfig frameConfig)
        {
            // Created lazily so that MRE and MRC on the same frame write into one object rather
            // than replacing each other.
            if (frameConfig.ManipulationPermissions.ResizeGrips == null)
            {
                frameConfig.ManipulationPermissions.ResizeGrips = new TemplateConfig.ResizeGripsPermissions();
            }
            switch (marker)
            {
                case "MRE":
                    frameConfig.ManipulationPermissions.ResizeGrips.Edge = ParseBoolMarkerValue(value);
                    break;
                case "MRC":
                    // Each character of the value is scanned: 'a' adds Arbitrary, 'p' adds
                    // Proportional, and each is added once in order of first appearance. "pa"
                    // gives [Proportional, Arbitrary]; other letters are ignored.
                    var result = new List<string>();
                    // A bare <MRC> or <MRC_f> leaves the list empty, so no corner resize mode is
                    // allowed.
                    if (value != null)
                    {
                        var svalue = value.ToLower();
                        foreach (var c in svalue)
                        {
                            if (c == 'a' && !result.Contains(ResizeGripsPermissions.Arbitrary))
                            {
                                result.Add(ResizeGripsPermissions.Arbitrary);
                            }
                            else if (c == 'p' && !result.Contains(ResizeGripsPermissions.Proportional))
                            {
                                result.Add(ResizeGripsPermissions.Proportional);
                            }
                        }
                    }
                    frameConfig.ManipulationPermissions.ResizeGrips.Corner = result.ToArray();
                    break;
                // Reached only if a caller passes a name other than the literal "MRE" or "MRC".
                default:
                    throw new InvalidOperationException($"Unknow Marker {marker}");
            }
        }

        /// <summary>
        /// Lazily yields each marker in the order it appears in the name; text outside angle
        /// brackets is ignored.
        /// </summary>
        IEnumerable<Marker> GetMarkers(string frameName)
        {
            // frame name may be null
            frameName = frameName ?? "";

            // "Logo <BG><PH_Data>" yields BG (bare) and then PH with value "Data".
            foreach (Match match in _markersRegex.Matches(frameName))
            {
                var groupCollection = match.Groups;

                if (groupCollection[0].Success)
                {
                    var marker = new Marker();

                    // Trim removes every leading and trailing angle bracket, leaving e.g.
                    // "PH_Data" as the shortcut key.
                    marker.FullName = groupCollection[0].Value.Trim('<', '>');

                    // Group 3 succeeds only for the bare form, which leaves Value null; the valued
                    // form fills groups 1 and 2.
                    if (groupCollection[3].Success)
                    {
                        marker.Name = groupCollection[3].Value;
                    }
                    else
                    {
                        marker.Name = groupCollection[1].Value;
                        marker.Value = groupCollection[2].Value;
                    }

                    yield return marker;
                }
            }
        }

        /// <summary>
        /// Applies the name's markers one after another to a fresh config; later assignments
        /// overwrite earlier ones. Because common markers are sorted last,
        /// "&lt;BG_f&gt;&lt;BGIMG_x&gt;" on a PSD frame ends with Background false, even though
        /// BGIMG sets it true.
        /// </summary>
        TemplateConfig.FrameConfig GetConfigFromFrameName(string frameName, bool psdOnly = false)
        {
            var res = new TemplateConfig.FrameConfig();

            foreach (var marker in GetMarkersOrdered(frameName))
            {
                // Shortcuts are checked first and by full text, so a shortcut defined as "BG_f"
                // takes precedence over the BG converter for that exact marker.
                if (TemplateShortcuts.ContainsMarker(marker.FullName))
                {
                    // The shortcut config is merged into the result accumulated so far instead of
                    // being assigned directly.
                    res = TemplateConfig.FrameConfig.Merge(res, TemplateShortcuts.GetConfig(marker.FullName));
                }
                else if (_commonMarkerConverters.ContainsKey(marker.Name))
                {
                    _commonMarkerConverters[marker.Name](marker.Value, res);
                }
                else if (_psdMarkerConverters.ContainsKey(marker.Name))
                {
                    // PSD-only markers are applied only when the caller says the source is PSD;
                    // otherwise they are just logged.
                    if (psdOnly)
                    {
                        _psdMarkerConverters[marker.Name](marker.Value, res);
                    }
                    else
                    {
                        Configuration.Logger.Warning($"Psd-only marker {marker.Name} in non-psd template!");
                    }
                }
                else
                {
                    // Unknown markers are logged and skipped, so a typo never stops parsing.
                    Configuration.Logger.Warning($"Unknown marker {marker.Name}!");
                }
            }

            return res;
        }

        /// <summary>
        /// Descends through nested Frames dictionaries along the root-first path. It returns the
        /// config of the deepest level that matched, or null when the root name has no entry.
        /// </summary>
        static TemplateConfig.FrameConfig GetConfigFromTemplateConfig(List<string> framePath, TemplateConfig config)
        {
            TemplateConfig.FrameConfig curConfig = null;

            foreach (var frameNames in framePath.Select(GetNames))
            {
                // The first level looks in the template's top-level Frames; each later level looks
                // inside the previous match.
                var frameConfigDict = curConfig == null ? config.Frames : curConfig.Frames;
                // Each level tries the raw name, then the trimmed name, then the name with markers
                // removed, and the first key found wins.
                var foundCurrent = frameNames.FirstOrDefault(fn => frameConfigDict.ContainsKey(fn));

                // The walk stops at the first unmatched level. For the path
                // ["Page","Header","Logo"] with entries for Page and Header but not Logo, Header's
                // config is returned.
                if (foundCurrent == null)
                {
                    break;
                }

                curConfig = frameConfigDict[foundCurrent];
            }

            return curConfig;
        }

        /// <summary>
        /// Candidate lookup keys for one path segment, most literal first: "Logo &lt;BG&gt; "
        /// yields "Logo &lt;BG&gt; ", "Logo &lt;BG&gt;" and then "Logo".
        /// </summary>
        static IEnumerable<string> GetNames(string frameName)
        {
            // Null or blank names yield no candidates, which ends the template lookup at that
            // level.
            if (string.IsNullOrWhiteSpace(frameName))
            {
                yield break;
            }

            yield return frameName;

            var trimmedName = frameName.Trim();

            yield return trimmedName;

            // The same marker regex strips every marker, so config keys can be written without
            // them.
            var specialCharsRegexName = _markersRegex.Replace(frameName, "").Trim();

            yield return specialCharsRegexName;
        }
    }
}
