// Stand-in for the imaging library's IDML reader: the package's zip container, read through its central directory (PKWARE's public APPNOTE).
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Text;

namespace Aurigma.GraphicsMill.Codecs.Idml
{
    /// <summary>
    /// Reads the entries of a zip file: stored or deflated (DeflateStream, which System.dll holds, so the
    /// project needs no System.IO.Compression reference).
    /// </summary>
    internal sealed class IdmlZip : IDisposable
    {
        private readonly Stream _stream;
        private readonly Dictionary<string, long> _offsets = new Dictionary<string, long>(StringComparer.OrdinalIgnoreCase);

        public IdmlZip(Stream stream)
        {
            if (!stream.CanSeek)
            {
                var copy = new MemoryStream();
                stream.CopyTo(copy);
                stream.Dispose();
                stream = copy;
            }
            _stream = stream;

            // End of central directory record: signature 0x06054b50, within the last 64 KiB + 22 bytes.
            var tailLength = (int)Math.Min(stream.Length, 65557);
            var tail = Read(stream.Length - tailLength, tailLength);
            var end = -1;
            for (var i = tail.Length - 22; i >= 0 && end < 0; i--)
            {
                if (UInt32(tail, i) == 0x06054b50)
                    end = i;
            }
            if (end < 0)
                throw new InvalidDataException("no zip central directory");

            var count = UInt16(tail, end + 10);
            var directorySize = UInt32(tail, end + 12);
            var directoryOffset = UInt32(tail, end + 16);
            if (directoryOffset == 0xFFFFFFFF || directoryOffset + directorySize > stream.Length)
                throw new InvalidDataException("unsupported zip central directory");

            var directory = Read(directoryOffset, (int)directorySize);
            var position = 0;
            for (var i = 0; i < count && position + 46 <= directory.Length; i++)
            {
                if (UInt32(directory, position) != 0x02014b50)
                    throw new InvalidDataException("damaged zip central directory");
                var nameLength = UInt16(directory, position + 28);
                var extraLength = UInt16(directory, position + 30);
                var commentLength = UInt16(directory, position + 32);
                var localOffset = UInt32(directory, position + 42);
                var name = Encoding.UTF8.GetString(directory, position + 46, nameLength);
                _offsets[name] = localOffset;
                position += 46 + nameLength + extraLength + commentLength;
            }
        }

        /// <summary>The entry's uncompressed data, or null when the package has no such entry.</summary>
        public Stream Open(string name)
        {
            if (!_offsets.TryGetValue(name, out var offset))
                return null;

            // Local file header; the sizes are taken from it unless a data descriptor follows the data (flag bit 3),
            // in which case the deflate stream finds its own end.
            var header = Read(offset, 30);
            if (UInt32(header, 0) != 0x04034b50)
                throw new InvalidDataException("damaged zip entry " + name);
            var flags = UInt16(header, 6);
            var method = UInt16(header, 8);
            var compressedSize = (long)UInt32(header, 18);
            var dataOffset = offset + 30 + UInt16(header, 26) + UInt16(header, 28);
            if ((flags & 8) != 0 || compressedSize > _stream.Length - dataOffset)
                compressedSize = _stream.Length - dataOffset;

            var data = new MemoryStream(Read(dataOffset, (int)compressedSize), false);
            switch (method)
            {
                case 0:
                    return data;
                case 8:
                    return new DeflateStream(data, CompressionMode.Decompress);
                default:
                    throw new InvalidDataException("unsupported zip compression method " + method);
            }
        }

        private byte[] Read(long offset, int count)
        {
            var buffer = new byte[count];
            _stream.Position = offset;
            var done = 0;
            int read;
            while (done < count && (read = _stream.Read(buffer, done, count - done)) > 0)
                done += read;
            if (done < count)
                throw new InvalidDataException("truncated zip file");
            return buffer;
        }

        private static int UInt16(byte[] data, int offset) => data[offset] | (data[offset + 1] << 8);

        private static uint UInt32(byte[] data, int offset) => (uint)(UInt16(data, offset) | (UInt16(data, offset + 2) << 16));

        public void Dispose()
        {
            _stream.Dispose();
        }
    }
}
