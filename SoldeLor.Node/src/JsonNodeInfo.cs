using IO;
using Newtonsoft.Json;

namespace SoldeLor
{
    /// <summary>
    /// Serializable snapshot of a file or folder node as it travels in sync messages; the path is
    /// carried relative to the workspace root.
    /// </summary>
    public class JsonNodeInfo
    {
        public JsonNodeInfo() { }

        public JsonNodeInfo(INodeInfo pNode)
        {
            RelativePath = pNode.Path?.Relative ?? "";
            Type = pNode.Type;
            Hidden = pNode.Hidden;
            ReadOnly = pNode.ReadOnly;
            if (pNode is IFileNode file)
            {
                Hash = file.Hash;
                Size = file.Size;
                CreationTimeUtc = file.CreationTimeUtc;
                LastWriteTimeUtc = file.LastWriteTimeUtc;
            }
        }

        public string RelativePath { get; set; }

        /// <summary>
        /// The relative path under the name the path filters read.
        /// </summary>
        [JsonIgnore]
        public string Path { get => RelativePath; set => RelativePath = value; }

        public NodeType Type { get; set; }
        public bool Hidden { get; set; }
        public bool ReadOnly { get; set; }
        public string Hash { get; set; }
        public long Size { get; set; }
        public int CreationTimeUtc { get; set; }
        public int LastWriteTimeUtc { get; set; }
    }
}
