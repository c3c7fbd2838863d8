using System.Configuration;

namespace eFiscal.Shared.Models.Simphony
{
    /// <summary>
    /// Which of Simphony's databases this place reads: its enterprise Datastore, or else the CAPS database of
    /// its workstations. Each one is there when the exe's config has its connection string.
    /// </summary>
    public static class SimphonyDatabase
    {
        public const string DatastoreConnection = "SimphonyServerDbContext";
        public const string CAPSConnection = "SimphonyCAPSDbContext";

        /// <summary>The Datastore, null when it is not configured.</summary>
        public static Datastore Datastore { get; private set; }

        /// <summary>The CAPS database, null when it is not configured.</summary>
        public static SimphonyCAPSContext CAPS { get; private set; }

        public static void Set()
        {
            Datastore = ConfigurationManager.ConnectionStrings[DatastoreConnection] != null ? new Datastore() : null;
            CAPS = ConfigurationManager.ConnectionStrings[CAPSConnection] != null ? new SimphonyCAPSContext() : null;
        }
    }
}
