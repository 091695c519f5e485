using System;

namespace DRAVANIX.Core.Contracts.Repository
{
    /// <summary>
    /// Defines a unit of work, manages the lifetime of the database repestitory.
    /// </summary>
    public interface IUnitOfWork : IDisposable
    {
        /// <summary>
        /// Saves all pending changes.
        /// </summary>
        int Commit();

        /// <summary>
        /// Gets a repository for the supplied type parameter.
        /// </summary>
        IRepository<TEntity> GetRepository<TEntity>() where TEntity : class;
    }
}
