/*
 * Single-method contract for a behavior that synchronizes replicas when SyncReplicas is called.
 */
namespace SoldeLor.Syncing
{
    public interface ISyncBehavior
    {
        void SyncReplicas();
    }
}
