/*
 * Binds derived units of work to one injected context: Complete returns the count that SaveChanges
 * reports, and Dispose disposes that context.
 */
using DB.Data;

namespace DB.UnifOfWork
{
    /// <summary>
    /// Owns one context: Complete saves it, Dispose closes it.
    /// </summary>
    public abstract class UnitOfWork : IUnitOfWork
    {
        protected readonly IBraberiaContext _context;
        private bool disposed;

        protected UnitOfWork(IBraberiaContext context)
        {
            _context = context;
        }

        public virtual int Complete()
        {
            return _context.SaveChanges();
        }

        public void Dispose()
        {
            Dispose(true);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Repeat calls return here, so this path disposes the context only once.
            if (disposed) return;
            if (disposing) _context.Dispose();
            disposed = true;
        }
    }
}
