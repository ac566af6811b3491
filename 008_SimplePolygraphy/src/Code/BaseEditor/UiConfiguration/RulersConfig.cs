/*
 * Ruler settings serialized to JSON. GetDefault returns enabled rulers with unit Cm, custom unit
 * scale 1 and origin (0, 0).
 */
using System.Drawing;
using CustomersCanvas.Core.Serialization.Json;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace SimplePolygraphy.Code.BaseEditor.UiConfiguration
{
	public class RulersConfig
	{
		[JsonProperty("enabled")]
		public bool? Enabled;
		[JsonProperty("unit")]
		public UnitProperty? Unit;
		[JsonProperty("customUnitScale")]
		public float? CustomUnitScale;
		[JsonConverter(typeof(PointFConverter))]
		[JsonProperty("origin")]
		public PointF? Origin;

		public static RulersConfig GetDefault()
		{
			return new RulersConfig
			       {
				       Enabled = true,
				       Unit = UnitProperty.Cm,
				       CustomUnitScale = 1,
				       Origin = new PointF(0, 0),
			       };
		}

		/// <summary>
		/// The converter is placed on the enum type itself, so the unit travels as its member name,
		/// such as "Cm", wherever the enum is serialized.
		/// </summary>
		[JsonConverter(typeof(StringEnumConverter))]
		public enum UnitProperty
		{
			Mm = 1,
			Inch = 2,
			Cm = 3,
			Point = 4,
			Custom = 5
		}
	}
}
