using DB.Models;

namespace SoldeLor.DB.Indexing
{
    /// <summary>
    /// Row of the IndexInfo table: a path the indexer has to look at, and why.
    /// </summary>
    public class Index : Entity
    {
        public string RelativePath { get; set; }
        public string ParentPath { get; set; }
        public string IndexType { get; set; }
        public string IndexReason { get; set; }
        public string IndexSolution { get; set; }
        public string NodeType { get; set; }
        public string EventType { get; set; }
    }
}
