using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;

namespace eFiscal.Shared
{
    // A hotel bill of the PMS (Opera, Fidelio) as the rows of its view `fiskalizacija`: classified,
    // netted and turned into an invoice. Payment rows (PDV "P") carry the payment kind in
    // VRSTA_PLACANJA and the amount in CIJENA_BRUTO; bill lines carry their VAT rate in PDV.
    public static partial class Opera
    {
        /// <summary>
        /// The kind of bill: -1 no bill lines, 0 summary of POS orders posted to the room (every line
        /// posted from the POS, MANUELNO "N"), 1 PMS lines beside POS lines (the PMS lines go as an
        /// order, then the summary), 2 plain bill, 4 storno (payment reference "X#no"), 5 partial
        /// correction ("KO#no"), 6 final bill after an advance ("AVANS#no", or an advance payment
        /// whose reference is the advance invoice's IIC).
        /// </summary>
        public static int ReceiptType(List<Fiskalizacija> rows)
        {
            var lines = rows.Where(a => a.PDV != "P").ToList();
            if (lines.Count == 0)
                return -1;
            var references = rows.Where(a => a.PDV == "P" && a.STORNO != null).Select(a => a.STORNO.Replace(" ", "").ToUpper()).ToList();
            if (references.Any(a => a.StartsWith("X#")))
                return 4;
            if (references.Any(a => a.Contains("KO#")))
                return 5;
            if (rows.Any(a => a.STORNO != null && a.STORNO.ToUpper().Contains("AVANS#")) || rows.Any(a => a.PDV == "P" && AdvanceIIC(a) != null))
                return 6;
            if (lines.All(a => a.MANUELNO == "N"))
                return 0;
            if (lines.Any(a => a.MANUELNO == "N"))
                return 1;
            return 2;
        }

        /// <summary>
        /// Lines of one service code and VAT rate merged into one: amounts summed, quantities netted
        /// by the sign of each amount. Lines of different unit prices become one line of quantity 1.
        /// </summary>
        public static List<Fiskalizacija> GroupFiskalizacijaRows(List<Fiskalizacija> rows)
        {
            return rows.GroupBy(a => new { a.SIFRA_USLUGE, a.PDV }).Select(g =>
            {
                var row = MutualMethods.DeepCopy(g.First());
                row.BRUTO = g.Sum(a => a.BRUTO ?? 0);
                row.NETO = g.Sum(a => a.NETO ?? 0);
                if (g.Select(a => Math.Abs(a.CIJENA_BRUTO ?? 0)).Distinct().Count() == 1)
                {
                    row.KOLICINA = g.Sum(a => Math.Sign(a.BRUTO ?? 0) * Math.Abs(a.KOLICINA ?? 1));
                    row.CIJENA_BRUTO = row.KOLICINA == 0 ? 0 : Math.Abs(g.First().CIJENA_BRUTO ?? 0);
                }
                else
                {
                    row.KOLICINA = 1;
                    row.CIJENA_BRUTO = row.BRUTO;
                }
                return row;
            }).ToList();
        }

        /// <summary>
        /// Discount lines (negative lines left on a bill whose lines add up to more than 0) spread
        /// over the positive lines of the same VAT rate, in proportion to their amounts. Null, after
        /// telling the user, when a discount is larger than those lines.
        /// </summary>
        public static List<Fiskalizacija> PopustiProMaxUltra(List<Fiskalizacija> rows, int mode = 0)
        {
            var lines = rows.Where(a => a.PDV != "P").ToList();
            if (lines.Sum(a => a.BRUTO ?? 0) <= 0)
                return rows;
            var result = new List<Fiskalizacija>(rows);
            foreach (var discount in lines.Where(a => a.BRUTO < 0))
            {
                var targets = result.Where(a => a.PDV == discount.PDV && a.BRUTO > 0).ToList();
                var total = targets.Sum(a => a.BRUTO.Value);
                var amount = -discount.BRUTO.Value;
                if (total < amount)
                {
                    MessageBox.Show($"Popust {discount.OPIS_USLUGE} ({amount.ToString(App.ci)}) je veći od stavki sa porezom {discount.PDV}.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
                var left = amount;
                for (int i = 0; i < targets.Count; i++)
                {
                    var target = MutualMethods.DeepCopy(targets[i]);
                    result[result.IndexOf(targets[i])] = target;
                    var share = i == targets.Count - 1 ? left : Math.Round(amount * target.BRUTO.Value / total, 2, MidpointRounding.AwayFromZero);
                    left -= share;
                    var bruto = target.BRUTO.Value - share;
                    target.NETO = target.NETO == null ? (decimal?)null : Math.Round(target.NETO.Value * bruto / target.BRUTO.Value, 2, MidpointRounding.AwayFromZero);
                    target.BRUTO = bruto;
                    var quantity = target.KOLICINA ?? 1;
                    var price = quantity == 0 ? 0 : Math.Round(bruto / quantity, 2, MidpointRounding.AwayFromZero);
                    if (price * quantity != bruto)
                    {
                        quantity = 1;
                        price = bruto;
                    }
                    target.KOLICINA = quantity;
                    target.CIJENA_BRUTO = price;
                }
                result.Remove(discount);
            }
            return result;
        }

        /// <summary>
        /// The invoice of a bill's rows. Types: 0 and 3 summary, 1 order (its payment is one ORDER
        /// over the total), 2 and 6 bill, 4 storno, 5 partial correction, 40 and 50 storno and
        /// correction of a tax-exempt bill (TAXEX: lines at their net price, no VAT). Storno and
        /// correction amounts are negative. With <paramref name="groupPayments"/> payments of one
        /// kind are merged. <paramref name="fr"/>, when given, is the stored request the invoice
        /// takes its issue time from. The invoice has no number yet: it takes this ENU's next one
        /// when it is stored (FiscalMethods.CreateDbRequest). Null, after telling the user, when the
        /// bill has no lines or its payments don't add up to its total.
        /// </summary>
        public static RegisterInvoiceRequest CreateNewOperaReceipt(List<Fiskalizacija> rows, int type, int billNo, FiscalRequest fr, string stornoRef, bool groupPayments)
        {
            var negative = type == 4 || type == 5 || type == 40 || type == 50;
            var taxExempt = type == 40 || type == 50;
            var lines = rows.Where(a => a.PDV != "P").ToList();
            if (lines.Count == 0)
            {
                MessageBox.Show($"Račun {billNo} nema stavki.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return null;
            }

            var items = new List<InvoiceItemType>();
            foreach (var line in lines)
            {
                var quantity = line.KOLICINA ?? 1;
                var item = new InvoiceItemType
                {
                    N = line.OPIS_USLUGE,
                    C = line.SIFRA_USLUGE,
                    U = "kom",
                    Q = (double)quantity,
                    VR = taxExempt ? 0 : VatRate(line.PDV),
                    UPA = taxExempt && line.NETO != null && quantity != 0 ? Math.Abs(line.NETO.Value / quantity) : line.CIJENA_BRUTO ?? 0
                };
                Micros.ItemValues(1, item);
                items.Add(item);
            }

            var first = rows.First();
            var request = Micros.CreateEmptyInvoice(items, null);
            request.Invoice.OperatorCode = OperatorCode(first.KOD_OPERATOR);
            Micros.AssignENUSettings(request);
            request.MICROS_ID = first.ZWIN_ID.HasValue ? first.ZWIN_ID.Value.ToString(App.ci) : "1";
            request.MICROS_NO = billNo;
            request.ZWIN_ID = first.ZWIN_ID ?? 0;
            request.Storno_ref = stornoRef;
            if (fr != null)
                request.Invoice.IssueDateTime = Common.forXML(fr.DATUM_RACUNA);

            var buyer = rows.FirstOrDefault(a => !string.IsNullOrWhiteSpace(a.PIB));
            if (buyer != null)
            {
                request.Invoice.Buyer = new BuyerType
                {
                    IDType = buyer.PIB.Trim().Length == 13 ? IDTypeSType.ID : IDTypeSType.TIN,
                    IDTypeSpecified = true,
                    IDNum = buyer.PIB.Trim(),
                    Name = buyer.KUPAC,
                    Address = buyer.ADRESA,
                    Town = buyer.GRAD
                };
            }

            List<PayMethodType> payments;
            if (type == 1)
            {
                payments = new List<PayMethodType> { new PayMethodType { Type = PaymentMethodTypeSType.ORDER, Amt = request.Invoice.TotPrice } };
            }
            else
            {
                payments = rows.Where(a => a.PDV == "P").Select(a =>
                {
                    var amount = a.CIJENA_BRUTO ?? a.BRUTO ?? 0;
                    return new PayMethodType { Type = PaymentType(a), Amt = negative ? -Math.Abs(amount) : amount };
                }).ToList();
                if (groupPayments)
                {
                    payments = MutualMethods.GroupPayments(payments);
                }
                if (payments.Sum(a => a.Amt) != request.Invoice.TotPrice)
                {
                    MessageBox.Show($"Iznos plaćanja ({payments.Sum(a => a.Amt).ToString(App.ci)}) računa {billNo} nije jednak iznosu računa ({request.Invoice.TotPrice.ToString(App.ci)}).", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return null;
                }
            }
            request.Invoice.PayMethods = payments.ToArray();
            request.Invoice.TypeOfInv = payments.Any(a => CashPayments.Contains(a.Type)) ? InvoiceSType.CASH : InvoiceSType.NONCASH;
            return request;
        }

        /// <summary>
        /// The IIC references of the POS orders posted to this bill (<paramref name="rac"/>, its
        /// "N" rows): for each row a fiscalized order not yet in a summary, of the row's amount,
        /// issued in the 30 days up to the bill's date; each order is taken once. Null when a row has
        /// no such order.
        /// </summary>
        public static List<IICRefType> CheckMicrosFiscalizedProMax(List<Fiskalizacija> rac, DateTime date, decimal totPrice, List<Fiskalizacija> starting)
        {
            var from = date.Date.AddDays(-30);
            var to = date.Date.AddDays(1);
            using (var db = new FiscalContext(false))
            {
                var orders = db.fiscRequests.Where(a => a.ORDERS == true && a.FIC != null && a.IKOF != null && (a.SUMMARY_REF == null || a.SUMMARY_REF == "")
                    && a.DATUM_RACUNA >= from && a.DATUM_RACUNA < to).OrderBy(a => a.DATUM_RACUNA).ToList();
                var refs = new List<IICRefType>();
                foreach (var row in rac)
                {
                    var order = orders.FirstOrDefault(a => a.AMOUNT == row.BRUTO && !refs.Any(r => r.IIC == a.IKOF));
                    if (order == null)
                        return null;
                    refs.Add(new IICRefType { IIC = order.IKOF, IssueDateTime = Common.forXML(order.DATUM_RACUNA), Amount = order.AMOUNT ?? 0 });
                }
                return refs;
            }
        }

        /// <summary>
        /// The IIC of the order this bill's PMS lines were fiscalized as (in the year of
        /// <paramref name="paymentRow"/>), or "ERROR" when there is no fiscalized one.
        /// </summary>
        public static string CheckOperaFiscalized(Fiskalizacija paymentRow, int billNo)
        {
            var hotelCode = App.hotelCode;
            var year = (paymentRow?.DATUM ?? DateTime.Now).Year;
            using (var db = new FiscalContext(false))
            {
                var order = db.fiscRequests.Where(a => (a.IND == "O" || a.IND == "F") && a.ORGJED == billNo && a.FIC != null && a.STORNO_REF != null && a.STORNO_REF.Contains("ORDER")
                    && a.DATUM_RACUNA.Year == year && (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null)).OrderByDescending(a => a.DATUM).FirstOrDefault();
                return order == null ? "ERROR" : order.IKOF;
            }
        }

        /// <summary>
        /// The tax service's error in words for the user (the service's own text after it), with the
        /// bill's number when the invoice is given.
        /// </summary>
        public static string TranslateError(string error, RegisterInvoiceRequest request)
        {
            if (string.IsNullOrEmpty(error))
                return error;
            var known = new Dictionary<string, string>
            {
                { "TCR unknown", "ENU nije registrovan kod Poreske uprave." },
                { "IIC signature invalid", "Potpis IKOF-a nije ispravan. Provjerite sertifikat." },
                { "IIC invalid", "IKOF računa nije ispravan." },
                { "Signature invalid", "Potpis zahtjeva nije ispravan. Provjerite sertifikat." },
                { "Required element missing", "Zahtjevu nedostaje obavezan podatak." },
                { "Operator code is not valid", "Kod operatera nije ispravan." },
                { "Offline Mode", "Nema veze sa Poreskom upravom. Račun je sačuvan i biće poslat naknadno." },
            };
            var text = known.Where(a => error.IndexOf(a.Key, StringComparison.OrdinalIgnoreCase) >= 0).Select(a => a.Value + Environment.NewLine + error).FirstOrDefault() ?? error;
            if (request != null && request.MICROS_NO > 0)
                text = $"Račun {request.MICROS_NO}: {text}";
            return text;
        }

        /// <summary>The payment kinds that make an invoice a cash one.</summary>
        internal static readonly PaymentMethodTypeSType[] CashPayments =
        {
            PaymentMethodTypeSType.BANKNOTE, PaymentMethodTypeSType.CARD, PaymentMethodTypeSType.ORDER, PaymentMethodTypeSType.OTHERCASH
        };

        /// <summary>Payment kind of a payment row: G cash, K or C card, V transfer, A advance (also a payment whose reference is an advance IIC), O order.</summary>
        static PaymentMethodTypeSType PaymentType(Fiskalizacija row)
        {
            if (AdvanceIIC(row) != null)
                return PaymentMethodTypeSType.ADVANCE;
            switch ((row.VRSTA_PLACANJA ?? "").Trim().ToUpper())
            {
                case "G": return PaymentMethodTypeSType.BANKNOTE;
                case "K":
                case "C": return PaymentMethodTypeSType.CARD;
                case "V": return PaymentMethodTypeSType.ACCOUNT;
                case "A": return PaymentMethodTypeSType.ADVANCE;
                case "O": return PaymentMethodTypeSType.ORDER;
                default: return PaymentMethodTypeSType.OTHER;
            }
        }

        /// <summary>The advance invoice's IIC a payment row's reference starts with, or null.</summary>
        static string AdvanceIIC(Fiskalizacija row)
        {
            var first = row.STORNO?.Split(' ', '\u0001').FirstOrDefault();
            return first != null && Guid.TryParse(first, out _) ? first : null;
        }

        static decimal VatRate(string pdv)
        {
            return decimal.TryParse(pdv, NumberStyles.Number, CultureInfo.InvariantCulture, out decimal rate) ? rate : 0;
        }

        /// <summary>The fiscal operator code of a PMS user (the Opera operator whose SIFRA_SLUZBENIKA it is), or null.</summary>
        static string OperatorCode(string pmsUser)
        {
            if (string.IsNullOrEmpty(pmsUser))
                return null;
            using (var db = new FiscalContext(false))
            {
                return db.fiscOperators.Where(a => a.VRSTA == "Opera" && a.SIFRA_SLUZBENIKA == pmsUser).Select(a => a.KOD_OPERATORA).FirstOrDefault();
            }
        }
    }
}
