/*
 * Lets a Newtonsoft serializer read JSON from a stream or write JSON to one, in a chosen text
 * encoding.
 */
using System;
using System.IO;
using System.Text;
using Newtonsoft.Json;

namespace CustomersCanvas.Core.ExtensionMethods
{
    public static class JsonSerializerExtensionMethods
    {
        public static T Deserialize<T>(this JsonSerializer serializer, Stream stream, Encoding encoding)
        {
            // Disposing the StreamReader also closes the caller's stream, so the stream can't be
            // reused after this call.
            using (var sr = new StreamReader(stream, encoding))
            using (var jtr = new JsonTextReader(sr))
            {
                return serializer.Deserialize<T>(jtr);
            }
        }

        public static void Serialize(this JsonSerializer serializer, Object value, Stream toStream, Encoding encoding)
        {
            // Disposing the writers flushes the JSON into toStream and then closes that stream.
            using (var sw = new StreamWriter(toStream, encoding))
            using (var jtw = new JsonTextWriter(sw))
            {
                serializer.Serialize(jtw, value);
            }
        }
    }
}
