/*
 * Implements every controller call of IApi over one shared RequestFactory, except settings, which
 * go through a SettingsApi holding the platform and brand given at construction. Each call builds
 * its request, sends it and passes the reply through Checked, so callers get the payload (list or
 * profile) or an ApiException, never a failed reply.
 */
using System;
using System.Collections.Generic;
using API.Account;
using API.Response;
using API.Response.Pipe;
using API.Settings;
using API.Workspace;
using Utils;

namespace API.Client
{
    /// <summary>
    /// Every controller call this client makes, besides Logon. Used by the poller for the
    /// notices.
    /// </summary>
    public interface IApi : ISettingsApi, IAccountApi, IWorkspaceApi
    {
        /// <summary>
        /// Throws ApiException when the controller does not answer with Success.
        /// </summary>
        List<PipeMessage> GetPipeMessages(string pToken, string pLocationID, string pClientVersion);
    }

    /// <summary>
    /// Sends to the controller set with Api.Initialize, in the form-POST way of RequestFactory.
    /// </summary>
    public class ClientApi : IApi
    {
        /// <summary>
        /// Defaults for GetPipeMessages, used only when the caller passes null for the matching
        /// argument.
        /// </summary>
        private readonly Guid locationID;
        private readonly string clientVersion;
        private readonly SettingsApi settingsApi;
        private readonly IRequestFactory requestFactory = new RequestFactory();

        public ClientApi(Guid pLocationID, string pClientVersion, OSPlatform pPlatform, string pBrandingID)
        {
            locationID = pLocationID;
            clientVersion = pClientVersion;
            settingsApi = new SettingsApi(pPlatform, pBrandingID);
        }

        public Dictionary<string, string> GetSettings()
        {
            return settingsApi.GetSettings();
        }

        public AccountInfo GetAccountInfo(string pToken, bool pIncludeCertificate, string pPassword)
        {
            // The certificate flag is always sent, while a null or empty password is left out of
            // the request by GetAccountInfo's constructor.
            return Checked(requestFactory.Send<AccountInfo>(new API.Request.GetAccountInfo(pToken, pIncludeCertificate, pPassword)));
        }

        public List<GetFileservers.Fileserver> GetWorkspaces(string pToken)
        {
            return Checked(requestFactory.Send<GetFileservers>(new API.Request.GetFileservers(pToken))).Fileservers;
        }

        public List<API.Permission.Permission> GetPermissions(string pToken, string pEmail, string pWorkspaceName, string pPath = null)
        {
            return Checked(requestFactory.Send<API.Response.GetPermissions>(new API.Request.GetPermissions(pToken, pEmail, pWorkspaceName, pPath))).Permissions;
        }

        public List<PipeMessage> GetPipeMessages(string pToken, string pLocationID, string pClientVersion)
        {
            // A null location or version falls back to the constructor values; an empty string is
            // sent as it is.
            return Checked(requestFactory.Send<API.Response.GetPipeMessages>(new API.Request.GetPipeMessages(pToken, pLocationID ?? locationID.ToString(), pClientVersion ?? clientVersion))).PipeMessages;
        }

        private static T Checked<T>(T pResponse) where T : IResponse
        {
            // Any status other than Success becomes an ApiException carrying the controller's
            // status and message, even when the reply parsed.
            if (pResponse.Status != Status.Success)
                throw new ApiException(pResponse.Status, pResponse.Message);

            return pResponse;
        }
    }
}
