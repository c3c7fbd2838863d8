/*
 * Request messages for registering a cash deposit or withdrawal and for registering a TCR. Each is
 * a root element in the service's namespace with a header, a payload of attributes and a slot for
 * the signature. Id and Version default to "Request" and 1, the same values RegisterInvoiceRequest
 * uses. The two empty static classes at the end hold no code; only their names are used, through
 * nameof.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace eFiscal.Shared.FiscalService
{
    [XmlType(Namespace = Common.Namespace)]
    public partial class RequestHeaderType
    {
        [XmlAttribute]
        public string UUID { get; set; }

        /// <summary>
        /// Written as xs:dateTime, and a Local-kind value is written with its offset, which is the
        /// kind of value Common.forXML builds.
        /// </summary>
        [XmlAttribute]
        public DateTime SendDateTime { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = Common.Namespace)]
    [XmlRoot(Namespace = Common.Namespace, IsNullable = false)]
    public partial class RegisterCashDepositRequest
    {
        public RequestHeaderType Header { get; set; }

        public CashDepositType CashDeposit { get; set; }

        /// <summary>
        /// Binding only the Signature element of the XML-DSig namespace lets a signature appended
        /// to the message survive a read and a rewrite. JsonIgnore keeps the XmlElement out of
        /// JSON.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = Common.DsigNamespace)]
        [JsonIgnore]
        public XmlElement Signature { get; set; }

        [XmlAttribute]
        public string Id { get; set; } = "Request";

        [XmlAttribute]
        public int Version { get; set; } = 1;
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class CashDepositType
    {
        [XmlAttribute]
        public DateTime ChangeDateTime { get; set; }

        /// <summary>
        /// Written by member name, as INITIAL or WITHDRAW.
        /// </summary>
        [XmlAttribute]
        public CashDepositOperationSType Operation { get; set; }

        /// <summary>
        /// XmlSerializer writes decimal attributes with a point as the decimal separator, whatever
        /// the current culture.
        /// </summary>
        [XmlAttribute]
        public decimal CashAmt { get; set; }

        [XmlAttribute]
        public string IssuerTIN { get; set; }

        [XmlAttribute]
        public string TCRCode { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = Common.Namespace)]
    [XmlRoot(Namespace = Common.Namespace, IsNullable = false)]
    public partial class RegisterTCRRequest
    {
        public RequestHeaderType Header { get; set; }

        public TCRType TCR { get; set; }

        [XmlAnyElement("Signature", Namespace = Common.DsigNamespace)]
        [JsonIgnore]
        public XmlElement Signature { get; set; }

        [XmlAttribute]
        public string Id { get; set; } = "Request";

        [XmlAttribute]
        public int Version { get; set; } = 1;
    }

    [XmlType(Namespace = Common.Namespace)]
    public partial class TCRType
    {
        [XmlAttribute]
        public string BusinUnitCode { get; set; }

        [XmlAttribute]
        public string IssuerTIN { get; set; }

        [XmlAttribute]
        public string MaintainerCode { get; set; }

        [XmlAttribute]
        public string SoftCode { get; set; }

        [XmlAttribute]
        public string TCRIntID { get; set; }
    }

    // REQUEST_TYPE of a stored cash deposit: "RegisterCashDeposit" followed by its operation
    // (INITIAL, WITHDRAW), as the cash-state form names it with nameof.

    /// <summary>Names the stored REQUEST_TYPE of an initial cash deposit.</summary>
    public static class RegisterCashDepositInitial { }

    /// <summary>Names the stored REQUEST_TYPE of a cash withdrawal.</summary>
    public static class RegisterCashDepositWithdraw { }
}
