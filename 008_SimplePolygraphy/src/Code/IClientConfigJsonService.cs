/*
 * Contract for getting client configuration as JSON text and product themes by name.
 */
using CustomersCanvas.Core;

namespace SimplePolygraphy.Code
{
    public interface IClientConfigJsonService
    {
        string Get();

        ProductThemeConfig GetProductTheme(string name);
    }
}
