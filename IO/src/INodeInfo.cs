/*
 * Describes a file-system entry by its Hidden and ReadOnly flags, IPath, IRootNode and NodeType,
 * and redeclares Equals and GetHashCode.
 */
using IO.Path;

namespace IO
{
    public interface INodeInfo
    {
        #region Model
        bool Hidden { get; set; }
        bool ReadOnly { get; set; }
        IPath Path { get; set; }
        IRootNode Root { get; set; }
        NodeType Type { get; set; }
        #endregion

        #region Methods
        bool Equals(INodeInfo p);
        bool Equals(object obj);
        int GetHashCode();
        #endregion
    }
}
