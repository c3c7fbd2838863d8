using System.Xml.Serialization;

namespace eFiscal.Shared.FiscalService
{
    // The program's own members on the service's types. None of them is part of the message sent
    // to the service. On RegisterInvoiceRequest they are written as attributes of the stored
    // request (the REQUEST column), because readers of a stored request take URL, MICROS_ID and
    // MICROS_NO back from it; Common.ServiceSerializer leaves them out of the message.

    public partial class RegisterInvoiceRequest
    {
        /// <summary>Names of the members below, left out of the message sent to the service.</summary>
        public static readonly string[] LocalMembers =
        {
            nameof(Storno_ref), nameof(MICROS_ID), nameof(MICROS_NO), nameof(RevID), nameof(ZWIN_ID),
            nameof(TableNo), nameof(Group), nameof(Operator), nameof(User), nameof(FIC), nameof(URL),
            nameof(NoSummary), nameof(Total), nameof(Discount),
        };

        /// <summary>Kind of request or its reference (SUMMARY, ORDER, "ORDER S", RABAT, DISCOUNT, STORNO{year}#{no}, MICROS, ...), or an error text starting with "GRESKA!".</summary>
        [XmlAttribute]
        public string Storno_ref { get; set; }

        /// <summary>POS check id (ORG).</summary>
        [XmlAttribute]
        public string MICROS_ID { get; set; }

        /// <summary>POS check number (ORGJED), -1 when there is none.</summary>
        [XmlAttribute]
        public int MICROS_NO { get; set; }

        /// <summary>POS revenue centre (REV).</summary>
        [XmlAttribute]
        public string RevID { get; set; }

        /// <summary>POS check id (ORG) as a number, for the POS that numbers its checks.</summary>
        [XmlAttribute]
        public int ZWIN_ID { get; set; }

        [XmlAttribute]
        public string TableNo { get; set; }

        [XmlAttribute]
        public string Group { get; set; }

        /// <summary>Name of the POS user who closed the check.</summary>
        [XmlAttribute]
        public string Operator { get; set; }

        /// <summary>Name of the user printed on the receipt.</summary>
        [XmlAttribute]
        public string User { get; set; }

        /// <summary>The FIC the service answered.</summary>
        [XmlAttribute]
        public string FIC { get; set; }

        /// <summary>The invoice's verification address (QR code content).</summary>
        [XmlAttribute]
        public string URL { get; set; }

        /// <summary>The request must not be taken into a summary invoice.</summary>
        [XmlAttribute]
        public bool NoSummary { get; set; }

        /// <summary>Total of the POS check.</summary>
        [XmlAttribute]
        public decimal Total { get; set; }

        /// <summary>Discount on the POS check.</summary>
        [XmlAttribute]
        public decimal Discount { get; set; }
    }

    public partial class InvoiceItemType
    {
        /// <summary>Invoice number (INVNO) of the stored request the line belongs to.</summary>
        [XmlIgnore]
        public int INVNO { get; set; }

        /// <summary>The line is a rebate storno.</summary>
        [XmlIgnore]
        public bool RABAT { get; set; }

        [XmlIgnore]
        public bool? CbAutoRb { get; set; }

        /// <summary>The line has already been matched.</summary>
        [XmlIgnore]
        public bool? PROCESSED { get; set; }
    }

    public partial class PayMethodType
    {
        /// <summary>Label of the payment kind in the reports.</summary>
        [XmlIgnore]
        public string PayMethod { get; set; }
    }
}
