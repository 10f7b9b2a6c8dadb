/*
 * Builds one SQLite-backed client context from the given connection info and passes it to the base
 * unit of work, then wraps that same context in every repository. Work done through any of these
 * repositories therefore shares one context. Events, Settings and Index are not declared here, so
 * they are base-class members set by this constructor.
 */
using DB.Data.Connection;
using SoldeLor.DB.UnitOfWork;
using SoldeLor.Client.DB.Repository.Index;

namespace SoldeLor.Client.DB
{
    public class ClientUnitOfWork : BaseUnitOfWork, IClientUnitOfWork
    {

        public SoldeLor.DB.Repository.INodeRepository Nodes { get; private set; }
        public IIgnoreEventRepository IgnoreEvents { get; private set; }
        public IUnhandledFileSystemEventRepository UnhandledFileSystemEvents { get; private set; }
        public IIndexPathRepository PathsToIndex { get; private set; }

        public IUnhandledEventRepository UnhandledEvents { get; private set; }


        /// <summary>
        /// The repositories are built in the body because `_context` is only available after
        /// `base(new ClientContext(pInfo))` has run. `Nodes` resolves to the client
        /// `NodeRepository` in this namespace, not the shared one.
        /// </summary>
        public ClientUnitOfWork(ISqlLiteInfo pInfo) : base(new ClientContext(pInfo))
        {
            Nodes = new NodeRepository(_context);
            Events = new EventRepository(_context);
            Settings = new SettingRepository(_context);
            Index = new IndexRepository(_context);
            IgnoreEvents = new IgnoreEventRepository(_context);
            UnhandledFileSystemEvents = new UnhandledFileSystemEventRepository(_context);
            PathsToIndex = new IndexPathRepository(_context);
            UnhandledEvents = new UnhandledEventRepository(_context);
        }

    }
}
