using IO.filesystem.Locking;
using Utils;

namespace BelnoZo.Business.Singletons
{
    /// <summary>
    /// Holds the factory that makes the client's path locks.
    /// </summary>
    public class LockManager : Singleton<LockManager>
    {
        private LockManager()
        {
        }

        public ILockedPathFactory LockedPathFactory { get; private set; }

        public void Initialize(ILockedPathFactory pLockedPathFactory)
        {
            LockedPathFactory = pLockedPathFactory;
        }
    }
}
