/*
 * Maps table fiscalrequests: one row per request sent to the tax service, holding the request XML,
 * the answer, and columns derived from them. Micros.UpdateColumns fills the type, void, tax and
 * payment columns from the stored request. Fiskalizuj and UpdateOrders set the order, rebate and
 * POS-check columns, so many columns stay null until those run.
 */
using System;
using System.ComponentModel.DataAnnotations.Schema;

namespace eFiscal.Shared.Models
{
    /// <summary>One request to the tax service (invoice, order, summary, corrective, cash deposit, TCR) and its answer.</summary>
    [Table("fiscalrequests")]
    public class FiscalRequest
    {
        public int ID { get; set; }
        /// <summary>Source: O Opera, F Fidelio, M Micros, C, S.</summary>
        public string IND { get; set; }
        /// <summary>
        /// UpdateOrders matches ORG to the check's chk_id, ORGJED to chk_num and REV to rvc.
        /// CheckIfXferedTestRES rewrites all three when a check is transferred.
        /// </summary>
        public string ORG { get; set; }
        public int? ORGJED { get; set; }
        public string ORGJEDCODE { get; set; }
        public string REV { get; set; }
        public int? INVNO { get; set; }
        /// <summary>
        /// INVOICE, ADVANCE, CORRECTIVE or SUMMARY, set by UpdateColumns. ADVANCE is chosen
        /// whenever an advance payment exists.
        /// </summary>
        public string INVTYPE { get; set; }
        public string REQUEST_TYPE { get; set; }
        public string IKOF { get; set; }
        /// <summary>
        /// A non-null FIC is how UpdateColumns recognizes a request the service accepted.
        /// </summary>
        public string FIC { get; set; }
        public string FCDC { get; set; }
        public string TCR { get; set; }
        public string ENUCODE { get; set; }
        public int? ENU { get; set; }
        public string HOTELCODE { get; set; }
        public string STORNO_REF { get; set; }
        /// <summary>
        /// The IIC of the corrected invoice. Fiskalizuj sums AMOUNT over the original and its
        /// correctives, so correctives carry negative amounts: 50 plus -20 leaves 30 that can still
        /// be taken off.
        /// </summary>
        public string CORRECTIVE_REF { get; set; }
        /// <summary>
        /// The summary's IIC, or "NONE" for a request that must not be summarized. Null keeps an
        /// order open for UpdateOrders.
        /// </summary>
        public string SUMMARY_REF { get; set; }
        public DateTime? SUMMARY_DATE { get; set; }
        public bool? SUMMARIZED { get; set; }
        public bool? ORDERS { get; set; }
        public bool? SUBSEQUENT { get; set; }
        /// <summary>
        /// Set true when the accepted correctives sum to minus the original amount, for example -80
        /// against 80.
        /// </summary>
        public bool? VOIDED { get; set; }
        public bool? DISCOUNT { get; set; }
        public bool? FISCALIZED { get; set; }
        public bool? PRINTED { get; set; }
        public string ERROR { get; set; }
        public string STATUS { get; set; }
        public DateTime DATUM { get; set; }
        public DateTime DATUM_RACUNA { get; set; }
        public string BROJ_UR { get; set; }
        public decimal? AMOUNT { get; set; }
        public decimal? CASH { get; set; }
        public decimal? NONCASH { get; set; }
        public decimal? PAYMENT_CASH { get; set; }
        public decimal? PAYMENT_CC { get; set; }
        public decimal? PAYMENT_VIRMAN { get; set; }
        public decimal? PAYMENT_ADVANCE { get; set; }
        /// <summary>
        /// ORDER and OTHER payments added together.
        /// </summary>
        public decimal? PAYMENT_OTHER { get; set; }
        /// <summary>
        /// VAT per rate from SameTaxes: A 21%, B 7%, C 0%, D 15%. The matching _BASE columns hold
        /// the base for each rate.
        /// </summary>
        public decimal? TAX_A { get; set; }
        public decimal? TAX_B { get; set; }
        public decimal? TAX_C { get; set; }
        public decimal? TAX_D { get; set; }
        public decimal? TAX_A_BASE { get; set; }
        public decimal? TAX_B_BASE { get; set; }
        public decimal? TAX_C_BASE { get; set; }
        public decimal? TAX_D_BASE { get; set; }
        public decimal? TAX_EXEMPT { get; set; }
        public decimal? TAX_NONVAT { get; set; }
        /// <summary>The serialized RegisterInvoiceRequest (XML).</summary>
        public string REQUEST { get; set; }
        public string REQUESTUUID { get; set; }
        public string RESPONSE { get; set; }
        public string RESPONSEUUID { get; set; }
        public string USER_NAME { get; set; }
        public string TABLE_NUMBER { get; set; }
        public string GROUP_CODE { get; set; }
        /// <summary>State of the POS check the request came from (Micros/Simphony).</summary>
        [Column("CHECK_STATUS")]
        public Status Status { get; set; }
        public int? PAYTYPE { get; set; }
        public string Description { get; set; }
        /// <summary>
        /// True when the request's Storno_ref was "RABAT".
        /// </summary>
        public bool RABAT { get; set; }
    }

    /// <summary>State of a POS check.</summary>
    public enum Status
    {
        /// <summary>
        /// Stored as an integer and cast straight from the check's chk_status, so reordering the
        /// members changes the meaning of existing rows.
        /// </summary>
        Paid,
        Voided,
        Nofiscal
    }
}
