/*
 * Authenticates accounts over one sync connection, one request at a time, and returns those the
 * server accepted. A refusal or an exception from Send is logged, and the loop moves on to the
 * next account. As a result, the returned list may be shorter than the input or empty.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Logging;
using Messaging.Client;
using Messaging.Enum;
using Messaging.Response;

namespace Connection.Auth
{
    public interface IAuthorizer
    {
        /// <summary>
        /// Sends an Auth request per account; returns the accounts the server accepted.
        /// </summary>
        Task<List<AuthInfo>> Authorize(ISyncClient pClient, IEnumerable<AuthInfo> pAuthInfos);
    }

    public class Authorizer : IAuthorizer
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(Authorizer));

        public async Task<List<AuthInfo>> Authorize(ISyncClient pClient, IEnumerable<AuthInfo> pAuthInfos)
        {
            var accepted = new List<AuthInfo>();
            // Accounts with a null or empty token are skipped without a request or a log line. For
            // example, three accounts where one has no token send two requests.
            foreach (AuthInfo info in pAuthInfos.Where(a => !string.IsNullOrEmpty(a.Token)))
            {
                try
                {
                    // Each request is awaited before the next is sent, so requests go out in the
                    // order of pAuthInfos.
                    IResponseMessage response = await pClient.Send(new SoldeLor.Messaging.Messages.Request.Auth(info.UserName, info.Token, AuthType.Digest)).ConfigureAwait(false);
                    if (response.Status == ResponseCode.Success)
                    {
                        accepted.Add(info);
                    }
                    else
                    {
                        log.Warn("Auth of [" + info.UserName + "] refused: " + response.Status);
                    }
                }
                catch (System.Exception ex)
                {
                    // Catching per account keeps one failed send from losing the accounts already
                    // accepted or those still to come.
                    log.Warn("Auth of [" + info.UserName + "] failed", ex);
                }
            }

            return accepted;
        }
    }
}
