/*
 * The invoice registration message as XmlSerializer classes, where the properties decide the
 * element and attribute names. Elements come out in declaration order, so reordering properties
 * reorders the XML. An optional value-type attribute is paired with a bool named after it plus
 * Specified. That bool must be true for the attribute to be written, and reading sets it true when
 * the attribute is present. Array properties become a wrapper element named after the property,
 * with one child per item named by XmlArrayItem. Other partial declarations add the program's own
 * members.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace eFiscal.Shared.FiscalService
{
    [XmlType(AnonymousType = true, Namespace = Common.Namespace)]
    [XmlRoot(Namespace = Common.Namespace, IsNullable = false)]
    public partial class RegisterInvoiceRequest
    {
        /// <summary>
        /// A null Header or Invoice is left out of the XML rather than written empty.
        /// </summary>
        public RegisterInvoiceRequestHeaderType Header { get; set; }

        public InvoiceType Invoice { get; set; }

        /// <summary>The enveloped XML-DSig signature over the element Id="Request".</summary>
        [XmlAnyElement("Signature", Namespace = Common.DsigNamespace)]
        [JsonIgnore]
        public XmlElement Signature { get; set; }

        [XmlAttribute]
        public string Id { get; set; } = "Request";

        [XmlAttribute]
        public int Version { get; set; } = 1;
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class RegisterInvoiceRequestHeaderType
    {
        [XmlAttribute]
        public string UUID { get; set; }

        [XmlAttribute]
        public DateTime SendDateTime { get; set; }

        /// <summary>
        /// Written only when SubseqDelivTypeSpecified is true; otherwise the enum's default,
        /// NOINTERNET, would go out on every request.
        /// </summary>
        [XmlAttribute]
        public SubseqDelivTypeSType SubseqDelivType { get; set; }

        [XmlIgnore]
        public bool SubseqDelivTypeSpecified { get; set; }
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class InvoiceType
    {
        /// <summary>
        /// Null on a non-corrective invoice, in which case the element is omitted. CheckCorrection
        /// reads IICRef from it in a stored request to find the invoice being corrected.
        /// </summary>
        public CorrectiveInvType CorrectiveInv { get; set; }

        [XmlArrayItem("SumInvIICRef", IsNullable = false)]
        public SumInvIICRefType[] SumInvIICRefs { get; set; }

        [XmlArrayItem("PayMethod", IsNullable = false)]
        public PayMethodType[] PayMethods { get; set; }

        public SellerType Seller { get; set; }

        public BuyerType Buyer { get; set; }

        [XmlArrayItem("I", IsNullable = false)]
        public InvoiceItemType[] Items { get; set; }

        [XmlArrayItem("SameTax", IsNullable = false)]
        public SameTaxType[] SameTaxes { get; set; }

        [XmlArrayItem("IICRef", IsNullable = false)]
        public IICRefType[] IICRefs { get; set; }

        [XmlAttribute]
        public InvoiceTSType InvType { get; set; }

        /// <summary>
        /// Unless InvTypeSpecified is set, InvType is not written at all, even when a value was
        /// assigned.
        /// </summary>
        [XmlIgnore]
        public bool InvTypeSpecified { get; set; }

        [XmlAttribute]
        public InvoiceSType TypeOfInv { get; set; }

        /// <summary>
        /// bool attributes have no Specified flag here, so IsSimplifiedInv, IsIssuerInVAT and
        /// IsReverseCharge are always sent, as true or false.
        /// </summary>
        [XmlAttribute]
        public bool IsSimplifiedInv { get; set; }

        /// <summary>
        /// xs:dateTime keeps fractional seconds and the offset of the value's kind as given.
        /// Common.forXML trims to whole seconds and makes the value Local so that the offset is
        /// written.
        /// </summary>
        [XmlAttribute]
        public DateTime IssueDateTime { get; set; }

        [XmlAttribute]
        public string InvNum { get; set; }

        [XmlAttribute]
        public int InvOrdNum { get; set; }

        [XmlAttribute]
        public string TCRCode { get; set; }

        [XmlAttribute]
        public bool IsIssuerInVAT { get; set; }

        /// <summary>
        /// TaxFreeAmt, MarkUpAmt, GoodsExAmt and TotVATAmt are sent only when their Specified flag
        /// is set. A zero with the flag set is still written.
        /// </summary>
        [XmlAttribute]
        public decimal TaxFreeAmt { get; set; }

        [XmlIgnore]
        public bool TaxFreeAmtSpecified { get; set; }

        [XmlAttribute]
        public decimal MarkUpAmt { get; set; }

        [XmlIgnore]
        public bool MarkUpAmtSpecified { get; set; }

        [XmlAttribute]
        public decimal GoodsExAmt { get; set; }

        [XmlIgnore]
        public bool GoodsExAmtSpecified { get; set; }

        [XmlAttribute]
        public decimal TotPriceWoVAT { get; set; }

        [XmlAttribute]
        public decimal TotVATAmt { get; set; }

        [XmlIgnore]
        public bool TotVATAmtSpecified { get; set; }

        [XmlAttribute]
        public decimal TotPrice { get; set; }

        [XmlAttribute]
        public string OperatorCode { get; set; }

        [XmlAttribute]
        public string BusinUnitCode { get; set; }

        [XmlAttribute]
        public string SoftCode { get; set; }

        [XmlAttribute]
        public string IIC { get; set; }

        [XmlAttribute]
        public string IICSignature { get; set; }

        [XmlAttribute]
        public bool IsReverseCharge { get; set; }

        /// <summary>
        /// DataType date writes only the date part, so any time of day on PayDeadline is dropped.
        /// It is sent only with PayDeadlineSpecified.
        /// </summary>
        [XmlAttribute(DataType = "date")]
        public DateTime PayDeadline { get; set; }

        [XmlIgnore]
        public bool PayDeadlineSpecified { get; set; }
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class CorrectiveInvType
    {
        /// <summary>
        /// CheckCorrection matches this value against the IKOF column of stored rows to find the
        /// corrected invoice.
        /// </summary>
        [XmlAttribute]
        public string IICRef { get; set; }

        [XmlAttribute]
        public DateTime IssueDateTime { get; set; }

        [XmlAttribute]
        public CorrectiveInvTypeSType Type { get; set; }
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class SumInvIICRefType
    {
        [XmlAttribute]
        public string IIC { get; set; }

        [XmlAttribute]
        public DateTime IssueDateTime { get; set; }
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class IICRefType
    {
        [XmlAttribute]
        public string IIC { get; set; }

        [XmlAttribute]
        public DateTime IssueDateTime { get; set; }

        [XmlAttribute]
        public decimal Amount { get; set; }
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class PayMethodType
    {
        /// <summary>
        /// GroupPayments groups on this Type and sums Amt. AdvIIC and the other members are taken
        /// from the first entry of each group.
        /// </summary>
        [XmlAttribute]
        public PaymentMethodTypeSType Type { get; set; }

        [XmlAttribute]
        public decimal Amt { get; set; }

        [XmlAttribute]
        public string AdvIIC { get; set; }
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class SellerType
    {
        /// <summary>
        /// The seller's IDType has no Specified flag and is always written; when left unset it goes
        /// out as TIN, the enum's first member.
        /// </summary>
        [XmlAttribute]
        public IDTypeSType IDType { get; set; }

        [XmlAttribute]
        public string IDNum { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Address { get; set; }

        [XmlAttribute]
        public string Town { get; set; }
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class BuyerType
    {
        [XmlAttribute]
        public IDTypeSType IDType { get; set; }

        /// <summary>
        /// The buyer's IDType goes out only with IDTypeSpecified; its string attributes are simply
        /// omitted when null.
        /// </summary>
        [XmlIgnore]
        public bool IDTypeSpecified { get; set; }

        [XmlAttribute]
        public string IDNum { get; set; }

        [XmlAttribute]
        public string Name { get; set; }

        [XmlAttribute]
        public string Address { get; set; }

        [XmlAttribute]
        public string Town { get; set; }
    }

    /// <summary>One invoice line (element I): name, code, unit, quantity, unit prices, rebate, VAT and amounts.</summary>
    [XmlType(Namespace = Common.Namespace)]
    public partial class InvoiceItemType
    {
        [XmlAttribute]
        public string N { get; set; }

        [XmlAttribute]
        public string C { get; set; }

        [XmlAttribute]
        public string U { get; set; }

        [XmlAttribute]
        public double Q { get; set; }

        [XmlAttribute]
        public decimal UPB { get; set; }

        [XmlAttribute]
        public decimal UPA { get; set; }

        [XmlAttribute]
        public decimal R { get; set; }

        /// <summary>
        /// Of the attributes of I, only R, RR, VR and VA can be left out, through their Specified
        /// flags; all the others are always written.
        /// </summary>
        [XmlIgnore]
        public bool RSpecified { get; set; }

        [XmlAttribute]
        public bool RR { get; set; }

        [XmlIgnore]
        public bool RRSpecified { get; set; }

        [XmlAttribute]
        public decimal PB { get; set; }

        [XmlAttribute]
        public decimal VR { get; set; }

        [XmlIgnore]
        public bool VRSpecified { get; set; }

        [XmlAttribute]
        public decimal VA { get; set; }

        [XmlIgnore]
        public bool VASpecified { get; set; }

        [XmlAttribute]
        public decimal PA { get; set; }
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class SameTaxType
    {
        [XmlAttribute]
        public int NumOfItems { get; set; }

        [XmlAttribute]
        public decimal PriceBefVAT { get; set; }

        [XmlAttribute]
        public decimal VATRate { get; set; }

        /// <summary>
        /// VATRate and VATAmt are written only when their Specified flags are set.
        /// </summary>
        [XmlIgnore]
        public bool VATRateSpecified { get; set; }

        [XmlAttribute]
        public decimal VATAmt { get; set; }

        [XmlIgnore]
        public bool VATAmtSpecified { get; set; }
    }
}
