using SoldeLor.DB.Repository;

namespace SoldeLor.DB.UnitOfWork
{
    /// <summary>
    /// Unit of work of one workspace database, with its node index.
    /// </summary>
    public interface IWorkspaceUnitOfWork : IBaseUnitOfWork
    {
        INodeRepository Nodes { get; }
    }
}
