/*
 * Describes how surfaces are rendered to proof images and to high-resolution output: one default
 * for each, plus partial configs per surface that are keyed by surface name without regard to
 * case. GetSurfaceConfig builds a SurfaceRendering that maps every print area of a surface to the
 * default hi-res settings, then passes it with any matching per-surface entry to Utils.Merge. The
 * GetHiResOutputRendering overloads read one print area's entry from that merged result. The
 * nested setting classes use nullable members where null means unset, define value equality and
 * hashing, and supply GetDefault factories with concrete values.
 */
using System;
using System.Collections.Generic;
using Aurigma.GraphicsMill;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using Aurigma.GraphicsMill.Transforms;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CustomersCanvas.Core
{
    public class RenderingConfig
    {
        /// <summary>
        /// Starts empty and matches surface names without regard to case; the
        /// PerSurfacePartialConfigs setter replaces it.
        /// </summary>
        private Dictionary<string, SurfaceRendering> _perSurfacePartialConfigs = new Dictionary<string, SurfaceRendering>(StringComparer.InvariantCultureIgnoreCase);

        /// <summary>
        /// Output settings for one print area's high-resolution file; with every member nullable,
        /// GetDefault is where concrete values come from.
        /// </summary>
        public class HiResOutputRendering
        {
            /// <summary>
            /// FileFormat goes through the project's FileFormatConverter, while the enum fields
            /// below use StringEnumConverter, so JSON carries enum names such as None rather than
            /// numbers.
            /// </summary>
            [JsonConverter(typeof(FileFormatConverter))]
            public FileFormat? FileFormat = null;

            [JsonConverter(typeof(StringEnumConverter))]
            public ColorSpace? ColorSpace = null;

            [JsonConverter(typeof(StringEnumConverter))]
            public CompressionType? Compression = null;

            /// <summary>
            /// These initializers also apply when the object is deserialized, so an omitted Dpi or
            /// quality stays null, like the other fields.
            /// </summary>
            public float? Dpi = null;

            public int? JpegCompressionQuality = null;

            public Color BackgroundColor = null;

            [JsonConverter(typeof(StringEnumConverter))]
            public FlipType? FlipMode = null;

            [JsonConverter(typeof(StringEnumConverter))]
            public RotationType? RotateMode = null;

            public PdfMeta PdfMetadata = null;
            public bool? InStringPlaceholderHintsEnabled = null;

            /// <summary>
            /// Compares every setting by value, and object.Equals on the reference members makes
            /// two nulls match. Assumes s is not null, which the public overload checks first.
            /// </summary>
            protected bool Equals(HiResOutputRendering s)
            {
                return object.Equals(this.BackgroundColor, s.BackgroundColor) && this.ColorSpace == s.ColorSpace &&
                       this.Compression == s.Compression && this.Dpi.Equals(s.Dpi) && this.FileFormat == s.FileFormat &&
                       this.FlipMode == s.FlipMode && this.RotateMode == s.RotateMode &&
                       this.JpegCompressionQuality == s.JpegCompressionQuality &&
                       this.InStringPlaceholderHintsEnabled == s.InStringPlaceholderHintsEnabled &&
                       object.Equals(this.PdfMetadata, s.PdfMetadata);
            }

            /// <summary>
            /// Requires the same runtime type, so an instance of a derived class never equals a
            /// base instance, even with identical fields.
            /// </summary>
            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((HiResOutputRendering) obj);
            }

            /// <summary>
            /// Builds a new instance, with its own new empty PdfMeta, on every call, so a caller
            /// can change it without affecting other configs.
            /// </summary>
            public static HiResOutputRendering GetDefault()
            {
                return new HiResOutputRendering
                {
                    Dpi = 300,
                    FileFormat = Aurigma.GraphicsMill.Codecs.FileFormat.Jpeg,
                    ColorSpace = Aurigma.GraphicsMill.ColorSpace.Rgba32,
                    Compression = CompressionType.Uncompressed,
                    JpegCompressionQuality = 90,
                    BackgroundColor = RgbColor.Transparent,
                    FlipMode = FlipType.None,
                    RotateMode = RotationType.None,
                    InStringPlaceholderHintsEnabled = true,
                    PdfMetadata = new PdfMeta()
                };
            }

            /// <summary>
            /// Covers the same fields that Equals compares, starting from 59*397. For each field it
            /// multiplies by 397 and XORs the field's hash, with 0 for an unset value, so equal
            /// objects hash alike.
            /// </summary>
            public override int GetHashCode()
            {
                return (((((((((unchecked(59 * 397) ^ (this.Dpi.HasValue ? this.Dpi.Value.GetHashCode() : 0)) * 397 ^
                                (this.FileFormat.HasValue ? this.FileFormat.Value.GetHashCode() : 0)) * 397 ^
                               (this.ColorSpace.HasValue ? this.ColorSpace.Value.GetHashCode() : 0)) * 397 ^
                              (this.Compression.HasValue ? this.Compression.Value.GetHashCode() : 0)) * 397 ^
                             (this.JpegCompressionQuality.HasValue ? this.JpegCompressionQuality.Value.GetHashCode() : 0)) * 397 ^
                            (this.BackgroundColor != null ? this.BackgroundColor.GetHashCode() : 0)) * 397 ^
                           (this.FlipMode.HasValue ? this.FlipMode.Value.GetHashCode() : 0)) * 397 ^
                          (this.RotateMode.HasValue ? this.RotateMode.Value.GetHashCode() : 0)) * 397 ^
                         (this.PdfMetadata != null ? this.PdfMetadata.GetHashCode() : 0)) * 397 ^
                        (this.InStringPlaceholderHintsEnabled.HasValue
                            ? this.InStringPlaceholderHintsEnabled.GetHashCode()
                            : 0);
            }
        }

        /// <summary>
        /// Document properties for PDF output; any of them may be null.
        /// </summary>
        public class PdfMeta
        {
            public string Author { get; set; }
            public string Creator { get; set; }
            public string Keywords { get; set; }
            public string Subject { get; set; }
            public string Title { get; set; }

            /// <summary>
            /// Shallow copy; because every member is an immutable string, the copy shares no
            /// mutable state with the source.
            /// </summary>
            public PdfMeta Clone()
            {
                return (PdfMeta) this.MemberwiseClone();
            }

            /// <summary>
            /// Two-argument String.Equals compares ordinally and treats two nulls as equal, so
            /// "Title" and "title" differ.
            /// </summary>
            protected bool Equals(PdfMeta other)
            {
                return String.Equals(Author, other.Author) && String.Equals(Creator, other.Creator) &&
                       String.Equals(Keywords, other.Keywords) && String.Equals(Subject, other.Subject) &&
                       String.Equals(Title, other.Title);
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((PdfMeta) obj);
            }

            /// <summary>
            /// Folds the five properties in declaration order with multiply-by-397 and XOR,
            /// counting a null as 0.
            /// </summary>
            public override int GetHashCode()
            {
                return ((((this.Author != null ? this.Author.GetHashCode() : 0)*397 ^
                          (this.Creator != null ? this.Creator.GetHashCode() : 0))*397 ^
                         (this.Keywords != null ? this.Keywords.GetHashCode() : 0))*397 ^
                        (this.Subject != null ? this.Subject.GetHashCode() : 0))*397 ^
                       (this.Title != null ? this.Title.GetHashCode() : 0);
            }
        }

        /// <summary>
        /// Proof image settings for a surface. The four obsolete watermark fields are still filled
        /// in by GetDefault, are compared and hashed, and are read by WatermarkConfig.GetDefault to
        /// build a text watermark.
        /// </summary>
        public class ProofImageRendering
        {
            [JsonConverter(typeof(FileFormatConverter))]
            public FileFormat? FileFormat = null;

            public bool? SafetyLinesEnabled = null;
            public string CropSafetyLineName = null;


            [Obsolete("Use clientConfig.watermark.visibility.proof config parameter instead.")]
            public bool? WatermarkEnabled = null;

            [Obsolete("Use clientConfig.watermark.text.fontSettings.postScriptName config parameter instead.")]
            public string WatermarkFontPostScriptName = null;

            [Obsolete("Use clientConfig.watermark.text.scale config parameter instead.")]
            public float? WatermarkFontSize = null;

            [Obsolete("Use clientConfig.watermark.text.text config parameter instead.")]
            public string WatermarkText = null;


            public bool? SpineAndFoldingLinesEnabled = null;
            public bool? MockupEnabled = null;

            [JsonConverter(typeof(StringEnumConverter))]
            public FlipType? FlipMode = null;

            [JsonConverter(typeof(StringEnumConverter))]
            public RotationType? RotateMode = null;

            public bool? ShowStubContent = null;

            [JsonConverter(typeof(StringEnumConverter))]
            public ResizeInterpolationMode? InterpolationMode = null;

            public bool? InStringPlaceholderHintsEnabled = null;

            /// <summary>
            /// Creates a new instance on each call and leaves InterpolationMode null.
            /// </summary>
            public static ProofImageRendering GetDefault()
            {
                return new ProofImageRendering()
                {
                    FileFormat = Aurigma.GraphicsMill.Codecs.FileFormat.Gmp,
                    SafetyLinesEnabled = false,
                    CropSafetyLineName = "bleed",
                    WatermarkEnabled = true,
                    WatermarkFontPostScriptName = "ArialMT",
                    WatermarkFontSize = 35,
                    WatermarkText = "watermark",
                    SpineAndFoldingLinesEnabled = true,
                    MockupEnabled = true,
                    FlipMode = FlipType.None,
                    RotateMode = RotationType.None,
                    ShowStubContent = false,
                    InStringPlaceholderHintsEnabled = true,
                };
            }

            /// <summary>
            /// Compares every field. Strings are compared ordinally, and two nullables match when
            /// both are unset or both hold the same value.
            /// </summary>
            protected bool Equals(ProofImageRendering s)
            {
                return this.FileFormat == s.FileFormat && this.SafetyLinesEnabled == s.SafetyLinesEnabled &&
                       string.Equals(this.CropSafetyLineName, s.CropSafetyLineName) &&
                       this.WatermarkEnabled == s.WatermarkEnabled &&
                       string.Equals(this.WatermarkFontPostScriptName, s.WatermarkFontPostScriptName) &&
                       this.WatermarkFontSize.Equals(s.WatermarkFontSize) &&
                       string.Equals(this.WatermarkText, s.WatermarkText) &&
                       this.SpineAndFoldingLinesEnabled == s.SpineAndFoldingLinesEnabled &&
                       this.MockupEnabled == s.MockupEnabled && this.FlipMode == s.FlipMode &&
                       this.RotateMode == s.RotateMode && this.ShowStubContent == s.ShowStubContent &&
                       this.InterpolationMode == s.InterpolationMode && 
                       this.InStringPlaceholderHintsEnabled == s.InStringPlaceholderHintsEnabled;
            }

            public override bool Equals(object obj)
            {
                if (ReferenceEquals(null, obj)) return false;
                if (ReferenceEquals(this, obj)) return true;
                if (obj.GetType() != this.GetType()) return false;
                return Equals((ProofImageRendering) obj);
            }

            /// <summary>
            /// Enums contribute their integer value, and an unset nullable contributes 0 because
            /// Nullable.GetHashCode returns 0 when there is no value.
            /// </summary>
            public override int GetHashCode()
            {
                return ((((((((((((((this.FileFormat.HasValue ? (int) this.FileFormat.Value : 0)*397 ^
                                     this.SafetyLinesEnabled.GetHashCode())*397 ^
                                    (this.CropSafetyLineName != null ? this.CropSafetyLineName.GetHashCode() : 0))*397 ^
                                   this.WatermarkEnabled.GetHashCode())*397 ^
                                  (this.WatermarkFontPostScriptName != null
                                      ? this.WatermarkFontPostScriptName.GetHashCode()
                                      : 0))*397 ^
                                 this.WatermarkFontSize.GetHashCode())*397 ^
                                (this.WatermarkText != null ? this.WatermarkText.GetHashCode() : 0))*397 ^
                               this.SpineAndFoldingLinesEnabled.GetHashCode())*397 ^
                              this.MockupEnabled.GetHashCode())*397 ^
                             (this.FlipMode.HasValue ? (int) this.FlipMode.Value : 0))*397 ^
                            (this.RotateMode.HasValue ? (int) this.RotateMode.Value : 0))*397 ^
                           this.ShowStubContent.GetHashCode())*397 ^
                          (this.InterpolationMode.HasValue ? (int) this.InterpolationMode.Value : 0))*397 ^
                         this.ShowStubContent.GetHashCode())*397 ^
                        (this.InStringPlaceholderHintsEnabled.HasValue
                            ? this.InStringPlaceholderHintsEnabled.GetHashCode()
                            : 0);
            }
        }

        /// <summary>
        /// Settings for one surface, either partial or resolved by GetSurfaceConfig; HiResOutput
        /// maps print area names to their hi-res settings.
        /// </summary>
        public class SurfaceRendering
        {
            public ProofImageRendering ProofImage = new ProofImageRendering();
            /// <summary>
            /// Built with the default comparer, so lookups by print area name are case-sensitive.
            /// </summary>
            public Dictionary<string, HiResOutputRendering> HiResOutput = new Dictionary<string, HiResOutputRendering>();
            public bool HiResOutputToSeparateFiles;

            /// <summary>
            /// Utils.Merge produces the result; the array can hold null, which GetSurfaceConfig
            /// passes when a surface has no partial config.
            /// </summary>
            public static SurfaceRendering Merge(params SurfaceRendering[] configs)
            {
                return Utils.Merge(configs);
            }

            /// <summary>
            /// Mixes the separate-files flag, the proof settings and each HiResOutput key and
            /// value, in enumeration order.
            /// </summary>
            public override int GetHashCode()
            {
                int hash = 61;
                hash = hash*397 ^ HiResOutputToSeparateFiles.GetHashCode();
                hash = hash*397 ^ (ProofImage != null ? ProofImage.GetHashCode() : 0);
                if (HiResOutput != null)
                {
                    foreach (var kv in HiResOutput)
                    {
                        hash = hash*397 ^ kv.Key.GetHashCode();
                        hash = hash*397 ^ kv.Value.GetHashCode();
                    }
                }

                return hash;
            }
        }

        /// <summary>
        /// Null means unset. GetSurfaceConfig puts these instances into the base config it merges,
        /// without copying them first.
        /// </summary>
        public ProofImageRendering DefaultProofRendering = null;
        public HiResOutputRendering DefaultHiResOuputRendering = null;
        /// <summary>
        /// GetSurfaceConfig treats null as false.
        /// </summary>
        public bool? HiResOutputToSeparateFiles = null;
        public bool? HiResOutputChannelContainersToSeparateFiles = null;
        public bool? HiResOutputChannelContainersRenderEmptyPage = null;

        /// <summary>
        /// Example: for a surface with print areas "front" and "back", the base config maps both
        /// names to DefaultHiResOuputRendering and takes DefaultProofRendering as its proof
        /// settings. If PerSurfacePartialConfigs has a key equal to the surface name ignoring case,
        /// that entry goes to Merge as the second config; otherwise null does. Print areas with
        /// duplicate names collapse into one key.
        /// </summary>
        public SurfaceRendering GetSurfaceConfig(Surface surface)
        {
            SurfaceRendering mergedDefaultProofAndHiResConfig = new SurfaceRendering()
            {
                HiResOutputToSeparateFiles = this.HiResOutputToSeparateFiles ?? false,
                ProofImage = this.DefaultProofRendering,
                HiResOutput = new Dictionary<string, HiResOutputRendering>(),
            };

            foreach (var printArea in surface.PrintAreas)
            {
                mergedDefaultProofAndHiResConfig.HiResOutput[printArea.Name] = this.DefaultHiResOuputRendering;
            }

            //Get surface render options
            var perPrintAreaRenderOption = this.PerSurfacePartialConfigs.ContainsKey(surface.Name)
                ? this.PerSurfacePartialConfigs[surface.Name]
                : null;

            return SurfaceRendering.Merge(mergedDefaultProofAndHiResConfig, perPrintAreaRenderOption);
        }

        /// <summary>
        /// Resolves the whole config of the parent surface just to pick one entry. The Dictionary
        /// indexer throws KeyNotFoundException when the merged map has no key equal to the print
        /// area's name.
        /// </summary>
        public HiResOutputRendering GetHiResOutputRendering(PrintArea printArea)
        {
            return GetSurfaceConfig(printArea.ParentSurface).HiResOutput[printArea.Name];
        }

        /// <summary>
        /// Does the same lookup against the given surface rather than printArea.ParentSurface.
        /// </summary>
        public HiResOutputRendering GetHiResOutputRendering(Surface surface, PrintArea printArea)
        {
            return GetSurfaceConfig(surface).HiResOutput[printArea.Name];
        }

        public Dictionary<string, SurfaceRendering> PerSurfacePartialConfigs
        {
            get { return this._perSurfacePartialConfigs; }
            // Keeps an assigned dictionary only if it already uses the ordinal case-insensitive
            // comparer; otherwise it copies the entries into a new one that does. A null value
            // throws because its Comparer is read. Keys that differ only in case throw
            // ArgumentException during the copy.
            set
            {
                this._perSurfacePartialConfigs = value.Comparer.Equals(_perSurfaceConfigsComparer)
                    ? value
                    : new Dictionary<string, SurfaceRendering>(value, _perSurfaceConfigsComparer);
            }
        }

        /// <summary>
        /// Members that are missing from the JSON keep their initializer values, which for the
        /// setting fields is null.
        /// </summary>
        public static RenderingConfig Deserialize(string serializedConfig)
        {
            return JsonConvert.DeserializeObject<RenderingConfig>(serializedConfig);
        }

        public string Serialize()
        {
            // NullValueHandling.Ignore drops every null member, so unset settings are left out of
            // the text and come back as null from Deserialize.
            return JsonConvert.SerializeObject(this, new JsonSerializerSettings() {NullValueHandling = NullValueHandling.Ignore});
        }

        public static RenderingConfig Merge(params RenderingConfig[] configs)
        {
            return Utils.Merge(configs);
        }

        /// <summary>
        /// A complete base config with concrete proof and hi-res defaults and no per-surface
        /// entries; each call builds new nested objects.
        /// </summary>
        public static RenderingConfig GetDefault()
        {
            return new RenderingConfig
            {
                HiResOutputToSeparateFiles = false, //default value,
                HiResOutputChannelContainersToSeparateFiles = false, // default value
                HiResOutputChannelContainersRenderEmptyPage = true, //default value
                DefaultHiResOuputRendering = HiResOutputRendering.GetDefault(),
                DefaultProofRendering = ProofImageRendering.GetDefault()
            };
        }

        /// <summary>
        /// Mixes the two default settings objects, the separate-files flag and each per-surface
        /// entry in enumeration order, using multiply-by-397 and XOR.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 53;
            hashCode = hashCode*397 ^ (DefaultProofRendering != null ? DefaultProofRendering.GetHashCode() : 0);
            hashCode = hashCode*397 ^ (DefaultHiResOuputRendering != null ? DefaultHiResOuputRendering.GetHashCode() : 0);
            hashCode = hashCode*397 ^
                       (this.HiResOutputToSeparateFiles.HasValue ? this.HiResOutputToSeparateFiles.Value.GetHashCode() : 0);
            if (this._perSurfacePartialConfigs != null)
            {
                foreach (var kv in this._perSurfacePartialConfigs)
                {
                    hashCode = hashCode*397 ^ kv.Key.GetHashCode();
                    hashCode = hashCode*397 ^ kv.Value.GetHashCode();
                }
            }

            return hashCode;
        }

        /// <summary>
        /// Ordinal case-insensitive comparer that the PerSurfacePartialConfigs setter requires of
        /// any dictionary assigned to it.
        /// </summary>
        private static readonly StringComparer _perSurfaceConfigsComparer = StringComparer.OrdinalIgnoreCase;
    }
}
