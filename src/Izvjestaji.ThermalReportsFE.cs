/*
 * Builds one thermal-printer report for this device: a cut-off ("Presjek stanja"), a periodic
 * report ("Periodični izvještaj") or an end-of-day report ("Kraj dana"), chosen by the selected
 * text. Company, object and operator data come from the App settings, and the date range comes
 * from the form's date pickers. Before totalling, it may reclassify stored fiscal requests in that
 * range. Each stored XML request is deserialised, and its invoice type, tax buckets, payment split
 * and flags are written back and saved one row at a time. Only after that does
 * ReportData.SetReportData total the range. The totals, cash deposit, withdrawals and fiscal-day
 * number are then laid out as ESC/POS command bytes and sent to the printer in a single
 * PrintByteArray call.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using eFiscal.Shared;
using System.Windows.Forms;
using eFiscalTray.Reports;
using Newtonsoft.Json;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
        /// <summary>
        /// The selected text must exactly match one of the three report names. If it matches none,
        /// od and doDate both stay at the moment of the call, type stays -1 and report.Vrsta is
        /// never set. In that case the deposit and cash-in-device lines are still printed.
        /// </summary>
        public void ThermalReportsReportDataFE(string selected)
        {
            // Negative sign for the void test further down: an original counts as fully cancelled
            // when the sum of its corrections equals its amount times -1.
            var sign = -1;
            var companyId = App.id;
            var company = App.company;
            var town = App.town;
            var address = App.companyAddress;
            var companyAddress = town + ", " + address;
            var pib = App.PIB;
            var buc = App.BUC;

            var operatorCode = App.defaultOperator;
            // Compares the operator code as a string against the default operator. If no operator
            // matches, DefaultIfEmpty makes the name an empty string, so the operator line prints
            // as " / code".
            var operatorName = App.operators.Where(a => a.KOD_OPERATORA.ToString() == operatorCode).Select(a => a.IME_I_PREZIME).DefaultIfEmpty("").FirstOrDefault();
            var vat = App.inVAT;
            var objectName = App.objectName;
            var objectAddress = App.objectTown + ", " + App.objectAddress;
            var techName = App.name ?? "";

            var session = new StanjaPresjek();
            var db = new FiscalContext(false, false);
            // Defaults to today. Only the end-of-day branch replaces it with the picked day, and
            // this date decides which day's initial deposit is read and which earlier days are
            // counted for the fiscal-day number.
            var datum = DateTime.Now.Date;

            var report = new XYZReport();

            var taxLines = new List<XYZReport.Tax>();
            var amts = new List<XYZReport.Amount>();
            var invs = new List<XYZReport.Invoice>();

            report.Header = "" + company
                + "\nAdresa: " + companyAddress + "\nPIB: " + pib
                + "\nNaziv objekta: " + objectName + "\nAdresa objekta: " + objectAddress + "\nENU: " + enuCode + " (" + techName + ")";
            report.Datum = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            report.Operator = operatorName + " / " + operatorCode;
            // Defaults for a cut-off: from today's midnight up to now. The periodic and end-of-day
            // branches overwrite both strings.
            report.OD = DateTime.Now.Date.ToString("dd.MM.yyyy HH:mm:ss");
            report.DO = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            var errors = App.errors;

            // Both bounds start at the moment of the call and keep that value when the selected
            // text matches no branch.
            DateTime od = DateTime.Now, doDate = DateTime.Now;

            int type = -1;

            try
            {
                if (selected == "Presjek stanja")
                {
                    // A cut-off runs from midnight today to the current time, so invoices issued
                    // later today are not included.
                    od = DateTime.Now.Date;
                    doDate = DateTime.Now;
                    type = 1;
                    report.Vrsta = "x";
                }
                else if (selected == "Periodični izvještaj")
                {
                    od = dtpPocetniDatum.Value.Date;
                    // The end is the last second of the picked end day. For example, an end date
                    // of 10.03 gives 10.03 23:59:59, so that whole day falls inside the range.
                    doDate = (dtpKrajnjiDatum.Value.Date.AddDays(1)).AddSeconds(-1);
                    type = 2;
                    report.OD = dtpPocetniDatum.Value.Date.ToString("dd.MM.yyyy HH:mm:ss");
                    report.DO = (dtpKrajnjiDatum.Value.Date.AddDays(1)).AddSeconds(-1).ToString("dd.MM.yyyy HH:mm:ss");
                    report.Vrsta = "y";
                }
                else if (selected == "Kraj dana")
                {
                    // End of day covers exactly one calendar day, from 00:00:00 to 23:59:59 of the
                    // picked date.
                    od = dtpDatumKrajDana.Value.Date;
                    doDate = (dtpDatumKrajDana.Value.Date.AddDays(1)).AddSeconds(-1);
                    type = 3;
                    report.OD = dtpDatumKrajDana.Value.Date.ToString("dd.MM.yyyy HH:mm:ss");
                    report.DO = (dtpDatumKrajDana.Value.Date.AddDays(1)).AddSeconds(-1).ToString("dd.MM.yyyy HH:mm:ss");
                    report.Vrsta = "z";
                    datum = dtpDatumKrajDana.Value.Date;
                }
            }
            catch (Exception)
            {
                // Any exception while reading the pickers or filling the report ends the method
                // with this message, before the database is queried and before anything is
                // printed.
                MessageBox.Show("Desila se greška u vezi sa bazom. Molimo pokušajte ponovo.");
                return;
            }

            // Reclassification runs only when the report's days have a fiscalised, non-subsequent
            // invoice for this device that is still missing INVTYPE or SUBSEQUENT.
            if (db.fiscRequests.Where(x => !errors.Contains(x.ORG) 
                                            && x.SUBSEQUENT == false
                                            && x.IKOF != null 
                                            && ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode) || (!admin && x.ENUCODE == enuCode)) 
                                            && DbFunctions.TruncateTime(x.DATUM_RACUNA) >= od.Date && DbFunctions.TruncateTime(x.DATUM_RACUNA) <= doDate.Date
                                            && (x.INVTYPE == null || x.SUBSEQUENT == null)).Any())
            {
                // The reclassification pass runs on a new context, so it starts with an empty
                // change tracker.
                db = new FiscalContext(false, false);

                // The lowest ID of those days' fiscalised invoices becomes the start of the scan,
                // so later rows from any date that are still unclassified are processed too.
                var minId = db.fiscRequests.Where(x => !errors.Contains(x.ORG)
                                             && x.SUBSEQUENT == false
                                             && x.IKOF != null
                                             && ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode) || (!admin && x.ENUCODE == enuCode))
                                             && DbFunctions.TruncateTime(x.DATUM_RACUNA) >= od.Date && DbFunctions.TruncateTime(x.DATUM_RACUNA) <= doDate.Date).Min(a => a.ID);

                // This second check matches rows by ENUCODE only, ignores the errors list, the
                // SUBSEQUENT filter and the date, and skips rows whose AMOUNT is exactly zero. It
                // looks at every ID from minId upward.
                if (db.fiscRequests.Any(a => a.ID >= minId && a.IKOF != null
                && (a.INVTYPE == null || a.SUBSEQUENT == null) && a.AMOUNT != 0 && a.ENUCODE == enuCode))
                {
                    // One serializer serves every row in the loop, because all stored REQUEST
                    // texts are read back as RegisterInvoiceRequest.
                    var serializer = new XmlSerializer(typeof(RegisterInvoiceRequest));

                    // A row qualifies only if some request with the same IKOF has a FIC. Rows are
                    // processed newest DATUM first. ToList loads them all before the loop, so the
                    // loop can run further queries and SaveChanges on the same context while it
                    // iterates.
                    var records = db.fiscRequests.Where(a => a.ID >= minId && a.IKOF != null && a.AMOUNT != 0 && a.ENUCODE == enuCode 
                    && ((a.INVTYPE == null || a.SUBSEQUENT == null))
                    && db.fiscRequests.Any(b => b.IKOF == a.IKOF && b.FIC != null)).OrderByDescending(a => a.DATUM).ToList();

                    if (records.Any())
                    {
                        foreach (var r in records)
                        {
                            // The flags are reset before being recomputed from the XML. VOIDED
                            // keeps any stored value, and only null becomes false, so an original
                            // already marked voided stays voided.
                            r.VOIDED = r.VOIDED ?? false;
                            r.ORDERS = false;
                            r.DISCOUNT = false;
                            r.SUBSEQUENT = false;
                            r.PAYMENT_OTHER = 0;

                            RegisterInvoiceRequest ri = new RegisterInvoiceRequest();
                            try
                            {
                                // A request whose XML cannot be deserialised is skipped and stays
                                // unclassified, read back as it is stored, so a later SaveChanges
                                // does not persist the flag resets above.
                                ri = (RegisterInvoiceRequest)serializer.Deserialize(new StringReader(r.REQUEST));
                            }
                            catch (Exception)
                            {
                                db.Entry(r).Reload();
                                continue;
                            }

                            // A request with no advance payment, no corrective reference and no
                            // summary references stays a plain INVOICE.
                            var invType = "INVOICE";

                            // An invoice with any advance (ADVANCE) payment counts as ADVANCE, even if
                            // it also references a corrected or summarised invoice.
                            if (ri.Invoice.PayMethods.Any(a => a.Type == PaymentMethodTypeSType.ADVANCE))
                            {
                                invType = "ADVANCE";
                            }
                            else
                            {
                                // A correction takes precedence over summary references. Its
                                // IICRef is stored as CORRECTIVE_REF, which later queries use to
                                // find every correction of the same original.
                                if (ri.Invoice.CorrectiveInv != null) //storno/korekcija
                                {
                                    invType = "CORRECTIVE";
                                    r.CORRECTIVE_REF = ri.Invoice.CorrectiveInv.IICRef;
                                    // A correction whose original is not yet fiscalised is
                                    // skipped and read back as it is stored. Its INVTYPE stays
                                    // null, so it is retried on a later run.
                                    if (!db.fiscRequests.Where(a => a.IKOF == r.CORRECTIVE_REF && a.FIC != null).Any())
                                    {
                                        db.Entry(r).Reload();
                                        continue;
                                    }

                                    // The check just above guarantees that a fiscalised original
                                    // with this IKOF exists, so FirstOrDefault returns a row here.
                                    var amt = db.fiscRequests.Where(a => a.IKOF == r.CORRECTIVE_REF && a.FIC != null).FirstOrDefault().AMOUNT;

                                    // Compares the correction's absolute total with the original's
                                    // amount. A full reversal, say -100 against 100, leaves
                                    // DISCOUNT false. A partial one, say -30 against 100, sets
                                    // DISCOUNT to true.
                                    if (amt != Math.Abs(ri.Invoice.TotPrice))
                                    {
                                        r.DISCOUNT = true;
                                    }

                                    // Sums the amounts of all fiscalised corrections that point at
                                    // the same original, this one taken from the row, as its
                                    // reference is not saved yet. If they exactly cancel it, for
                                    // example -50 and -50 against 100, the original is marked voided.
                                    amt = (db.fiscRequests.Where(a => a.CORRECTIVE_REF == r.CORRECTIVE_REF && a.FIC != null && a.ID != r.ID).Select(a => a.AMOUNT).Sum() ?? 0) + (r.FIC != null ? r.AMOUNT ?? 0 : 0);

                                    var originalAmount = db.fiscRequests.Where(a => a.IKOF == r.CORRECTIVE_REF && a.FIC != null).FirstOrDefault().AMOUNT;

                                    // The row's own amount counts only if it already has a FIC. So
                                    // a correction that is not yet fiscalised cannot void its
                                    // original, even when its amount alone would cancel it.
                                    if (amt == originalAmount * sign)
                                    {
                                        // The original is a tracked entity in this context, so its
                                        // VOIDED flag is saved by the SaveChanges at the end of
                                        // this iteration, together with the correction.
                                        db.fiscRequests.Where(a => a.IKOF == r.CORRECTIVE_REF && a.FIC != null).FirstOrDefault().VOIDED = true;
                                    }
                                }
                                else
                                {
                                    // Either reference list marks the row as SUMMARY. Only the
                                    // IICRefs list is used to tag included invoices; SumInvIICRefs
                                    // tags nothing.
                                    if (ri.Invoice.IICRefs != null || ri.Invoice.SumInvIICRefs != null) //zbirni
                                    {
                                        invType = "SUMMARY";
                                        if (ri.Invoice.IICRefs != null)
                                        {
                                            foreach (var iic in ri.Invoice.IICRefs.Select(a => a.IIC))
                                            {
                                                // Each invoice included in the summary is tagged
                                                // with the summary's own IIC; one with no fiscalised
                                                // request here has nothing to tag.
                                                var summed = db.fiscRequests.Where(a => a.IKOF == iic && a.FIC != null).FirstOrDefault();
                                                if (summed != null)
                                                {
                                                    summed.SUMMARY_REF = ri.Invoice.IIC;
                                                }
                                            }
                                        }
                                    }
                                }
                            }

                            // The type is stored only for rows that got this far. Rows skipped by
                            // a continue keep a null INVTYPE and qualify again on the next report.
                            r.INVTYPE = invType;

                            // VAT entries are bucketed by rate: A holds 21, B holds 7, C holds 0
                            // and D holds 15. Entries at any other rate land in no bucket. For
                            // example, two 21% entries of 2.10 and 4.20 give TAX_A 6.30. When
                            // SameTaxes is null, the stored tax columns are left as they are.
                            if (ri.Invoice.SameTaxes != null)
                            {
                                r.TAX_A = ri.Invoice.SameTaxes.Where(a => a.VATRate == 21).Select(a => a.VATAmt).DefaultIfEmpty(Decimal.Zero).Sum();
                                r.TAX_B = ri.Invoice.SameTaxes.Where(a => a.VATRate == 7).Select(a => a.VATAmt).DefaultIfEmpty(Decimal.Zero).Sum();
                                r.TAX_C = ri.Invoice.SameTaxes.Where(a => a.VATRate == 0).Select(a => a.VATAmt).DefaultIfEmpty(Decimal.Zero).Sum();
                                r.TAX_D = ri.Invoice.SameTaxes.Where(a => a.VATRate == 15).Select(a => a.VATAmt).DefaultIfEmpty(Decimal.Zero).Sum();
                                r.TAX_A_BASE = ri.Invoice.SameTaxes.Where(a => a.VATRate == 21).Select(a => a.PriceBefVAT).DefaultIfEmpty(Decimal.Zero).Sum();
                                r.TAX_B_BASE = ri.Invoice.SameTaxes.Where(a => a.VATRate == 7).Select(a => a.PriceBefVAT).DefaultIfEmpty(Decimal.Zero).Sum();
                                r.TAX_C_BASE = ri.Invoice.SameTaxes.Where(a => a.VATRate == 0).Select(a => a.PriceBefVAT).DefaultIfEmpty(Decimal.Zero).Sum();
                                r.TAX_D_BASE = ri.Invoice.SameTaxes.Where(a => a.VATRate == 15).Select(a => a.PriceBefVAT).DefaultIfEmpty(Decimal.Zero).Sum();
                            }

                            // The whole total counts as exempt when the buyer carries an ID number
                            // or the issuer is outside VAT. Otherwise TAX_EXEMPT keeps its stored
                            // value, since it is not reset at the start of the loop.
                            if ((ri.Invoice.Buyer != null && ri.Invoice.Buyer.IDNum != null) || (!ri.Invoice.IsIssuerInVAT))
                            {
                                r.TAX_EXEMPT = ri.Invoice.TotPrice;
                            }

                            // For an issuer outside VAT, the same total is also recorded as
                            // non-VAT turnover, so such a row has both TAX_EXEMPT and TAX_NONVAT
                            // set.
                            if (!ri.Invoice.IsIssuerInVAT)
                            {
                                r.TAX_NONVAT = ri.Invoice.TotPrice;
                            }

                            // Order (ORDER) payments set the ORDERS flag and start PAYMENT_OTHER. OTHER
                            // payments are added to it further down, which is why PAYMENT_OTHER
                            // was zeroed at the start of the loop.
                            if (ri.Invoice.PayMethods.Any(a => a.Type == PaymentMethodTypeSType.ORDER))
                            {
                                r.ORDERS = true;
                                r.PAYMENT_OTHER = ri.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.ORDER).Select(a => a.Amt).Sum();
                            }

                            // These four columns are assigned rather than added, so each one
                            // reflects only this request. BANKNOTE goes to cash, CARD to card,
                            // ACCOUNT to bank transfer and ADVANCE to advance. A type that does
                            // not appear gives zero through DefaultIfEmpty.
                            r.PAYMENT_CASH = ri.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.BANKNOTE).Select(a => a.Amt).DefaultIfEmpty(Decimal.Zero).Sum();
                            r.PAYMENT_CC = ri.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.CARD).Select(a => a.Amt).DefaultIfEmpty(Decimal.Zero).Sum();
                            r.PAYMENT_VIRMAN = ri.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.ACCOUNT).Select(a => a.Amt).DefaultIfEmpty(Decimal.Zero).Sum();
                            r.PAYMENT_ADVANCE = ri.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.ADVANCE).Select(a => a.Amt).DefaultIfEmpty(Decimal.Zero).Sum();
                            // Adds OTHER payments on top of any ORDER amount. For example, ORDER
                            // 40 plus OTHER 10 gives PAYMENT_OTHER 50.
                            r.PAYMENT_OTHER += ri.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.OTHER).Select(a => a.Amt).DefaultIfEmpty(Decimal.Zero).Sum();

                            // XmlSerializer sets SubseqDelivTypeSpecified only when the optional
                            // subsequent-delivery type was present in the XML, so its presence
                            // alone decides the flag.
                            if (ri.Header.SubseqDelivTypeSpecified)
                            {
                                r.SUBSEQUENT = true;
                            }
                            else
                            {
                                r.SUBSEQUENT = false;
                            }

                            // Saving after every row makes each CORRECTIVE_REF and VOIDED change
                            // visible to the database queries run for the rows that follow. This
                            // matters for the summed corrections of the same original. A failure
                            // here stops the method, with the earlier rows already saved.
                            db.SaveChanges();
                        }
                    }
                }

                // Later queries run on a new context again, so they start without the entities
                // tracked during reclassification.
                db = new FiscalContext(false, false);

                // These assignments repeat the values the first branch block already set, so the
                // report fields are unchanged whether or not reclassification ran.
                if (selected == "Presjek stanja")
                {
                    report.Vrsta = "x";
                }
                else if (selected == "Periodični izvještaj")
                {
                    report.OD = dtpPocetniDatum.Value.Date.ToString("dd.MM.yyyy HH:mm:ss");
                    report.DO = (dtpKrajnjiDatum.Value.Date.AddDays(1)).AddSeconds(-1).ToString("dd.MM.yyyy HH:mm:ss");
                    report.Vrsta = "y";
                }
                else if (selected == "Kraj dana")
                {
                    report.OD = dtpDatumKrajDana.Value.Date.ToString("dd.MM.yyyy HH:mm:ss");
                    report.DO = (dtpDatumKrajDana.Value.Date.AddDays(1)).AddSeconds(-1).ToString("dd.MM.yyyy HH:mm:ss");
                    report.Vrsta = "z";
                    datum = dtpDatumKrajDana.Value.Date;
                }
            }

            // The totals for the same range and device are read only after the reclassification
            // above has been saved.
            var repData = new ReportData();
            repData.SetReportData(od, doDate, enuCode);

            decimal taxExempt = repData.taxExempt,
                taxA = repData.taxA, taxABase = repData.taxABase,
                taxB = repData.taxB, taxBBase = repData.taxBBase,
                taxC = repData.taxC, taxCBase = repData.taxCBase,
                taxD = repData.taxD, taxDBase = repData.taxDBase;

            // The 21% and 7% lines appear only when both base and tax are non-zero. The 15% and 0%
            // lines need only a non-zero base, and the 0% line always shows zero tax. Turnover is
            // base plus tax; for example, a base of 100 with tax of 21 gives 121.
            if (taxABase != decimal.Zero)
            {
                decimal osA = taxABase, poA = taxA;
                if (osA != decimal.Zero && poA != decimal.Zero)
                {
                    taxLines.Add(new XYZReport.Tax { Osnovica = osA, Porez = poA, Promet = osA + poA, Stopa = "21%" });
                }
            }

            if (taxDBase != decimal.Zero)
            {
                decimal osD = taxDBase, poD = taxD;
                if (osD != decimal.Zero)
                {
                    taxLines.Add(new XYZReport.Tax { Osnovica = osD, Porez = poD, Promet = osD + poD, Stopa = "15%" });
                }
            }

            if (taxBBase != decimal.Zero)
            {
                decimal osB = taxBBase, poB = taxB;
                if (osB != decimal.Zero && poB != decimal.Zero)
                {
                    taxLines.Add(new XYZReport.Tax { Osnovica = osB, Porez = poB, Promet = osB + poB, Stopa = "7%" });
                }
            }

            if (taxCBase != decimal.Zero)
            {
                decimal osC = taxCBase, poC = 0;
                if (osC != decimal.Zero)
                {
                    taxLines.Add(new XYZReport.Tax { Osnovica = osC, Porez = poC, Promet = osC + poC, Stopa = "0%" });
                }
            }

            // Cash and card go into the "CASH" group. Bank transfer, advance, room-charge order,
            // open-table order and other go into "NONCASH". That grouping drives the section
            // headings and the non-cash total printed later.
            var paymentCA = repData.paymentCA;
            var paymentCC = repData.paymentCC;
            var paymentCL = repData.paymentCL;
            var paymentAD = repData.paymentAD;
            var paymentRC = repData.paymentRC;
            var paymentOR = repData.paymentOR;
            var paymentOT = repData.paymentOT;

            // A payment type with a zero total produces no line at all, so it is missing from both
            // the turnover section and the sums.
            if (paymentCA != decimal.Zero)
            {
                var amt = new XYZReport.Amount();
                amt.Vrsta = "CASH";
                amt.Promet = paymentCA;
                amt.Naziv = "GOTOVINA";

                if (amt.Promet != decimal.Zero)
                {
                    amts.Add(amt);
                }
            }

            if (paymentCC != decimal.Zero)
            {
                var amt = new XYZReport.Amount();
                amt.Vrsta = "CASH";
                amt.Promet = paymentCC;
                amt.Naziv = "KARTICA";

                if (amt.Promet != decimal.Zero)
                {
                    amts.Add(amt);
                }
            }

            if (paymentCL != decimal.Zero)
            {
                var amt = new XYZReport.Amount();
                amt.Vrsta = "NONCASH";
                amt.Promet = paymentCL;
                amt.Naziv = "VIRMAN";

                if (amt.Promet != decimal.Zero)
                {
                    amts.Add(amt);
                }
            }

            if (paymentAD != decimal.Zero)
            {
                var amt = new XYZReport.Amount();
                amt.Vrsta = "NONCASH";
                amt.Promet = paymentAD;
                amt.Naziv = "AVANS";

                if (amt.Promet != decimal.Zero)
                {
                    amts.Add(amt);
                }
            }

            if (paymentRC != decimal.Zero)
            {
                var amt = new XYZReport.Amount();
                amt.Vrsta = "NONCASH";
                amt.Promet = paymentRC;
                amt.Naziv = "ORDER (ROOM CHARGE)";

                if (amt.Promet != decimal.Zero)
                {
                    amts.Add(amt);
                }
            }

            if (paymentOR != decimal.Zero)
            {
                var amt = new XYZReport.Amount();
                amt.Vrsta = "NONCASH";
                amt.Promet = paymentOR;
                amt.Naziv = "ORDER (OPEN TABLE)";

                if (amt.Promet != decimal.Zero)
                {
                    amts.Add(amt);
                }
            }

            if (paymentOT != decimal.Zero)
            {
                var amt = new XYZReport.Amount();
                amt.Vrsta = "NONCASH";
                amt.Promet = paymentOT;
                amt.Naziv = "OTHER";

                if (amt.Promet != decimal.Zero)
                {
                    amts.Add(amt);
                }
            }

            var correctiveCount = repData.correctiveCount;
            var correctiveAmount = repData.correctiveAmount;
            var correctiveTax = repData.correctiveTax;

            var offlineCount = repData.offlineCount;
            var offlineAmount = repData.offlineAmount;
            var offlineTax = repData.offlineTax;

            var orderCount = repData.orderCount;
            var orderAmount = repData.orderAmount;
            var orderTax = repData.orderTax;

            // The counts are decimals and are truncated to int by the cast. A block is added only
            // for a count above zero.
            if (correctiveCount > decimal.Zero)
            {
                var iv = new XYZReport.Invoice();
                iv.Vrsta = "KOREKCIJA";
                iv.Broj = (int)correctiveCount;
                iv.Porez = correctiveTax;
                iv.Promet = correctiveAmount;
                invs.Add(iv);
            }

            if (offlineCount > decimal.Zero)
            {
                var iv = new XYZReport.Invoice();
                iv.Vrsta = "OFFLINE";
                iv.Broj = (int)offlineCount;
                iv.Porez = offlineTax;
                iv.Promet = offlineAmount;
                invs.Add(iv);
            }

            if (orderCount > decimal.Zero)
            {
                var iv = new XYZReport.Invoice();
                iv.Vrsta = "ORDER";
                iv.Broj = (int)orderCount;
                iv.Porez = orderTax;
                iv.Promet = orderAmount;
                invs.Add(iv);
            }

            var cashes = new List<XYZReport.Cash>();

            // Takes the latest registered initial deposit (FCDC set) of the day datum for this
            // device. A null AMOUNT reads as 0, and no deposit that day also gives 0.
            var deposit = db.fiscRequests.Where(x => x.REQUEST_TYPE == "RegisterCashDepositInitial" 
                                                    && x.ENUCODE == enuCode 
                                                    && DbFunctions.TruncateTime(x.DATUM) == datum && x.FCDC != null)
                                                    .OrderByDescending(a => a.DATUM).Select(a => a.AMOUNT ?? 0).DefaultIfEmpty(0).FirstOrDefault();

            // The fiscal-day number is one more than the count of distinct earlier days with a
            // registered initial deposit. For example, deposits on three earlier days give day 4.
            var fiscalDay = db.fiscRequests.Where(x => x.REQUEST_TYPE == "RegisterCashDepositInitial" 
                                                    && x.ENUCODE == enuCode
                                                    && DbFunctions.TruncateTime(x.DATUM) < datum && x.FCDC != null).Select(x => DbFunctions.TruncateTime(x.DATUM)).Distinct().Count() + 1;

            // Withdrawals are summed over the report's days.
            var withdrawn = db.fiscRequests.Where(x => x.REQUEST_TYPE == "RegisterCashDepositWithdraw"
                                                    && x.ENUCODE == enuCode
                                                    && DbFunctions.TruncateTime(x.DATUM) >= od.Date && DbFunctions.TruncateTime(x.DATUM) <= doDate.Date && x.FCDC != null)
                                                    .Select(a => a.AMOUNT ?? 0).DefaultIfEmpty(0).Sum();

            // Each rate, payment label and invoice kind is added at most once above, so every
            // group holds a single entry and the grouping leaves the sums unchanged.
            var taxes = taxLines.GroupBy(a => a.Stopa).Select(a => new XYZReport.Tax() { Stopa = a.Key, Porez = a.Sum(b => b.Porez), Osnovica = a.Sum(b => b.Osnovica), Promet = a.Sum(b => b.Promet) }).ToList();

            var amounts = amts.GroupBy(a => new { a.Vrsta, a.Naziv })
                .Select(a => new XYZReport.Amount() { Vrsta = a.Key.Vrsta, Naziv = a.Key.Naziv, Promet = a.Sum(b => b.Promet) })
                .ToList();

            var invoices = invs.GroupBy(a => new { a.Vrsta })
                .Select(a => new XYZReport.Invoice() { Vrsta = a.Key.Vrsta, Broj = a.Sum(b => b.Broj), Porez = a.Sum(b => b.Porez), Promet = a.Sum(b => b.Promet) })
                .ToList();

            // Exactly one Cash entry is added, and the First() calls in the cash section rely on
            // it.
            cashes.Add(new XYZReport.Cash { Deposit = deposit, Withdraw = withdrawn, FiskalniDan = fiscalDay });

            report.Taxes = taxes;
            report.Amounts = amounts;
            report.Invoices = invoices;
            report.Cashes = cashes;

            // The culture is set on the current thread and stays in force after this method
            // returns. The amounts below also pass it explicitly, so "n2" prints, for example,
            // 1234.5 as 1.234,50.
            var cm = new System.Globalization.CultureInfo("sr-Latn-ME");
            System.Threading.Thread.CurrentThread.CurrentCulture = cm;

            // Each emitter call only returns command bytes. Nothing reaches the printer until the
            // whole list is sent at the end, and the list order is the print order. Style and
            // alignment persist on the printer, so every section resets them to None and left
            // alignment after its heading.
            var printer = new EPSON();
            var printBytes = new List<byte[]>();

            printBytes.Add(printer.Print(report.Header));

            printBytes.Add(printer.FeedLines(2));

            printBytes.Add(printer.CenterAlign());
            printBytes.Add(printer.SetStyles(PrintStyle.Bold | PrintStyle.DoubleWidth));
            // The title is the selected report name in upper case.
            printBytes.Add(printer.PrintLine(selected.ToUpper()));
            printBytes.Add(printer.FeedLines(1));
            printBytes.Add(printer.SetStyles(PrintStyle.None));
            printBytes.Add(printer.LeftAlign());
            printBytes.Add(printer.PrintLine(separator('=')));

            printBytes.Add(printer.SetStyles(PrintStyle.Bold));
            printBytes.Add(printer.CenterAlign());
            printBytes.Add(printer.PrintLine(report.OD + " - " +
                                                            report.DO));
            printBytes.Add(printer.SetStyles(PrintStyle.None));
            printBytes.Add(printer.LeftAlign());
            printBytes.Add(printer.PrintLine(separator('=')));

            printBytes.Add(printer.SetStyles(PrintStyle.Bold));
            printBytes.Add(printer.CenterAlign());
            printBytes.Add(printer.PrintLine("PREGLED POREZA"));
            printBytes.Add(printer.LeftAlign());
            printBytes.Add(printer.SetStyles(PrintStyle.None));
            printBytes.Add(printer.PrintLine(separator('=')));
            foreach (var t in report.Taxes)
            {
                printBytes.Add(printer.PrintLine("PORESKA STOPA = " + t.Stopa));
                printBytes.Add(printer.PrintLine(oneline("Osnovica:", t.Osnovica.ToString("n2", cm), 3)));
                printBytes.Add(printer.PrintLine(oneline("Iznos poreza:", t.Porez.ToString("n2", cm), 3)));
                printBytes.Add(printer.PrintLine(oneline("Promet:", t.Promet.ToString("n2", cm), 3)));
                printBytes.Add(printer.PrintLine(separator('-')));
            }

            // Exempt turnover is printed as its own block and is not part of report.Taxes, so it
            // is left out of the UKUPAN POREZ totals below.
            if (taxExempt != 0M)
            {
                printBytes.Add(printer.PrintLine("PORESKA STOPA = Oslobodjeni promet"));
                printBytes.Add(printer.PrintLine(oneline("Osnovica:", taxExempt.ToString("n2", cm), 3)));
                printBytes.Add(printer.PrintLine(oneline("Iznos poreza:", 0M.ToString("n2", cm), 3)));
                printBytes.Add(printer.PrintLine(oneline("Promet:", taxExempt.ToString("n2", cm), 3)));
                printBytes.Add(printer.PrintLine(separator('-')));
            }

            printBytes.Add(printer.PrintLine("UKUPAN POREZ"));
            // The totals sum only the rate lines built above. If there are none, all three print
            // as 0,00.
            printBytes.Add(printer.PrintLine(oneline("Osnovica:", report.Taxes.Sum(a => a.Osnovica).ToString("n2", cm), 3)));
            printBytes.Add(printer.PrintLine(oneline("Iznos poreza:", report.Taxes.Sum(a => a.Porez).ToString("n2", cm), 3)));
            printBytes.Add(printer.PrintLine(oneline("Promet:", report.Taxes.Sum(a => a.Promet).ToString("n2", cm), 3)));

            // The invoice section is printed only when at least one kind has a positive count.
            if (report.Invoices.Any(a => a.Broj > 0))
            {
                printBytes.Add(printer.PrintLine(separator('=')));
                printBytes.Add(printer.SetStyles(PrintStyle.Bold));
                printBytes.Add(printer.CenterAlign());
                printBytes.Add(printer.PrintLine("PREGLED RACUNA"));
                printBytes.Add(printer.LeftAlign());
                printBytes.Add(printer.SetStyles(PrintStyle.None));
                printBytes.Add(printer.PrintLine(separator('=')));

                var ix = 0;
                foreach (var r in report.Invoices.Where(a => a.Broj > 0))
                {
                    // The counter places a dash separator between entries but not before the first
                    // one.
                    if (ix++ != 0)
                    {
                        printBytes.Add(printer.PrintLine(separator('-')));
                    }
                    printBytes.Add(printer.PrintLine(r.Vrsta));
                    printBytes.Add(printer.PrintLine(oneline("Broj racuna:", r.Broj.ToString("n0", cm), 3)));
                    printBytes.Add(printer.PrintLine(oneline("Porez:", r.Porez.ToString("n2", cm), 3)));
                    printBytes.Add(printer.PrintLine(oneline("Promet:", r.Promet.ToString("n2", cm), 3)));
                }
            }

            if (report.Amounts.Any())
            {
                printBytes.Add(printer.PrintLine(separator('=')));
                printBytes.Add(printer.SetStyles(PrintStyle.Bold));
                printBytes.Add(printer.CenterAlign());
                printBytes.Add(printer.PrintLine("PREGLED PROMETA"));
                printBytes.Add(printer.LeftAlign());
                printBytes.Add(printer.SetStyles(PrintStyle.None));
                printBytes.Add(printer.PrintLine(separator('=')));
                // GroupBy keeps the order of first appearance, and cash and card are added before
                // the non-cash types. So the cash heading prints first when both groups exist.
                foreach (var g in report.Amounts.GroupBy(a => a.Vrsta))
                {
                    printBytes.Add(printer.PrintLine(g.Key == "CASH" ? "GOTOVINSKI PROMET" : "BEZGOTOVINSKI PROMET"));
                    foreach (var a in g)
                    {
                        printBytes.Add(printer.PrintLine(oneline(a.Naziv, a.Promet.ToString("n2", cm), 3)));
                    }

                    // A dash line follows the cash group only when it holds both cash and card.
                    if (g.Key == "CASH" && g.Count() > 1)
                    {
                        printBytes.Add(printer.PrintLine(separator('-')));
                    }
                }
            }

            printBytes.Add(printer.PrintLine(separator('=')));
            printBytes.Add(printer.SetStyles(PrintStyle.Bold));
            printBytes.Add(printer.CenterAlign());
            printBytes.Add(printer.PrintLine("KALKULACIJA GOTOVINE"));
            printBytes.Add(printer.LeftAlign());
            printBytes.Add(printer.SetStyles(PrintStyle.None));
            printBytes.Add(printer.PrintLine(separator('=')));
            // Periodic reports (type 2), which span several days while the deposit belongs to the
            // single day datum, leave out the deposit and cash-in-device lines.
            if (type != 2)
            {
                printBytes.Add(printer.PrintLine(oneline("Gotovinski depozit:", report.Cashes.First().Deposit.ToString("n2", cm), 0)));
            }

            // The total turnover sums every payment line, card included. The non-cash line sums
            // only the "NONCASH" group.
            printBytes.Add(printer.PrintLine(oneline("Ukupan promet:", report.Amounts.Sum(a => a.Promet).ToString("n2", cm), 0)));
            printBytes.Add(printer.PrintLine(oneline("Bezgotovinski promet:", report.Amounts.Where(a => a.Vrsta == "NONCASH").Sum(a => a.Promet).ToString("n2", cm), 0)));
            printBytes.Add(printer.PrintLine(oneline("Kartica:", report.Amounts.Where(a => a.Naziv == "KARTICA").Sum(a => a.Promet).ToString("n2", cm), 0)));
            printBytes.Add(printer.PrintLine(oneline("Podignuto gotovine:", report.Cashes.First().Withdraw.ToString("n2", cm), 0)));
            if (type != 2)
            {
                // Cash in the device is banknote turnover plus deposit minus withdrawals, with
                // card left out. For example, 500 + 100 - 200 gives 400.
                printBytes.Add(printer.PrintLine(oneline("Gotovina u ENU:",
                    (report.Amounts.Where(a => a.Naziv == "GOTOVINA").Sum(a => a.Promet) + report.Cashes.First().Deposit - report.Cashes.First().Withdraw).ToString("n2", cm), 0)));
            }
            printBytes.Add(printer.PrintLine(separator('=')));
            printBytes.Add(printer.CenterAlign());
            // The fiscal-day number is printed only on the end-of-day report.
            if (report.Vrsta == "z")
            {
                printBytes.Add(printer.PrintLine(string.Format("Broj fiskalnog dana: {0}", report.Cashes.FirstOrDefault().FiskalniDan)));
            }

            printBytes.Add(printer.PrintLine("Datum i vrijeme: " + report.Datum));
            printBytes.Add(printer.PrintLine("Operator: " + report.Operator));

            // The paper is fed five lines before the full cut.
            printBytes.Add(printer.FeedLines(5));
            printBytes.Add(printer.FullCut());

            // The assembled byte commands are sent in one call, in the order they were added.
            PrinterSettings.PrintByteArray(printBytes);
        }
    }
}
