namespace SoldeLor.DB.UnitOfWork
{
    /// <summary>
    /// Opens a new unit of work; the caller disposes it.
    /// </summary>
    public interface IUnitOfWorkFactory
    {
        IBaseUnitOfWork Get();
    }
}
