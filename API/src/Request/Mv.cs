/*
 * Storage request that moves an item: it sends Task Mv with location, client version, workspace as
 * FileserverName, token, and the old and new relative paths to the storage address.
 */
namespace API.Request
{
    public class Mv : StorageRequest
    {
        public Mv(string pWorkspaceName, string pAccountToken, string pLocationID, string pClientVersion, string pOldRelativePath, string pNewRelativePath)
        {
            Params.Add("LocationID", pLocationID);
            Params.Add("ClientVersion", pClientVersion);
            Params.Add("FileserverName", pWorkspaceName);
            Params.Add("Token", pAccountToken);
            Params.Add("OldPath", pOldRelativePath);
            Params.Add("NewPath", pNewRelativePath);
        }
    }
}
