// Stand-in for the vector-object library: reads family, style and PostScript names from the 'name' table of TrueType/OpenType files and collections.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Aurigma.GraphicsMill.AjaxControls.VectorObjects
{
    public static class FontFileReader
    {
        private const uint TrueTypeCollectionTag = 0x74746366; // 'ttcf'
        private static readonly string[] _extensions = { ".ttf", ".otf", ".ttc", ".otc" };

        public static bool IsFontFile(string path)
        {
            return _extensions.Contains(System.IO.Path.GetExtension(path)?.ToLowerInvariant());
        }

        /// <summary>All faces of a font file (several for a collection); an unreadable file gives none.</summary>
        public static IList<FontData> ReadFonts(string path, bool system)
        {
            var result = new List<FontData>();
            try
            {
                using (var reader = new BinaryReader(File.OpenRead(path)))
                {
                    var offsets = new List<uint>();
                    if (ReadUInt32(reader) == TrueTypeCollectionTag)
                    {
                        ReadUInt32(reader); // version
                        var count = ReadUInt32(reader);
                        for (var i = 0; i < count; i++)
                            offsets.Add(ReadUInt32(reader));
                    }
                    else
                    {
                        offsets.Add(0);
                    }

                    for (var i = 0; i < offsets.Count; i++)
                    {
                        var names = ReadNames(reader, offsets[i]);
                        if (names == null)
                            continue;
                        names.TryGetValue(1, out var family);
                        names.TryGetValue(2, out var style);
                        names.TryGetValue(6, out var postScriptName);
                        names.TryGetValue(4, out var fullName);
                        if (string.IsNullOrEmpty(family))
                            continue;
                        result.Add(new FontData
                        {
                            Family = family,
                            Style = string.IsNullOrEmpty(style) ? "Regular" : style,
                            PostScriptName = string.IsNullOrEmpty(postScriptName)
                                ? (fullName ?? family + " " + style).Replace(" ", string.Empty)
                                : postScriptName,
                            FullName = fullName,
                            FilePath = path,
                            FaceIndex = i,
                            System = system
                        });
                    }
                }
            }
            catch (Exception ex) when (ex is IOException || ex is UnauthorizedAccessException || ex is ArgumentException)
            {
                Configuration.Logger.Warning(string.Format("Unable to read font file {0}.", path), ex);
            }
            return result;
        }

        /// <summary>Name records by name id, preferring Windows English, then any Windows, Unicode, then Macintosh Roman.</summary>
        private static Dictionary<int, string> ReadNames(BinaryReader reader, uint fontOffset)
        {
            var stream = reader.BaseStream;
            stream.Position = fontOffset + 4;
            var tableCount = ReadUInt16(reader);
            stream.Position += 6;
            uint nameOffset = 0;
            for (var i = 0; i < tableCount; i++)
            {
                var tag = ReadUInt32(reader);
                ReadUInt32(reader); // checksum
                var offset = ReadUInt32(reader);
                ReadUInt32(reader); // length
                if (tag == 0x6E616D65) // 'name'
                    nameOffset = offset;
            }
            if (nameOffset == 0)
                return null;

            stream.Position = nameOffset;
            ReadUInt16(reader); // format
            var count = ReadUInt16(reader);
            var stringOffset = nameOffset + ReadUInt16(reader);
            var best = new Dictionary<int, Tuple<int, string>>();
            for (var i = 0; i < count; i++)
            {
                int platform = ReadUInt16(reader), encoding = ReadUInt16(reader), language = ReadUInt16(reader);
                int nameId = ReadUInt16(reader), length = ReadUInt16(reader), offset = ReadUInt16(reader);
                var rank = platform == 3 && language == 0x409 ? 0 : platform == 3 ? 1 : platform == 0 ? 2 : platform == 1 && encoding == 0 && language == 0 ? 3 : -1;
                if (rank < 0 || (best.TryGetValue(nameId, out var found) && found.Item1 <= rank))
                    continue;

                var position = stream.Position;
                stream.Position = stringOffset + offset;
                var bytes = reader.ReadBytes(length);
                stream.Position = position;
                var text = (platform == 1 ? Encoding.GetEncoding("ISO-8859-1") : Encoding.BigEndianUnicode).GetString(bytes).Trim('\0', ' ');
                if (text.Length > 0)
                    best[nameId] = Tuple.Create(rank, text);
            }
            return best.ToDictionary(p => p.Key, p => p.Value.Item2);
        }

        private static ushort ReadUInt16(BinaryReader reader)
        {
            var b = reader.ReadBytes(2);
            if (b.Length < 2)
                throw new IOException("Unexpected end of font file.");
            return (ushort)(b[0] << 8 | b[1]);
        }

        private static uint ReadUInt32(BinaryReader reader)
        {
            return (uint)ReadUInt16(reader) << 16 | ReadUInt16(reader);
        }
    }
}
