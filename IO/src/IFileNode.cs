/*
 * Extends INodeInfo with int creation and write times, a Hash string and a long Size.
 */
namespace IO
{
    public interface IFileNode : INodeInfo
    {
        #region Model
        int CreationTimeUtc { get; set; }
        int LastWriteTimeUtc { get; set; }
        string Hash { get; set; }
        long Size { get; set; }
        #endregion

        #region Methods
        bool Equals(IFileNode p);
        #endregion
    }
}
