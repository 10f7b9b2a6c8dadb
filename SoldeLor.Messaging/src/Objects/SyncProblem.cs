/*
 * Pairs a path with a sync error type, both stored as plain strings.
 */
namespace SoldeLor.Messaging.Objects
{
    public class SyncProblem
    {
        public SyncProblem(string errorType, string path)
        {
            SyncError = errorType;
            Path = path;
        }

        public string Path { get; set; }

        public string SyncError { get; set; }
    }
}
