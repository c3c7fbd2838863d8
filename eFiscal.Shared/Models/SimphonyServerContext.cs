using System.Data.Entity;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// Simphony's enterprise Datastore (connection string "SimphonyServerDbContext"): its closed checks and
    /// their detail lines. Nothing here creates or changes its schema.
    /// </summary>
    public class SimphonyServerContext : DbContext
    {
        static SimphonyServerContext()
        {
            Database.SetInitializer<SimphonyServerContext>(null);
        }

        public SimphonyServerContext() : base("name=" + Simphony.SimphonyDatabase.DatastoreConnection)
        {
        }

        public DbSet<Simphony.ChecksTrans> ChecksTrans { get; set; }
        public DbSet<Simphony.DetailsTrans> DetailsTrans { get; set; }
    }

    /// <summary>
    /// A Simphony CAPS (check and posting service) database (connection string "SimphonyCAPSDbContext"): its
    /// check detail lines. Nothing here creates or changes its schema.
    /// </summary>
    public class SimphonyCAPSContext : DbContext
    {
        static SimphonyCAPSContext()
        {
            Database.SetInitializer<SimphonyCAPSContext>(null);
        }

        public SimphonyCAPSContext() : base("name=" + Simphony.SimphonyDatabase.CAPSConnection)
        {
        }

        public DbSet<Simphony.CheckData> CheckData { get; set; }
    }
}
