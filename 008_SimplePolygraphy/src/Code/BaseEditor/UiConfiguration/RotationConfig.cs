/*
 * Holds the editor's rotation settings, read from JSON with camelCase keys. GetDefault gives a
 * five-degree step, a zero default angle and no preferred angle.
 */
using Newtonsoft.Json;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
	public class RotationConfig
	{
		[JsonProperty("stepAngle")]
		public float? StepAngle;
		[JsonProperty("defaultAngle")]
		public float? DefaultAngle;
        [JsonProperty("preferredAngle")]
        public float? PreferredAngle;

		public static RotationConfig GetDefault()
		{
			return new RotationConfig
			       {
				       StepAngle = 5,
				       DefaultAngle = 0,
                       PreferredAngle = null,
			       };
		}
	}
}
