using DRAVANIX.Core.Contracts.Repository;
using DRAVANIX.Core.Logger;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace DRAVANIX.DataAccess.UnitOfWork 
{ 
    /// <summary>
    /// Implements Unit Of Work dessign pattern
    /// Handle all database related tasks
    /// </summary>
    public class UnitOfWork : IUnitOfWork, IDisposable
    {
        #region Private fields
        /// <summary>
        /// List of respositories stored, based on Entity type key
        /// </summary>
        private Dictionary<Type, object> repositories;
        /// <summary>
        /// Database context interface
        /// </summary>
        private IDbContext dbContext;
        /// <summary>
        /// Logger interface
        /// </summary>
        private ILogger logger;
        #endregion

        #region Public methods

        /// <summary>
        /// Every repository created here shares this one context, so a single Commit saves pending
        /// changes made through any of them.
        /// </summary>
        public UnitOfWork(IDbContext dbContext, ILogger logger)
        {
            this.dbContext = dbContext;
            this.logger = logger;
            this.repositories = new Dictionary<Type, object>();
        }

        /// <summary>
        /// Save and commit all database changes after
        /// particular update operation
        /// </summary>
        /// <returns></returns>
        public int Commit()
        {
            // Only a placeholder, never returned: SaveChanges either assigns a value or throws,
            // and the catch rethrows.
            int result = int.MinValue;
            try
            {
                result = this.dbContext.SaveChanges();
            }
            catch(DbException ex)
            {
                this.logger.LogError("Error while committing UOW", ex);
                // A bare rethrow keeps the original DbException and its stack trace, so callers
                // here see DbException rather than DataAccessException.
                throw;
            }            
            return result;
        }

        /// <summary>
        /// Get required repository based on entity passed in method. Repository
        /// are stored in traditional dictionary, if repository not already present
        /// in local dictionary, new repository is created and stored in dictionary for 
        /// subsequent access
        /// </summary>
        /// <typeparam name="TEntity"></typeparam>
        /// <returns></returns>
        public IRepository<TEntity> GetRepository<TEntity>() where TEntity : class
        {
            // Holds at most one repository per entity type, so repeated calls return the same
            // instance.
            if (repositories.Keys.Contains(typeof(TEntity)))
            {
                return repositories[typeof(TEntity)] as IRepository<TEntity>;
            }
            // The new repository is built on this unit of work's context, not a separate one.
            IRepository<TEntity> repository = new Base.RepositoryBase<TEntity>(this.dbContext, this.logger);
            repositories.Add(typeof(TEntity), repository);
            return repository;
        }

        /// <summary>
        /// Dispose database context
        /// </summary>
        public void Dispose()
        {
            if (this.dbContext != null)
            {
                this.dbContext.Dispose();
            }
        }
        #endregion
    }
}
