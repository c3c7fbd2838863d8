/*
 * Recalculates invoices that were already fiscalized and, where the VAT total has changed,
 * registers a corrective credit invoice against each original. FixFidelioChecks first checks the
 * configuration, then picks original requests not yet flagged as corrected. For each one it reads
 * the invoice's source lines from the fiskalizacija table with a raw query and rebuilds a receipt
 * from them. It then compares that receipt with the deserialized original request using
 * MyObjectComparer. A successful registration sets TABLE_NUMBER to "CORRECTED" on the original,
 * and the selection filters exclude such rows on later runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using eFiscal.Shared.Models;
using System.Windows.Forms;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared;
using static eFiscal.Shared.Models.Micros;
using System.ServiceModel;
using System.Data.Entity;

namespace eFiscalTray.Fiscalization
{
    public static partial class ReceiptFiscalization
    {
        /// <summary>
        /// Equality for invoice lines used to find the lines missing from the other invoice: two
        /// lines match only when C, N, VR and PA are all equal, so a line whose quantity alone
        /// changed still counts as unchanged.
        /// </summary>
        public class MyObjectComparer : IEqualityComparer<InvoiceItemType>
        {
            public bool Equals(InvoiceItemType x, InvoiceItemType y)
            {
                return x.C == y.C && x.N == y.N && x.VR == y.VR && x.PA == y.PA;
            }

            /// <summary>
            /// Only C and VR go into the hash, and both are among the fields Equals compares. Equal
            /// lines therefore always hash alike. Lines that differ only in N or PA share a bucket
            /// and are told apart by Equals.
            /// </summary>
            public int GetHashCode(InvoiceItemType obj)
            {
                return (obj.C + obj.VR.ToString()).GetHashCode();
            }
        }

        /// <summary>
        /// Processes the selected invoices one at a time over a single context. Payment-only
        /// invoices are skipped. Every other validation failure shows a message box and ends the
        /// whole run, so the invoices after it are left for the next run.
        /// </summary>
        public static void FixFidelioChecks()
        {
            var sveOperaPib = new string[] { "02335433", "02326175", "02351080"};
            // Outside this PIB list and host the method does nothing at all.
            if (sveOperaPib.Contains(App.PIB) && App.host == "workstation.example")
            {
                if (App.appType == App.AppType.Opera)
                {
                    FiscalContext ctx = new FiscalContext(true, true);
                    var now = DateTime.Now;
                    // The value is in seconds. Raising it keeps the per-invoice raw queries and
                    // lookups from hitting the default timeout.
                    ctx.Database.CommandTimeout = 360000;

                    // Only ORGJED is kept. It is the nullable invoice number that the raw query
                    // and the later lookup both key on.
                    var invoices = ctx.fiscRequests.Where(a => a.ENUCODE == App.code && a.AMOUNT != 0 && a.ORGJED != null && a.IND == "O" && a.FIC != null && a.DATUM_RACUNA.Year == 2024 && (a.TABLE_NUMBER == null || a.TABLE_NUMBER != "CORRECTED")).Select(a => a.ORGJED).ToList();

                    foreach (var invoice in invoices)
                    {
                        // The nullable invoice number is formatted straight into the SQL text as
                        // racun_br.
                        string query = String.Format("select zwin_id, id, id1, racun_br, ind, kod_operator, kupac, pib, adresa, grad, drzava, sifra_usluge, opis_usluge, grupa_usluge, vrsta_placanja, kolicina, cijena_bruto, bruto, neto, pdv, manuelno, datum_izdavanja, datum, storno from fiskalizacija where racun_br = {0}", invoice);

                        List<Fiskalizacija> items = new List<Fiskalizacija>();
                        try
                        {
                            // A failing query stops the whole run, not only this invoice.
                            items = ctx.Database.SqlQuery<Fiskalizacija>(query).ToList();
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                            return;
                        }

                        if (items.Count != 0)
                        {
                            // More than one distinct KUPAC and ADRESA pair among the lines means
                            // more than one customer, which stops the run.
                            if (items.Select(a => new { a.KUPAC, a.ADRESA }).Distinct().Count() > 1)
                            {
                                MessageBox.Show("Racun ima vise od jednog kupca, molimo ispravite.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                            // Every line being a payment ("P") means there is no taxable content
                            // to correct; the run goes on with the next invoice.
                            if (items.All(a => a.PDV == "P" && a.PDV != null))
                            {
                                MessageBox.Show($"Račun sadrži samo plaćanja i ne treba da se fiskalizuje.", $"Račun {invoice}");
                                continue;
                            }
                            if (items.Count == 0)
                            {
                                MessageBox.Show($"Ne postoje fiskalni podaci o ovom računu. " + Environment.NewLine + $"Molimo provjerite da li je upisana adresa na profilu kupca ovog računa.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);

                                return;
                            }

                            // An invoice with no payment line at all also stops the run.
                            if (!items.Any(a => a.PDV == "P"))
                            {
                                MessageBox.Show($"Molimo provjerite da li je ovom računu iznos 0.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                return;
                            }
                            items = eFiscal.Shared.Opera.PopustiProMaxUltra(items, 0);

                            var newInvoice = eFiscal.Shared.Opera.CreateNewOperaReceipt(items, 2, invoice.Value, null, "", true);

                            // A null rebuilt receipt ends the run instead of moving on to the next
                            // invoice.
                            if (newInvoice is null)
                            {
                                return;
                            }
                            // Uses the same filter as the selection, narrowed to this invoice
                            // number, and takes the first match. Its stored REQUEST XML is the
                            // registered original.
                            var origReq = ctx.fiscRequests.Where(a => a.ENUCODE == App.code && a.AMOUNT != 0 && a.ORGJED != null && a.IND == "O" && a.FIC != null && a.DATUM_RACUNA.Year == 2024 && (a.TABLE_NUMBER == null || a.TABLE_NUMBER != "CORRECTED") && a.ORGJED == (int)invoice).FirstOrDefault();

                            var origInvoice = (RegisterInvoiceRequest)App.serializer.Deserialize(new StringReader(origReq.REQUEST));

                            // If the original had no VAT, or the rebuilt VAT total matches it,
                            // nothing is sent and the row stays unflagged. The same invoice is
                            // then selected again on the next run.
                            if (origInvoice.Invoice.TotVATAmt != 0 && origInvoice.Invoice.TotVATAmt != newInvoice.Invoice.TotVATAmt)
                            {
                                // Original lines with no matching recalculated line are reversed
                                // by negating Q, each of them, identical lines too. For example, a
                                // line registered with Q 2 and no longer present goes in with Q -2.
                                // Their values are then recomputed to follow the new sign.
                                var reversedItems = origInvoice.Invoice.Items.Where(o => !newInvoice.Invoice.Items.Contains(o, new MyObjectComparer())).ToList().Select(obj => { obj.Q *= -1; return obj; }).ToList();

                                reversedItems.ForEach(obj => MutualMethods.CalculateItemValues(1, obj));
                                // Rebuilt lines with no equal original line are the additions. For
                                // example, original lines {A, B} and rebuilt lines {A, C} give a
                                // combined list of B with negated Q, followed by C.
                                var addedItems = newInvoice.Invoice.Items.Where(n => !origInvoice.Invoice.Items.Contains(n, new MyObjectComparer())).ToList();

                                reversedItems.AddRange(addedItems);

                                var kombiniraniRacun = CreateEmptyInvoice(reversedItems, null);
                                // ENU settings are applied first, so the payment type and
                                // corrective fields set afterwards override whatever the settings
                                // put there.
                                kombiniraniRacun = AssignENUSettings(kombiniraniRacun);
                                // The first payment method of the new invoice takes the type of
                                // the first original payment method with a nonzero amount.
                                kombiniraniRacun.Invoice.PayMethods.FirstOrDefault().Type = origInvoice.Invoice.PayMethods.FirstOrDefault(a => a.Amt != 0).Type;
                                // Marks the invoice as a corrective CREDIT that refers to the
                                // original by its IKOF and issue date.
                                kombiniraniRacun.Invoice.CorrectiveInv = new CorrectiveInvType();
                                kombiniraniRacun.Invoice.CorrectiveInv.IICRef = origReq.IKOF;
                                kombiniraniRacun.Invoice.CorrectiveInv.IssueDateTime = Common.forXML(origReq.DATUM_RACUNA);
                                kombiniraniRacun.Invoice.CorrectiveInv.Type = CorrectiveInvTypeSType.CREDIT;
                                kombiniraniRacun.Invoice.InvType = InvoiceTSType.CORRECTIVE;
                                kombiniraniRacun.Invoice.InvTypeSpecified = true;
                                // MICROS_ID and MICROS_NO tie the correction back to the
                                // original's ORG and invoice number.
                                kombiniraniRacun.MICROS_ID = origReq.ORG;
                                kombiniraniRacun.MICROS_NO = origReq.ORGJED.Value;
                                
                                // The database request is created with "F" before registration,
                                // because its ID is passed to the registration call. A null
                                // request stops the run.
                                var correctionRequest = FiscalMethods.CreateDbRequest(kombiniraniRacun, "F");
                                if (correctionRequest is null)
                                {
                                    return;
                                }

                                // A nonzero combined total needs the user's confirmation.
                                // Answering No leaves the original unflagged, so it comes up again
                                // on the next run.
                                if (kombiniraniRacun.Invoice.TotPrice != 0)
                                {
                                    if (MessageBox.Show($"Račun {invoice} nije 0!", "Confirmation",
                                        MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes)
                                    {
                                        bool response = FiscalMethods.RegisterInvoiceFiscalize(kombiniraniRacun, correctionRequest.ID, "O", false).Success;
                                        if (response)
                                        {
                                            // The flag is saved only after a successful
                                            // registration, which removes this original from later
                                            // selections.
                                            origReq.TABLE_NUMBER = "CORRECTED";
                                            ctx.SaveChanges();
                                        }
                                    }
                                }
                                else
                                {
                                    // A combined total of zero is registered without asking the
                                    // user.
                                    bool response = FiscalMethods.RegisterInvoiceFiscalize(kombiniraniRacun, correctionRequest.ID, "O", false).Success;
                                    if (response)
                                    {
                                        origReq.TABLE_NUMBER = "CORRECTED";
                                        ctx.SaveChanges();
                                    }
                                }
                            }
                        }

                    }
                }
            }
        }
    }
}
