namespace ShellExtension.Data
{
    /// <summary>
    /// A row of the Workspace table: a workspace the client syncs, its overall status and the
    /// local folder it is mounted at.
    /// </summary>
    public class Workspace
    {
        public string Name { get; set; }
        public Status WorkspaceStatus { get; set; }
        public string MountPoint { get; set; }
        public bool IsFreshImport { get; set; }
    }
}
