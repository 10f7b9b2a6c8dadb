/*
 * Builds a sync handler for a compare event by reflection. It composes a type name from the
 * event's sync type, node type, revert flag and change kind, resolves it in the cached client
 * syncing assembly, and calls that type's constructor with the job, event, replicas, node cache
 * and log. One shared instance is exposed through Instance.
 */
using Logging;
using SoldeLor.DB;
using SoldeLor.Event;
using SoldeLor.Replica;
using System;
using System.Linq;
using System.Reflection;
using SoldeLor.Utilities;

namespace SoldeLor.Syncing
{
    public class SyncHandlerFactory : ISyncHandlerFactory
    {
        static Assembly assembly = null;

        #region Singleton

        private static object _Syncroot = new object();

        private static SyncHandlerFactory _Instance = null;

        /// <summary>
        /// Double-checked locking: the lock is taken only while the instance is still null, and the
        /// second check stops two threads from each creating one.
        /// </summary>
        public static SyncHandlerFactory Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_Syncroot)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new SyncHandlerFactory();
                        }
                    }
                }
                return _Instance;
            }
        }

        private SyncHandlerFactory()
        {
        }

        #endregion Singleton

        /// <summary>
        /// 创建SyncHandler
        /// </summary>
        public ISyncHandler CreateHandler(IIdentifiable pUniqueSyncjobId, ICompareEvent pEvent, ILocalReplica pLocal, IRemoteReplica pRemote, ISyncNodeCache nodeCache, ILog syncLog)
        {
            try
            {
                // An unknown type name makes Type.GetType return null and CreateInstance throw, as
                // does a missing constructor or a missing assembly; each such failure is logged
                // and yields null.
                return (ISyncHandler)Activator.CreateInstance(Type.GetType(GetTypeString(pEvent)), pUniqueSyncjobId, pEvent, pLocal, pRemote, nodeCache, syncLog);
            }
            catch (Exception e)
            {
                syncLog?.Error("Error creating handler " + e.Message, e);
                return null;
            }
        }

        private string GetTypeString(ICompareEvent pEvent)
        {
            // The first loaded assembly whose name contains "SoldeLor.Client.Syncing" is cached on
            // first use; it must already be loaded by then.
            if (assembly == null) { assembly = AppDomain.CurrentDomain.GetAssemblies().Where(a => a.FullName.Contains("SoldeLor.Client.Syncing")).FirstOrDefault(); }
            string eventTypeString = pEvent.Event.SyncType.ToString();
            eventTypeString = eventTypeString.Contains("Change") ? eventTypeString.Replace("Change", "") : eventTypeString;
            string changeTypeString = pEvent.Event.EventType.ToString();
            // A checksum change (a node found on one side, or differing on both) is handled as new.
            changeTypeString = pEvent.Event.GetEventType() == EventType.ChecksumChanged ? EventType.New.ToString() : changeTypeString;
            // A conflict overrides every change kind, including the checksum mapping above.
            changeTypeString = pEvent.IsConflict ? "Conflict" : changeTypeString;
            string revertString = "";
            if (pEvent.Event.GetSyncType() == SyncPathType.Local && pEvent.Event.IsRevertEvent) { revertString = "Revert"; }
            // Example: a sync type printing as "RemoteChange", a non-revert "New" event and no
            // conflict give "SoldeLor.Syncing.Remote.<NodeType>.New" plus the assembly name; a
            // local revert event gets "Revert" before the change kind.
            return $"SoldeLor.Syncing.{eventTypeString}.{pEvent.Event.NodeType}.{revertString}{changeTypeString}, {assembly.FullName}";
        }
    }
}
