using System.Collections.Generic;
using System.Linq;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// The tax lines, payments and item lines of a set of stored requests, read from their request XML,
    /// for the VAT and payment type report.
    /// </summary>
    public class ReportsModel
    {
        public List<SameTaxType> sameTaxes = new List<SameTaxType>();
        public List<PayMethodType> payMethods = new List<PayMethodType>();
        public List<ItemType> items = new List<ItemType>();

        /// <summary>
        /// Reads every request of <paramref name="requests"/> (mode 0, the one the form uses: each
        /// request once, as stored). Summary invoices add their payments only, as the invoices they
        /// sum up carry the taxes and items. A request whose XML does not read is left out.
        /// </summary>
        public static ReportsModel Generate(List<FiscalRequest> requests, int mode)
        {
            var model = new ReportsModel();
            foreach (var request in requests.Where(a => a.REQUEST != null))
            {
                RegisterInvoiceRequest invoice;
                try
                {
                    invoice = MutualMethods.DeserializeRequest(request);
                }
                catch (System.InvalidOperationException)
                {
                    continue;
                }
                if (invoice.Invoice == null)
                {
                    continue;
                }
                if (invoice.Invoice.PayMethods != null)
                {
                    model.payMethods.AddRange(invoice.Invoice.PayMethods);
                }
                if (request.INVTYPE == "SUMMARY")
                {
                    continue;
                }
                if (invoice.Invoice.SameTaxes != null)
                {
                    model.sameTaxes.AddRange(invoice.Invoice.SameTaxes);
                }
                if (invoice.Invoice.Items != null)
                {
                    model.items.AddRange(invoice.Invoice.Items.Select(a => new ItemType { INVNO = request.INVNO, Item = a }));
                }
            }
            return model;
        }
    }

    /// <summary>An item line of a stored request, with the request's invoice number.</summary>
    public class ItemType
    {
        public int? INVNO { get; set; }
        public InvoiceItemType Item { get; set; }
    }
}
