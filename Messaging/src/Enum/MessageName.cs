/*
 * Names each request reports as its Name. RequestMessage matches the class name against these
 * members with Enum.TryParse, so a member must be spelled exactly like its class.
 */
namespace Messaging.Enum
{
    /// <summary>
    /// Names of the messages; a request's Name is its class name when it is listed here.
    /// </summary>
    public enum MessageName
    {
        /// <summary>
        /// Value 0, the default, and what any class whose name is not listed reports.
        /// </summary>
        Unknown,
        Auth,
        Logout,
        SyncRequest,
        SyncAllowed,
        FullSyncRequired,
        GetNewEvents,
        SetGetEventsConfirmation,
        ClearEvents,
        SyncReport,
        GetNode,
        GetNodes,
        GetNodeMultiple,
        GetNodesMultiple,
        GetFileNode,
        GetDirectoryNode,
        GetFiles,
        GetDirectories,
        NodeExists,
        CalculateFileHash,
        FileDataRequest,
        GetFileSignature,
        GetFileDelta,
        GetFileDeltaUnsigned,
        AddFile,
        AddDirectory,
        UpdateFile,
        UpdateFileRsync,
        UpdateFileRsyncWithDelta,
        UpdateNode,
        Delete,
        UpdateArchive,
        ReindexPath,
        ReindexPaths,
        GetLock,
        GetLocks,
        WorkspaceUpdated,
        LogStatus
    }
}
