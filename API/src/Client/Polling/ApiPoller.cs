/*
 * Drives the notice pipe: a timer calls Poll each interval, Poll asks the provider for the
 * logged-on accounts and fetches each one's notices through IApi.GetPipeMessages, and Raise turns
 * each notice into its typed event. Initialize must run first, since Poll returns at once without
 * a provider. pollLock is shared by Start, Stop and Poll, so starting or stopping waits for a
 * running poll, and a timer tick that finds the lock held does nothing.
 */
using System;
using System.Linq;
using System.Threading;
using API.Client.Providers;
using API.Response.Pipe;
using Logging;

namespace API.Client.Polling
{
    /// <summary>
    /// Asks the controller, every interval, for the notices of each logged-on account and raises
    /// the matching event on the polling thread. A poll that fails for one account is logged and
    /// the other accounts are still polled. Polls never overlap: one that comes while another
    /// runs is skipped.
    /// </summary>
    public class ApiPoller : IApiPoller, IDisposable
    {
        private static readonly ILog log = LogManager.GetClassLogger(typeof(ApiPoller));

        private readonly IApi api;
        private readonly TimeSpan interval;
        private readonly string locationID;
        private readonly string clientVersion;
        /// <summary>
        /// Guards the timer and also marks a poll in progress; Monitor locks are reentrant, so an
        /// event handler on the polling thread can call Stop without blocking.
        /// </summary>
        private readonly object pollLock = new object();
        private IAccountInfoProvider accountInfoProvider;
        private Timer timer;

        public event EventHandler<PipeMessageEventArgs<UpdatePassword>> PasswordChanged;
        public event EventHandler<PipeMessageEventArgs<AccountConfirmed>> AccountConfirmed;
        public event EventHandler<PipeMessageEventArgs<StartAccountTrial>> TrialStarted;
        public event EventHandler<PipeMessageEventArgs<EndAccountTrial>> TrialEnded;
        public event EventHandler<PipeMessageEventArgs<UpdateAccountInfo>> AccountInfoUpdated;
        public event EventHandler<PipeMessageEventArgs<UpdateUserList>> UserListUpdated;
        public event EventHandler<PipeMessageEventArgs<NewWorkspace>> WorkspaceCreated;
        public event EventHandler<PipeMessageEventArgs<DeleteLocalWorkspace>> WorkspaceDeleted;
        public event EventHandler<PipeMessageEventArgs<UpdateWorkspace>> WorkspaceUpdated;
        public event EventHandler<PipeMessageEventArgs<UpdateSettings>> SettingsUpdated;

        /// <summary>
        /// An interval below one second is taken as one second.
        /// </summary>
        public ApiPoller(IApi pApi, double pIntervalSeconds, Guid pLocationID, string pClientVersion)
        {
            api = pApi;
            // Example: 0.25 gives a one second interval, while 30 stays 30 seconds.
            interval = TimeSpan.FromSeconds(Math.Max(1d, pIntervalSeconds));
            // Kept as text and always passed, so ClientApi's null fallbacks are never used from
            // here.
            locationID = pLocationID.ToString();
            clientVersion = pClientVersion;
        }

        public IApiPoller Initialize(IAccountInfoProvider pAccountInfoProvider)
        {
            accountInfoProvider = pAccountInfoProvider;
            return this;
        }

        public void Start()
        {
            lock (pollLock)
            {
                // A second Start while running keeps the existing timer; the first tick comes one
                // interval after Start, not at once.
                if (timer == null)
                    timer = new Timer(_ => Poll(), null, interval, interval);
            }
        }

        public void Stop()
        {
            lock (pollLock)
            {
                timer?.Dispose();
                timer = null;
            }
        }

        public void Poll()
        {
            // TryEnter rather than lock: a tick that arrives during another poll, Start or Stop is
            // dropped instead of queued, so ticks cannot pile up.
            if (accountInfoProvider == null || !Monitor.TryEnter(pollLock))
                return;

            try
            {
                // ToList takes a snapshot, so a change to the provider's collection during the
                // loop does not disturb this poll's enumeration.
                foreach (var account in accountInfoProvider.GetLoggedOnAccountInfos().ToList())
                {
                    try
                    {
                        // Handlers run inside this try, so a throwing handler is logged like a
                        // failed request and skips that account's remaining notices for this poll.
                        foreach (var message in api.GetPipeMessages(account.Token, locationID, clientVersion))
                            Raise(message);
                    }
                    catch (Exception ex)
                    {
                        log.Error($"Polling notices for {account.Email} failed", ex);
                    }
                }
            }
            finally
            {
                Monitor.Exit(pollLock);
            }
        }

        private void Raise(PipeMessage message)
        {
            // Each type built by PipeMessage.Create has a case here; when an event has no
            // subscriber, ?. skips it and the notice is dropped.
            switch (message)
            {
                case UpdatePassword m: PasswordChanged?.Invoke(this, new PipeMessageEventArgs<UpdatePassword>(m)); break;
                case AccountConfirmed m: AccountConfirmed?.Invoke(this, new PipeMessageEventArgs<AccountConfirmed>(m)); break;
                case StartAccountTrial m: TrialStarted?.Invoke(this, new PipeMessageEventArgs<StartAccountTrial>(m)); break;
                case EndAccountTrial m: TrialEnded?.Invoke(this, new PipeMessageEventArgs<EndAccountTrial>(m)); break;
                case UpdateAccountInfo m: AccountInfoUpdated?.Invoke(this, new PipeMessageEventArgs<UpdateAccountInfo>(m)); break;
                case UpdateUserList m: UserListUpdated?.Invoke(this, new PipeMessageEventArgs<UpdateUserList>(m)); break;
                case NewWorkspace m: WorkspaceCreated?.Invoke(this, new PipeMessageEventArgs<NewWorkspace>(m)); break;
                case DeleteLocalWorkspace m: WorkspaceDeleted?.Invoke(this, new PipeMessageEventArgs<DeleteLocalWorkspace>(m)); break;
                case UpdateWorkspace m: WorkspaceUpdated?.Invoke(this, new PipeMessageEventArgs<UpdateWorkspace>(m)); break;
                case UpdateSettings m: SettingsUpdated?.Invoke(this, new PipeMessageEventArgs<UpdateSettings>(m)); break;
            }
        }

        public void Dispose()
        {
            Stop();
        }
    }
}
