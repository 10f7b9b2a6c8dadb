using IO;

namespace SoldeLor.Client.Replica
{
    /// <summary>
    /// File node read from the local disk.
    /// </summary>
    public interface ILocalFileNode : IFileNode
    {
    }
}
