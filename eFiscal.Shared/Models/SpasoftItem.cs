using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using eFiscal.Shared.FiscalService;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// One line of a bill that the PMS exports as a CSV file into the watched folder (App.fileFolder).
    /// The file's first line names the columns (',' or ';' between them): INV_ID, INV_NO, INV_DATE,
    /// ITEM_TYPE ("P" a product), ITEM_CODE, ITEM_NAME, UNIT, QUANTITY, PRICE (unit price with VAT),
    /// VAT_RATE, PAYMENT_TYPE (the tax service's payment type: BANKNOTE, CARD, ORDER, ...) and
    /// PAYMENT_AMOUNT (the part of the line paid so); every further line is one line of the bill.
    /// Numbers and dates are written in the invariant culture.
    /// </summary>
    public class SpasoftItem
    {
        public int INV_ID { get; set; }
        public int INV_NO { get; set; }
        public DateTime INV_DATE { get; set; }
        public string ITEM_TYPE { get; set; }
        public string ITEM_CODE { get; set; }
        public string ITEM_NAME { get; set; }
        public string UNIT { get; set; }
        public double QUANTITY { get; set; }
        public decimal PRICE { get; set; }
        public decimal VAT_RATE { get; set; }
        public string PAYMENT_TYPE { get; set; }
        public decimal PAYMENT_AMOUNT { get; set; }

        public static List<SpasoftItem> readFile(string path)
        {
            var lines = File.ReadAllLines(path).Where(a => a.Trim() != "").ToList();
            var separator = lines[0].Contains(';') ? ';' : ',';
            var columns = lines[0].Split(separator).Select(a => a.Trim().ToUpperInvariant()).ToList();
            return lines.Skip(1).Select(line =>
            {
                var cells = line.Split(separator);
                Func<string, string> cell = name => { int i = columns.IndexOf(name); return i >= 0 && i < cells.Length ? cells[i].Trim() : ""; };
                return new SpasoftItem
                {
                    INV_ID = int.Parse(cell("INV_ID"), App.ci),
                    INV_NO = int.Parse(cell("INV_NO"), App.ci),
                    INV_DATE = DateTime.Parse(cell("INV_DATE"), App.ci),
                    ITEM_TYPE = cell("ITEM_TYPE"),
                    ITEM_CODE = cell("ITEM_CODE"),
                    ITEM_NAME = cell("ITEM_NAME"),
                    UNIT = cell("UNIT"),
                    QUANTITY = double.Parse(cell("QUANTITY"), App.ci),
                    PRICE = decimal.Parse(cell("PRICE"), App.ci),
                    VAT_RATE = decimal.Parse(cell("VAT_RATE"), App.ci),
                    PAYMENT_TYPE = cell("PAYMENT_TYPE").ToUpperInvariant(),
                    PAYMENT_AMOUNT = cell("PAYMENT_AMOUNT") == "" ? 0 : decimal.Parse(cell("PAYMENT_AMOUNT"), App.ci),
                };
            }).ToList();
        }

        /// <summary>
        /// The bill of the file's lines as an invoice of this ENU (numbered when it is stored), issued at INV_DATE, the
        /// payments summed per type; MICROS_ID / MICROS_NO are INV_ID / INV_NO, as its request row stores them
        /// (ORG / ORGJED). A bill already fiscalized on this ENU that year comes back with Storno_ref
        /// "Greska! Racun je vec fiskalizovan!". <paramref name="subsequent"/>: the bill is sent after it was
        /// issued (from the list of unfiscalized bills), so as a subsequent delivery.
        /// </summary>
        public static RegisterInvoiceRequest CreateRegisterInvoiceRequest(List<SpasoftItem> items, FiscalContext db, bool subsequent)
        {
            var first = items.First();
            var items2 = items.Select(a => new InvoiceItemType { C = a.ITEM_CODE, N = a.ITEM_NAME, U = a.UNIT, Q = a.QUANTITY, UPA = a.PRICE, VR = a.VAT_RATE }).ToList();
            foreach (var item in items2)
                Fiscal.MutualMethods.CalculateItemValues(1, item);
            var pays = items.GroupBy(a => a.PAYMENT_TYPE).Select(g => new PayMethodType
            {
                Type = (PaymentMethodTypeSType)Enum.Parse(typeof(PaymentMethodTypeSType), g.Key.Replace("-", ""), true),
                Amt = g.Sum(a => a.PAYMENT_AMOUNT)
            }).ToArray();
            var request = Micros.CreateEmptyInvoice(items2, null, false, pays);
            request.MICROS_ID = first.INV_ID.ToString();
            request.MICROS_NO = first.INV_NO;
            request.Invoice.IssueDateTime = Common.forXML(first.INV_DATE);
            request.Invoice.TypeOfInv = pays.All(a => Opera.CashPayments.Contains(a.Type)) ? InvoiceSType.CASH : InvoiceSType.NONCASH;
            if (subsequent)
            {
                request.Header.SubseqDelivType = (DateTime.Now - first.INV_DATE).TotalDays > 2 ? SubseqDelivTypeSType.BUSINESSNEEDS : SubseqDelivTypeSType.NOINTERNET;
                request.Header.SubseqDelivTypeSpecified = true;
            }

            string org = request.MICROS_ID, enu = App.code;
            int no = first.INV_NO, year = first.INV_DATE.Year;
            if (db.fiscRequests.Any(a => a.ORG == org && a.ORGJED == no && a.DATUM_RACUNA.Year == year && a.ENUCODE == enu && a.FIC != null))
                request.Storno_ref = "Greska! Racun je vec fiskalizovan!";
            return request;
        }
    }
}
