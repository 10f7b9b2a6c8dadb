using System;
using API.Client.Providers;
using API.Response.Pipe;

namespace API.Client.Polling
{
    /// <summary>
    /// Notices about accounts, keyed by AccountName (the server user name).
    /// </summary>
    public interface IApiAccountPoller
    {
        event EventHandler<PipeMessageEventArgs<UpdatePassword>> PasswordChanged;
        event EventHandler<PipeMessageEventArgs<AccountConfirmed>> AccountConfirmed;
        event EventHandler<PipeMessageEventArgs<StartAccountTrial>> TrialStarted;
        event EventHandler<PipeMessageEventArgs<EndAccountTrial>> TrialEnded;
        event EventHandler<PipeMessageEventArgs<UpdateAccountInfo>> AccountInfoUpdated;
    }

    /// <summary>
    /// Notices about workspaces, keyed by WorkspaceName.
    /// </summary>
    public interface IApiWorkspacePoller
    {
        event EventHandler<PipeMessageEventArgs<UpdateUserList>> UserListUpdated;
        event EventHandler<PipeMessageEventArgs<NewWorkspace>> WorkspaceCreated;
        event EventHandler<PipeMessageEventArgs<DeleteLocalWorkspace>> WorkspaceDeleted;
        event EventHandler<PipeMessageEventArgs<UpdateWorkspace>> WorkspaceUpdated;
    }

    public interface ISettingsPoller
    {
        event EventHandler<PipeMessageEventArgs<UpdateSettings>> SettingsUpdated;
    }

    /// <summary>
    /// Polls the controller's pipe for the logged-on accounts and raises one event per notice.
    /// </summary>
    public interface IApiPoller : IApiAccountPoller, IApiWorkspacePoller, ISettingsPoller
    {
        /// <summary>
        /// Sets where the accounts to poll for come from; returns the poller.
        /// </summary>
        IApiPoller Initialize(IAccountInfoProvider pAccountInfoProvider);

        /// <summary>
        /// Polls every interval until Stop.
        /// </summary>
        void Start();
        void Stop();

        /// <summary>
        /// Polls once now, on the calling thread.
        /// </summary>
        void Poll();
    }
}
