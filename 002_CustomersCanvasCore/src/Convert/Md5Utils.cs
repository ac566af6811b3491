/*
 * Builds MD5-based identifiers for files and strings. A file's identity bytes combine its path as
 * UTF-8, its length and its last-write time, so renaming, resizing or touching a file changes its
 * id. Those bytes, any byte array or a UTF-8 string are hashed and returned as uppercase hex with
 * the dashes removed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CustomersCanvas.Core.Convert
{
    public static class Md5Utils
    {
        /// <summary>
        /// Returns the raw identity bytes, not a hash. A null, empty or nonexistent path gives an
        /// empty array.
        /// </summary>
        public static byte[] ComputeFileId(string fileName)
        {
            if (string.IsNullOrEmpty(fileName) || !File.Exists(fileName))
                return new byte[0];

            var fi = new FileInfo(fileName);

            var paramsBytes = new List<byte>();
            paramsBytes.AddRange(Encoding.UTF8.GetBytes(fileName));
            paramsBytes.AddRange(BitConverter.GetBytes(fi.Length));
            paramsBytes.AddRange(BitConverter.GetBytes(fi.LastWriteTime.ToBinary()));
            return paramsBytes.ToArray();
        }

        public static string ComputeFileIdString(string fileName)
        {
            string fileId;
            using (var md5 = MD5.Create())
            {
                // A missing file still gets hashed, so every missing path maps to one shared id.
                var paramsBytes = ComputeFileId(fileName);
                md5.TransformFinalBlock(paramsBytes, 0, paramsBytes.Length);
                // BitConverter renders the hash as pairs such as "A1-B2". Stripping the dashes
                // leaves 32 hex characters.
                fileId = BitConverter.ToString(md5.Hash).Replace("-", "");
            }
            return fileId;
        }

        public static string ComputeFileIdString(byte[] bytes)
        {
            string fileId;
            using (var md5 = MD5.Create())
            {
                md5.TransformFinalBlock(bytes, 0, bytes.Length);
                fileId = BitConverter.ToString(md5.Hash).Replace("-", "");
            }
            return fileId;
        }

        public static string ComputeStringId(string str)
        {
            return ComputeFileIdString(Encoding.UTF8.GetBytes(str));
        }
    }
}
