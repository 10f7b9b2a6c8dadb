namespace BelnoZo.Business
{
    /// <summary>
    /// Where a workspace lives on this machine, from the local database.
    /// </summary>
    public class LocalReplica
    {
        public Workspace Workspace { get; set; }

        /// <summary>
        /// The local folder of the workspace; empty for a workspace only on the server.
        /// </summary>
        public string CurrentPath { get; set; }

        /// <summary>
        /// A drive that links straight to the server (WebDAV) rather than a synced folder.
        /// </summary>
        public bool DirectServerLink { get; set; }
    }
}
