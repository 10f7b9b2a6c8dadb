using DB.Models;

namespace SoldeLor.DB.Models
{
    /// <summary>
    /// Access right of an account on a path of the workspace.
    /// </summary>
    public class Acl : Entity
    {
        public string Path { get; set; }
        public string AccountName { get; set; }
        public string AccessType { get; set; }
    }
}
