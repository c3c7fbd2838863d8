using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace eFiscal.Shared.Models
{
    /// <summary>Rows of several kinds told apart by TYPE: HOTELCODE (hotel list), OPERA (bill claimed by an ENU),
    /// E/U (meals expected/used), ORGJED (device to unit).</summary>
    [Table("fiscalmisc")]
    public class FiscalMisc
    {
        public int ID { get; set; }
        public DateTime DATUM { get; set; }
        public string TYPE { get; set; }
        public string MEALS { get; set; }
        public string PLACEHOLDER1 { get; set; }
        public string PLACEHOLDER2 { get; set; }
        public string PLACEHOLDER3 { get; set; }
        public int? PLACEHOLDER4 { get; set; }
        public string RESERVATION { get; set; }
        public string ROOMNO { get; set; }
        public decimal? ADULTS { get; set; }
        public decimal? KIDS312 { get; set; }
        public decimal? KIDS1318 { get; set; }
    }
}
