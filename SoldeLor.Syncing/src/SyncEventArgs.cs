/*
 * Event data naming the workspace that a sync event concerns, set once at construction.
 */
using System;

namespace SoldeLor.Syncing
{
    public class SyncEventArgs : EventArgs
    {
        public string WorkspaceName { get; private set; }

        public SyncEventArgs(string pWorkspaceName)
        {
            WorkspaceName = pWorkspaceName;
        }

    }
}
