/*
 * Builds corrective invoices against summary receipts and repairs stored requests whose amounts
 * were flagged as wrong. SummaryStorno works only for Opera5. It finds the fiscalized request with
 * the given IKOF, gathers the fiscalized orders whose SUMMARY_REF points to it, and merges their
 * lines with the correction's lines. The correction is sent through Micros.Fiskalizuj only when
 * the order amounts add up to the summary amount and no merged line ends up below zero. FixAmount
 * re-runs CalculateOrder for room requests flagged "WRONG AMOUNT" on this device, and clears the
 * flag when the stored amounts then match.
 */
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace eFiscalTray.Fiscalization
{
    public static partial class ReceiptFiscalization
    {

        /// <summary>
        /// Opera5 is the only case that does anything. When no fiscalized original exists, or the
        /// order amounts differ from the summary amount, it falls through and returns a Response
        /// with nothing set.
        /// </summary>
        public static Response SummaryStorno(RegisterInvoiceRequest correction, string ikof)
        {
            FiscalContext c = new FiscalContext(false, false);
            Response r = new Response();

            switch (App.appType)
            {
                case App.AppType.Opera5:
                    // Only a request that already has a FIC counts as the original, so an
                    // unconfirmed request with the same IKOF is skipped.
                    var originalRequest = c.fiscRequests.Where(a => a.IKOF == ikof && a.FIC != null).FirstOrDefault();
                    if (originalRequest != null)
                    {
                        // Both branches check and submit the same way. They differ only in how
                        // lines are grouped: "M" keys on UPB with weighed-item handling, while the
                        // other branch keys on UPA and forces the unit to "kom".
                        if (originalRequest.IND == "M")
                        {
                            var orders = c.fiscRequests.Where(a => a.SUMMARY_REF == originalRequest.IKOF && a.FIC != null).ToList();
                            var check = Micros.GetCheckFromOrders(orders);
                            // The orders must add up exactly to the summary. Orders of 10 and 15
                            // against a summary of 25 go on; against 24, the method returns with
                            // no error text.
                            var suma = orders.Sum(a => a.AMOUNT);
                            if (suma == originalRequest.AMOUNT)
                            {
                                // Correction lines join the ordered lines so that grouping sums
                                // their quantities. An ordered Q of 3 plus a correction line of -1
                                // nets to 2, and 3 plus -3 nets to 0.
                                check.AddRange(correction.Invoice.Items.ToList());
                                // Line keys on the source quantity and tax rate; for "kg" items
                                // the weight joins the key, so weighed lines of other weights never
                                // merge, while a correction line nets against its ordered line.
                                check = check.GroupBy(l => new { l.C, l.UPB, l.VR, KgItem = l.U == "kg" ? (double?)System.Math.Abs(l.Q) : null }).Select(cl => new InvoiceItemType
                                {
                                    N = cl.Select(x => x.N).First(),
                                    C = cl.Select(x => x.C).First(),
                                    U = cl.Select(x => x.U).First(),
                                    Q = cl.Sum(x => x.Q),
                                    UPA = cl.Select(x => x.UPA).First(),
                                    UPB = cl.Select(x => x.UPB).First(),
                                    PA = cl.Sum(x => x.PA),
                                    VR = cl.Select(x => x.VR).First(),
                                    VRSpecified = true,
                                    VA = cl.Sum(x => x.VA),
                                    VASpecified = true,
                                    PB = cl.Sum(x => x.PA) - cl.Sum(x => x.VA),
                                    RR = false,
                                    RRSpecified = true
                                }).ToList();
                                // Lines that net to zero were fully reversed, so they are dropped
                                // and never checked as negative.
                                check = check.Where(a => a.Q != 0).ToList();
                                // A negative net quantity means the correction takes away more
                                // than was ordered. In this branch the "ServiceCH10%" line is
                                // exempt from that rule. The merged lines are logged as JSON,
                                // leaving out null fields, before the error is returned.
                                if (check.Any(a => a.Q < 0 && a.N != "ServiceCH10%"))
                                {
                                    App.Log(JsonConvert.SerializeObject(check, Formatting.None, new JsonSerializerSettings { NullValueHandling = NullValueHandling.Ignore }), "Storno Error", true);
                                    r.Success = false;
                                    r.Error = "Stavke na racunima se ne slazu.";
                                    return r;
                                }
                                // From here on, correction is changed in place into a corrective
                                // invoice that refers to the summary's IKOF.
                                Micros.AssignENUSettings(correction);
                                correction.Invoice.CorrectiveInv = new CorrectiveInvType();
                                correction.Invoice.CorrectiveInv.IICRef = ikof;
                                correction.Invoice.CorrectiveInv.Type = CorrectiveInvTypeSType.CORRECTIVE;
                                // The correction carries the original receipt's issue time, with
                                // type CORRECTIVE and a reference to the corrected IKOF.
                                correction.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(originalRequest.DATUM_RACUNA);
                                correction.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                                // Fiskalizuj reports success as an empty string. Any other text
                                // becomes the error, and Success is set to false.
                                r.Error = Micros.Fiskalizuj(correction, "M", "");
                                if (r.Error == "")
                                    r.Success = true;
                                else
                                    r.Success = false;
                                return r;
                            }
                        }
                        else
                        {
                            var orders = c.fiscRequests.Where(a => a.SUMMARY_REF == originalRequest.IKOF && a.FIC != null).ToList();
                            var check = Micros.GetCheckFromOrders(orders);
                            var suma = orders.Sum(a => a.AMOUNT);
                            if (suma == originalRequest.AMOUNT)
                            {
                                check.AddRange(correction.Invoice.Items.ToList());
                                // Here lines are grouped by UPA with no weight key, and every
                                // merged line gets the unit "kom" whatever its source unit was.
                                check = check.GroupBy(l => new { l.C, l.UPA, l.VR }).Select(cl => new InvoiceItemType
                                {
                                    N = cl.Select(x => x.N).First(),
                                    C = cl.Select(x => x.C).First(),
                                    U = "kom",
                                    Q = cl.Sum(x => x.Q),
                                    UPA = cl.Select(x => x.UPA).First(),
                                    UPB = cl.Select(x => x.UPB).First(),
                                    PA = cl.Sum(x => x.PA),
                                    VR = cl.Select(x => x.VR).First(),
                                    VRSpecified = true,
                                    VA = cl.Sum(x => x.VA),
                                    VASpecified = true,
                                    PB = cl.Sum(x => x.PA) - cl.Sum(x => x.VA),
                                    RR = false,
                                    RRSpecified = true
                                }).ToList();
                                check = check.Where(a => a.Q != 0).ToList();
                                // Unlike the "M" branch, no line is exempt here: any net-negative
                                // quantity rejects the correction, and nothing is logged.
                                if (check.Any(a => a.Q < 0))
                                {
                                    r.Success = false;
                                    r.Error = "Stavke na racunima se ne slazu.";
                                    return r;
                                }
                                Micros.AssignENUSettings(correction);
                                correction.Invoice.CorrectiveInv = new CorrectiveInvType();
                                correction.Invoice.CorrectiveInv.IICRef = ikof;
                                correction.Invoice.CorrectiveInv.Type = CorrectiveInvTypeSType.CORRECTIVE;
                                correction.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(originalRequest.DATUM_RACUNA);
                                correction.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                                r.Error = Micros.Fiskalizuj(correction, "M", "");
                                if (r.Error == "")
                                    r.Success = true;
                                else
                                    r.Success = false;
                                return r;
                            }
                        }
                    }
                    // Reaching this point means the original or the amount check failed, so
                    // nothing was sent.
                    break;
                case App.AppType.Simphony:
                    break;
            }


            return r;
        }

        /// <summary>
        /// Works through every room request on this device that has an IKOF and the status "WRONG
        /// AMOUNT". Each row is either recalculated or marked as summarized, and the changes are
        /// saved after each row.
        /// </summary>
        public static void FixAmount()
        {
            FiscalContext context = new FiscalContext(false, false);
            foreach (FiscalRequest request in context.fiscRequests.Where(a => a.STATUS != null && a.STATUS == "WRONG AMOUNT" && a.IKOF != null && a.TABLE_NUMBER == "ROOM" && a.ENUCODE == App.code))
            {
                // A request that already belongs to a summary cannot have its amount fixed, so it
                // is logged and marked "SUMMARIZED" instead.
                if (request.SUMMARY_REF == null)
                {
                    var checkRequests = context.fiscRequests.Where(a => a.ORG == request.ORG && a.REV == request.REV && a.ORGJED == request.ORGJED && a.IKOF != null && a.SUBSEQUENT == false).ToList();
                    RegisterInvoiceRequest order = (RegisterInvoiceRequest)App.serializer.Deserialize(new System.IO.StringReader(request.REQUEST));
                    // With ENU equal to 0, the order is recalculated with no items at all.
                    if (request.ENU == 0)
                        order.Invoice.Items = new InvoiceItemType[] { };
                    // The check identity and table details are copied from the stored row onto the
                    // deserialized order, so CalculateOrder works against the same check.
                    order.MICROS_ID = request.ORG;
                    order.MICROS_NO = (int)request.ORGJED;
                    order.RevID = request.REV;
                    order.TableNo = request.TABLE_NUMBER;
                    order.Group = request.GROUP_CODE;
                    order.User = request.USER_NAME;
                    order.Operator = request.USER_NAME;
                    CalculateOrder(order, true, false, false, true, true, false);
                    // The query runs after CalculateOrder so that the sum reflects the rows as
                    // they stand after recalculation.
                    checkRequests = context.fiscRequests.Where(a => a.ORG == request.ORG && a.REV == request.REV && a.ORGJED == request.ORGJED && a.IKOF != null && a.SUBSEQUENT == false).ToList();
                    var sum = checkRequests.Sum(a => a.AMOUNT);
                    // Because of operator precedence, this reads as (sum equals AMOUNT and ENU is
                    // null) or (ENU is 0 and the sum is 0). For example, ENU null, a sum of 40 and
                    // an AMOUNT of 40 clears the flag. ENU 0 with a zero sum clears it whatever
                    // AMOUNT is.
                    if(sum == request.AMOUNT && (request.ENU == null)|| (request.ENU == 0 && checkRequests.Sum(a => a.AMOUNT) == 0))
                    {
                        request.STATUS = "";
                        request.ENU = null;
                    }
                    // Saving happens for each row, whether or not its status was cleared, so any
                    // changes tracked on the context are written before the next row.
                    context.SaveChanges();
                }
                else
                {
                    App.Log(request.IND + " je sumarizovan i ne moze se ispraviti Amount", "WrongAmount", true);
                    request.STATUS = "SUMMARIZED";
                    context.SaveChanges();
                }

            }
        }
    }
}
