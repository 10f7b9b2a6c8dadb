using DB.Data;
using SoldeLor.DB.Repository;

namespace SoldeLor.DB.UnitOfWork
{
    /// <summary>
    /// Owns the context; subclasses create the repositories on it. Complete saves, Dispose closes.
    /// </summary>
    public abstract class BaseUnitOfWork : global::DB.UnifOfWork.UnitOfWork, IBaseUnitOfWork
    {
        public IEventRepository Events { get; protected set; }
        public ISettingRepository Settings { get; protected set; }
        public IIndexRepository Index { get; protected set; }

        protected BaseUnitOfWork(IBraberiaContext context) : base(context)
        {
        }
    }
}
