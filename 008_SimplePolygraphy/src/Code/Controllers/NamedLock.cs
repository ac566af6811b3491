using System.Collections.Concurrent;

namespace SimplePolygraphy.Code.Controllers
{
    /// <summary>
    /// One lock object per name (kept for the life of the application)
    /// </summary>
    public class NamedLock
    {
        private readonly ConcurrentDictionary<string, object> _locks = new ConcurrentDictionary<string, object>();

        public object GetOrAddLock(string name)
        {
            return _locks.GetOrAdd(name, _ => new object());
        }
    }
}
