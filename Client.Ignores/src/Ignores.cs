using System.Collections.Generic;

namespace Ignores
{
    public enum UserIgnoreType
    {
        temp,
        permanent
    }

    /// <summary>
    /// partial ignores the path and what lies below it; full ignores every path with that name.
    /// </summary>
    public enum UnisonIgnoreType
    {
        partial,
        full
    }

    public interface IIgnore
    {
        string Pattern { get; }

        /// <summary>
        /// Regular expression matched against relative paths, as the path filters use it.
        /// </summary>
        string GetRegexPattern();
    }

    public interface IUserIgnore : IIgnore
    {
        string WorkspaceID { get; }
        UserIgnoreType UserIgnoreType { get; }
        UnisonIgnoreType UnisonIgnoreType { get; }
        bool Active { get; }
    }

    public interface ISystemIgnore : IIgnore
    {
        string FSWatcherPattern { get; }
    }

    public interface IIgnores
    {
        List<IUserIgnore> GetUserIgnores();

        List<ISystemIgnore> GetSystemIgnores();

        /// <summary>
        /// Adds an ignore for the path; false when it was there already.
        /// </summary>
        bool AddUserIgnore(string pRelativePath, UserIgnoreType pUserIgnoreType, UnisonIgnoreType pUnisonIgnoreType, bool pSave);

        bool RemoveUserIgnore(string pRelativePath);
    }
}
