/*
 * Simple types of the service's schema as enums in its XML namespace. XmlSerializer writes and
 * reads each value by its member name, so renaming a member changes the XML that is sent. Stored
 * requests that carry the old name would then fail to deserialize.
 */
using System.Xml.Serialization;

namespace eFiscal.Shared.FiscalService
{
    // Simple types of the service's schema (https://efi.tax.gov.me/fs/schema), members in the schema's order.

    [XmlType(Namespace = Common.Namespace)]
    public enum InvoiceTSType
    {
        INVOICE,
        CORRECTIVE,
        SUMMARY,
        PERIODICAL,
        ADVANCE,
        CREDIT_NOTE,
    }

    [XmlType(Namespace = Common.Namespace)]
    public enum InvoiceSType
    {
        CASH,
        NONCASH,
    }

    [XmlType(Namespace = Common.Namespace)]
    public enum PaymentMethodTypeSType
    {
        BANKNOTE,
        CARD,
        BUSINESSCARD,
        SVOUCHER,
        COMPANY,
        ORDER,
        ADVANCE,
        ACCOUNT,
        FACTORING,
        OTHER,
        /// <summary>
        /// A C# name cannot hold a hyphen, so XmlEnum maps OTHERCASH to the schema's text
        /// OTHER-CASH, both when writing and when reading.
        /// </summary>
        [XmlEnum("OTHER-CASH")]
        OTHERCASH,
    }

    [XmlType(Namespace = Common.Namespace)]
    public enum CorrectiveInvTypeSType
    {
        CORRECTIVE,
        DEBIT,
        CREDIT,
    }

    [XmlType(Namespace = Common.Namespace)]
    public enum CashDepositOperationSType
    {
        INITIAL,
        WITHDRAW,
    }

    [XmlType(Namespace = Common.Namespace)]
    public enum SubseqDelivTypeSType
    {
        NOINTERNET,
        BOUNDBOOK,
        SERVICE,
        TECHNICALERROR,
        BUSINESSNEEDS,
    }

    [XmlType(Namespace = Common.Namespace)]
    public enum IDTypeSType
    {
        TIN,
        ID,
        PASS,
        VAT,
        TAX,
        SOC,
    }
}
