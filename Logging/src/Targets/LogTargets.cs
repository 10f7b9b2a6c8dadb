namespace Logging.Targets
{
    /// <summary>
    /// Names of the named loggers. Per-workspace logs are named "&lt;Kind&gt;.&lt;workspace&gt;"; the
    /// *Tag members are patterns for LogGroup.GetLogFromRegex that match every workspace's log of a kind.
    /// </summary>
    public static class LogTargets
    {
        public const string ApplicationLog = "ApplicationLog";

        public const string AllSyncLogTag = @"^SyncLog\.";
        public const string AllProblemLogTag = @"^ProblemLog\.";

        public static string SyncLog(string workspaceName) => "SyncLog." + workspaceName;
        public static string IndexLog(string workspaceName) => "IndexLog." + workspaceName;
        public static string ProblemLog(string workspaceName) => "ProblemLog." + workspaceName;
        public static string FilesystemLog(string workspaceName) => "FilesystemLog." + workspaceName;
    }
}
