// Stand-in for the imaging library: EXIF entries keyed by tag (the low 16 bits of the key), values as arrays.
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.Linq;
using System.IO;
using System.Text;

namespace Aurigma.GraphicsMill.Codecs
{
    public class ExifDictionary
    {
        private readonly Dictionary<int, object[]> _items = new Dictionary<int, object[]>();

        public bool Contains(long key) => _items.ContainsKey(Tag(key));

        public object GetItemArray(long key) => _items.TryGetValue(Tag(key), out var values) ? values : null;

        public void SetItemArray(long key, object[] values) => _items[Tag(key)] = values;

        private static int Tag(long key) => (int)(key & 0xFFFF);

        internal static ExifDictionary FromPropertyItems(IEnumerable<PropertyItem> items)
        {
            var result = new ExifDictionary();
            foreach (var item in items)
            {
                var values = Decode(item.Type, item.Value ?? new byte[0]);
                if (values != null)
                    result._items[item.Id] = values;
            }
            return result;
        }

        /// <summary>Reads the APP1 "Exif" segment of JPEG data (System.Drawing on Mono does not read it from streams); null when there is none.</summary>
        internal static ExifDictionary FromJpeg(byte[] jpeg)
        {
            var position = 2;
            while (position + 4 <= jpeg.Length && jpeg[position] == 0xFF)
            {
                var marker = jpeg[position + 1];
                var length = jpeg[position + 2] << 8 | jpeg[position + 3];
                if (marker == 0xDA || marker == 0xD9)
                    break;
                if (marker == 0xE1 && length > 8 && position + 2 + length <= jpeg.Length && Encoding.ASCII.GetString(jpeg, position + 4, 4) == "Exif")
                {
                    var tiff = new byte[length - 8];
                    Array.Copy(jpeg, position + 10, tiff, 0, tiff.Length);
                    return FromTiffHeader(tiff);
                }
                position += 2 + length;
            }
            return null;
        }

        private static ExifDictionary FromTiffHeader(byte[] tiff)
        {
            var result = new ExifDictionary();
            if (tiff.Length < 8)
                return result;
            var bigEndian = tiff[0] == 0x4D;
            byte[] Bytes(int offset, int count)
            {
                var bytes = new byte[count];
                Array.Copy(tiff, offset, bytes, 0, count);
                return bytes;
            }
            int U16(int o) => bigEndian ? tiff[o] << 8 | tiff[o + 1] : tiff[o + 1] << 8 | tiff[o];
            int U32(int o) => bigEndian ? tiff[o] << 24 | tiff[o + 1] << 16 | tiff[o + 2] << 8 | tiff[o + 3] : tiff[o + 3] << 24 | tiff[o + 2] << 16 | tiff[o + 1] << 8 | tiff[o];
            int[] sizes = { 0, 1, 1, 2, 4, 8, 1, 1, 2, 4, 8, 4, 8 };

            var directories = new Queue<int>();
            directories.Enqueue(U32(4));
            var seen = new HashSet<int>();
            while (directories.Count > 0)
            {
                var ifd = directories.Dequeue();
                if (ifd <= 0 || ifd + 2 > tiff.Length || !seen.Add(ifd))
                    continue;
                var count = U16(ifd);
                for (var i = 0; i < count && ifd + 2 + i * 12 + 12 <= tiff.Length; i++)
                {
                    var e = ifd + 2 + i * 12;
                    int tag = U16(e), type = U16(e + 2), items = U32(e + 4);
                    if (type <= 0 || type >= sizes.Length || items < 0)
                        continue;
                    var size = sizes[type];
                    var total = size * items;
                    var offset = total <= 4 ? e + 8 : U32(e + 8);
                    if (offset < 0 || offset + total > tiff.Length)
                        continue;
                    if (tag == 0x8769 || tag == 0x8825 || tag == 0xA005)
                    {
                        directories.Enqueue(U32(e + 8));
                        continue;
                    }
                    var value = Bytes(offset, total);
                    if (bigEndian && size > 1)
                    {
                        // Rationals are two 4-byte numbers; other types swap whole elements.
                        var element = type == 5 || type == 10 ? 4 : size;
                        for (var k = 0; k < value.Length; k += element)
                            Array.Reverse(value, k, element);
                    }
                    var values = Decode((short)type, value);
                    if (values != null)
                        result._items[tag] = values;
                }
            }
            return result;
        }

        /// <summary>The entries as a JPEG APP1 "Exif" segment (one little-endian IFD), or null when none can be written.</summary>
        internal byte[] ToApp1Segment()
        {
            var entries = _items.Where(pair => !_pointerTags.Contains(pair.Key))
                .Select(pair => Encode(pair.Key, pair.Value)).Where(entry => entry != null)
                .OrderBy(entry => entry.Tag).ToList();
            if (entries.Count == 0)
                return null;
            var tiff = new MemoryStream();
            var w = new BinaryWriter(tiff);
            w.Write((ushort)0x4949); w.Write((ushort)42); w.Write(8u);
            w.Write((ushort)entries.Count);
            var dataOffset = 8 + 2 + entries.Count * 12 + 4;
            var extra = new MemoryStream();
            foreach (var entry in entries)
            {
                w.Write((ushort)entry.Tag); w.Write(entry.Type); w.Write((uint)entry.Count);
                if (entry.Data.Length <= 4)
                {
                    w.Write(entry.Data); w.Write(new byte[4 - entry.Data.Length]);
                }
                else
                {
                    w.Write((uint)(dataOffset + extra.Length));
                    extra.Write(entry.Data, 0, entry.Data.Length);
                    if (extra.Length % 2 == 1) extra.WriteByte(0);
                }
            }
            w.Write(0u);
            extra.WriteTo(tiff);
            var payload = Encoding.ASCII.GetBytes("Exif\0\0").Concat(tiff.ToArray()).ToArray();
            if (payload.Length + 2 > 0xFFFF)
                throw new JpegMarkerException("The EXIF data is too large for a JPEG marker.");
            return new byte[] { 0xFF, 0xE1, (byte)((payload.Length + 2) >> 8), (byte)(payload.Length + 2) }.Concat(payload).ToArray();
        }

        // Offsets to sub-directories of the source file, meaningless once its entries are flattened here.
        private static readonly int[] _pointerTags = { 0x8769, 0x8825, 0xA005, 0x0201 };

        private static object[] Decode(short type, byte[] v)
        {
            switch (type)
            {
                case 1:
                case 7: return v.Cast<object>().ToArray();
                case 2: return new object[] { Encoding.ASCII.GetString(v).TrimEnd('\0') };
                case 3: return Enumerable.Range(0, v.Length / 2).Select(i => (object)BitConverter.ToUInt16(v, i * 2)).ToArray();
                case 4: return Enumerable.Range(0, v.Length / 4).Select(i => (object)BitConverter.ToUInt32(v, i * 4)).ToArray();
                case 9: return Enumerable.Range(0, v.Length / 4).Select(i => (object)BitConverter.ToInt32(v, i * 4)).ToArray();
                case 5: return Enumerable.Range(0, v.Length / 8).Select(i => (object)((double)BitConverter.ToUInt32(v, i * 8) / Math.Max(1u, BitConverter.ToUInt32(v, i * 8 + 4)))).ToArray();
                case 10: return Enumerable.Range(0, v.Length / 8).Select(i => (object)((double)BitConverter.ToInt32(v, i * 8) / Math.Max(1, BitConverter.ToInt32(v, i * 8 + 4)))).ToArray();
                default: return null;
            }
        }

        private sealed class Entry
        {
            public int Tag;
            public ushort Type;
            public int Count;
            public byte[] Data;
        }

        private static Entry Encode(int tag, object[] values)
        {
            if (values == null || values.Length == 0)
                return null;
            if (values[0] is string text)
            {
                var bytes = Encoding.ASCII.GetBytes(text + "\0");
                return new Entry { Tag = tag, Type = 2, Count = bytes.Length, Data = bytes };
            }
            if (values.All(value => value is byte))
            {
                // Single-byte values of a SHORT tag (e.g. orientation) are written as SHORT.
                return new Entry { Tag = tag, Type = 3, Count = values.Length, Data = values.SelectMany(value => BitConverter.GetBytes((ushort)(byte)value)).ToArray() };
            }
            if (values.All(value => value is ushort || value is short))
                return new Entry { Tag = tag, Type = 3, Count = values.Length, Data = values.SelectMany(value => BitConverter.GetBytes(System.Convert.ToUInt16(value))).ToArray() };
            if (values.All(value => value is uint || value is int || value is long))
                return new Entry { Tag = tag, Type = 4, Count = values.Length, Data = values.SelectMany(value => BitConverter.GetBytes(System.Convert.ToUInt32(value))).ToArray() };
            if (values.All(value => value is double || value is float))
                return new Entry
                {
                    Tag = tag, Type = 5, Count = values.Length,
                    Data = values.SelectMany(value => BitConverter.GetBytes((uint)Math.Round(Math.Max(0, System.Convert.ToDouble(value)) * 10000)).Concat(BitConverter.GetBytes(10000u))).ToArray()
                };
            return null;
        }
    }

    public interface IMetadataWriter
    {
        ExifDictionary Exif { get; set; }
    }
}
