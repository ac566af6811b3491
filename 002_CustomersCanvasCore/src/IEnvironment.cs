/*
 * Exposes one read-only flag, DebugBuild.
 */
namespace CustomersCanvas.Core
{
    public interface IEnvironment
    {
        bool DebugBuild { get; }
    }
}
