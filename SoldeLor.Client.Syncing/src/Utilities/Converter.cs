/*
 * Maps a response code from the messaging layer to the sync error the client uses, with one fixed
 * case for each known code and a catch-all for the rest.
 */
using System;

namespace SoldeLor.Utilities
{
  public static class Converter
  {
    public static Problems.Sync.SyncError ConvertResponseCodeToSyncError(global::Messaging.Enum.ResponseCode pResponseCode)
    {
      switch (pResponseCode)
      {
        // A Forbidden response is read as the user being blocked, not as a generic permission
        // error.
        case global::Messaging.Enum.ResponseCode.Forbidden:
          return Problems.Sync.SyncError.UserBlocked;
        case global::Messaging.Enum.ResponseCode.InternalServerError:
          return Problems.Sync.SyncError.InternalServerError;
        case global::Messaging.Enum.ResponseCode.Locked:
          return Problems.Sync.SyncError.SyncFileLocked;
        case global::Messaging.Enum.ResponseCode.InvalidBackup:
          return Problems.Sync.SyncError.InvalidBackup;
        // Success also comes back as a SyncError member, OKStatus, rather than as a separate
        // result.
        case global::Messaging.Enum.ResponseCode.OK:
          return Problems.Sync.SyncError.OKStatus;
        case global::Messaging.Enum.ResponseCode.DBError:
          return Problems.Sync.SyncError.DBError;
        case global::Messaging.Enum.ResponseCode.DISK_FULL:
          return Problems.Sync.SyncError.NoFreeSpace;
        case global::Messaging.Enum.ResponseCode.PartyIsUnavailable:
          return Problems.Sync.SyncError.PartyIsOffline;
        case global::Messaging.Enum.ResponseCode.NotFound:
          return Problems.Sync.SyncError.PathNotFound;
        // Any code not listed above becomes RemoteException.
        default:
          return Problems.Sync.SyncError.RemoteException;
      }
    }
  }
}
