/*
 * Units of work over account data: one uses the roaming context, the other this machine's local
 * context. Each can build its context from defaults or from a given SqliteInfo. Both chain into a
 * private constructor, so the base unit of work and the account repository share that one context
 * instance. The roaming unit exposes its concrete repository type, while the local one exposes it
 * only as IAccountRepository.
 */
using DB.Client.Context;
using DB.Client.Context.Local;
using DB.Client.Repository;
using DB.Client.Repository.Local;
using DB.Data.Connection;

namespace DB.Client.Account.UnitOfWork
{
    /// <summary>
    /// Accounts of the roaming store.
    /// </summary>
    public class ClientRoamingAccountUnitOfWork : global::DB.UnifOfWork.UnitOfWork
    {
        public RoamingAccountRepository Accounts { get; private set; }

        public ClientRoamingAccountUnitOfWork() : this(new ClientRoamingContext())
        {
        }

        public ClientRoamingAccountUnitOfWork(SqliteInfo databaseInfo) : this(new ClientRoamingContext(databaseInfo))
        {
        }

        /// <summary>
        /// Handing the same context to both base and repository makes repository changes part of
        /// this unit's work.
        /// </summary>
        private ClientRoamingAccountUnitOfWork(ClientRoamingContext context) : base(context)
        {
            Accounts = new RoamingAccountRepository(context);
        }
    }

    /// <summary>
    /// Accounts of this machine's store.
    /// </summary>
    public class ClientLocalAccountUnitOfWork : global::DB.UnifOfWork.UnitOfWork
    {
        public IAccountRepository Accounts { get; private set; }

        public ClientLocalAccountUnitOfWork() : this(new ClientLocalContext())
        {
        }

        public ClientLocalAccountUnitOfWork(SqliteInfo databaseInfo) : this(new ClientLocalContext(databaseInfo))
        {
        }

        /// <summary>
        /// The local repository is exposed only through IAccountRepository.
        /// </summary>
        private ClientLocalAccountUnitOfWork(ClientLocalContext context) : base(context)
        {
            Accounts = new LocalAccountRepository(context);
        }
    }
}
