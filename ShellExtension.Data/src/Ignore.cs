namespace ShellExtension.Data
{
    /// <summary>
    /// A row of the Ignore table: an ignore pattern, with the workspace name for a user pattern
    /// and an empty WorkspaceID for a system pattern. Two ignores are equal when workspace and
    /// pattern are, so lists of them can be compared with Except.
    /// </summary>
    public class Ignore
    {
        public Ignore()
        {
        }

        public Ignore(string pWorkspaceName, string pPattern)
        {
            WorkspaceID = pWorkspaceName;
            Pattern = pPattern;
        }

        public long ID { get; set; }
        public string WorkspaceID { get; set; }
        public string Pattern { get; set; }

        public override bool Equals(object obj)
        {
            return obj is Ignore other && (WorkspaceID ?? "") == (other.WorkspaceID ?? "") && Pattern == other.Pattern;
        }

        public override int GetHashCode()
        {
            return ((WorkspaceID ?? "").GetHashCode() * 397) ^ (Pattern ?? "").GetHashCode();
        }
    }
}
