/*
 * Tests the folder context menu built by FolderContextMenu against a shell database in a fresh
 * temp directory, and the requests its clicks leave for the client. The constructor points the XDG
 * folders, the ignores store and ShellDatabase.DefaultPath at that directory and registers one
 * in-sync workspace "Team" mounted at dir/Sync. Dispose puts the saved values back. Each test
 * builds a menu for some folders, reads item names or clicks items, then checks the shell
 * database, the requests file or the client's ignores file. The Menu, Names and Click helpers keep
 * each test down to menus and item names.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Client.Ignores;
using DB.Client;
using DB.Client.UoW.Local;
using DB.Client.Workspace.UnitOfWork;
using ShellExtension.ContextMenu;
using ShellExtension.Data;
using Xunit;

namespace SoldeLor.Tests.Shell
{
    /// <summary>
    /// Tests in the "ShellDB" collection do not run in parallel with each other, which matters
    /// because this class changes process-wide environment variables and static paths.
    /// </summary>
    [Collection("ShellDB")]
    public class ContextMenuTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sl-shell-" + Guid.NewGuid().ToString("N"));
        readonly string mountPoint;
        /// <summary>
        /// The values in place before the test are kept here and in the next two fields so Dispose
        /// can restore them.
        /// </summary>
        readonly string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string store = ClientIgnores.StoreDirectory;

        public ContextMenuTests()
        {
            // Windows Forms menus need an X display, so one is made sure of before any menu is
            // built.
            TestDisplay.Ensure();
            // the client's databases and ignores, for the tests that run its ShellRequests
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", dir);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", dir);
            // Ignore files written by the client side land in the temp directory, so the third
            // test can read dir/Team.ignores.
            ClientIgnores.StoreDirectory = dir;
            mountPoint = Path.Combine(dir, "Sync");
            Directory.CreateDirectory(Path.Combine(mountPoint, "docs"));
            // Sync2/docs lies outside every registered workspace and serves as the negative case
            // in the first test.
            Directory.CreateDirectory(Path.Combine(dir, "Sync2", "docs"));
            ShellDatabase.DefaultPath = Path.Combine(dir, "shell.db");
            // Creates the shell database at the new default path from its create script, before
            // the first ShellDataContext is opened.
            ShellDataContext.Init(ShellDatabase.DefaultPath, ShellDatabase.DefaultCreateScriptPath);
            using (var db = new ShellDataContext())
            {
                db.Workspace.Add(new Workspace { Name = "Team", MountPoint = mountPoint, WorkspaceStatus = Status.InSync });
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
            // Reset before the temp directory is deleted, so no later test opens a database in a
            // removed folder.
            ShellDatabase.DefaultPath = null;
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            ClientIgnores.StoreDirectory = store;
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Returns whatever QueryContextMenu gives for the folders, which is null when the
        /// selection gets no menu.
        /// </summary>
        static ContextMenuStrip Menu(params string[] folders)
        {
            var menu = new FolderContextMenu();
            menu.Initialize(folders);
            return menu.QueryContextMenu();
        }

        static string[] Names(ContextMenuStrip menu) => menu.Items.Cast<ToolStripItem>().Select(i => i.Name).ToArray();

        /// <summary>
        /// Single throws when no item, or more than one, has the name, so a click on an item the
        /// menu does not offer fails the test.
        /// </summary>
        static void Click(ContextMenuStrip menu, string name) => menu.Items.Cast<ToolStripItem>().Single(i => i.Name == name).PerformClick();

        [Fact]
        public void MenuOnlyForFoldersInsideAWorkspace()
        {
            // Neither the mount point itself nor a folder outside a workspace gets a menu; a
            // folder inside the workspace gets seven items, the first and last with empty names.
            Assert.Null(Menu(mountPoint));
            Assert.Null(Menu(Path.Combine(dir, "Sync2", "docs")));
            Assert.Equal(new[] { "", "Invite", "GetLink", "SendFolderLink", "AddIgnore", "SetNotification", "" }, Names(Menu(Path.Combine(mountPoint, "docs"))));
        }

        [Fact]
        public void IgnoreItemsAddAndRemoveTheFolderAndTellTheClient()
        {
            var docs = Path.Combine(mountPoint, "docs");
            Click(Menu(docs), "AddIgnore");
            using (var db = new ShellDataContext())
            {
                // The ignore is stored as the workspace name plus the folder's path relative to
                // the mount point.
                Assert.Equal(new Ignore("Team", "docs"), db.Ignore.Single());
            }
            var menu = Menu(docs);
            // Once the folder is ignored, the menu offers RemoveIgnore for it.
            Assert.Contains("RemoveIgnore", Names(menu));
            Click(menu, "RemoveIgnore");
            Click(Menu(docs), "Invite");
            using (var db = new ShellDataContext())
            {
                Assert.Empty(db.Ignore);
            }
            // Each click appends one tab-separated line of action, workspace and relative path, in
            // click order.
            Assert.Equal(new[] { "AddIgnore\tTeam\tdocs", "RemoveIgnore\tTeam\tdocs", "Invite\tTeam\tdocs" }, File.ReadAllLines(ShellDatabase.RequestsPath));
        }

        /// <summary>
        /// Remove on a folder inside an ignored one removes the ignore above it, and the running
        /// client is handed that ignore.
        /// </summary>
        [Fact]
        public void RemoveIgnoreBelowAnIgnoredFolderEndsThatIgnoreInTheClient()
        {
            // Sets up the client's roaming and local records for "Team" with the same replica ID
            // and the temp mount point, so the client side can map the shell's paths to this
            // workspace.
            using (var uow = new ClientRoamingWorkspaceUnitOfWork())
            using (var local = new ClientLocalUnitOfWork())
            {
                var ws = uow.Workspaces.CreateWorkspace(Guid.NewGuid(), "Team", "Team");
                ws.LocalReplicaID = uow.LocalReplicas.CreateReplica(5, (int)VirtualDriveType.Directory).ID;
                uow.Complete();
                local.LocalReplicas.Add(new global::DB.Client.Entity.Local.LocalReplica { ID = ws.LocalReplicaID, PreferredPath = mountPoint, VirtualDriveType = (int)VirtualDriveType.Directory });
                local.Complete();
            }
            var writer = new global::Shell.DBWriter();
            // The shell writer takes the client's view of "Team", so its requests are tied to the
            // workspace just created.
            writer.UpdateWorkspace(BelnoZo.Business.WorkspaceFactory.getInstance().GetObject("Team"));
            var docs = Path.Combine(mountPoint, "docs");
            using (var requests = new global::Shell.ShellRequests(writer))
            {
                Click(Menu(docs), "AddIgnore");
                // Process is called after each click, so the client handles the add before the
                // remove on the subfolder.
                requests.Process();
                Click(Menu(Path.Combine(docs, "sub")), "RemoveIgnore");
                requests.Process();
            }
            // Removing on docs/sub dropped the ignore on docs from the client's ignore file; the
            // menus for both folders then offer AddIgnore again.
            Assert.DoesNotContain("docs", File.ReadAllText(Path.Combine(dir, "Team.ignores")));
            Assert.Contains("AddIgnore", Names(Menu(docs)));
            Assert.Contains("AddIgnore", Names(Menu(Path.Combine(docs, "sub"))));
        }

        [Fact]
        public void ResolveForAFolderInErrorAndSystemIgnoresCount()
        {
            using (var db = new ShellDataContext())
            {
                // A sync-path status of Error on docs is enough to add Resolve to that folder's
                // menu.
                db.PathStatus.Add(new PathStatus { WorkspaceID = "Team", SyncPath = "docs", SyncPathStatus = Status.Error });
                // An ignore row whose pattern matches a ".Sync" path segment, so any path below
                // .Sync counts as ignored.
                db.Ignore.Add(new Ignore("", @"(^|[\\/])\.Sync([\\/]|$)"));
                db.SaveChanges();
            }
            Assert.Contains("Resolve", Names(Menu(Path.Combine(mountPoint, "docs"))));
            Assert.Contains("RemoveIgnore", Names(Menu(Path.Combine(mountPoint, ".Sync", "x"))));
        }
    }
}
