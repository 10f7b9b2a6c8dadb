using System.Collections.Generic;
using API.Response;

namespace API.Workspace
{
    /// <summary>
    /// The workspaces (file servers) an account may use and its permissions on them.
    /// </summary>
    public interface IWorkspaceApi
    {
        /// <summary>
        /// Throws ApiException when the controller does not answer with Success.
        /// </summary>
        List<GetFileservers.Fileserver> GetWorkspaces(string pToken);

        /// <summary>
        /// Throws ApiException when the controller does not answer with Success, so a failure
        /// is not taken for an account without permissions.
        /// </summary>
        List<API.Permission.Permission> GetPermissions(string pToken, string pEmail, string pWorkspaceName, string pPath = null);
    }
}
