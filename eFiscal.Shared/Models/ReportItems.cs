namespace eFiscal.Shared.Models.Misc
{
    /// <summary>One sold item line taken from a stored request, for the sold-items report.</summary>
    public class ReportItems
    {
        public string N { get; set; }
        public string C { get; set; }
        public double Q { get; set; }
        public decimal VR { get; set; }
        public decimal? UPA { get; set; }
        public decimal R { get; set; }
    }
}
