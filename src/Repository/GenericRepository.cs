/*
 * Gives each entity set basic reads and change-tracked writes over a context it does not own.
 * Writes only mark entities as added, modified or deleted in that context; nothing reaches the
 * database until the owner saves the context.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq.Expressions;
using System.Linq;

namespace Allavo.Bacps.CbsMiddleware.CbsProviderProxy.Repository
{
    public class GenericRepository<TEntity> where TEntity : class
    {
        internal DAL.T24.T24CbsProviderProxyEntities context;
        internal DbSet<TEntity> dbSet;

        public GenericRepository(DAL.T24.T24CbsProviderProxyEntities context)
        {
            this.context = context;
            this.dbSet = context.Set<TEntity>();
        }

        /// <summary>
        /// Filter, includes and ordering are composed into one query, and ToList runs it at once,
        /// so the caller gets a materialised list rather than a deferred query.
        /// </summary>
        public virtual IEnumerable<TEntity> Get(
            Expression<Func<TEntity, bool>> filter = null,
            Func<IQueryable<TEntity>, IOrderedQueryable<TEntity>> orderBy = null,
            string includeProperties = "")
        {
            IQueryable<TEntity> query = dbSet;

            if (filter != null)
            {
                query = query.Where(filter);
            }

            // Names are split on commas only, with empty parts dropped, so the default empty
            // string adds no includes.
            foreach (var includeProperty in includeProperties.Split
                (new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                query = query.Include(includeProperty);
            }

            if (orderBy != null)
            {
                return orderBy(query).ToList();
            }
            else
            {
                return query.ToList();
            }
        }

        /// <summary>
        /// Find checks entities the context already tracks before it queries the database.
        /// </summary>
        public virtual TEntity GetByID(object id)
        {
            return dbSet.Find(id);
        }

        public virtual void Insert(TEntity entity)
        {
            dbSet.Add(entity);
        }

        public virtual void Delete(object id)
        {
            TEntity entityToDelete = dbSet.Find(id);
            // Deleting by id reuses the entity overload after the lookup.
            Delete(entityToDelete);
        }

        public virtual void Delete(TEntity entityToDelete)
        {
            // A detached entity is attached first, because Remove works only on entities the
            // context tracks.
            if (context.Entry(entityToDelete).State == EntityState.Detached)
            {
                dbSet.Attach(entityToDelete);
            }
            dbSet.Remove(entityToDelete);
        }

        /// <summary>
        /// Attaching and setting the state to Modified makes the next save update every mapped
        /// column, not only those changed.
        /// </summary>
        public virtual void Update(TEntity entityToUpdate)
        {
            dbSet.Attach(entityToUpdate);
            context.Entry(entityToUpdate).State = EntityState.Modified;
        }
    }
}
