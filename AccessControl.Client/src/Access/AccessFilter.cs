using System.Collections.Generic;
using System.Linq;
using AccessControl.Path;
using IO.filesystem;
using IO.filesystem.Filesystem;
using IO.filesystem.Settings;
using IO.Path;

namespace AccessControl.Access
{
    public interface IAccessFilter
    {
        void AddFilter(IPathPermissions permissions);
        void RemoveFilter();
    }

    /// <summary>
    /// Makes the workspace's paths read-only on disk where no logged-on account may write, and
    /// writable where one may; the sync program (settings' UnisonExe) keeps full control.
    /// </summary>
    public class AccessFilter : IAccessFilter
    {
        private readonly string workspaceName;
        private readonly IPathFactory pathFactory;
        private readonly IFilesystemAccessibility accessibility;
        private readonly IFilesystemSyncSettings settings;
        private readonly object sync = new object();
        private List<IPath> filtered = new List<IPath>();

        public AccessFilter(string workspaceName, IPathFactory pathFactory, IFilesystemAccessibility accessibility, IFilesystemSyncSettings settings)
        {
            this.workspaceName = workspaceName;
            this.pathFactory = pathFactory;
            this.accessibility = accessibility;
            this.settings = settings;
        }

        /// <summary>
        /// Sets the access of the workspace root and of every path holding a permission; a
        /// path that no longer holds one gets its access reset.
        /// </summary>
        public void AddFilter(IPathPermissions permissions)
        {
            lock (sync)
            {
                var relativePaths = permissions.GetPermissions().Select(p => p.Path)
                    .Concat(new[] { pathFactory.CreateRelativePath("") })
                    .GroupBy(p => p.Key).Select(g => g.First()).ToList();

                var infos = relativePaths.Select(p => new PathAccessInfo(pathFactory.CreateFromRelativePath(p),
                    permissions.HighestAccessType(p) != AccessType.ReadAndWrite)).ToList();

                foreach (var gone in filtered.Where(f => infos.All(i => i.Path.Key != f.Key)))
                    accessibility.ResetAccessToPath(gone);

                accessibility.SetAccessToPaths(infos, settings?.UnisonExe);
                filtered = infos.Select(i => i.Path).ToList();
            }
        }

        public void RemoveFilter()
        {
            lock (sync)
            {
                foreach (var path in filtered)
                    accessibility.ResetAccessToPath(path);
                filtered = new List<IPath>();
            }
        }
    }
}
