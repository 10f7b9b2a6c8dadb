using IO;
using SoldeLor.DB;
using SoldeLor.DB.Models.Info;
using SoldeLor.Event;

namespace SoldeLor.Syncing
{
    public partial class EventComparer
    {
        /// <summary>
        /// A node listed on both sides is a conflict when the two differ: another node type, or
        /// files that are not equal (size, and hash where both are known, else write time).
        /// Equal folders and files give no conflict. The conflict has a checksum change on both
        /// sides, under the path of keyNode.
        /// </summary>
        private bool CreateConflictWhenNeeded(INodeInfo local, INodeInfo remote, INodeInfo keyNode, out ICompareInfo conflict)
        {
            conflict = null;
            bool differs = local.Type != remote.Type
                || (local is IFileNode localFile && remote is IFileNode remoteFile && !localFile.Equals(remoteFile));
            if (!differs)
                return false;

            IClientEventInfo localInfo = new ClientEventInfo(keyNode.Path, EventType.ChecksumChanged, local.Type)
            {
                SyncDirection = SyncDirection.None,
                SyncType = SyncPathType.Local
            };
            IClientEventInfo remoteInfo = new ClientEventInfo(keyNode.Path, EventType.ChecksumChanged, remote.Type)
            {
                SyncDirection = SyncDirection.None,
                SyncType = SyncPathType.Remote
            };
            conflict = new CompareInfo(localInfo, new EventConflict(localInfo, remoteInfo), false);
            return true;
        }
    }
}
