/*
 * Declares an internal class that holds no state and has only an empty constructor.
 */
using System.Transactions;
using SoldeLor.Replica;
using SoldeLor.DB.Models;
using SoldeLor.DB.Models.Info;
using IO.Path;
using SoldeLor.Event;
using IO;
using SoldeLor.Cancellation;

namespace SoldeLor.Shared.Syncing.Cache
{
    class NodeCacheSession
    {
        public NodeCacheSession()
        {
            
        }
    }
}
