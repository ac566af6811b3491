/*
 * Exposes read-only application settings for font substitution, text and placeholder defaults, log
 * lifetimes and cleanup, security and debug switches, image and gallery paths, and sepia and
 * hinting choices. Every member has only a getter, so consumers cannot change values through this
 * interface.
 */
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Effects;

namespace CustomersCanvas.Core
{
    public interface ICcConfiguration
    {
        string SubstitutionFontPostScriptName { get; }
        bool FontSubstitutionEnabled { get; }
        bool ParagraphTextEnabled { get; }
        bool RasterizeVectorInSmartFrame { get; }
        string DesignImagesPath { get; }
        bool DefaultPlaceholderCoverModeEnabled { get; }
        /// <summary>
        /// Nullable, so each of these three can hold no value.
        /// </summary>
        double? LogLifetimeToArchiving { get; }
        double? LogLifetimeToRemoving { get; }
        double? LogCleanUpInterval { get; }
        bool SecureModeEnabled { get; }
        bool? DebugScriptModeEnabled { get;  }
        bool UnsafeHttpWebApiEnabled { get; }
        SepiaAlgorithm SepiaAlgorithm { get; }
        bool LoadFontListAsPostScriptNames { get; }
        string PublicGalleryFolderPath { get; }
        HintingMode Hinting { get; }
    }
}
