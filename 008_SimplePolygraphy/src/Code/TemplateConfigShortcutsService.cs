/*
 * Returns the template config shortcuts file's content through CachedConfigReader under the name
 * "templateConfigShortcuts", and GetBytes returns Md5Utils' file id for that same path.
 */
using CustomersCanvas.Core;
using CustomersCanvas.Core.Convert;

namespace SimplePolygraphy.Code
{
    public class TemplateConfigShortcutsService : ITemplateConfigShortcutsService
    {
        public string Get()
        {
            return CachedConfigReader.ReadConfig(SpConfiguration.Instance.TemplateConfigShortcutsPath, "templateConfigShortcuts");
        }

        public byte[] GetBytes()
        {
            return Md5Utils.ComputeFileId(SpConfiguration.Instance.TemplateConfigShortcutsPath);
        }
    }
}
