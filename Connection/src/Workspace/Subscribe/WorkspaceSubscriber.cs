/*
 * Defines the contract for subscribing a connection to one workspace's paths. The manager sets
 * WorkspaceName and Paths, then calls Subscribe, Resubscribe or Unsubscribe, and each reports
 * success as a bool. The abstract base stores both properties, with Paths starting as an empty
 * list, and leaves the three operations to subclasses.
 */
using System.Collections.Generic;
using Messaging.Client;

namespace Connection.Workspace.Subscribe
{
    /// <summary>
    /// Subscribes a connection to the events of one workspace's paths.
    /// </summary>
    public interface IWorkspaceSubscriber
    {
        string WorkspaceName { get; set; }

        IEnumerable<string> Paths { get; set; }

        /// <summary>
        /// The manager runs this on the thread pool and stores the result as the workspace's
        /// Subscribed flag.
        /// </summary>
        bool Subscribe(ISyncClient connection);

        /// <summary>
        /// On reconnect, a false result makes the manager fall back to Subscribe.
        /// </summary>
        bool Resubscribe(ISyncClient connection);

        bool Unsubscribe(ISyncClient connection);
    }

    public abstract class WorkspaceSubscriber : IWorkspaceSubscriber
    {
        public string WorkspaceName { get; set; }

        public IEnumerable<string> Paths { get; set; } = new List<string>();

        public abstract bool Subscribe(ISyncClient connection);

        public abstract bool Resubscribe(ISyncClient connection);

        public abstract bool Unsubscribe(ISyncClient connection);
    }
}
