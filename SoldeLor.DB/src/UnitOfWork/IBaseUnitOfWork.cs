using DB.UnifOfWork;
using SoldeLor.DB.Repository;

namespace SoldeLor.DB.UnitOfWork
{
    /// <summary>
    /// Repositories every workspace store has, sharing one context.
    /// </summary>
    public interface IBaseUnitOfWork : IUnitOfWork
    {
        IEventRepository Events { get; }
        ISettingRepository Settings { get; }
        IIndexRepository Index { get; }
    }
}
