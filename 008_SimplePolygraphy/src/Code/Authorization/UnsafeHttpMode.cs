/*
 * Says how a route's unsafe-HTTP setting resolves: Default defers to the fallback, and the other
 * two override it.
 */
namespace SimplePolygraphy.Code.Authorization
{
    public enum UnsafeHttpMode
    {
        Default,
        Enabled,
        Disabled
    }
}
