/*
 * Keeps its own image format and resolution and, when ImageExportOptions is set, mirrors each
 * assignment into that DashboardCommon options object, converting the web format enum to the
 * common one. Both values are also published as the JSON properties "format" and "resolution".
 * Assign copies them from another instance through the setters, so the mirroring applies there
 * too.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using DevExpress.DashboardCommon;
using DevExpress.DashboardWeb.Native;

namespace DevExpress.DashboardWeb {
    /// <summary>
    /// This class is now obsolete. Use the <see cref="DevExpress.DashboardCommon.DashboardImageExportOptions">DashboardImageExportOptions</see> class from the DevExpress.DashboardCommon namespace instead. 
    /// </summary>
    [Obsolete("The DashboardImageExportOptions class is obsolete now. Use the DashboardImageExportOptions class from the DevExpress.DashboardCommon namespace instead. To learn more, see the following KB article: https://kb.example/T488764")]
    public class ImageFormatExportOptions : OptionsBase {
        const DashboardExportImageFormat DefaultFormat = DashboardExportImageFormat.Png;
        const int DefaultResolution = 96;

        DashboardExportImageFormat format;
        /// <summary>
        /// Starts at 96, matching DefaultValue(DefaultResolution), so a new instance reports 96
        /// before any assignment.
        /// </summary>
        int resolution = DefaultResolution;

        /// <summary>
        /// Maps Png to Png, Gif to Gif and Jpg to Jpeg; any other value falls back to Png.
        /// </summary>
        DevExpress.DashboardCommon.DashboardExportImageFormat ConvertExportImageFormat(DashboardExportImageFormat webImageFormat) {
            switch (webImageFormat) {
                case DashboardExportImageFormat.Png:
                    return DevExpress.DashboardCommon.DashboardExportImageFormat.Png;
                case DashboardExportImageFormat.Gif:
                    return DevExpress.DashboardCommon.DashboardExportImageFormat.Gif;
                case DashboardExportImageFormat.Jpg:
                    return DevExpress.DashboardCommon.DashboardExportImageFormat.Jpeg;
                default:
                    return DevExpress.DashboardCommon.DashboardExportImageFormat.Png;
            }
        }

        /// <summary>
        /// Mirroring target. While it is null the setters update only the local fields, and setting
        /// it later does not copy values already stored.
        /// </summary>
        internal DashboardImageExportOptions ImageExportOptions { get; set; }

        /// <summary>
        /// This property is now obsolete. Use the DashboardImageExportOptions.Format property instead.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the DashboardImageExportOptions.Format property instead. To learn more, see the following KB article: https://kb.example/T488764")
        ]
        [
        DevExpressDashboardWebWebFormsLocalizedDescription("ImageFormatExportOptionsFormat"),
        DefaultValue(DefaultFormat),
        NotifyParentProperty(true)
        ]
        public DashboardExportImageFormat Format {
            get { return format; }
            set {
                // The field is written first so Format reads back the new value even with no
                // target attached; for example, setting Jpg stores Jpg here and Jpeg on the
                // target.
                format = value;
                if (ImageExportOptions != null)
                    ImageExportOptions.Format = ConvertExportImageFormat(value);
            }
        }
        /// <summary>
        /// This property is now obsolete. Use the DashboardImageExportOptions.Resolution property instead.
        /// </summary>
        [
        Obsolete("This property is obsolete now. Use the DashboardImageExportOptions.Resolution property instead. To learn more, see the following KB article: https://kb.example/T488764")
        ]
        [
        DevExpressDashboardWebWebFormsLocalizedDescription("ImageFormatExportOptionsResolution"),
        DefaultValue(DefaultResolution),
        NotifyParentProperty(true)
        ]
        public int Resolution {
            get { return resolution; }
            set {
                // Copied unchanged, with no range check here; for example, 300 goes to both the
                // field and the target.
                resolution = value;
                if (ImageExportOptions != null)
                    ImageExportOptions.Resolution = value;
            }
        }

        /// <summary>
        /// The lambdas read Format and Resolution each time they are invoked, so they give the
        /// current values rather than ones captured at this call.
        /// </summary>
        protected override void PrepareJSonPropertyInfo(List<JSONPropertyInfo> jSonPropertyInfo) {
            jSonPropertyInfo.Add(new JSONPropertyInfo("format", () => Format));
            jSonPropertyInfo.Add(new JSONPropertyInfo("resolution", () => Resolution));
        }

        /// <summary>
        /// Copies only from another ImageFormatExportOptions; null or any other OptionsBase type
        /// leaves this instance unchanged. The ImageExportOptions target itself is not copied.
        /// </summary>
        public override void Assign(OptionsBase options) {
            ImageFormatExportOptions obj = options as ImageFormatExportOptions;
            if (obj != null) {
                Format = obj.Format;
                Resolution = obj.Resolution;
            }
        }
    }
}
