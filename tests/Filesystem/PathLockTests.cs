/*
 * Locks a temp file through the Windows locked path factory as if another location held the lock.
 * It checks that appends fail with IOException while reads still return the content, and that
 * LockExpired fires once the expiry passes. Unlock must restore write access.
 */
using System;
using System.IO;
using System.Threading;
using IO;
using IO.filesystem.Locking;
using IO.filesystem.windows;
using IO.filesystem.windows.Locking;
using IO.filesystem.windows.Path;
using Xunit;

namespace SoldeLor.Tests.Filesystem
{
    public class PathLockTests
    {
        [Fact]
        public void FileLockedByAnotherLocationIsReadOnlyUntilUnlockedAndReportsExpiry()
        {
            string root = Directory.CreateDirectory(System.IO.Path.Combine(System.IO.Path.GetTempPath(), "lock-" + Guid.NewGuid())).FullName;
            try
            {
                string file = System.IO.Path.Combine(root, "a.txt");
                File.WriteAllText(file, "x");
                WindowsFilesystem.Initialize();
                var factory = new WindowsLockedPathFactory(new WindowsFilesystem());
                ILockedPath locked = factory.GetInstance(new LockedPathInfo
                {
                    WorkspaceName = "ws",
                    Path = WindowsPath.CreateFromRelativePath(root, "a.txt"),
                    NodeType = NodeType.File,
                    ExpiryDateTime = DateTime.Now.AddMilliseconds(200),
                    LockLocationID = "other",
                    LocalLocationID = "here"
                });
                var expired = new ManualResetEventSlim();
                locked.LockExpired += (o, e) => expired.Set();

                locked.Lock();
                // The failed append leaves the content unchanged and still readable.
                Assert.Throws<IOException>(() => File.AppendAllText(file, "y"));
                Assert.Equal("x", File.ReadAllText(file));
                Assert.True(expired.Wait(5000));

                // Once Unlock runs, the same append succeeds and the content becomes xy.
                locked.Unlock();
                File.AppendAllText(file, "y");
                Assert.Equal("xy", File.ReadAllText(file));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
