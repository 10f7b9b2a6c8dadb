/*
 * Contract for regex-based path ignoring: SetIgnores supplies system and user pattern lists, then
 * Filter overloads test paths against the ignores and FilterBySystemIgnores overloads against the
 * system ignores alone. Single-path overloads answer whether one path is ignored. List overloads
 * return the kept entries, and the out variants also report the dropped ones.
 */
using System.Collections.Generic;
using System.Text.RegularExpressions;
using IO.Path;

namespace IO.Filter
{
    public interface IPathFilter
    {
        #region Model
        string IgnoreRegexString { get; }
        string SystemIgnoreRegexString { get; }
        #endregion

        #region Methods
        // SetIgnore
        void SetIgnores(List<string> systemIgnores, List<string> userIgnores);
        /// <summary>
        /// Builds a regex from a pattern list and returns it without touching the filter's own
        /// regexes.
        /// </summary>
        Regex CreateRegex(List<string> patterns);
        // Filter
        bool Filter(IPath path);
        bool Filter(string path);
        bool Filter(IRelativePath path);

        List<string> Filter(List<string> paths);
        List<IPath> Filter(List<IPath> paths);
        List<IRelativePath> Filter(List<IRelativePath> paths);
        List<INodeInfo> Filter(List<INodeInfo> events);

        List<IPath> Filter(List<IPath> paths, out List<IPath> ignoredPaths);
        List<IRelativePath> Filter(List<IRelativePath> pPaths, out List<IRelativePath> ignoredPaths);
        List<string> Filter(List<string> paths, out List<string> ignoredPaths);
        // FilterBySystemIgnores
        bool FilterBySystemIgnores(string path);
        bool FilterBySystemIgnores(IPath path);
        bool FilterBySystemIgnores(IRelativePath path);
        List<INodeInfo> FilterBySystemIgnores(List<INodeInfo> events);
        List<string> FilterBySystemIgnores(List<string> paths);
        List<IPath> FilterBySystemIgnores(List<IPath> paths);
        List<IRelativePath> FilterBySystemIgnores(List<IRelativePath> paths);
        #endregion
    }
}
