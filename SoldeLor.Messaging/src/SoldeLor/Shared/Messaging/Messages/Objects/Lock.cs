/*
 * Describes one lock: the workspace and path, the email and location ID that go with it, and an
 * expiry value. Every field is set only through the constructor or the public setters.
 */
namespace SoldeLor.Shared.Messaging.Messages.Objects
{
    public class Lock
    {
        public string WorkspaceName { get; set; }
        public string Path { get; set; }
        public double Expiry { get; set; }
        public string LocationID { get; set; }
        public string Email { get; set; }
        public Lock(string pWorkspaceName, string pEmail, string pPath, double pExpiry, string pLocationID)
        {
            WorkspaceName = pWorkspaceName;
            Email = pEmail;
            Path = pPath;
            Expiry = pExpiry;
            LocationID = pLocationID;
        }
    }
}
