/*
 * Supplies the workspace name, location ID, client version and storage API URL that the rename
 * solution's move request uses, along with the ignore rules and the current account token. All
 * values except the token are stored once at construction. The token is looked up from the account
 * collection each time it is read.
 */
using Client.Accounts;
using Ignores;
using Problems.Sync.Solution;
using System.Linq;

namespace Client.Problems.Sync.Solution {

    public class SyncProblemSolutionInfoProvider : ISyncProblemSolutionInfoProvider {

        public SyncProblemSolutionInfoProvider(string pWorkspaceName, string pLocationID, string pClientVersion, string pStorageAPIUrl, IClientAccounts pAccounts, IIgnores pIgnores) {

            workspaceName = pWorkspaceName;
            locationID = pLocationID;
            clientVersion = pClientVersion;
            storageAPIUrl = pStorageAPIUrl;
            accounts = pAccounts;
            ignores = pIgnores;
        }

        public string WorkspaceName {

            get {
                return workspaceName;
            }
        }

        public string LocationID {

            get {
                return locationID;
            }
        }

        public string ClientVersion {

            get {
                return clientVersion;
            }
        }

        public string StorageAPIUrl {

            get {
                return storageAPIUrl;
            }
        }

        public string AccountToken {

            get {
                // The token comes from the first logged-on account at the moment of the call, so
                // it follows account changes; at least one logged-on account is expected.
                return accounts.GetLoggedOnAccounts().FirstOrDefault().Token;
            }
        }

        public IIgnores Ignores {

            get {
                return ignores;
            }
        }


        private readonly string workspaceName;
        private readonly string locationID;
        private readonly string clientVersion;
        private readonly string storageAPIUrl;
        private readonly IClientAccounts accounts;
        private readonly IIgnores ignores;
    }
}
