using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace SimplePolygraphy.Code
{
    public static class RemoteSourceParamsExtensions
    {
        /// <summary>
        /// One set of remote source parameters from several, in order: the request parameters are joined (a later value
        /// replaces an earlier one of the same name); the name and the hi-res secret are the last ones given.
        /// </summary>
        public static AssetSourceParams Merge(this IEnumerable<RemoteSourceParams> configs)
        {
            var list = configs.Where(c => c != null).ToList();
            if (list.Count == 0)
                return null;

            var result = new RemoteSourceParams();
            foreach (var config in list)
            {
                result.Name = config.Name ?? result.Name;
                result.HiResSecret = config.HiResSecret ?? result.HiResSecret;
                if (config.RequestParams != null)
                {
                    if (result.RequestParams == null)
                        result.RequestParams = new JObject();
                    result.RequestParams.Merge(config.RequestParams, new JsonMergeSettings {MergeArrayHandling = MergeArrayHandling.Replace});
                }
            }
            return result;
        }
    }
}
