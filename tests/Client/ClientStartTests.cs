/*
 * Runs the client, or writes its shell database directly, and checks the folder context menu
 * against a temporary profile. The constructor points XDG_CONFIG_HOME, XDG_DATA_HOME and the
 * ignores store into a new temp folder, and Dispose restores the earlier values and deletes that
 * folder. Each test stores a workspace "Team" with its "Sync" folder. It then checks which menu
 * items appear for paths inside and outside the mount point, what clicking them does to the user
 * ignores, and which path statuses bring up Resolve.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Client.Ignores;
using DB.Client;
using DB.Client.UoW.Local;
using DB.Client.Workspace.UnitOfWork;
using Ignores;
using ShellExtension.ContextMenu;
using SoldeLor.Tests.Shell;
using Xunit;

namespace SoldeLor.Tests.Client
{
    /// <summary>
    /// Tests that point the application-data folders at a temporary profile or run the main
    /// window; they run alone.
    /// </summary>
    [CollectionDefinition("ClientProfile", DisableParallelization = true)]
    public class ClientProfileCollection
    {
    }

    /// <summary>
    /// The ClientProfile collection disables parallel runs, since the environment variables,
    /// StoreDirectory and current directory changed here are process-wide.
    /// </summary>
    [Collection("ClientProfile")]
    public class ClientStartTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so config, data and cwd hold the
        /// values from before the test, which Dispose restores.
        /// </summary>
        readonly string dir = Path.Combine(Path.GetTempPath(), "sl-client-" + Guid.NewGuid().ToString("N"));
        readonly string config = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
        readonly string data = Environment.GetEnvironmentVariable("XDG_DATA_HOME");
        readonly string cwd = Directory.GetCurrentDirectory();

        public ClientStartTests()
        {
            TestDisplay.Ensure();
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(dir, "config"));
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", Path.Combine(dir, "data"));
            ClientIgnores.StoreDirectory = Path.Combine(dir, "ignores");
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", config);
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", data);
            ClientIgnores.StoreDirectory = null;
            Directory.SetCurrentDirectory(cwd);
            Directory.Delete(dir, true);
        }

        /// <summary>
        /// Returns the names of the items for a folder, or null when QueryContextMenu returns null.
        /// The tests read null as no menu for that path.
        /// </summary>
        static string[] MenuFor(string folder)
        {
            var menu = new FolderContextMenu();
            menu.Initialize(new[] { folder });
            return menu.QueryContextMenu()?.Items.Cast<ToolStripItem>().Select(i => i.Name).ToArray();
        }

        static void Click(string folder, string item)
        {
            var menu = new FolderContextMenu();
            menu.Initialize(new[] { folder });
            // Single throws when the named item is missing, which fails the test.
            menu.QueryContextMenu().Items.Cast<ToolStripItem>().Single(i => i.Name == item).PerformClick();
        }

        /// <summary>
        /// Reads Team's user ignore patterns fresh from the store on each call.
        /// </summary>
        static string[] UserIgnores() => new ClientIgnores("Team", new SystemIgnores()).GetUserIgnores().Select(i => i.Pattern).ToArray();

        /// <summary>
        /// Checks up to 100 times, 100 ms apart (about 10 s), then once more, so the result
        /// reflects the latest state.
        /// </summary>
        static bool WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++)
            {
                Thread.Sleep(100);
            }
            return condition();
        }

        static Form MainWindow() => System.Windows.Forms.Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Name == "MainWindow" && f.Visible);

        /// <summary>
        /// The workspace Team with its folder Sync, stored as the service stores it.
        /// </summary>
        string AddTeamWorkspace()
        {
            // The workspace and its replica go to the roaming store. A local row with the same
            // replica ID carries the mount point as PreferredPath.
            var mountPoint = Path.Combine(dir, "Sync");
            using (var uow = new ClientRoamingWorkspaceUnitOfWork())
            {
                var ws = uow.Workspaces.CreateWorkspace(Guid.NewGuid(), "Team", "Team");
                ws.LocalReplicaID = uow.LocalReplicas.CreateReplica(5, (int)VirtualDriveType.Directory).ID;
                uow.Complete();
                using (var local = new ClientLocalUnitOfWork())
                {
                    local.LocalReplicas.Add(new global::DB.Client.Entity.Local.LocalReplica { ID = ws.LocalReplicaID, PreferredPath = mountPoint, VirtualDriveType = (int)VirtualDriveType.Directory });
                    local.Complete();
                }
            }
            return mountPoint;
        }

        [Fact]
        public void RunningClientKeepsTheShellDatabaseForItsWorkspaces()
        {
            var mountPoint = AddTeamWorkspace();
            // "private" is stored as a user ignore before start, so its menu must offer
            // RemoveIgnore.
            new ClientIgnores("Team", new SystemIgnores()).AddUserIgnore("private", UserIgnoreType.permanent, UnisonIgnoreType.partial, true);

            // The client runs on its own STA thread, as Windows Forms requires. The loop waits up
            // to 300 × 100 ms (about 30 s) for a visible main window.
            var client = new Thread(() => new BelnoZo.Application().Startup(new string[0]));
            client.SetApartmentState(ApartmentState.STA);
            client.Start();
            for (int i = 0; i < 300 && MainWindow() == null; i++)
            {
                Thread.Sleep(100);
            }
            var window = MainWindow();
            Assert.NotNull(window);

            // Neither the mount point itself nor a folder outside it gets a menu.
            Assert.Null(MenuFor(mountPoint));
            Assert.Null(MenuFor(Path.Combine(dir, "Other", "docs")));
            Assert.Contains("AddIgnore", MenuFor(Path.Combine(mountPoint, "docs")));
            Assert.Contains("RemoveIgnore", MenuFor(Path.Combine(mountPoint, "private", "x")));
            // Each click is followed by WaitFor, which gives the store up to about 10 s to show
            // the change.
            Click(Path.Combine(mountPoint, "docs"), "AddIgnore");
            Assert.True(WaitFor(() => UserIgnores().Contains("docs")));
            Click(Path.Combine(mountPoint, "private"), "RemoveIgnore");
            Assert.True(WaitFor(() => !UserIgnores().Contains("private")));
            Assert.Contains("RemoveIgnore", MenuFor(Path.Combine(mountPoint, "docs")));

            // Close runs on the window's own thread. The client thread must then end within 10 s,
            // after which "docs" gets no menu.
            window.Invoke((Action)window.Close);
            Assert.True(client.Join(10000));
            Assert.Null(MenuFor(Path.Combine(mountPoint, "docs")));
        }

        [Fact]
        public void PathStatusesTheClientWritesDecideTheResolveItem()
        {
            var mountPoint = AddTeamWorkspace();
            // No client runs here: DBWriter stores the workspace and the statuses itself. Error on
            // "docs" brings up Resolve, and InSync removes it again.
            var writer = new global::Shell.DBWriter();
            var team = BelnoZo.Business.WorkspaceFactory.getInstance().GetObject("Team");
            writer.UpdateWorkspace(team);

            writer.SetPathStatus(team, new Dictionary<string, global::Shell.Overlay.Overlay> { { "docs", global::Shell.Overlay.Overlay.Error } });
            Assert.Contains("Resolve", MenuFor(Path.Combine(mountPoint, "docs")));
            writer.SetPathStatus(team, new Dictionary<string, global::Shell.Overlay.Overlay> { { "docs", global::Shell.Overlay.Overlay.InSync } });
            Assert.DoesNotContain("Resolve", MenuFor(Path.Combine(mountPoint, "docs")));
            writer.Cleanup();
        }
    }
}
