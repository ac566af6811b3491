/*
 * Extends the base UI configuration with many nullable settings, builds a filled-in default and
 * merges several configs into one. GetDefault fills a new or factory-made instance with preset
 * values. Merge drops null configs, hands the rest to Utils.Merge, then recomputes FontList with
 * FontList.Merge, so font lists are combined by that method's override rules rather than by
 * Utils.Merge. The nullable fields let a partial config leave a setting unset.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using CustomersCanvas.Core;
using SimplePolygraphy.Code.BaseEditor.UiConfiguration.ItemConfig;
using System.Linq;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
    /// <summary>
    /// Extended ui configuration.
    /// </summary>
    public class SpUiConfig : UiConfig
    {
        /// <summary>
        /// Product theme configs by name.
        /// </summary>
        new public Dictionary<string, ProductThemeConfig> ProductThemes = new Dictionary<string, ProductThemeConfig>();

        /// <summary>
        /// Return configuration SpUiConfig with predefined properties
        /// </summary>
        /// <param name="factory">The SpUiConfig factory.</param>
        public static T GetDefault<T>(System.Func<T> factory = null)
            where T : SpUiConfig
        {
            // With no factory, or with a factory that returns null, a plain SpUiConfig is filled
            // instead. A given factory lets callers start from their own subclass.
            var result = (factory != null ? factory() : null) ?? new SpUiConfig();
            result.DefaultLanguage = "en";
            result.Canvas = CanvasConfig.GetDefault();
            result.Grid = GridConfig.GetDefault();
            result.ViolationWarningsSettings = ViolationWarningsSettingsConfig.GetDefault();
            result.Watermark = WatermarkConfig.GetDefault();
            result.StubImages = StubImagesConfig.GetDefault();
            result.AlignToSafetyLineName = "bleed";
            result.NewImageName = null;
            result.InitialMode = Mode.Simple;
            result.CanvasOnlyMode = false;
            result.LoadUserInfoButtonEnabled = false;
            result.ImageEditorEnabled = true;
            result.AutoLoadUserInfo = false;
            result.DeleteItemConfirmationEnabled = false;
            result.SpellCheckEnabled = false;
            result.VariableItemsMaskSymbol = "%";
            result.RevertProductConfirmationEnabled = true;
            result.RestoreProductOnReloadEnabled = false;
            result.UploaderType = BaseEditor.UiConfiguration.UploaderType.Gallery;
            result.RotateAlgorithm = null;
            result.ArbitraryResizeForImageItemEnabled = false;
            // The default font list uses the single-list shape, so SystemFonts and AppFonts stay
            // null.
            result.FontList = new FontList()
            {
                SingleFontList = new[]
                {
                    "Arial", "Courier New", "Comic Sans MS", "Franklin Gothic Medium", "Georgia", "Impact", "Lucida Console", "Palatino Linotype", "Tahoma",
                    "Times New Roman"
                }
            };
            result.FontListMode = BaseEditor.UiConfiguration.FontListMode.Advanced;
            result.GalleryOnly = false;
            result.DefaultItemsConfig = new DefaultItemsConfig();

            return (T)result;
        }

        public Dictionary<string, object> UserInfo;

        public Dictionary<string, object> PerSurfaceConfiguration = new Dictionary<string, object>();
        public string DefaultLanguage;
        public CanvasConfig Canvas;
        public GridConfig Grid;
        public ViolationWarningsSettingsConfig ViolationWarningsSettings;
        public WatermarkConfig Watermark;
        public StubImagesConfig StubImages;
        public string AlignToSafetyLineName;
        public string NewImageName;
        public Mode? InitialMode;
        public bool? CanvasOnlyMode;
        public bool? LoadUserInfoButtonEnabled;
        public bool? ImageEditorEnabled;
        public bool? AutoLoadUserInfo;
        public bool? DeleteItemConfirmationEnabled;
        public bool? SpellCheckEnabled;
        public string DefaultAssetSelectWidget;
        public string VariableItemsMaskSymbol;
        public bool? RevertProductConfirmationEnabled;
        public bool? RestoreProductOnReloadEnabled;
        public UploaderType? UploaderType;
        public RotationAlgorithm? RotateAlgorithm;
        public bool? ArbitraryResizeForImageItemEnabled;
        /// <summary>
        /// In JSON this field may be either an object with the three lists or a bare array of
        /// names, which FontListConverter turns into SingleFontList.
        /// </summary>
        [JsonConverter(typeof(FontListConverter))]
        public FontList FontList;
        public FontListMode? FontListMode;
        public JObject AssetSources;
        public JObject Widgets;
        public DefaultItemsConfig DefaultItemsConfig;
        public bool? GalleryOnly;
        public string DefaultProductTheme;

        public static SpUiConfig Merge(params SpUiConfig[] configs)
        {
            return Merge((IEnumerable<SpUiConfig>)configs);
        }

        public static new SpUiConfig Merge(IEnumerable<SpUiConfig> configs)
        {
            // Null configs are removed first, so neither Utils.Merge nor the FontList selection
            // below sees a null. The array also lets the configs be enumerated twice.
            configs = configs.Where(c => c != null).ToArray();
            var merged = Utils.Merge(configs);
            if (merged != null)
            {
                // Later configs override earlier ones. If the first config has SystemFonts and
                // AppFonts and the second has only a SingleFontList, the result keeps just that
                // single list. A later SystemFonts alone replaces the system list, clears
                // SingleFontList and keeps any earlier AppFonts. The first non-null FontList is
                // the accumulator and is changed in place.
                merged.FontList = FontList.Merge(configs.Select(c => c.FontList));
            }

            return merged;
        }
    }
}
