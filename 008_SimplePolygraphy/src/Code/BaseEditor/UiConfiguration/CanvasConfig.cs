/*
 * Holds the canvas display settings that are serialized to JSON under camel-case keys, and
 * GetDefault supplies a starting set. Every field is a string, a nullable value or an object
 * reference, so a key absent from the JSON stays null and can be told apart from an explicit false
 * or zero. GetDefault builds a fresh object on each call and fills the rulers, snap lines and
 * rotation sub-objects from their own GetDefault methods. Callers may therefore change the result
 * without affecting later defaults.
 */
using System.Drawing;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using Newtonsoft.Json;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
	public class CanvasConfig
	{
		[JsonProperty("containerColor")]
		public string ContainerColor;
        [JsonProperty("color")]
        public string Color;
        [JsonProperty("shadowEnabled")]
        public bool? ShadowEnabled;
        [JsonProperty("paddingPct")]
        public int? PaddingPct;
        
        [JsonProperty("zoomStep")]
        public float? ZoomStep;
        [JsonProperty("pinchZoomEnabled")]
        public bool? PinchZoomEnabled;
        [JsonProperty("maskedPlaceholderUnderscoreEnabled")]
        public bool? MaskedPlaceholderUnderscoreEnabled;
        [JsonProperty("canvasItemHoverEnabled")]
        public bool? CanvasItemHoverEnabled;
        
        /// <summary>
        /// These nested settings objects are null when the JSON omits them; GetDefault always sets
        /// them.
        /// </summary>
        [JsonProperty("rulers")]
        public RulersConfig Rulers;
        [JsonProperty("snapLines")]
        public SnapLinesConfig SnapLines;
        [JsonProperty("rotation")]
        public RotationConfig Rotation;
        
        [JsonProperty("suppressOutOfRegionManipulation")]
        public bool? SuppressOutOfRegionManipulation;
        
        [JsonProperty("violationWarningButtonsEnabled")]
        public bool? ViolationWarningButtonsEnabled;
        
        [JsonProperty("qualityChangeContainersEnabled")]
        public bool? QualityChangeContainersEnabled;
        
        [JsonProperty("floatingItemToolbarEnabled")]
        public bool? FloatingItemToolbarEnabled;
        
        [JsonProperty("autoItemSelectionEnabled")]
        public bool? AutoItemSelectionEnabled;
        [JsonProperty("multipleObjectsUpdateOptimizationEnabled")]
        public bool? MultipleObjectsUpdateOptimizationEnabled;
        
        [JsonProperty("autoPlaceholderEditModeEnabled")]
        public bool? AutoPlaceholderEditModeEnabled;
        
        [JsonProperty("showGrid")]
        public bool? ShowGrid;
        
        [JsonProperty("showSafetyLines")]
        public bool? ShowSafetyLines;
        
        [JsonProperty("showSnapLines")]
        public bool? ShowSnapLines;

        /// <summary>
        /// Leaves both color fields, the grid, safety-line and snap-line display flags,
        /// MultipleObjectsUpdateOptimizationEnabled and AutoPlaceholderEditModeEnabled null.
        /// FloatingItemToolbarEnabled is set to null explicitly, which has the same result as
        /// omitting it.
        /// </summary>
        public static CanvasConfig GetDefault()
		{
			return new CanvasConfig
			       {
                       ShadowEnabled = true,
                       PaddingPct = 10,
			           ZoomStep = 0.15f,
			           PinchZoomEnabled = true,
			           MaskedPlaceholderUnderscoreEnabled = true,
			           CanvasItemHoverEnabled = false,
			           Rulers = RulersConfig.GetDefault(),
			           SnapLines = SnapLinesConfig.GetDefault(),
			           Rotation = RotationConfig.GetDefault(),
			           FloatingItemToolbarEnabled = null,
                       SuppressOutOfRegionManipulation = true,
			           ViolationWarningButtonsEnabled = false,
			           QualityChangeContainersEnabled = false,
			           AutoItemSelectionEnabled = false,
			       };
		}
	}
}
