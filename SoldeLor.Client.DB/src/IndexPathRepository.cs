using System.Collections.Generic;
using System.Linq;
using DB.Data;
using DB.Repository;

namespace SoldeLor.Client.DB
{
    public class IndexPathRepository: Repository<IndexPath>, IIndexPathRepository
    {
        public IndexPathRepository(IBraberiaContext context) : base(context) { }

        /// <summary>
        /// Creates a new Entity of type <see cref="IndexPath"/> in the database.
        /// </summary>
        public IndexPath Create(IndexPath path)
        {
            Add(path);
            return path;
        }

        /// <summary>
        /// Creates new Entities of type <see cref="IndexPath"/> in the database.
        /// </summary>
        public List<IndexPath> Create(List<IndexPath> paths)
        {
            List<IndexPath> created = new List<IndexPath>();
            foreach (IndexPath p in paths)
            {
                Add(p);
                created.Add(p);
            }

            return created;
        }

        /// <summary>
        /// Removes all Entities of type <see cref="IndexPath"/> from the database and returns them.
        /// </summary>
        public List<IndexPath> ClearIndexPaths()
        {
            List<IndexPath> retVal = GetAll().ToList();
            // The rows are read into a list before the raw DELETE on PathsToIndex, so the returned
            // list holds what was removed.
            Context.ExecuteSqlCommand("DELETE FROM PathsToIndex");
            return retVal;
        }
    }
}
