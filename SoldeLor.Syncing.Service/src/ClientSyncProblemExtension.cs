/*
 * Converts a client sync problem into a messaging SyncProblem that carries the error's name as
 * text and the relative path.
 */
using Client.Problems.Sync;
using SoldeLor.Messaging.Objects;

namespace SoldeLor.Syncing.Service
{
	public static class ClientSyncProblemExtension
	{
		public static SyncProblem GetMessagingSyncProblem(this IClientSyncProblem problem) => new SyncProblem(problem.SyncError.ToString(), problem.Path.Relative);
	}
}
