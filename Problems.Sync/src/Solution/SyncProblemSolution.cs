/*
 * Separates solving from the problem. A factory builds a solution for one problem and an autoSolve
 * flag. The solution keeps the problem it acts on, and Solve reports the result. The info provider
 * gives solutions workspace, account, endpoint and ignore data.
 */
using Ignores;

namespace Problems.Sync.Solution
{
    public interface ISyncProblemSolution
    {
        bool Solve();
    }

    public abstract class SyncProblemSolution : ISyncProblemSolution
    {
        protected ISyncProblem syncProblem;

        protected SyncProblemSolution(ISyncProblem pSyncProblem)
        {
            syncProblem = pSyncProblem;
        }

        public abstract bool Solve();
    }

    public interface ISyncProblemSolutionFactory<T> where T : ISyncProblem
    {
        ISyncProblemSolution Create(T pSyncProblem, bool pAutoSolve);
    }

    /// <summary>
    /// What solutions need to know about the workspace and the account they act for.
    /// </summary>
    public interface ISyncProblemSolutionInfoProvider
    {
        string WorkspaceName { get; }
        string LocationID { get; }
        string ClientVersion { get; }
        string StorageAPIUrl { get; }
        string AccountToken { get; }
        IIgnores Ignores { get; }
    }
}
