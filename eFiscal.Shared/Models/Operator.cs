using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace eFiscal.Shared.Models
{
    /// <summary>An operator (cashier) of the POS (VRSTA "Micros") or the PMS (VRSTA "Opera").</summary>
    [Table("operators")]
    public class Operator
    {
        public int ID { get; set; }
        public string VRSTA { get; set; }
        public string KOD_OPERATORA { get; set; }
        public string SIFRA_SLUZBENIKA { get; set; }
        public string IME_I_PREZIME { get; set; }
        /// <summary>Last day the operator may work; null while still valid.</summary>
        public DateTime? VAZI_DO { get; set; }
    }
}
