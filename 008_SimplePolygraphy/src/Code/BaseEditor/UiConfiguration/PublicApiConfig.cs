/*
 * Extends the editor UI config with a rendering block and turns JSON from the public API into a
 * config object. Deserialize parses the JSON, and when no watermark object is present it builds
 * one from the rendering settings, which still carry the older flat watermark fields.
 * RenderingProperty mirrors flat JSON keys such as hiResOutputDpi and proofImageFileFormat.
 * ToRenderingConfig regroups them into a RenderingConfig with one hi-res output part and one proof
 * image part. GetDefault fills rendering first and then derives the watermark from it, the same
 * order Deserialize follows.
 */
using System;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.Codecs;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using NLog;
using GmColorSpace = Aurigma.GraphicsMill.ColorSpace;
using AjaxControlsCommon = Aurigma.GraphicsMill.AjaxControls.VectorObjects.Common;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
    public class PublicApiConfig : SpUiConfig
    {
        [JsonProperty("rendering")]
        public RenderingProperty Rendering;

        /// <summary>
        /// Returns null for null input or for JSON that deserializes to null, such as the literal
        /// null. Otherwise it returns the parsed config, with Watermark filled in when the JSON
        /// omitted it.
        /// </summary>
        public static PublicApiConfig Deserialize(string data)
        {
            if (data == null)
            {
                return null;
            }

            // AllowNonPublicDefaultConstructor lets Json.NET create objects through a
            // parameterless constructor that is not public, instead of requiring a public one.
            var config = JsonConvert.DeserializeObject<PublicApiConfig>(
                data,
                new JsonSerializerSettings
                {
                    ConstructorHandling = ConstructorHandling.AllowNonPublicDefaultConstructor
                });

            if (config == null)
            {
                return null;
            }

            // The warning is logged whenever the watermark object is absent, whether or not the
            // deprecated fields were sent. The fallback watermark is built from Rendering, and
            // when Rendering is also absent WatermarkConfig.GetDefault receives null.
            if (config.Watermark == null)
            {
                LogManager.GetCurrentClassLogger().Warn(
                    "Rendering.proofImageWatermarkEnabled, rendering.proofImageWatermarkText, rendering.proofImageWatermarkFontSize are deprecated. Use the watermark object instead.");
                config.Watermark = WatermarkConfig.GetDefault(config.Rendering?.ToRenderingConfig());
            }

            return config;
        }

        /// <summary>
        /// The inherited GetDefault is given a factory for PublicApiConfig, and its result is then
        /// completed here. Rendering must be set before Watermark because the watermark defaults
        /// are computed from the rendering config.
        /// </summary>
        public static PublicApiConfig GetDefault()
        {
            var config = GetDefault(() => new PublicApiConfig());
            config.Rendering = RenderingProperty.GetDefault();
            config.Watermark = WatermarkConfig.GetDefault(config.Rendering.ToRenderingConfig());
            
            return config;
        }

        /// <summary>
        /// Flat JSON view of the rendering settings. Keys absent from the JSON leave their fields
        /// unset, and these are copied into RenderingConfig as they are.
        /// </summary>
        public class RenderingProperty
        {
            [JsonProperty("hiResOutputDpi")]
            public float? HiResOutputDpi;

            /// <summary>
            /// Both file formats go through FileFormatConverter, while the other enum fields here
            /// use StringEnumConverter and travel as member names.
            /// </summary>
            [JsonConverter(typeof(FileFormatConverter))]
            [JsonProperty("hiResOutputFileFormat")]
            public FileFormat? HiResOutputFileFormat;

            [JsonConverter(typeof(StringEnumConverter))]
            [JsonProperty("hiResOutputColorSpace")]
            public GmColorSpace? HiResOutputColorSpace;

            [JsonProperty("hiResOutputToSeparateFiles")]
            public bool? HiResOutputToSeparateFiles;

            [JsonProperty("hiResOutputChannelContainersToSeparateFiles")]
            public bool? HiResOutputChannelContainersToSeparateFiles;

            [JsonProperty("hiResOutputChannelContainersRenderEmptyPage")]
            public bool? HiResOutputChannelContainersRenderEmptyPage;

            [JsonProperty("hiResOutputBackgroundColor")]
            public string HiResOutputBackgroundColor;

            [JsonConverter(typeof(StringEnumConverter))]
            [JsonProperty("hiResOutputCompression")]
            public CompressionType? HiResOutputCompression;

            [JsonProperty("hiResOutputJpegCompressionQuality")]
            public int? HiResOutputJpegCompressionQuality;

            [JsonConverter(typeof(StringEnumConverter))]
            [JsonProperty("hiResOutputFlipMode")]
            public Aurigma.GraphicsMill.Transforms.FlipType? HiResOutputFlipMode;

            [JsonConverter(typeof(StringEnumConverter))]
            [JsonProperty("hiResOutputRotateMode")]
            public RotationType? HiResOutputRotateMode;

            [JsonProperty("hiResOutputPdfMetadata")]
            public RenderingConfig.PdfMeta HiResOutputPdfMetadata;

            [JsonConverter(typeof(FileFormatConverter))]
            [JsonProperty("proofImageFileFormat")]
            public FileFormat? ProofImageFileFormat;

            [JsonProperty("proofImageSafetyLinesEnabled")]
            public bool? ProofImageSafetyLinesEnabled;

            [JsonProperty("proofImageCropSafetyLine")]
            public string ProofImageCropSafetyLine;

            /// <summary>
            /// The four obsolete watermark fields are still copied into the proof rendering config.
            /// That config is what WatermarkConfig.GetDefault receives when Deserialize finds no
            /// watermark object.
            /// </summary>
            [Obsolete("Use clientConfig.watermark.visibility.proof config parameter instead.")]
            [JsonProperty("proofImageWatermarkEnabled")]
            public bool? ProofImageWatermarkEnabled;
            [Obsolete("Use clientConfig.watermark.text.fontSettings.postScriptName config parameter instead.")]
            [JsonProperty("proofImageWatermarkFontPostScriptName")]
            public string ProofImageWatermarkFontPostScriptName;
            [Obsolete("Use clientConfig.watermark.text.scale config parameter instead.")]
            [JsonProperty("proofImageWatermarkFontSize")]
            public float? ProofImageWatermarkFontSize;
            [Obsolete("Use clientConfig.watermark.text.text config parameter instead.")]
            [JsonProperty("proofImageWatermarkText")]
            public string ProofImageWatermarkText;

            [JsonProperty("proofImageSpineAndFoldingLinesEnabled")]
            public bool? ProofImageSpineAndFoldingLinesEnabled;

            [JsonProperty("proofImageMockupEnabled")]
            public bool? ProofImageMockupEnabled;

            [JsonProperty("proofImageShowStubContent")]
            public bool? ProofImageShowStubContent;

            [JsonConverter(typeof(StringEnumConverter))]
            [JsonProperty("proofImageFlipMode")]
            public Aurigma.GraphicsMill.Transforms.FlipType? ProofImageFlipMode;

            [JsonConverter(typeof(StringEnumConverter))]
            [JsonProperty("proofImageRotateMode")]
            public RotationType? ProofImageRotateMode;

            [JsonConverter(typeof(StringEnumConverter))]
            [JsonProperty("proofImageInterpolationMode")]
            public Aurigma.GraphicsMill.Transforms.ResizeInterpolationMode? ProofImageInterpolationMode;

            [JsonProperty("proofImageInStringPlaceholderHintsEnabled")]
            public bool? ProofImageInStringPlaceholderHintsEnabled;

            [JsonProperty("hiResOutputInStringPlaceholderHintsEnabled")]
            public bool? HiResOutputInStringPlaceholderHintsEnabled;

            /// <summary>
            /// Hi-res output defaults to 300 dpi CMYK PDF with JPEG compression at quality 90 and a
            /// fully transparent white background. Proofs default to JPEG with crop safety line
            /// "bleed". Channel container flags, PDF metadata, proof interpolation mode and hi-res
            /// in-string hints stay null.
            /// </summary>
            public static RenderingProperty GetDefault()
            {
                return new RenderingProperty
                            {
                                HiResOutputDpi = 300f,
                                HiResOutputFileFormat = FileFormat.Pdf,
                                HiResOutputColorSpace = GmColorSpace.Cmyk,
                                HiResOutputToSeparateFiles = false,
                                HiResOutputBackgroundColor = "rgba(255,255,255,0)",
                                HiResOutputCompression = CompressionType.Jpeg,
                                HiResOutputJpegCompressionQuality = 90,
                                HiResOutputFlipMode = Aurigma.GraphicsMill.Transforms.FlipType.None,
                                HiResOutputRotateMode = RotationType.Rotate0,

                                ProofImageFileFormat = FileFormat.Jpeg,
                                ProofImageSafetyLinesEnabled = false,
                                ProofImageCropSafetyLine = "bleed",

                                ProofImageWatermarkEnabled = true,
                                ProofImageWatermarkFontPostScriptName = "ArialMT",
                                ProofImageWatermarkFontSize = 35,
                                ProofImageWatermarkText = "watermark",

                                ProofImageSpineAndFoldingLinesEnabled = true,
                                ProofImageMockupEnabled = true,
                                ProofImageShowStubContent = false,
                                ProofImageFlipMode = Aurigma.GraphicsMill.Transforms.FlipType.None,
                                ProofImageRotateMode = RotationType.Rotate0,
                                ProofImageInStringPlaceholderHintsEnabled = true,
                            };
            }

            /// <summary>
            /// Creates new objects on each call. The separate-files flags are copied straight
            /// across, and the remaining fields are split between the hi-res and proof parts.
            /// </summary>
            public RenderingConfig ToRenderingConfig()
            {
                return new RenderingConfig
                {
                    HiResOutputToSeparateFiles = HiResOutputToSeparateFiles,
                    HiResOutputChannelContainersToSeparateFiles =
                        HiResOutputChannelContainersToSeparateFiles,
                    HiResOutputChannelContainersRenderEmptyPage =
                        HiResOutputChannelContainersRenderEmptyPage,

                    DefaultHiResOuputRendering = CreateHiResOutputConfig(),

                    DefaultProofRendering = CreateProofImageConfig()
                };
            }

            /// <summary>
            /// Maps each proofImage field one to one, so a null field leaves the matching proof
            /// setting null.
            /// </summary>
            private RenderingConfig.ProofImageRendering CreateProofImageConfig()
            {
                return new RenderingConfig.ProofImageRendering
                {
                    FileFormat = ProofImageFileFormat,
                    SafetyLinesEnabled = ProofImageSafetyLinesEnabled,
                    CropSafetyLineName = ProofImageCropSafetyLine,
                    WatermarkEnabled = ProofImageWatermarkEnabled,
                    WatermarkFontPostScriptName = ProofImageWatermarkFontPostScriptName,
                    WatermarkFontSize = ProofImageWatermarkFontSize,
                    WatermarkText = ProofImageWatermarkText,
                    FlipMode = ProofImageFlipMode,
                    RotateMode = ProofImageRotateMode,
                    SpineAndFoldingLinesEnabled = ProofImageSpineAndFoldingLinesEnabled,
                    MockupEnabled = ProofImageMockupEnabled,
                    ShowStubContent = ProofImageShowStubContent,
                    InterpolationMode = ProofImageInterpolationMode,
                    InStringPlaceholderHintsEnabled = ProofImageInStringPlaceholderHintsEnabled
                };
            }

            private RenderingConfig.HiResOutputRendering
                CreateHiResOutputConfig()
            {
                return new RenderingConfig.HiResOutputRendering
                {
                    Dpi = HiResOutputDpi,
                    FileFormat = HiResOutputFileFormat,
                    ColorSpace = HiResOutputColorSpace,
                    BackgroundColor = HiResOutputBackgroundColor != null
                        ? AjaxControlsCommon.ParseWebColor(HiResOutputBackgroundColor)
                        : null,
                    Compression = HiResOutputCompression,
                    JpegCompressionQuality = HiResOutputJpegCompressionQuality,
                    FlipMode = HiResOutputFlipMode,
                    RotateMode = HiResOutputRotateMode,
                    PdfMetadata = HiResOutputPdfMetadata,
                    InStringPlaceholderHintsEnabled = HiResOutputInStringPlaceholderHintsEnabled
                };
            }
        }
    }
}
