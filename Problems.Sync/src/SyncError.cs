namespace Problems.Sync
{
    /// <summary>
    /// Why a path could not be synced.
    /// </summary>
    public enum SyncError
    {
        Unknown,
        Conflict,
        Case_Insensitivity,
        Invalid_Characters,
        Invalid_Filename,
        UserBlocked,
        InternalServerError,
        SyncFileLocked,
        InvalidBackup,
        OKStatus,
        DBError,
        NoFreeSpace,
        PartyIsOffline,
        PathNotFound,
        RemoteException,
        FileDoesntExist,
        FullSyncRequired
    }

    /// <summary>
    /// Side whose event or path a problem came from.
    /// </summary>
    public enum PathOrigin
    {
        Client,
        Server
    }

    public enum SyncProblemSolutionType
    {
        Retry,
        Ignore,
        Quarantine,
        Rename,
        RenameLocal,
        Conflict
    }
}
