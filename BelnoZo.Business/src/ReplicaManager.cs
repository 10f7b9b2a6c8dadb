using IO.filesystem;
using IO.filesystem.Settings;

namespace BelnoZo.Business
{
    /// <summary>
    /// The filesystem and the sync-engine settings the client's replicas work with.
    /// </summary>
    public static class ReplicaManager
    {
        public static IFilesystem FileSystem { get; private set; }

        public static IFilesystemSyncSettings SyncSettings { get; private set; }

        public static void Initialize(IFilesystem pFileSystem, IFilesystemSyncSettings pSyncSettings)
        {
            FileSystem = pFileSystem;
            SyncSettings = pSyncSettings;
        }
    }
}
