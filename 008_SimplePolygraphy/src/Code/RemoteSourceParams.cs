/*
 * Settings for a remote asset source that, when applied to a WebClient, add each request parameter
 * as an X-prefixed header, followed by a secret header.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;
using CustomersCanvas.Core;
using NLog;
using Newtonsoft.Json.Linq;

namespace SimplePolygraphy.Code
{
    public class HiResSecret
    {
        public string HttpHeader;
        public string Secret;
    }

    public class RemoteSourceParams : AssetSourceParams
    {
        public JObject RequestParams { get; set; }
        public HiResSecret HiResSecret { get; set; }

        public override void Apply(WebClient client)
        {
            // Without a secret nothing is added, not even the request parameters; only a warning
            // is logged.
            if (HiResSecret == null)
            {
                LogManager.GetCurrentClassLogger().Warn(string.Format("Unable to found secret key for {0}.", Name));
                return;
            }

            if (RequestParams != null)
            {
                foreach (var requestParamsKeyValue in RequestParams)
                {
                    // Each value must convert to a string, so key foo becomes header X-foo.
                    client.Headers.Add("X-" + requestParamsKeyValue.Key, requestParamsKeyValue.Value.Value<string>());
                }
            }
            client.Headers.Add(HiResSecret.HttpHeader, HiResSecret.Secret);
        }

        public override AssetSourceParams Merge(IEnumerable<AssetSourceParams> configs)
        {
            var mergedList = new List<RemoteSourceParams>{ this };
            // Cast throws if any item is not a RemoteSourceParams; the combining is delegated to
            // the list's Merge.
            mergedList.AddRange(configs.Cast<RemoteSourceParams>());
            return mergedList.Merge();
        }
    }
}
