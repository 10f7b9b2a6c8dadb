using System;
using System.Collections.Generic;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;
using ShellExtension.ContextMenu.Notification;
using ShellExtension.Data;
using SharpShell.SharpContextMenu;
using Message = ShellExtension.Logger.Message;

namespace ShellExtension.ContextMenu
{
    /// <summary>
    /// Base of the context menus: reads the shell database the client writes, gives the status of
    /// the selected folder and runs the menu actions for the selected folders.
    /// </summary>
    public abstract class Contextmenu : SharpContextMenu
    {
        static readonly char[] Separators = { '\\', '/' };

        /// <summary>
        /// A connection to the shell database; it is not created when missing, so without a
        /// running client opening it fails and no menu is shown.
        /// </summary>
        protected DbConnection CreateConnection()
        {
            return new SqliteConnection(new SqliteConnectionStringBuilder { DataSource = ShellDatabase.DefaultPath, Mode = SqliteOpenMode.ReadWrite }.ToString());
        }

        /// <summary>
        /// Status of the first selected folder: its own PathStatus row, else IGNORE when an ignore
        /// of its workspace or a system ignore covers it, else InSync. None when it is in no
        /// workspace.
        /// </summary>
        protected Status CurrentStatus()
        {
            using (var connection = CreateConnection())
            {
                connection.Open();
                var folder = Folders(connection).FirstOrDefault();
                if (folder == null)
                {
                    return Status.None;
                }
                var row = Query(connection, "SELECT SyncPath, SyncPathStatus FROM PathStatus WHERE WorkspaceID = @p0", folder.Workspace)
                    .FirstOrDefault(r => Normalize(r[0]).Equals(folder.RelativePath, StringComparison.OrdinalIgnoreCase));
                if (row != null)
                {
                    return (Status)Convert.ToInt32(row[1]);
                }
                var covered = Query(connection, "SELECT WorkspaceID, Pattern FROM Ignore WHERE WorkspaceID = @p0 OR WorkspaceID = ''", folder.Workspace)
                    .Any(r => Covers(Convert.ToString(r[0]), Convert.ToString(r[1]), folder.RelativePath));
                return covered ? Status.IGNORE : Status.InSync;
            }
        }

        protected void Invite_Click(object sender, EventArgs e)
        {
            Notify("Invite");
        }

        protected void GetLink_Click(object sender, EventArgs e)
        {
            Notify("GetLink");
        }

        protected void Notify_Click(object sender, EventArgs e)
        {
            Notify("SetNotification");
        }

        protected void SendFolderLink_Click(object sender, EventArgs e)
        {
            Notify("SendFolderLink");
        }

        protected void Resolve_Click(object sender, EventArgs e)
        {
            Notify("Resolve");
        }

        /// <summary>
        /// Stores the folder as an ignore pattern of its workspace, so it shows as ignored at once,
        /// and tells the client to add it to the workspace's user ignores.
        /// </summary>
        protected void AddIgnore_Click(object sender, EventArgs e)
        {
            ForEachFolder("AddIgnore", (connection, folder) =>
            {
                if (!Query(connection, "SELECT Pattern FROM Ignore WHERE WorkspaceID = @p0", folder.Workspace).Any(r => Normalize(r[0]).Equals(folder.RelativePath, StringComparison.OrdinalIgnoreCase)))
                {
                    Execute(connection, "INSERT INTO Ignore (WorkspaceID, Pattern) VALUES (@p0, @p1)", folder.Workspace, folder.RelativePath);
                }
            });
        }

        /// <summary>
        /// Removes the workspace's ignore patterns that cover the folder (itself or a folder above
        /// it) and tells the client to remove the removed pattern, not the folder, from the user
        /// ignores. System patterns stay.
        /// </summary>
        protected void RemoveIgnore_Click(object sender, EventArgs e)
        {
            ForEachFolder("RemoveIgnore", (connection, folder) =>
            {
                foreach (var row in Query(connection, "SELECT ID, Pattern FROM Ignore WHERE WorkspaceID = @p0", folder.Workspace).Where(r => Covers(folder.Workspace, Convert.ToString(r[1]), folder.RelativePath)))
                {
                    Execute(connection, "DELETE FROM Ignore WHERE ID = @p0", row[0]);
                    folder.RelativePath = Normalize(row[1]);
                }
            });
        }

        void Notify(string pAction)
        {
            ForEachFolder(pAction, (connection, folder) => { });
        }

        /// <summary>
        /// Runs the action on each selected folder that lies in a workspace and hands it to the
        /// client; a failure is logged and never reaches the explorer.
        /// </summary>
        void ForEachFolder(string pAction, Action<DbConnection, SelectedFolder> pChange)
        {
            try
            {
                using (var connection = CreateConnection())
                {
                    connection.Open();
                    foreach (var folder in Folders(connection))
                    {
                        pChange(connection, folder);
                        ClientNotification.Send(pAction, folder.Workspace, folder.RelativePath);
                        Message.Log(string.Format("{0} {1} [{2}]", pAction, folder.Workspace, folder.RelativePath));
                    }
                }
            }
            catch (Exception exception)
            {
                Message.Error(pAction + " failed", exception);
            }
        }

        class SelectedFolder
        {
            public string Workspace;
            public string RelativePath;
        }

        /// <summary>
        /// The selected paths that lie below a workspace's mount point, each with its workspace
        /// name and its path relative to the mount point.
        /// </summary>
        IEnumerable<SelectedFolder> Folders(DbConnection pConnection)
        {
            var workspaces = Query(pConnection, "SELECT Name, MountPoint FROM Workspace").Where(r => !string.IsNullOrEmpty(Convert.ToString(r[1]))).ToList();
            foreach (var path in SelectedItemPaths)
            {
                foreach (var ws in workspaces)
                {
                    var mountPoint = Convert.ToString(ws[1]).TrimEnd(Separators);
                    if (path.Length > mountPoint.Length && path.StartsWith(mountPoint) && Array.IndexOf(Separators, path[mountPoint.Length]) >= 0)
                    {
                        yield return new SelectedFolder { Workspace = Convert.ToString(ws[0]), RelativePath = Normalize(path.Substring(mountPoint.Length)) };
                        break;
                    }
                }
            }
        }

        /// <summary>
        /// A relative path with '/' separators and none at either end.
        /// </summary>
        static string Normalize(object pPath)
        {
            return string.Join("/", Convert.ToString(pPath).Split(Separators, StringSplitOptions.RemoveEmptyEntries));
        }

        /// <summary>
        /// Whether an ignore row covers the folder: a user pattern (with a workspace) is a relative
        /// path that ignores itself and what lies below it; a system pattern (no workspace) is a
        /// regular expression matched against the relative path.
        /// </summary>
        static bool Covers(string pWorkspaceID, string pPattern, string pRelativePath)
        {
            if (string.IsNullOrEmpty(pWorkspaceID))
            {
                try
                {
                    return Regex.IsMatch(pRelativePath, pPattern, RegexOptions.IgnoreCase);
                }
                catch (ArgumentException)
                {
                    return false;
                }
            }
            var pattern = Normalize(pPattern);
            return pattern.Length > 0
                && (pRelativePath.Equals(pattern, StringComparison.OrdinalIgnoreCase)
                    || pRelativePath.StartsWith(pattern + "/", StringComparison.OrdinalIgnoreCase));
        }

        static List<object[]> Query(DbConnection pConnection, string pSql, params object[] pValues)
        {
            using (var cmd = Command(pConnection, pSql, pValues))
            using (var reader = cmd.ExecuteReader())
            {
                var rows = new List<object[]>();
                while (reader.Read())
                {
                    var row = new object[reader.FieldCount];
                    reader.GetValues(row);
                    rows.Add(row);
                }
                return rows;
            }
        }

        static void Execute(DbConnection pConnection, string pSql, params object[] pValues)
        {
            using (var cmd = Command(pConnection, pSql, pValues))
            {
                cmd.ExecuteNonQuery();
            }
        }

        static DbCommand Command(DbConnection pConnection, string pSql, object[] pValues)
        {
            var cmd = pConnection.CreateCommand();
            cmd.CommandText = pSql;
            for (int i = 0; i < pValues.Length; i++)
            {
                var parameter = cmd.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = pValues[i];
                cmd.Parameters.Add(parameter);
            }
            return cmd;
        }
    }
}
