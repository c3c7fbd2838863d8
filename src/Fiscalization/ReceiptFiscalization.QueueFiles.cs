/*
 * Reads text lists of receipts and, for each line, compares, links or corrects the fiscal requests
 * kept in the FiscalContext table. CheckSummary nets a fiscalized summary invoice's items against
 * the items of the fiscalized orders that reference it, and hands any non-zero difference to
 * SaveReceiptAsTxt, which writes the request as JSON to a text file. CheckForStorno and
 * DoubleValues first make sure a cash deposit is registered, registering one when App.autoDeposit
 * is set, and return without work if there still is none. CheckForStorno links order rows to their
 * fiscalized summary or, when there is no summary, reverses older orders through CalculateOrder.
 * DoubleValues issues a corrective invoice that takes back half of each listed invoice.
 */
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.Models;
using eFiscal.Shared;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using System.Windows.Forms;
using Newtonsoft.Json;

namespace eFiscalTray.Fiscalization
{
    public static partial class ReceiptFiscalization
    {
        /// <summary>
        /// Each line of txt is taken as the IKOF of a summary invoice; one context and one
        /// serializer serve all lines.
        /// </summary>
        internal static void CheckSummary(string txt)
        {
            var db = new FiscalContext(forTray: false);
            var lines = txt.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToArray();

            var formatter = new XmlSerializer(typeof(RegisterInvoiceRequest));

            foreach (var line in lines)
            {
                var split = line.Split(new[] { Environment.NewLine }, StringSplitOptions.None);
                var ikof = split[0];

                var summaryInvoice = db.fiscRequests.Where(a => a.IKOF == ikof && a.FIC != null && a.INVTYPE == "SUMMARY").FirstOrDefault();
                // A line with no fiscalized SUMMARY row of this IKOF (an empty last line too) is
                // skipped, so the remaining lines are still checked.
                if (summaryInvoice == null)
                    continue;
                // The summary's stored XML REQUEST is rebuilt into a RegisterInvoiceRequest so its
                // items can be compared.
                var summaryIn = (RegisterInvoiceRequest)formatter.Deserialize(new StringReader(summaryInvoice.REQUEST));
                // The fiscalized orders that point at this summary through SUMMARY_REF are turned
                // into invoice items by GetCheckFromOrders.
                var credit = db.fiscRequests.Where(a => a.SUMMARY_REF == ikof && a.FIC != null).ToList().GetCheckFromOrders();
                var summaryItems = summaryIn.Invoice.Items.ToList();

                // Negating the summary's quantity and amounts makes each group's later sum come
                // out as orders minus summary, so a summary line of Q 3 and an order line of Q 3
                // in one group sum to 0. UPA keeps its sign because it is a grouping key.
                foreach (var itm in summaryItems)
                {
                    itm.Q = itm.Q * (-1);
                    itm.PB = itm.PB * -1;
                    itm.VA = itm.VA * -1;
                    itm.PA = itm.PA * -1;
                }

                summaryItems.AddRange(credit.ToList());

                // Items group by code, unit price with VAT and VAT rate; lines with unit "kg"
                // group by their weight too, so weighed lines of other weights are never merged
                // with each other, while a summary line and its order line of one weight cancel.
                summaryItems = summaryItems.GroupBy(l => new {
                    l.C,
                    l.UPA,
                    l.VR,
                    Weight = l.U == "kg" ? (double?)Math.Abs(l.Q) : null
                }).Select(cl =>
                {
                    // Q, PA and VA are summed, while PB is derived as summed PA less summed VA;
                    // for example, PA 12.10 and VA 2.10 give PB 10.00. Name, code, unit, prices
                    // and VR are taken from the group's first line.
                    return new InvoiceItemType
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
                    };
                }).ToList();

                // Each value is formatted with App.ci and read back through Micros.ParseDecimal,
                // so the sums take that method's decimal form.
                foreach (var si in summaryItems)
                {
                    si.UPB = eFiscal.Shared.Models.Micros.ParseDecimal(si.UPB. ToString(App.ci));
                    si.UPA = eFiscal.Shared.Models.Micros.ParseDecimal(si.UPA.ToString(App.ci));
                    si.PB = eFiscal.Shared.Models.Micros.ParseDecimal(si.PB.ToString(App.ci));
                    si.PA = eFiscal.Shared.Models.Micros.ParseDecimal(si.PA.ToString(App.ci));
                    si.VA = eFiscal.Shared.Models.Micros.ParseDecimal(si.VA.ToString(App.ci));
                }

                // Groups whose quantities cancel to zero match exactly and are dropped, so only
                // the differences stay.
                summaryItems = summaryItems.Where(a => a.Q != 0).ToList();

                // A summary that fully matches its orders writes nothing. Otherwise the summary
                // request, now holding only the difference items, is written out under its IIC.
                if (summaryItems.Count > 0)
                {
                    summaryIn.Invoice.Items = summaryItems.ToArray();
                    SaveReceiptAsTxt(summaryIn, "");
                }
            }
        }


        /// <summary>
        /// Writes inv as JSON to C:\Intel\&lt;IIC&gt;.txt, followed by a newline and the local
        /// time. Because the file is deleted first, the append acts as an overwrite and the file
        /// holds only the last write for that IIC. File.Delete does not throw when the file is
        /// absent.
        /// </summary>
        public static void SaveReceiptAsTxt(RegisterInvoiceRequest inv, string error = "")
        {
            if (!Directory.Exists(@"C:\Intel"))
            {
                Directory.CreateDirectory(@"C:\Intel");
            }
            File.Delete(@"C:\Intel\" + inv.Invoice.IIC + ".txt");
            string json = JsonConvert.SerializeObject(inv);
            File.AppendAllText(@"C:\Intel\" + inv.Invoice.IIC + ".txt", json + "\n" + DateTime.Now.ToString());
        }

        internal static void CheckForStorno(string txt)
        {
            var lines = txt.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToArray();

            bool autoDepozit = App.autoDeposit;
            decimal depozit = App.deposit;
            // If Depozit.Unesen reports no deposit and auto deposit is on, a cash deposit of
            // App.deposit is registered. The check then runs again, and the method ends without
            // reading any line if there is still no deposit.
            if (!Depozit.Unesen() && autoDepozit)
            {
                FiscalMethods.RegisterCashDeposit(Opera.CashDeposit(depozit, 0));
            }

            if (!Depozit.Unesen())
                return;


            var db = new FiscalContext(forTray: false);
            var formatter = new XmlSerializer(typeof(RegisterInvoiceRequest));
            foreach (var line in lines)
            {
                // Each line is expected as "org,orgjed,rev"; the middle field is the numeric org
                // unit. A line with fewer than three fields (an empty last line too) is skipped.
                var split = line.Split(new[] { "," }, StringSplitOptions.None);
                if (split.Length < 3)
                    continue;
                var org = split[0].Trim();
                var rev = split[2].Trim();
                // int.Parse throws on a non-numeric middle field, and since this is outside any
                // try, such a line ends the whole run.
                var orgjed = int.Parse(split[1], App.ci);
                
                // Whether a SUMMARY row exists for this org, rev and org unit decides the path:
                // link the orders to it, or reverse them.
                if (db.fiscRequests.Any(a => a.ORG == org && a.REV == rev && a.ORGJED == orgjed && a.INVTYPE == "SUMMARY"))
                {
                    var summaryInvoice = db.fiscRequests.Where(a => a.ORG == org && a.REV == rev && a.ORGJED == orgjed && a.INVTYPE == "SUMMARY").FirstOrDefault();
                    // Only a fiscalized summary (FIC set) is linked. An unfiscalized one is
                    // reported in a message box and the line is skipped.
                    if (summaryInvoice.FIC != null)
                    {
                        App.Log($"{org}-{rev}-{orgjed} ima svoj sumarni racun.", "roomcharge file exception", true);

                        // Every order row of the key gets the summary's date and IKOF, but
                        // SUMMARIZED is set only on orders from the summary's calendar day.
                        // Changes are saved after each row.
                        foreach (var invoice in db.fiscRequests.Where(a => a.ORG == org && a.REV == rev && a.ORGJED == orgjed && a.ORDERS == true))
                        {
                            invoice.SUMMARY_DATE = summaryInvoice.DATUM_RACUNA;
                            invoice.SUMMARY_REF = summaryInvoice.IKOF;
                            if (invoice.DATUM_RACUNA.Date == summaryInvoice.DATUM_RACUNA.Date)
                            {
                                invoice.SUMMARIZED = true;
                            }
                            db.SaveChanges();
                        }
                    }
                    else
                    {
                        MessageBox.Show($"{org}-{rev}-{orgjed} ima svoj sumarni racun koji nije fiskalizovan.");
                        continue;
                    }
                }
                else
                {
                    // Any failure in this branch is logged and the loop moves on; that includes a
                    // missing order row, which leaves inv null so the next line throws.
                    try
                    {
                        var inv = db.fiscRequests.Where(a => a.ORG == org && a.REV == rev && a.ORGJED == orgjed && a.ORDERS == true).FirstOrDefault();
                        // Orders dated today are left alone, as are order sets whose amounts
                        // already net to zero, such as 50 and -50.
                        if (inv.DATUM_RACUNA.Date == DateTime.Now.Date)
                        {
                            continue;
                        }
                        if (db.fiscRequests.Where(a => a.ORG == org && a.REV == rev && a.ORGJED == orgjed && a.ORDERS == true).Sum(a => a.AMOUNT) == 0)
                        {
                            continue;
                        }

                        // The first order's request serves as a template: its metadata is copied
                        // from the row and its items are emptied before CalculateOrder is called
                        // with these flags.
                        var inreq = (RegisterInvoiceRequest)formatter.Deserialize(new StringReader(inv.REQUEST));

                        inreq.RevID = inv.REV;
                        inreq.MICROS_ID = inv.ORG;
                        inreq.MICROS_NO = inv.ORGJED ?? -1;
                        inreq.Operator = inv.USER_NAME;
                        inreq.TableNo = inv.TABLE_NUMBER;
                        inreq.Group = inv.GROUP_CODE;
                        inreq.Storno_ref = inv.STORNO_REF;
                        inreq.Invoice.Items = new InvoiceItemType[0];
                        CalculateOrder(inreq, false, true, true, true, false, false);

                        // A new context is created before the fiscalized amount is read back, and
                        // later lines of the loop use it too. If the fiscalized order amounts
                        // still do not net to zero, the reversal is logged as failed.
                        db = new FiscalContext(forTray: false);
                        var fiscalizedSum = db.fiscRequests.Where(a => a.ORG == org && a.REV == rev && a.ORGJED == orgjed && a.ORDERS == true && a.FIC != null).Sum(a => a.AMOUNT);
                        if (fiscalizedSum != 0)
                        {
                            App.Log($"{org}-{rev}-{orgjed} neuspjesno storniran.", "CheckForStorno");
                        }
                        else
                        {
                            App.Log($"{org}-{rev}-{orgjed} uspjesno storniran.", "CheckForStornoSS", false);
                        }
                    }
                    catch (Exception ex)
                    {
                        App.Log(ex.ToString(), "CheckForStornoException");
                    }

                }
            }

            // Shown once after all lines, but not when the deposit check has returned early.
            MessageBox.Show("No more missions.");
        }

        internal static void DoubleValues(string txt)
        {
            var lines = txt.Split(new[] { Environment.NewLine }, StringSplitOptions.None).ToArray();

            bool autoDepozit = App.autoDeposit;
            decimal depozit = App.deposit;
            if (!Depozit.Unesen() && autoDepozit)
            {
                FiscalMethods.RegisterCashDeposit(Opera.CashDeposit(depozit, 0));
            }

            if (!Depozit.Unesen())
                return;

            var db = new FiscalContext(forTray: false);
            var formatter = new XmlSerializer(typeof(RegisterInvoiceRequest));

            string ind = "";

            // ind tags each created request by app type. POS and Micros share "M", STANDALONE and
            // RESTAPI share "S", and any other type leaves it empty.
            switch (App.appType)
            {
                case App.AppType.POS:
                case App.AppType.Micros:
                    ind = "M";
                    break;
                case App.AppType.OSCAR:
                    ind = "O";
                    break;
                case App.AppType.TEA:
                    ind = "F";
                    break;
                case App.AppType.STANDALONE:
                case App.AppType.RESTAPI:
                    ind = "S";
                    break;
                default:
                    break;
            }

            foreach (var line in lines)
            {
                var split = line.Split(new[] { "," }, StringSplitOptions.None);
                if (split.Length < 3)
                    continue;
                // Each line is expected as "org,invno,orgjed"; only non-voided invoices of the
                // current ENU code are matched. A line with fewer fields (an empty last line) is
                // skipped.
                var org = split[0];
                // As in CheckForStorno, a parse failure here is outside the try and ends the run.
                var invno = int.Parse(split[1], App.ci);
                var orgjed = int.Parse(split[2], App.ci);
                try
                {
                    // If no row matches, inv is null and the next line throws; the catch logs this
                    // and goes on to the next line.
                    var inv = db.fiscRequests.Where(a => a.ORGJED == orgjed && a.ORG == org && a.INVNO == invno && a.ENUCODE == App.code && a.VOIDED == false).FirstOrDefault();

                    var inreq = (RegisterInvoiceRequest)formatter.Deserialize(new StringReader(inv.REQUEST));

                    inreq.RevID = inv.REV;
                    inreq.MICROS_ID = inv.ORG;
                    inreq.MICROS_NO = inv.ORGJED ?? -1;
                    inreq.Operator = inv.USER_NAME;
                    inreq.TableNo = inv.TABLE_NUMBER;
                    inreq.Group = inv.GROUP_CODE;
                    inreq.Storno_ref = inv.STORNO_REF;

                    // Clearing IIC and Signature and assigning a new UUID make the copy a new
                    // request rather than a resend of the original.
                    inreq.Invoice.IIC = null;
                    inreq.Signature = null;
                    inreq.Header.UUID = Guid.NewGuid().ToString();
                    var items = inreq.Invoice.Items.ToList();

                    // Halving UPA and negating Q takes back half of each line: Q 2 at UPA 10
                    // becomes Q -2 at UPA 5, and CalculateItemValues then recomputes the line's
                    // values.
                    foreach (var itm in items)
                    {
                        itm.UPA = itm.UPA / new decimal(2);
                        itm.Q = itm.Q * -1;
                        MutualMethods.CalculateItemValues(1, itm);
                    }

                    Micros.CreateEmptyInvoice(items, inreq, false);
                    Micros.AssignENUSettings(inreq);

                    inreq.Invoice.SameTaxes = Micros.SameTax(inreq).ToArray();

                    // The total price sums the items' PA, while the total without VAT and the VAT
                    // total come from the SameTaxes groups.
                    inreq.Invoice.TotPrice = Micros.ParseDecimalTotal(inreq.Invoice.Items.Select(a => a.PA).Sum().ToString(App.ci));
                    inreq.Invoice.TotPriceWoVAT = Micros.ParseDecimalTotal(inreq.Invoice.SameTaxes.Select(a => a.PriceBefVAT).Sum().ToString(App.ci));
                    inreq.Invoice.TotVATAmt = Micros.ParseDecimalTotal(inreq.Invoice.SameTaxes.Select(a => a.VATAmt).Sum().ToString(App.ci));
                    inreq.Invoice.TotVATAmtSpecified = true;

                    // The invoice is marked as a correction of the original, referring to its IKOF
                    // and original issue time, while its own issue time is now.
                    inreq.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                    inreq.Invoice.CorrectiveInv = new CorrectiveInvType();
                    inreq.Invoice.CorrectiveInv.IICRef = inv.IKOF;
                    inreq.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(inv.DATUM_RACUNA);
                    inreq.Invoice.CorrectiveInv.Type = CorrectiveInvTypeSType.CORRECTIVE;

                    inreq.Invoice.IssueDateTime = Common.forXML(DateTime.Now);
                    inreq.Header.SendDateTime = Common.forXML(inreq.Invoice.IssueDateTime);

                    // Each payment method after the first takes back half of its amount, as the
                    // items do; the first takes the rest of the reversal total.
                    foreach (var pay in inreq.Invoice.PayMethods.Skip(1))
                        pay.Amt = Micros.ParseDecimalTotal((pay.Amt / -2).ToString(App.ci));
                    // With a TotPrice of -30 and payments of 40 and 20, the second becomes -10 and
                    // the first -30 - (-10) = -20, so the payments add up to the total. An invoice
                    // with no payment methods throws here, and the error is logged.
                    inreq.Invoice.PayMethods.FirstOrDefault().Amt = inreq.Invoice.TotPrice - inreq.Invoice.PayMethods.Skip(1).Sum(a => a.Amt);

                    // CreateDbRequest stores the request under ind. If it returns null, a message
                    // is shown and the line is skipped along with its SaveChanges.
                    var dbRequest = FiscalMethods.CreateDbRequest(inreq, ind);

                    if (dbRequest == null)
                    {
                        MessageBox.Show("null " + org);
                        continue;
                    }

                    // Only a successful fiscalization marks the original row, setting IND to ind
                    // and clearing STATUS.
                    var response = FiscalMethods.RegisterInvoiceFiscalize(inreq, dbRequest.ID, ind, false);
                    if (response != null && response.Success)
                    {
                        db.fiscRequests.Find(inv.ID).IND = ind;
                        db.fiscRequests.Find(inv.ID).STATUS = null;

                    }

                    db.SaveChanges();
                }
                catch (Exception ex)
                {
                    App.Log(ex.ToString(), "DoubleValues");
                }
            }
        }

    }
}
