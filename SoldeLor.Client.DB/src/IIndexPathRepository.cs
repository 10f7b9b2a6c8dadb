/*
 * Names three indexing kinds and declares storage for paths to index, with single and batch
 * creation and a clear that returns a list.
 */
using System.Collections.Generic;
using DB.Repository;

namespace SoldeLor.Client.DB
{
    public enum IndexPathType
    {
        FullIndex = 0,
        PathIndex = 1,
        EventIndex = 2
    }

    public interface IIndexPathRepository : IRepository<IndexPath>
    {
        IndexPath Create(IndexPath path);
        List<IndexPath> Create(List<IndexPath> paths);
        List<IndexPath> ClearIndexPaths();
    }
}
