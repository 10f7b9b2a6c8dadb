/*
 * Translates filesystem watcher events into replica events, one for one and in input order. Each
 * watcher event type is mapped to a replica event type, and the two halves of a rename are flagged
 * as rename candidates. The root and absolute path are copied from the watcher event's path.
 */
using System;
using System.Collections.Generic;
using IO.filesystem.Watcher;
using SoldeLor.DB;
using SoldeLor.Event;

namespace SoldeLor.FilesystemChanges
{
    public static class EventConverter
    {
        /// <summary>
        /// Each input event yields exactly one output event, so the result has the same count and
        /// order as the input; an empty input gives an empty list.
        /// </summary>
        public static List<IReplicaEvent> Convert(IEnumerable<IFilesystemEvent> pFilesystemEvents)
        {
            List<IReplicaEvent> events = new List<IReplicaEvent>();
            foreach (IFilesystemEvent ev in pFilesystemEvents)
            {
                events.Add(Convert(ev));
            }
            return events;
        }

        public static IReplicaEvent Convert(IFilesystemEvent pFilesystemEvent)
        {
            bool isRenameCandidate = false;
            // Idle is the fallback. A watcher event type not listed below still produces an event,
            // with type Idle and no rename flag, rather than being dropped.
            ReplicaEventType type = ReplicaEventType.Idle;
            switch (pFilesystemEvent.EventType)
            {
                case FilesystemEventType.New:
                    type = ReplicaEventType.Create;
                    break;
                // A change of the properties is a change of the item as well.
                case FilesystemEventType.DataUpdated:
                case FilesystemEventType.PropertiesUpdated:
                    type = ReplicaEventType.Change;
                    break;
                case FilesystemEventType.Deleted:
                    type = ReplicaEventType.Delete;
                    break;
                case FilesystemEventType.SyncRename:
                    type = ReplicaEventType.Rename;
                    break;
                // The old-path half of a rename produces an Idle event, not a Delete. The new-path
                // half below produces a Create. Both are flagged as rename candidates.
                case FilesystemEventType.RenameDelete:
                    type = ReplicaEventType.Idle;
                    isRenameCandidate = true;
                    break;
                case FilesystemEventType.RenameNew:
                    type = ReplicaEventType.Create;
                    isRenameCandidate = true;
                    break;
            }
            return new ReplicaEvent(pFilesystemEvent.Path.Root, pFilesystemEvent.Path.Absolute, type)
            {
                IsRenameCandidate = isRenameCandidate
            };
        }        
    }
}
