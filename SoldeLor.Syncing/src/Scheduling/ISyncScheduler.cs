/*
 * Schedules or cancels syncs for info of type T; every call carries caller and reason strings.
 */
namespace SoldeLor.Syncing.Scheduling
{
    public interface ISyncScheduler<T> where T : ISyncInfo
    {
        bool ScheduleSync(T syncInfo, string caller, string reason);

        bool CancelSync(T syncInfo, string caller, string reason);
        void CancelAll(string caller, string reason);
    }
}
