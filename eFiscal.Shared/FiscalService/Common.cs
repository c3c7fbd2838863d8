using System;
using System.Xml.Serialization;

namespace eFiscal.Shared.FiscalService
{
    public static class Common
    {
        /// <summary>XML namespace of the service's schema.</summary>
        public const string Namespace = "https://efi.tax.gov.me/fs/schema";

        /// <summary>XML namespace of the enveloped signature (XML-DSig).</summary>
        public const string DsigNamespace = "http://www.w3.org/2000/09/xmldsig#";

        /// <summary>
        /// A date and time as the service takes it: whole seconds, local time, so that it is written
        /// with its offset (2024-05-01T10:15:30+02:00).
        /// </summary>
        public static DateTime forXML(DateTime value)
        {
            var local = value.Kind == DateTimeKind.Utc ? value.ToLocalTime() : value;
            return new DateTime(local.Year, local.Month, local.Day, local.Hour, local.Minute, local.Second, DateTimeKind.Local);
        }

        /// <summary>
        /// Rounds a number written in the current culture to the given format ("0.00": two decimals,
        /// halves away from zero) and returns it as a decimal.
        /// </summary>
        public static decimal RoundDecimal(string value, string format)
        {
            return decimal.Parse(decimal.Parse(value).ToString(format));
        }

        static XmlSerializer serviceSerializer;

        /// <summary>
        /// Serializer of <see cref="RegisterInvoiceRequest"/> for the message sent to the service:
        /// it leaves out the program's own members (<see cref="RegisterInvoiceRequest.LocalMembers"/>),
        /// which a plain XmlSerializer writes into the stored request.
        /// </summary>
        public static XmlSerializer ServiceSerializer
        {
            get
            {
                if (serviceSerializer == null)
                {
                    var overrides = new XmlAttributeOverrides();
                    foreach (var name in RegisterInvoiceRequest.LocalMembers)
                        overrides.Add(typeof(RegisterInvoiceRequest), name, new XmlAttributes { XmlIgnore = true });
                    serviceSerializer = new XmlSerializer(typeof(RegisterInvoiceRequest), overrides);
                }
                return serviceSerializer;
            }
        }
    }
}
