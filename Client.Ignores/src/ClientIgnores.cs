/*
 * Decides which paths of a workspace are not synced, using fixed system ignores given as regular
 * expressions and user ignores kept per workspace. Permanent user ignores are saved as
 * tab-separated lines in a file named after the workspace. A ClientIgnores loads that file once in
 * its constructor, guards its in-memory list with a lock and rewrites the file after changes. Each
 * ignore turns itself into a regex through GetRegexPattern.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Ignores;

namespace Client.Ignores
{
    /// <summary>
    /// One ignore for a path of a workspace, chosen by the user or by a sync-problem solution.
    /// </summary>
    public class UserIgnore : IUserIgnore
    {
        public UserIgnore(string pWorkspaceID, string pRelativePath, UserIgnoreType pUserIgnoreType, UnisonIgnoreType pUnisonIgnoreType)
        {
            WorkspaceID = pWorkspaceID;
            // Normalises the path to forward slashes with no leading or trailing slash, so
            // "\\Docs\\tmp\\" becomes "Docs/tmp". Duplicate checks and removals can then compare
            // patterns as plain strings.
            Pattern = pRelativePath.Replace('\\', '/').Trim('/');
            UserIgnoreType = pUserIgnoreType;
            UnisonIgnoreType = pUnisonIgnoreType;
        }

        public string WorkspaceID { get; }
        public string Pattern { get; }
        public UserIgnoreType UserIgnoreType { get; }
        public UnisonIgnoreType UnisonIgnoreType { get; }
        public bool Active => true;

        public string GetRegexPattern()
        {
            var sep = @"[\\/]";
            // A full ignore matches its last segment as a whole name anywhere, so "Docs/tmp"
            // matches "x/tmp/y". Otherwise the whole pattern must begin the path and end at a
            // separator or at the end, so it matches "Docs\tmp\a" but not "Docs/tmpx".
            if (UnisonIgnoreType == UnisonIgnoreType.full)
                return "(^|" + sep + ")" + Regex.Escape(Pattern.Split('/').Last()) + "(" + sep + "|$)";
            return "^" + string.Join(sep, Pattern.Split('/').Select(Regex.Escape)) + "(" + sep + "|$)";
        }
    }

    /// <summary>
    /// A file or folder name that is never synced, given as a regular expression.
    /// </summary>
    public class SystemIgnore : ISystemIgnore
    {
        public SystemIgnore(string pFSWatcherPattern)
        {
            FSWatcherPattern = pFSWatcherPattern;
        }

        public string FSWatcherPattern { get; }
        public string Pattern => FSWatcherPattern;
        public string GetRegexPattern() => FSWatcherPattern;
    }

    public static class SystemIgnoresProvider
    {
        /// <summary>
        /// GetAll hands out a new list on each call, so callers who add to or remove from it leave
        /// this shared list unchanged.
        /// </summary>
        private static readonly List<ISystemIgnore> all = new List<ISystemIgnore>
        {
            // the replica's own temporary folder inside the workspace
            new SystemIgnore(@"(^|[\\/])\.Sync([\\/]|$)"),
            new SystemIgnore(@"(^|[\\/])Quarantined Items([\\/]|$)"),
            new SystemIgnore(@"(^|[\\/])~\$[^\\/]*$"),
            new SystemIgnore(@"\.tmp$"),
            new SystemIgnore(@"(^|[\\/])(desktop\.ini|thumbs\.db|\.DS_Store)$")
        };

        public static List<ISystemIgnore> GetAll() => all.ToList();
    }

    public class SystemIgnores
    {
        public List<ISystemIgnore> GetAll() => SystemIgnoresProvider.GetAll();
    }

    /// <summary>
    /// The ignores of one workspace: the system ignores and the user's. User ignores that are to
    /// be saved are kept in a file per workspace.
    /// </summary>
    public class ClientIgnores : IIgnores
    {
        /// <summary>
        /// Folder of the saved user ignores; the application's local data folder unless set.
        /// </summary>
        public static string StoreDirectory { get; set; } =
            Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), BelnoZo.Branding.BrandSettings.AppName, "Ignores");

        private readonly string workspaceName;
        private readonly SystemIgnores systemIgnores;
        /// <summary>
        /// Every access locks this list except Load, which runs only from the constructor, before
        /// the object is returned.
        /// </summary>
        private readonly List<IUserIgnore> userIgnores = new List<IUserIgnore>();

        public ClientIgnores(string pWorkspaceName, SystemIgnores pSystemIgnores)
        {
            workspaceName = pWorkspaceName;
            systemIgnores = pSystemIgnores;
            Load();
        }

        /// <summary>
        /// Null when StoreDirectory is null or empty, which makes both Load and Save do nothing.
        /// </summary>
        private string StoreFile => string.IsNullOrEmpty(StoreDirectory) ? null : Path.Combine(StoreDirectory, workspaceName + ".ignores");

        public List<ISystemIgnore> GetSystemIgnores() => systemIgnores.GetAll();

        public List<IUserIgnore> GetUserIgnores()
        {
            lock (userIgnores)
                return userIgnores.ToList();
        }

        public bool AddUserIgnore(string pRelativePath, UserIgnoreType pUserIgnoreType, UnisonIgnoreType pUnisonIgnoreType, bool pSave)
        {
            var ignore = new UserIgnore(workspaceName, pRelativePath, pUserIgnoreType, pUnisonIgnoreType);
            lock (userIgnores)
            {
                // A pattern that is already present, whatever its type, makes the call return
                // false and leaves the existing ignore unchanged.
                if (userIgnores.Any(i => i.Pattern == ignore.Pattern))
                    return false;
                userIgnores.Add(ignore);
            }
            // A temporary ignore never reaches the file, both here and because Save writes only
            // permanent ones.
            if (pSave && pUserIgnoreType == UserIgnoreType.permanent)
                Save();
            return true;
        }

        public bool RemoveUserIgnore(string pRelativePath)
        {
            var pattern = pRelativePath.Replace('\\', '/').Trim('/');
            int removed;
            lock (userIgnores)
                removed = userIgnores.RemoveAll(i => i.Pattern == pattern);
            // Saves even when nothing matched, rewriting the file from the current permanent
            // ignores.
            Save();
            return removed > 0;
        }

        private void Load()
        {
            if (StoreFile == null || !File.Exists(StoreFile))
                return;
            // Lines without a tab are skipped. Each kept line is a type name, a tab and a pattern,
            // as Save writes them, for example "full\tDocs/tmp". An unknown type name makes
            // Enum.Parse throw out of the constructor, and every loaded ignore counts as
            // permanent.
            foreach (var line in File.ReadAllLines(StoreFile).Where(l => l.Contains('\t')))
            {
                var parts = line.Split('\t');
                userIgnores.Add(new UserIgnore(workspaceName, parts[1], UserIgnoreType.permanent,
                    (UnisonIgnoreType)Enum.Parse(typeof(UnisonIgnoreType), parts[0])));
            }
        }

        private void Save()
        {
            if (StoreFile == null)
                return;
            // Creates the folder first, because File.WriteAllLines does not create missing
            // directories.
            Directory.CreateDirectory(StoreDirectory);
            File.WriteAllLines(StoreFile, GetUserIgnores().Where(i => i.UserIgnoreType == UserIgnoreType.permanent)
                .Select(i => i.UnisonIgnoreType + "\t" + i.Pattern));
        }
    }
}
