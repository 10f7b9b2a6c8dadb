using System;

namespace DB.UnifOfWork
{
    /// <summary>
    /// A set of repositories sharing one context; Complete writes their changes.
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        /// <summary>
        /// Saves all pending changes and returns the number of rows written.
        /// </summary>
        int Complete();
    }
}
