using System;

namespace SoldeLor.Client.Replica
{
    /// <summary>
    /// Thrown by a local replica asked for something its node cache holds before the cache has
    /// loaded; the caller waits and asks again (SoldeLor.Syncing.Service's ServiceSyncJob.FullIndexVaultWhenNeeded).
    /// </summary>
    public class CacheNotLoadedException : Exception
    {
        public CacheNotLoadedException(string message) : base(message)
        {
        }
    }
}
