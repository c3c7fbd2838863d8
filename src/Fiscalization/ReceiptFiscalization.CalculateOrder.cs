/*
 * Reconciles what has already been fiscalized for a check with the receipt now on the register,
 * and fiscalizes only the difference. CalculateOrder loads the check's earlier fiscal requests
 * from FiscalContext and rebuilds the fiscalized item list from them through
 * Micros.GetCheckFromOrders and Micros.Desegment, netting voids and rebates into it. It then
 * passes that list and the receipt items to CheckCalculator.CalculateChanges. Removed quantities
 * become negative storno lines, which are placed either all on one earlier invoice whose amount
 * matches or spread over several invoices through a list of votes, and each group is sent as a
 * CORRECTIVE invoice that references the original IKOF. Added quantities go into one new invoice,
 * sent after every corrective invoice. Printing depends on finalOrder, avoidPrint, the receipt's
 * Storno_ref and App.PIB.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using eFiscal.Shared;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using System.Windows.Forms;
using eFiscal.Shared.Models.Misc;
using eFiscal.Shared.Fiscal;

namespace eFiscalTray.Fiscalization
{
    public static partial class ReceiptFiscalization
    {
        /// <summary>
        /// Compares the already fiscalized requests of a check with the current receipt items and
        /// fiscalizes the difference: corrective invoices for removed or discounted items, one new
        /// invoice for added items. Returns "" when nothing was sent or nothing failed, otherwise
        /// the errors of voiding a cancelled check's invoices, or the last message returned by
        /// Micros.Fiskalizuj.
        /// </summary>
        public static string CalculateOrder(RegisterInvoiceRequest receipt, bool finalOrder, bool noSummary = false, bool roomStorno = false, bool avoidPrint = false, bool amountFix = false, bool includeSummarized = false)
        {
            // Used as the complement of a rebate percentage when a rebate is moved onto another
            // line: a rebate line with R 30 gives that line R = 100 - 30 = 70.
            var fullPercent = 100;
            // Culture used at the end to format each amount before Micros.ParseDecimal parses it
            // back.
            var ci = App.ci;
            // Its fiscRequests are the stored earlier requests that are queried below.
            var context = new FiscalContext(false);
            var reg = ""; // Za gresku prilikom storniranja..
            var code = App.code;
            if (App.logging)
                App.Log("CalculateOrder()", receipt.MICROS_ID);
            List<FiscalRequest> requests;
            // Keeps requests of this check only (ORG, ORGJED and REV equal to MICROS_ID, MICROS_NO
            // and RevID) that carry both IKOF and ENUCODE, are not SUBSEQUENT and are not
            // summaries. Without amountFix, requests on tables ROOM or PM are dropped unless their
            // table equals receipt.TableNo or the receipt's Group contains "VOID CLOSED CHECK".
            // Requests that already have a SUMMARY_REF are kept only when includeSummarized is
            // true.
            requests = context.fiscRequests.Where(a => a.ORG == receipt.MICROS_ID && a.ORGJED == receipt.MICROS_NO && a.REV == receipt.RevID && (a.STORNO_REF == null || a.STORNO_REF != "SUMMARY") && a.INVTYPE != null && a.SUBSEQUENT == false && a.INVTYPE != "SUMMARY" && ((!amountFix && a.TABLE_NUMBER != "ROOM" && a.TABLE_NUMBER != "PM") || amountFix || a.TABLE_NUMBER == receipt.TableNo || receipt.Group.Contains("VOID CLOSED CHECK")) && a.IKOF != null && ((a.SUMMARY_REF == null && !includeSummarized) || includeSummarized) && a.ENUCODE != null).ToList();
            // A negative net over the found requests sends nothing. Example: requests of 10 and
            // -15 sum to -5, so "" is returned at once.
            if (requests.Sum(o => o.AMOUNT) < 0)
            {
                return "";
            }
            // The receipt takes the table number of the first request that has one, so every
            // invoice built from receipt below carries the table of the earlier ones.
            if (requests.Any(o => o.TABLE_NUMBER != null))
            {
                receipt.TableNo = requests.FirstOrDefault(o => o.TABLE_NUMBER != null).TABLE_NUMBER;
            }
            if (requests == null && App.logging)
                App.Log("CalculateOrder() ooo null", receipt.MICROS_ID);
            if (App.logging)
                App.Log("CalculateOrder() ooo", receipt.MICROS_ID);
            // A receipt with no items means the whole check is cancelled. Its earlier voided
            // invoices (INVOICE that are not subsequent, or ORDER S) are stornoed first, and only
            // what is still paid is kept for the comparison below.
            if (receipt.Invoice.Items.Count() == 0)
            {
                var voidedChecks = requests.Where(b => b.Status == eFiscal.Shared.Models.Status.Voided && ((b.INVTYPE == "INVOICE" && b.SUBSEQUENT == false) || b.INVTYPE == "ORDER S") && b.IKOF != null && b.ENUCODE != null).ToList();

                if (voidedChecks.Count == 0 && App.logging)
                    App.Log("CalculateOrder() voidedChecks null", receipt.MICROS_ID);

                if (App.logging)
                    App.Log("CalculateOrder() voidedCh", receipt.MICROS_ID);

                if (voidedChecks.Where(a => a.IKOF == null).Sum(o => o.AMOUNT) != 0 || voidedChecks.Any(o => o.ENUCODE == null))
                {
                    if (App.logging)
                        App.Log("CalculateOrder() voidedCh if", receipt.MICROS_ID);
                    // A failure while resending is only logged, with the inner exception's message
                    // when there is one, and processing continues with the voiding below.
                    try
                    {
                        MutualMethods.ReSendAsync(false);
                    }
                    catch (Exception ev)
                    {
                        if (ev.InnerException != null)
                            App.Log("CalculateOrder.StornoChecks: " + ev.Message + " - " + ev.InnerException.Message, "");
                        else
                            App.Log("CalculateOrder.StornoChecks: " + ev.Message, "");
                    }
                }

                if (App.logging)
                    App.Log("CalculateOrder() voidedCh else", receipt.MICROS_ID);

                // Same selection as voidedChecks, taken again after the resend attempt.
                var tobeVoided = requests.Where(b => b.Status == eFiscal.Shared.Models.Status.Voided && ((b.INVTYPE == "INVOICE" && b.SUBSEQUENT == false) || b.INVTYPE == "ORDER S") && b.IKOF != null && b.ENUCODE != null).ToList();
                if (App.logging)
                    App.Log("CalculateOrder() voidedCh tbv", receipt.MICROS_ID);
                // A non-empty result from StornoRequests is returned to the caller at once, so no
                // difference invoices are sent for a check whose voiding did not succeed.
                var toBeVoidedErr = MutualMethods.StornoRequests(tobeVoided, receipt.Operator, receipt);
                if (App.logging)
                    App.Log("CalculateOrder() toBeVoidedErr:" + toBeVoidedErr, receipt.MICROS_ID);
                if (toBeVoidedErr != "")
                    return toBeVoidedErr;

                // After voiding, only Paid requests and Nofiscal requests with PAYTYPE 3 remain,
                // so the comparison sees only what still stands.
                requests = requests.Where(a => a.Status == eFiscal.Shared.Models.Status.Paid || (a.Status == eFiscal.Shared.Models.Status.Nofiscal && a.PAYTYPE == 3)).ToList();
            }
            else if (!requests.Any(p => p.Status != eFiscal.Shared.Models.Status.Paid) && !includeSummarized)
            {
                // When every request is Paid and summarized ones are not included, requests
                // described as "CloseCheck" are left out before the fiscalized items are rebuilt.
                requests = requests.Where(o => o.Description != "CloseCheck").ToList();
            }
            if (App.logging)
                App.Log("CalculateOrder() racoon", receipt.MICROS_ID);
            // Nothing fiscalized and nothing on the receipt leaves nothing to compare or send.
            if (requests.Count == 0 && receipt.Invoice.Items.Length == 0)
            {
                if (App.logging)
                    App.Log("CalculateOrder() voidedCh ooo count 0", receipt.MICROS_ID);
                return "";
            }

            // Rows sharing an IKOF collapse to the first one, so each fiscalized invoice counts
            // once when its items are rebuilt and when its AMOUNT is matched below; rabatRequests
            // is the same set restricted to RABAT requests.
            var orderRequests = requests.Where(o => o.INVTYPE != "SUMMARY").GroupBy(o => o.IKOF).Select(g => g.First()).ToList();
            var rabatRequests = requests.Where(o => o.INVTYPE != "SUMMARY" && o.RABAT).GroupBy(o => o.IKOF).Select(g => g.First()).ToList();

            if (App.logging)
                App.Log("CalculateOrder() data", receipt.MICROS_ID);
            // Each request is desegmented into buff lines, flattened two levels, and lines that
            // agree on every key field (code, rebate flag, name, invoice number, unit prices,
            // rate, amount, VAT rate, kind) are merged with their quantities summed. Example: two
            // lines of code 5 on invoice 12 with Q 1 and 2 become one line with Q 3. Lines with a
            // null INVNO are voided lines.
            var data = requests.Select(d => Micros.Desegment(d)).SelectMany(_ => _).SelectMany(_ => _).ToList()
                .GroupBy(o => new { o.C, o.RABAT, o.N, o.INVNO, o.UPA, o.UPB, o.R, o.PA, o.VR, o.vrsta }).Select(o => new buff { vrsta = o.Key.vrsta, R = o.Key.R, PA = o.Key.PA, INVNO = o.Key.INVNO, Q = o.Sum(s => s.Q), RABAT = o.Key.RABAT, UPA = o.Key.UPA, UPB = o.Key.UPB, C = o.Key.C, N = o.Key.N, VR = o.Key.VR }).ToList();

            if (App.logging)
                App.Log("CalculateOrder() dataG", receipt.MICROS_ID);
            // Items as fiscalized, built from one request per invoice; the voids and rebates below
            // are netted into this list before it is compared with the receipt.
            var fiscalizedCheck = Micros.GetCheckFromOrders(orderRequests);
            // R == 100 lines are voids. A void is netted into one matching sold line that has a
            // larger quantity, or else into the first line with the same code, and set to 0.
            // Example: sold 2 and void -1 gives 1.
            foreach (var voidedLine in fiscalizedCheck.Where(o => o.R == 100))
            {
                var soldLine = fiscalizedCheck.FirstOrDefault(p => p.C == voidedLine.C && p.Q > Math.Abs(voidedLine.Q));
                if (soldLine != null)
                {
                    soldLine.Q += voidedLine.Q;
                    voidedLine.Q = 0;
                }
                else
                {
                    var sameCodeLine = fiscalizedCheck.FirstOrDefault(p => p.C == voidedLine.C);
                    if (sameCodeLine != null)
                    {
                        sameCodeLine.Q += voidedLine.Q;
                        voidedLine.Q = 0;
                    }
                }
            }
            // Lines brought to zero by the netting above are dropped, so they do not show up as
            // fiscalized items.
            fiscalizedCheck = fiscalizedCheck.Where(o => o.Q != 0).ToList();
            // Rebate requests adjust fiscalizedCheck. A rebate item with R 0 either sets to 0 the
            // quantity of the line with the same code and the smallest PA, or, when no such line
            // exists, adds its quantity to the first RABAT line and recalculates it. A rebate item
            // with another R is moved onto the first undiscounted line of its code.
            if (rabatRequests.Any())
            {
                foreach (var rabatItem in Micros.GetCheckFromOrders(rabatRequests))
                {
                    if (rabatItem.R == 0)
                    {
                        if (fiscalizedCheck.Any(o => o.C == rabatItem.C))
                        {
                            fiscalizedCheck.OrderBy(s => s.PA).FirstOrDefault(o => o.C == rabatItem.C).Q = 0;
                        }
                        else if (fiscalizedCheck.Any(o => o.RABAT))
                        {
                            var rabatLine = fiscalizedCheck.FirstOrDefault(o => o.RABAT);
                            rabatLine.Q += rabatItem.Q;
                            MutualMethods.CalculateItemValues(4, rabatLine);
                        }
                    }
                    else
                    {
                        var undiscountedLine = fiscalizedCheck.FirstOrDefault(p => p.C == rabatItem.C && p.R == 0);
                        if (undiscountedLine != null)
                        {
                            // Example: a rebate item with R 80 and UPA 2 on a line with UPA 10
                            // gives that line R 20 and UPA 8 before CalculateItemValues
                            // recalculates its totals.
                            undiscountedLine.R = 100 - rabatItem.R;
                            undiscountedLine.UPA -= rabatItem.UPA;
                            MutualMethods.CalculateItemValues(1, undiscountedLine);
                        }
                    }
                }
            }
            // Copies created while data is being enumerated are collected here and added only
            // after the loop, because adding to a List during its foreach throws
            // InvalidOperationException.
            var splitItems = new List<buff>();

            // Rebates on voided closed checks are moved onto the article's line of an earlier
            // invoice in data, so the fiscalized quantities used to pick invoices reflect the
            // discounted price.
            if (requests.Any(o => o.RABAT && o.GROUP_CODE.Contains("VOID CLOSED CHECK")))
            {
                foreach (var rabatRequest in requests.Where(o => o.RABAT && o.GROUP_CODE.Contains("VOID CLOSED CHECK")))
                {
                    foreach (var rabatData in data.Where(o => o.INVNO == rabatRequest.INVNO))
                    {
                        // fiscalAmount is a line of the same code on another invoice, and
                        // voidedAmount is a line of that code with no invoice number; the first
                        // takes precedence.
                        var fiscalAmount = data.FirstOrDefault(o => o.C == rabatData.C && o.INVNO != null && o.INVNO != rabatData.INVNO);
                        var voidedAmount = data.FirstOrDefault(o => o.C == rabatData.C && o.INVNO == null);
                        if (fiscalAmount != null)
                        {
                            // The rebate is folded into the other invoice's line, and the rebate
                            // line is marked RABAT in vrsta.
                            fiscalAmount.R = fullPercent - rabatData.R;
                            fiscalAmount.UPA = fiscalAmount.UPA - rabatData.UPA;
                            rabatData.vrsta = "RABAT";
                        }
                        else if (voidedAmount != null)
                        {
                            // The voided line is split. Example: a rebate quantity 1 against a
                            // voided line of quantity 3 leaves 2 on it and adds a copy of quantity
                            // 1 that carries the rebated R and UPA.
                            var minus = MutualMethods.DeepCopy(voidedAmount);
                            minus.Q = Math.Abs((Double)rabatData.Q);
                            voidedAmount.Q -= minus.Q;
                            minus.R = fullPercent - rabatData.R;
                            minus.UPA = minus.UPA - rabatData.UPA;
                            rabatData.vrsta = "RABAT";
                            splitItems.Add(minus);
                        }
                    }
                }
            }
            data.AddRange(splitItems);
            // A voided line is netted into the first fiscalized line with the same code. Example:
            // fiscalized 3 and voided -1 leave 2 open on that invoice.
            foreach (var voidedData in data.Where(o => o.INVNO == null))
            {
                var fiscalAmount = data.FirstOrDefault(o => o.C == voidedData.C && o.INVNO != null);
                if (fiscalAmount != null)
                {
                    fiscalAmount.Q += voidedData.Q;
                    voidedData.Q = 0;
                }
            }
            // Voided lines that were netted, and lines fully cancelled, drop out before
            // fiscalItems is built from data.
            data = data.Where(p => p.Q != 0).ToList();
            // Lines with PA 0 are left out of the comparison, and the rest are merged by
            // MutualMethods.GroupItems.
            fiscalizedCheck = MutualMethods.GroupItems(fiscalizedCheck.Where(o => o.PA != 0).ToList());

            // newListOFOrders gathers positive lines for one new invoice, and stornoOrders gathers
            // negative lines for corrective invoices.
            var newListOFOrders = new List<InvoiceItemType>();
            var stornoOrders = new List<InvoiceItemType>();
            if (App.logging)
                App.Log("CalculateOrder() dataG else", receipt.MICROS_ID);
            // fiscalizedCheck is what was fiscalized and the receipt items are what should be. The result
            // lists added, removed and rebate-changed items.
            var differenceInChecks = CalculateOrderClass.CheckCalculator.CalculateChanges(fiscalizedCheck, receipt.Invoice.Items.ToList());

            // No added, removed or rebate-changed item means nothing is sent and "" is returned.
            if (differenceInChecks.AddedItems.Count == 0 && differenceInChecks.RemovedItems.Count == 0 && differenceInChecks.ChangedRebateItems.Count == 0)
            {
                return "";
            }
            foreach (var addedItem in differenceInChecks.AddedItems)
            {
                // The same code on both sides is handled as a price or rebate change against the
                // first removed item of that code, not as an independent add and remove.
                if (differenceInChecks.RemovedItems.Any(k => k.C == addedItem.C))
                {
                    var removedItem = differenceInChecks.RemovedItems.FirstOrDefault(f => f.C == addedItem.C);
                    // The surplus goes onto the new invoice at the added price, and the rest is
                    // treated as a change. Example: added 5 and removed 3 gives a new line of 2,
                    // with addedItem.Q cut to 3.
                    if (addedItem.Q > removedItem.Q)
                    {
                        var addedItemNewQ = new InvoiceItemType
                        {
                            C = addedItem.C,
                            N = addedItem.N,
                            R = addedItem.R,
                            U = addedItem.U,
                            VR = addedItem.VR,
                            Q = addedItem.Q - removedItem.Q,
                            UPA = addedItem.UPA,
                        };
                        MutualMethods.CalculateItemValues(1, addedItemNewQ);
                        newListOFOrders.Add(addedItemNewQ);
                        addedItem.Q = removedItem.Q;
                    }
                    // Negative line for the changed quantity at the added price, used either as a
                    // rebate correction or replaced by a plain new line.
                    var stornoItem = new InvoiceItemType
                    {
                        C = addedItem.C,
                        N = addedItem.N,
                        R = addedItem.R,
                        U = addedItem.U,
                        VR = addedItem.VR,
                        Q = addedItem.Q * -1,
                        UPA = addedItem.UPA,
                    };
                    MutualMethods.CalculateItemValues(1, stornoItem);
                    // Checks that the unit amount is a whole number of cents. Example: PA -7.50
                    // over Q -3 gives 2.50, so the rebate path runs; PA -10 over Q -3 gives
                    // 3.333..., so the else path runs.
                    if (stornoItem.PA / (Decimal)stornoItem.Q % 0.01M == 0)
                    {
                        // The covered quantity is taken off the removed item so it is not stornoed
                        // again at 300. The line becomes a RABAT line whose R is the complement,
                        // so R 20 becomes 80, and it is then recalculated.
                        removedItem.Q -= addedItem.Q;
                        stornoItem.RR = false;
                        stornoItem.RRSpecified = true;
                        stornoItem.VASpecified = true;
                        stornoItem.VRSpecified = true;
                        stornoItem.RSpecified = true;
                        stornoItem.RABAT = true;
                        stornoItem.R = 100 - stornoItem.R;
                        stornoItem.RSpecified = true;
                        MutualMethods.CalculateItemValues(4, stornoItem);
                        stornoOrders.Add(stornoItem);
                    }
                    else
                    {
                        // When the unit amount does not fall on whole cents, the changed quantity
                        // is instead sold again as a plain positive line at the added price on the
                        // new invoice.
                        var newItem = new InvoiceItemType
                        {
                            R = addedItem.R,
                            C = addedItem.C,
                            N = addedItem.N,
                            U = addedItem.U,
                            VR = addedItem.VR,
                            Q = addedItem.Q,
                        };
                        if (newItem.Q != 0)
                        {
                            newItem.UPA = addedItem.UPA;
                            MutualMethods.CalculateItemValues(1, newItem);
                            newItem.RR = false;
                            newItem.RRSpecified = true;
                            newItem.VASpecified = true;
                            newItem.VRSpecified = true;
                            newItem.RSpecified = true;

                            newListOFOrders.Add(newItem);
                        }
                    }
                }
                else
                {
                    // An added item with no removed counterpart goes onto the new invoice
                    // unchanged apart from the recalculation.
                    MutualMethods.CalculateItemValues(4, addedItem);
                    newListOFOrders.Add(addedItem);
                }
            }

            foreach (var item in differenceInChecks.RemovedItems.Where(o => o.Q != 0))
            {
                // The sign is forced negative whatever was stored: 2 and -2 both become -2.
                item.Q = Math.Abs(item.Q) * -1;
                MutualMethods.CalculateItemValues(4, item);
                stornoOrders.Add(item);
            }

            if (newListOFOrders.Count > 0)
            {
                foreach (var item in newListOFOrders)
                {
                    // Each amount is formatted in culture ci and parsed back by
                    // Micros.ParseDecimal before any invoice is built from these lines.
                    item.UPB = Micros.ParseDecimal(item.UPB.ToString(ci));
                    item.UPA = Micros.ParseDecimal(item.UPA.ToString(ci));
                    item.PB = Micros.ParseDecimal(item.PB.ToString(ci));
                    item.PA = Micros.ParseDecimal(item.PA.ToString(ci));
                    item.VA = Micros.ParseDecimal(item.VA.ToString(ci));
                }
            }
            if (stornoOrders.Count > 0)
            {
                foreach (var item in stornoOrders)
                {
                    item.UPB = Micros.ParseDecimal(item.UPB.ToString(ci));
                    item.UPA = Micros.ParseDecimal(item.UPA.ToString(ci));
                    item.PB = Micros.ParseDecimal(item.PB.ToString(ci));
                    item.PA = Micros.ParseDecimal(item.PA.ToString(ci));
                    item.VA = Micros.ParseDecimal(item.VA.ToString(ci));
                }
            }
            if (stornoOrders.Count > 0)
            {
                if (App.logging)
                    App.Log("CalculateOrder() dataG else anystorno", receipt.MICROS_ID);
                var fiscalData = data.Where(a => a.INVNO != null).ToList();
                var voidedLines = data.Where(p => p.INVNO == null).ToList();
                var fiscalItems = new List<InvoiceItemType>();
                foreach (var p in fiscalData)
                {
                    var fiscalItem = new InvoiceItemType();
                    fiscalItem.C = p.C;
                    fiscalItem.UPA = p.UPA.Value;
                    fiscalItem.UPB = p.UPB.Value;
                    fiscalItem.Q = (p.Q + voidedLines.Where(o => o.C == p.C).Sum(o => o.Q)).Value;
                    if (fiscalItem.Q != 0)
                    {
                        fiscalItem.VR = p.VR.Value;
                        fiscalItem.INVNO = p.INVNO.Value;
                        fiscalItem.R = p.R.Value;
                        fiscalItems.Add(fiscalItem);
                    }
                }

                // When one earlier invoice's AMOUNT equals the negated storno total, all storno
                // lines are first tried on that single invoice. Example: storno lines summing to
                // -12.00 match an invoice of 12.00.
                if (orderRequests.Where(o => o.AMOUNT == stornoOrders.Sum(s => s.PA) * -1).Any())
                {
                    if (App.logging)
                        App.Log("CalculateOrder() dataG else anystorno any", receipt.MICROS_ID);
                    var matchingRequests = orderRequests.Where(o => o.AMOUNT == stornoOrders.Sum(s => s.PA) * -1).ToList();
                    var invNo = -1;
                    foreach (var match in matchingRequests)
                    {
                        foreach (var s in stornoOrders)
                        {
                            // A matching invoice is used only if it has, for every storno line, a
                            // line of the same code with at least that quantity; otherwise the
                            // next matching invoice is tried.
                            if (!fiscalItems.Where(f => f.INVNO == match.INVNO).Any(f => f.C == s.C && f.Q >= Math.Abs(s.Q)))
                            {
                                invNo = -1;
                                break;
                            }
                            // Stays the INVNO of the matching request only when every storno
                            // line fits on it.
                            invNo = fiscalItems.Where(f => f.INVNO == match.INVNO && f.C == s.C).FirstOrDefault().INVNO;
                        }
                        if (invNo != -1)
                            break;
                    }
                    if (invNo != -1)
                    {
                        // One corrective invoice carries every storno line and references the IKOF
                        // and issue date of the chosen earlier request.
                        var correctedRequest = orderRequests.Where(o => o.INVNO == invNo).FirstOrDefault();
                        var correctiveInvoice = Micros.CreateEmptyInvoice(stornoOrders, receipt);
                        correctiveInvoice.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                        correctiveInvoice.Invoice.CorrectiveInv = new CorrectiveInvType();
                        correctiveInvoice.Invoice.CorrectiveInv.IICRef = correctedRequest.IKOF;
                        correctiveInvoice.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(correctedRequest.DATUM_RACUNA);
                        if (noSummary)
                            correctiveInvoice.NoSummary = true;
                        // reg holds the message Fiskalizuj returns; on the final order, and unless
                        // avoidPrint is set, the receipt and the recent orders for App.code are
                        // printed.
                        reg = Micros.Fiskalizuj(correctiveInvoice, "M");

                        if (finalOrder && !avoidPrint)
                        {
                            PrinterSettings.PrintReceipt(correctiveInvoice, false, "yes");
                            PrinterSettings.PrintRecentOrders(code);
                        }
                    }
                    else
                    {
                        // Ascending order by Q puts the largest removals first. Example: -3 is
                        // placed before -1.
                        stornoOrders = stornoOrders.OrderBy(o => o.Q).ToList();
                        var votes = new List<Vote>();
                        var counter = 0;
                        foreach (var s in stornoOrders)
                        {
                            // Storno lines with R 100 get no votes.
                            if (s.R != 100)
                            {
                                // left is the quantity tried on one invoice and amountLeft is what
                                // still needs a home. Example: removing 3 with invoices A holding
                                // 2 and B holding 1: left 3 fits nowhere; left 2 votes A for -2,
                                // leaving 1; at left 1, A already has a vote for this code, so B
                                // gets -1, leaving 0.
                                var left = Math.Abs(s.Q);
                                var amountLeft = Math.Abs(s.Q);
                                var invoiceNumbers = new List<int>();
                                while (amountLeft > 0 && left >= 0)
                                {
                                    var currentStorno = new InvoiceItemType();
                                    currentStorno.RABAT = s.RABAT;
                                    currentStorno.C = s.C;
                                    currentStorno.N = s.N;
                                    currentStorno.R = s.R;
                                    currentStorno.U = s.U;
                                    currentStorno.VR = s.VR;
                                    currentStorno.Q = left * -1;
                                    currentStorno.UPA = s.UPA;
                                    // Net unit price from the gross price, VAT rate and rebate.
                                    // Example: UPA 12.10, VR 21, R 0 gives 12.10 / 1.21 = 10.00.
                                    // VA then takes the VAT share of PA, so PA -12.10 gives VA
                                    // -2.10 and PB -10.00.
                                    currentStorno.UPB = (currentStorno.UPA / ((1 + (currentStorno.VR == 0 ? 0 : (currentStorno.VR / 100))) * (1 - (currentStorno.R == 0 ? 0 : (currentStorno.R / 100)))));
                                    currentStorno.PA = currentStorno.UPA * Micros.ParseDecimalTotal(currentStorno.Q.ToString(App.ci));
                                    currentStorno.VA = currentStorno.PA * (1 - (1 / (1 + (currentStorno.VR == 0 ? 0 : (currentStorno.VR / 100)))));
                                    currentStorno.PB = currentStorno.PA - currentStorno.VA;
                                    currentStorno.VASpecified = true;
                                    currentStorno.VRSpecified = true;
                                    currentStorno.RSpecified = true;
                                    currentStorno.RR = false;
                                    currentStorno.RRSpecified = true;

                                    if (fiscalItems.Any(f => f.C == s.C && f.Q >= left))
                                    {
                                        var candidates = fiscalItems.Where(f => f.C == s.C && f.Q >= left).ToList();
                                        currentStorno.Q = (double)(Micros.ParseDecimalTotal(left.ToString(App.ci)) * -1);
                                        counter++;

                                        foreach (var candidate in candidates)
                                        {
                                            var v = new Vote();
                                            v.id = counter;
                                            v.item = currentStorno;
                                            v.inv = candidate.INVNO;
                                            v.count = 1.0M;
                                            // An invoice receives at most one vote per code, and a
                                            // vote is taken only while its quantity still fits
                                            // within amountLeft.
                                            if (!votes.Any(p => p.inv == candidate.INVNO && p.item.C == currentStorno.C) && currentStorno.Q * -1 <= amountLeft)
                                            {
                                                amountLeft = amountLeft + currentStorno.Q;
                                                votes.Add(v);
                                                invoiceNumbers.Add(candidate.INVNO);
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
                        }

                        // Takes the first vote of each id, orders them by PA descending and keeps
                        // their distinct invoice numbers. Because storno PA is negative, the
                        // smallest refunds come first: -2 before -10.
                        var orderedVotes = votes.GroupBy(o => o.id).Select(o => o.FirstOrDefault()).OrderByDescending(o => o.item.PA).ToList().Select(o => o.inv).Distinct().ToList();
                        var totalRefund = 0M;
                        foreach (var i in orderedVotes)
                        {
                            // An invoice is skipped when all its voted items have CbAutoRb set.
                            if (!votes.Where(o => o.inv == i).All(o => o.item.CbAutoRb == true))
                            {
                                // Further invoices are sent only while the refunded total differs
                                // from the storno total, which accumulates from each corrective
                                // invoice's TotPrice.
                                if (stornoOrders.Sum(o => o.PA) != totalRefund)
                                {
                                    // All voted items of this invoice go onto one corrective
                                    // invoice that references the earlier request with that INVNO.
                                    var receiptToProcess = votes.Where(o => o.inv == i).Select(o => o.item).ToList();
                                    var correctedRequest = orderRequests.Where(o => o.INVNO == i).FirstOrDefault();
                                    var correctiveInvoice = Micros.CreateEmptyInvoice(receiptToProcess, receipt);
                                    correctiveInvoice.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                                    correctiveInvoice.Invoice.CorrectiveInv = new CorrectiveInvType();
                                    correctiveInvoice.Invoice.CorrectiveInv.IICRef = correctedRequest.IKOF;
                                    correctiveInvoice.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(correctedRequest.DATUM_RACUNA);
                                    if (noSummary)
                                        correctiveInvoice.NoSummary = true;
                                    if (App.logging)
                                        App.Log("CalculateOrder() else corrective", receipt.MICROS_ID);
                                    reg = Micros.Fiskalizuj(correctiveInvoice, "M");
                                    if (App.logging)
                                        App.Log("CalculateOrder() else corrective1", receipt.MICROS_ID);
                                    // Printing here requires an empty message from Fiskalizuj and
                                    // a receipt whose Storno_ref is "ORDER S".
                                    if (reg == "" && receipt.Storno_ref == "ORDER S" && !avoidPrint)
                                    {
                                        PrinterSettings.PrintReceipt(correctiveInvoice, false, "yes");
                                    }
                                    totalRefund = totalRefund + correctiveInvoice.Invoice.TotPrice;
                                }
                            }
                        }
                    }
                }
                else
                {
                    if (App.logging)
                        App.Log("CalculateOrder() dataG else anystorno else", receipt.MICROS_ID);
                    // No invoice matches the total, so the storno lines are spread over invoices
                    // by votes as above, except that whole and fractional quantities are handled
                    // differently.
                    stornoOrders = stornoOrders.OrderBy(o => o.Q).ToList();
                    var votes = new List<Vote>();
                    var counter = 0;
                    foreach (var s in stornoOrders)
                    {
                        if (s.R != 100)
                        {
                            var left = Math.Abs(s.Q);
                            var amountLeft = Math.Abs(s.Q);
                            var invoiceNumbers = new List<int>();
                            // Whole quantities use the same step-down voting as the branch above.
                            if (left % 1 == 0)
                            {
                                while (amountLeft > 0 && left >= 0)
                                {
                                    var currentStorno = new InvoiceItemType();
                                    currentStorno.RABAT = s.RABAT;
                                    currentStorno.C = s.C;
                                    currentStorno.N = s.N;
                                    currentStorno.R = s.R;
                                    currentStorno.U = s.U;
                                    currentStorno.VR = s.VR;
                                    currentStorno.Q = left * -1;
                                    currentStorno.UPA = s.UPA;
                                    currentStorno.UPB = (currentStorno.UPA / ((1 + (currentStorno.VR == 0 ? 0 : (currentStorno.VR / 100))) * (1 - (currentStorno.R == 0 ? 0 : (currentStorno.R / 100)))));
                                    currentStorno.PA = currentStorno.UPA * Micros.ParseDecimalTotal(currentStorno.Q.ToString(App.ci));
                                    currentStorno.VA = currentStorno.PA * (1 - (1 / (1 + (currentStorno.VR == 0 ? 0 : (currentStorno.VR / 100)))));
                                    currentStorno.PB = currentStorno.PA - currentStorno.VA;
                                    currentStorno.VASpecified = true;
                                    currentStorno.VRSpecified = true;
                                    currentStorno.RSpecified = true;
                                    currentStorno.RR = false;
                                    currentStorno.RRSpecified = true;

                                    if (fiscalItems.Any(f => f.C == s.C && f.Q >= left))
                                    {
                                        var candidates = fiscalItems.Where(f => f.C == s.C && f.Q >= left).ToList();
                                        currentStorno.Q = (double)(Micros.ParseDecimalTotal(left.ToString(App.ci)) * -1);
                                        counter++;

                                        foreach (var candidate in candidates)
                                        {
                                            var v = new Vote();
                                            v.id = counter;
                                            v.item = currentStorno;
                                            v.inv = candidate.INVNO;
                                            v.count = 1.0M;
                                            if (!votes.Any(p => p.inv == candidate.INVNO && p.item.C == currentStorno.C) && currentStorno.Q * -1 <= amountLeft)
                                            {
                                                amountLeft = amountLeft + currentStorno.Q;
                                                votes.Add(v);
                                                invoiceNumbers.Add(candidate.INVNO);
                                                // Unlike the branch above, the voted quantity is
                                                // taken off the candidate, so a later storno line of
                                                // the same code cannot use it again.
                                                candidate.Q += currentStorno.Q;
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
                                // A fractional removal equal to the sum of the non-rebate lines of
                                // its code negates each of those lines in place and votes it to
                                // its own invoice. Example: removing 1.5 against lines of 1.0 and
                                // 0.5 gives -1.0 and -0.5.
                                if (left == fiscalItems.Where(a => a.RABAT == false && a.C == s.C).Sum(o => o.Q))
                                {
                                    foreach (var item in fiscalItems.Where(a => a.RABAT == false && a.C == s.C))
                                    {
                                        item.RABAT = s.RABAT;
                                        item.C = s.C;
                                        item.N = s.N;
                                        item.R = s.R;
                                        item.U = s.U;
                                        item.VR = s.VR;
                                        item.Q = item.Q * -1;
                                        item.UPA = s.UPA;
                                        // PA is set from the removed line's UPA and the negated
                                        // quantity, and CalculateItemValues then fills the
                                        // remaining amounts.
                                        item.PA = item.UPA * Micros.ParseDecimalTotal(item.Q.ToString(App.ci));
                                        MutualMethods.CalculateItemValues(3, item);
                                        item.VASpecified = true;
                                        item.VRSpecified = true;
                                        item.RSpecified = true;
                                        item.RR = false;
                                        item.RRSpecified = true;
                                        var v = new Vote();
                                        v.id = counter;
                                        v.item = item;
                                        v.inv = item.INVNO;
                                        v.count = 1.0M;
                                        votes.Add(v);
                                        invoiceNumbers.Add(item.INVNO);
                                    }
                                    continue;
                                }
                                else
                                {
                                    // Otherwise only the first non-rebate line of that code is
                                    // negated in full at the removed line's price and voted to its
                                    // invoice.
                                    var item = fiscalItems.FirstOrDefault(a => a.RABAT == false && a.C == s.C && s.Q < 0);
                                    if (item != null)
                                    {
                                        item.RABAT = s.RABAT;
                                        item.C = s.C;
                                        item.N = s.N;
                                        item.R = s.R;
                                        item.U = s.U;
                                        item.VR = s.VR;
                                        item.Q = item.Q * -1;
                                        item.UPA = s.UPA;
                                        item.PA = item.UPA * Micros.ParseDecimalTotal(item.Q.ToString(App.ci));
                                        MutualMethods.CalculateItemValues(3, item);
                                        item.VASpecified = true;
                                        item.VRSpecified = true;
                                        item.RSpecified = true;
                                        item.RR = false;
                                        item.RRSpecified = true;
                                        var v = new Vote();
                                        v.id = counter;
                                        v.item = item;
                                        v.inv = item.INVNO;
                                        v.count = 1.0M;
                                        votes.Add(v);
                                        invoiceNumbers.Add(item.INVNO);
                                    }
                                }
                            }
                        }
                    }
                    // A mismatch between the storno total and the voted total is only logged; the
                    // corrective invoices are still sent.
                    var stornoTotal = stornoOrders.Sum(o => o.PA);
                    var votesTotal = votes.Sum(o => o.item.PA);
                    if (stornoTotal != votesTotal)
                    {
                        App.Log("suma koja se voiduje nije tacna", "CalculateOrder+", true);
                    }

                    var orderedVotes = votes.GroupBy(o => o.id).Select(o => o.FirstOrDefault()).OrderByDescending(o => o.item.PA).ToList().Select(o => o.inv).Distinct().ToList();
                    var totalRefund = 0M;
                    foreach (var i in orderedVotes)
                    {
                        if (!votes.Where(o => o.inv == i).All(o => o.item.CbAutoRb == true))
                        {
                            if (stornoOrders.Sum(o => o.PA) != totalRefund)
                            {
                                var receiptToProcess = votes.Where(o => o.inv == i).Select(o => o.item).ToList();
                                var correctedRequest = orderRequests.Where(o => o.INVNO == i).FirstOrDefault();
                                var correctiveInvoice = Micros.CreateEmptyInvoice(receiptToProcess, receipt);
                                correctiveInvoice.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                                correctiveInvoice.Invoice.CorrectiveInv = new CorrectiveInvType();
                                correctiveInvoice.Invoice.CorrectiveInv.IICRef = correctedRequest.IKOF;
                                correctiveInvoice.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(correctedRequest.DATUM_RACUNA);
                                // In this branch a corrective invoice holding any rebate line is
                                // sent with Storno_ref "RABAT".
                                if (correctiveInvoice.Invoice.Items.Any(o => o.RABAT == true))
                                {
                                    correctiveInvoice.Storno_ref = ("RABAT");
                                }
                                if (noSummary)
                                    correctiveInvoice.NoSummary = true;
                                if (App.logging)
                                    App.Log("CalculateOrder() else corrective", receipt.MICROS_ID);
                                reg = Micros.Fiskalizuj(correctiveInvoice, "M");
                                if (App.logging)
                                    App.Log("CalculateOrder() else corrective1", receipt.MICROS_ID);
                                if (reg == "" && receipt.Storno_ref == "ORDER S" && !avoidPrint)
                                {
                                    PrinterSettings.PrintReceipt(correctiveInvoice, false, "yes");
                                }
                                totalRefund = totalRefund + correctiveInvoice.Invoice.TotPrice;
                            }
                        }
                    }
                }
                // On this particular message from Fiskalizuj, the check's orders are printed and
                // the message is returned before any new-items invoice is sent.
                if (reg == "Order nije u potpunosti storniran. Molimo provjerite ordere.")
                {
                    PrinterSettings.PrintOrders(receipt.MICROS_ID);
                    return reg;
                }
            }
            if (newListOFOrders.Count != 0)
            {
                // All added lines go onto one new invoice that inherits the receipt's Storno_ref.
                var addedItemsInvoice = Micros.CreateEmptyInvoice(newListOFOrders, receipt);
                addedItemsInvoice.Storno_ref = receipt.Storno_ref;
                if (noSummary)
                    addedItemsInvoice.NoSummary = true;
                if (App.logging)
                    App.Log("CalculateOrder() anyOrder", receipt.MICROS_ID);
                // The message from this call is not kept, so the value returned reflects only the
                // corrective invoices.
                Micros.Fiskalizuj(addedItemsInvoice, "M");
                if (App.logging)
                    App.Log("CalculateOrder() anyOrder", receipt.MICROS_ID);
                if (reg == "Order nije u potpunosti storniran. Molimo provjerite ordere.")
                    reg = "Storno order nije ispravan, dok je obicni order fiskalizovan.";
                // Printing happens on the final order when App.PIB is set, or for an "ORDER S"
                // invoice, and in both cases only without avoidPrint.
                if ((finalOrder && App.PIB != "") || addedItemsInvoice.Storno_ref == "ORDER S")
                {
                    if (!avoidPrint)
                    {
                        PrinterSettings.PrintReceipt(addedItemsInvoice, false, "yes");
                    }
                }
            }

            // "" when no corrective invoice was sent, or when the last one returned an empty
            // message.
            return reg;
        }
    }
}
