using System;

namespace Connection
{
    /// <summary>
    /// No open connection serves the workspace asked for.
    /// </summary>
    public class ConnectionNotFoundProviderException : Exception
    {
        public string WorkspaceName { get; private set; }

        public ConnectionNotFoundProviderException(string pWorkspaceName)
            : base("No open connection for workspace [" + pWorkspaceName + "]")
        {
            WorkspaceName = pWorkspaceName;
        }
    }
}
