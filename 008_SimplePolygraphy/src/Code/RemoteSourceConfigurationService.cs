/*
 * Reads the asset-sources JSON through CachedConfigReader and turns it into a
 * RemoteSourceConfiguration whose AssetSourceParams dictionary holds one parameter object per key.
 */
using System.Collections.Generic;
using System.IO;
using CustomersCanvas.Core;
using Newtonsoft.Json;
using SimplePolygraphy.Code.Serialization;

namespace SimplePolygraphy.Code
{
    public class RemoteSourceConfigurationService : IRemoteSourceConfigurationService
    {
        public string Get()
        {
            try
            {
                return CachedConfigReader.ReadConfig(SpConfiguration.Instance.AssetSourcesConfigPath, "AssetSourcesConfig");
            }
            catch (FileNotFoundException)
            {
                // A missing config file is not an error; GetRemoteSourceConfiguration then returns
                // an empty configuration.
                return null;
            }
        }

        public RemoteSourceConfiguration GetRemoteSourceConfiguration()
        {
            var assetSourcesParamsJson = this.Get();
            var result = new RemoteSourceConfiguration();
            // Null or empty text leaves AssetSourceParams unset.
            if (!string.IsNullOrEmpty(assetSourcesParamsJson))
            {
                result.AssetSourceParams = JsonConvert.DeserializeObject<Dictionary<string, AssetSourceParams>>(assetSourcesParamsJson, new AssetSourceParamsConvertor());
            }

            return result;
        }
    }
}
