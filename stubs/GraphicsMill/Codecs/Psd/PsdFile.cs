// Stand-in for the imaging library's PSD reader: the file's sections and layer records, read after Adobe's public Photoshop File Formats Specification.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Aurigma.GraphicsMill.Codecs.Psd
{
    /// <summary>Big-endian cursor over the bytes of a PSD/PSB file.</summary>
    internal sealed class PsdStream
    {
        private readonly byte[] _data;

        public PsdStream(byte[] data, int position = 0, int end = -1)
        {
            _data = data;
            Position = position;
            End = end < 0 ? data.Length : end;
        }

        public byte[] Data => _data;
        public int Position { get; set; }
        public int End { get; }
        public bool AtEnd => Position >= End;

        private void Need(int count)
        {
            if (count < 0 || Position + count > End)
                throw new MediaUnsupportedException("The PSD file is truncated or damaged.");
        }

        public byte ReadByte()
        {
            Need(1);
            return _data[Position++];
        }

        public short ReadInt16() => (short)ReadUInt16();

        public ushort ReadUInt16()
        {
            Need(2);
            var v = (ushort)((_data[Position] << 8) | _data[Position + 1]);
            Position += 2;
            return v;
        }

        public int ReadInt32()
        {
            Need(4);
            var v = (_data[Position] << 24) | (_data[Position + 1] << 16) | (_data[Position + 2] << 8) | _data[Position + 3];
            Position += 4;
            return v;
        }

        public long ReadInt64()
        {
            long hi = (uint)ReadInt32();
            long lo = (uint)ReadInt32();
            return (hi << 32) | lo;
        }

        public double ReadDouble() => BitConverter.Int64BitsToDouble(ReadInt64());

        /// <summary>A 4- or 8-byte length, as the PSB variant widens some of them.</summary>
        public int ReadLength(bool wide)
        {
            var length = wide ? ReadInt64() : (uint)ReadInt32();
            if (length < 0 || length > End - Position)
                throw new MediaUnsupportedException("The PSD file is truncated or damaged.");
            return (int)length;
        }

        public byte[] ReadBytes(int count)
        {
            Need(count);
            var result = new byte[count];
            Buffer.BlockCopy(_data, Position, result, 0, count);
            Position += count;
            return result;
        }

        public string ReadAscii(int count) => Encoding.ASCII.GetString(ReadBytes(count));

        public void Skip(int count)
        {
            Need(count);
            Position += count;
        }

        /// <summary>Pascal string (length byte + bytes), padded so that its whole size is a multiple of <paramref name="padding"/>.</summary>
        public string ReadPascalString(int padding)
        {
            var start = Position;
            var length = ReadByte();
            var text = Encoding.GetEncoding("ISO-8859-1").GetString(ReadBytes(length));
            var size = Position - start;
            if (padding > 1 && size % padding != 0)
                Skip(padding - size % padding);
            return text;
        }

        /// <summary>Unicode string: 4-byte count of UTF-16BE code units, then the units.</summary>
        public string ReadUnicodeString()
        {
            var count = ReadInt32();
            if (count < 0 || count > (End - Position) / 2)
                throw new MediaUnsupportedException("The PSD file is truncated or damaged.");
            var text = Encoding.BigEndianUnicode.GetString(ReadBytes(count * 2));
            return text.TrimEnd('\0');
        }
    }

    /// <summary>One channel of a layer: where its compressed data lies in the file.</summary>
    internal sealed class PsdChannel
    {
        public short Id;
        public int Offset;
        public int Length;
    }

    /// <summary>A layer record with its channel data and tagged blocks, as the file holds it.</summary>
    internal sealed class PsdLayerRecord
    {
        public int Top, Left, Bottom, Right;
        public int MaskTop, MaskLeft, MaskBottom, MaskRight;
        public readonly List<PsdChannel> Channels = new List<PsdChannel>();
        public byte Opacity;
        public bool Hidden;
        public string Name;
        public readonly Dictionary<string, byte[]> Blocks = new Dictionary<string, byte[]>();

        public int Width => Right - Left;
        public int Height => Bottom - Top;

        public byte[] GetBlock(params string[] keys)
        {
            foreach (var key in keys)
            {
                if (Blocks.TryGetValue(key, out var data))
                    return data;
            }
            return null;
        }

        /// <summary>0 plain layer, 1 open folder, 2 closed folder, 3 end-of-group divider.</summary>
        public int SectionType
        {
            get
            {
                var data = GetBlock("lsct", "lsdk");
                if (data == null || data.Length < 4)
                    return 0;
                return new PsdStream(data).ReadInt32();
            }
        }
    }

    /// <summary>An extra (alpha or spot) channel of the composite image, with its display information.</summary>
    internal sealed class PsdExtraChannel
    {
        public int Index;
        public string Name;
        public int ColorSpace = -1;
        public ushort[] ColorComponents = new ushort[4];
        public int Kind;
    }

    /// <summary>The parsed file: header, image resources, layers, linked smart-object files and the composite image.</summary>
    internal sealed class PsdFile
    {
        public const int ModeIndexed = 2, ModeRgb = 3, ModeCmyk = 4, ModeLab = 9;

        private static readonly HashSet<string> WideBlockKeys = new HashSet<string>
        {
            "LMsk", "Lr16", "Lr32", "Layr", "Mt16", "Mt32", "Mtrn", "Alph", "FMsk", "lnk2", "FEid", "FXid", "PxSD"
        };

        public byte[] Data;
        public bool IsPsb;
        public int ChannelCount, Width, Height, Depth, ColorMode;
        public byte[] ColorModeData;
        public float DpiX = 72f, DpiY = 72f;
        public byte[] IccProfile;
        public readonly List<PsdLayerRecord> Layers = new List<PsdLayerRecord>();
        public bool HasMergedAlpha;
        public readonly List<PsdExtraChannel> ExtraChannels = new List<PsdExtraChannel>();
        public readonly Dictionary<string, PsdLinkedFile> LinkedFiles = new Dictionary<string, PsdLinkedFile>();
        public int CompositeOffset = -1;

        public int ColorChannelCount
        {
            get
            {
                switch (ColorMode)
                {
                    case ModeRgb:
                    case ModeLab:
                        return 3;
                    case ModeCmyk:
                        return 4;
                    default:
                        return 1;
                }
            }
        }

        public static bool IsPsdSignature(byte[] head)
        {
            return head != null && head.Length >= 4 && head[0] == (byte)'8' && head[1] == (byte)'B' && head[2] == (byte)'P' && head[3] == (byte)'S';
        }

        public static PsdFile Read(byte[] data)
        {
            var file = new PsdFile { Data = data };
            var s = new PsdStream(data);
            if (s.ReadAscii(4) != "8BPS")
                throw new MediaUnsupportedException("The file is not a Photoshop document.");
            var version = s.ReadUInt16();
            if (version != 1 && version != 2)
                throw new MediaUnsupportedException("Unsupported PSD version " + version + ".");
            file.IsPsb = version == 2;
            // The six reserved bytes are skipped without checking.
            s.Skip(6);
            file.ChannelCount = s.ReadUInt16();
            file.Height = s.ReadInt32();
            file.Width = s.ReadInt32();
            file.Depth = s.ReadUInt16();
            file.ColorMode = s.ReadUInt16();

            var colorModeLength = s.ReadLength(false);
            file.ColorModeData = s.ReadBytes(colorModeLength);

            var resourcesLength = s.ReadLength(false);
            file.ReadResources(new PsdStream(data, s.Position, s.Position + resourcesLength));
            s.Skip(resourcesLength);

            var layerSectionLength = s.ReadLength(file.IsPsb);
            var layerSectionEnd = s.Position + layerSectionLength;
            if (layerSectionLength > 0)
                file.ReadLayerAndMaskSection(new PsdStream(data, s.Position, layerSectionEnd));
            s.Position = layerSectionEnd;

            if (!s.AtEnd)
                file.CompositeOffset = s.Position;

            file.AssignExtraChannelIndices();
            return file;
        }

        private void ReadResources(PsdStream s)
        {
            var alphaNames = new List<string>();
            List<string> unicodeAlphaNames = null;
            var displayInfo = new List<PsdExtraChannel>();

            while (s.End - s.Position >= 12)
            {
                var signature = s.ReadAscii(4);
                // A block with any other signature ends the scan, and later resources stay unread.
                if (signature != "8BIM" && signature != "MeSa" && signature != "AgHg" && signature != "PHUT" && signature != "DCSR")
                    break;
                var id = s.ReadUInt16();
                s.ReadPascalString(2);
                var size = s.ReadLength(false);
                var block = new PsdStream(s.Data, s.Position, s.Position + size);
                s.Skip(size);
                if (size % 2 == 1 && !s.AtEnd)
                    s.Skip(1);

                // Only resolution, alpha channel names, display information and the ICC profile
                // are kept; every other resource id is skipped.
                switch (id)
                {
                    case 0x03ED: // ResolutionInfo: fixed 16.16 horizontal, units, ..., vertical, units
                        if (size >= 16)
                        {
                            var h = block.ReadInt32() / 65536f;
                            var hUnit = block.ReadUInt16();
                            block.Skip(2);
                            var v = block.ReadInt32() / 65536f;
                            var vUnit = block.ReadUInt16();
                            DpiX = hUnit == 2 ? h * 2.54f : h;
                            DpiY = vUnit == 2 ? v * 2.54f : v;
                        }
                        break;
                    case 0x03EE: // alpha channel names (Pascal strings)
                        while (!block.AtEnd)
                            alphaNames.Add(block.ReadPascalString(1));
                        break;
                    case 0x0415: // alpha channel names (Unicode strings)
                        unicodeAlphaNames = new List<string>();
                        while (block.End - block.Position >= 4)
                            unicodeAlphaNames.Add(block.ReadUnicodeString());
                        break;
                    case 0x03EF: // DisplayInfo (old): 14 bytes per channel
                        while (block.End - block.Position >= 13)
                        {
                            displayInfo.Add(ReadDisplayInfo(block));
                            if (!block.AtEnd)
                                block.Skip(1);
                        }
                        break;
                    case 0x0435: // DisplayInfo: version, then 13 bytes per channel
                        displayInfo.Clear();
                        block.ReadInt32();
                        while (block.End - block.Position >= 13)
                            displayInfo.Add(ReadDisplayInfo(block));
                        break;
                    case 0x040F:
                        IccProfile = block.ReadBytes(size);
                        break;
                }
            }

            var names = unicodeAlphaNames ?? alphaNames;
            var count = Math.Max(names.Count, displayInfo.Count);
            for (var i = 0; i < count; i++)
            {
                var channel = i < displayInfo.Count ? displayInfo[i] : new PsdExtraChannel();
                channel.Name = i < names.Count ? names[i] : null;
                ExtraChannels.Add(channel);
            }
        }

        private static PsdExtraChannel ReadDisplayInfo(PsdStream s)
        {
            var channel = new PsdExtraChannel { ColorSpace = s.ReadInt16() };
            for (var i = 0; i < 4; i++)
                channel.ColorComponents[i] = s.ReadUInt16();
            // The channel opacity is read and discarded.
            s.ReadUInt16(); // opacity
            channel.Kind = s.ReadByte();
            return channel;
        }

        private void AssignExtraChannelIndices()
        {
            var first = ColorChannelCount + (HasMergedAlpha ? 1 : 0);
            for (var i = 0; i < ExtraChannels.Count; i++)
                ExtraChannels[i].Index = first + i;
        }

        private void ReadLayerAndMaskSection(PsdStream s)
        {
            var layerInfoLength = s.ReadLength(IsPsb);
            var layerInfoEnd = s.Position + layerInfoLength;
            if (layerInfoLength > 0)
                ReadLayerInfo(new PsdStream(s.Data, s.Position, layerInfoEnd));
            s.Position = layerInfoEnd;

            if (s.End - s.Position >= 4)
            {
                var globalMaskLength = s.ReadLength(false);
                // The global layer mask information is skipped unread.
                s.Skip(globalMaskLength);
            }

            // Of the global tagged blocks, only the layer info blocks (when no layers were read
            // before) and the linked file blocks are used; the rest are ignored.
            foreach (var block in ReadTaggedBlocks(s))
            {
                switch (block.Key)
                {
                    case "Lr16":
                    case "Lr32":
                    case "Layr":
                        if (Layers.Count == 0)
                            ReadLayerInfo(new PsdStream(s.Data, block.Offset, block.Offset + block.Length));
                        break;
                    case "lnk2":
                    case "lnk3":
                    case "lnkD":
                        PsdLinkedFile.ReadAll(new PsdStream(s.Data, block.Offset, block.Offset + block.Length), LinkedFiles);
                        break;
                }
            }
        }

        private void ReadLayerInfo(PsdStream s)
        {
            var count = (int)s.ReadInt16();
            if (count < 0)
            {
                count = -count;
                HasMergedAlpha = true;
            }

            for (var i = 0; i < count; i++)
                Layers.Add(ReadLayerRecord(s));

            foreach (var layer in Layers)
            {
                foreach (var channel in layer.Channels)
                {
                    channel.Offset = s.Position;
                    s.Skip(channel.Length);
                }
            }
        }

        private PsdLayerRecord ReadLayerRecord(PsdStream s)
        {
            var layer = new PsdLayerRecord
            {
                Top = s.ReadInt32(),
                Left = s.ReadInt32(),
                Bottom = s.ReadInt32(),
                Right = s.ReadInt32()
            };
            var channelCount = s.ReadUInt16();
            for (var i = 0; i < channelCount; i++)
            {
                var id = s.ReadInt16();
                var length = IsPsb ? (int)s.ReadInt64() : s.ReadInt32();
                layer.Channels.Add(new PsdChannel { Id = id, Length = length });
            }

            if (s.ReadAscii(4) != "8BIM")
                throw new MediaUnsupportedException("The PSD layer record is damaged.");
            // The blend mode and clipping are dropped, so a layer record keeps neither.
            s.Skip(4); // blend mode key
            layer.Opacity = s.ReadByte();
            s.ReadByte(); // clipping
            // Of the flags, only the visibility bit 0x02 is kept.
            var flags = s.ReadByte();
            layer.Hidden = (flags & 0x02) != 0;
            s.ReadByte();

            var extraLength = s.ReadLength(false);
            var extra = new PsdStream(s.Data, s.Position, s.Position + extraLength);
            s.Skip(extraLength);

            var maskLength = extra.ReadLength(false);
            if (maskLength >= 16)
            {
                var mask = new PsdStream(s.Data, extra.Position, extra.Position + maskLength);
                layer.MaskTop = mask.ReadInt32();
                layer.MaskLeft = mask.ReadInt32();
                layer.MaskBottom = mask.ReadInt32();
                layer.MaskRight = mask.ReadInt32();
            }
            // Past the mask rectangle, the mask's default colour, flags and any further mask data
            // are skipped.
            extra.Skip(maskLength);
            // Blending ranges are skipped unread.
            extra.Skip(extra.ReadLength(false)); // blending ranges
            layer.Name = extra.ReadPascalString(4);

            foreach (var block in ReadTaggedBlocks(extra))
            {
                if (!layer.Blocks.ContainsKey(block.Key))
                {
                    var bytes = new byte[block.Length];
                    Buffer.BlockCopy(s.Data, block.Offset, bytes, 0, block.Length);
                    layer.Blocks[block.Key] = bytes;
                }
            }

            var unicodeName = layer.GetBlock("luni");
            if (unicodeName != null && unicodeName.Length >= 4)
                layer.Name = new PsdStream(unicodeName).ReadUnicodeString();

            return layer;
        }

        internal struct TaggedBlock
        {
            public string Key;
            public int Offset;
            public int Length;
        }

        private IEnumerable<TaggedBlock> ReadTaggedBlocks(PsdStream s)
        {
            while (s.End - s.Position >= 12)
            {
                var signature = s.ReadAscii(4);
                if (signature != "8BIM" && signature != "8B64")
                {
                    // Writers differ in how they pad the blocks: look a few bytes on for the next signature.
                    s.Position -= 3;
                    continue;
                }

                var key = s.ReadAscii(4);
                var length = s.ReadLength(IsPsb && WideBlockKeys.Contains(key));
                var block = new TaggedBlock { Key = key, Offset = s.Position, Length = length };
                s.Skip(length);
                if (length % 2 == 1 && !s.AtEnd)
                    s.Skip(1);
                yield return block;
            }
        }

        /// <summary>Decodes one layer channel to 8-bit samples (null when it holds nothing).</summary>
        public byte[] DecodeLayerChannel(PsdLayerRecord layer, PsdChannel channel)
        {
            int width = layer.Width, height = layer.Height;
            if (channel.Id == -2 || channel.Id == -3)
            {
                width = layer.MaskRight - layer.MaskLeft;
                height = layer.MaskBottom - layer.MaskTop;
            }
            if (width <= 0 || height <= 0 || channel.Length < 2)
                return null;

            var s = new PsdStream(Data, channel.Offset, channel.Offset + channel.Length);
            var compression = s.ReadUInt16();
            return DecodePlanes(s, compression, width, height, 1)[0];
        }

        /// <summary>Decodes the composite image's channels to 8-bit samples.</summary>
        public byte[][] DecodeComposite()
        {
            if (CompositeOffset < 0)
                return null;
            var s = new PsdStream(Data, CompositeOffset);
            var compression = s.ReadUInt16();
            return DecodePlanes(s, compression, Width, Height, ChannelCount);
        }

        private byte[][] DecodePlanes(PsdStream s, int compression, int width, int height, int planeCount)
        {
            var bytesPerRow = Depth == 1 ? (width + 7) / 8 : width * (Depth / 8);
            var planes = new byte[planeCount][];

            switch (compression)
            {
                case 0:
                    for (var p = 0; p < planeCount; p++)
                        planes[p] = To8Bit(s.ReadBytes(bytesPerRow * height), width, height, bytesPerRow);
                    break;
                case 1:
                {
                    var rowLengths = new int[planeCount * height];
                    for (var i = 0; i < rowLengths.Length; i++)
                        rowLengths[i] = IsPsb ? s.ReadInt32() : s.ReadUInt16();
                    for (var p = 0; p < planeCount; p++)
                    {
                        var raw = new byte[bytesPerRow * height];
                        for (var y = 0; y < height; y++)
                        {
                            var rowEnd = s.Position + rowLengths[p * height + y];
                            UnpackBits(s, rowEnd, raw, y * bytesPerRow, bytesPerRow);
                            s.Position = rowEnd;
                        }
                        planes[p] = To8Bit(raw, width, height, bytesPerRow);
                    }
                    break;
                }
                case 2:
                case 3:
                {
                    var raw = Inflate(s.Data, s.Position, s.End - s.Position, bytesPerRow * height * planeCount);
                    for (var p = 0; p < planeCount; p++)
                    {
                        var plane = new byte[bytesPerRow * height];
                        Buffer.BlockCopy(raw, p * plane.Length, plane, 0, Math.Max(0, Math.Min(plane.Length, raw.Length - p * plane.Length)));
                        if (compression == 3)
                            Unpredict(plane, width, height, bytesPerRow);
                        planes[p] = To8Bit(plane, width, height, bytesPerRow);
                    }
                    break;
                }
                default:
                    throw new MediaUnsupportedException("Unsupported PSD compression " + compression + ".");
            }
            return planes;
        }

        private static void UnpackBits(PsdStream s, int end, byte[] output, int offset, int count)
        {
            var written = 0;
            while (s.Position < end && written < count)
            {
                var header = (sbyte)s.ReadByte();
                if (header >= 0)
                {
                    var n = Math.Min(header + 1, Math.Min(count - written, end - s.Position));
                    Buffer.BlockCopy(s.Data, s.Position, output, offset + written, n);
                    s.Position += header + 1;
                    written += n;
                }
                else if (header != -128)
                {
                    var value = s.ReadByte();
                    var n = Math.Min(1 - header, count - written);
                    for (var i = 0; i < n; i++)
                        output[offset + written + i] = value;
                    written += n;
                }
            }
        }

        private static byte[] Inflate(byte[] data, int offset, int length, int expected)
        {
            // zlib stream: skip its two header bytes and inflate the raw deflate data.
            using (var input = new MemoryStream(data, offset + 2, Math.Max(0, length - 2)))
            using (var deflate = new DeflateStream(input, CompressionMode.Decompress))
            using (var output = new MemoryStream(expected))
            {
                try
                {
                    deflate.CopyTo(output);
                }
                catch (InvalidDataException)
                {
                    // keep what was inflated before the stream's checksum/trailer
                }
                return output.ToArray();
            }
        }

        private void Unpredict(byte[] plane, int width, int height, int bytesPerRow)
        {
            for (var y = 0; y < height; y++)
            {
                var row = y * bytesPerRow;
                if (Depth == 16)
                {
                    for (var x = 1; x < width; x++)
                    {
                        var i = row + x * 2;
                        var prev = (plane[i - 2] << 8) | plane[i - 1];
                        var value = ((plane[i] << 8) | plane[i + 1]) + prev;
                        plane[i] = (byte)(value >> 8);
                        plane[i + 1] = (byte)value;
                    }
                }
                else if (Depth == 32)
                {
                    for (var x = 1; x < bytesPerRow; x++)
                        plane[row + x] += plane[row + x - 1];
                    // the four bytes of each sample are stored as four planes of the row
                    var shuffled = new byte[bytesPerRow];
                    Buffer.BlockCopy(plane, row, shuffled, 0, bytesPerRow);
                    for (var x = 0; x < width; x++)
                    {
                        for (var b = 0; b < 4; b++)
                            plane[row + x * 4 + b] = shuffled[b * width + x];
                    }
                }
                else
                {
                    for (var x = 1; x < bytesPerRow; x++)
                        plane[row + x] += plane[row + x - 1];
                }
            }
        }

        private byte[] To8Bit(byte[] raw, int width, int height, int bytesPerRow)
        {
            if (Depth == 8)
                return raw;

            var result = new byte[width * height];
            for (var y = 0; y < height; y++)
            {
                var row = y * bytesPerRow;
                for (var x = 0; x < width; x++)
                {
                    byte value;
                    switch (Depth)
                    {
                        case 1:
                            value = (raw[row + x / 8] & (0x80 >> (x % 8))) != 0 ? (byte)0 : (byte)255;
                            break;
                        case 16:
                            // Only the high byte of each 16-bit sample is kept, so 0x12AB gives
                            // 0x12 and the low byte's precision is lost.
                            value = raw[row + x * 2];
                            break;
                        case 32:
                        {
                            var i = row + x * 4;
                            var bits = (raw[i] << 24) | (raw[i + 1] << 16) | (raw[i + 2] << 8) | raw[i + 3];
                            var f = BitConverter.ToSingle(BitConverter.GetBytes(bits), 0);
                            // A float sample is clamped below at 0, raised to the power 1/2.2 and
                            // scaled to 255. For example, 0.5 gives about 0.73, which becomes 186,
                            // and 1.0 or more gives 255.
                            value = (byte)Math.Max(0, Math.Min(255, Math.Round(Math.Pow(Math.Max(0, f), 1 / 2.2) * 255)));
                            break;
                        }
                        default:
                            throw new MediaUnsupportedException("Unsupported PSD bit depth " + Depth + ".");
                    }
                    result[y * width + x] = value;
                }
            }
            return result;
        }
    }

    /// <summary>A file embedded in (or linked from) the document for its smart objects ('lnk2'/'lnk3'/'lnkD' blocks).</summary>
    internal sealed class PsdLinkedFile
    {
        public string Id;
        public byte[] Data;

        public static void ReadAll(PsdStream s, IDictionary<string, PsdLinkedFile> files)
        {
            while (s.End - s.Position >= 8)
            {
                var length = s.ReadInt64();
                if (length <= 0 || length > s.End - s.Position)
                    break;
                var start = s.Position;
                var end = (int)(start + length);
                try
                {
                    var file = Read(new PsdStream(s.Data, start, end));
                    if (file?.Id != null && !files.ContainsKey(file.Id))
                        files[file.Id] = file;
                }
                catch (MediaUnsupportedException)
                {
                    // an item this stand-in cannot read: skip to the next one
                }
                s.Position = end;
                while ((s.Position - start) % 4 != 0 && !s.AtEnd)
                    s.Position++;
            }
        }

        private static PsdLinkedFile Read(PsdStream s)
        {
            var type = s.ReadAscii(4);
            // The version is read and not checked.
            s.ReadInt32(); // version
            var file = new PsdLinkedFile { Id = s.ReadPascalString(1) };
            s.ReadUnicodeString(); // original file name
            s.Skip(8); // file type, creator
            var dataLength = s.ReadInt64();
            if (s.ReadByte() != 0)
            {
                s.ReadInt32(); // descriptor version
                // The descriptor is read only to move past it; its contents are discarded.
                PsdDescriptor.Read(s);
            }
            // Only embedded items of type 'liFD' get Data; for any other type Data stays null.
            if (type == "liFD" && dataLength > 0 && dataLength <= s.End - s.Position)
                file.Data = s.ReadBytes((int)dataLength);
            return file;
        }
    }
}
