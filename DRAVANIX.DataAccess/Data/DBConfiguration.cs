using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace DRAVANIX.Data
{
    /// <summary>
    /// EF6 setup for System.Data.SQLite in code, so no App.config provider entries are needed:
    /// the ADO.NET and EF provider factories, the EF provider services, and a factory resolver
    /// that maps an SQLiteConnection to its factory (Mono cannot do so by itself). EF finds this
    /// class because it sits in the assembly of DBContext.
    /// </summary>
    public class DBConfiguration : DbConfiguration
    {
        public DBConfiguration()
        {
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", (DbProviderServices)SQLiteProviderFactory.Instance.GetService(typeof(DbProviderServices)));
            SetProviderFactoryResolver(new SQLiteProviderFactoryResolver());
            SetDatabaseInitializer<DBContext>(null);
        }

        private class SQLiteProviderFactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                {
                    return SQLiteFactory.Instance;
                }
                return DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
