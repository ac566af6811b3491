/*
 * Base settings for an asset source: Apply can add request data to a WebClient, and Merge reduces
 * several settings to one through the first item's virtual overload.
 */
using System.Collections.Generic;
using System.Linq;
using System.Net;

namespace SimplePolygraphy.Code
{
    public class AssetSourceParams
    {
        public string Name;

        public virtual void Apply(WebClient client)
        {
        }

        public static AssetSourceParams Merge(params AssetSourceParams[] configs)
        {
            if (configs == null)
            {
                return null;
            }
            if (configs.Length == 1)
            {
                return configs[0];
            }
            // An empty array reaches First() and throws; the base overload simply returns the
            // first item.
            return configs.First().Merge(configs.Skip(1));
        }

        public virtual AssetSourceParams Merge(IEnumerable<AssetSourceParams> configs)
        {
            return this;
        }
    }
}
