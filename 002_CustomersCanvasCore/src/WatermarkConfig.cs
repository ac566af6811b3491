/*
 * Describes a watermark built from optional text and image parts, plus flags for showing it on the
 * canvas and on proofs. GetBytes joins the bytes of the text, image and visibility parts into one
 * sequence, in that order and skipping null parts. The image part adds an ID that
 * Md5Utils.ComputeFileId derives from the watermark file under WatermarkFolderPath. The GetDefault
 * overloads turn the obsolete watermark fields of a proof rendering config into a text watermark,
 * and return null when the watermark flag is unset.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using CustomersCanvas.Core.Convert;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CustomersCanvas.Core
{
    public class WatermarkConfig
    {
        public class WatermarkVisibilityConfig
        {
            public bool Canvas { get; set; }
            public bool Proof { get; set; }

            /// <summary>
            /// Two bytes, one per flag, because BitConverter.GetBytes(bool) yields a single byte.
            /// </summary>
            public byte[] GetBytes()
            {
                var result = new List<byte>();
                result.AddRange(BitConverter.GetBytes(Canvas));
                result.AddRange(BitConverter.GetBytes(Proof));
                return result.ToArray();
            }
        }

        private string _watermarkFolderPath;

        public WatermarkTextConfig Text { get; set; }
        public WatermarkImageConfig Image { get; set; }
        /// <summary>
        /// By default the watermark is hidden on the canvas and shown on proofs.
        /// </summary>
        public WatermarkVisibilityConfig Visibility { get; set; } = new WatermarkVisibilityConfig() {Canvas = false, Proof = true};

        public class WatermarkTextConfig
        {
            public string Text { get; set; }

            public FontSettings FontSettings { get; set; } = new FontSettings();
            public float Scale { get; set; } = 0.28f;
            public float Opacity { get; set; } = 0.1f;

            public byte[] GetBytes()
            {
                var result = new List<byte>();
                // Text and font name are joined before encoding, so a null in either adds nothing;
                // with FontSettings null, only the text, scale and opacity bytes remain.
                result.AddRange(Encoding.UTF8.GetBytes(this.Text + this.FontSettings?.PostScriptName));
                if (this.FontSettings != null)
                {
                    result.AddRange(BitConverter.GetBytes(this.FontSettings.Size));
                    result.AddRange(BitConverter.GetBytes(this.FontSettings.FauxBold));
                    result.AddRange(BitConverter.GetBytes(this.FontSettings.FauxItalic));
                }

                result.AddRange(BitConverter.GetBytes(this.Scale));
                result.AddRange(BitConverter.GetBytes(this.Opacity));
                return result.ToArray();
            }
        }

        public class WatermarkImageConfig
        {
            public string Name { get; set; }
            public bool Repeat { get; set; } = true;
            public float Opacity { get; set; } = 0.1f;

            /// <summary>
            /// The file is located by combining imageFolderPath with Name. Path.Combine throws
            /// ArgumentNullException if either is null, and returns Name alone if Name is rooted.
            /// </summary>
            public byte[] GetBytes(string imageFolderPath)
            {
                var watermarkPath = Path.Combine(imageFolderPath, Name);
                var result = new List<byte>();
                result.AddRange(BitConverter.GetBytes(Repeat));
                result.AddRange(BitConverter.GetBytes(Opacity));
                result.AddRange(Md5Utils.ComputeFileId(watermarkPath));
                return result.ToArray();
            }
        }

        /// <summary>
        /// Returns null unless the default proof rendering sets WatermarkEnabled. When the flag is
        /// true, the result shows text on proofs only, using font size 35 and "ArialMT" for missing
        /// values. When it is false, the result keeps the initializer visibility and has no text or
        /// image.
        /// </summary>
        public static WatermarkConfig GetDefault(RenderingConfig renderingConfig = null)
        {
            if (renderingConfig?.DefaultProofRendering?.WatermarkEnabled != null)
            {
                var proofRendering = renderingConfig.DefaultProofRendering;
                var watermarkConfig = new WatermarkConfig();
                if (proofRendering != null && proofRendering.WatermarkEnabled.HasValue &&
                    proofRendering.WatermarkEnabled.Value)
                {
                    watermarkConfig.Visibility = new WatermarkVisibilityConfig() { Proof = true};
                    watermarkConfig.Text = new WatermarkTextConfig()
                    {
                        Text = proofRendering.WatermarkText,
                        FontSettings = new FontSettings()
                        {
                            Size = proofRendering.WatermarkFontSize ?? 35,
                            PostScriptName = proofRendering.WatermarkFontPostScriptName ?? "ArialMT"
                        },
                        Scale = 0.28f
                    };
                }
                return watermarkConfig;
            }

            return null;
        }

        /// <summary>
        /// Unlike the overload above, this one builds the text watermark whatever the flag's value
        /// and copies the flag into Proof visibility, so false yields text that is hidden on
        /// proofs.
        /// </summary>
        public static WatermarkConfig GetDefault(RenderingConfig.SurfaceRendering surfaceRendering)
        {
            if (surfaceRendering?.ProofImage?.WatermarkEnabled != null)
            {
                var proofRendering = surfaceRendering.ProofImage;
                var watermarkConfig = new WatermarkConfig()
                {
                    Visibility = new WatermarkVisibilityConfig() {Proof = surfaceRendering.ProofImage.WatermarkEnabled.Value}
                };
                watermarkConfig.Text = new WatermarkTextConfig()
                {
                    Text = proofRendering.WatermarkText,
                    FontSettings = new FontSettings()
                    {
                        Size = proofRendering.WatermarkFontSize ?? 35,
                        PostScriptName = proofRendering.WatermarkFontPostScriptName ?? "ArialMT"
                    },
                    Scale = 0.28f
                };
                return watermarkConfig;
            }

            return null;
        }

        [JsonIgnore]
        public string WatermarkFolderPath
        {
            // Falls back to the static DefaultWatermarkFolderPath while no instance path is set;
            // JsonIgnore keeps the path out of JSON.
            get { return this._watermarkFolderPath ?? DefaultWatermarkFolderPath; }
            set { this._watermarkFolderPath = value; }
        }

        public byte[] GetBytes()
        {
            var result = new List<byte>();
            if (Text != null)
            {
                result.AddRange(this.Text.GetBytes());
            }

            if (Image != null)
            {
                result.AddRange(this.Image.GetBytes(WatermarkFolderPath));
            }

            if (Visibility != null)
            {
                result.AddRange(Visibility.GetBytes());
            }

            return result.ToArray();
        }

        /// <summary>
        /// Shared fallback for every instance that has no folder path of its own; null until
        /// assigned.
        /// </summary>
        public static string DefaultWatermarkFolderPath;
    }
}
