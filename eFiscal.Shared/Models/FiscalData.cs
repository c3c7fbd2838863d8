using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace eFiscal.Shared.Models
{
    /// <summary>The codes of a fiscalized bill (IKOF, JIKR, QR and verification link) kept for reprints.</summary>
    [Table("fiscaldata")]
    public class FiscalData
    {
        public int ID { get; set; }
        public string IKOF { get; set; }
        public string JIKR { get; set; }
        public byte[] QR { get; set; }
        public int INVNO { get; set; }
        public int INVID { get; set; }
        public string IND { get; set; }
        public string LINK { get; set; }
        public DateTime DATUM_RACUNA { get; set; }
        public string OPERATOR { get; set; }
        public string BROJ_RACUNA { get; set; }
        public string HOTELCODE { get; set; }
    }
}
