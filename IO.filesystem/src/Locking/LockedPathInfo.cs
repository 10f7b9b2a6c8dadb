/*
 * Carries the values the LockedPath constructor copies into its properties, plus a local location
 * ID that it keeps in a protected field.
 */
using ErrorHandling;
using System;

namespace IO.filesystem.Locking
{
    public struct LockedPathInfo
    {
        public string WorkspaceName;
        public string OwnerName;
        public Path.IPath Path;
        public NodeType NodeType;
        public DateTime ExpiryDateTime;
        public string LockLocationID;
        public string LocalLocationID;
    }
}
