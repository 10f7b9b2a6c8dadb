/*
 * Process-wide factory that turns a handler into the sync action type for its event. It builds a
 * text key from the event's node type, revert flag and event type, then switches on that key.
 * Creations, deletions and updates of files and directories get distinct action types, and each
 * listed revert event gets the revert file or revert directory action. Keys outside the list yield
 * null, so callers must handle a missing action.
 */
using SoldeLor.DB;
using SoldeLor.Event;
using System.Threading;

namespace SoldeLor.Syncing
{
    public class SyncHandleActionFactory : ISyncHandleActionFactory
    {
        private static readonly object _Syncroot = new object();
        private static SyncHandleActionFactory _Instance = null;

        /// <summary>
        /// Double-checked locking creates the instance once, on its first read.
        /// </summary>
        public static SyncHandleActionFactory Instance
        {
            get
            {
                if (_Instance == null)
                {
                    lock (_Syncroot)
                    {
                        if (_Instance == null)
                        {
                            _Instance = new SyncHandleActionFactory();
                        }
                    }
                }
                return _Instance;
            }
        }

        private SyncHandleActionFactory()
        {

        }

        public ISyncHandleAction CreateAction(ISyncHandler handler, CancellationToken token)
        {
            IO.NodeType nodeType = handler.CompareEvent.Event.GetNodeType();
            EventType eventType = handler.CompareEvent.Event.GetEventType();
            // Any node type other than Directory is treated as a file here.
            string nodeTypeString = nodeType == IO.NodeType.Directory ? "Directory" : "File";
            SyncPathType syncPathType = handler.CompareEvent.Event.GetSyncType();
            if (syncPathType == SyncPathType.Movement)
            {
                bool movedDir = handler.CompareEvent.Event.IsRevertEvent;
            }
            // The key is "<Directory|File>.[Revert]<EventType>", for example a deleted folder gives
            // "Directory.Deleted".
            string lookup = nodeTypeString + "." + (handler.CompareEvent.Event.IsRevertEvent ? "Revert" : "") + eventType.ToString();
            // New and ChecksumChanged both map to the create actions. For a revert, a reverted new
            // file gives "File.RevertNew" and a RevertFileSyncHandleAction.
            switch (lookup)
            {
                case "Directory.New":
                case "Directory.ChecksumChanged":
                    return new CreateDirectorySyncHandleAction(handler, token);
                case "Directory.Deleted":
                    return new DeletedDirectorySyncHandleAction(handler, token);
                case "Directory.DataUpdated":
                case "Directory.PropertiesUpdated":
                    return new DirectorySyncHandleAction(handler, token);
                case "File.Deleted":
                    return new DeleteFileSyncHandleAction(handler, token);
                case "File.New":
                case "File.ChecksumChanged":
                    return new CreateFileSyncHandleAction(handler, token);
                case "File.DataUpdated":
                case "File.PropertiesUpdated":
                    return new FileSyncHandleAction(handler, token);
                #region  RevertHandler
                case "Directory.RevertNew":
                    return new RevertDirectorySyncHandleAction(handler, token);
                case "Directory.RevertDeleted":
                    return new RevertDirectorySyncHandleAction(handler, token);
                case "Directory.RevertDataUpdated":
                    return new RevertDirectorySyncHandleAction(handler, token);
                case "Directory.RevertPropertiesUpdated":
                    return new RevertDirectorySyncHandleAction(handler, token);
                case "File.RevertDeleted":
                    return new RevertFileSyncHandleAction(handler, token);
                case "File.RevertNew":
                    return new RevertFileSyncHandleAction(handler, token);
                case "File.RevertDataUpdated":
                    return new RevertFileSyncHandleAction(handler, token);
                case "File.RevertPropertiesUpdated":
                    return new RevertFileSyncHandleAction(handler, token);
                    #endregion
            }
            // Reached for any key that does not match, for example a file event whose event type
            // is not listed above. The caller gets null, not an exception.
            return null;
        }
    }
}
