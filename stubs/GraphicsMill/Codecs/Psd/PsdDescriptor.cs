// Stand-in for the imaging library's PSD reader: action descriptors and the text engine data, read after Adobe's public Photoshop File Formats Specification.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace Aurigma.GraphicsMill.Codecs.Psd
{
    /// <summary>
    /// An action descriptor: a class id and keyed items. Values are double, int, long, bool, string,
    /// <see cref="PsdUnitValue"/>, <see cref="PsdEnumValue"/>, <see cref="PsdDescriptor"/>, List&lt;object&gt; or byte[].
    /// </summary>
    internal sealed class PsdDescriptor
    {
        public string ClassId;
        public readonly Dictionary<string, object> Items = new Dictionary<string, object>();

        public object this[string key] => Items.TryGetValue(key, out var value) ? value : null;

        public PsdDescriptor GetDescriptor(string key) => this[key] as PsdDescriptor;

        public string GetString(string key) => this[key] as string;

        public double? GetDouble(string key)
        {
            switch (this[key])
            {
                case double d:
                    return d;
                case int i:
                    return i;
                case long l:
                    return l;
                case PsdUnitValue u:
                    return u.Value;
                default:
                    return null;
            }
        }

        public List<object> GetList(string key) => this[key] as List<object>;

        public static PsdDescriptor Read(PsdStream s)
        {
            // The class name string is read and dropped; only the class id key is kept.
            s.ReadUnicodeString(); // name from class id
            var descriptor = new PsdDescriptor { ClassId = ReadKey(s) };
            var count = s.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = ReadKey(s);
                descriptor.Items[key] = ReadValue(s, s.ReadAscii(4));
            }
            return descriptor;
        }

        /// <summary>Reads a descriptor that follows a 4-byte version number (16).</summary>
        public static PsdDescriptor ReadVersioned(PsdStream s)
        {
            // The version is read and not checked, so any value is accepted.
            s.ReadInt32();
            return Read(s);
        }

        private static string ReadKey(PsdStream s)
        {
            var length = s.ReadInt32();
            return s.ReadAscii(length == 0 ? 4 : length);
        }

        private static object ReadValue(PsdStream s, string type)
        {
            switch (type)
            {
                case "obj ":
                    // A reference is read past and stored as null (see ReadReference), so a
                    // descriptor never shows what a reference points to.
                    return ReadReference(s);
                case "Objc":
                case "GlbO":
                    return Read(s);
                case "VlLs":
                {
                    var count = s.ReadInt32();
                    var list = new List<object>(count);
                    for (var i = 0; i < count; i++)
                        list.Add(ReadValue(s, s.ReadAscii(4)));
                    return list;
                }
                case "doub":
                    return s.ReadDouble();
                case "UntF":
                    return new PsdUnitValue { Unit = s.ReadAscii(4), Value = s.ReadDouble() };
                case "UnFl":
                {
                    var unit = s.ReadAscii(4);
                    var count = s.ReadInt32();
                    var list = new List<object>(count);
                    for (var i = 0; i < count; i++)
                        list.Add(new PsdUnitValue { Unit = unit, Value = s.ReadDouble() });
                    return list;
                }
                case "TEXT":
                    return s.ReadUnicodeString();
                case "enum":
                    return new PsdEnumValue { Type = ReadKey(s), Value = ReadKey(s) };
                case "long":
                    return s.ReadInt32();
                case "comp":
                    return s.ReadInt64();
                case "bool":
                    return s.ReadByte() != 0;
                case "type":
                case "GlbC":
                    // For class items only the class id key is kept; their display name is
                    // dropped.
                    s.ReadUnicodeString();
                    return ReadKey(s);
                case "alis":
                case "tdta":
                case "Pth ":
                    // Alias, raw-data and path items come back as undecoded bytes.
                    return s.ReadBytes(s.ReadInt32());
                case "ObAr":
                    return ReadObjectArray(s);
                default:
                    throw new MediaUnsupportedException("Unsupported PSD descriptor item type '" + type + "'.");
            }
        }

        // Object array (used for warp mesh points): version, class, then keyed lists of unit floats.
        private static PsdDescriptor ReadObjectArray(PsdStream s)
        {
            // The version and class name are read and dropped; only the class id and the items are
            // kept.
            s.ReadInt32();
            s.ReadUnicodeString();
            var result = new PsdDescriptor { ClassId = ReadKey(s) };
            var count = s.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                var key = ReadKey(s);
                result.Items[key] = ReadValue(s, s.ReadAscii(4));
            }
            return result;
        }

        private static object ReadReference(PsdStream s)
        {
            var count = s.ReadInt32();
            for (var i = 0; i < count; i++)
            {
                // Each reference part is read past field by field, nothing is collected, and the
                // caller gets null.
                switch (s.ReadAscii(4))
                {
                    case "prop":
                        s.ReadUnicodeString();
                        ReadKey(s);
                        ReadKey(s);
                        break;
                    case "Clss":
                        s.ReadUnicodeString();
                        ReadKey(s);
                        break;
                    case "Enmr":
                        s.ReadUnicodeString();
                        ReadKey(s);
                        ReadKey(s);
                        ReadKey(s);
                        break;
                    case "rele":
                        s.ReadUnicodeString();
                        ReadKey(s);
                        s.ReadInt32();
                        break;
                    case "Idnt":
                    case "indx":
                        s.ReadInt32();
                        break;
                    case "name":
                        s.ReadUnicodeString();
                        ReadKey(s);
                        s.ReadUnicodeString();
                        break;
                }
            }
            return null;
        }
    }

    internal sealed class PsdUnitValue
    {
        public string Unit;
        public double Value;
    }

    internal sealed class PsdEnumValue
    {
        public string Type;
        public string Value;
    }

    /// <summary>
    /// The text engine data of a text layer: a PostScript-like notation of dictionaries (&lt;&lt; /Key value &gt;&gt;),
    /// arrays, names, numbers, booleans and (UTF-16) strings. Dictionaries become Dictionary&lt;string, object&gt;,
    /// arrays List&lt;object&gt;, numbers double, names and strings string.
    /// </summary>
    internal sealed class PsdEngineData
    {
        private readonly byte[] _data;
        private int _pos;

        private PsdEngineData(byte[] data)
        {
            _data = data;
        }

        public static Dictionary<string, object> Parse(byte[] data)
        {
            var parser = new PsdEngineData(data);
            return parser.ReadValue() as Dictionary<string, object>;
        }

        /// <summary>Follows a path of dictionary keys and list indices ("EngineDict", "StyleRun", "RunArray", 0...).</summary>
        public static object Get(object root, params object[] path)
        {
            var current = root;
            foreach (var step in path)
            {
                if (step is string key && current is Dictionary<string, object> dict)
                    current = dict.TryGetValue(key, out var next) ? next : null;
                else if (step is int index && current is List<object> list)
                    current = index >= 0 && index < list.Count ? list[index] : null;
                else
                    return null;
            }
            return current;
        }

        private void SkipWhitespace()
        {
            while (_pos < _data.Length)
            {
                var c = (char)_data[_pos];
                if (c == '%')
                {
                    while (_pos < _data.Length && _data[_pos] != '\n' && _data[_pos] != '\r')
                        _pos++;
                }
                else if (char.IsWhiteSpace(c) || c == '\0')
                {
                    _pos++;
                }
                else
                {
                    break;
                }
            }
        }

        private object ReadValue()
        {
            SkipWhitespace();
            if (_pos >= _data.Length)
                return null;

            var c = (char)_data[_pos];
            if (c == '<' && Peek(1) == '<')
            {
                _pos += 2;
                var dict = new Dictionary<string, object>();
                while (true)
                {
                    SkipWhitespace();
                    if (_pos >= _data.Length)
                        break;
                    if (_data[_pos] == '>' && Peek(1) == '>')
                    {
                        _pos += 2;
                        break;
                    }
                    if (_data[_pos] != '/')
                    {
                        _pos++;
                        continue;
                    }
                    var key = ReadName();
                    dict[key] = ReadValue();
                }
                return dict;
            }
            if (c == '[')
            {
                _pos++;
                var list = new List<object>();
                while (true)
                {
                    SkipWhitespace();
                    if (_pos >= _data.Length)
                        break;
                    if (_data[_pos] == ']')
                    {
                        _pos++;
                        break;
                    }
                    list.Add(ReadValue());
                }
                return list;
            }
            if (c == '(')
                return ReadString();
            if (c == '/')
                return ReadName();

            var token = ReadToken();
            if (token == "true")
                return true;
            if (token == "false")
                return false;
            if (double.TryParse(token, NumberStyles.Float, CultureInfo.InvariantCulture, out var number))
                return number;
            return token;
        }

        private char Peek(int offset) => _pos + offset < _data.Length ? (char)_data[_pos + offset] : '\0';

        private string ReadName()
        {
            _pos++; // '/'
            var start = _pos;
            while (_pos < _data.Length)
            {
                var c = (char)_data[_pos];
                if (char.IsWhiteSpace(c) || c == '/' || c == '[' || c == ']' || c == '<' || c == '>' || c == '(' || c == ')')
                    break;
                _pos++;
            }
            return Encoding.ASCII.GetString(_data, start, _pos - start);
        }

        private string ReadToken()
        {
            var start = _pos;
            while (_pos < _data.Length)
            {
                var c = (char)_data[_pos];
                if (char.IsWhiteSpace(c) || c == '/' || c == '[' || c == ']' || c == '<' || c == '>' || c == '(')
                    break;
                _pos++;
            }
            if (_pos == start)
                _pos++;
            return Encoding.ASCII.GetString(_data, start, _pos - start);
        }

        private string ReadString()
        {
            _pos++; // '('
            var bytes = new List<byte>();
            while (_pos < _data.Length)
            {
                var b = _data[_pos++];
                if (b == '\\' && _pos < _data.Length)
                {
                    bytes.Add(_data[_pos++]);
                    continue;
                }
                if (b == ')')
                    break;
                bytes.Add(b);
            }

            var raw = bytes.ToArray();
            if (raw.Length >= 2 && raw[0] == 0xFE && raw[1] == 0xFF)
                return Encoding.BigEndianUnicode.GetString(raw, 2, (raw.Length - 2) & ~1);
            return Encoding.GetEncoding("ISO-8859-1").GetString(raw);
        }
    }

    internal static class PsdDescriptorColors
    {
        /// <summary>Colour from a descriptor colour object (RGBC, CMYC, Grsc, LbCl, HSBC).</summary>
        public static Color ToColor(PsdDescriptor color)
        {
            if (color == null)
                return null;

            switch (color.ClassId)
            {
                case "CMYC":
                    return PsdColors.Cmyk(
                        Percent(color.GetDouble("Cyn ")), Percent(color.GetDouble("Mgnt")),
                        Percent(color.GetDouble("Ylw ")), Percent(color.GetDouble("Blck")));
                case "Grsc":
                {
                    var v = ToByte(255 - (color.GetDouble("Gry ") ?? 0) * 2.55);
                    return PsdColors.Rgb(v, v, v);
                }
                case "LbCl":
                    return PsdColors.Lab(color.GetDouble("Lmnc") ?? 0, color.GetDouble("A   ") ?? 0, color.GetDouble("B   ") ?? 0);
                case "HSBC":
                    return PsdColors.Hsb(color.GetDouble("H   ") ?? 0, color.GetDouble("Strt") ?? 0, color.GetDouble("Brgh") ?? 0);
                default:
                    // Any class id not matched above, a book colour among them, is read as RGB.
                    // The float items are used when redFloat is present, otherwise Rd/Grn/Bl, and
                    // absent items count as 0, so a colour with none of them comes out black.
                    if (color.Items.ContainsKey("redFloat"))
                    {
                        return PsdColors.Rgb(
                            ToByte((color.GetDouble("redFloat") ?? 0) * 255),
                            ToByte((color.GetDouble("greenFloat") ?? 0) * 255),
                            ToByte((color.GetDouble("blueFloat") ?? 0) * 255));
                    }
                    return PsdColors.Rgb(
                        ToByte(color.GetDouble("Rd  ") ?? 0), ToByte(color.GetDouble("Grn ") ?? 0), ToByte(color.GetDouble("Bl  ") ?? 0));
            }
        }

        private static byte Percent(double? value) => ToByte((value ?? 0) * 2.55);

        internal static byte ToByte(double value) => (byte)Math.Max(0, Math.Min(255, Math.Round(value)));
    }
}
