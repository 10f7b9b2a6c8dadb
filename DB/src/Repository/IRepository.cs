using System;
using System.Collections.Generic;
using System.Linq.Expressions;

namespace DB.Repository
{
    /// <summary>
    /// Generic access to one table. Reads return lists already read from the database, so they
    /// stay usable after the unit of work is disposed.
    /// </summary>
    public interface IRepository<T> where T : class
    {
        void Add(T entity);
        void AddRange(IEnumerable<T> entities);
        void Update(T entity);
        void UpdateRange(IEnumerable<T> entities);
        void Remove(T entity);
        void RemoveRange(IEnumerable<T> entities);
        T Get(string id);
        IEnumerable<T> GetAll();
        IEnumerable<T> Find(Expression<Func<T, bool>> predicate);
        void Clear();
        int Count();
    }
}
