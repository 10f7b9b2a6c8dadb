/*
 * Root location exposing its Path string, with typed and untyped Equals.
 */
namespace IO
{
    public interface IRootNode
    {
        #region Model
        string Path { get; }
        #endregion

        #region Methods
        bool Equals(object obj);
        bool Equals(IRootNode p);
        #endregion
    }
}
