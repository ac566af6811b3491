/*
 * Converts Margin to and from JSON: it writes four explicit sides, and reads null, a bare number,
 * or an object whose keys are matched case-insensitively, so shorthand input is written back in
 * expanded form.
 */
using System;
using CustomersCanvas.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json.Product
{
	public class MarginConverter : JsonConverter
	{
		public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
		{
			Margin margin = (Margin)value;
			serializer.Serialize(writer, new { Left = margin.Left, Top = margin.Top, Right = margin.Right, Bottom = margin.Bottom });
		}

		public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
		{
			if (reader.TokenType == JsonToken.Null)
			{
				return null;
			}
			// A bare number goes to the single-value Margin constructor.
			if (reader.TokenType == JsonToken.Integer || reader.TokenType == JsonToken.Float)
			{
				return new Margin(serializer.Deserialize<float>(reader));
			}

			// Any other token is read as a JSON object; unknown keys are ignored, and when two
			// keys differ only in case the later one wins.
			JObject jObject = serializer.Deserialize<JObject>(reader);

			float? horizontal = null;
			float? vertical = null;
			float? left = null;
			float? top = null;
			float? right = null;
			float? bottom = null;
			foreach (var property in jObject)
			{
				switch (property.Key.ToLowerInvariant())
				{
					case "horizontal":
						horizontal = property.Value.Value<float>();

						break;
					case "vertical":
						vertical = property.Value.Value<float>();
						break;
					case "left":
						left = property.Value.Value<float>();
						break;
					case "top":
						top = property.Value.Value<float>();
						break;
					case "right":
						right = property.Value.Value<float>();
						break;
					case "bottom":
						bottom = property.Value.Value<float>();
						break;
				}
			}

			// Each side falls back from its own key to the horizontal or vertical shorthand, then
			// to zero: {"horizontal":5,"top":2} gives left 5, top 2, right 5, bottom 0.
			return new Margin(
				left ?? horizontal ?? 0,
				top ?? vertical ?? 0,
				right ?? horizontal ?? 0,
				bottom ?? vertical ?? 0);
		}

		public override bool CanConvert(Type objectType)
		{
			return objectType == typeof(Margin);
		}
	}
}
