/*
 * Works out what has changed on a check since it was last fiscalized, and fiscalizes only that
 * change. Lines removed from the check or repriced go out as corrective invoices that reference an
 * earlier invoice, and added lines go out together on one new invoice. Stored requests for the
 * check are read from FiscalContext and rebuilt into the already-fiscalized lines with
 * GetCheckFromOrders. Their raw buff rows are netted against voids and discounts to learn what
 * each earlier invoice still holds. A first pass from the fiscalized side and a second from the
 * receipt side fill the reversal and addition lists; for an empty check the stored regular rows
 * first go to StornoRequests. Reversals are then placed on one covering invoice or spread over
 * several by a vote, and several steps mutate shared objects (receipt lines, checkSoFar lines,
 * mockStorno rows), so their order matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.Models;
using eFiscal.Shared.Models.Misc;

namespace eFiscalTray.Fiscalization
{
    public static partial class ReceiptFiscalization
    {
        /// <summary>
        /// Returns "" on success or when there is nothing to do, otherwise an error text.
        /// finalOrder and avoidPrint control printing, noSummary is copied onto every invoice built
        /// here, amountFix lifts the ROOM/PM table filter, and includeSummarized admits rows whose
        /// SUMMARY_REF is set. The receipt itself is modified: its TableNo, the PROCESSED flags of
        /// its lines, its item list on the discount path, and the amounts of lines reused as new
        /// orders.
        /// </summary>
        public static string CalculateOrderPre(RegisterInvoiceRequest receipt, bool finalOrder,
            bool noSummary = false, bool roomStorno = false, bool avoidPrint = false, bool amountFix = false, bool includeSummarized = false)
        {
            // This is the 100 against which a finalData row's R is flipped in the discount pass,
            // so R 20 becomes 80. R acts as a percentage, since the UPB formulas further down
            // divide it by 100.
            int total = 100;

            // Every amount is formatted with this culture before it is parsed back, so text and
            // parser agree on the decimal separator.
            var ci = App.ci;
            var fsc = new FiscalContext();
            string fiscalResult = "";
            // Used only to print recent orders after a single covering corrective.
            var code = App.code;
            var totalPrice = receipt.Invoice.TotPrice;
            
            var serializer = new XmlSerializer(typeof(RegisterInvoiceRequest));
            if (App.logging)
            {
                App.Log("CalculateOrder()", receipt.MICROS_ID);
            }
            // Loads this check's stored requests: rows with the same ORG, ORGJED and REV as the
            // receipt, already fiscalized (IKOF and ENUCODE set), not SUBSEQUENT and not SUMMARY.
            // Rows with SUMMARY_REF set are kept only when includeSummarized is true. ROOM and PM
            // tables are kept only when amountFix is true, the table equals receipt.TableNo, or
            // receipt.Group contains "VOID CLOSED CHECK".
            var requests = fsc.fiscRequests.Where(s => s.ORG == receipt.MICROS_ID && s.ORGJED == receipt.MICROS_NO
                                   && s.REV == receipt.RevID && (s.STORNO_REF == null || s.STORNO_REF != "SUMMARY") && s.INVTYPE != null && s.SUBSEQUENT == false
                                   && s.INVTYPE != "SUMMARY"
                                   && (amountFix || ((s.TABLE_NUMBER != "ROOM" && s.TABLE_NUMBER != "PM") || amountFix || s.TABLE_NUMBER == receipt.TableNo || receipt.Group.Contains("VOID CLOSED CHECK")))
                                    && s.IKOF != null && ((s.SUMMARY_REF == null && !includeSummarized) || includeSummarized)
                                    && s.ENUCODE != null).ToList();
            // When any stored row has an ordinary table, receipt.TableNo is overwritten with the
            // first such TABLE_NUMBER. The receipt is later passed to CreateEmptyInvoice for every
            // invoice built here.
            if (requests.Any(s => s.TABLE_NUMBER != "ROOM" && s.TABLE_NUMBER != "PM"))
            {
                receipt.TableNo = requests.FirstOrDefault(s => s.TABLE_NUMBER != "ROOM" && s.TABLE_NUMBER != "PM").TABLE_NUMBER;
            }
            if (requests == null)
            {
                if (App.logging)
                {
                    App.Log("CalculateOrder() ooo null", receipt.MICROS_ID);
                }
            }
            if (App.logging)
            {
                App.Log("CalculateOrder() ooo", receipt.MICROS_ID);
            }
            List<FiscalRequest> orderRequests;
            List<buff> finalData;
            List<buff> dataCloneBeforeForeach;
            // An empty receipt means the whole check is voided. Discount REQUEST rows trigger a
            // resend, the regular rows go to StornoRequests, and the method continues only if that
            // reports no error.
            if (receipt.Invoice.Items.Count() == 0)
            {
                var voidedChecks = requests.Where(s => s.STORNO_REF == "REQUEST").ToList();
                if (voidedChecks.Count == 0)
                {
                    if (App.logging)
                    {
                        App.Log("CalculateOrder() voidedChecks null", receipt.MICROS_ID);
                    }
                }
                if (App.logging)
                {
                    App.Log("CalculateOrder() voidedCh", receipt.MICROS_ID);
                }
                var voidedAmount = voidedChecks.Where(s => s.STORNO_REF == "REQUEST").Sum(s => s.TOT_PRICE);
                if (voidedAmount != 0 || voidedChecks.Any(s => s.STORNO_REF == "REQUEST"))
                {
                    if (App.logging)
                    {
                        App.Log("CalculateOrder() voidedCh if", receipt.MICROS_ID);
                    }
                    try
                    {
                        // Any exception thrown by this call is only logged, with the inner message
                        // when there is one, so a failed resend does not stop the regular rows
                        // from being voided next.
                        MutualMethods.ReSendAsync(false);
                    }
                    catch (Exception E)
                    { if (E.InnerException != null) { App.Log("CalculateOrder.StornoChecks: " + E.Message + " - " + E.InnerException.Message); } else { App.Log("CalculateOrder.StornoChecks: " + E.Message); }; }
                }
                if (App.logging)
                {
                    App.Log("CalculateOrder() voidedCh else", receipt.MICROS_ID);
                }
                var toBeVoided = requests.Where(s => s.STORNO_REF != "REQUEST").ToList();
                if (App.logging)
                {
                    App.Log("CalculateOrder() voidedCh tbv", receipt.MICROS_ID);
                }
                // StornoRequests receives every regular (non-REQUEST) stored row together with the
                // receipt's operator. A non-empty return is an error, and the method ends with
                // that text before anything else is fiscalized.
                var toBeVoidedErr = eFiscal.Shared.Fiscal.MutualMethods.StornoRequests(toBeVoided, receipt.Operator, receipt);
                if (App.logging)
                {
                    App.Log("CalculateOrder() toBeVoidedErr:" + toBeVoidedErr, receipt.MICROS_ID);
                }
                if (toBeVoidedErr != "")
                {
                    return toBeVoidedErr;
                }
                // From here on the REQUEST rows are gone. For an empty check, stornoRequests
                // therefore stays empty and the negative-fiscalization block further down is
                // skipped.
                requests = requests.Where(s => s.STORNO_REF != "REQUEST").ToList();
            }
            else if (!requests.Any(s => s.STORNO_REF != null) && !includeSummarized)
            {
                requests = requests.Where(s => s.STORNO_REF != "REQUEST").ToList();
            }
            if (App.logging)
            {
                App.Log("CalculateOrder() racoon", receipt.MICROS_ID);
            }
            // Nothing stored and nothing on the check means no invoice is needed, so success is
            // returned. An empty check that does have stored rows goes on, and in the first pass
            // each positive fiscalized line becomes a reversal.
            if (requests.Count == 0 && receipt.Invoice.Items.Length == 0)
            {
                if (App.logging)
                {
                    App.Log("CalculateOrder() voidedCh ooo count 0", receipt.MICROS_ID);
                }
                return "";
            }
            // Keeps one regular request per ORDER_ID_1, the first one winning. These rows both
            // rebuild the fiscalized check and act as the earlier invoices a corrective can
            // reference through INVNO, IKOF, DATUM_RACUNA and TOT_PRICE.
            orderRequests = requests.Where(s => s.STORNO_REF != "REQUEST").GroupBy(s => s.ORDER_ID_1).Select(s => s.First()).ToList();
            // Keeps one discount REQUEST row per TRANS_ID_REF; these are applied to the rebuilt
            // check further down.
            List<FiscalRequest> stornoRequests = requests.Where(s => s.STORNO_REF == "REQUEST").GroupBy(s => s.TRANS_ID_REF).Select(s => s.First()).ToList();
            if (App.logging)
            {
                App.Log("CalculateOrder() data", receipt.MICROS_ID);
            }
            // Flattens the buff rows of every stored request, REQUEST rows included, and keeps one
            // row per combination of the eleven listed fields, so a row repeated under another
            // request counts once. finalData later drives the netting of voids and the per-invoice
            // quantities used to place corrections.
            finalData = requests.Select(s => s.REQUEST).SelectMany(x => x).GroupBy(s => new
            {
                s.Name,
                s.INVNO,
                s.code,
                s.group,
                s.unit_price,
                s.price_with_consumption,
                s.price_without_consumption,
                s.R,
                s.vrsta,
                s.buff,
                s.VR
            }).Select(g => g.First()).ToList();

            if (App.logging)
            {
                App.Log("CalculateOrder() dataG", receipt.MICROS_ID);
            }
            // Rebuilds what has already been fiscalized as invoice lines, then nets kg lines
            // against their voids by name. With +1.5 and -1.5, both drop to 0. With +2.0 then
            // -0.5, the void absorbs the sale and becomes 1.5 while the sale goes to 0; the 1.5
            // line then finds no opposite-signed partner.
            List<InvoiceItemType> checkSoFar = Micros.GetCheckFromOrders(orderRequests);
            foreach (var item in checkSoFar.Where(s => s.U == "kg"))
            {
                var checkSoFarVoidedKg = checkSoFar.FirstOrDefault(s => s.N == item.N && s.Q == -item.Q);
                if (checkSoFarVoidedKg != null)
                {
                    checkSoFarVoidedKg.Q = 0;
                    item.Q = 0;
                }
                else
                {
                    var stornoKg = checkSoFar.FirstOrDefault(s => s.N == item.N && s.Q * item.Q < 0);
                    if (stornoKg != null)
                    {
                        stornoKg.Q = stornoKg.Q + item.Q;
                        item.Q = 0;
                    }
                }
            }
            // Lines netted to zero leave the check before anything is compared with the receipt.
            checkSoFar = checkSoFar.Where(s => s.Q != 0).ToList();
            var checkSoFarAmount = checkSoFar.Sum(s => s.PA);
            // Discount requests adjust the rebuilt check. Lines with R 0 join it as separate
            // lines, and the others rewrite the first line with the same name. Example: a discount
            // line with R 90 and UPA 2.00 against a 10.00 line leaves that line at R 10 and UPA
            // 8.00 before CalculateItemValues runs with mode 1.
            if (stornoRequests.Any())
            {
                var currentCheck = Micros.GetCheckFromOrders(stornoRequests);
                foreach (var rabatItem in currentCheck)
                {
                    if (rabatItem.R == 0)
                    {
                        checkSoFar.Add(rabatItem);
                    }
                    else
                    {
                        var rabatTarget = checkSoFar.FirstOrDefault(s => s.N == rabatItem.N);
                        if (rabatTarget != null)
                        {
                            rabatTarget.R = 100 - rabatItem.R;
                            rabatTarget.UPA = rabatTarget.UPA - rabatItem.UPA;
                            MutualMethods.CalculateItemValues(1, rabatTarget);
                        }
                    }
                }
            }
            // Collects rows split off during the discount pass; they join finalData only after the
            // loop.
            dataCloneBeforeForeach = new List<buff>();
            if (requests.Any(s => s.STORNO_REF == "REQUEST"))//NEGATIVNA FISKALIZACIJA
            {
                // Each discount request looks up its finalData rows by unit price, name, INVNO,
                // code and the voided R. obicniOrderi is a lazy query over finalData, evaluated
                // while the inner loop runs.
                foreach (var rabatRequest in requests.Where(s => s.STORNO_REF == "REQUEST"))
                {
                    var obicniOrderi = finalData.Where(s => s.unit_price == rabatRequest.VOIDED_UNIT_PRICE && s.Name == rabatRequest.VOIDED_ITEM_NAME && s.INVNO == rabatRequest.VOIDED_INVNO && s.code == rabatRequest.VOIDED_CODE && s.R == rabatRequest.VOIDED_R);
                    foreach(var rabatData in obicniOrderi)
                    {
                        var redukovan = finalData.FirstOrDefault(o => o.unit_price == rabatRequest.VOIDED_UNIT_PRICE &&  o.Name == rabatRequest.VOIDED_ITEM_NAME && o.INVNO == rabatRequest.VOIDED_INVNO && o.code == rabatRequest.VOIDED_CODE);
                        var poznat = finalData.FirstOrDefault(o => o.R == rabatRequest.REAL_REDUCTION && o.Name == rabatRequest.VOIDED_ITEM_NAME && o.INVNO == rabatRequest.VOIDED_INVNO);
                        // The first row matching price, name, INVNO and code gets its R flipped
                        // against total and its UPA cut by the discount row's UPA. The discount
                        // row is marked RABAT, which drops it from both the OK and the ST groups
                        // of the storno step.
                        if (redukovan != null)
                        {
                            redukovan.R = total - rabatData.R;
                            redukovan.UPA = redukovan.UPA - rabatData.UPA;
                            rabatData.vrsta = "RABAT";
                        }
                        else if (poznat != null)
                        {
                            var clonedBuff = eFiscal.Shared.Fiscal.MutualMethods.DeepCopy(poznat);
                            clonedBuff.Q = Math.Abs(rabatData.Q.Value);
                            poznat.Q = poznat.Q - clonedBuff.Q;
                            clonedBuff.R = total - rabatData.R;
                            clonedBuff.UPA = clonedBuff.UPA - rabatData.UPA;
                            rabatData.vrsta = "RABAT";
                            dataCloneBeforeForeach.Add(clonedBuff);
                        }
                    }
                }
            }
            // Appended only now, because adding to finalData while obicniOrderi is still
            // enumerating it would throw InvalidOperationException.
            finalData.AddRange(dataCloneBeforeForeach);
            // Each voided (negative) row is netted into one positive row with the same name,
            // invoice and price (sold 3 and voided 1 leave 2), and rows left at zero drop out below.
            foreach (var voidedData in finalData.Where(s => s.Q < 0)) //storno
            {
                // The positive partner must match name, INVNO and UPA. Only the first one found
                // absorbs the void, so a single void is never spread across two positive rows.
                var firstQ = finalData.FirstOrDefault(s => s.N == voidedData.N && s.Q > 0 && s.INVNO == voidedData.INVNO && s.UPA == voidedData.UPA);
                if (firstQ != null)
                {
                    firstQ.Q = firstQ.Q + voidedData.Q;
                    voidedData.Q = 0;

                }
            }
            finalData = finalData.Where(s => s.Q != 0).ToList();

            // The remaining non-zero lines pass through GroupItems before the two comparison
            // passes.
            checkSoFar = MutualMethods.GroupItems(checkSoFar.Where(s => s.Q != 0).ToList());

            // stornoOrders gathers negative lines for corrective invoices, and newOrders gathers
            // lines for the single new invoice. anyStorno and anyOrder decide which of those two
            // steps runs.
            List<InvoiceItemType> newOrders = new List<InvoiceItemType>();
            List<InvoiceItemType> stornoOrders = new List<InvoiceItemType>();
            bool anyStorno = false; bool anyOrder = false;

            if (App.logging)
            {
                App.Log("CalculateOrder() dataG else", receipt.MICROS_ID);
            }
            // First pass, from the fiscalized side. A positive line whose name no longer appears
            // on the receipt is reversed, and so are surplus kg lines of a name that appears more
            // than once.
            foreach (var c in checkSoFar)
            {
                if (c.Q > 0 && !receipt.Invoice.Items.Any(s => s.N == c.N))
                {
                    anyStorno = true;
                    // No receipt line has c.N here, so this test holds exactly when the receipt
                    // has at least one line.
                    if (receipt.Invoice.Items.Any(s => s.N != c.N)) //Ukoliko nije isti artikal
                    {
                        // mozdaGriska is a copy of the receipt's first line, so the R flip and
                        // mode-4 recalculation leave the receipt untouched. erD reverses c's
                        // quantity but takes its R and UPA from that copy.
                        var mozdaGriska = MutualMethods.DeepCopy(receipt.Invoice.Items.FirstOrDefault(s => s.N != c.N));
                        mozdaGriska.R = 100 - mozdaGriska.R;
                        MutualMethods.CalculateItemValues(4, mozdaGriska);
                        var erD = new InvoiceItemType();
                        erD.C = c.C;
                        erD.N = c.N;
                        erD.R = mozdaGriska.R;
                        erD.U = c.U;
                        erD.VR = c.VR;
                        erD.Q = c.Q * -1;
                        erD.UPA = mozdaGriska.UPA;
                        MutualMethods.CalculateItemValues(1, erD);
                        // The discount form is chosen only when the unit amount is whole cents. PA
                        // -7.50 over Q -3 gives 2.50 and passes; PA -10.00 over Q -3 gives
                        // 3.333... and falls through to the plain reversal of c at its own R and
                        // UPA.
                        if (erD.PA / (decimal)erD.Q % 0.01m == 0)
                        {
                            erD.RR = false;

                            erD.RRSpecified = true;
                            erD.VASpecified = true;
                            erD.VRSpecified = true;
                            erD.RSpecified = true;
                            erD.RABAT = true;
                            stornoOrders.Add(erD);
                            // The receipt line used for erD is removed from the receipt, so the
                            // second pass never orders it as a new line.
                            var remainingItems = receipt.Invoice.Items.ToList();
                            remainingItems.Remove(remainingItems.FirstOrDefault(s => s.N != c.N));
                            receipt.Invoice.Items = remainingItems.ToArray();
                            // c takes the complementary R and is recalculated with mode 4. It
                            // stays in checkSoFar, so later passes see the updated values.
                            c.R = 100 - erD.R;
                            MutualMethods.CalculateItemValues(4, c);
                        }
                        else
                        {
                            var erNew = new InvoiceItemType();
                            erNew.C = c.C;
                            erNew.N = c.N;
                            erNew.R = c.R;
                            erNew.U = c.U;
                            erNew.VR = c.VR;
                            erNew.Q = c.Q * -1;
                            if (erNew.Q != 0)
                            {
                                erNew.UPA = c.UPA;
                                MutualMethods.CalculateItemValues(1, erNew);
                                erNew.RR = false;
                                erNew.RRSpecified = true;
                                erNew.VASpecified = true;
                                erNew.VRSpecified = true;
                                erNew.RSpecified = true;
                                stornoOrders.Add(erNew);
                                if (c.U == "kg")
                                {
                                    // A reversed kg line is zeroed in checkSoFar, so later
                                    // quantity tests see 0 for it.
                                    c.Q = 0;
                                }
                            }
                        }

                    }
                    else
                    {
                        // Reached only when the receipt has no lines at all. Each positive
                        // fiscalized line is then reversed at its own R and UPA.
                        var erNew = new InvoiceItemType();
                        erNew.C = c.C;
                        erNew.N = c.N;
                        erNew.R = c.R;
                        erNew.U = c.U;
                        erNew.VR = c.VR;
                        erNew.Q = c.Q * -1;
                        if (erNew.Q != 0)
                        {
                            erNew.UPA = c.UPA;
                            MutualMethods.CalculateItemValues(1, erNew);
                            erNew.RR = false;
                            erNew.RRSpecified = true;
                            erNew.VASpecified = true;
                            erNew.VRSpecified = true;
                            erNew.RSpecified = true;
                            stornoOrders.Add(erNew);
                            if (c.U == "kg")
                            {
                                c.Q = 0;
                            }
                        }
                    }
                }
                else if (c.U == "kg" && checkSoFar.Count(s => s.N == c.N) > 1)
                {
                    var unprocessedLine = receipt.Invoice.Items.FirstOrDefault(s => s.N == c.N && s.PROCESSED != true);
                    if (unprocessedLine != null)
                    {
                        unprocessedLine.PROCESSED = true;
                    }
                    else
                    {
                        anyStorno = true;
                        var erAdd = new InvoiceItemType();
                        erAdd.C = c.C;
                        erAdd.N = c.N;
                        erAdd.R = c.R;
                        erAdd.U = c.U;
                        erAdd.VR = c.VR;
                        erAdd.Q = c.Q * -1;
                        erAdd.UPA = c.UPA;
                        MutualMethods.CalculateItemValues(1, erAdd);
                        erAdd.RR = false;
                        erAdd.RRSpecified = true;
                        erAdd.VASpecified = true;
                        erAdd.VRSpecified = true;
                        erAdd.RSpecified = true;
                        stornoOrders.Add(erAdd);
                        if (c.U == "kg")
                        {
                            // After zeroing, this line counts as lower than any positive receipt
                            // quantity of that name in the second pass.
                            c.Q = 0;
                        }
                    }
                }
            }
            // Second pass, from the current check's side: a price change at the same quantity
            // returns the old line and orders the line at its new price. Higher quantity, a
            // different discount or a new article goes to the new orders.
            foreach (var item in receipt.Invoice.Items)
            {
                var sameNameLines = checkSoFar.Where(s => s.N == item.N).ToList();
                // Same name and quantity but a different UPA is a price change. The old line is
                // reversed and the receipt line is ordered whole.
                if (checkSoFar.Any(s => s.N == item.N && s.Q == item.Q && s.UPA != item.UPA))
                {
                    anyStorno = true;
                    var diff = checkSoFar.FirstOrDefault(s => s.N == item.N && s.Q == item.Q && s.UPA != item.UPA);
                    var remainder = new InvoiceItemType();
                    remainder.C = diff.C;
                    remainder.N = diff.N;
                    remainder.R = diff.R;
                    remainder.U = diff.U;
                    remainder.VR = diff.VR;
                    remainder.Q = diff.Q * -1;
                    remainder.UPA = diff.UPA;
                    // UPB strips VAT and discount from UPA: UPA 12.00 with VR 20 and R 10 gives 12
                    // / (1.2 × 0.9) = 11.11. With Q -2 and R 0, the next lines give PA -24.00, VA
                    // -24 × (1 - 1/1.2) = -4.00 and PB -20.00.
                    remainder.UPB = remainder.UPA / ((1m + ((remainder.VR == 0) ? 0 : (remainder.VR / 100m))) * (1 - ((remainder.R == 0) ? 0 : (remainder.R / 100m))));
                    // Q is a double, so it goes through text in App.ci and ParseDecimalTotal to
                    // become the decimal multiplier.
                    remainder.PA = remainder.UPA * Micros.ParseDecimalTotal(remainder.Q.ToString(App.ci));
                    remainder.VA = remainder.PA * (1 - (1 / (1 + ((remainder.VR == 0) ? 0 : (remainder.VR / 100m)))));
                    remainder.PB = remainder.PA - remainder.VA;
                    remainder.RR = false;
                    remainder.RRSpecified = true;
                    remainder.VASpecified = true;
                    remainder.VRSpecified = true;
                    remainder.RSpecified = true;

                    stornoOrders.Add(remainder);
                    anyOrder = true;
                    newOrders.Add(item);
                }
                else if (checkSoFar.Any(s => s.N == item.N && s.Q < item.Q) || !checkSoFar.Any(s => s.N == item.N))
                {
                    anyOrder = true;
                    var diff = checkSoFar.FirstOrDefault(s => s.N == item.N && s.Q < item.Q);
                    var remainder = new InvoiceItemType();
                    // A new name reuses the receipt's own line object, so the normalisation
                    // further down also rewrites that receipt line's amounts.
                    if (diff == null)
                    {
                        remainder = item;
                    }
                    else
                    {

                        remainder.C = diff.C;
                        remainder.N = diff.N;
                        remainder.R = diff.R;
                        remainder.U = diff.U;
                        remainder.VR = diff.VR;
                        // Only the difference is ordered, at the old UPA and R: 2 fiscalized and 5
                        // now orders 3. Rounding to two places removes double noise, so 0.3 - 0.1
                        // yields 0.2 instead of 0.19999999999999998.
                        remainder.Q = Math.Round((item.Q - diff.Q), 2);
                        remainder.UPA = diff.UPA;
                        remainder.UPB = remainder.UPA / ((1m + ((remainder.VR == 0) ? 0 : (remainder.VR / 100m))) * (1 - ((remainder.R == 0) ? 0 : (remainder.R / 100m))));
                        remainder.PA = remainder.UPA * Micros.ParseDecimalTotal(remainder.Q.ToString(App.ci));
                        remainder.VA = remainder.PA * (1 - (1 / (1 + ((remainder.VR == 0) ? 0 : (remainder.VR / 100m)))));
                        remainder.PB = remainder.PA - remainder.VA;
                        remainder.VASpecified = true;
                        remainder.VRSpecified = true;
                        remainder.RR = false;
                        remainder.RRSpecified = true;
                        remainder.RSpecified = true;
                    }
                    newOrders.Add(remainder);
                }
                else if (checkSoFar.Any(s => s.N == item.N && s.R != item.R))
                {
                    anyOrder = true;
                    var diff = checkSoFar.FirstOrDefault(s => s.N == item.N && s.R != item.R);
                    var remainder = new InvoiceItemType();
                    if (diff == null)
                    {
                        remainder = item;
                    }
                    else
                    {

                        remainder.C = diff.C;
                        remainder.N = diff.N;
                        remainder.R = diff.R;
                        remainder.U = diff.U;
                        remainder.VR = diff.VR;
                        remainder.Q = Math.Round((item.Q - diff.Q), 2);
                        remainder.UPA = diff.UPA;
                        remainder.UPB = remainder.UPA / ((1m + ((remainder.VR == 0) ? 0 : (remainder.VR / 100m))) * (1 - ((remainder.R == 0) ? 0 : (remainder.R / 100m))));
                        remainder.PA = remainder.UPA * Micros.ParseDecimalTotal(remainder.Q.ToString(App.ci));
                        remainder.VA = remainder.PA * (1 - (1 / (1 + ((remainder.VR == 0) ? 0 : (remainder.VR / 100m)))));
                        remainder.PB = remainder.PA - remainder.VA;
                        remainder.VASpecified = true;
                        remainder.VRSpecified = true;
                        remainder.RR = false;
                        remainder.RRSpecified = true;
                        remainder.RSpecified = true;
                    }
                    newOrders.Add(remainder);
                }
                else if (!checkSoFar.Any(s => s.N == item.N) && item.U == "kg")
                {
                    anyOrder = true;
                    newOrders.Add(item);
                }
                else if (item.U == "kg" && receipt.Invoice.Items.Count(s => s.N == item.N) > 1)
                {
                    var unprocessedLine = checkSoFar.FirstOrDefault(s => s.N == item.N && s.PROCESSED != true);
                    if (unprocessedLine != null)
                    {
                        unprocessedLine.PROCESSED = true;
                    }
                    else
                    {
                        anyOrder = true;
                        newOrders.Add(item);
                    }
                }
                else if (sameNameLines == null || !sameNameLines.Any())
                {
                    anyOrder = true;
                    newOrders.Add(item);
                }
            }
            // Fiscalized lines with a negative PA are turned positive in place and added to the
            // new orders. For example, Q -1 becomes Q 1 before CalculateItemValues runs with mode
            // 1.
            if(checkSoFar.Any(s => s.PA<0))
            {
                foreach (var c in checkSoFar.Where(s => s.PA < 0))
                {
                    anyOrder = true;
                    c.Q = c.Q * -1;
                    c.UPA = c.UPA;
                    MutualMethods.CalculateItemValues(1, c);
                    newOrders.Add(c);
                }
            }
            if (newOrders.Count > 0)
            {
                // Every amount of each new line is formatted with ci and read back through
                // ParseDecimal, so invoices receive the values in the form that parser returns.
                // The storno lines get the same treatment below.
                foreach (var r in newOrders)
                {
                    r.UPB = Micros.ParseDecimal(r.UPB.ToString(ci));
                    r.UPA = Micros.ParseDecimal(r.UPA.ToString(ci));
                    r.PB = Micros.ParseDecimal(r.PB.ToString(ci));
                    r.PA = Micros.ParseDecimal(r.PA.ToString(ci));
                    r.VA = Micros.ParseDecimal(r.VA.ToString(ci));
                }
            }
            if (stornoOrders.Count > 0)
            {
                foreach (var r in stornoOrders)
                {
                    r.UPB = Micros.ParseDecimal(r.UPB.ToString(ci));
                    r.UPA = Micros.ParseDecimal(r.UPA.ToString(ci));
                    r.PB = Micros.ParseDecimal(r.PB.ToString(ci));
                    r.PA = Micros.ParseDecimal(r.PA.ToString(ci));
                    r.VA = Micros.ParseDecimal(r.VA.ToString(ci));
                }
            }
            var premaNovom = stornoOrders.Sum(s => s.PA);
            var pStornoChecka = newOrders.Sum(s => s.PA);
            // Storno step; it runs only when the first or second pass produced at least one
            // reversal.
            if (anyStorno && stornoOrders.Count > 0)
            {
                if (App.logging)
                {
                    App.Log("CalculateOrder() dataG else anystorno", receipt.MICROS_ID);
                }
                // finalData rows are split by vrsta. OK rows supply base quantities, and ST rows
                // with the same C and INVNO are added to them.
                var ok = finalData.Where(s => s.vrsta == "OK").ToList();
                var toBeVoided = finalData.Where(s => s.vrsta == "ST").ToList();
                var rabatKeep = finalData.Where(s => s.vrsta == "RABAT").ToList();
                var totalRabat = finalData.Sum(s => s.R);
                List<InvoiceItemType> mockStorno = new List<InvoiceItemType>();
                foreach (var okData in ok)
                {
                    var currentItem = new InvoiceItemType();
                    currentItem.C = okData.C;
                    currentItem.UPA = okData.UPA.Value;
                    currentItem.UPB = okData.UPB.Value;
                    // Gives the net quantity per code on each earlier invoice: an OK row with Q 3
                    // and ST rows summing to -1 on the same INVNO give 2. Lines netting to 0 are
                    // dropped, so mockStorno lists what each invoice still holds per code.
                    currentItem.Q = (okData.Q + toBeVoided.Where(s => s.C == okData.C && s.INVNO == okData.INVNO).Sum(s => s.Q)).Value;
                    if (currentItem.Q != 0)
                    {
                        currentItem.VR = okData.VR.Value;
                        currentItem.INVNO = okData.INVNO.Value;
                        currentItem.R = okData.R.Value;
                        mockStorno.Add(currentItem);
                    }
                }
                var suma = mockStorno.Sum(s => s.PA);

                // If one earlier order's TOT_PRICE covers the whole reversal amount, all reversals
                // are tried on a single corrective. For example, reversals totalling -6.00 make an
                // order with TOT_PRICE 10.00 a candidate.
                if (orderRequests.Any(s => s.TOT_PRICE >= Math.Abs(stornoOrders.Sum(x => x.PA))))
                {
                    if (App.logging)
                    {
                        App.Log("CalculateOrder() dataG else anystorno any", receipt.MICROS_ID);
                    }
                    var candidates = orderRequests.Where(s => s.TOT_PRICE >= Math.Abs(stornoOrders.Sum(x => x.PA))).ToList();
                    int invNo = -1;
                    foreach (var match in candidates)
                    {
                        foreach (var storno in stornoOrders)
                        {
                            // A candidate qualifies only if, for every storno line, mockStorno
                            // holds that code on the candidate's INVNO with at least the reversed
                            // quantity. A single miss resets invNo and moves on to the next
                            // candidate.
                            if (!mockStorno.Where(x => x.INVNO == match.INVNO).Any(x => x.C == storno.C && x.Q >= Math.Abs(storno.Q)))
                            {
                                invNo = -1;
                                break;
                            }
                            // The test above guarantees a row here, so FirstOrDefault does not
                            // yield null. Since stornoOrders is non-empty, invNo is set whenever a
                            // candidate passes every line.
                            invNo = mockStorno.Where(x => x.INVNO == match.INVNO && x.C == storno.C).FirstOrDefault().INVNO;
                        }
                        if (invNo != -1)
                        {
                            break;
                        }
                    }
                    if (invNo != -1)
                    {
                        // The corrective holds every storno line and points at the chosen order's
                        // IKOF and DATUM_RACUNA as the invoice it corrects.
                        var refOrder = orderRequests.Where(x => x.INVNO == invNo).FirstOrDefault();
                        var corrective = Micros.CreateEmptyInvoice(stornoOrders, receipt, false, null);
                        corrective.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                        corrective.Invoice.CorrectiveInv = new CorrectiveInvType();
                        corrective.Invoice.CorrectiveInv.IICRef = refOrder.IKOF;
                        corrective.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(refOrder.DATUM_RACUNA);
                        if (noSummary)
                        {
                            corrective.NoSummary = true;
                        }
                        // This result becomes the method's return value; the new-orders step below
                        // does not overwrite it.
                        fiscalResult = Micros.Fiskalizuj(corrective, "M", "");
                        // Printing needs finalOrder and no avoidPrint. The recent orders are
                        // printed for the code taken from App.
                        if (finalOrder && !avoidPrint)
                        {
                            PrinterSettings.PrintReceipt(corrective, false, "yes", false);
                            PrinterSettings.PrintRecentOrders(code);
                        }
                    }
                    else
                    {
                        // No single order covers everything, so reversals are spread across
                        // invoices by voting. Q is negative, so ascending order handles the
                        // largest reversal first: -3 comes before -1.
                        stornoOrders = stornoOrders.OrderBy(x => x.Q).ToList();
                        var votes = new List<Vote>();
                        int voteId = 0;
                        foreach (var storno in stornoOrders)
                        {
                            double left = Math.Abs(storno.Q);
                            double remaining = Math.Abs(storno.Q);
                            var invoiceNumbers = new List<int>();
                            // Tries quantities from |Q| downward in steps of 1. Example: Q -3 with
                            // mockStorno holding 2 on invoice 5 and 1 on invoice 6. Left 3 finds
                            // nothing, left 2 votes invoice 5 (remaining 1), left 1 votes invoice
                            // 6 (remaining 0), and the loop ends. A fractional start such as 1.5
                            // tries 1.5 and 0.5, then stops.
                            while (remaining > 0 && left >= 0)
                            {
                                var currentStorno = new InvoiceItemType();
                                currentStorno.RABAT = storno.RABAT;
                                currentStorno.C = storno.C;
                                currentStorno.N = storno.N;
                                currentStorno.R = storno.R;
                                currentStorno.U = storno.U;
                                currentStorno.VR = storno.VR;
                                currentStorno.Q = left * -1;
                                currentStorno.UPA = storno.UPA;
                                currentStorno.UPB = currentStorno.UPA / ((1m + ((currentStorno.VR == 0) ? 0 : (currentStorno.VR / 100m))) * (1 - ((currentStorno.R == 0) ? 0 : (currentStorno.R / 100m))));
                                currentStorno.PA = currentStorno.UPA * Micros.ParseDecimalTotal(currentStorno.Q.ToString(App.ci));
                                currentStorno.VA = currentStorno.PA * (1 - (1 / (1 + ((currentStorno.VR == 0) ? 0 : (currentStorno.VR / 100m)))));
                                currentStorno.PB = currentStorno.PA - currentStorno.VA;
                                currentStorno.VASpecified = true;
                                currentStorno.VRSpecified = true;
                                currentStorno.RSpecified = true;
                                currentStorno.RR = false;
                                currentStorno.RRSpecified = true;
                                if (mockStorno.Any(x => x.C == storno.C && x.Q >= left && !invoiceNumbers.Contains(x.INVNO)))
                                {
                                    var matches = mockStorno.Where(x => x.C == storno.C && x.Q >= left && !invoiceNumbers.Contains(x.INVNO)).ToList();
                                    currentStorno.Q = (double)(Micros.ParseDecimalTotal(left.ToString(App.ci)) * -1);
                                    voteId++;
                                    foreach (var match in matches)
                                    {
                                        var vote = new Vote();
                                        vote.id = voteId;
                                        vote.item = currentStorno;
                                        vote.inv = match.INVNO;
                                        vote.count = 1.0m;
                                        // A vote is added only if that invoice has no vote yet for
                                        // this code and the quantity still fits into remaining.
                                        // Several invoices can be voted in one round while
                                        // remaining allows, and each of them holds the same
                                        // currentStorno object.
                                        if (!votes.Any(v => v.inv == match.INVNO && v.item.C == currentStorno.C) && currentStorno.Q * -1 <= remaining)
                                        {
                                            remaining += currentStorno.Q;
                                            votes.Add(vote);
                                            invoiceNumbers.Add(match.INVNO);
                                        }
                                    }
                                    left = left - 1;
                                }
                                else
                                {
                                    left = left - 1;
                                }
                            }
                        }
                        // Invoices are ordered by how many votes they received, most first. Each
                        // vote counts 1, so an invoice with three voted lines comes before one
                        // with a single line.
                        var invoiceIds = votes.GroupBy(v => v.inv).Select(g => new Vote { inv = g.Key, count = g.Sum(v => v.count) }).OrderByDescending(v => v.count).ToList().Select(v => v.inv).Distinct().ToList();
                        decimal stornoTotal = 0;
                        foreach (var invoiceId in invoiceIds)
                        {
                            // An invoice whose voted lines all have Q 0 gets no corrective.
                            if (!votes.Where(v => v.inv == invoiceId).All(v => v.item.Q == 0))
                            {
                                // Issuing stops once the summed TotPrice of the correctives equals
                                // the storno total; the comparison is an exact decimal match.
                                if (stornoOrders.Sum(x => x.PA) != stornoTotal)
                                {
                                    var invoiceItems = votes.Where(v => v.inv == invoiceId).Select(v => v.item).ToList();
                                    var refOrder = orderRequests.Where(x => x.INVNO == invoiceId).FirstOrDefault();
                                    var corrective = Micros.CreateEmptyInvoice(invoiceItems, receipt, false, null);
                                    corrective.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                                    corrective.Invoice.CorrectiveInv = new CorrectiveInvType();
                                    corrective.Invoice.CorrectiveInv.IICRef = refOrder.IKOF;
                                    corrective.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(refOrder.DATUM_RACUNA);
                                    if (noSummary)
                                    {
                                        corrective.NoSummary = true;
                                    }
                                    if (App.logging)
                                    {
                                        App.Log("CalculateOrder() else corrective", receipt.MICROS_ID);
                                    }
                                    // Each corrective overwrites fiscalResult, so the method
                                    // reports the result of the last call.
                                    fiscalResult = Micros.Fiskalizuj(corrective, "M", "");
                                    if (App.logging)
                                    {
                                        App.Log("CalculateOrder() else corrective1", receipt.MICROS_ID);
                                    }
                                    // Here a corrective prints only when it succeeded, the
                                    // receipt's Storno_ref is ORDER S and avoidPrint is false.
                                    if (fiscalResult == "" && receipt.Storno_ref == "ORDER S" && !avoidPrint)
                                    {
                                        PrinterSettings.PrintReceipt(corrective, false, "yes", false);
                                    }
                                    stornoTotal += corrective.Invoice.TotPrice;
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Used when no order's TOT_PRICE covers the reversal amount. The voting works
                    // the same way, but fractional quantities take their own path.
                    if (App.logging)
                    {
                        App.Log("CalculateOrder() dataG else anystorno else", receipt.MICROS_ID);
                    }
                    stornoOrders = stornoOrders.OrderBy(x => x.Q).ToList();
                    var votes = new List<Vote>();
                    int voteId = 0;
                    foreach (var storno in stornoOrders)
                    {
                        double left = Math.Abs(storno.Q);
                        double remaining = Math.Abs(storno.Q);
                        decimal amountLeft = storno.PA;
                        var invoiceNumbers = new List<int>();
                        // Whole quantities use the step-down voting. A fractional one such as 1.5
                        // kg cannot be stepped by 1, so it is matched by totals instead.
                        if (left % 1 == 0)
                        {
                            while (remaining > 0 && left >= 0)
                            {
                                var currentStorno = new InvoiceItemType();
                                currentStorno.RABAT = storno.RABAT;
                                currentStorno.C = storno.C;
                                currentStorno.N = storno.N;
                                currentStorno.R = storno.R;
                                currentStorno.U = storno.U;
                                currentStorno.VR = storno.VR;
                                currentStorno.Q = left * -1;
                                currentStorno.UPA = storno.UPA;
                                currentStorno.UPB = currentStorno.UPA / ((1m + ((currentStorno.VR == 0) ? 0 : (currentStorno.VR / 100m))) * (1 - ((currentStorno.R == 0) ? 0 : (currentStorno.R / 100m))));
                                currentStorno.PA = currentStorno.UPA * Micros.ParseDecimalTotal(currentStorno.Q.ToString(App.ci));
                                currentStorno.VA = currentStorno.PA * (1 - (1 / (1 + ((currentStorno.VR == 0) ? 0 : (currentStorno.VR / 100m)))));
                                currentStorno.PB = currentStorno.PA - currentStorno.VA;
                                currentStorno.VASpecified = true;
                                currentStorno.VRSpecified = true;
                                currentStorno.RSpecified = true;
                                currentStorno.RR = false;
                                currentStorno.RRSpecified = true;
                                if (mockStorno.Any(x => x.C == storno.C && x.Q >= left && !invoiceNumbers.Contains(x.INVNO)))
                                {
                                    var matches = mockStorno.Where(x => x.C == storno.C && x.Q >= left && !invoiceNumbers.Contains(x.INVNO)).ToList();
                                    currentStorno.Q = (double)(Micros.ParseDecimalTotal(left.ToString(App.ci)) * -1);
                                    voteId++;
                                    foreach (var match in matches)
                                    {
                                        var vote = new Vote();
                                        vote.id = voteId;
                                        vote.item = currentStorno;
                                        vote.inv = match.INVNO;
                                        vote.count = 1.0m;
                                        if (!votes.Any(v => v.inv == match.INVNO && v.item.C == currentStorno.C) && currentStorno.Q * -1 <= remaining)
                                        {
                                            remaining += currentStorno.Q;
                                            votes.Add(vote);
                                            invoiceNumbers.Add(match.INVNO);
                                            amountLeft -= Math.Round(currentStorno.PA, 2);
                                        }
                                    }
                                    left = left - 1;
                                }
                                else
                                {
                                    left = left - 1;
                                }
                            }
                        }
                        else
                        {
                            // If the reversed quantity equals everything mockStorno holds for that
                            // code, each of those rows is turned negative in place and voted to
                            // its own invoice. For example, -1.5 against 1.0 on invoice 3 and 0.5
                            // on invoice 4 yields -1.0 on 3 and -0.5 on 4.
                            if (left == mockStorno.Where(x => x.C == storno.C).Sum(x => x.Q))
                            {
                                foreach (var invoiced in mockStorno.Where(x => x.C == storno.C))
                                {
                                    invoiced.RABAT = storno.RABAT;
                                    invoiced.C = storno.C;
                                    invoiced.N = storno.N;
                                    invoiced.R = storno.R;
                                    invoiced.U = storno.U;
                                    invoiced.VR = storno.VR;
                                    // The mockStorno row itself is negated and repriced at the
                                    // storno's UPA, so a later storno line with the same code sees
                                    // a negative quantity there.
                                    invoiced.Q = invoiced.Q * -1;
                                    invoiced.UPA = storno.UPA;
                                    invoiced.PA = invoiced.UPA * Micros.ParseDecimalTotal(invoiced.Q.ToString(App.ci));
                                    MutualMethods.CalculateItemValues(3, invoiced);
                                    invoiced.VASpecified = true;
                                    invoiced.VRSpecified = true;
                                    invoiced.RSpecified = true;
                                    invoiced.RR = false;
                                    invoiced.RRSpecified = true;
                                    var vote = new Vote();
                                    vote.id = voteId;
                                    vote.item = invoiced;
                                    vote.inv = invoiced.INVNO;
                                    vote.count = 1.0m;
                                    votes.Add(vote);
                                    invoiceNumbers.Add(invoiced.INVNO);
                                }
                                continue;
                            }
                            // Otherwise the first mockStorno row with the same code and UPA is
                            // reversed whole, using that row's own quantity rather than the
                            // storno's. Without such a row, the line gets no vote.
                            var invoicedItem = mockStorno.FirstOrDefault(x => x.C == storno.C && x.UPA == storno.UPA);
                            if (invoicedItem != null)
                            {
                                invoicedItem.RABAT = storno.RABAT;
                                invoicedItem.C = storno.C;
                                invoicedItem.N = storno.N;
                                invoicedItem.R = storno.R;
                                invoicedItem.U = storno.U;
                                invoicedItem.VR = storno.VR;
                                invoicedItem.Q = invoicedItem.Q * -1;
                                invoicedItem.UPA = storno.UPA;
                                invoicedItem.PA = invoicedItem.UPA * Micros.ParseDecimalTotal(invoicedItem.Q.ToString(App.ci));
                                MutualMethods.CalculateItemValues(3, invoicedItem);
                                invoicedItem.VASpecified = true;
                                invoicedItem.VRSpecified = true;
                                invoicedItem.RSpecified = true;
                                invoicedItem.RR = false;
                                invoicedItem.RRSpecified = true;
                                var vote = new Vote();
                                vote.id = voteId;
                                vote.item = invoicedItem;
                                vote.inv = invoicedItem.INVNO;
                                vote.count = 1.0m;
                                votes.Add(vote);
                                invoiceNumbers.Add(invoicedItem.INVNO);
                            }
                        }
                    }
                    // When the voted lines don't add up to the storno amount, the mismatch is only
                    // logged and the correctives are still issued.
                    var stornoAmount = stornoOrders.Sum(x => x.PA);
                    var votedAmount = votes.Sum(v => v.item.PA);
                    if (stornoAmount != votedAmount)
                    {
                        App.Log("suma koja se voiduje nije tacna", "CalculateOrder+", true);
                    }
                    var invoiceIds = votes.GroupBy(v => v.inv).Select(g => new Vote { inv = g.Key, count = g.Sum(v => v.count) }).OrderByDescending(v => v.count).ToList().Select(v => v.inv).Distinct().ToList();
                    decimal stornoTotal = 0;
                    foreach (var invoiceId in invoiceIds)
                    {
                        if (!votes.Where(v => v.inv == invoiceId).All(v => v.item.Q == 0))
                        {
                            if (stornoOrders.Sum(x => x.PA) != stornoTotal)
                            {
                                var invoiceItems = votes.Where(v => v.inv == invoiceId).Select(v => v.item).ToList();
                                var refOrder = orderRequests.Where(x => x.INVNO == invoiceId).FirstOrDefault();
                                var corrective = Micros.CreateEmptyInvoice(invoiceItems, receipt, false, null);
                                corrective.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                                corrective.Invoice.CorrectiveInv = new CorrectiveInvType();
                                corrective.Invoice.CorrectiveInv.IICRef = refOrder.IKOF;
                                corrective.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(refOrder.DATUM_RACUNA);
                                // Only this path sets Storno_ref to RABAT, and it does so when any
                                // line on the corrective carries the discount flag.
                                if (corrective.Invoice.Items.Any(x => x.RABAT))
                                {
                                    corrective.Storno_ref = "RABAT";
                                }
                                if (noSummary)
                                {
                                    corrective.NoSummary = true;
                                }
                                if (App.logging)
                                {
                                    App.Log("CalculateOrder() else corrective", receipt.MICROS_ID);
                                }
                                fiscalResult = Micros.Fiskalizuj(corrective, "M", "");
                                if (App.logging)
                                {
                                    App.Log("CalculateOrder() else corrective1", receipt.MICROS_ID);
                                }
                                if (fiscalResult == "" && receipt.Storno_ref == "ORDER S" && !avoidPrint)
                                {
                                    PrinterSettings.PrintReceipt(corrective, false, "yes", false);
                                }
                                stornoTotal += corrective.Invoice.TotPrice;
                            }
                        }
                    }
                }

                // This exact message from Fiskalizuj makes the method print the check's orders and
                // return before the new orders are fiscalized.
                if(fiscalResult=="Order nije u potpunosti storniran. Molimo provjerite ordere.")
                {
                    PrinterSettings.PrintOrders(receipt.MICROS_ID);
                    return fiscalResult;
                }
            }
            // All new lines go out together on one invoice, which inherits the receipt's
            // Storno_ref.
            if (anyOrder)
            {
                if (newOrders.Count > 0)
                {
                    var addedItemsInvoice = Micros.CreateEmptyInvoice(newOrders, receipt, false, null);
                    addedItemsInvoice.Storno_ref = receipt.Storno_ref;
                    if (noSummary)
                    {
                        addedItemsInvoice.NoSummary = true;
                    }
                    if(eFiscal.Shared.Models.App.logging)
                    {
                        eFiscal.Shared.Models.App.Log("CalculateOrder() anyOrder", receipt.MICROS_ID);
                    }
                    // The result of this Fiskalizuj call is not stored, so the return value
                    // reflects only the storno step or an earlier error.
                    Micros.Fiskalizuj(addedItemsInvoice, "M", "");
                    if (eFiscal.Shared.Models.App.logging)
                    {
                        eFiscal.Shared.Models.App.Log("CalculateOrder() anyOrder", receipt.MICROS_ID);
                    }
                    if (fiscalResult == "Order nije u potpunosti storniran. Molimo provjerite ordere.")
                    {
                        fiscalResult = "Storno order nije ispravan, dok je obicni order fiskalizovan.";
                    }
                    // Prints unless avoidPrint is set, when either this is the final order and
                    // App.PIB is non-empty, or the invoice's Storno_ref is ORDER S.
                    if ((finalOrder && App.PIB != "") || addedItemsInvoice.Storno_ref == "ORDER S")
                    {
                        if (!avoidPrint)
                        {
                            PrinterSettings.PrintReceipt(addedItemsInvoice, false, "yes", false);
                        }
                    }
                }
            }
            // Empty when no corrective ran or the last one returned empty; otherwise the result of
            // the last corrective.
            return fiscalResult;
        }
    }
}
