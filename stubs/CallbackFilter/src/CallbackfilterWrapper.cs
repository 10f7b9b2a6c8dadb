// STAND-IN: this file stands in for CallbackfilterWrapper, the product's wrapper over the
// CallbackFilter (CBFS Filter) kernel filesystem-filter driver, which no package registry serves
// and which cannot run off Windows. It enforces nothing: it only keeps the access,
// read-only-drive, delete-protection and lock state it is given, so WindowsFilesystem runs and
// that state can be read back.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using IO.filesystem.Filesystem;
using IO.Path;

namespace IO.filesystem.windows.Filters
{
    public class CallbackfilterWrapper
    {
        public static CallbackfilterWrapper Instance { get; } = new CallbackfilterWrapper();

        private readonly ConcurrentDictionary<string, bool> readOnlyPaths = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, bool> deleteProtectedPaths = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
        private readonly ConcurrentDictionary<string, bool> lockedPaths = new ConcurrentDictionary<string, bool>(StringComparer.OrdinalIgnoreCase);

        public bool Initialized { get; private set; }

        public bool IsReadOnlyDrive { get; private set; }

        public void Initialize()
        {
            Initialized = true;
        }

        public void SetAccessToPath(PathAccessInfo pathAccessInfo, string syncer)
        {
            readOnlyPaths[pathAccessInfo.Path.Absolute] = pathAccessInfo.IsReadOnly;
        }

        public void SetAccessToPaths(IEnumerable<PathAccessInfo> pathAccessInfos, string syncer)
        {
            foreach (PathAccessInfo info in pathAccessInfos)
            {
                SetAccessToPath(info, syncer);
            }
        }

        public void ResetAccessToPath(IPath path)
        {
            readOnlyPaths.TryRemove(path.Absolute, out _);
        }

        public void StartReadOnlyDrive()
        {
            IsReadOnlyDrive = true;
        }

        public void ExitReadOnlyDrive()
        {
            IsReadOnlyDrive = false;
        }

        public void SetDeleteProtection(IPath path, bool on)
        {
            if (on)
                deleteProtectedPaths[path.Absolute] = true;
            else
                deleteProtectedPaths.TryRemove(path.Absolute, out _);
        }

        public void LockPath(IPath path)
        {
            lockedPaths[path.Absolute] = true;
        }

        public void UnlockPath(IPath path)
        {
            lockedPaths.TryRemove(path.Absolute, out _);
        }

        public bool IsReadOnly(IPath path)
        {
            return readOnlyPaths.TryGetValue(path.Absolute, out bool readOnly) && readOnly;
        }

        public bool IsDeleteProtected(IPath path)
        {
            return deleteProtectedPaths.ContainsKey(path.Absolute);
        }

        public bool IsLocked(IPath path)
        {
            return lockedPaths.ContainsKey(path.Absolute);
        }
    }
}
