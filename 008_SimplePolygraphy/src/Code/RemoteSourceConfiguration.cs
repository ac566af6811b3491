/*
 * Maps string keys to asset source settings.
 */
using System.Collections.Generic;

namespace SimplePolygraphy.Code
{
    public class RemoteSourceConfiguration
    {
        public Dictionary<string, AssetSourceParams> AssetSourceParams { get; set; }
    }
}
