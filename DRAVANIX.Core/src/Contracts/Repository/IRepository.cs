/*
 * Generic repository contract over one entity type. It covers queryable reads with an optional
 * context refresh, lookup by key, insert, update and delete, raw SQL in synchronous and
 * asynchronous forms, and reading or updating a user version number.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace DRAVANIX.Core.Contracts.Repository
{
    /// <summary>
    /// Defines a general database repository which can take any entity, including read and write operations.
    /// </summary>
    public interface IRepository<TEntity> where TEntity : class
    {
        IQueryable<TEntity> GetAllEntities();
        IQueryable<TEntity> GetAllEntities(bool refreshContext);
        /// <summary>
        /// refreshContext defaults to false, so plain calls ask for no refresh. GetAllEntities
        /// offers a separate overload without the flag.
        /// </summary>
        TEntity GetEntityById(object id, bool refreshContext = false);
        void InsertEntity(TEntity entity);
        void DeleteEntity(object id);
        void DeleteEntity(TEntity entityToDelete);
        IEnumerable<T> ExecWithRawSQL<T>(string query, params object[] parameters);
        long GetUserVersion();
        bool UpdateUserVersion(long cur);
        Task<List<T>> ExecWithRawSQLAsync<T>(string query, params object[] parameters);
        void Insert(params TEntity[] entities);
        void Update(TEntity entity);
        void Refresh();
    }
}
