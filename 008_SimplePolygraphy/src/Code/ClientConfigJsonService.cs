/*
 * Returns the client configuration JSON read through CachedConfigReader from the configured path,
 * and looks up a named product theme in it.
 */
using System.Web;
using Aurigma.GraphicsMill.AjaxControls.VectorObjects;
using SimplePolygraphy.Code.BaseEditor.UiConfiguration;
using CustomersCanvas.Core;
using CustomersCanvas.Core.Model;
using CustomersCanvas.Core.Serialization.Json;

namespace SimplePolygraphy.Code
{
    public class ClientConfigJsonService : IClientConfigJsonService
    {
        public string Get()
        {
            return CachedConfigReader.ReadConfig(SpConfiguration.Instance.ClientConfigPath, "clientConfig");
        }

        public ProductThemeConfig GetProductTheme(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;

            // The config is deserialized on every lookup, and a missing name, a null config or a
            // null theme map each give null.
            var config = PublicApiConfig.Deserialize(Get());
            if (config?.ProductThemes != null && config.ProductThemes.ContainsKey(name))
                return config.ProductThemes[name];

            return null;
        }
    }
}
