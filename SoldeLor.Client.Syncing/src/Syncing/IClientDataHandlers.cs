namespace SoldeLor.Syncing
{
    /// <summary>
    /// Client data handlers: sync handlers of the client that move file data and report its
    /// progress.
    /// </summary>
    public interface IClientSyncDataHandler : IClientSyncHandler, ISyncDataHandler { }

    public interface IClientUploadDataHandler : IClientSyncDataHandler, IUploadDataHandler { }

    public interface IClientDownloadDataHandler : IClientSyncDataHandler, IDownloadDataHandler { }
}
