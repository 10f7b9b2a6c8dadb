/*
 * Builds the right-click menu that the shell shows for folders and decides whether that menu
 * appears at all. CanShowMenu reads every Workspace row from the database and allows the menu only
 * when each selected path lies strictly below a workspace mount point. CreateMenu then assembles
 * the items between two separators, choosing some of them from CurrentStatus().
 */
using System;
using System.Data;
using System.Data.Common;
using System.Data.Linq;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Microsoft.Win32;
using BelnoZo;
using BelnoZo.Branding;
using ShellExtension.ContextMenu.Notification;
using ShellExtension.ContextMenu.Properties;
using ShellExtension.Data;
using ShellExtension.Logger;
using SharpShell.Attributes;
using SharpShell.Diagnostics;
using SharpShell.Interop;
using SharpShell.SharpContextMenu;
using Path = System.IO.Path;

using Color = System.Drawing.Color;
using Message=ShellExtension.Logger.Message;
namespace ShellExtension.ContextMenu
{
    [System.Runtime.InteropServices.ComVisible(true)]
    [COMServerAssociation(AssociationType.Directory)]
    public class FolderContextMenu : Contextmenu
    {
        protected override ContextMenuStrip CreateMenu()
        {
            var mInvite = MenuItemFactory.Invite;
            var mGetlink = MenuItemFactory.Getlink;
            var mNotify = MenuItemFactory.Notify;
            var mSendFolderLink = MenuItemFactory.Sendfolderlink;
            var mResolve = MenuItemFactory.Resolve;
            var mAddIgnore = MenuItemFactory.AddIgnore;
            var mRemoveIgnore = MenuItemFactory.RemoveIgnore;
            mInvite.Click += (sender, args) => Invite_Click(sender, args);
            mGetlink.Click += (sender, args) => GetLink_Click(sender, args);
            mNotify.Click += (sender, args) => Notify_Click(sender, args);
            mSendFolderLink.Click += (sender, args) => SendFolderLink_Click(sender, args);
            mResolve.Click += (sender, args) => Resolve_Click(sender, args);

            var menu = new ContextMenuStrip();
            menu.Items.Add(MenuItemFactory.Separator);
            menu.Items.Add(mInvite);
            menu.Items.Add(mGetlink);
            menu.Items.Add(mSendFolderLink);

            // The Resolve item is offered only when the current status is GREENER.
            if (CurrentStatus()== ShellExtension.Data.Status.GREENER)
            {
                menu.Items.Add(mResolve);
            }

            // Exactly one of AddIgnore and RemoveIgnore is added, and its Click handler is wired
            // only in that branch, so the item that is not shown gets no handler.
            if (CurrentStatus() != ShellExtension.Data.Status.IGNORE)
            {
                mAddIgnore.Click += (sender, args) => AddIgnore_Click(sender, args);
                menu.Items.Add(mAddIgnore);
            }
            else
            {
                mRemoveIgnore.Click += (sender, args) => RemoveIgnore_Click(sender, args);
                menu.Items.Add(mRemoveIgnore);
            }
           
            menu.Items.Add(mNotify);
            menu.Items.Add(MenuItemFactory.Separator);
            return menu;
        }

        protected override bool CanShowMenu()
        {
            // Starts true, so an empty selection shows the menu; any one path outside every
            // workspace turns the result false.
            var canshow = true;
            using (var connection = CreateConnection())
            {
                connection.Open();
                // Existing directories and drive roots are kept as given, and other paths go
                // through Path.GetFullPath; Distinct then drops repeated paths so each is checked
                // once.
                var paths = SelectedItemPaths.Select(p => Directory.Exists(p)||Path.GetPathRoot(p)==p ? p : Path.GetFullPath(p)).Distinct();
                foreach (var path in paths)
                {
                    using (var db = new DataContext(connection))
                    {
                        // Mount point "D:\Work\" is trimmed and given one separator, becoming
                        // "D:\Work\". "D:\Work\Docs" passes, while "D:\Work" itself and
                        // "D:\Workshop\x" both fail. Empty mount points never match.
                        canshow = canshow && db.ExecuteQuery<Workspace>("SELECT * FROM Workspace").Where(ws => !string.IsNullOrEmpty(ws.MountPoint) && path.StartsWith(ws.MountPoint.TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar) && ws.MountPoint != path).Any();
                    }
                }
                connection.Close();
            }
            return canshow;
        }

    }
}
