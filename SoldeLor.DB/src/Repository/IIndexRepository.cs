/*
 * Repository for Index rows; it adds nothing to the generic IRepository members.
 */
using DB.Repository;

namespace SoldeLor.DB.Repository
{
    public interface IIndexRepository : IRepository<Indexing.Index>
    {
    }
}
