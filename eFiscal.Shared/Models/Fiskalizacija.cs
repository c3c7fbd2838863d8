using System;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// One row of the PMS's view <c>fiskalizacija</c>: a line or a payment of a hotel bill, read with
    /// raw SQL. Every property is a column the SELECTs name (EF needs each one back from the query).
    /// PDV "P" marks a payment row; other rows are bill lines (VRSTA_PLACANJA "R"), PDV holding
    /// their VAT rate. MANUELNO "N" marks a line posted from the restaurant POS, "Y" one entered in
    /// the PMS. STORNO carries the bill's reference text ("X#no", "KO#no", "AVANS#no", an IIC).
    /// </summary>
    public class Fiskalizacija
    {
        public int? ZWIN_ID { get; set; }
        public int? ID { get; set; }
        public int? ID1 { get; set; }
        public int RACUN_BR { get; set; }
        public string IND { get; set; }
        public string KOD_OPERATOR { get; set; }
        public string KUPAC { get; set; }
        public string PIB { get; set; }
        public string ADRESA { get; set; }
        public string GRAD { get; set; }
        public string DRZAVA { get; set; }
        public string SIFRA_USLUGE { get; set; }
        public string OPIS_USLUGE { get; set; }
        public string GRUPA_USLUGE { get; set; }
        public string VRSTA_PLACANJA { get; set; }
        public decimal? KOLICINA { get; set; }
        public decimal? CIJENA_BRUTO { get; set; }
        public decimal? BRUTO { get; set; }
        public decimal? NETO { get; set; }
        public string PDV { get; set; }
        public string MANUELNO { get; set; }
        public DateTime? DATUM_IZDAVANJA { get; set; }
        public DateTime? DATUM { get; set; }
        public string STORNO { get; set; }
    }
}
