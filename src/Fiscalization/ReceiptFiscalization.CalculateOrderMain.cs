/*
 * Reconciles a point-of-sale check with the orders already fiscalized for it, sends the fiscal
 * documents needed to bring the two in line, and returns a fiscal service response or an error
 * text. It loads the check's stored requests from FiscalContext, rebuilds the fiscalized content
 * with Micros.GetCheckFromOrders and compares it line by line with receipt.Invoice.Items. An empty
 * receipt voids existing orders through MutualMethods.StornoRequests. A discounted receipt whose
 * fiscalized total matches is closed with a SUMMARY invoice followed by a CORRECTIVE discount
 * invoice. Otherwise, removed or reduced lines become CORRECTIVE invoices tied to the original
 * orders that still hold those quantities, and new or grown lines become one new order; every
 * document goes through Micros.Fiskalizuj.
 */
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.Models;
using eFiscal.Shared.Models.Misc;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

namespace eFiscalTray.Fiscalization
{
    public static partial class ReceiptFiscalization
    {

        /// <summary>
        /// noSummary is copied onto every corrective and new-order request. roomStorno only turns
        /// off the two discount checks. avoidPrint suppresses all printing. amountFix admits ROOM
        /// and PM rows from any table and keeps the receipt's own table out of the void step.
        /// includeSummarized keeps rows already tied to a summary and skips the moved-table filter.
        /// finalOrder, together with a non-empty App.PIB, makes the new-order path print.
        /// </summary>
        public static string CalculateOrderMain(RegisterInvoiceRequest receipt, bool finalOrder, bool noSummary = false, bool roomStorno = false, bool avoidPrint = false, bool amountFix = false, bool includeSummarized = false)
        {
            // App.ci is the culture used by every format-and-parse step below.
            var culture = App.ci;
            // This one context serves every query in the method. Its fiscRequests rows are
            // FiscalRequest records carrying IKOF, XMLDATA, SUCCESS, AMOUNT and the check
            // identifiers.
            var ctx = new FiscalContext(false, false);
            // Holds the latest result. It stays empty when nothing is sent, so an already matching
            // check returns an empty string.
            var response = "";
            var code = App.code;
            // Becomes true only when the item comparison further down finds a new or grown line.
            // Together with a non-empty orders list, it decides whether a new order is fiscalized
            // at the end.
            var newGroup = false;
            if (App.logging) App.Log("CalculateOrder()", receipt.MICROS_ID);

            // Loads this check's orders: same MICROS_ID, MICROS_NO and RevID, with IKOF and
            // ENUCODE set, and a non-null type that is not SUMMARY. SUBSEQUENT rows and summary
            // records are left out. Without amountFix, ROOM and PM rows are kept only when they
            // are on the receipt's table; with it, every table is kept. Rows already tied to a
            // summary through SUMMARY_REF are dropped unless includeSummarized is set.
            var requests = ctx.fiscRequests.Where(a => a.ORG == receipt.MICROS_ID && a.ORGJED == receipt.MICROS_NO && a.REV == receipt.RevID && (a.STORNO_REF == null || a.STORNO_REF != "SUMMARY") && a.INVTYPE != null && a.SUBSEQUENT == false
                        && a.INVTYPE != "SUMMARY" && ((amountFix==false && a.TABLE_NUMBER!="ROOM" && a.TABLE_NUMBER!="PM") || amountFix || a.TABLE_NUMBER == receipt.TableNo) && a.IKOF != null && ((a.SUMMARY_REF == null && includeSummarized == false) || includeSummarized == true) && a.ENUCODE != null).ToList();
            if (requests == null && App.logging) App.Log("CalculateOrder() ooo null", receipt.MICROS_ID);
            if (App.logging) App.Log("CalculateOrder() ooo", receipt.MICROS_ID);

            // With no items on the receipt, every order marked ORDER S or carrying a REFDOC is
            // voided before the comparison. With amountFix, orders on the receipt's own table are
            // left out of this step.
            if (receipt.Invoice.Items.Count() == 0)
            {
                // check if theres any order that needs to be voided
                var voidedChecks = requests.Where(a => (a.STORNO_REF == "ORDER S" || a.REFDOC != null) && a.INVTYPE == "ORDER" && a.STORNO_REF != "SUMMARY" && a.ZKI != null
                    && (amountFix == false || a.TABLE_NUMBER != receipt.TableNo)).ToList();

                if (voidedChecks.Count == 0 && App.logging) App.Log("CalculateOrder() voidedChecks null", receipt.MICROS_ID);
                if (App.logging) App.Log("CalculateOrder() voidedCh", receipt.MICROS_ID);

                // If any of those orders still has SUCCESS 0, MutualMethods.ReSendAsync(false) is
                // called first. Exceptions it throws here are only logged, so the voiding below
                // runs either way.
                if (voidedChecks.Where(a => a.SUCCESS == 0).Sum(a => a.AMOUNT) != 0 || voidedChecks.Any(a => a.SUCCESS == 0))
                {
                    if (App.logging) App.Log("CalculateOrder() voidedCh if", receipt.MICROS_ID);
                    try { MutualMethods.ReSendAsync(false); } catch (Exception e) { if (e.InnerException != null) App.Log("CalculateOrder.StornoChecks: " + e.Message + " - " + e.InnerException.Message); else App.Log("CalculateOrder.StornoChecks: " + e.Message); }
                }
                if (App.logging) App.Log("CalculateOrder() voidedCh else", receipt.MICROS_ID);

                // This is the same selection as above but without the ORDER type and ZKI
                // conditions, so every such order with an IKOF is handed to StornoRequests.
                var toBeVoided = requests.Where(a => a.IKOF != null && (a.STORNO_REF == "ORDER S" || a.REFDOC != null) && (amountFix == false || a.TABLE_NUMBER != receipt.TableNo)).ToList();

                if (App.logging) App.Log("CalculateOrder() voidedCh tbv", receipt.MICROS_ID);
                // Any non-empty text from StornoRequests is returned to the caller at once, and
                // nothing else is sent for this receipt.
                string toBeVoidedErr = MutualMethods.StornoRequests(toBeVoided, receipt.Operator, null);

                if (App.logging) App.Log("CalculateOrder() toBeVoidedErr:" + toBeVoidedErr, receipt.MICROS_ID);
                if (toBeVoidedErr != "") return toBeVoidedErr;
                // Keeps exactly the complement of the toBeVoided filter, so the orders just voided
                // are not counted again when the check is rebuilt.
                requests = requests.Where(a => a.IKOF == null || (a.STORNO_REF != "ORDER S" && a.REFDOC == null) || (amountFix && a.TABLE_NUMBER == receipt.TableNo)).ToList();
            }
            else if (!requests.Any(a => a.TABLE_NUMBER == "ROOM" || a.TABLE_NUMBER == "PM") && !includeSummarized)
            {
                // Reached only for a non-empty receipt with no ROOM or PM orders and without
                // includeSummarized. Orders that were moved (PREV_WAITER or PREV_TABLENO set) are
                // dropped unless they now sit on the receipt's table.
                requests = requests.Where(a => (a.PREV_WAITER == null && a.PREV_TABLENO == null) || a.TABLE_NUMBER == receipt.TableNo).ToList();
            }
            if (App.logging) App.Log("CalculateOrder() racoon", receipt.MICROS_ID);
            // With nothing fiscalized and nothing on the receipt, there is nothing to send, so an
            // empty result is returned.
            if (requests.Count == 0 && receipt.Invoice.Items.Length == 0)
            {
                if (App.logging) App.Log("CalculateOrder() voidedCh ooo count 0", receipt.MICROS_ID);
                return "";
            }


            // Keeps the first request for each IKOF, so a document stored in several rows counts
            // once in the rebuilt check and in the corrective matching.
            var ordersSoFar = requests.GroupBy(r => r.IKOF).Select(g => g.FirstOrDefault()).ToList();
            // One serializer for RegisterInvoiceRequest is reused for every stored XMLDATA.
            XmlSerializer serializer = new XmlSerializer(typeof(RegisterInvoiceRequest));
            if (App.logging) App.Log("CalculateOrder() data", receipt.MICROS_ID);

            // Deserializes each order's XMLDATA and flattens its items, tagged with the order's
            // INVNUM, into a list right away. The grouping then sums quantities into K per order
            // and line key (code, name, discount, VAT rate, unit price, unit), and runs each time
            // data is enumerated. For example, order 5 holding lines of code A with quantities 2
            // and 1 gives one entry with INVNO 5 and K 3; negative lines give negative K.
            var data = ordersSoFar.Select(a => new { a.INVNUM, Request = (RegisterInvoiceRequest)serializer.Deserialize(new StringReader(a.XMLDATA)) })
                   .Select(a => a.Request.Invoice.Items.Select(item => new buff { INVNO = a.INVNUM, C = item.C, N = item.N, R = item.R, VR = item.VR, UPA = item.UPA, U = item.U, Q = item.Q }))
                   .SelectMany(a => a).ToList().GroupBy(c => new { c.INVNO, c.C, c.N, c.R, c.VR, c.UPA, c.U })
                   .Select(d => new { d.Key.INVNO, d.Key.C, d.Key.N, d.Key.R, d.Key.VR, d.Key.UPA, d.Key.U, K = d.Sum(x => x.Q) });
            if (App.logging) App.Log("CalculateOrder() dataG", receipt.MICROS_ID);

            // fiscalizedCheck is the current net content of the check as rebuilt from the fiscalized orders.
            // It is compared with receipt.Invoice.Items below.
            var fiscalizedCheck = Micros.GetCheckFromOrders(ordersSoFar);
            // A discounted receipt must match the fiscalized PA total exactly before a summary can
            // be issued; otherwise a message asking to add all orders first is returned. ROOM and
            // PM tables and roomStorno calls skip this check.
            if (receipt.Discount > 0)
            {
                if (fiscalizedCheck.Sum(a => a.PA) != receipt.Total && !roomStorno && !receipt.TableNo.Contains("ROOM") && !receipt.TableNo.Contains("PM"))
                {
                    response = "Molimo dodajte sve ordere pa zatim napravite sumarni sa popustom.";
                    return response;
                }
            }
            // Discount path: when the fiscalized lines add up to receipt.Total, the orders are
            // closed with a SUMMARY invoice and the discount is sent as a CORRECTIVE invoice
            // against it. Every route through this branch returns.
            if (receipt.Discount > 0)
            {
                if (fiscalizedCheck.Sum(a => a.PA) == receipt.Total && !roomStorno && !receipt.TableNo.Contains("ROOM") && !receipt.TableNo.Contains("PM"))
                {
                    if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total", receipt.MICROS_ID);
                    // Both branches reload the check's orders without the type, SUBSEQUENT and
                    // moved-table filters used above. They still leave out ROOM, PM and
                    // already-summarized rows. The newGroup branch also leaves out rows whose
                    // STORNO_REF is SUMMARY.
                    if (newGroup)
                    {
                        requests = ctx.fiscRequests.Where(a => a.ORG == receipt.MICROS_ID && a.ORGJED == receipt.MICROS_NO && a.REV == receipt.RevID && a.SUMMARY_REF == null
                                                  && a.STORNO_REF != "SUMMARY" && a.TABLE_NUMBER != "ROOM" && a.TABLE_NUMBER!="PM" && a.IKOF != null && a.ENUCODE != null).ToList();
                        if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total newGroup", receipt.MICROS_ID);
                    }
                    else
                    {
                        requests = ctx.fiscRequests.Where(a => a.ORG == receipt.MICROS_ID && receipt.MICROS_NO == a.ORGJED && a.REV == receipt.RevID && a.SUMMARY_REF == null
                                                  && a.TABLE_NUMBER != "ROOM" && a.TABLE_NUMBER!="PM" && a.IKOF != null && a.ENUCODE != null).ToList();
                        if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total group", receipt.MICROS_ID);
                    }
                    ordersSoFar = requests.GroupBy(r => r.IKOF).Select(g => g.FirstOrDefault()).ToList();
                    fiscalizedCheck = Micros.GetCheckFromOrders(ordersSoFar);
                    // The summary is built only when receipt.Total equals the summed AMOUNT of the
                    // distinct orders, where a null AMOUNT adds nothing. Otherwise, an error text
                    // asking to inform the administrator is returned.
                    if (receipt.Total == ordersSoFar.Sum(a => (decimal?)a.AMOUNT))
                    {
                        // Each amount is formatted with App.ci and parsed back through
                        // Micros.ParseDecimal. The order and storno lines get the same
                        // normalization further down.
                        foreach (var InvoiceItems in fiscalizedCheck)
                        {
                            InvoiceItems.UPB = Micros.ParseDecimal((InvoiceItems.UPB).ToString(culture));
                            InvoiceItems.UPA = Micros.ParseDecimal((InvoiceItems.UPA).ToString(culture));
                            InvoiceItems.PB = Micros.ParseDecimal((InvoiceItems.PB).ToString(culture));
                            InvoiceItems.PA = Micros.ParseDecimal((InvoiceItems.PA).ToString(culture));
                            InvoiceItems.VA = Micros.ParseDecimal((InvoiceItems.VA).ToString(culture));
                        }
                        // The summary is built from the fiscalized lines, not the receipt's. Its
                        // payment type comes from the receipt's first payment method and its Total
                        // from receipt.Total.
                        RegisterInvoiceRequest smallInvoice = Micros.CreateEmptyInvoice(fiscalizedCheck, receipt, false, null);
                        smallInvoice.Invoice.InvType = InvoiceTSType.SUMMARY;
                        smallInvoice.Invoice.PayMethods.FirstOrDefault().Type = receipt.Invoice.PayMethods.FirstOrDefault().Type;
                        smallInvoice.Storno_ref = "SUMMARY";
                        smallInvoice.Total = receipt.Total;
                        var ordersgroup = new List<FiscalRequest>();

                        if (newGroup)
                        {
                            if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary newGroup", receipt.MICROS_ID);
                            ordersgroup = ctx.fiscRequests.Where(a => a.ORG == receipt.MICROS_ID && a.ORGJED == receipt.MICROS_NO && a.REV == receipt.RevID && a.SUMMARY_REF == null
                                                  && a.STORNO_REF != "SUMMARY" && a.TABLE_NUMBER != "ROOM" && a.TABLE_NUMBER!="PM" && a.IKOF != null && a.ENUCODE != null).ToList();
                            if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary newGroup1", receipt.MICROS_ID);
                        }
                        else
                        {
                            if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary Group", receipt.MICROS_ID);
                            ordersgroup = ctx.fiscRequests.Where(a => a.ORG == receipt.MICROS_ID && a.ORGJED == receipt.MICROS_NO && a.REV == receipt.RevID && a.SUMMARY_REF == null
                                                  && a.TABLE_NUMBER != "ROOM" && a.TABLE_NUMBER!="PM" && a.ENUCODE != null && a.IKOF != null).ToList();
                            if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary Group1", receipt.MICROS_ID);
                        }
                        decimal ukupnoRR = 0;
                        // Every order the summary will reference must have been accepted; a row
                        // with SUCCESS 0 stops the summary with an error text.
                        if (ordersgroup.Any(a => a.SUCCESS == 0))
                        {
                            return "Greska! Neki order nije fiskalizovan!";
                        }
                        // Builds one IICRef per distinct IKOF, each carrying the issue time and
                        // AMOUNT of the first row with that IKOF; these are the orders the summary
                        // covers.
                        var grouped = ordersgroup.Select(a => a.IKOF).Distinct();
                        List<IICRefType> groupedList = new List<IICRefType>();
                        foreach (var ikof in grouped)
                        {
                            IICRefType refType = new IICRefType
                            {
                                IIC = ikof,
                                IssueDateTime = Common.forXML(ordersgroup.Where(a => a.IKOF == ikof).FirstOrDefault().DATUM_RACUNA),
                                Amount = Micros.ParseDecimalTotal(ordersgroup.Where(a => a.IKOF == ikof).FirstOrDefault().AMOUNT.GetValueOrDefault(0).ToString(App.ci)),
                            };
                            ukupnoRR += ordersgroup.Where(a => a.IKOF == ikof).FirstOrDefault().AMOUNT.Value;
                            groupedList.Add(refType);
                        }
                        smallInvoice.Invoice.IICRefs = groupedList.ToArray();
                        // The referenced amounts must add up to the summary's TotPrice as built
                        // from the fiscalized lines. If not, the mismatch is logged with the check
                        // numbers and returned.
                        if (smallInvoice.Invoice.IICRefs.Sum(a => a.Amount) != smallInvoice.Invoice.TotPrice)
                        {
                            App.Log("Calculate order: Suma ordera nije jednaka iznosu racuna." + smallInvoice.MICROS_ID + " - " + smallInvoice.MICROS_NO);
                            return "Suma ordera nije jednaka iznosu racuna";
                        }
                        // Issue time is set to now just before sending, and SendDateTime reuses
                        // the already formatted issue time.
                        smallInvoice.Invoice.IssueDateTime = Common.forXML(DateTime.Now);
                        smallInvoice.Header.SendDateTime = Common.forXML(smallInvoice.Invoice.IssueDateTime);
                        if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary prefiscal", receipt.MICROS_ID);
                        // Only an empty response, or one of the listed connection, channel,
                        // timeout, trust or server errors, lets the discount step run. Any other
                        // response text is returned as it is.
                        response = Micros.Fiskalizuj(smallInvoice, "M", "");
                        if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary fiscal", receipt.MICROS_ID);
                        if (response == "" || response.StartsWith("There was no endpoint listening at") || response.StartsWith("An error occurred while receiving the HTTP response") || response.StartsWith("The underlying connection was closed") || response.StartsWith("Internal server exception, please try again or contact CIS service") || response.StartsWith("Could not establish trust relationship for the SSL/TLS secure channel") || response.StartsWith("The request channel timed out") || response.StartsWith("The HTTP request was forbidden"))
                        {
                            // The summary object then takes the receipt's own items, tax groups,
                            // payments and totals, so the printed receipt shows the receipt's
                            // lines and totals instead of the rebuilt order lines.
                            smallInvoice.Invoice.Items = receipt.Invoice.Items;
                            smallInvoice.Invoice.SameTaxes = receipt.Invoice.SameTaxes;
                            smallInvoice.Invoice.PayMethods = receipt.Invoice.PayMethods;
                            smallInvoice.Invoice.TotPrice = receipt.Invoice.TotPrice;
                            smallInvoice.Invoice.TotPriceWoVAT = receipt.Invoice.TotPriceWoVAT;
                            smallInvoice.Invoice.TotVATAmt = receipt.Invoice.TotVATAmt;
                            if (avoidPrint == false)
                            {
                                if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary preprint", receipt.MICROS_ID);
                                // Unless avoidPrint is set, recent orders for App.code are printed
                                // before the receipt itself.
                                PrinterSettings.PrintRecentOrders(code);
                                if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary print1", receipt.MICROS_ID);
                                PrinterSettings.PrintReceipt(smallInvoice, false, "", false);
                                if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary Group2", receipt.MICROS_ID);
                            }

                            // Builds one discount line per tax group, with quantity -1 so its
                            // amounts come out negative. UPA is the receipt PA at that VAT rate
                            // times the discount rate R of the first receipt item with that rate.
                            // For example, lines at 21% with PA 10 and 20 and R 10 give UPA 30 ×
                            // 0.10 = 3.
                            var discountItems = new List<InvoiceItemType>();
                            foreach (var tax in smallInvoice.Invoice.SameTaxes)
                            {
                                InvoiceItemType discountItem = new InvoiceItemType();
                                discountItem.N = "Discount " + tax.VATRate.ToString() + "%";
                                discountItem.VR = tax.VATRate;
                                discountItem.C = "T" + tax.VATRate.ToString();
                                discountItem.Q = -1;
                                discountItem.U = "kom";
                                discountItem.R = 0.00m;
                                discountItem.RR = false;
                                discountItem.RRSpecified = true;
                                discountItem.UPA = receipt.Invoice.Items.Where(a => a.VR == tax.VATRate).Sum(a => a.PA) * (receipt.Invoice.Items.FirstOrDefault(a => a.VR == tax.VATRate).R / 100);
                                // With R set to 0 on the discount line, UPB is UPA / (1 + VR/100),
                                // so 3 / 1.21 ≈ 2.4793 in the example. PA is UPA times Q read back
                                // as decimal (3 × -1 = -3), VA = PA × (1 - 1/1.21) ≈ -0.5207, and
                                // PB = PA - VA ≈ -2.4793.
                                discountItem.UPB = discountItem.UPA / ((1 + (discountItem.VR == 0 ? 0 : (discountItem.VR / 100))) * (1 - (discountItem.R == 0 ? 0 : (discountItem.R / 100))));
                                discountItem.PA = discountItem.UPA * Micros.ParseDecimalTotal(discountItem.Q.ToString(App.ci));
                                discountItem.VA = discountItem.PA * (1 - (1 / (1 + (discountItem.VR == 0 ? 0 : (discountItem.VR / 100)))));
                                discountItem.PB = discountItem.PA - discountItem.VA;
                                discountItem.VASpecified = true;
                                discountItem.VRSpecified = true;
                                discountItem.UPB = Micros.ParseDecimal((discountItem.UPB).ToString(culture));
                                discountItem.UPA = Micros.ParseDecimal((discountItem.UPA).ToString(culture));
                                discountItem.PB = Micros.ParseDecimal((discountItem.PB).ToString(culture));
                                discountItem.PA = Micros.ParseDecimal((discountItem.PA).ToString(culture));
                                discountItem.VA = Micros.ParseDecimal((discountItem.VA).ToString(culture));
                                discountItems.Add(discountItem);
                            }
                            if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary preempty", receipt.MICROS_ID);
                            // The discount lines become a CORRECTIVE invoice marked DISCOUNT, with
                            // the receipt's payment type.
                            RegisterInvoiceRequest discountInvoice = Micros.CreateEmptyInvoice(discountItems, receipt, false, null);
                            if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary empty", receipt.MICROS_ID);
                            discountInvoice.Storno_ref = "DISCOUNT";
                            discountInvoice.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                            discountInvoice.Invoice.PayMethods.FirstOrDefault().Type = receipt.Invoice.PayMethods.FirstOrDefault().Type;
                            // Both branches look up the stored SUMMARY request for this check that
                            // has an IKOF and App.code as ENUCODE. The discount invoice refers to
                            // that request's IKOF and issue date.
                            FiscalRequest summaryRequest = null;
                            if (newGroup)
                            {
                                if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary discount newgroup ref", receipt.MICROS_ID);
                                summaryRequest = ctx.fiscRequests.Where(a => a.ENUCODE == App.code && a.ORG == receipt.MICROS_ID && a.STORNO_REF == "SUMMARY" && a.REV == receipt.RevID && a.ORGJED == receipt.MICROS_NO && a.IKOF != null).FirstOrDefault();
                                if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary discount newgroup ref1", receipt.MICROS_ID);
                            }
                            else
                            {
                                if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary discount ref", receipt.MICROS_ID);
                                summaryRequest = ctx.fiscRequests.Where(a => a.ENUCODE == App.code && a.ORG == receipt.MICROS_ID && a.STORNO_REF == "SUMMARY" && a.REV == receipt.RevID && a.ORGJED == receipt.MICROS_NO && a.IKOF != null).FirstOrDefault();
                                if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary discount ref1", receipt.MICROS_ID);
                            }
                            discountInvoice.Invoice.CorrectiveInv = new CorrectiveInvType();
                            discountInvoice.Invoice.CorrectiveInv.IICRef = summaryRequest.IKOF;
                            discountInvoice.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(summaryRequest.DATUM_RACUNA);
                            // When the summary answer was one of the connection errors, that text
                            // is passed to Fiskalizuj for the discount. The method then reports
                            // OFFLINE DISCOUNT whatever the discount send returns.
                            bool wasOffline = false;
                            if (response != "") wasOffline = true;
                            response = Micros.Fiskalizuj(discountInvoice, "M", response);
                            if (wasOffline) response = "OFFLINE DISCOUNT";
                            if (App.logging) App.Log("CalculateOrder() Disc>0 csf = total summary discount response:" + response, receipt.MICROS_ID);
                        }
                    }
                    else
                    {
                        response = "Orderi nisu u redu, molimo obavijestite administratora.";
                    }
                    return response;
                }
            }

            // Regular path: the rebuilt check is compared with the receipt by code, name,
            // discount, VAT rate and unit price. Lines that were dropped or fell in quantity go to
            // stornoOrders; new or grown lines go to orders.
            bool isSomethingToBeVoided = false;
            List<InvoiceItemType> orders = new List<InvoiceItemType>();
            List<InvoiceItemType> stornoOrders = new List<InvoiceItemType>();
            if (App.logging) App.Log("CalculateOrder() dataG else", receipt.MICROS_ID);
            // A fiscalized line with no receipt line of the same key was removed entirely, so a
            // storno line with the opposite quantity is made; for example, 2 fiscalized and none
            // on the receipt give Q -2. The other amounts are left to
            // MutualMethods.CalculateItemValues.
            foreach (var c in fiscalizedCheck)
            {
                if (!receipt.Invoice.Items.Any(a => a.C == c.C && a.N == c.N && a.R == c.R && a.VR == c.VR && a.UPA == c.UPA))
                {
                    isSomethingToBeVoided = true;
                    InvoiceItemType stornoItem = new InvoiceItemType();
                    stornoItem.C = c.C;
                    stornoItem.N = c.N;
                    stornoItem.R = c.R;
                    stornoItem.U = c.U;
                    stornoItem.VR = c.VR;
                    stornoItem.Q = c.Q * -1;
                    stornoItem.UPA = c.UPA;
                    MutualMethods.CalculateItemValues(1, stornoItem, false);
                    stornoItem.RR = false;
                    stornoItem.RRSpecified = true;
                    stornoItem.VASpecified = true;
                    stornoItem.VRSpecified = true;
                    stornoOrders.Add(stornoItem);
                }
            }
            if (App.logging) App.Log("CalculateOrder() dataG else stornoItem", receipt.MICROS_ID);

            foreach (var item in receipt.Invoice.Items)
            {
                // When the receipt has the same key with a lower quantity, the difference is
                // stornoed; for example, 3 fiscalized and 1 on the receipt give Q 1 - 3 = -2 and
                // PA = UPA × -2. Equal quantities fall through both branches and send nothing.
                if (fiscalizedCheck.Any(c => c.C == item.C && c.N == item.N && c.R == item.R && c.VR == item.VR && c.UPA == item.UPA && c.Q > item.Q))
                {
                    if (App.logging) App.Log("CalculateOrder() dataG else stornoItem " + item.N, receipt.MICROS_ID);
                    isSomethingToBeVoided = true;
                    var previousItem = fiscalizedCheck.Where(c => c.C == item.C && c.N == item.N && c.R == item.R && c.VR == item.VR && c.UPA == item.UPA && c.Q > item.Q).FirstOrDefault();
                    InvoiceItemType InvoiceItem = new InvoiceItemType();
                    InvoiceItem.C = previousItem.C;
                    InvoiceItem.N = previousItem.N;
                    InvoiceItem.R = previousItem.R;
                    InvoiceItem.U = previousItem.U;
                    InvoiceItem.VR = previousItem.VR;
                    InvoiceItem.Q = item.Q - previousItem.Q;
                    // The double difference is written with App.ci and read back through
                    // parseDecimalTotal before the amounts are derived from it.
                    InvoiceItem.Q = (double)MutualMethods.parseDecimalTotal(InvoiceItem.Q.ToString(App.ci));
                    InvoiceItem.UPA = previousItem.UPA;
                    // UPB removes VAT and the line discount from UPA: UPA / ((1 + VR/100) × (1 -
                    // R/100)). VA is the VAT contained in PA, PA × (1 - 1/(1 + VR/100)), so at VR
                    // 21 a PA of -12.10 gives VA -2.10 and PB -10.00.
                    InvoiceItem.UPB = InvoiceItem.UPA / ((1 + (InvoiceItem.VR == 0 ? 0 : (InvoiceItem.VR / 100))) * (1 - (InvoiceItem.R == 0 ? 0 : (InvoiceItem.R / 100))));
                    InvoiceItem.PA = InvoiceItem.UPA * (decimal)InvoiceItem.Q;
                    InvoiceItem.VA = InvoiceItem.PA * (1 - (1 / (1 + (InvoiceItem.VR == 0 ? 0 : (InvoiceItem.VR / 100)))));
                    InvoiceItem.PB = InvoiceItem.PA - InvoiceItem.VA;
                    InvoiceItem.RR = false; //po defaultu je to false ne ide false da se salje
                    InvoiceItem.RRSpecified = true;
                    InvoiceItem.VASpecified = true;
                    InvoiceItem.VRSpecified = true;

                    stornoOrders.Add(InvoiceItem);
                    // Each reduction line is also written to the log as JSON.
                    var json = JsonConvert.SerializeObject(InvoiceItem);
                    App.Log(json, "json1", true);
                }
                else if (fiscalizedCheck.Any(c => c.C == item.C && c.N == item.N && c.R == item.R && c.VR == item.VR && c.UPA == item.UPA && c.Q < item.Q) || !fiscalizedCheck.Any(c => c.C == item.C && c.N == item.N && c.R == item.R && c.VR == item.VR && c.UPA == item.UPA))
                {
                    // A grown line, or a line the fiscalized check lacks, needs a new order, and
                    // newGroup records that one exists.
                    newGroup = true;
                    var previousItem = fiscalizedCheck.Where(c => c.C == item.C && c.N == item.N && c.R == item.R && c.VR == item.VR && c.UPA == item.UPA && c.Q < item.Q).FirstOrDefault();
                    InvoiceItemType InvoiceItem = new InvoiceItemType();
                    // A brand-new line is the receipt's own item object, so the normalization
                    // below also changes that receipt item. A grown line gets only the added
                    // quantity; for example, 1 fiscalized and 3 on the receipt give Q 2.
                    if (previousItem == null)
                    {
                        InvoiceItem = item;
                    }
                    else
                    {
                        InvoiceItem.C = previousItem.C;
                        InvoiceItem.N = previousItem.N;
                        InvoiceItem.R = previousItem.R;
                        InvoiceItem.U = previousItem.U;
                        InvoiceItem.VR = previousItem.VR;
                        InvoiceItem.Q = item.Q - previousItem.Q;
                        InvoiceItem.Q = (double)MutualMethods.parseDecimalTotal(InvoiceItem.Q.ToString(App.ci));
                        InvoiceItem.UPA = previousItem.UPA;
                        InvoiceItem.UPB = InvoiceItem.UPA / ((1 + (InvoiceItem.VR == 0 ? 0 : (InvoiceItem.VR / 100))) * (1 - (InvoiceItem.R == 0 ? 0 : (InvoiceItem.R / 100))));
                        InvoiceItem.PA = InvoiceItem.UPA * (decimal)InvoiceItem.Q;
                        InvoiceItem.VA = InvoiceItem.PA * (1 - (1 / (1 + (InvoiceItem.VR == 0 ? 0 : (InvoiceItem.VR / 100)))));
                        InvoiceItem.PB = InvoiceItem.PA - InvoiceItem.VA;
                        InvoiceItem.VASpecified = true;
                        InvoiceItem.VRSpecified = true;
                        InvoiceItem.RR = false; //po defaultu je to false ne ide false da se salje
                        InvoiceItem.RRSpecified = true;
                    }
                    orders.Add(InvoiceItem);
                }
            }

            if (App.logging) App.Log("CalculateOrder() dataG else order ordersCount", receipt.MICROS_ID);
            // Both lists get the same format-and-parse normalization as the summary lines before
            // any invoice is built from them.
            if (orders.Count > 0)
            {
                foreach (var InvoiceItems in orders)
                {
                    InvoiceItems.UPB = Micros.ParseDecimal((InvoiceItems.UPB).ToString(culture));
                    InvoiceItems.UPA = Micros.ParseDecimal((InvoiceItems.UPA).ToString(culture));
                    InvoiceItems.PB = Micros.ParseDecimal((InvoiceItems.PB).ToString(culture));
                    InvoiceItems.PA = Micros.ParseDecimal((InvoiceItems.PA).ToString(culture));
                    InvoiceItems.VA = Micros.ParseDecimal((InvoiceItems.VA).ToString(culture));
                }
            }

            if (App.logging) App.Log("CalculateOrder() dataG else order stornoOrdersCount", receipt.MICROS_ID);
            if (stornoOrders.Count > 0)
            {
                foreach (var InvoiceItems in stornoOrders)
                {
                    InvoiceItems.UPB = Micros.ParseDecimal((InvoiceItems.UPB).ToString(culture));
                    InvoiceItems.UPA = Micros.ParseDecimal((InvoiceItems.UPA).ToString(culture));
                    InvoiceItems.PB = Micros.ParseDecimal((InvoiceItems.PB).ToString(culture));
                    InvoiceItems.PA = Micros.ParseDecimal((InvoiceItems.PA).ToString(culture));
                    InvoiceItems.VA = Micros.ParseDecimal((InvoiceItems.VA).ToString(culture));
                }
            }

            if (App.logging) App.Log("CalculateOrder() dataG else order stornoItem", receipt.MICROS_ID);

            // Storno step: each storno line is sent as a corrective invoice that refers to an
            // original order still holding that quantity of the item.
            if (isSomethingToBeVoided && stornoOrders.Count > 0)
            {
                if (App.logging) App.Log("CalculateOrder() dataG else anystorno", receipt.MICROS_ID);
                // Reading data here runs the grouping. remaining gets, per order and code, the
                // positive quantity plus the negative quantities of that code on the same order;
                // for example, K 3 and -1 on order 7 leave Q 2. Lines that net to zero are left
                // out.
                var positives = data.Where(a => a.K > 0).ToList();
                var negatives = data.Where(a => a.K < 0).ToList();
                List<InvoiceItemType> remaining = new List<InvoiceItemType>();
                foreach (var positive in positives)
                {
                    InvoiceItemType remainingItem = new InvoiceItemType();
                    remainingItem.C = positive.C;
                    remainingItem.UPA = positive.UPA.Value;
                    remainingItem.Q = (positive.K + negatives.Where(n => n.C == positive.C && n.INVNO == positive.INVNO).Sum(n => n.K)).Value;
                    if (remainingItem.Q != 0)
                    {
                        remainingItem.VR = positive.VR.Value;
                        remainingItem.INVNO = positive.INVNO.Value;
                        remainingItem.R = positive.R.Value;
                        remaining.Add(remainingItem);
                    }
                }

                // If some order's stored ITEM and QTY equal a storno line's name and absolute
                // quantity, the code first looks for one order that can take every storno line at
                // once.
                if (ordersSoFar.Where(a => stornoOrders.Any(s => a.ITEM == s.N && a.QTY == Convert.ToDecimal(Math.Abs(s.Q)))).Any())
                {
                    if (App.logging) App.Log("CalculateOrder() dataG else anystorno any", receipt.MICROS_ID);
                    var sameNameOrders = ordersSoFar.Where(a => stornoOrders.Any(s => a.ITEM == s.N)).ToList();
                    var invNo = -1;
                    // An order fits only when remaining has, for each storno line, a line on that
                    // order's INVNUM with the same code and the opposite quantity. The first
                    // fitting order ends the search; invNo stays -1 when none fits.
                    foreach (var match in sameNameOrders)
                    {
                        foreach (var s in stornoOrders)
                        {
                            if (!remaining.Where(n => n.INVNO == match.INVNUM).Any(x => x.C == s.C && x.Q == s.Q * -1))
                            {
                                invNo = -1;
                                break;
                            }
                            invNo = remaining.Where(n => n.INVNO == match.INVNUM && n.C == s.C && n.Q == s.Q * -1).FirstOrDefault().INVNO;
                        }
                        if (invNo != -1) break;
                    }
                    // A single CORRECTIVE invoice carries all storno lines and refers to the
                    // matched order's IKOF and issue date; noSummary is passed on.
                    if (invNo != -1)
                    {
                        var matchOrders = ordersSoFar.Where(a => a.INVNUM == invNo).FirstOrDefault();
                        RegisterInvoiceRequest correctiveRequest = Micros.CreateEmptyInvoice(stornoOrders, receipt, false, null);
                        correctiveRequest.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                        correctiveRequest.Invoice.CorrectiveInv = new CorrectiveInvType();
                        correctiveRequest.Invoice.CorrectiveInv.IICRef = matchOrders.IKOF;
                        correctiveRequest.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(matchOrders.DATUM_RACUNA);
                        if (noSummary) correctiveRequest.NoSummary = true;
                        response = Micros.Fiskalizuj(correctiveRequest, "M", "");
                    }
                    else
                    {
                        // Otherwise, the storno quantities are split over several orders. Lines
                        // are sorted by ascending Q, so the largest reductions are placed first.
                        stornoOrders = stornoOrders.OrderBy(a => a.Q).ToList();
                        List<Vote> goldenList = new List<Vote>();
                        int voteId = 0;
                        foreach (var s in stornoOrders)
                        {
                            // left walks down from the storno quantity in steps of 1, while leftX
                            // is what still has to be placed. At each step, an order whose
                            // remaining quantity of the code equals left exactly, and that is not
                            // yet used for this line, gets a vote for a line of -left. For
                            // example, storno -3 with order 5 holding 2 and order 8 holding 1: 3
                            // finds none, 2 votes order 5 leaving 1, and 1 votes order 8 leaving
                            // 0.
                            double left = Math.Abs(s.Q);
                            double leftX = Math.Abs(s.Q);
                            List<int> invoiceNumbers = new List<int>();

                            while (leftX > 0 && left > 0)
                            {
                                var currentStorno = new InvoiceItemType();
                                currentStorno.C = s.C;
                                currentStorno.N = s.N;
                                currentStorno.R = s.R;
                                currentStorno.U = s.U;
                                currentStorno.VR = s.VR;
                                currentStorno.Q = left * -1;
                                currentStorno.UPA = s.UPA;
                                currentStorno.UPB = currentStorno.UPA / ((1 + (currentStorno.VR == 0 ? 0 : (currentStorno.VR / 100))) * (1 - (currentStorno.R == 0 ? 0 : (currentStorno.R / 100))));
                                currentStorno.PA = currentStorno.UPA * Micros.ParseDecimalTotal(currentStorno.Q.ToString(App.ci));
                                currentStorno.VA = currentStorno.PA * (1 - (1 / (1 + (currentStorno.VR == 0 ? 0 : (currentStorno.VR / 100)))));
                                currentStorno.PB = currentStorno.PA - currentStorno.VA;
                                currentStorno.VASpecified = true;
                                currentStorno.VRSpecified = true;
                                currentStorno.RR = false; //po defaultu je to false ne ide false da se salje
                                currentStorno.RRSpecified = true;
                                // Matching compares double quantities for exact equality, so an
                                // order only qualifies when its remaining quantity is precisely
                                // left.
                                if (remaining.Any(o => o.C == s.C && o.Q == left && !invoiceNumbers.Contains(o.INVNO)))
                                {
                                    var invoices = remaining.Where(o => o.C == s.C && o.Q == left && !invoiceNumbers.Contains(o.INVNO)).ToList();
                                    currentStorno.Q = (double)(Micros.ParseDecimalTotal(left.ToString(App.ci)) * -1);
                                    voteId++;
                                    foreach (var i in invoices)
                                    {
                                        var vote = new Vote();
                                        vote.id = voteId;
                                        vote.item = currentStorno;
                                        vote.inv = i.INVNO;
                                        vote.count = 1.0m;
                                        // Only the first matching order gets the candidate line,
                                        // because afterwards goldenList already holds that object.
                                        // The vote is also refused if it would place more than
                                        // leftX.
                                        if (!goldenList.Any(a => a.item == currentStorno) && currentStorno.Q * -1 <= leftX)
                                        {
                                            leftX += currentStorno.Q;
                                            goldenList.Add(vote);
                                            invoiceNumbers.Add(i.INVNO);
                                        }
                                    }
                                    left--;
                                }
                                else
                                {
                                    left--;
                                }
                            }
                        }
                        //GoldenList skuplja nazad one stavke koje se mogu pokriti
                        var invNumbers = goldenList.GroupBy(a => a.inv).Select(g => g.FirstOrDefault()).OrderByDescending(a => a.count).ToList().Select(a => a.inv).Distinct().ToList();
                        decimal unija = 0;
                        foreach (var i in invNumbers)
                        {
                            // Orders whose voted lines are all zero-valued get no invoice. No more
                            // invoices are sent once the totals accumulated in unija equal the
                            // summed storno PA.
                            if (!goldenList.Where(a => a.inv == i).All(b => b.item.PA == 0))
                            {
                                if (stornoOrders.Sum(a => (decimal?)a.PA) != unija)
                                {

                                    List<InvoiceItemType> stornoLines = goldenList.Where(a => a.inv == i).Select(b => b.item).ToList();
                                    var matchOrder = ordersSoFar.Where(a => a.INVNUM == i).FirstOrDefault();
                                    RegisterInvoiceRequest correctiveRequest = Micros.CreateEmptyInvoice(stornoLines, receipt, false, null);
                                    correctiveRequest.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                                    correctiveRequest.Invoice.CorrectiveInv = new CorrectiveInvType();
                                    correctiveRequest.Invoice.CorrectiveInv.IICRef = matchOrder.IKOF;
                                    correctiveRequest.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(matchOrder.DATUM_RACUNA);
                                    if (noSummary) correctiveRequest.NoSummary = true;
                                    if (App.logging) App.Log("CalculateOrder() else corrective", receipt.MICROS_ID);
                                    // response keeps only the answer for the last corrective
                                    // invoice sent.
                                    response = Micros.Fiskalizuj(correctiveRequest, "M", "");
                                    if (App.logging) App.Log("CalculateOrder() else corrective1", receipt.MICROS_ID);
                                    unija += correctiveRequest.Invoice.TotPrice;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // When no order matches a storno line by name and quantity, the same voting
                    // runs, but the step-down search is used only for whole quantities.
                    if (App.logging) App.Log("CalculateOrder() dataG else anystorno else", receipt.MICROS_ID);
                    stornoOrders = stornoOrders.OrderBy(a => a.Q).ToList();
                    List<Vote> goldenList = new List<Vote>();
                    int voteId = 0;
                    foreach (var s in stornoOrders)
                    {
                        double left = Math.Abs(s.Q);
                        double leftX = Math.Abs(s.Q);
                        List<int> invoiceNumbers = new List<int>();
                        // left % 1 == 0 separates whole quantities, which use the step-down
                        // search, from fractional ones handled below.
                        if (left % 1 == 0)
                        {
                            while (leftX > 0 && left > 0)
                            {
                                var currentStorno = new InvoiceItemType();
                                currentStorno.C = s.C;
                                currentStorno.N = s.N;
                                currentStorno.R = s.R;
                                currentStorno.U = s.U;
                                currentStorno.VR = s.VR;
                                currentStorno.Q = left * -1;
                                currentStorno.UPA = s.UPA;
                                currentStorno.UPB = currentStorno.UPA / ((1 + (currentStorno.VR == 0 ? 0 : (currentStorno.VR / 100))) * (1 - (currentStorno.R == 0 ? 0 : (currentStorno.R / 100))));
                                currentStorno.PA = currentStorno.UPA * Micros.ParseDecimalTotal(currentStorno.Q.ToString(App.ci));
                                currentStorno.VA = currentStorno.PA * (1 - (1 / (1 + (currentStorno.VR == 0 ? 0 : (currentStorno.VR / 100)))));
                                currentStorno.PB = currentStorno.PA - currentStorno.VA;
                                currentStorno.VASpecified = true;
                                currentStorno.VRSpecified = true;
                                currentStorno.RR = false; //po defaultu je to false ne ide false da se salje
                                currentStorno.RRSpecified = true;
                                if (remaining.Any(o => o.C == s.C && o.Q == left && !invoiceNumbers.Contains(o.INVNO)))
                                {
                                    var invoices = remaining.Where(o => o.C == s.C && o.Q == left && !invoiceNumbers.Contains(o.INVNO)).ToList();
                                    currentStorno.Q = (double)(Micros.ParseDecimalTotal(left.ToString(App.ci)) * -1);
                                    voteId++;
                                    foreach (var i in invoices)
                                    {
                                        var vote = new Vote();
                                        vote.id = voteId;
                                        vote.item = currentStorno;
                                        vote.inv = i.INVNO;
                                        vote.count = 1.0m;
                                        if (!goldenList.Any(a => a.item == currentStorno) && currentStorno.Q * -1 <= leftX)
                                        {
                                            leftX += currentStorno.Q;
                                            goldenList.Add(vote);
                                            invoiceNumbers.Add(i.INVNO);
                                        }
                                    }
                                    left--;
                                }
                                else
                                {
                                    left--;
                                }
                            }
                        }
                        else
                        {
                            // Fractional quantity: the quantities are logged first. Only when left
                            // equals the total remaining quantity of that code across orders are
                            // those remaining lines turned into storno lines with negated Q, each
                            // voted to its own order. For example, -1.5 over 1.0 on order 3 and
                            // 0.5 on order 4 gives lines -1.0 and -0.5. Otherwise, nothing is
                            // placed for this line.
                            App.Log($"{left} - {remaining.Where(a => a.C == s.C).Sum(a => a.Q)} - greska", receipt.MICROS_ID, true);
                            if (left == remaining.Where(a => a.C == s.C).Sum(a => a.Q))
                            {
                                foreach (var ordersS in remaining.Where(a => a.C == s.C))
                                {
                                    ordersS.C = s.C;
                                    ordersS.N = s.N;
                                    ordersS.R = s.R;
                                    ordersS.U = s.U;
                                    ordersS.VR = s.VR;
                                    ordersS.Q *= -1;
                                    ordersS.UPA = s.UPA;
                                    ordersS.PA = ordersS.UPA * Micros.ParseDecimalTotal(ordersS.Q.ToString(App.ci));
                                    // Entries of remaining are changed in place here, so a later
                                    // storno line of the same code sees their negated quantities.
                                    MutualMethods.CalculateItemValues(3, ordersS, false);
                                    ordersS.VASpecified = true;
                                    ordersS.VRSpecified = true;
                                    ordersS.RR = false;
                                    ordersS.RRSpecified = true;
                                    Vote vote = new Vote();
                                    vote.id = voteId;
                                    vote.item = ordersS;
                                    vote.inv = ordersS.INVNO;
                                    vote.count = 1.0m;
                                    goldenList.Add(vote);
                                    invoiceNumbers.Add(ordersS.INVNO);
                                }
                            }
                        }
                    }
                    // A difference between the storno total and the voted total is only logged;
                    // corrective invoices are still sent for what was placed.
                    var sumStorno = stornoOrders.Sum(a => a.PA);
                    var sumVote = goldenList.Sum(a=>a.item.PA);
                    if(sumStorno != sumVote)
                    {
                        App.Log("suma koja se voiduje nije tacna", "CalculateOrder+", true);
                    }
                    // Sends one corrective invoice per voted order, with the same zero-value and
                    // running-total checks as in the split above.
                    var invNumbers = goldenList.GroupBy(a => a.inv).Select(g => g.FirstOrDefault()).OrderByDescending(a => a.count).ToList().Select(a => a.inv).Distinct().ToList();
                    decimal unija = 0;
                    foreach (var i in invNumbers)
                    {
                        if (!goldenList.Where(a => a.inv == i).All(b => b.item.PA == 0))
                        {
                            if (stornoOrders.Sum(a => (decimal?)a.PA) != unija)
                            {
                                List<InvoiceItemType> stornoLines = goldenList.Where(a => a.inv == i).Select(b => b.item).ToList();
                                var matchOrder = ordersSoFar.Where(a => a.INVNUM == i).FirstOrDefault();
                                RegisterInvoiceRequest correctiveRequest = Micros.CreateEmptyInvoice(stornoLines, receipt, false, null);
                                correctiveRequest.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                                correctiveRequest.Invoice.CorrectiveInv = new CorrectiveInvType();
                                correctiveRequest.Invoice.CorrectiveInv.IICRef = matchOrder.IKOF;
                                correctiveRequest.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(matchOrder.DATUM_RACUNA);
                                if (noSummary) correctiveRequest.NoSummary = true;
                                if (App.logging) App.Log("CalculateOrder() else corrective", receipt.MICROS_ID);
                                response = Micros.Fiskalizuj(correctiveRequest, "M", "");
                                if (App.logging) App.Log("CalculateOrder() else corrective1", receipt.MICROS_ID);
                                unija += correctiveRequest.Invoice.TotPrice;
                            }
                        }
                    }
                }
                // If the last corrective answer says the order was not fully stornoed, the check's
                // orders are printed and that text is returned before any new order is sent.
                if (response == "Order nije u potpunosti storniran. Molimo provjerite ordere.")
                {
                    PrinterSettings.PrintOrders(receipt.MICROS_ID);
                    return response;
                }
            }
            if (App.logging) App.Log("CalculateOrder() dataG else order stornoItem anystorno", receipt.MICROS_ID);
            // New or grown lines go out as one new order carrying the receipt's Storno_ref. The
            // Fiskalizuj result is not kept, so the returned text reflects the storno step.
            if (newGroup && orders.Count > 0)
            {
                if (App.logging) App.Log("CalculateOrder() dataG else order stornoItem anyorder precreate", receipt.MICROS_ID);
                var finalRequest = Micros.CreateEmptyInvoice(orders, receipt, false, null);
                if (App.logging) App.Log("CalculateOrder() dataG else order stornoItem anyorder created", receipt.MICROS_ID);
                finalRequest.Storno_ref = receipt.Storno_ref;
                if (noSummary) finalRequest.NoSummary = true;
                if (App.logging) App.Log("CalculateOrder() anyOrder", receipt.MICROS_ID);

                Micros.Fiskalizuj(finalRequest, "M", "");
                if (App.logging) App.Log("CalculateOrder() anyOrder", receipt.MICROS_ID);
                if (response == "Order nije u potpunosti storniran. Molimo provjerite ordere.")
                {
                    response = "Storno order nije ispravan, dok je obicni order fiskalizovan.";
                }
                // The order is printed when finalOrder is set and App.PIB is non-empty, or when it
                // is an ORDER S request, unless avoidPrint is set.
                if ((finalOrder && App.PIB != "") || finalRequest.Storno_ref == "ORDER S")
                {
                    if (!avoidPrint)
                        PrinterSettings.PrintReceipt(finalRequest, false, "yes", false);
                }
            }
            if (App.logging) App.Log("CalculateOrder() dataG else order stornoItem anyorder", receipt.MICROS_ID);
            // The result is empty when no storno invoice was sent; otherwise it is the answer to
            // the last one.
            return response;
        }
    }
}
