/*
 * Repository of Indexing.Index rows with only the generic base operations.
 */
using DB.Data;

namespace SoldeLor.DB.Repository
{
    public class IndexRepository : global::DB.Repository.Repository<Indexing.Index>, IIndexRepository
    {
        public IndexRepository(IBraberiaContext context) : base(context)
        {
        }
    }
}
