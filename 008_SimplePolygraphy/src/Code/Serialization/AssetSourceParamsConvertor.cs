/*
 * Reads an asset source entry as RemoteSourceParams when its object has a requestParams or
 * hiResSecret property, matched ignoring case, and as AssetSourceParams otherwise. It then fills
 * that instance by the serializer's usual rules. Writing is not supported.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SimplePolygraphy.Code.Serialization
{
    /// <summary>
    /// Reads the entries of assetSourcesConfig.json: an entry with request parameters or a hi-res secret is a remote source
    /// (RemoteSourceParams), any other a plain AssetSourceParams.
    /// </summary>
    public class AssetSourceParamsConvertor : JsonConverter
    {
        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(AssetSourceParams);
        }

        public override bool CanWrite => false;

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var token = JToken.Load(reader);
            if (token.Type == JTokenType.Null)
                return null;

            // A token that is neither null nor an object fails this cast.
            var obj = (JObject) token;
            // A property present with a JSON null value still counts, since GetValue returns a
            // null-typed token rather than null.
            var isRemote = obj.GetValue("requestParams", StringComparison.OrdinalIgnoreCase) != null
                           || obj.GetValue("hiResSecret", StringComparison.OrdinalIgnoreCase) != null;
            var result = isRemote ? new RemoteSourceParams() : new AssetSourceParams();
            // Populate fills the instance chosen here instead of letting the serializer create
            // one.
            using (var objReader = obj.CreateReader())
                serializer.Populate(objReader, result);
            return result;
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
