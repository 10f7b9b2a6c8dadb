/*
 * Runs the client's AppConfig start-up once and checks, through the public singletons and
 * factories, which implementations it installed. These cover the OS-credential crypter, the
 * Windows path factories, the watcher, filesystem, disk-space monitor, locked-path factory and
 * sync settings. The working directory is saved before Config and restored in finally, so later
 * tests see the original directory.
 */
using System;
using System.IO;
using System.Reflection;
using AccessControl.Client;
using BelnoZo;
using BelnoZo.Business;
using BelnoZo.Business.Singletons;
using Encryption;
using IO.filesystem.Filesystem;
using IO.filesystem.Watcher;
using IO.filesystem.windows;
using IO.filesystem.windows.Locking;
using IO.filesystem.windows.Monitor;
using IO.filesystem.windows.Path;
using IO.filesystem.windows.Settings;
using IO.filesystem.windows.Watcher;
using IO.Path;
using Xunit;

namespace SoldeLor.Tests.Client
{
    public class AppConfigTests
    {
        [Fact]
        public void StartUpSetsUpTheClientsServices()
        {
            var cwd = Directory.GetCurrentDirectory();
            try
            {
                new AppConfig().Config();
            }
            finally
            {
                Directory.SetCurrentDirectory(cwd);
            }

            // An encrypt and decrypt round trip shows that an OS-credential crypter is set.
            Assert.Equal("secret", Crypter.decryptWithOSCredential(Crypter.encryptWithOSCredential("secret")));
            Assert.IsType<WindowsRootlessPathFactory>(GlobalPathFactory.GetRootless());
            Assert.IsType<WindowsRelativePathFactory>(GlobalPathFactory.GetRelative());
            var root = GlobalPathFactory.GetRootless().CreateFromAbsolutePath(System.IO.Path.GetTempPath(), System.IO.Path.GetTempPath());
            // The watcher is cast to IDisposable so the using block disposes it.
            using (var watcher = (IDisposable)FilesystemWatcherFactory.Get("test", root, 4096))
            {
                Assert.IsType<WindowsFilesystemWatcher>(watcher);
            }
            var fs = Assert.IsType<WindowsFilesystem>(global::IO.filesystem.Filesystem.Filesystem.Instance);
            Assert.IsType<WindowsLocalDiskSpaceMonitor>(global::Utils.Singleton<LocalDiskSpaceMonitorManager>.Instance.Monitor);
            Assert.IsType<WindowsLockedPathFactory>(LockManager.Instance.LockedPathFactory);
            // Both the replica factory and the replica manager must hold the very same filesystem
            // instance the singleton returns.
            Assert.Same(fs, LocalReplicaFactory.FileSystem);
            Assert.Same(fs, ReplicaManager.FileSystem);
            Assert.IsType<WindowsFilesystemSyncSettings>(ReplicaManager.SyncSettings);
            // PermissionManager's private pathFactory field is read through reflection.
            var permissionPaths = typeof(PermissionManager).GetField("pathFactory", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(PermissionManager.Instance);
            Assert.IsType<WindowsRelativePathFactory>(permissionPaths);
        }
    }
}
