using eFiscal.Shared.FiscalService;

namespace eFiscal.Shared.Models.Misc
{
    /// <summary>
    /// One item line of a stored request, tagged with the invoice number it was fiscalized on
    /// (null for a voided line). The order reconciliation sums and matches these lines.
    /// </summary>
    public class buff
    {
        public int? INVNO { get; set; }
        public string C { get; set; }
        public string N { get; set; }
        /// <summary>Kind of line; the reconciliation marks rebate lines "RABAT".</summary>
        public string vrsta { get; set; }
        public decimal? R { get; set; }
        public decimal? VR { get; set; }
        public decimal? UPA { get; set; }
        public decimal? UPB { get; set; }
        public decimal? PA { get; set; }
        public double? Q { get; set; }
        public bool RABAT { get; set; }
    }

    /// <summary>
    /// A storno line proposed for one fiscalized invoice: the corrective for invoice
    /// <see cref="inv"/> carries <see cref="item"/>.
    /// </summary>
    public class Vote
    {
        public int id { get; set; }
        public InvoiceItemType item { get; set; }
        public int inv { get; set; }
        public decimal count { get; set; }
    }
}
