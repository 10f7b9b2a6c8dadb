using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using DB.Data;
using DB.Models;
using Microsoft.EntityFrameworkCore;

namespace DB.Repository
{
    /// <summary>
    /// EF Core implementation of IRepository on the shared context of a unit of work; changes are
    /// written when the unit of work completes.
    /// </summary>
    public class Repository<T> : IRepository<T> where T : class
    {
        protected IBraberiaContext Context { get; private set; }

        protected DbSet<T> Entities => Context.Set<T>();

        public Repository(IBraberiaContext context)
        {
            Context = context;
        }

        public virtual void Add(T entity)
        {
            Entities.Add(entity);
        }

        public virtual void AddRange(IEnumerable<T> entities)
        {
            Entities.AddRange(entities);
        }

        /// <summary>
        /// Callers often pass a copy of a row this context already tracks; the copy's values are
        /// then written onto the tracked row instead of attaching a second instance.
        /// </summary>
        public virtual void Update(T entity)
        {
            T tracked = FindTracked(entity);
            if (tracked != null && !ReferenceEquals(tracked, entity))
            {
                Context.Entry(tracked).CurrentValues.SetValues(entity);
                return;
            }
            Entities.Update(entity);
        }

        public virtual void UpdateRange(IEnumerable<T> entities)
        {
            foreach (T entity in entities.ToList())
            {
                Update(entity);
            }
        }

        public virtual void Remove(T entity)
        {
            T tracked = FindTracked(entity);
            Entities.Remove(tracked ?? entity);
        }

        public virtual void RemoveRange(IEnumerable<T> entities)
        {
            foreach (T entity in entities.ToList())
            {
                Remove(entity);
            }
        }

        public virtual T Get(string id)
        {
            return Entities.Find(id);
        }

        public virtual IEnumerable<T> GetAll()
        {
            return Entities.ToList();
        }

        /// <summary>
        /// A predicate EF Core 3 cannot turn into SQL is evaluated on the client, as EF Core 2
        /// did.
        /// </summary>
        public virtual IEnumerable<T> Find(Expression<Func<T, bool>> predicate)
        {
            try
            {
                return Entities.Where(predicate).ToList();
            }
            catch (InvalidOperationException)
            {
                return Entities.AsEnumerable().Where(predicate.Compile()).ToList();
            }
        }

        public virtual void Clear()
        {
            Entities.RemoveRange(Entities.ToList());
        }

        public virtual int Count()
        {
            return Entities.Count();
        }

        private T FindTracked(T entity)
        {
            if (!(entity is Entity keyed) || keyed.ID == null) return null;
            return Entities.Local.FirstOrDefault(e => (e as Entity)?.ID == keyed.ID);
        }
    }
}
