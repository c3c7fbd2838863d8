/*
 * Fiscalizes a hotel bill from its rows (`Fiskalizacija` records). Each call builds one
 * register-invoice request with `Opera.CreateNewOperaReceipt`, stores it with
 * `FiscalMethods.CreateDbRequest` and sends it with `FiscalMethods.RegisterInvoiceFiscalize`. The
 * integer `type` picks the kind of invoice: a summary, an order followed by a summary, an ordinary
 * bill, a cancellation, a correction, or a final bill against an advance. Before storing anything,
 * each branch checks the new invoice against earlier requests in `FiscalContext.fiscRequests`,
 * found by invoice number or `ORGJED` and by hotel code, and stops, usually with a message box, at
 * the first failed check. On success most branches confirm, close the topmost form when its name
 * matches, and print when the `Menu` setting is `Fidelio`. Type 1 calls the method again with type
 * 3 so that its summary follows the order.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using eFiscal.Shared;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;

namespace eFiscalTray.Fiscalization
{
    public static partial class ReceiptFiscalization
    {
        /// <summary>
        /// `OperaReceipt` holds the bill rows and `broj` is the bill number. `startingReceipt` goes
        /// only to `CheckMicrosFiscalizedProMax`, and `ind` goes to both the storing and the
        /// sending call. `fr` is passed on to `CreateNewOperaReceipt`, except in the type 1
        /// recursion, which leaves it null. `group` is only passed along in that recursion. A
        /// `type` outside 0 to 6 matches no branch, so the call only logs and returns.
        /// </summary>
        public static void FiscalizeReceipt(List<Fiskalizacija> OperaReceipt, List<Fiskalizacija> startingReceipt, string ind, int type, int broj, bool group, FiscalRequest fr = null)
        {
            // Used only by the type 5 branch. Multiplying the original amount by it gives the
            // lowest allowed sum of corrections: an original of 100 gives a floor of -100.
            var sign = -1;
            // A new context is created for every call. All lookups of earlier requests, ENU rows
            // and settings below read from it.
            var context = new FiscalContext(false, false);
            // The setting row with KEY `Menu`, or null when none exists. Every print step tests
            // for null before comparing its VALUE to `Fidelio`.
            var menu =
                context.fiscSettings.Where(x => x.KEY == "Menu").FirstOrDefault();
            App.Log("Type:" + type, broj.ToString(), false);
            // Type 0 builds a summary invoice whose IIC references come from the non-manual rows
            // of this bill number.
            if (type == 0)
            {
                App.Log("PM1", broj.ToString(), false);
                // A null result means no request could be built, and the call ends without a
                // message.
                var rir = Opera.CreateNewOperaReceipt(OperaReceipt.ToList(), 0, broj, fr, "", true);
                if (rir == null)
                    return;
                // The summary is marked twice: `Storno_ref` is the text kept with the stored
                // request, and InvType goes into the invoice. InvTypeSpecified must be true, or
                // `XmlSerializer` leaves InvType out of the XML.
                rir.Storno_ref = "SUMMARY";
                rir.Invoice.InvType = InvoiceTSType.SUMMARY;
                rir.Invoice.InvTypeSpecified = true;
                App.Log("PM2", broj.ToString(), false);

                // Rows with MANUELNO `N` and RACUN_BR equal to `broj` are the items whose earlier
                // fiscalization must be proved by references.
                var rac = OperaReceipt.ToList().Where(a => (a.MANUELNO == "N" && a.RACUN_BR == broj)).ToList();

                App.Log("PM3", broj.ToString(), false);
                // The date comes from the first row that has a DATUM. With no such row,
                // FirstOrDefault yields null and the member access throws.
                var racDatum = OperaReceipt.FirstOrDefault(a => a.DATUM != null).DATUM;
                // The code treats a null result as "some items are not fiscalized" and shows that
                // error. Otherwise it uses the returned list as the summary's IIC references, and
                // their amounts must add up to the summary total.
                var iicovi = Opera.CheckMicrosFiscalizedProMax(rac, racDatum.Value, rir.Invoice.TotPrice,
                    startingReceipt);
                App.Log("PM4", broj.ToString(), false);
                if (iicovi != null)
                {
                    App.Log("PM5", broj.ToString(), false);
                    App.Log("PM6", broj.ToString(), false);
                    rir.Invoice.IICRefs = iicovi.ToArray();
                    // A total of 120 with references summing to 100 is a mismatch. `InvOrdNum` is
                    // then zeroed, and the check below stops the call before a request is stored.
                    if (rir.Invoice.TotPrice != iicovi.Sum(a => a.Amount))
                    {
                        rir.Invoice.InvOrdNum = 0;
                    }
                    if (rir.Invoice.TotPrice != iicovi.Sum(a => a.Amount))
                    {
                        // The message shows the reference sum first and then the invoice total,
                        // both formatted with `App.ci`.
                        MessageBox.Show("Suma ordera nije jednaka iznosu računa." + Environment.NewLine + iicovi.Sum(a => a.Amount).ToString(App.ci) + " : " + rir.Invoice.TotPrice.ToString(App.ci));
                        return;
                    }

                    // The stored request's ID links the following send to the stored row. A null
                    // request ends the call silently.
                    var request = FiscalMethods.CreateDbRequest(rir, ind);
                    App.Log("PM7", broj.ToString(), false);
                    if (request == null)
                        return;
                    var result = FiscalMethods.RegisterInvoiceFiscalize(rir, request.ID, ind, false);
                    App.Log("PM8", broj.ToString(), false);
                    // Success needs both the Success flag and an Error equal to the empty string,
                    // so a successful result carrying any error text is reported as a failure.
                    if (result.Success && result.Error.Equals(""))
                    {
                        MessageBox.Show("Uspješno fiskalizovan račun.", "Info",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);
                        // The last entry in `Application.OpenForms` is taken as the topmost form.
                        // It is closed only when it is one of the two fiscalization forms. This
                        // indexing needs at least one open form.
                        var currentForm = Application.OpenForms[Application.OpenForms.Count - 1];
                        if (currentForm.Name == "Fiskalizacija" || currentForm.Name == "Fiskalizuj")
                        {
                            currentForm.Close();
                        }
                        if (menu != null && menu.VALUE == "Fidelio")
                        {
                            PrinterSettings.PrintReceipt(rir, false, "", false);
                        }
                    }
                    else
                    {
                        // The service error is trimmed and turned into a user message by
                        // `Opera.TranslateError`, which also receives the request for context.
                        MessageBox.Show(Opera.TranslateError(result.Error.Trim(), rir), "Greška",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Neke stavke računa nisu fiskalizovane.", "Greška", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }

                App.Log("PM end", broj.ToString(), false);
            }
            else if (type == 1)
            {
                // Type 1 fiscalizes the manual rows as an order and then creates the summary
                // through the type 3 branch.
                var hotelCode = App.hotelCode;
                // An order already exists when a fiscalized request with IND `O` or `F` has ORGJED
                // equal to `broj` and a `STORNO_REF` containing `ORDER`. When `App.hotelCode` is
                // empty or null, the hotel condition accepts every hotel. The same hotel filter
                // recurs in every later query.
                var orderFiscalized = context.fiscRequests.Any(a =>
                    (a.IND == "O" || a.IND == "F") && a.ORGJED != null && a.ORGJED == broj && a.FIC != null && a.STORNO_REF != null &&
                                                  a.STORNO_REF.Contains("ORDER") &&
                                                  (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null));

                if (!orderFiscalized)
                {
                    // Manual rows (MANUELNO `Y`) of this bill are the only content of the order
                    // request.
                    var manualItems = OperaReceipt.ToList().Where(a => (a.MANUELNO == "Y" && a.RACUN_BR == broj)).ToList();
                    App.Log("Micros & Opera items:" + type, broj.ToString(), false);
                    if (manualItems.Count() > 0)
                    {
                        App.Log("Fiscalize opera " + type, broj.ToString(), false);
                        var manualOrder = Opera.CreateNewOperaReceipt(manualItems.ToList(), 1, broj, fr, "", true);
                        if (manualOrder == null)
                            return;
                        // Setting `Storno_ref` to `ORDER` is what lets the query above find this
                        // order on a later call, so a repeated type 1 call goes straight to the
                        // summary.
                        manualOrder.Storno_ref = "ORDER";
                        App.Log("Fiscalize opera pre create " + type, broj.ToString(), false);
                        var orderRequest = FiscalMethods.CreateDbRequest(manualOrder, ind);
                        App.Log("Fiscalize opera created " + type, broj.ToString(), false);
                        if (orderRequest == null)
                            return;
                        var orderResult = FiscalMethods.RegisterInvoiceFiscalize(manualOrder, orderRequest.ID, ind, false);
                        if (orderResult.Success && orderResult.Error.Equals(""))
                        {
                            App.Log("Fiscalize opera created order fiscalized" + type, broj.ToString(), false);
                            MessageBox.Show("Fiskalizacija ordera uspješna.", "Info",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Asterisk);

                            var currentForm = Application.OpenForms[Application.OpenForms.Count - 1];
                            if (currentForm.Name == "Fiskalizacija" || currentForm.Name == "Fiskalizuj")
                            {
                                currentForm.Close();
                            }
                            if (menu != null && menu.VALUE == "Fidelio")
                            {
                                PrinterSettings.PrintReceipt(manualOrder, false, "", false);
                            }

                            // The summary is created right after the order succeeds, from the same
                            // rows. No `fr` is passed, so the recursive call uses its null
                            // default.
                            FiscalizeReceipt(OperaReceipt, startingReceipt, ind, 3, broj, group);
                        }
                        else
                        {
                            MessageBox.Show(Opera.TranslateError(orderResult.Error.Trim(), manualOrder), "Greška",
                                MessageBoxButtons.OK,
                                MessageBoxIcon.Error);
                        }
                    }
                    else
                    {
                        // With no manual rows nothing is sent. The user is only asked to create
                        // the summary bill, and only a form named `Fiskalizacija` is closed here.
                        MessageBox.Show(
                            "Fiskalizacija uspješna. Molimo Vas da kreirate sumarni račun.",
                            "Info",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);

                        var currentForm = Application.OpenForms[Application.OpenForms.Count - 1];
                        if (currentForm.Name == "Fiskalizacija")
                        {
                            currentForm.Close();
                        }
                    }
                }
                else
                {
                    // The order was fiscalized earlier, so only the summary remains.
                    FiscalizeReceipt(OperaReceipt, startingReceipt, ind, 3, broj, group);
                }
            }
            else if (type == 2)
            {
                // Type 2 is the plain path: build, store and send, with no checks against earlier
                // requests. Each step is logged with the current time.
                App.Log(string.Format("{0}: Type 2", DateTime.Now), broj.ToString(), false);
                var rir = Opera.CreateNewOperaReceipt(OperaReceipt.ToList(), 2, broj, fr, "", true);
                App.Log(string.Format("{0}: Created", DateTime.Now), broj.ToString(), false);
                if (rir == null)
                    return;
                var request = FiscalMethods.CreateDbRequest(rir, ind);
                App.Log(string.Format("{0}: Created request", DateTime.Now), broj.ToString(), false);
                if (request == null)
                    return;
                App.Log(string.Format("{0}: Check ready", DateTime.Now), broj.ToString(), false);
                var result = FiscalMethods.RegisterInvoiceFiscalize(rir, request.ID, ind, false);
                App.Log(string.Format("{0}: Check response", DateTime.Now), broj.ToString(), false);
                if (result.Success && result.Error.Equals(""))
                {
                    MessageBox.Show("Uspješno fiskalizovan račun.", "Info", MessageBoxButtons.OK,
                        MessageBoxIcon.Asterisk);
                    var currentForm = Application.OpenForms[Application.OpenForms.Count - 1];
                    if (currentForm.Name == "Fiskalizacija" || currentForm.Name == "Fiskalizuj")
                    {
                        currentForm.Close();
                    }
                    if (menu != null && menu.VALUE == "Fidelio")
                    {
                        PrinterSettings.PrintReceipt(rir, false, "", false);
                    }
                }
                else
                {
                    MessageBox.Show(Opera.TranslateError(result.Error.Trim(), rir), "Greška", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
            else if (type == 3)
            {
                // Type 3 is the summary that follows an order. Unlike type 0, it takes every
                // non-manual row without filtering by bill number, and it adds the order's IIC to
                // the references.
                var rir = Opera.CreateNewOperaReceipt(OperaReceipt.ToList(), 3, broj, fr, "", true);
                if (rir == null)
                    return;
                rir.Storno_ref = "SUMMARY";
                rir.Invoice.InvType = InvoiceTSType.SUMMARY;
                rir.Invoice.InvTypeSpecified = true;

                var rac = OperaReceipt.ToList().Where(a => a.MANUELNO == "N").ToList();
                // The date comes from the very first row, with no skipping of rows that lack a
                // DATUM. `.Value` therefore needs that row's DATUM to be set.
                var racDatum = OperaReceipt.FirstOrDefault().DATUM;
                var iicovi = Opera.CheckMicrosFiscalizedProMax(rac, racDatum.Value, rir.Invoice.TotPrice,
                    startingReceipt);
                if (iicovi != null)
                {
                    // The first row with PDV `P` is passed to `CheckOperaFiscalized` to find the
                    // IIC of the fiscalized order.
                    var paymentRow = OperaReceipt.Where(x => x.PDV == "P").FirstOrDefault();
                    string operaIkof = "";
                    // The order's IIC is looked up only when the bill has a manual row or a STORNO
                    // text containing `EFIXX`. The returned value `ERROR` stops the call just
                    // below.
                    if (OperaReceipt.Any(a => a.MANUELNO == "Y" || (a.STORNO != null && a.STORNO.Contains("EFIXX"))))
                    {
                        operaIkof = Opera.CheckOperaFiscalized(paymentRow, broj);
                    }

                    if (operaIkof == "ERROR")
                    {
                        MessageBox.Show("Operin račun koji se nalazi u ovom sumarnom računu nije uspješno fiskalizovan",
                            "Greška",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        return;
                    }

                    // The extra reference takes its issue time from the newest stored request with
                    // this IKOF, ordered by DATUM. Its amount comes from the first matching
                    // request, using 0 when AMOUNT is null. The amount is formatted with `App.ci`
                    // and parsed back through `Micros.ParseDecimalTotal`.
                    var operaIicRef = new IICRefType()
                    {
                        IIC = operaIkof,
                        IssueDateTime = eFiscal.Shared.FiscalService.Common.forXML(DateTime.Parse(context.fiscRequests.Where(x => x.IKOF == operaIkof)
                            .OrderByDescending(x => x.DATUM).Select(x => x.DATUM_RACUNA).FirstOrDefault().ToString())),
                        Amount = Micros.ParseDecimalTotal((context.fiscRequests.Where(a => a.IKOF == operaIkof).FirstOrDefault().AMOUNT ?? 0).ToString(App.ci))
                    };
                    // Adding the order's reference before the sum check means the order amount
                    // counts toward the total. Non-manual references of 80 plus an order of 40
                    // must equal a summary total of 120.
                    iicovi.Add(operaIicRef);
                    rir.Invoice.IICRefs = iicovi.ToArray();
                    if (rir.Invoice.TotPrice != iicovi.Sum(a => a.Amount))
                    {
                        rir.Invoice.InvOrdNum = 0;
                    }

                    var request = FiscalMethods.CreateDbRequest(rir, ind);
                    if (rir.Invoice.TotPrice != iicovi.Sum(a => a.Amount))
                    {
                        MessageBox.Show("Suma ordera nije jednaka iznosu računa." + Environment.NewLine + iicovi.Sum(a => a.Amount).ToString(App.ci) + " : " + rir.Invoice.TotPrice.ToString(App.ci));
                        return;
                    }
                    if (request == null)
                        return;
                    var result = FiscalMethods.RegisterInvoiceFiscalize(rir, request.ID, ind, false);
                    if (result.Success && result.Error.Equals(""))
                    {
                        MessageBox.Show("Uspješno fiskalizovan sumarni račun.", "Info",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Asterisk);
                        var currentForm = Application.OpenForms[Application.OpenForms.Count - 1];
                        if (currentForm.Name == "Fiskalizacija" || currentForm.Name == "Fiskalizuj")
                        {
                            currentForm.Close();
                        }
                        if (menu != null && menu.VALUE == "Fidelio")
                        {
                            PrinterSettings.PrintReceipt(rir, false, "", false);
                        }
                    }
                    else
                    {
                        MessageBox.Show(Opera.TranslateError(result.Error.Trim(), rir), "Greška",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    }
                }
                else
                {
                    MessageBox.Show("Neke stavke računa nisu fiskalizovane.", "Greška", MessageBoxButtons.OK,
                        MessageBoxIcon.Error);
                }
            }
            else if (type == 4)
            {
                // Type 4 cancels an earlier invoice. The number of the original is read from the
                // STORNO text of this bill's payment row (PDV `P`).
                var sql = "";

                var hotelCode = App.hotelCode;
                if (App.hotelCode != null && App.hotelCode != "")
                {
                    // Single quotes in the hotel code are doubled before the code is formatted
                    // into the SQL text. `broj` is an int and goes in as digits.
                    sql = string.Format(
                        "select storno from fiskalizacija where pdv = 'P' and HOTELCODE = '{0}' and racun_br = {1}",
                        App.hotelCode.Replace("'", "''"), broj);
                }
                else
                {
                    sql = string.Format(
                        "select storno from fiskalizacija where pdv = 'P' and racun_br = {0}",
                        broj);
                }

                // Spaces are removed and the text is split on `#`, so part [1] must be the
                // original number. For example `X# 1234` becomes `X#1234`, then `X` and `1234`,
                // giving 1234. Fewer than two parts, or a non-numeric part, throws.
                var sFic = context.Database.SqlQuery<Fiskalizacija>(sql).FirstOrDefault().STORNO.Replace(" ", "")
                    .Split(new string[] {"#"}, StringSplitOptions.RemoveEmptyEntries);
                var no = sFic[1].Contains(" ")
                    ? int.Parse(sFic[1].Substring(0, sFic[1].IndexOf(" ")))
                    : int.Parse(sFic[1]);

                // The newest fiscalized non-order request for the original number. Because `&&`
                // binds tighter than `||`, a row matches either by INVNO when ORGJED is null, or
                // by ORGJED when ORGJED is set.
                var ox = context.fiscRequests.Where(
                        a =>
                            (a.INVNO == no && a.ORGJED == null || (a.ORGJED != null && a.ORGJED == no))
                            && a.FIC != null
                            && a.ORDERS == false && (a.IND == "O" || a.IND == "F") &&
                            (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null))
                    .OrderByDescending(a => a.DATUM).FirstOrDefault();
                // The same search, narrowed to requests whose ORGJEDCODE equals `App.BUC`. When
                // this is null while `ox` is set, the original came from another unit and the
                // seller check below decides what happens.
                var razliciti = context.fiscRequests.Where(
                        a =>
                            (a.INVNO == no && a.ORGJED == null || (a.ORGJED != null && a.ORGJED == no))
                            && App.BUC == a.ORGJEDCODE
                            && a.FIC != null
                            && a.ORDERS == false && (a.IND == "O" || a.IND == "F") && (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null))
                    .OrderByDescending(a => a.DATUM).FirstOrDefault();

                var storno =
                    new RegisterInvoiceRequest();
                if (ox != null && razliciti == null)
                {
                    // The original's stored XML request is read back to compare its seller ID with
                    // the IssuerTIN setting of the ENU it was sent from.
                    var serializer = new XmlSerializer(typeof(RegisterInvoiceRequest));
                    var originalRequest = (RegisterInvoiceRequest) serializer.Deserialize(new StringReader(ox.REQUEST));
                    if (originalRequest != null)
                    {
                        // `anyEnu` is the fiscENU row with the original's ENUCODE. The IssuerTIN
                        // setting is the one with TYPE `ENU` linked to that row's ID.
                        var anyEnu =
                            context.fiscENU.FirstOrDefault(a => a.CODE == ox.ENUCODE);
                        var pibSettings = context.fiscSettings
                            .Where(a => a.ENU == anyEnu.ID && a.KEY == "IssuerTIN" && a.TYPE == "ENU")
                            .FirstOrDefault().VALUE;
                        if (originalRequest.Invoice.Seller.IDNum != pibSettings)
                        {
                            var location = "";
                            // The location text is the ENU's DESCR, or an empty string when DESCR
                            // is null. It appears in the refusal message.
                            location = (context.fiscENU
                                       .Where(a => a.CODE == ox.ENUCODE).FirstOrDefault().DESCR != null
                                ? context
                                    .fiscENU
                                    .Where(a => a.CODE == ox.ENUCODE).FirstOrDefault().DESCR
                                : "");

                            MessageBox.Show("Račun koji pokušavate stornirati je fiskalizovan sa lokacije " + location +
                                            " ENU kod (" + ox.ENUCODE +
                                            ") i razlikuje se PIB prodavca. \nMolimo fiskalizujte storno računa sa iste.",
                                "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        // The seller IDs are equal, so the cancellation may go ahead from here.
                        // The user is told about the other ENU, and `razliciti` takes the original
                        // so that the code below uses it.
                        MessageBox.Show(
                            "Originalni račun je fiskalizovan sa drugog ENU-a. ",
                            "Obavještenje", MessageBoxButtons.OK, MessageBoxIcon.Information);
                        razliciti = ox;
                    }
                    else
                    {
                        var location = "";
                        location = (context.fiscENU
                                   .Where(a => a.CODE == ox.ENUCODE).FirstOrDefault().DESCR != null
                            ? context
                                .fiscENU
                                .Where(a => a.CODE == ox.ENUCODE).FirstOrDefault().DESCR
                            : "");
                        MessageBox.Show(
                            "Račun koji pokušavate stornirati je fiskalizovan sa lokacije " + location + " ENU kod (" +
                            ox.ENUCODE +
                            "). \nMolimo fiskalizujte storno računa sa iste.",
                            "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                        return;
                    }
                }
                else if (ox == null)
                {
                    // No fiscalized original was found at all, so there is nothing to cancel.
                    MessageBox.Show("Račun koji pokušavate stornirati nije fiskalizovan.");
                    return;
                }

                // From here `ox` is never null. It is either the match for `App.BUC` or, after the
                // seller check passed, the original from another unit.
                ox = razliciti;
                {
                    // When the original's `STORNO_REF` contains `TAXEX`, the receipt is built with
                    // type 40 and that reference. Otherwise it is built with type 4 and an empty
                    // reference.
                    if (ox.STORNO_REF == null || !ox.STORNO_REF.Contains("TAXEX"))
                    {
                        storno =
                            Opera.CreateNewOperaReceipt(OperaReceipt.ToList(), 4, broj, fr, "", true);
                    }
                    else
                    {
                        storno =
                            Opera.CreateNewOperaReceipt(OperaReceipt.ToList(), 40, broj, fr, ox.STORNO_REF, true);
                    }

                    if (storno == null)
                        return;
                    // Only a STORNO text that splits into exactly two parts counts as a valid
                    // reference. Anything else shows the invalid-reference message at the end of
                    // this block.
                    if (sFic.Length == 2)
                    {
                        App.Log("Storno 1", broj.ToString(), false);
                        // The reference is `STORNO`, then the year of the original's DATUM_RACUNA,
                        // then `#` and the number. Any fiscalized request that already carries the
                        // same reference blocks a second cancellation of that original.
                        storno.Storno_ref = string.Format("STORNO{0}#{1}", ox.DATUM_RACUNA.Year, no);
                        App.Log("Storno 2", broj.ToString(), false);
                        var alreadyCancelled = context.fiscRequests.Any(a => a.FIC != null && a.STORNO_REF == storno.Storno_ref && (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null));
                        if (alreadyCancelled)
                        {
                            MessageBox.Show("Račun iz opere je već storniran." + storno.Storno_ref, "Greška",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }

                        App.Log("Storno 3", broj.ToString(), false);
                        if (ox != null)
                        {
                            // A negative original amount marks the original itself as a
                            // cancellation, which cannot be cancelled again.
                            if (ox.AMOUNT < 0)
                            {
                                MessageBox.Show("Račun koji pokušavate stornirati je storno račun." + storno.Storno_ref, "Greška",
                                    MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }

                            App.Log("Storno 4", broj.ToString(), false);
                            // The corrective block points at the original through its IIC and
                            // issue time. InvType must also be set to CORRECTIVE, with its
                            // Specified flag, so that it is serialized.
                            storno.Invoice.CorrectiveInv = new CorrectiveInvType();
                            storno.Invoice.CorrectiveInv.Type = CorrectiveInvTypeSType.CORRECTIVE;
                            storno.Invoice.CorrectiveInv.IssueDateTime =
                                eFiscal.Shared.FiscalService.Common.forXML(ox.DATUM_RACUNA);
                            storno.Invoice.CorrectiveInv.IICRef = ox.IKOF;
                            storno.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                            storno.Invoice.InvTypeSpecified = true;
                            // The amounts must cancel exactly: an original of 150 needs a
                            // cancellation total of -150.
                            if (ox.AMOUNT + storno.Invoice.TotPrice != 0)
                            {
                                MessageBox.Show("Iznosi originalnog i storno racuna nisu isti.");
                                return;
                            }

                            var request = FiscalMethods.CreateDbRequest(storno, ind);
                            // For one configured `App.PIB` value, the stored cash, card and
                            // transfer amounts must also cancel kind by kind.
                            if (App.PIB == "03091520")
                            {
                                if (ox.PAYMENT_CASH + request.PAYMENT_CASH != 0 || ox.PAYMENT_CC + request.PAYMENT_CC != 0 ||
                                    ox.PAYMENT_VIRMAN + request.PAYMENT_VIRMAN != 0)
                                {
                                    MessageBox.Show("Plaćanja na originalnom i storno računu se razlikuju.");
                                    return;
                                }
                            }

                            // The original's items are read back from its stored XML to check the
                            // cancellation item by item.
                            var analizador = new XmlSerializer(typeof(RegisterInvoiceRequest));
                            var analiziranIc =
                                (RegisterInvoiceRequest) analizador.Deserialize(new StringReader(ox.REQUEST));

                            var listaArtikalaYDE = new List<InvoiceItemType>();
                            var artikli = analiziranIc.Invoice.Items.ToList();
                            // Original lines with the same C, UPA, VR and R are merged into one.
                            // Their Q, PA and VA are summed, PB is taken as PA minus VA, and the
                            // first line's name is kept. Two lines of PA 10 and 15 become one line
                            // of PA 25.
                            artikli = artikli.GroupBy(l => new {l.C, l.UPA, l.VR, l.R})
                                .Select(cl => new InvoiceItemType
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
                                    RRSpecified = true,
                                    R = cl.Select(x => x.R).First(),
                                    RSpecified = true,
                                }).ToList();

                            // Each cancelled item needs original lines with the same first name
                            // word and VAT rate whose summed PA covers its absolute PA. A
                            // cancelled `Coffee` at -4 passes against an original `Coffee` of 5.
                            // On the original side a leading `THE` is skipped and `*` removed; on
                            // the cancellation side only `*` is removed.
                            foreach (var item in storno.Invoice.Items)
                            {
                                string firstWord = item.N.Replace("*", "").Split(' ').FirstOrDefault();
                                if (artikli.Where(a => a.N.Replace("*", "").Split(' ').FirstOrDefault(b => b.ToUpper() != "THE") ==
                                                       firstWord && a.VR == item.VR)
                                        .Sum(a => a.PA) >= Math.Abs(item.PA))
                                {
                                    listaArtikalaYDE.Add(item);
                                }
                                else
                                {
                                    // On a mismatch, every original line with the same VAT rate is
                                    // listed with its PA in the error message, and the call stops.
                                    var artikliLista = artikli.Where(a => a.VR == item.VR).ToList();
                                    string stavka = "";
                                    foreach (var i in artikliLista)
                                    {
                                        stavka += $"{i.N} - {i.PA}{Environment.NewLine}";
                                    }

                                    MessageBox.Show("Stavka " + item.N + " (" + stavka +
                                                    ") na originalnom i korektivnom računu nije ista.", "Greška",
                                        MessageBoxButtons.OK,
                                        MessageBoxIcon.Error);
                                    return;
                                }
                            }


                            if (request == null)
                                return;


                            var result = FiscalMethods.RegisterInvoiceFiscalize(storno, request.ID, ind, false);
                            if (result.Success && result.Error.Equals(""))
                            {
                                MessageBox.Show("Uspješno fiskalizovan račun.", "Info",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Asterisk);

                                var currentForm = Application.OpenForms[Application.OpenForms.Count - 1];
                                if (currentForm.Name == "Fiskalizacija" || currentForm.Name == "Fiskalizuj")
                                {
                                    currentForm.Close();
                                }

                                if (menu != null && menu.VALUE == "Fidelio")
                                {
                                    PrinterSettings.PrintReceipt(storno, false, "", false);
                                }
                            }
                            else
                            {
                                MessageBox.Show(Opera.TranslateError(result.Error.Trim(), storno), "Greška",
                                    MessageBoxButtons.OK,
                                    MessageBoxIcon.Error);
                            }
                        }
                        else
                        {
                            MessageBox.Show(
                                "Neispravna referenca na račun koji se stornira ili taj račun nije fiskalizovan.",
                                "Greška",
                                MessageBoxButtons.OK, MessageBoxIcon.Error);
                            return;
                        }
                    }
                    else
                    {
                        MessageBox.Show("Neispravna referenca na račun koji se stornira.", "Greška",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                        return;
                    }
                }
            }
            else if (type == 5)
            {
                // Type 5 issues a correction of an earlier invoice. The number comes from a
                // payment row whose STORNO contains `KO#` in any letter case. When no such row
                // exists, FirstOrDefault is null and the access throws.
                var koment = OperaReceipt.Where(a => a.PDV == "P" && a.STORNO != null && a.STORNO.ToUpper().Contains("KO#")).FirstOrDefault().STORNO;
                var currStrno = "";
                var hotelCode = App.hotelCode;
                if (koment.Contains(";"))
                {
                    // With a semicolon, the number is the text between `KO#` and the first `;`, so
                    // `KO#1234;note` gives `1234`.
                    currStrno = koment.Substring(koment.ToUpper().IndexOf("KO#") + 3, (koment.IndexOf(";") - (koment.ToUpper().IndexOf("KO#") + 3)));
                }
                else
                {
                    // Without a semicolon, the second `#` part is cut at its first space, so
                    // `KO#1234 note` gives `1234`.
                    string[] sFic = koment.Split(new string[] { "#" },
                      StringSplitOptions.RemoveEmptyEntries);
                    if (sFic[1].Contains(" "))
                    {
                        currStrno = sFic[1].Substring(0, sFic[1].IndexOf(" "));
                    }
                    else
                    {
                        currStrno = sFic[1].Substring(0);
                    }
                }
                int originalNo = -1;
                try
                {
                    // Any text that is not an int, including an empty string, lands in the catch,
                    // which asks the user to check the correction comment.
                    originalNo = int.Parse(currStrno);
                }
                catch (Exception)
                {
                    MessageBox.Show("Molimo provjerite komentar za korektivni račun.", "Greška",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Error);

                    return;
                }
                // The original counts as fiscalized when any fiscalized request with IND `O` or
                // `F` matches the number by INVNO or ORGJED, using the same precedence rule as in
                // type 4.
                var originalFiscalized = context.fiscRequests.Any(a =>
                  (a.IND == "O" || a.IND == "F") &&
                  a.FIC != null && (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null) &&
                  (a.INVNO == originalNo && a.ORGJED == null || (a.ORGJED != null && a.ORGJED == originalNo)));
                if (originalFiscalized)
                {
                    // Unlike type 4, this takes the first non-order match with no ordering by date
                    // and no `App.BUC` filter.
                    var ox = context.fiscRequests.Where(
                            a =>
                                (a.IND == "O" || a.IND == "F")
                                && a.FIC != null
                                && a.ORDERS == false && (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null) 
                                && (a.INVNO == originalNo && a.ORGJED == null || (a.ORGJED != null && a.ORGJED == originalNo)))
                        .FirstOrDefault();
                    RegisterInvoiceRequest corrective = null;
                    {
                        // Only a `STORNO_REF` exactly equal to `TAXEX` selects type 50 with that
                        // reference. All other values select type 5.
                        if (ox.STORNO_REF != "TAXEX")
                        {
                            corrective =
                                Opera.CreateNewOperaReceipt(OperaReceipt.ToList(), 5, broj, fr, "", true);
                        }
                        else
                        {
                            corrective =
                                Opera.CreateNewOperaReceipt(OperaReceipt.ToList(), 50, broj, fr, ox.STORNO_REF, true);
                        }

                        if (corrective == null)
                            return;
                        // Every correction of the same original gets the same `DISCOUNT`
                        // reference, built from the year and number. The query below relies on
                        // that to total the earlier corrections.
                        corrective.Storno_ref = string.Format("DISCOUNT{0}#{1}", ox.DATUM_RACUNA.Year, originalNo);

                        var alreadyCorrected = context.fiscRequests.Any(a => a.FIC != null && a.STORNO_REF == corrective.Storno_ref);
                        if (alreadyCorrected)
                        {
                            // Sum of already fiscalized corrections plus this one. It must not
                            // fall below the negated original amount (see sign).
                            decimal? totalDisc = context.fiscRequests.Where(a => a.FIC != null && a.STORNO_REF == corrective.Storno_ref).Sum(a => a.AMOUNT) + corrective.Invoice.TotPrice;
                            // For example, an original of 100 with earlier corrections of -30 and
                            // a new one of -50 gives -80, which is allowed. A further -40 would
                            // give -120, which is below -100 and is refused.
                            if (totalDisc < ox.AMOUNT * sign)
                            {
                                MessageBox.Show("Suma korektivnih računa je veća od originalnog.", "Greška",
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Error);

                                return;
                            }
                        }

                        // The original's items are merged by C, UPA, VR and R exactly as in type
                        // 4, and every corrective item is then matched against them.
                        var analizador = new XmlSerializer(typeof(RegisterInvoiceRequest));
                        RegisterInvoiceRequest analiziranIc =
                            (RegisterInvoiceRequest)analizador.Deserialize(new StringReader(ox.REQUEST));

                        List<InvoiceItemType> listaArtikalaYDE = new List<InvoiceItemType>();
                        List<InvoiceItemType> artikli = analiziranIc.Invoice.Items.ToList();
                        artikli = artikli.GroupBy(l => new { l.C, l.UPA, l.VR, l.R })
                          .Select(cl => new InvoiceItemType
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
                              RRSpecified = true,
                              R = cl.Select(x => x.R).First(),
                              RSpecified = true,
                          }).ToList();

                        foreach (var item in corrective.Invoice.Items)
                        {
                            // Here a leading `THE` is skipped on both sides, so `The Soup` and
                            // `Soup` have the same first word.
                            string firstWord = item.N.Replace("*", "").Split(' ').FirstOrDefault(a => a.ToUpper() != "THE");
                            if (artikli.Where(a => a.N.Replace("*", "").Split(' ').FirstOrDefault(b => b.ToUpper() != "THE") ==
                                              firstWord && a.VR == item.VR).Sum(a => a.PA) >= Math.Abs(item.PA))
                            {
                                listaArtikalaYDE.Add(item);
                            }
                            else
                            {
                                var artikliLista = artikli.Where(a => a.VR == item.VR).ToList();
                                string stavka = "";
                                foreach (var i in artikliLista)
                                {
                                    stavka += $"{i.N} - {i.PA}{Environment.NewLine}";
                                }
                                MessageBox.Show("Stavka " + item.N + " (" + stavka + ") na originalnom i korektivnom računu nije ista.", "Greška",
                                  MessageBoxButtons.OK,
                                  MessageBoxIcon.Error);
                                return;
                            }
                        }

                        // Every item reaching this point matched an original, because a mismatch
                        // returns. The totals are then rebuilt from the items and their VAT groups,
                        // so the receipt's own totals are not used.
                        corrective.Invoice.Items = listaArtikalaYDE.ToArray();
                        // The VAT groups are computed from the kept items by `Micros.SameTax`. All
                        // three totals are sums formatted with `App.ci` and parsed by
                        // `Micros.ParseDecimalTotal`.
                        corrective.Invoice.SameTaxes = Micros.SameTax(corrective).ToArray();
                        corrective.Invoice.TotPrice = Micros
                            .ParseDecimalTotal(corrective.Invoice.Items.Select(a => a.PA).Sum()
                                .ToString(App.ci));
                        corrective.Invoice.TotPriceWoVAT = Micros
                            .ParseDecimalTotal(corrective.Invoice.SameTaxes.Select(a => a.PriceBefVAT).Sum()
                                .ToString(App.ci));
                        corrective.Invoice.TotVATAmt = Micros
                            .ParseDecimalTotal(corrective.Invoice.SameTaxes.Select(a => a.VATAmt).Sum()
                                .ToString(App.ci));

                        // For each VAT rate, the original VAT plus the corrective VAT must not go
                        // below zero: an original of 10 with a correction of -12 is refused. Each
                        // rate on the correction must also exist on the original, or
                        // FirstOrDefault yields null.
                        foreach (var tax in corrective.Invoice.SameTaxes)
                        {
                            if (analiziranIc.Invoice.SameTaxes.FirstOrDefault(a => a.VATRate == tax.VATRate)
                                .VATAmt + tax.VATAmt < 0)
                            {
                                MessageBox.Show("Porez " + tax.VATRate + " je veći na korektivnom računu.", "Greška",
                                  MessageBoxButtons.OK,
                                  MessageBoxIcon.Error);
                                return;
                            }
                        }

                        // The absolute corrective total may not exceed the original total: -120
                        // against an original of 100 is refused.
                        if (Math.Abs(corrective.Invoice.TotPrice) > analiziranIc.Invoice.TotPrice)
                        {
                            MessageBox.Show("Iznos korektivnog računa je veći od originalnog.", "Greška",
                              MessageBoxButtons.OK,
                              MessageBoxIcon.Error);
                            return;
                        }

                        // The corrective block is filled in only after every check has passed,
                        // pointing at the original's IIC and issue time.
                        corrective.Invoice.CorrectiveInv = new CorrectiveInvType();
                        corrective.Invoice.CorrectiveInv.IICRef = ox.IKOF;
                        corrective.Invoice.CorrectiveInv.IssueDateTime =
                            eFiscal.Shared.FiscalService.Common.forXML(ox.DATUM_RACUNA);
                        corrective.Invoice.CorrectiveInv.Type = CorrectiveInvTypeSType.CORRECTIVE;
                        corrective.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                        corrective.Invoice.InvTypeSpecified = true;
                        var request = FiscalMethods.CreateDbRequest(corrective, ind);
                        if (request == null)
                            return;


                        var result = FiscalMethods.RegisterInvoiceFiscalize(corrective, request.ID, ind, false);
                        if (result.Success && result.Error.Equals(""))
                        {
                            MessageBox.Show("Uspješno fiskalizovan račun.", "Info",
                                  MessageBoxButtons.OK,
                                  MessageBoxIcon.Asterisk);
                            var currentForm = Application.OpenForms[Application.OpenForms.Count - 1];
                            if (currentForm.Name == "Fiskalizacija" || currentForm.Name == "Fiskalizuj")
                            {
                                currentForm.Close();
                            }

                            if (menu != null && menu.VALUE == "Fidelio")
                            {
                                PrinterSettings.PrintReceipt(corrective, false, "", false);
                            }
                        }
                        else
                        {
                            MessageBox.Show(Opera.TranslateError(result.Error.Trim(), corrective), "Greška",
                                  MessageBoxButtons.OK,
                                  MessageBoxIcon.Error);
                            return;
                        }


                    }
                }
                else
                {
                    MessageBox.Show("Originalni račun od kojeg pokušavate napraviti korekciju nije fiskalizovan.", "Greška",
                            MessageBoxButtons.OK,
                            MessageBoxIcon.Error);
                    return;
                }
            }
            else if (type == 6)
            {
                // Type 6 fiscalizes a final bill that uses an earlier advance. It is built with
                // receipt type 2 and its payments are relabelled as advance payments where they
                // fit.
                int no;
                FiscalRequest avans;
                List<Fiskalizacija> sentRequest = OperaReceipt.ToList();
                RegisterInvoiceRequest transfer =
                    Opera.CreateNewOperaReceipt(sentRequest, 2, broj, fr, "", false);

                // The row whose STORNO contains `AVANS#` carries the advance's number. It is read
                // only when the built bill has no ADVANCE payment, and then it must exist, or the
                // split throws.
                var advanceItem = OperaReceipt.FirstOrDefault(a =>
                    a.STORNO != null && a.STORNO.ToUpper().Contains("AVANS#"));
                var enu = App.code;
                var hotelCode = App.hotelCode;
                if (transfer == null)
                    return;

                // This branch runs only when the built bill has no advance payment yet. The
                // advance is then found by number, and matching payments are relabelled as advance
                // payments.
                if (!transfer.Invoice.PayMethods.Any(a => a.Type == PaymentMethodTypeSType.ADVANCE))
                {
                    string[] ficSplit = advanceItem.STORNO.Split(new string[] { "#" },
                      StringSplitOptions.RemoveEmptyEntries);

                    no = int.Parse(ficSplit[1]);
                    // The advance must have been sent from this ENU (`App.code`). For one
                    // configured `App.PIB` value, a request from the `App.BUC` unit is also
                    // accepted. Its INVTYPE must be null or `ADVANCE`, and the number is matched
                    // through ORGJED or INVNO.
                    avans = context.fiscRequests.Where(a =>
                            (a.ENUCODE == enu || App.PIB == "03067637" && App.BUC == a.ORGJEDCODE) &&
                            a.FIC != null && (a.INVTYPE == null || a.INVTYPE == "ADVANCE") && ((a.ORGJED != null && a.ORGJED == no) ||
                            (a.ORGJED == null && a.INVNO == no)) && (a.IND == "O" || a.IND == "F") &&
                                               (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null))
                        .FirstOrDefault();
                    if (avans == null)
                    {
                        // When the advance exists but from another ENU, the user is told to
                        // fiscalize from that machine. When it exists nowhere, the advance is
                        // reported as not fiscalized.
                        if (context.fiscRequests.Any(a => a.FIC != null && (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null) && (a.INVTYPE == null || a.INVTYPE == "ADVANCE") && ((a.ORGJED != null && a.ORGJED == no) ||
                           (a.ORGJED == null && a.INVNO == no))
                            && (a.IND == "O" || a.IND == "F")))
                        {
                            MessageBox.Show("Avansni račun je fiskalizovan sa drugog računara, molimo pokušajte fiskalizaciju sa istog.", "Greška",
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);

                            return;
                        }
                        MessageBox.Show("Avansni račun nije fiskalizovan.", "Greška",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Error);

                        return;
                    }

                    // Each payment kind of the final bill may not exceed the same kind on the
                    // advance. The first fitting payment is relabelled as an advance payment that
                    // references the advance's IIC; with no fitting payment of a kind, none is.
                    // Example: cash advance 200 and final cash 150 makes the 150 an advance payment.
                    if (avans.PAYMENT_CASH != 0 && transfer.Invoice.PayMethods.Any(a =>
                            a.Type == PaymentMethodTypeSType.BANKNOTE && a.Amt >
                            avans.PAYMENT_CASH))
                    {
                        MessageBox.Show("Avansno keš plaćanje ima manji iznos od keš plaćanja konačnog računa.", "Greška",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Error);

                        return;
                    }

                    if (avans.PAYMENT_CASH != 0)
                    {
                        var payment = transfer.Invoice.PayMethods.Where(a =>
                            a.Type == PaymentMethodTypeSType.BANKNOTE &&
                            a.Amt <=
                            avans.PAYMENT_CASH).FirstOrDefault();
                        if (payment != null)
                        {
                            payment.Type = PaymentMethodTypeSType.ADVANCE;
                            payment.AdvIIC = avans.IKOF;
                        }
                    }

                    // A card amount above the advance's card amount stops the call, just as for
                    // cash.
                    if (avans.PAYMENT_CC != 0 && transfer.Invoice.PayMethods.Any(a =>
                            a.Type == PaymentMethodTypeSType.CARD &&
                            a.Amt > avans.PAYMENT_CC))
                    {
                        MessageBox.Show("Avansno kartično plaćanje ima manji iznos od kartičnog plaćanja konačnog računa.", "Greška",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Error);
                        return;
                    }

                    if (avans.PAYMENT_CC != 0)
                    {
                        // With several card payments, only one equal to the advance's card amount
                        // is relabelled. Cards of 50 and 80 against an advance card amount of 80
                        // relabel the 80. With exactly one card payment, any amount up to the
                        // advance qualifies.
                        if (transfer.Invoice.PayMethods.Count(a => a.Type == PaymentMethodTypeSType.CARD) != 1)
                        {
                            var payment = transfer.Invoice.PayMethods.Where(a =>
                                a.Type == PaymentMethodTypeSType.CARD &&
                                a.Amt == avans.PAYMENT_CC).FirstOrDefault();
                            if (payment != null)
                            {
                                payment.Type = PaymentMethodTypeSType.ADVANCE;
                                payment.AdvIIC = avans.IKOF;
                            }
                        }
                        else
                        {
                            var payment = transfer.Invoice.PayMethods.Where(a =>
                                a.Type == PaymentMethodTypeSType.CARD &&
                                a.Amt <= avans.PAYMENT_CC).FirstOrDefault();
                            if (payment != null)
                            {
                                payment.Type = PaymentMethodTypeSType.ADVANCE;
                                payment.AdvIIC = avans.IKOF;
                            }
                        }
                    }

                    // Transfer payments (ACCOUNT) follow the cash rule: any transfer above the
                    // advance's transfer amount stops the call, otherwise the first transfer
                    // within it is relabelled.
                    if (avans.PAYMENT_VIRMAN != 0 && transfer.Invoice.PayMethods.Any(a =>
                            a.Type == PaymentMethodTypeSType.ACCOUNT && a.Amt >
                            avans.PAYMENT_VIRMAN))
                    {
                        MessageBox.Show("Avansno virman plaćanje ima manji iznos od virman plaćanja konačnog računa.", "Greška",
                      MessageBoxButtons.OK,
                      MessageBoxIcon.Error);

                        return;
                    }

                    if (avans.PAYMENT_VIRMAN != 0)
                    {
                        var payment = transfer.Invoice.PayMethods.Where(a =>
                            a.Type == PaymentMethodTypeSType.ACCOUNT &&
                            a.Amt <=
                            avans.PAYMENT_VIRMAN).FirstOrDefault();
                        if (payment != null)
                        {
                            payment.Type = PaymentMethodTypeSType.ADVANCE;
                            payment.AdvIIC = avans.IKOF;
                        }
                    }


                    // When the advance was itself paid by advance, the whole bill total must fit
                    // within it. The first payment of any kind within that amount is then
                    // relabelled.
                    if (avans.PAYMENT_ADVANCE != 0 &&
                        transfer.Invoice.TotPrice > avans.PAYMENT_ADVANCE)
                    {
                        MessageBox.Show("Avansno plaćanje ima manji iznos od plaćanja konačnog računa.",
                            "Greška", MessageBoxButtons.OK,
                            MessageBoxIcon.Error);

                        return;
                    }

                    if (avans.PAYMENT_ADVANCE != 0)
                    {
                        var payment = transfer.Invoice.PayMethods.Where(a =>
                            a.Amt <=
                            avans.PAYMENT_ADVANCE).FirstOrDefault();
                        payment.Type = PaymentMethodTypeSType.ADVANCE;
                        payment.AdvIIC = avans.IKOF;
                    }
                }
                else if (App.PIB == "02005328")
                {
                    // For one configured `App.PIB` value, the advance IIC comes from the first
                    // payment row whose STORNO starts with a token that parses as a Guid. The text
                    // is split on spaces and on the character with code 1. That IIC goes into the
                    // first ADVANCE payment.
                    var IcFinal = OperaReceipt.FirstOrDefault(a =>
                        a.PDV == "P" && a.STORNO != null && Guid.TryParse(
                            a.STORNO.Split(new char[] { ' ', (char)1 }).FirstOrDefault(), out Guid outTest))
                        .STORNO.Split(new char[] { ' ', (char)1 })
                        .FirstOrDefault();
                    transfer.Invoice.PayMethods
                        .FirstOrDefault(a => a.Type == PaymentMethodTypeSType.ADVANCE).AdvIIC = IcFinal;
                }
                else if (OperaReceipt.Any(a => a.PDV == "P" && a.STORNO != null && Guid.TryParse(
                    a.STORNO.Split(new char[] { ' ', (char)1 }).FirstOrDefault(), out Guid outTest)))
                {
                    var IcFinal = OperaReceipt.FirstOrDefault(a =>
                        a.PDV == "P" && a.STORNO != null && Guid.TryParse(
                            a.STORNO.Split(new char[] { ' ', (char)1 }).FirstOrDefault(), out Guid outTest))
                        .STORNO.Split(new char[] { ' ', (char)1 }).FirstOrDefault();
                    transfer.Invoice.PayMethods
                        .FirstOrDefault(a => a.Type == PaymentMethodTypeSType.ADVANCE).AdvIIC = IcFinal;
                }

                // Payments are merged by type after relabelling, so a relabelled payment joins any
                // existing ADVANCE entry. ADVANCE payments of 100 and 50 become one of 150, which
                // keeps the first entry's AdvIIC.
                transfer.Invoice.PayMethods = transfer.Invoice.PayMethods.GroupBy(l => l.Type)
                    .Select(cl => new PayMethodType
                    {
                        Type = cl.First().Type,
                        Amt = cl.Sum(c => c.Amt),
                        AdvIIC = cl.First().AdvIIC
                    }).ToArray();
                // Marks the final bill with invoice type NONCASH before it is stored and sent.
                transfer.Invoice.TypeOfInv = InvoiceSType.NONCASH;
                // The request is stored and sent only after all payment changes, so the stored
                // request holds the merged NONCASH version.
                var request = FiscalMethods.CreateDbRequest(transfer, ind);
                if (request == null)
                    return;


                var result = FiscalMethods.RegisterInvoiceFiscalize(transfer, request.ID, ind, false);
                if (result.Success && result.Error.Equals(""))
                {
                    MessageBox.Show("Uspješno fiskalizovan račun.", "Info",
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Asterisk);
                    var currentForm = Application.OpenForms[Application.OpenForms.Count - 1];
                    if (currentForm.Name == "Fiskalizacija" || currentForm.Name == "Fiskalizuj")
                    {
                        currentForm.Close();
                    }

                    if (menu != null && menu.VALUE == "Fidelio")
                    {
                        PrinterSettings.PrintReceipt(transfer, false, "", false);
                    }
                }
                else
                {
                    MessageBox.Show(Opera.TranslateError(result.Error.Trim(), transfer), "Greška",
                          MessageBoxButtons.OK,
                          MessageBoxIcon.Error);
                    return;
                }
            }
        }
    }
}
