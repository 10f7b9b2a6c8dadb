using System;
using System.IO;
using ShellExtension.Data;

namespace ShellExtension.ContextMenu.Notification
{
    /// <summary>
    /// Hands a menu action to the running client, which holds the account and the server
    /// connection: one line "action TAB workspace TAB relative path" appended to the requests file
    /// beside the shell database.
    /// </summary>
    public static class ClientNotification
    {
        public static void Send(string pAction, string pWorkspaceName, string pRelativePath)
        {
            File.AppendAllText(ShellDatabase.RequestsPath, string.Join("\t", pAction, pWorkspaceName, pRelativePath) + Environment.NewLine);
        }
    }
}
