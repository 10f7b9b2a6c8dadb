/*
 * Describes what client sync code can reach beyond the shared ISyncInfo: the client's local
 * replica, its collected sync problems, and a factory for database units of work.
 */
using Logging;
using IO.Path;
using SoldeLor.DB;
using SoldeLor.DB.UnitOfWork;
using Problems.Sync;
using SoldeLor.Client.Replica;
using System.Security.Cryptography.X509Certificates;
using global::Client.Problems.Sync;
using SoldeLor.Syncing;

namespace SoldeLor.Client.Syncing
{
    public interface IClientSyncInfo : ISyncInfo
    {
        IClientLocalReplica LocalReplica { get; }
        ISyncProblems<IClientSyncProblem> SyncProblems { get; }
        IUnitOfWorkFactory UnitOfWorkFactory { get; }

    }
}
