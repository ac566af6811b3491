/*
 * Contract that gives remote source configuration as a raw string and as a typed object.
 */
using CustomersCanvas.Core;

namespace SimplePolygraphy.Code
{
    public interface IRemoteSourceConfigurationService
    {
        string Get();

        RemoteSourceConfiguration GetRemoteSourceConfiguration();
    }
}
