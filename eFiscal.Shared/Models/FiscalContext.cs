using System.Data.Entity;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// The program's own tables, on the database of connection string "FiscalDbContext" (the PMS's database,
    /// which raw SQL through <see cref="DbContext.Database"/> also reads). The schema comes from schema.sql:
    /// nothing here creates or migrates it.
    /// </summary>
    public class FiscalContext : DbContext
    {
        static FiscalContext()
        {
            Database.SetInitializer<FiscalContext>(null);
        }

        public FiscalContext() : this(true, true)
        {
        }

        public FiscalContext(bool forTray) : this(forTray, true)
        {
        }

        /// <summary>forTray: EF may hand out change-tracking proxies; lazyLoading: EF's lazy loading.
        /// The entities have no navigation properties, so reads and writes are the same either way.</summary>
        public FiscalContext(bool forTray, bool lazyLoading) : base("name=FiscalDbContext")
        {
            Configuration.ProxyCreationEnabled = forTray;
            Configuration.LazyLoadingEnabled = lazyLoading;
        }

        public DbSet<FiscalRequest> fiscRequests { get; set; }
        public DbSet<Setting> fiscSettings { get; set; }
        public DbSet<ENU> fiscENU { get; set; }
        public DbSet<FiscalData> fiscData { get; set; }
        public DbSet<FiscalMisc> fiscMisc { get; set; }
        public DbSet<Operator> fiscOperators { get; set; }
    }
}
