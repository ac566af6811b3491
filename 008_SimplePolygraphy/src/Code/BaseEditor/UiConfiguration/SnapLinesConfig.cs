/*
 * Snap line settings serialized to JSON. GetDefault returns a new enabled set with color
 * "rgb(255,0,255)" and tolerance 5.
 */
using Newtonsoft.Json;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
	public class SnapLinesConfig
	{
		[JsonProperty("enabled")]
		public bool? Enabled;
		[JsonProperty("color")]
		public string Color;
		[JsonProperty("tolerance")]
		public float? Tolerance;

		public static SnapLinesConfig GetDefault()
		{
			return new SnapLinesConfig
			       {
				       Enabled = true,
				       Color = "rgb(255,0,255)", //255 0 255
				       Tolerance = 5.0f
			       };
		}
	}
}
