// Stand-in for the vector-object library: JSON of the imaging library's colours (an object per colour; web colour strings are read too).
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer
{
    /// <summary>
    /// Writes a colour as an object with its colour space and channels (0..255), e.g.
    /// {"colorSpace":"Rgb","r":255,"g":0,"b":0,"a":255}, {"colorSpace":"Cmyk","c":0,"m":0,"y":0,"k":255,"a":255},
    /// {"colorSpace":"Grayscale","l":128,"a":255}, {"colorSpace":"Spot","ink":"Gold","tint":255,"alternative":{...},"a":255};
    /// "profile":true marks a colour that carried an ICC profile. Reads these objects and web colour strings
    /// ("rgb(...)", "cmyk(...)", "#rrggbb"...). A colour that carried a profile gets, on reading, the profile given
    /// for its colour space, else the colour management's one.
    /// </summary>
    public class ColorConverter : JsonConverter
    {
        private readonly ColorManagement _colorManagement;
        private readonly ColorProfile _rgbProfile;
        private readonly ColorProfile _cmykProfile;

        public ColorConverter(ColorManagement colorManagement, ColorProfile rgbProfile = null, ColorProfile cmykProfile = null)
        {
            _colorManagement = colorManagement;
            _rgbProfile = rgbProfile;
            _cmykProfile = cmykProfile;
        }

        public override bool CanConvert(Type objectType)
        {
            return typeof(Color).IsAssignableFrom(objectType);
        }

        public override void WriteJson(JsonWriter writer, object value, Newtonsoft.Json.JsonSerializer serializer)
        {
            var color = value as Color;
            if (color == null)
            {
                writer.WriteNull();
                return;
            }
            ToJObject(color).WriteTo(writer);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, Newtonsoft.Json.JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            switch (token.Type)
            {
                case JTokenType.Null:
                case JTokenType.Undefined:
                    return null;
                case JTokenType.String:
                    var text = token.Value<string>();
                    return string.IsNullOrWhiteSpace(text) ? null : Common.ParseWebColor(text);
                case JTokenType.Object:
                    return FromJObject((JObject)token);
                default:
                    throw new JsonSerializationException(string.Format("Unexpected token {0} for a colour at {1}.", token.Type, token.Path));
            }
        }

        private static JObject ToJObject(Color color)
        {
            var result = new JObject();
            var spot = color as SpotColor;
            if (spot != null)
            {
                result["colorSpace"] = "Spot";
                result["ink"] = spot.Ink.Name;
                result["tint"] = spot.Tint;
                result["alternative"] = ToJObject(spot.Ink.AlternativeColor);
            }
            else if (color is RgbColor rgb)
            {
                result["colorSpace"] = "Rgb";
                result["r"] = rgb.R;
                result["g"] = rgb.G;
                result["b"] = rgb.B;
            }
            else if (color is CmykColor cmyk)
            {
                result["colorSpace"] = "Cmyk";
                result["c"] = cmyk.C;
                result["m"] = cmyk.M;
                result["y"] = cmyk.Y;
                result["k"] = cmyk.K;
            }
            else if (color is GrayscaleColor gray)
            {
                result["colorSpace"] = "Grayscale";
                result["l"] = gray.L;
            }
            else
            {
                throw new JsonSerializationException(string.Format("Colour type {0} is not supported.", color.GetType()));
            }
            result["a"] = color.A;
            if (color.Profile != null)
                result["profile"] = true;
            return result;
        }

        private Color FromJObject(JObject json)
        {
            Func<string, byte> channel = name => json[name]?.Value<byte>() ?? 0;
            var alpha = json["a"]?.Value<byte>() ?? 255;
            Color result;
            switch ((json["colorSpace"]?.Value<string>() ?? "").ToLowerInvariant())
            {
                case "rgb":
                    result = new RgbColor(channel("r"), channel("g"), channel("b"), alpha);
                    break;
                case "cmyk":
                    result = new CmykColor(channel("c"), channel("m"), channel("y"), channel("k"), alpha);
                    break;
                case "grayscale":
                    result = new GrayscaleColor(channel("l"), alpha);
                    break;
                case "spot":
                    var alternative = json["alternative"] as JObject;
                    if (alternative == null)
                        throw new JsonSerializationException("A spot colour needs its alternative colour.");
                    result = new SpotColor(new Ink(json["ink"]?.Value<string>(), FromJObject(alternative)), channel("tint")) { A = alpha };
                    break;
                default:
                    throw new JsonSerializationException(string.Format("Unknown colour space in {0}.", json.ToString(Formatting.None)));
            }

            if (json["profile"]?.Value<bool>() == true)
            {
                var own = result.ColorSpace == ColorSpace.Cmyk ? _cmykProfile : result.ColorSpace == ColorSpace.Rgb ? _rgbProfile : null;
                result.Profile = own ?? ColorManagement.GetProfile(_colorManagement, result.ColorSpace);
            }
            return result;
        }
    }
}
