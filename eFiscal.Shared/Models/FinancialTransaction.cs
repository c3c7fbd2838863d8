using System;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// A posted payment line of an Opera bill (FINANCIAL_TRANSACTIONS joined with FOLIO_HISTORY for the bill's
    /// date), read with raw SQL by the unfiscalized list. Only the selected columns: EF needs each property back.
    /// </summary>
    public class FinancialTransaction
    {
        public int Bill_No { get; set; }
        public DateTime BILL_GENERATION_DATE { get; set; }
        public string Reference { get; set; }
        public decimal Trx_Amount { get; set; }
    }
}
