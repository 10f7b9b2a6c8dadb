using System;
using Microsoft.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore.ChangeTracking;

namespace DB.Data
{
    /// <summary>
    /// What repositories and units of work need from a database context.
    /// </summary>
    public interface IBraberiaContext : IDisposable
    {
        DbSet<T> Set<T>() where T : class;
        EntityEntry<T> Entry<T>(T entity) where T : class;
        int SaveChanges();
        /// <summary>
        /// Runs raw SQL on the open connection and returns the number of rows changed.
        /// </summary>
        int ExecuteSqlCommand(string sql, params object[] parameters);
    }
}
