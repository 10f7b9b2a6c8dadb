using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using ShellExtension.ContextMenu;
using ShellExtension.Data;
using Xunit;

namespace SoldeLor.Tests.Shell
{
    [Collection("ShellDB")]
    public class ContextMenuTests : IDisposable
    {
        readonly string dir = Path.Combine(Path.GetTempPath(), "sl-shell-" + Guid.NewGuid().ToString("N"));
        readonly string mountPoint;

        public ContextMenuTests()
        {
            TestDisplay.Ensure();
            mountPoint = Path.Combine(dir, "Sync");
            Directory.CreateDirectory(Path.Combine(mountPoint, "docs"));
            Directory.CreateDirectory(Path.Combine(dir, "Sync2", "docs"));
            ShellDatabase.DefaultPath = Path.Combine(dir, "shell.db");
            ShellDataContext.Init(ShellDatabase.DefaultPath, ShellDatabase.DefaultCreateScriptPath);
            using (var db = new ShellDataContext())
            {
                db.Workspace.Add(new Workspace { Name = "Team", MountPoint = mountPoint, WorkspaceStatus = Status.InSync });
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
            ShellDatabase.DefaultPath = null;
            Directory.Delete(dir, true);
        }

        static ContextMenuStrip Menu(params string[] folders)
        {
            var menu = new FolderContextMenu();
            menu.Initialize(folders);
            return menu.QueryContextMenu();
        }

        static string[] Names(ContextMenuStrip menu) => menu.Items.Cast<ToolStripItem>().Select(i => i.Name).ToArray();

        static void Click(ContextMenuStrip menu, string name) => menu.Items.Cast<ToolStripItem>().Single(i => i.Name == name).PerformClick();

        [Fact]
        public void MenuOnlyForFoldersInsideAWorkspace()
        {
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
                Assert.Equal(new Ignore("Team", "docs"), db.Ignore.Single());
            }
            var menu = Menu(docs);
            Assert.Contains("RemoveIgnore", Names(menu));
            Click(menu, "RemoveIgnore");
            Click(Menu(docs), "Invite");
            using (var db = new ShellDataContext())
            {
                Assert.Empty(db.Ignore);
            }
            Assert.Equal(new[] { "AddIgnore\tTeam\tdocs", "RemoveIgnore\tTeam\tdocs", "Invite\tTeam\tdocs" }, File.ReadAllLines(ShellDatabase.RequestsPath));
        }

        [Fact]
        public void ResolveForAFolderInErrorAndSystemIgnoresCount()
        {
            using (var db = new ShellDataContext())
            {
                db.PathStatus.Add(new PathStatus { WorkspaceID = "Team", SyncPath = "docs", SyncPathStatus = Status.Error });
                db.Ignore.Add(new Ignore("", @"(^|[\\/])\.Sync([\\/]|$)"));
                db.SaveChanges();
            }
            Assert.Contains("Resolve", Names(Menu(Path.Combine(mountPoint, "docs"))));
            Assert.Contains("RemoveIgnore", Names(Menu(Path.Combine(mountPoint, ".Sync", "x"))));
        }
    }
}
