/*
 * Decides which paths to skip by matching them against two case-insensitive regexes built from
 * pattern lists: one from the system patterns alone and one from system and user patterns joined.
 * Filter overloads use the joined regex, so anything a system pattern hits is ignored there too,
 * while FilterBySystemIgnores overloads use the system regex only. Each method treats a regex with
 * empty text as ignoring nothing and skips null or empty path strings. Every match goes through
 * IsMatch, which logs failures and rethrows them.
 */
using System.Collections.Generic;
using System.Reflection;
using System.Text.RegularExpressions;
using IO.Path;
using Logging;

namespace IO.Filter
{
    public class PathFilter : IPathFilter
    {
        /// <summary>
        /// Built from system and user patterns together by SetIgnores.
        /// </summary>
        protected Regex userIgnoreRegex;
        /// <summary>
        /// Built from system patterns only.
        /// </summary>
        protected Regex systemIgnoreRegex;

        /// <summary>
        /// One static logger for the class, named after the declaring type found through
        /// reflection; only IsMatch writes to it.
        /// </summary>
        private static readonly ILog Log = LogManager.GetClassLogger(MethodBase.GetCurrentMethod().DeclaringType);

        /// <summary>
        /// Text of the joined regex: system ["\.git"] and user ["~$"] give "\.git|~$". Returns ""
        /// if the field is null.
        /// </summary>
        public string IgnoreRegexString
        {
            get
            {
                if (this.userIgnoreRegex != null)
                {
                    return this.userIgnoreRegex.ToString();
                }

                return "";
            }
        }

        /// <summary>
        /// Text of the system-only regex, or "" if the field is null. It equals IgnoreRegexString
        /// whenever the user list adds no non-empty pattern.
        /// </summary>
        public string SystemIgnoreRegexString
        {
            get
            {
                if (this.systemIgnoreRegex != null)
                {
                    return this.systemIgnoreRegex.ToString();
                }

                return "";
            }
        }

        /// <summary>
        /// Builds both regexes up front, so the filter methods can call ToString on them without a
        /// null check.
        /// </summary>
        public PathFilter(List<string> systemIgnores, List<string> userIgnores)
        {
            SetIgnores(systemIgnores, userIgnores);
        }

        /// <summary>
        /// Replaces both regexes, with the system patterns first in the joined one: system ["a"]
        /// and user ["b"] give "a|b". A null systemIgnores throws before either field changes. A
        /// null userIgnores throws from AddRange after systemIgnoreRegex has already been replaced.
        /// </summary>
        public void SetIgnores(List<string> systemIgnores, List<string> userIgnores)
        {
            this.systemIgnoreRegex = CreateRegex(systemIgnores);

            // A fresh list, so the caller's systemIgnores is not modified.
            var combinedIgnores = new List<string>();
            combinedIgnores.AddRange(systemIgnores);
            combinedIgnores.AddRange(userIgnores);

            this.userIgnoreRegex = CreateRegex(combinedIgnores);
        }

        /// <summary>
        /// Joins the non-empty patterns with "|" into one alternation. Matching is unanchored and
        /// case-insensitive, so "tmp" hits "C:/Work/TMP/x". An invalid pattern makes the Regex
        /// constructor throw ArgumentException. An empty or all-empty list yields a regex with
        /// empty text.
        /// </summary>
        public Regex CreateRegex(List<string> patterns)
        {
            // Empty patterns are left out: an empty alternative would match every path; for
            // ["", "a", ""] the text is "a". A pattern that itself ends in "|" loses that "|".
            var combinedIgnores = string.Join("|", patterns.FindAll(p => !string.IsNullOrEmpty(p)));
            if (combinedIgnores.EndsWith("|"))
            {
                combinedIgnores = combinedIgnores.Remove(combinedIgnores.Length - 1, 1);
            }

            // Compiled makes each SetIgnores slower to build the regex, in exchange for faster
            // matching over many paths.
            return new Regex(combinedIgnores, RegexOptions.Compiled | RegexOptions.IgnoreCase);
        }

        #region User ignores
        /// <summary>
        /// True only when a non-empty path matches the joined regex; null or empty paths are never
        /// ignored.
        /// </summary>
        public bool Filter(string path)
        {
            // A regex with empty text matches every string, so an empty one is read as ignoring
            // nothing; every filter method below opens with this same guard.
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(path))
            {
                if (IsMatch(path, this.userIgnoreRegex))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Tests Absolute first, then Relative, and returns true on the first match, so either one
        /// matching is enough. A null path throws, because its properties are read directly.
        /// </summary>
        public bool Filter(IPath path)
        {
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(path.Absolute))
            {
                if (IsMatch(path.Absolute, this.userIgnoreRegex))
                {
                    return true;
                }
            }

            if (!string.IsNullOrEmpty(path.Relative))
            {
                if (IsMatch(path.Relative, this.userIgnoreRegex))
                {
                    return true;
                }
            }

            return false;
        }

        public bool Filter(IRelativePath path)
        {
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(path.Path))
            {
                if (IsMatch(path.Path, this.userIgnoreRegex))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Removes matches from the caller's list in place and returns that same list, so the
        /// argument itself changes. Null and empty entries stay.
        /// </summary>
        public List<string> Filter(List<string> paths)
        {
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return paths;
            }

            paths.RemoveAll(p =>
            {
                if (!string.IsNullOrEmpty(p))
                {
                    if (IsMatch(p, this.userIgnoreRegex))
                    {
                        return true;
                    }
                }

                return false;
            });
            return paths;
        }

        /// <summary>
        /// In place, like the string overload. The Relative pass runs first and the Absolute pass
        /// only scans the survivors, so an entry is dropped if either string matches.
        /// </summary>
        public List<IPath> Filter(List<IPath> paths)
        {
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return paths;
            }

            paths.RemoveAll(p =>
            {
                if (!string.IsNullOrEmpty(p.Relative))
                {
                    if (IsMatch(p.Relative, this.userIgnoreRegex))
                    {
                        return true;
                    }
                }

                return false;
            });
            paths.RemoveAll(p =>
            {
                if (!string.IsNullOrEmpty(p.Absolute))
                {
                    if (IsMatch(p.Absolute, this.userIgnoreRegex))
                    {
                        return true;
                    }
                }

                return false;
            });
            return paths;
        }

        public List<IRelativePath> Filter(List<IRelativePath> paths)
        {
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return paths;
            }

            paths.RemoveAll(p =>
            {
                if (!string.IsNullOrEmpty(p.Path))
                {
                    if (IsMatch(p.Path, this.userIgnoreRegex))
                    {
                        return true;
                    }
                }
                return false;
            });
            return paths;
        }

        /// <summary>
        /// The same two in-place passes as the IPath overload, on each node's Path; a node whose
        /// Path is null throws.
        /// </summary>
        public List<INodeInfo> Filter(List<INodeInfo> nodes)
        {
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return nodes;
            }

            nodes.RemoveAll(n =>
            {
                if (!string.IsNullOrEmpty(n.Path.Relative))
                {
                    if (IsMatch(n.Path.Relative, this.userIgnoreRegex))
                    {
                        return true;
                    }
                }

                return false;
            });
            nodes.RemoveAll(n =>
            {
                if (!string.IsNullOrEmpty(n.Path.Absolute))
                {
                    if (IsMatch(n.Path.Absolute, this.userIgnoreRegex))
                    {
                        return true;
                    }
                }

                return false;
            });
            return nodes;
        }

        /// <summary>
        /// Leaves the argument untouched, returns a new list of the kept paths and puts the removed
        /// ones in ignoredPaths. With an empty regex the argument list itself is returned, not a
        /// copy, and ignoredPaths stays empty.
        /// </summary>
        public List<IPath> Filter(List<IPath> paths, out List<IPath> ignoredPaths)
        {
            ignoredPaths = new List<IPath>();
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return paths;
            }

            List<IPath> filteredPaths = new List<IPath>(paths);
            foreach (var path in paths)
            {
                if ((!string.IsNullOrEmpty(path.Absolute) && IsMatch(path.Absolute, this.userIgnoreRegex))
                    || (!string.IsNullOrEmpty(path.Relative) && IsMatch(path.Relative, this.userIgnoreRegex)))
                {
                    // Remove drops the first entry equal by Equals, so each duplicate costs one
                    // removal: for [x, x, y] with x matching, the kept list is [y] and ignored is
                    // [x, x].
                    if (filteredPaths.Remove(path))
                    {
                        ignoredPaths.Add(path);
                    }
                }
            }

            return filteredPaths;
        }

        /// <summary>
        /// Copying variant keyed on Path alone; the returned list and duplicates behave as in the
        /// IPath overload.
        /// </summary>
        public List<IRelativePath> Filter(List<IRelativePath> paths, out List<IRelativePath> ignoredPaths)
        {
            ignoredPaths = new List<IRelativePath>();
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return paths;
            }

            List<IRelativePath> filteredPaths = new List<IRelativePath>(paths);
            foreach (var path in paths)
            {
                if (!string.IsNullOrEmpty(path.Path))
                {
                    if (IsMatch(path.Path, this.userIgnoreRegex))
                    {
                        if (filteredPaths.Remove(path))
                        {
                            ignoredPaths.Add(path);
                        }
                    }
                }
            }

            return filteredPaths;
        }

        /// <summary>
        /// Copying variant for strings; strings compare by value, so Remove takes the first
        /// identical string.
        /// </summary>
        public List<string> Filter(List<string> paths, out List<string> ignoredPaths)
        {
            ignoredPaths = new List<string>();
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return paths;
            }

            List<string> filteredPaths = new List<string>(paths);
            foreach (var path in paths)
            {
                if (!string.IsNullOrEmpty(path))
                {
                    if (IsMatch(path, this.userIgnoreRegex))
                    {
                        if (filteredPaths.Remove(path))
                        {
                            ignoredPaths.Add(path);
                        }
                    }
                }
            }

            return filteredPaths;
        }

        /// <summary>
        /// Copying variant for nodes, matching on Absolute or Relative. It is not declared on
        /// IPathFilter, so it is reachable only through a PathFilter reference.
        /// </summary>
        public List<INodeInfo> Filter(List<INodeInfo> nodes, out List<INodeInfo> ignoredNodes)
        {
            ignoredNodes = new List<INodeInfo>();
            if (string.IsNullOrEmpty(this.userIgnoreRegex.ToString()))
            {
                return nodes;
            }

            List<INodeInfo> filteredNodes = new List<INodeInfo>(nodes);
            foreach (var node in nodes)
            {
                if ((!string.IsNullOrEmpty(node.Path.Absolute) && IsMatch(node.Path.Absolute, this.userIgnoreRegex))
                    || (!string.IsNullOrEmpty(node.Path.Relative) && IsMatch(node.Path.Relative, this.userIgnoreRegex)))
                {
                    if (filteredNodes.Remove(node))
                    {
                        ignoredNodes.Add(node);
                    }
                }
            }

            return filteredNodes;
        }

        #endregion
        #region System ignores
        /// <summary>
        /// System-only counterparts of the Filter overloads: the same guards and matching, but
        /// against systemIgnoreRegex, so user patterns never apply here.
        /// </summary>
        public bool FilterBySystemIgnores(string path)
        {
            if (string.IsNullOrEmpty(this.systemIgnoreRegex.ToString()))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(path))
            {
                if (IsMatch(path, this.systemIgnoreRegex))
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Absolute first, then Relative; a match on either means the path is ignored.
        /// </summary>
        public bool FilterBySystemIgnores(IPath path)
        {
            if (string.IsNullOrEmpty(this.systemIgnoreRegex.ToString()))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(path.Absolute))
            {
                if (IsMatch(path.Absolute, this.systemIgnoreRegex))
                {
                    return true;
                }
            }

            if (!string.IsNullOrEmpty(path.Relative))
            {
                if (IsMatch(path.Relative, this.systemIgnoreRegex))
                {
                    return true;
                }
            }
            return false;
        }

        public bool FilterBySystemIgnores(IRelativePath path)
        {
            if (string.IsNullOrEmpty(this.systemIgnoreRegex.ToString()))
            {
                return false;
            }

            if (!string.IsNullOrEmpty(path.Path))
            {
                if (IsMatch(path.Path, this.systemIgnoreRegex))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Changes the caller's list in place, with two passes over each node's Path as in Filter,
        /// and returns that list.
        /// </summary>
        public List<INodeInfo> FilterBySystemIgnores(List<INodeInfo> nodes)
        {
            if (string.IsNullOrEmpty(this.systemIgnoreRegex.ToString()))
            {
                return nodes;
            }

            nodes.RemoveAll(e =>
            {
                if (!string.IsNullOrEmpty(e.Path.Relative))
                {
                    if (IsMatch(e.Path.Relative, this.systemIgnoreRegex))
                    {
                        return true;
                    }
                }

                return false;
            });

            nodes.RemoveAll(e =>
            {
                if (!string.IsNullOrEmpty(e.Path.Absolute))
                {
                    if (IsMatch(e.Path.Absolute, this.systemIgnoreRegex))
                    {
                        return true;
                    }
                }
                return false;
            });
            return nodes;
        }

        public List<string> FilterBySystemIgnores(List<string> paths)
        {
            if (string.IsNullOrEmpty(this.systemIgnoreRegex.ToString()))
            {
                return paths;
            }

            paths.RemoveAll(p =>
            {
                if (!string.IsNullOrEmpty(p))
                {
                    if (IsMatch(p, this.systemIgnoreRegex))
                    {
                        return true;
                    }
                }

                return false;
            });
            return paths;
        }

        public List<IPath> FilterBySystemIgnores(List<IPath> paths)
        {
            if (string.IsNullOrEmpty(this.systemIgnoreRegex.ToString()))
            {
                return paths;
            }

            paths.RemoveAll(p =>
            {
                if (!string.IsNullOrEmpty(p.Relative))
                {
                    if (IsMatch(p.Relative, this.systemIgnoreRegex))
                    {
                        return true;
                    }
                }

                return false;
            });
            paths.RemoveAll(p =>
            {
                if (!string.IsNullOrEmpty(p.Absolute))
                {
                    if (IsMatch(p.Absolute, this.systemIgnoreRegex))
                    {
                        return true;
                    }
                }

                return false;
            });
            return paths;
        }

        public List<IRelativePath> FilterBySystemIgnores(List<IRelativePath> paths)
        {
            if (string.IsNullOrEmpty(this.systemIgnoreRegex.ToString()))
            {
                return paths;
            }

            paths.RemoveAll(p =>
            {
                if (!string.IsNullOrEmpty(p.Path))
                {
                    if (IsMatch(p.Path, this.systemIgnoreRegex))
                    {
                        return true;
                    }
                }

                return false;
            });
            return paths;
        }
        #endregion

        /// <summary>
        /// Every match in the class passes through here. On any exception it logs the pattern,
        /// path, message and stack trace, then rethrows with throw; so the caller still sees the
        /// original stack trace. Callers already skip null and empty paths before calling.
        /// </summary>
        protected bool IsMatch(string pPath, Regex pRegex)
        {
            try
            {
                return pRegex.IsMatch(pPath);
            }
            catch (System.Exception e)
            {
                Log.Error($"Failed to match the regular expression {pRegex} for path {pPath}.");
                Log.Error(e.Message);
                Log.Error(e.StackTrace);
                throw;
            }
        }
    }
}
