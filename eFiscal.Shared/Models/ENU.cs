using System.ComponentModel.DataAnnotations.Schema;

namespace eFiscal.Shared.Models
{
    /// <summary>An electronic fiscal device (TCR): its code, the machine it runs on and its business unit.</summary>
    [Table("enus")]
    public class ENU
    {
        public int ID { get; set; }
        public string CODE { get; set; }
        public string DESCR { get; set; }
        public string HOST { get; set; }
        public string ORG { get; set; }
    }
}
