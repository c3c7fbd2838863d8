/*
 * Answers the service returns for invoice, TCR and cash-deposit registration, read back with
 * XmlSerializer. Each carries its own header, one payload element (FIC, TCRCode or FCDC) and the
 * service's signature. Id and Version have no defaults here, because these types are only read.
 */
using System;
using System.Xml;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace eFiscal.Shared.FiscalService
{
    [XmlType(Namespace = Common.Namespace)]
    public partial class ResponseHeaderType
    {
        [XmlAttribute]
        public string UUID { get; set; }

        [XmlAttribute]
        public string RequestUUID { get; set; }

        [XmlAttribute]
        public DateTime SendDateTime { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = Common.Namespace)]
    [XmlRoot(Namespace = Common.Namespace, IsNullable = false)]
    public partial class RegisterInvoiceResponse
    {
        public ResponseHeaderType Header { get; set; }

        /// <summary>
        /// Read as element text, not as an attribute, and null when the answer has no FIC element.
        /// A non-null FIC on a stored row is what the storno and correction queries treat as
        /// fiscalized.
        /// </summary>
        public string FIC { get; set; }

        [XmlAnyElement("Signature", Namespace = Common.DsigNamespace)]
        [JsonIgnore]
        public XmlElement Signature { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public int Version { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = Common.Namespace)]
    [XmlRoot(Namespace = Common.Namespace, IsNullable = false)]
    public partial class RegisterTCRResponse
    {
        public ResponseHeaderType Header { get; set; }

        public string TCRCode { get; set; }

        /// <summary>
        /// Captured the same way as the request signatures, so the answer's signature stays
        /// available after deserialization.
        /// </summary>
        [XmlAnyElement("Signature", Namespace = Common.DsigNamespace)]
        [JsonIgnore]
        public XmlElement Signature { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public int Version { get; set; }
    }

    [XmlType(AnonymousType = true, Namespace = Common.Namespace)]
    [XmlRoot(Namespace = Common.Namespace, IsNullable = false)]
    public partial class RegisterCashDepositResponse
    {
        public ResponseHeaderType Header { get; set; }

        public string FCDC { get; set; }

        [XmlAnyElement("Signature", Namespace = Common.DsigNamespace)]
        [JsonIgnore]
        public XmlElement Signature { get; set; }

        [XmlAttribute]
        public string Id { get; set; }

        [XmlAttribute]
        public int Version { get; set; }
    }
}
