using System;
using System.Collections.Generic;
using System.Linq;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models.Misc;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// The Micros POS integration: the orders of a check are fiscalized one by one as invoices
    /// ("M" requests) and later reconciled against the check.
    /// </summary>
    public static class Micros
    {
        /// <summary>Money of an item line (UPB, UPA, PB, PA, VA): rounded to 4 decimals.</summary>
        public static decimal ParseDecimal(string value)
        {
            return Math.Round(decimal.Parse(value, App.ci), 4, MidpointRounding.AwayFromZero);
        }

        /// <summary>Totals of an invoice (and quantities worked with them): rounded to 2 decimals.</summary>
        public static decimal ParseDecimalTotal(string value)
        {
            return Math.Round(decimal.Parse(value, App.ci), 2, MidpointRounding.AwayFromZero);
        }

        /// <summary>A line's values worked out (<see cref="MutualMethods.CalculateItemValues"/>), its money rounded as <see cref="ParseDecimal"/> does.</summary>
        internal static void ItemValues(int mode, InvoiceItemType item)
        {
            MutualMethods.CalculateItemValues(mode, item);
            item.UPB = ParseDecimal(item.UPB.ToString(App.ci));
            item.UPA = ParseDecimal(item.UPA.ToString(App.ci));
            item.PB = ParseDecimal(item.PB.ToString(App.ci));
            item.PA = ParseDecimal(item.PA.ToString(App.ci));
            item.VA = ParseDecimal(item.VA.ToString(App.ci));
        }

        public static string Reverse(string text)
        {
            var chars = text.ToCharArray();
            Array.Reverse(chars);
            return new string(chars);
        }

        /// <summary>The invoice's VAT groups: one per rate, with as VAT the rate's share of its items' rounded total, rounded once, and as base that total less the VAT.</summary>
        public static IEnumerable<SameTaxType> SameTax(RegisterInvoiceRequest request)
        {
            return request.Invoice.Items.GroupBy(a => a.VR).OrderBy(g => g.Key).Select(g =>
            {
                var total = ParseDecimalTotal(g.Sum(a => a.PA).ToString(App.ci));
                var vat = ParseDecimalTotal((total * g.Key / (100 + g.Key)).ToString(App.ci));
                return new SameTaxType
                {
                    NumOfItems = g.Count(),
                    PriceBefVAT = total - vat,
                    VATRate = g.Key,
                    VATRateSpecified = true,
                    VATAmt = vat,
                    VATAmtSpecified = true
                };
            });
        }

        /// <summary>Seller, TCR, business unit, software and operator of this ENU (its settings, loaded into App).</summary>
        public static RegisterInvoiceRequest AssignENUSettings(RegisterInvoiceRequest request)
        {
            var invoice = request.Invoice;
            invoice.Seller = new SellerType { IDType = IDTypeSType.TIN, IDNum = App.PIB, Name = App.company, Address = App.companyAddress, Town = App.town };
            invoice.BusinUnitCode = App.BUC;
            invoice.TCRCode = App.code;
            invoice.SoftCode = App.settings.FirstOrDefault(a => a.KEY == "SoftCode" && a.ENU == App.id)?.VALUE;
            invoice.IsIssuerInVAT = App.inVAT;
            if (string.IsNullOrEmpty(invoice.OperatorCode))
                invoice.OperatorCode = App.defaultOperator;
            return request;
        }

        /// <summary>
        /// A new invoice of the given items, with the check data, seller, payment kind and codes of
        /// <paramref name="receipt"/> (none when it is null), its totals and VAT groups worked out.
        /// With <paramref name="discount"/> the items' rebates reduce the base price (RR). The
        /// payment is one of the receipt's first kind over the total unless
        /// <paramref name="payMethods"/> are given. Storno_ref is left empty.
        /// </summary>
        public static RegisterInvoiceRequest CreateEmptyInvoice(List<InvoiceItemType> items, RegisterInvoiceRequest receipt, bool discount = false, PayMethodType[] payMethods = null)
        {
            var now = Common.forXML(DateTime.Now);
            var request = new RegisterInvoiceRequest
            {
                Header = new RegisterInvoiceRequestHeaderType { UUID = Guid.NewGuid().ToString(), SendDateTime = now },
                Invoice = new InvoiceType
                {
                    InvType = InvoiceTSType.INVOICE,
                    InvTypeSpecified = true,
                    TypeOfInv = InvoiceSType.CASH,
                    IssueDateTime = now,
                    IsIssuerInVAT = App.inVAT,
                    Items = items.ToArray()
                }
            };
            var payment = PaymentMethodTypeSType.BANKNOTE;
            if (receipt != null)
            {
                request.MICROS_ID = receipt.MICROS_ID;
                request.MICROS_NO = receipt.MICROS_NO;
                request.RevID = receipt.RevID;
                request.ZWIN_ID = receipt.ZWIN_ID;
                request.TableNo = receipt.TableNo;
                request.Group = receipt.Group;
                request.Operator = receipt.Operator;
                request.User = receipt.User;
                var source = receipt.Invoice;
                if (source != null)
                {
                    request.Invoice.TypeOfInv = source.TypeOfInv;
                    request.Invoice.IsIssuerInVAT = source.IsIssuerInVAT;
                    request.Invoice.Seller = source.Seller;
                    request.Invoice.Buyer = source.Buyer;
                    request.Invoice.BusinUnitCode = source.BusinUnitCode;
                    request.Invoice.TCRCode = source.TCRCode;
                    request.Invoice.SoftCode = source.SoftCode;
                    request.Invoice.OperatorCode = source.OperatorCode;
                    if (source.PayMethods != null && source.PayMethods.Length > 0)
                        payment = source.PayMethods[0].Type;
                }
            }
            foreach (var item in request.Invoice.Items)
            {
                item.RR = discount && item.R != 0;
                item.RRSpecified = true;
                item.RSpecified = true;
                item.VRSpecified = true;
                item.VASpecified = true;
            }
            Totals(request);
            request.Invoice.PayMethods = payMethods ?? new[] { new PayMethodType { Type = payment, Amt = request.Invoice.TotPrice } };
            return request;
        }

        static void Totals(RegisterInvoiceRequest request)
        {
            var invoice = request.Invoice;
            invoice.SameTaxes = invoice.IsIssuerInVAT ? SameTax(request).ToArray() : null;
            invoice.TotPrice = ParseDecimalTotal(invoice.Items.Sum(a => a.PA).ToString(App.ci));
            invoice.TotPriceWoVAT = invoice.SameTaxes != null ? invoice.SameTaxes.Sum(a => a.PriceBefVAT) : ParseDecimalTotal(invoice.Items.Sum(a => a.PB).ToString(App.ci));
            invoice.TotVATAmt = invoice.SameTaxes != null ? invoice.SameTaxes.Sum(a => a.VATAmt) : ParseDecimalTotal(invoice.Items.Sum(a => a.VA).ToString(App.ci));
            invoice.TotVATAmtSpecified = invoice.IsIssuerInVAT;
        }

        /// <summary>
        /// Makes a built request ready to store and send: this ENU's codes (a non-empty argument
        /// overrides the setting), a new UUID and send time, the item values worked out from UPA
        /// and Q (from UPB and the rebate with <paramref name="discount"/>), totals and VAT groups,
        /// and a lone payment set to the total. A request that can't be sent comes back with
        /// "GRESKA! ..." in Storno_ref.
        /// </summary>
        public static RegisterInvoiceRequest CreateInvoiceRequest(RegisterInvoiceRequest r, string ind, bool discount = false, string operatorCode = "", string businUnitCode = "", string tcrCode = "", string softCode = "")
        {
            AssignENUSettings(r);
            var invoice = r.Invoice;
            if (!string.IsNullOrEmpty(operatorCode)) invoice.OperatorCode = operatorCode;
            if (!string.IsNullOrEmpty(businUnitCode)) invoice.BusinUnitCode = businUnitCode;
            if (!string.IsNullOrEmpty(tcrCode)) invoice.TCRCode = tcrCode;
            if (!string.IsNullOrEmpty(softCode)) invoice.SoftCode = softCode;
            if (r.Header == null)
                r.Header = new RegisterInvoiceRequestHeaderType();
            r.Header.UUID = Guid.NewGuid().ToString();
            r.Header.SendDateTime = Common.forXML(DateTime.Now);
            if (invoice.IssueDateTime == default(DateTime))
                invoice.IssueDateTime = r.Header.SendDateTime;
            if (invoice.Items == null || invoice.Items.Length == 0)
            {
                r.Storno_ref = "GRESKA! Racun nema stavki.";
                return r;
            }
            foreach (var item in invoice.Items)
            {
                ItemValues(discount ? 4 : 1, item);
                item.RR = discount && item.R != 0;
                item.RRSpecified = true;
                item.RSpecified = true;
                item.VRSpecified = true;
                item.VASpecified = true;
            }
            Totals(r);
            if (invoice.PayMethods == null || invoice.PayMethods.Length == 0)
            {
                r.Storno_ref = "GRESKA! Racun nema nacin placanja.";
                return r;
            }
            if (invoice.PayMethods.Length == 1)
                invoice.PayMethods[0].Amt = invoice.TotPrice;
            else if (invoice.PayMethods.Sum(a => a.Amt) != invoice.TotPrice)
                r.Storno_ref = "GRESKA! Iznos placanja ne odgovara iznosu racuna.";
            return r;
        }

        /// <summary>
        /// Stores the request and registers it with the tax service. Returns "" on success, or the
        /// error. A non-empty <paramref name="prevResponse"/> (the failure of the step before)
        /// comes back as it is and nothing is sent. A corrective that would take more off its
        /// invoice than is left on it is not sent.
        /// </summary>
        public static string Fiskalizuj(RegisterInvoiceRequest req, string ind, string prevResponse = "")
        {
            if (!string.IsNullOrEmpty(prevResponse) && prevResponse != "OK")
                return prevResponse;
            var corrected = req.Invoice.CorrectiveInv?.IICRef;
            if (corrected != null)
            {
                using (var db = new FiscalContext(false))
                {
                    var left = db.fiscRequests.Where(a => a.IKOF == corrected || (a.CORRECTIVE_REF == corrected && a.IKOF != null)).Sum(a => a.AMOUNT) ?? 0;
                    if (left + req.Invoice.TotPrice < 0)
                        return "Order nije u potpunosti storniran. Molimo provjerite ordere.";
                }
            }
            var row = FiscalMethods.CreateDbRequest(req, ind);
            if (row == null)
                return "Iznos racuna ne odgovara stavkama. Molimo provjerite stavke.";
            if (row.STORNO_REF != null && row.STORNO_REF.StartsWith("Greska!"))
                return row.STORNO_REF.Substring(8);
            using (var db = new FiscalContext(false))
            {
                var stored = db.fiscRequests.Find(row.ID);
                stored.RABAT = req.Storno_ref == "RABAT";
                // a corrective of an order is one of the check's orders too
                if (corrected != null && db.fiscRequests.Any(a => a.IKOF == corrected && a.ORDERS == true))
                    stored.ORDERS = true;
                if (req.NoSummary)
                    stored.SUMMARY_REF = "NONE";
                db.SaveChanges();
            }
            var response = FiscalMethods.RegisterInvoiceFiscalize(req, row.ID, ind, false);
            return response.Success ? "" : response.Error;
        }

        /// <summary>The item lines of the stored requests, in order, each with the request's invoice number and rebate mark.</summary>
        public static List<InvoiceItemType> GetCheckFromOrders(this List<FiscalRequest> orders)
        {
            var items = new List<InvoiceItemType>();
            foreach (var order in orders)
            {
                var request = MutualMethods.DeserializeRequest(order);
                foreach (var item in request.Invoice.Items ?? new InvoiceItemType[0])
                {
                    item.INVNO = order.INVNO ?? 0;
                    item.RABAT = order.RABAT;
                    items.Add(item);
                }
            }
            return items;
        }

        /// <summary>
        /// The item lines of one stored request in two segments: those fiscalized on its invoice
        /// (INVNO = the request's invoice number) and the voided ones (100 % rebate, INVNO null).
        /// </summary>
        public static IEnumerable<IEnumerable<buff>> Desegment(FiscalRequest order)
        {
            var lines = MutualMethods.DeserializeRequest(order).Invoice.Items ?? new InvoiceItemType[0];
            Func<InvoiceItemType, int?, buff> line = (i, invNo) => new buff { INVNO = invNo, C = i.C, N = i.N, R = i.R, VR = i.VR, UPA = i.UPA, UPB = i.UPB, PA = i.PA, Q = i.Q, RABAT = order.RABAT };
            return new[]
            {
                lines.Where(i => i.R != 100).Select(i => line(i, order.INVNO)).ToList(),
                lines.Where(i => i.R == 100).Select(i => line(i, null)).ToList()
            };
        }

        /// <summary>
        /// The tax columns of a request row from its invoice: VAT and base per rate (A 21%, B 7%, C 0%,
        /// D 15%); the total as exempt when the buyer has a tax number or the issuer is outside VAT,
        /// and as non-VAT in the latter case.
        /// </summary>
        internal static void Taxes(FiscalRequest r, InvoiceType invoice)
        {
            var taxes = invoice.SameTaxes ?? new SameTaxType[0];
            decimal Tax(decimal rate) => taxes.Where(a => a.VATRate == rate).Sum(a => a.VATAmt);
            decimal Base(decimal rate) => taxes.Where(a => a.VATRate == rate).Sum(a => a.PriceBefVAT);
            r.TAX_A = Tax(21); r.TAX_A_BASE = Base(21);
            r.TAX_B = Tax(7); r.TAX_B_BASE = Base(7);
            r.TAX_C = Tax(0); r.TAX_C_BASE = Base(0);
            r.TAX_D = Tax(15); r.TAX_D_BASE = Base(15);
            if ((invoice.Buyer != null && invoice.Buyer.IDNum != null) || !invoice.IsIssuerInVAT)
                r.TAX_EXEMPT = invoice.TotPrice;
            if (!invoice.IsIssuerInVAT)
                r.TAX_NONVAT = invoice.TotPrice;
        }

        /// <summary>
        /// Fills the columns worked out from a stored request that these rows lack: the invoice
        /// type (ADVANCE, CORRECTIVE with its reference, SUMMARY, INVOICE), whether it is an order,
        /// a partial correction or a subsequent delivery, the tax amounts per rate and the payments.
        /// A corrective whose invoice is not fiscalized is left for a later run; an invoice that its
        /// correctives take down to zero is marked VOIDED, and the orders a summary lists point to it.
        /// </summary>
        public static void UpdateColumns(IEnumerable<FiscalRequest> requests)
        {
            var ids = requests.Select(a => a.ID).ToList();
            using (var db = new FiscalContext(false))
            {
                foreach (var r in db.fiscRequests.Where(a => ids.Contains(a.ID)).ToList())
                {
                    RegisterInvoiceRequest request;
                    try
                    {
                        request = MutualMethods.DeserializeRequest(r);
                    }
                    catch (Exception)
                    {
                        continue;
                    }
                    var invoice = request.Invoice;
                    var pays = invoice.PayMethods ?? new PayMethodType[0];
                    decimal Paid(PaymentMethodTypeSType kind) => pays.Where(a => a.Type == kind).Sum(a => a.Amt);
                    string type = "INVOICE";
                    r.DISCOUNT = false;
                    if (pays.Any(a => a.Type == PaymentMethodTypeSType.ADVANCE))
                        type = "ADVANCE";
                    else if (invoice.CorrectiveInv != null)
                    {
                        type = "CORRECTIVE";
                        var iic = r.CORRECTIVE_REF = invoice.CorrectiveInv.IICRef;
                        var original = db.fiscRequests.FirstOrDefault(a => a.IKOF == iic && a.FIC != null);
                        if (original == null)
                            continue;
                        r.DISCOUNT = original.AMOUNT != Math.Abs(invoice.TotPrice);
                        var id = r.ID;
                        var corrected = (db.fiscRequests.Where(a => a.CORRECTIVE_REF == iic && a.FIC != null && a.ID != id).Sum(a => a.AMOUNT) ?? 0) + (r.FIC != null ? r.AMOUNT ?? 0 : 0);
                        if (corrected == -original.AMOUNT)
                            original.VOIDED = true;
                    }
                    else if (invoice.IICRefs != null || invoice.SumInvIICRefs != null)
                    {
                        type = "SUMMARY";
                        foreach (var iic in (invoice.IICRefs ?? new IICRefType[0]).Select(a => a.IIC))
                            foreach (var order in db.fiscRequests.Where(a => a.IKOF == iic && a.FIC != null).ToList())
                                order.SUMMARY_REF = invoice.IIC;
                    }
                    r.INVTYPE = type;
                    if (r.VOIDED != true)
                        r.VOIDED = false;
                    Taxes(r, invoice);
                    r.ORDERS = pays.Any(a => a.Type == PaymentMethodTypeSType.ORDER);
                    r.PAYMENT_CASH = Paid(PaymentMethodTypeSType.BANKNOTE);
                    r.PAYMENT_CC = Paid(PaymentMethodTypeSType.CARD);
                    r.PAYMENT_VIRMAN = Paid(PaymentMethodTypeSType.ACCOUNT);
                    r.PAYMENT_ADVANCE = Paid(PaymentMethodTypeSType.ADVANCE);
                    r.PAYMENT_OTHER = Paid(PaymentMethodTypeSType.ORDER) + Paid(PaymentMethodTypeSType.OTHER);
                    r.SUBSEQUENT = request.Header != null && request.Header.SubseqDelivTypeSpecified;
                    db.SaveChanges();
                }
            }
        }

        /// <summary>
        /// The state and tender of the POS checks (Micros database) copied onto their fiscalized
        /// orders that are not yet in a summary.
        /// </summary>
        public static void UpdateOrders()
        {
            using (var fc = new FiscalContext(false))
            using (var mc = new MicrosContext())
            {
                var orders = fc.fiscRequests.Where(a => a.IND == "M" && a.ORDERS == true && a.IKOF != null && a.SUMMARY_REF == null).ToList();
                var ids = orders.Select(a => a.ORG).Distinct().ToList();
                var checks = mc.Checks.Where(c => ids.Contains(c.chk_id)).ToList();
                foreach (var order in orders)
                {
                    var check = checks.FirstOrDefault(c => c.chk_id == order.ORG && c.chk_num == order.ORGJED && c.rvc == order.REV);
                    if (check == null)
                        continue;
                    order.Status = (Status)check.chk_status;
                    order.PAYTYPE = check.tmed_type;
                }
                fc.SaveChanges();
            }
        }

        /// <summary>
        /// Orders fiscalized on a POS check that was later transferred to another check (Micros
        /// database) are moved onto that check, unless they are already in a summary, so that the
        /// reconciliation of the new check counts them.
        /// </summary>
        public static void CheckIfXferedTestRES()
        {
            using (var fc = new FiscalContext(false))
            using (var mc = new MicrosContext())
            {
                foreach (var check in mc.Checks.Where(c => c.xfer_to_chk_id != null).ToList())
                {
                    var target = mc.Checks.Find(check.xfer_to_chk_id);
                    if (target == null)
                        continue;
                    foreach (var order in fc.fiscRequests.Where(a => a.ORG == check.chk_id && a.ORGJED == check.chk_num && a.REV == check.rvc && a.IKOF != null && a.SUMMARY_REF == null).ToList())
                    {
                        order.ORG = target.chk_id;
                        order.ORGJED = target.chk_num;
                        order.REV = target.rvc;
                        App.Log($"{check.chk_id}-{check.chk_num} -> {target.chk_id}-{target.chk_num}", "Xfer");
                    }
                }
                fc.SaveChanges();
            }
        }
    }
}
