/*
 * Fetches one user's permissions on a workspace. PermissionApi builds a GetPermissions request,
 * sends it synchronously through RequestFactory and returns the Permissions list of the parsed
 * reply, whose entries are Permission structs.
 */
using System.Collections.Generic;
using API.Request;
using API.Response;

namespace API.Permission
{
    public interface IPermissionApi
    {
        List<Permission> GetPermissions(string token, string email, string workspaceName, string path = null);
    }

    public class PermissionApi : IPermissionApi
    {
        public List<Permission> GetPermissions(string token, string email, string workspaceName, string path = null)
        {
            var factory = new RequestFactory();
            // The Task parameter sent is the request's class name, GetPermissions, and the
            // workspace name goes out as FileserverName.
            var response = factory.Send<API.Response.GetPermissions>(new API.Request.GetPermissions(token, email, workspaceName, path));

            return response.Permissions;
        }
    }

    public struct Permission
    {
        public string Email;
        public string RelativePath;
        public bool AllowInvite;
        public string AccessType;
        public bool AllowFolderLink;
        public bool AllowWidget;
        public bool AllowEmail2Folder;
        public string Status;
    }
}
