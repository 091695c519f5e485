using DRAVANIX.Core.Contracts.Repository;
using System.Data.Entity;
using System.Data.SQLite;

namespace DRAVANIX.Data
{
    /// <summary>
    /// The EF6 context on the SQLite file zenratec_win.sqlite in the DataDirectory folder (the
    /// Bootstrapper sets DataDirectory and copies the bundled file there). The tables already
    /// exist, so no initializer runs (see DBConfiguration).
    /// </summary>
    public class DBContext : DbContext, IDbContext
    {
        private const string ConnectionString = "Data Source=|DataDirectory|zenratec_win.sqlite";

        public DBContext() : base(new SQLiteConnection(ConnectionString), true)
        {
        }

        public virtual DbSet<QID> QIDs { get; set; }
        public virtual DbSet<NASEntry> NASEntries { get; set; }
        public virtual DbSet<NASEntryProperty> NASEntryProperties { get; set; }
        public virtual DbSet<ConnectionLog> ConnectionLogs { get; set; }
        public virtual DbSet<QuadrantLog> QuadrantLogs { get; set; }
        public virtual DbSet<SpeedLog> SpeedLogs { get; set; }

        protected override void OnModelCreating(DbModelBuilder modelBuilder)
        {
            modelBuilder.Entity<NASEntry>()
                .HasMany(e => e.NASEntryProperties)
                .WithRequired()
                .HasForeignKey(p => p.AssociatedNAS);
        }
    }
}
