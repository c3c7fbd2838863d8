using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using Newtonsoft.Json;

namespace eFiscal.Shared.Fiscal
{
    // What the Micros order reconciliation shares: line maths, grouping and the storno, resend
    // and summary marks on the stored orders.
    public static partial class MutualMethods
    {
        /// <summary>
        /// Works out a line's values. UPA is the unit price with VAT and the rebate R (percent)
        /// taken off, UPB the unit price before both.
        /// 1: UPB, PA, VA and PB from UPA and Q. 3: as 1, but PA is kept as set.
        /// 4: the rebate is applied anew: UPA from UPB and R (as 1 when there is no UPB), then as 1.
        /// </summary>
        public static void CalculateItemValues(int mode, InvoiceItemType item)
        {
            var vat = 1 + item.VR / 100;
            var kept = 1 - item.R / 100;
            if (mode == 4 && item.UPB != 0)
                item.UPA = Micros.ParseDecimalTotal((item.UPB * vat * kept).ToString(App.ci));
            if (kept != 0)
                item.UPB = item.UPA / (vat * kept);
            if (mode != 3)
                item.PA = item.UPA * (decimal)item.Q;
            item.VA = item.PA - item.PA / vat;
            item.PB = item.PA - item.VA;
        }

        /// <summary>Identical lines (code, unit price with VAT, VAT rate, rebate) merged into one, their quantities and amounts summed.</summary>
        public static List<InvoiceItemType> GroupItems(List<InvoiceItemType> items)
        {
            return items.GroupBy(a => new { a.C, a.UPA, a.VR, a.R }).Select(g =>
            {
                var line = DeepCopy(g.First());
                line.Q = g.Sum(a => a.Q);
                line.PA = g.Sum(a => a.PA);
                line.PB = g.Sum(a => a.PB);
                line.VA = g.Sum(a => a.VA);
                return line;
            }).ToList();
        }

        public static T DeepCopy<T>(T source)
        {
            return JsonConvert.DeserializeObject<T>(JsonConvert.SerializeObject(source));
        }

        /// <summary>
        /// Voids each fiscalized request with a corrective of what is left of it (its lines and payments
        /// together with those of its fiscalized correctives), sent for the check of
        /// <paramref name="receipt"/> (of the request itself when null) by <paramref name="operatorName"/>, none when
        /// nothing is left; a voided request is marked VOIDED. Returns the errors, "" when every storno went through.
        /// </summary>
        public static string StornoRequests(List<FiscalRequest> requests, string operatorName, RegisterInvoiceRequest receipt)
        {
            var errors = new List<string>();
            foreach (var request in requests)
            {
                var original = DeserializeRequest(request);
                var parts = new List<RegisterInvoiceRequest> { original };
                using (var db = new FiscalContext(false))
                    parts.AddRange(db.fiscRequests.Where(a => a.CORRECTIVE_REF == request.IKOF && a.FIC != null).ToList().Select(a => DeserializeRequest(a)));
                // identical lines summed (GroupItems), what is left negated
                var items = GroupItems(parts.SelectMany(a => a.Invoice.Items).ToList()).Where(a => a.Q != 0).ToList();
                foreach (var item in items)
                {
                    item.Q = -item.Q;
                    item.PA = -item.PA;
                    item.PB = -item.PB;
                    item.VA = -item.VA;
                }
                var payments = GroupPayments(parts.SelectMany(a => a.Invoice.PayMethods).ToList()).Where(a => a.Amt != 0).Select(a => new PayMethodType { Type = a.Type, Amt = -a.Amt }).ToArray();
                // nothing left (its correctives took it all off): nothing is sent, the request is only marked VOIDED
                if (items.Count > 0)
                {
                    var storno = Micros.CreateEmptyInvoice(items, receipt ?? original, false, payments);
                    storno.Operator = operatorName;
                    storno.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                    storno.Invoice.CorrectiveInv = new CorrectiveInvType { IICRef = request.IKOF, IssueDateTime = Common.forXML(request.DATUM_RACUNA), Type = CorrectiveInvTypeSType.CORRECTIVE };
                    var error = Micros.Fiskalizuj(storno, request.IND);
                    if (error != "")
                    {
                        errors.Add(request.IKOF + ": " + error);
                        continue;
                    }
                }
                using (var db = new FiscalContext(false))
                {
                    db.fiscRequests.Find(request.ID).VOIDED = true;
                    db.SaveChanges();
                }
            }
            return string.Join(Environment.NewLine, errors);
        }

        /// <summary>
        /// Sends again this ENU's invoices that were stored but never reached the tax service
        /// (IIC set, no FIC, no error but "Offline Mode: ...", not fiscalized by a later request), as
        /// subsequent deliveries; a row whose IIC has got its FIC by its turn (another row of the bill went
        /// through) is not sent. With <paramref name="notify"/> a message tells how many went through.
        /// </summary>
        public static Task ReSendAsync(bool notify)
        {
            return Task.Run(() =>
            {
                List<FiscalRequest> unsent;
                using (var db = new FiscalContext(false))
                {
                    var code = App.code;
                    unsent = db.fiscRequests.Where(a => a.REQUEST_TYPE == "RegisterInvoice" && a.ENUCODE == code && a.IKOF != null && a.FIC == null && a.FISCALIZED != true && (a.ERROR == null || a.ERROR.StartsWith("Offline Mode:"))).OrderBy(a => a.ID).ToList();
                }
                var sent = 0;
                foreach (var row in unsent)
                {
                    using (var db = new FiscalContext(false))
                        if (db.fiscRequests.Any(a => a.IKOF == row.IKOF && a.FIC != null))
                            continue;
                    var request = DeserializeRequest(row);
                    request.Header.SubseqDelivType = SubseqDelivTypeSType.NOINTERNET;
                    request.Header.SubseqDelivTypeSpecified = true;
                    if (FiscalMethods.RegisterInvoiceFiscalize(request, row.ID, row.IND, false).Success)
                        sent++;
                }
                if (notify)
                    MessageBox.Show($"Poslato {sent} od {unsent.Count} nefiskalizovanih racuna.");
            });
        }

        /// <summary>The check's fiscalized orders that are not in a summary are marked to stay out of one (SUMMARY_REF "NONE").</summary>
        public static void MarkOrdersAsNoSummary(RegisterInvoiceRequest request)
        {
            using (var db = new FiscalContext(false))
            {
                foreach (var order in db.fiscRequests.Where(a => a.ORG == request.MICROS_ID && a.ORGJED == request.MICROS_NO && a.REV == request.RevID && a.IKOF != null && a.SUMMARY_REF == null).ToList())
                    order.SUMMARY_REF = "NONE";
                db.SaveChanges();
            }
        }
    }
}
