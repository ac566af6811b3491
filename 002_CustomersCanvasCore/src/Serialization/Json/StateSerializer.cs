/*
 * Serializes and deserializes a State with one JsonSerializer that carries the product and color
 * converters. Stream forms use UTF-16 text; string forms work on .NET strings directly.
 */
using System.IO;
using System.Text;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects.Serialization.JsonSerializer;
using CustomersCanvas.Core.Model;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CustomersCanvas.Core.Serialization.Json
{
    public class StateSerializer
    {
        private readonly JsonSerializer _jsonSerializer;

        /// <summary>
        /// This encoding is used only by the stream overloads.
        /// </summary>
        private readonly Encoding _encoding = Encoding.Unicode;

        public StateSerializer(ProductJsonConverter productConverter, ColorConverter colorConverter)
        {
            _jsonSerializer = JsonSerializer.CreateDefault();
            _jsonSerializer.Converters.Add(productConverter);
            _jsonSerializer.Converters.Add(colorConverter);
        }

        public void Serialize(State state, Stream toStream)
        {
            // leaveOpen is true, so the caller's stream stays open after writing.
            using (var writer = new StreamWriter(toStream, _encoding, 1024, true))
            {
                _jsonSerializer.Serialize(writer, state);
            }
        }

        public string Serialize(State state)
        {
            using (var writer = new StringWriter())
            {
                _jsonSerializer.Serialize(writer, state);

                return writer.ToString();
            }
        }

        public TState Deserialize<TState>(string data) where TState : State
        {
            using (var reader = new StringReader(data))
            {
                return Deserialize<TState>(reader);
            }
        }

        public TState Deserialize<TState>(Stream data) where TState : State
        {
            // Disposing the reader closes the caller's stream here, unlike the stream Serialize
            // overload.
            using (var reader = new StreamReader(data, _encoding))
            {
                return Deserialize<TState>(reader);
            }
        }

        private TState Deserialize<TState>(TextReader reader) where TState : State
        {
            using (var jsonTextReader = new JsonTextReader(reader))
            {
                // The text is loaded into a JObject and then converted with _jsonSerializer, so
                // the added converters take part.
                var jObject = JObject.Load(jsonTextReader);
                var state = jObject.ToObject<TState>(_jsonSerializer);
                return state;
            }
        }
    }
}
