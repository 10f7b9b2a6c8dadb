namespace DB.Client.Entity
{
    /// <summary>
    /// Access right of an account on a path of a workspace; enum values and flags as text.
    /// </summary>
    public class Permission : DB.Models.Entity
    {
        public string Path { get; set; }
        public string AccountID { get; set; }
        public string WorkspaceID { get; set; }
        public string AccessType { get; set; }
        public string Status { get; set; }
        public string AllowWidget { get; set; }
        public string AllowInvite { get; set; }
        public string AllowFolderLink { get; set; }
        public string AllowEmail2Folder { get; set; }
    }
}
