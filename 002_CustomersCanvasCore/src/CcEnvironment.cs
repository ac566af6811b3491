/*
 * Implements IEnvironment by reporting that this is never a debug build.
 */
namespace CustomersCanvas.Core
{
    public class CcEnvironment : IEnvironment
    {
        public bool DebugBuild
        {
            get
            {
                return false;
            }
        }
    }
}
