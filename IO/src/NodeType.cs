/*
 * Tells whether a node is a directory or a file.
 */
namespace IO
{
    public enum NodeType
    {
        Directory,
        File
    }
}
