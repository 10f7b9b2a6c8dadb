/*
 * Each `Get` call creates a new client unit of work with its own context, built from the one
 * connection info kept at construction.
 */
using DB.Data.Connection;
using SoldeLor.DB.UnitOfWork;

namespace SoldeLor.Client.DB
{
    public class ClientUnitOfWorkFactory : IUnitOfWorkFactory
    {
        public ISqlLiteInfo SqlLiteInfo { get; private set; }
        
        public ClientUnitOfWorkFactory(ISqlLiteInfo sqlLiteInfo)
        {
            SqlLiteInfo = sqlLiteInfo;
        }
        
        public IBaseUnitOfWork Get()
        {
            return new ClientUnitOfWork(SqlLiteInfo);
        }
    }
}
