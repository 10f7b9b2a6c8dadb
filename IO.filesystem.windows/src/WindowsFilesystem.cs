/*
 * Filesystem services for the sync code. Space queries read DriveInfo for the drive that holds a
 * path, found through GetDriveRoot, and directory size comes from a recursive walk. Locking,
 * access rules, the read only drive and delete protection are handed to the CallbackfilterWrapper
 * singleton, but only once Initialize has set it up. Otherwise those calls do nothing, and any
 * exception they raise is logged at debug level and swallowed. Icons, disk renames, resource and
 * mount folders get fixed answers.
 */
using IO.filesystem.windows.Explorer;
using IO.filesystem.windows.Filters;
using IO.filesystem.windows.Path;
using IO.Path;
using ErrorHandling;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace IO.filesystem.windows
{
    public class WindowsFilesystem : IFilesystem, IFilesystemInfo, IFilesystemLocking, IFileSystemModification, IFilesystemAccessibility
    {
        private static readonly Logging.ILog log = Logging.LogManager.GetClassLogger(typeof(WindowsFilesystem));

        public WindowsFilesystem()
        {
        }

        /// <summary>
        /// Returns true when the driver was already set up or is set up now, and false when its
        /// initialization throws. Calling it again after success does nothing more.
        /// </summary>
        public static bool Initialize()
        {
            try 
            {
                if (!CallbackfilterWrapper.Instance.Initialized)
                {
                    CallbackfilterWrapper.Instance.Initialize();
                }
                return true;
            }
            catch (Exception e) 
            {
                // Without the driver every lock, access and delete-protection call does nothing.
                log.Error("Could not start the callback filter driver", e);
                return false; 
            }
        }

        /// <summary>
        /// Three ways to get somehow a correct avail space value
        /// 1. Ask Unison daemon for stats 
        /// 2. Get value from the driveInfo : for now selected
        /// 3. Use winsdows specific methods.
        /// </summary>
        /// <returns>Byte what is available on the disk where the watchfolder is located</returns>
        public long GetAvailableSpace(string drivePath)
        {
            // Example: drivePath D:\data gives root D:\, which matches drive name D:\ ignoring
            // case. A drive that is not ready is skipped, so it returns -1 like an unknown drive.
            var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.Name.ToLower().Equals(GetDriveRoot(drivePath).ToLower()) && d.IsReady);
            if(drive == null)
            {
                return -1;
            }
            // AvailableFreeSpace counts only the space the current user may use, which can be less
            // than total free space under quotas.
            return drive.AvailableFreeSpace;
        }

        public int GetAvailableSpacePercentage(string drivePath)
        {
            var drive = DriveInfo.GetDrives().FirstOrDefault(d => d.Name.ToLower().Equals(GetDriveRoot(drivePath).ToLower()) && d.IsReady);
            // The size check keeps TotalSize / 100 above zero, so the division cannot throw.
            if(drive != null && drive.TotalSize >= 100)
            {
                // Integer math truncates: a 500,000,000,000 byte disk with 123,000,000,000 free
                // gives 123,000,000,000 / 5,000,000,000 = 24, not 25. This uses total free space,
                // not the user's available space.
                return (int)(drive.TotalFreeSpace / (drive.TotalSize / 100));
            }
            // A missing, not ready or very small drive reads as 0 percent free, the same as a full
            // one.
            return 0;
        }

        public string GetDriveRoot(IPath path)
        {
            return GetDriveRoot(path.Absolute);
        }

        /// <summary>
        /// Off Windows every path has the root "/", so the disk is the mount point that holds the
        /// path (the longest drive name it lies under).
        /// </summary>
        public string GetDriveRoot(string path)
        {
            // Example: for /mnt/data/x with drives / and /mnt/data, both prefixes match (/ trims
            // to empty and gets / back), and the longer /mnt/data is returned.
            if (System.IO.Path.DirectorySeparatorChar != '\\')
            {
                // Appending / after trimming makes /mnt/data2 fail the prefix /mnt/data/, so a
                // mount only matches whole path segments.
                string fullPath = System.IO.Path.GetFullPath(path).TrimEnd('/') + "/";
                string mount = DriveInfo.GetDrives().Select(d => d.Name)
                    .Where(name => fullPath.StartsWith(name.TrimEnd('/') + "/", StringComparison.Ordinal))
                    .OrderByDescending(name => name.Length).FirstOrDefault();
                if (mount != null)
                {
                    return mount;
                }
            }
            // On Windows, or when no mount matched, the plain path root is used, for example D:\
            // for D:\data.
            return System.IO.Path.GetPathRoot(path);
        }

        public string GetResourceFolder()
        {
            return "";
        }

        /// <summary>
        /// Returns -1 if any part of the walk throws, for example on a folder that cannot be
        /// listed. It returns 0 for a path that is not an existing directory, so 0 does not prove
        /// an empty folder.
        /// </summary>
        public long GetDirectorySize(IPath path)
        {
            try
            {
                if (System.IO.Directory.Exists(path.Absolute))
                {
                    return GetDirectorySize(new System.IO.DirectoryInfo(path.Absolute));
                }
            }
            catch (Exception ) 
            {
                return -1;
            }

            return 0;
        }

        /// <summary>
        /// Sums file lengths depth first through every subfolder; folders themselves add nothing.
        /// </summary>
        private long GetDirectorySize(DirectoryInfo pDir)
        {
            long directorySize = 0;

            foreach (FileSystemInfo fileSystemInfo in pDir.GetFileSystemInfos())
            {
                if (fileSystemInfo is DirectoryInfo)
                {
                    directorySize += GetDirectorySize((DirectoryInfo)fileSystemInfo);
                }
                else if (fileSystemInfo is FileInfo)
                {
                    directorySize += ((FileInfo)fileSystemInfo).Length;
                }
            }

            return directorySize;
        }

        public string GetFilePathFromResources(string fileName)
        {
            string filePath;

            // The application folder is taken from the entry assembly, not the executing one, and
            // the returned path is not checked for existence.
            string parentDirectory = System.IO.Directory.GetParent(Assembly.GetEntryAssembly().Location).FullName;

            // search in application folder
            filePath = System.IO.Path.Combine(parentDirectory, fileName);

            return filePath;
        }

        public string GetMountDir()
        {
            return string.Empty;
        }

        public string GetMountDir(string label)
        {
            // Because GetMountDir is empty, Path.Combine returns the label unchanged; for example,
            // Backup gives Backup.
            return System.IO.Path.Combine(GetMountDir(), label);
        }

        public void SetAccessToPath(Filesystem.PathAccessInfo pPathAccessInfo, string pSyncer)
        {
            try
            {
                // Without Initialize the driver call is skipped silently. A driver failure only
                // leaves a debug log, so the caller cannot tell that the access was not applied.
                if(CallbackfilterWrapper.Instance.Initialized)
                {
                    CallbackfilterWrapper.Instance.SetAccessToPath(pPathAccessInfo, pSyncer);
                }
            }
            catch (Exception )
            {
                log.Debug( $"Failed to apply access on path: {pPathAccessInfo.Path.Absolute} syncer: {pSyncer} is readonly: {pPathAccessInfo.IsReadOnly}");
            }
        }

        public void SetAccessToPaths(IEnumerable<Filesystem.PathAccessInfo> pPathAccessInfos, string pSyncer)
        {

            try
            {
                if (CallbackfilterWrapper.Instance.Initialized)
                {
                    CallbackfilterWrapper.Instance.SetAccessToPaths(pPathAccessInfos, pSyncer);
                }
            }
            catch (Exception )
            {
                log.Debug($"Failed to apply access on {pPathAccessInfos.Count()} paths - syncer: {pSyncer}");
            }
        }

        //Don't check if exists since we will do this in our Driver!
        public void ResetAccessToPath(IPath path)
        {
            try
            {
                if (CallbackfilterWrapper.Instance.Initialized)
                {
                    CallbackfilterWrapper.Instance.ResetAccessToPath(path);
                }
            }
            catch (Exception )
            {
                log.Debug("Failed to reset access on path: " + path.Absolute);
            }
        }

        public void ExitReadOnlyDrive()
        {
            try
            {
                if (CallbackfilterWrapper.Instance.Initialized)
                {
                    CallbackfilterWrapper.Instance.ExitReadOnlyDrive();
                }
            }
            catch (Exception )
            {
                log.Debug("Failed to exit read only drive");
            }
        }
        
        public void StartReadOnlyDrive()
        {
            try
            {
                if (CallbackfilterWrapper.Instance.Initialized)
                {
                    CallbackfilterWrapper.Instance.StartReadOnlyDrive();
                }
            }
            catch (Exception )
            {
                log.Debug("Failed to start read only drive");
            }
        }

        public void SetDeleteProtection(IPath path, bool on)
        {
            try
            {
                if (CallbackfilterWrapper.Instance.Initialized)
                {
                    CallbackfilterWrapper.Instance.SetDeleteProtection(path, on);
                }
            }
            catch (Exception )
            {
                log.Debug(string.Format("Failed to set delete protection on path: {0} to: {1}", path.Absolute, on));
            }
        }

        /// <summary>
        /// Fixed false: this class does not set icons or rename disks.
        /// </summary>
        public bool SetIcon(string iconLocation, string pathWhereTheIconIsSet)
        {
            return false;
        }

        public bool RenameDisk(string oldLabel, string newLabel)
        {
            return false;
        }
        /// <summary>
        /// Called by FileLocker after it opens its read handle. A failure here is logged and
        /// swallowed, so that handle still holds the file even when the driver lock is missing.
        /// </summary>
        public void LockPath(IPath path)
        {
            try
            {
                if (CallbackfilterWrapper.Instance.Initialized)
                {
                    CallbackfilterWrapper.Instance.LockPath(path);
                }
            }
            catch (Exception )
            {
                log.Debug("Failed to lock path: " + path.Absolute);
            }
        }

        /// <summary>
        /// Called by FileLocker.Unlock after its handle is released; like LockPath, it never throws
        /// to the caller.
        /// </summary>
        public void UnlockPath(IPath path)
        {
            try
            {
                if (CallbackfilterWrapper.Instance.Initialized)
                {
                    CallbackfilterWrapper.Instance.UnlockPath(path);
                }
            }
            catch (Exception )
            {
                log.Debug("Failed to unlock path: " + path.Absolute);
            }
        }
    }
}
