/*
 * Settings for the test container: an ICcConfiguration whose values cover the substitution font,
 * paragraph text, the design image folder and the rest, plus a shortcuts service that returns an
 * empty JSON object and no bytes. A test can change only the properties that have setters; the
 * rest are fixed.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Effects;

namespace CustomersCanvas.Core.Tests
{
    /// <summary>The settings the template converter and the font services read (008 gives them through SpConfiguration).</summary>
    public class TestConfiguration : ICcConfiguration
    {
        public string SubstitutionFontPostScriptName { get; set; } = "ArialMT";
        public bool FontSubstitutionEnabled { get; set; }
        public bool ParagraphTextEnabled => true;
        public bool RasterizeVectorInSmartFrame => false;
        public string DesignImagesPath { get; set; } = System.IO.Path.GetTempPath();
        public bool DefaultPlaceholderCoverModeEnabled => false;
        public double? LogLifetimeToArchiving => null;
        public double? LogLifetimeToRemoving => null;
        public double? LogCleanUpInterval => null;
        public bool SecureModeEnabled => false;
        public bool? DebugScriptModeEnabled => null;
        public bool UnsafeHttpWebApiEnabled => false;
        public SepiaAlgorithm SepiaAlgorithm => default(SepiaAlgorithm);
        /// <summary>
        /// Fonts are listed by PostScript name, the same form as the ArialMT and DejaVuSansMono
        /// names the template tests compare.
        /// </summary>
        public bool LoadFontListAsPostScriptNames { get; set; } = true;
        public string PublicGalleryFolderPath => null;
        public HintingMode Hinting => default(HintingMode);
    }

    /// <summary>Template config shortcuts (008 reads them from a file).</summary>
    public class TestShortcutsService : ITemplateConfigShortcutsService
    {
        /// <summary>
        /// An empty JSON object, so no shortcuts are defined.
        /// </summary>
        public string Get() => "{}";
        public byte[] GetBytes() => new byte[0];
    }
}
