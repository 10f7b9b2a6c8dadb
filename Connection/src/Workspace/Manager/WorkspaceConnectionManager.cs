/*
 * Shares one sync connection among registered workspaces. ConnectWorkspace registers a workspace,
 * has EnsureConnected open and authenticate a connection if none is live, and then subscribes the
 * workspace's paths. The workspaces dictionary is the shared state: a disconnect marks every entry
 * unsubscribed and schedules a one-shot timer whose Reconnect reopens the connection and
 * resubscribes each entry. The closing flag or an empty dictionary stops retries, and removing the
 * last workspace closes everything through DisconnectAll.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Connection.Auth;
using Connection.Events;
using Connection.Facotry;
using Connection.Manager;
using Connection.Workspace.Subscribe;
using Logging;
using Messaging.Client;

namespace Connection.Workspace.Manager
{
    /// <summary>
    /// Keeps the persistent connection to the sync server that the open workspaces share.
    /// </summary>
    public interface IWorkspaceConnectionManager
    {
        /// <summary>
        /// Raised when the persistent connection opens (also after a reconnect), before the accounts
        /// authenticate and the workspaces subscribe.
        /// </summary>
        event EventHandler<ConnectedEventArgs> Connected;

        /// <summary>
        /// Raised from OnDisconnected after every workspace is marked unsubscribed and before a
        /// reconnect is scheduled.
        /// </summary>
        event EventHandler<DisconnectedEventArgs> Disconnected;

        /// <summary>
        /// Opens the connection if needed (see PersistentConnectionSettings, ExternalAuthInfo) and
        /// subscribes the workspace's paths to its update events.
        /// </summary>
        Task<ISyncClient> ConnectWorkspace(string pWorkspaceName, IEnumerable<string> pPaths);

        /// <summary>
        /// Unsubscribes the workspace; the connection closes with the last one.
        /// </summary>
        void DisconnectWorkspace(string pWorkspaceName);

        /// <summary>
        /// Throws ConnectionNotFoundProviderException when the workspace has no open connection.
        /// </summary>
        ISyncClient GetExistingConnectionForWorkspace(string pWorkspaceName);

        /// <summary>
        /// Stops retries, forgets every workspace and closes the connection. Dispose calls this
        /// too.
        /// </summary>
        void DisconnectAll();
    }

    public class WorkspaceConnectionManager : IWorkspaceConnectionManager, IDisposable
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(WorkspaceConnectionManager));

        private readonly IConnectionFactory connectionFactory;
        private readonly IAuthorizer authorizer;
        private readonly Func<IWorkspaceSubscriber> subscriberFactory;
        private readonly PersistentConnectionSettings settings;
        private readonly ExternalAuthInfo authInfo;

        /// <summary>
        /// Keyed by workspace name, so a second ConnectWorkspace for the same name replaces the
        /// entry.
        /// </summary>
        private readonly ConcurrentDictionary<string, WorkspaceConnection> workspaces = new ConcurrentDictionary<string, WorkspaceConnection>();
        /// <summary>
        /// Lets only one EnsureConnected run at a time, so a caller that waited finds and reuses
        /// the connection the first one opened.
        /// </summary>
        private readonly SemaphoreSlim connectLock = new SemaphoreSlim(1, 1);
        /// <summary>
        /// Holds the client EnsureConnected last opened. The other members read it without taking
        /// connectLock.
        /// </summary>
        private ISyncClient connection;
        /// <summary>
        /// A one-shot timer. ScheduleReconnect disposes the previous one before creating a new one.
        /// </summary>
        private Timer reconnectTimer;
        /// <summary>
        /// Set by DisconnectAll and cleared by ConnectWorkspace. While it is set, no reconnect is
        /// scheduled or run.
        /// </summary>
        private bool closing;

        public event EventHandler<ConnectedEventArgs> Connected;

        public event EventHandler<DisconnectedEventArgs> Disconnected;

        public WorkspaceConnectionManager(
            IConnectionFactory pConnectionFactory,
            IAuthorizer pAuthorizer,
            Func<IWorkspaceSubscriber> pSubscriberFactory,
            PersistentConnectionSettings pSettings,
            ExternalAuthInfo pAuthInfo)
        {
            this.connectionFactory = pConnectionFactory;
            this.authorizer = pAuthorizer;
            this.subscriberFactory = pSubscriberFactory;
            this.settings = pSettings;
            this.authInfo = pAuthInfo;
        }

        public async Task<ISyncClient> ConnectWorkspace(string pWorkspaceName, IEnumerable<string> pPaths)
        {
            // A new subscriber per call, so each workspace keeps its own name and path list.
            IWorkspaceSubscriber subscriber = this.subscriberFactory();
            subscriber.WorkspaceName = pWorkspaceName;
            // ToList copies the paths once, so later changes to the caller's sequence do not reach
            // the subscriber.
            subscriber.Paths = pPaths.ToList();
            var workspace = new WorkspaceConnection(pWorkspaceName, subscriber);
            // Registered before connecting, so a later successful reconnect subscribes this
            // workspace even if this connect fails.
            this.workspaces[pWorkspaceName] = workspace;
            // Undoes an earlier DisconnectAll so that retries can be scheduled again.
            this.closing = false;

            ISyncClient client;
            try
            {
                client = await this.EnsureConnected().ConfigureAwait(false);
            }
            catch (Exception)
            {
                // The server may come later: the workspace stays registered and is subscribed
                // when a retry connects.
                this.ScheduleReconnect();
                // The caller still sees the failure, even though a retry may now be pending.
                throw;
            }

            // Subscribe can block while it waits for replies, so it runs on the thread pool rather
            // than the caller's thread.
            workspace.Subscribed = await Task.Run(() => subscriber.Subscribe(client)).ConfigureAwait(false);
            if (!workspace.Subscribed)
            {
                log.Warn("Workspace [" + pWorkspaceName + "] is connected but not subscribed to its update events");
            }

            return client;
        }

        public void DisconnectWorkspace(string pWorkspaceName)
        {
            if (this.workspaces.TryRemove(pWorkspaceName, out WorkspaceConnection workspace))
            {
                ISyncClient client = this.connection;
                // Unsubscribe is sent only on a live connection for a workspace that had
                // subscribed. In every other case, removal is local only.
                if (client != null && client.IsConnected && workspace.Subscribed)
                {
                    workspace.Subscriber.Unsubscribe(client);
                }
            }

            // This check runs even when the name was not registered, so calling it on an empty
            // manager also closes the connection.
            if (this.workspaces.IsEmpty)
            {
                this.DisconnectAll();
            }
        }

        public ISyncClient GetExistingConnectionForWorkspace(string pWorkspaceName)
        {
            ISyncClient client = this.connection;
            // Requires both a live connection and a registration for the name. If either is
            // missing, the method throws.
            if (client == null || !client.IsConnected || !this.workspaces.ContainsKey(pWorkspaceName))
            {
                throw new ConnectionNotFoundProviderException(pWorkspaceName);
            }

            return client;
        }

        public void DisconnectAll()
        {
            // Set first, so a disconnect that follows Close below does not schedule a reconnect.
            this.closing = true;
            this.reconnectTimer?.Dispose();
            this.reconnectTimer = null;
            this.workspaces.Clear();
            this.connection?.Close();
        }

        private async Task<ISyncClient> EnsureConnected()
        {
            await this.connectLock.WaitAsync().ConfigureAwait(false);
            try
            {
                // A live connection is reused, while a missing or dropped one is replaced by a new
                // connect.
                if (this.connection != null && this.connection.IsConnected)
                {
                    return this.connection;
                }

                log.Info("Connecting to " + this.settings.HostName + ":" + this.settings.Port);
                ISyncClient client = await this.connectionFactory.Connect(
                    this.settings.HostName, this.settings.Port, this.settings.Secure, this.settings.KeepAliveSeconds, this.settings.TimeoutInSeconds).ConfigureAwait(false);
                client.TimeoutInSeconds = this.settings.TimeoutInSeconds;
                // Hooked before the client is stored, so a drop right after connecting still
                // reaches OnDisconnected.
                client.Disconnected += this.OnDisconnected;
                this.connection = client;
                // Raised before authentication, while connectLock is still held.
                this.Connected?.Invoke(this, new ConnectedEventArgs(client));

                // Accounts are read again on every connect. Authorization never fails the connect:
                // with 1 of 3 accounts accepted, the client is still returned.
                List<AuthInfo> accounts = this.authInfo.GetAuthInfo();
                List<AuthInfo> accepted = await this.authorizer.Authorize(client, accounts).ConfigureAwait(false);
                log.Info("Connected to " + this.settings.HostName + "; " + accepted.Count + " of " + accounts.Count + " account(s) authenticated");
                return client;
            }
            finally
            {
                // Released in finally so that a failed connect does not leave later callers
                // waiting.
                this.connectLock.Release();
            }
        }

        private void OnDisconnected(ISyncClient pClient)
        {
            // Unhooked so that this client, once replaced, raises no more events here.
            pClient.Disconnected -= this.OnDisconnected;
            log.Info("Connection to " + this.settings.HostName + " closed");
            foreach (WorkspaceConnection workspace in this.workspaces.Values)
            {
                // Every entry is marked unsubscribed. Reconnect sets each one again from its
                // subscriber's result.
                workspace.Subscribed = false;
            }

            this.Disconnected?.Invoke(this, new DisconnectedEventArgs(pClient));

            this.ScheduleReconnect();
        }

        private void ScheduleReconnect()
        {
            lock (this.workspaces)
            {
                // No retry is scheduled after DisconnectAll, when ReconnectSeconds is 0 or less,
                // or when no workspace is left. For example, ReconnectSeconds 30 runs Reconnect
                // once, 30 s later.
                if (!this.closing && this.settings.ReconnectSeconds > 0 && !this.workspaces.IsEmpty)
                {
                    this.reconnectTimer?.Dispose();
                    // An infinite period makes the timer fire only once. A failed Reconnect
                    // schedules the next attempt itself.
                    this.reconnectTimer = new Timer(_ => this.Reconnect(), null, TimeSpan.FromSeconds(this.settings.ReconnectSeconds), Timeout.InfiniteTimeSpan);
                }
            }
        }

        /// <summary>
        /// Opens the connection again and resubscribes every workspace; a failure tries again after
        /// ReconnectSeconds.
        /// </summary>
        private async void Reconnect()
        {
            // The timer may already have fired when DisconnectAll ran, so the flag is checked
            // again here.
            if (this.closing)
            {
                return;
            }

            try
            {
                ISyncClient client = await this.EnsureConnected().ConfigureAwait(false);
                foreach (WorkspaceConnection workspace in this.workspaces.Values)
                {
                    // Resubscribe is tried first, and a false result falls back to a full
                    // Subscribe. A throw from either ends the loop and goes to the catch.
                    workspace.Subscribed = workspace.Subscriber.Resubscribe(client) || workspace.Subscriber.Subscribe(client);
                }
            }
            catch (Exception ex)
            {
                // Nothing awaits this async void method, so failures are logged and retried here
                // rather than passed to a caller.
                log.Warn("Reconnecting to " + this.settings.HostName + " failed; next try in " + this.settings.ReconnectSeconds + " s", ex);
                this.ScheduleReconnect();
            }
        }

        public void Dispose()
        {
            this.DisconnectAll();
            // Disposed after DisconnectAll has stopped the timer and closed the connection.
            this.connectLock.Dispose();
        }
    }
}
