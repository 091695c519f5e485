using System.Data.Entity;
using System.Data.Entity.Core.Objects;
using System.Data.Entity.Infrastructure;
using System.Linq;

namespace DRAVANIX.DataAccess.Base
{
    public partial class RepositoryBase<TEntity>
    {
        /// <summary>
        /// Reloads from the database every tracked TEntity that is unchanged or modified, so
        /// rows another context has written since are seen; pending edits of this type are lost.
        /// </summary>
        private void RefreshDataContext()
        {
            var objectContext = ((IObjectContextAdapter)this.context).ObjectContext;
            var trackedEntities = objectContext.ObjectStateManager
                .GetObjectStateEntries(EntityState.Unchanged | EntityState.Modified)
                .Where(entry => !entry.IsRelationship && entry.Entity is TEntity)
                .Select(entry => entry.Entity)
                .ToList();
            objectContext.Refresh(RefreshMode.StoreWins, trackedEntities);
        }
    }
}
