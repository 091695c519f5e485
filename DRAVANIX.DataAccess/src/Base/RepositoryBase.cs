using DRAVANIX.Core.ExceptionHandling;
using DRAVANIX.Core.Logger;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using DRAVANIX.Core.Contracts.Repository;
using System.Data.Entity; 
using System;
using System.Linq.Expressions;
using System.Data.Entity.Infrastructure;
using System.Data.Entity.Validation;
using System.Reflection;
using System.Threading.Tasks;
using System.ComponentModel.DataAnnotations;

namespace DRAVANIX.DataAccess.Base
{ 
    public partial class RepositoryBase<TEntity> : IRepository<TEntity>, IDisposable
        where TEntity : class
    {
        #region Private fields

        /// <summary>
        /// Entity framework context
        /// </summary>
        private IDbContext context;
        private ILogger logger;
        private const long LatestDBVersion = 1L;

        #endregion

        #region Constructors
        /// <summary>
        /// Public constructor to initialize context and dbSet properties
        /// </summary>
        public RepositoryBase(IDbContext context, ILogger logger)
        {
            this.context = context;
            this.logger = logger;
            this.DBSet = this.context.Set<TEntity>();
        }
        #endregion

        #region Protected properties

        /// <summary>
        /// Db Set for entity framework
        /// </summary>
        protected DbSet<TEntity> DBSet { get; private set; }

        #endregion

        #region Public methods

        /// <summary>
        /// Dispose context operation
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Get all entities, this method does not contain
        /// any database context refresh, so it will pull
        /// records from context which was not committed to
        /// database. If context refresh is required, please
        /// use overloaded method with refreshContext parameter
        /// </summary>
        /// <returns></returns>
        public IQueryable<TEntity> GetAllEntities()
        {
            IQueryable<TEntity> queryable = null;
            try
            {
                // AsQueryable only builds a query. It runs when the caller enumerates it, outside
                // this try block.
                queryable = DBSet.AsQueryable();
            }
            catch (DbException dbException)
            {
                this.logger.LogError("Error in fetching: " + this.DBSet.GetType(), dbException);
                throw new DataAccessException();
            }
            return queryable;
        }

        /// <summary>
        /// Get all entities, overloaded method which has 
        /// option to refresh database context, sometimes 
        /// stale data present in context, which is difficult
        /// to get in normal cases, so as a remedy, set the
        /// optional parameter, so context would be refreshed
        /// upon calling the method and this will return latest
        /// record always
        /// </summary>
        /// <param name="refreshContext"></param>
        /// <returns></returns>
        public IQueryable<TEntity> GetAllEntities(bool refreshContext = false)
        {
            IQueryable<TEntity> queryable = null;
            try
            {
                if (refreshContext)
                {
                    RefreshDataContext();
                }
                queryable = DBSet.AsQueryable();
            }
            catch (DbException dbException)
            {
                this.logger.LogError("Error in fetching: " + this.DBSet.GetType(), dbException);
                throw new DataAccessException();
            }
            return queryable;
        }

        /// <summary>
        /// Delete entity from database
        /// </summary>
        /// <param name="entityToDelete"></param>
        public void DeleteEntity(TEntity entityToDelete)
        {
            try
            {
                // EF's Remove throws for an entity the context does not track, so a detached
                // instance is attached first.
                if (context.Entry(entityToDelete).State == EntityState.Detached)
                {
                    DBSet.Attach(entityToDelete);
                }
                DBSet.Remove(entityToDelete);
            }
            catch(DbException dbException)
            {
                this.logger.LogError("Error in deleting: " + entityToDelete.GetType(), dbException);
                throw new DataAccessException();
            }
        }

        /// <summary>
        /// Delete entity from database by passing primary key
        /// </summary>
        /// <param name="id"></param>
        public void DeleteEntity(object id)
        {
            try
            {
                // Find checks entities already tracked before querying the database, and yields
                // null when no row has this key.
                TEntity entityToDelete = DBSet.Find(id);
                if (entityToDelete != null)
                {
                    DeleteEntity(entityToDelete);
                }
            }
            catch(DbException dbException)
            {
                this.logger.LogError("Error in deleting: " + this.DBSet.GetType(), dbException);
                throw new DataAccessException();
            }
        }

        /// <summary>
        /// Any failure returns null instead of throwing, so callers must check for null. ToList
        /// forces execution inside the try.
        /// </summary>
        public virtual IEnumerable<T> ExecWithRawSQL<T>(string query, params object[] parameters)
        {
            try
            {
                return this.context.Database.SqlQuery<T>(query, parameters).ToList();
            }
            catch (Exception ex) {
                return null;
            }
        }
        public long GetUserVersion() {
            try {
                // A freshly created SQLite file reports 0. Any failure here yields -1.
                return this.context.Database.SqlQuery<long>("PRAGMA user_version").First();
            } catch(Exception ex){
                return -1;
            }
        }
        public bool UpdateUserVersion(long cur) {
            // Already at the latest version: nothing to run, and success is reported.
            if (cur == LatestDBVersion) { return true; }
            bool retVal = false;
            // Only version 0 has an upgrade step. Any other value, such as -1 from a failed read,
            // returns false without touching the database.
            if (cur == 0 && cur < 1) {
                // The column add and the version bump share one transaction, so on rollback the
                // version stays 0 and the upgrade can run again.
                var transaction = this.context.Database.BeginTransaction();
                try {
                    // do the operation
                    var query = @"ALTER TABLE NASEntryProperties ADD COLUMN Qtoken TEXT";
                    this.context.Database.ExecuteSqlCommand(query);
                    query = string.Format("PRAGMA user_version = {0}", LatestDBVersion);
                    this.context.Database.ExecuteSqlCommand(query);
                    transaction.Commit();
                    retVal = true;
                } catch(Exception ex) {
                    transaction.Rollback();
                }
            }
            return retVal;
        }
        /// <summary>
        /// Unlike ExecWithRawSQL, this has no catch, so errors reach the caller through the
        /// returned task.
        /// </summary>
        public virtual async Task<List<T>> ExecWithRawSQLAsync<T>(string query, params object[] parameters) {
            return await this.context.Database.SqlQuery<T>(query, parameters).ToListAsync();
        }
        /// <summary>
        /// No catch here: exceptions reach the caller unwrapped, and null is returned when no row
        /// has this key.
        /// </summary>
        public virtual TEntity GetEntityById(object id, bool refreshContext = false)
        {
            if (refreshContext)
            {
                RefreshDataContext();
            }
            return DBSet.Find(id);
        }
         
        /// <summary>
        /// Add multiple entities to database. This method takes
        /// variable argument of enitites so bulk inserts
        /// is possible as other methods operate on single entity
        /// </summary>
        /// <param name="entities"></param>
        public void Insert(params TEntity[] entities)
        {
            try
            {                
                // Entities are only marked Added. Nothing is written until the unit of work
                // commits.
                DBSet.AddRange(entities);
            }
            catch(DbException dbException)
            {
                this.logger.LogError("Error in inserting multiple: " + this.DBSet.GetType(), dbException);
                throw new DataAccessException();
            }
        }
        
        /// <summary>
        /// Add entity to database in default state (unchanged)
        /// </summary>
        /// <param name="entity"></param>
        public virtual void InsertEntity(TEntity entity)
        {
            try
            {
                // The entity becomes Added in the context and is inserted on the next Commit.
                DBSet.Add(entity);
            }
            catch (DbException dbException)
            {
                this.logger.LogError("Error in inserting:" + this.DBSet.GetType(), dbException);
                throw new DataAccessException();
            }
        }

        /// <summary>
        /// Update entity, this method will make use of reflection
        /// to identify the primary key of the method, if primary 
        /// key is composite key, two properties will have to be
        /// annoted as Key attribute (Attribute uses
        /// System.ComponentModel.DataAnnotations namespace)
        /// 
        /// Basic idea to update entity is to set values of entity 
        /// fetched from database to the one passed to this method
        /// if value is not found in database, normal approach is
        /// used, attaching entity and marking it as modified
        /// </summary>
        /// <param name="entity"></param>
        public void Update(TEntity entity)
        {
            try
            {               
                // Entry on an instance the context doesn't track gives a Detached entry without
                // attaching it.
                DbEntityEntry<TEntity> entry = context.Entry(entity);
                List<object> primaryKeyValues = this.GetPrimaryOrCompositeKey(entry);
                EntityState state = entry.State;
                // An entity already tracked is left alone, since the context already records its
                // changes.
                if (state == EntityState.Detached)
                {
                    if (primaryKeyValues != null)
                    {
                        // Find needs the values in the model's key order, so [Key] properties must
                        // be declared in that order for composite keys.
                        TEntity entityInDB = DBSet.Find(primaryKeyValues.ToArray());
                        if (entityInDB != null)
                        {
                            // Copies the passed values onto the tracked row, so only properties
                            // that differ become modified. The passed instance stays detached.
                            context.Entry(entityInDB).CurrentValues.SetValues(entity);
                        }
                        else
                        {
                            // No row with this key was found, so the passed instance is attached
                            // and every property is marked modified.
                            DBSet.Attach(entity);
                            entry.State = EntityState.Modified;
                        }
                    }
                    else
                    {
                        // No [Key] property was found to look up by, so the entity is attached and
                        // every property is marked modified.
                        DBSet.Attach(entity);
                        entry.State = EntityState.Modified;
                    }
                }
            }
            catch(DbException dbException)
            {
                this.logger.LogError("Error in updating: " +entity.GetType(), dbException);
                throw new DataAccessException();
            }
        }

        private List<object> GetPrimaryOrCompositeKey(DbEntityEntry entry)
        {
            List<object> keyValues = null;

            // Get the instance of the object
            var entity = entry.Entity;

            // Only properties carrying [Key] count. Keys set by naming convention or fluent
            // configuration are not seen, and the result is then null.
            IEnumerable<PropertyInfo> keyProperties = entity.GetType().GetProperties().Where(prop => Attribute.IsDefined(prop, typeof(KeyAttribute)));
            // Materialised once so that Any and Select below don't run the filter twice.
            IList<PropertyInfo> propertyInfo = keyProperties as IList<PropertyInfo> ?? keyProperties.ToList();
            if (propertyInfo.Any())
            {
                keyValues = propertyInfo.Select(primaryKey => primaryKey.GetValue(entity, null)).ToList();
            }
            return keyValues;
        }

        /// <summary>
        /// Refresh database context
        /// </summary>
        public void Refresh()
        {
            try
            {
                this.RefreshDataContext();
            }
            catch (DbException dbException)
            {
                this.logger.LogError("Error in refreshing data context: " + this.DBSet.GetType(), dbException);
                throw new DataAccessException();
            }
        }

        #endregion

        #region Protected Helpers

        protected virtual void Dispose(bool disposing)
        {
            if(disposing && context != null)
            {
                context.Dispose();
            }
        }

        #endregion
    }
}
