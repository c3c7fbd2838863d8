using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// The Micros POS's own database (connection string "MicrosDbContext"), read when the setting
    /// MicrosDbConnection is on. Nothing here creates or changes its schema.
    /// </summary>
    public class MicrosContext : DbContext
    {
        static MicrosContext()
        {
            Database.SetInitializer<MicrosContext>(null);
        }

        public MicrosContext() : base("name=MicrosDbContext")
        {
        }

        public DbSet<MicrosCheck> Checks { get; set; }
    }

    /// <summary>A check of the POS: its fiscalized orders carry ORG = chk_id, ORGJED = chk_num, REV = rvc.</summary>
    [Table("chk_dtl")]
    public class MicrosCheck
    {
        [Key]
        public string chk_id { get; set; }
        public int chk_num { get; set; }
        public string rvc { get; set; }
        /// <summary>The check's state, as <see cref="Status"/>.</summary>
        public int chk_status { get; set; }
        /// <summary>Kind of tender the check was closed with.</summary>
        public int? tmed_type { get; set; }
        /// <summary>The check this one was transferred to.</summary>
        public string xfer_to_chk_id { get; set; }
    }
}
