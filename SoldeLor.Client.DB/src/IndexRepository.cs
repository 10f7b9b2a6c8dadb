/*
 * Client index repository that adds no behaviour of its own beyond the shared base.
 */
using DB.Data;
using DB.Data.Connection;

namespace SoldeLor.Client.DB
{
    public class IndexRepository : SoldeLor.DB.Repository.IndexRepository
    {
        public IndexRepository(IBraberiaContext context) : base(context) { }
    }
}
