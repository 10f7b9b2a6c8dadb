namespace ShellExtension.Data
{
    /// <summary>
    /// A row of the PathStatus table: the status of one path of a workspace. WorkspaceID holds the
    /// workspace name.
    /// </summary>
    public class PathStatus
    {
        public long ID { get; set; }
        public string WorkspaceID { get; set; }
        public string SyncPath { get; set; }
        public Status SyncPathStatus { get; set; }
    }
}
