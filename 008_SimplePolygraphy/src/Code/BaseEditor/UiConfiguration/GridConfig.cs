/*
 * Grid line settings serialized to JSON, whose nullable fields stay null when a key is absent.
 * GetDefault returns a new enabled grid with black lines, a step of 1 on both axes and a line
 * width of 1.
 */
using Newtonsoft.Json;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
	public class GridConfig
	{
		[JsonProperty("horizontalColor")]
		public string HorizontalColor;

		[JsonProperty("verticalColor")]
		public string VerticalColor;

		[JsonProperty("stepX")]
		public float? StepX;

		[JsonProperty("stepY")]
		public float? StepY;

		[JsonProperty("lineWidthPx")]
		public float? LineWidthPx;

		[JsonProperty("enabled")]
		public bool? Enabled;

		public static GridConfig GetDefault()
		{
			return new GridConfig
			       {
				       HorizontalColor = "black",
				       VerticalColor = "black",
				       StepX = 1f,
				       StepY = 1f,
				       LineWidthPx = 1f,
				       Enabled = true
			       };
		}
	}
}
