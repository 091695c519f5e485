using System.Data.Entity;
using System.Data.Entity.Infrastructure;

namespace DRAVANIX.Core.Contracts.Repository
{
    /// <summary>
    /// Defines the database context for the repository.
    /// </summary>
    public interface IDbContext
    {
        /// <summary>
        /// Mirrors the Entity Framework DbContext members so that repositories can work against a
        /// substitute.
        /// </summary>
        DbSet<T> Set<T>() where T : class;
        DbEntityEntry<T> Entry<T>(T entity) where T : class;
        int SaveChanges();
        Database Database { get; }
        void Dispose();
    }

}
