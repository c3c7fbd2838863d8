using System;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;

namespace eFiscal.Shared.Models.Simphony
{
    /// <summary>A check closed in Simphony (Datastore). Its fiscalized requests carry ORG = GUID, ORGJED = CHECKNUMBER, REV = REVCTRID.</summary>
    [Table("checkstrans")]
    public class ChecksTrans
    {
        [Key]
        public string GUID { get; set; }
        public int CHECKNUMBER { get; set; }
        public int REVCTRID { get; set; }
        /// <summary>The employee who closed it: an operator's SIFRA_SLUZBENIKA.</summary>
        public int EMPLOYEEID { get; set; }
        public DateTime CHECKCLOSE { get; set; }
        /// <summary>Total paid; null while the check is open.</summary>
        public decimal? PAYMENT { get; set; }
    }

    /// <summary>A line of a Datastore check (GUID): a menu item sold or a tender it was paid with.</summary>
    [Table("detailstrans")]
    public class DetailsTrans
    {
        public const int MenuItem = 1;
        public const int Tender = 4;

        public int ID { get; set; }
        public string GUID { get; set; }
        public int DETAILTYPE { get; set; }
        public int? OBJECTNUMBER { get; set; }
        public string NAME { get; set; }
        public decimal? QUANTITY { get; set; }
        /// <summary>Unit price with VAT.</summary>
        public decimal? PRICE { get; set; }
        public decimal? VATRATE { get; set; }
        /// <summary>Amount of a tender.</summary>
        public decimal? TOTAL { get; set; }
        /// <summary>A tender's kind, as the tax service's payment type name.</summary>
        public string PAYMENTTYPE { get; set; }
    }

    /// <summary>A detail line of a CAPS check, with the check's fields; the tender line (DetailType 4) carries its total.</summary>
    [Table("checkdata")]
    public class CheckData
    {
        public int ID { get; set; }
        public string Guid { get; set; }
        public int CheckNumber { get; set; }
        public int RevenueCenter { get; set; }
        public DateTime? CheckClose { get; set; }
        public int DetailType { get; set; }
        public decimal TotalPrice { get; set; }
    }
}
