/*
 * Builds one of three fiscal reports (a running snapshot, a period report or an end-of-day report)
 * for the selected type and prints it on a thermal ESC/POS printer. It first loads the fiscalized
 * requests in scope. Stored rows that still lack classification get their invoice type, per-rate
 * taxes, payment split and subsequent flag filled in from their saved RegisterInvoiceRequest XML.
 * The rows are then loaded again through a fresh context. ReportData turns them into totals, which
 * are gathered into an XYZReport together with separately queried cash deposit, withdrawal and
 * fiscal day values. Last, the report is rendered as a list of ESC/POS byte commands and sent in
 * one call.
 */
using ClosedXML.Excel;
using ESC_POS_USB_NET.Printer;
using ESCPOS_NET.Emitters;
using eFiscal.Shared;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscalTray.Reports;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.OleDb;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
        /// <summary>
        /// selected must match one of three exact strings. Any other value skips both query blocks,
        /// so checking stays the empty list and writelist.Vrsta stays unset. The report is still
        /// printed, with zero totals and the uppercased text as its title. Only the first query
        /// block is inside the try, so the message box covers database errors from that query
        /// alone.
        /// </summary>
        public void ThermalReportsReportData(string selected)
        {
            int sign = -1;
            // An anonymous type has read-only members, so the "Kraj dana" branches replace the
            // whole object with one of the same shape. datum starts as today and becomes the
            // picked date for "Kraj dana", which moves the deposit, withdrawal and fiscal day
            // queries to that date.
            var reportInfo = new { errors = App.errors, operatorCode = App.defaultOperator, datum = DateTime.Now.Date };

            // Companies
            int enu = App.id;
            string name = App.company;
            string town = App.town;
            string address = App.companyAddress;
            // Gives "town, address" for the header's address line.
            string location = $"{town}" + ", " + $"{address}";
            string PIB = App.PIB;
            var BUC = App.BUC;
            // Takes the name of an operator with no VAZI_DO whose code matches the default
            // operator. When none matches, DefaultIfEmpty("") yields an empty name, so the printed
            // operator line reads " / code".
            string operators = App.operators.Where(a => a.VAZI_DO == null && a.KOD_OPERATORA == reportInfo.operatorCode).Select(a => a.IME_I_PREZIME).DefaultIfEmpty("").FirstOrDefault();
            bool inVat = App.inVAT;
            string objectName = App.objectName;
            string objectLocation = App.objectTown + ", " + App.objectAddress;
            // A null name is replaced by an empty string so the ENU line of the header still shows
            // "()" cleanly.
            string enuName = App.name == null ? "" : App.name;

            var item = new StanjaPresjek();
            var checking = new List<FiscalRequest>();

            // This context serves only the first load. It is replaced before the second load so
            // that load does not see entities tracked with their pre-update values.
            var db1 = new FiscalContext(false);

            #region Podaci za ispis

            XYZReport writelist = new XYZReport();
            List<XYZReport.Amount> amList = new List<XYZReport.Amount>();
            List<XYZReport.Cash> cashList = new List<XYZReport.Cash>();
            List<XYZReport.Invoice> invoiceList = new List<XYZReport.Invoice>();
            List<XYZReport.Tax> taxList = new List<XYZReport.Tax>();

            // The header is one string with embedded newlines, and is later printed by a single
            // Print command.
            writelist.Header = name + "\nAdresa: " + location + "\nPIB: " + PIB + "\nNaziv objekta: " + objectName + "\nAdresa objekta: " + objectLocation + "\nENU: " + enuCode + " (" + enuName + ")";
            // Datum is the print time. OD and DO default to the span from today's midnight to now,
            // which fits "Presjek stanja". The other two report types overwrite them.
            writelist.Datum = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");
            writelist.Operator = operators + " / " + reportInfo.operatorCode;
            writelist.OD = DateTime.Now.Date.ToString("dd.MM.yyyy HH:mm:ss");
            writelist.DO = DateTime.Now.ToString("dd.MM.yyyy HH:mm:ss");

            #endregion

            // These bounds are passed to ReportData, and the period withdrawal query also uses
            // them. Each branch below sets its own pair.
            DateTime dateFrom = DateTime.Now;
            DateTime dateTo = DateTime.Now;
            try
            {
                #region GenerisanIzvjestaj
                
                if (selected == "Presjek stanja")
                {
                    dateFrom = DateTime.Now.Date;
                    dateTo = DateTime.Now;
                    // The filter drops rows whose ORG is in the error list, rows not stored with
                    // SUBSEQUENT false, and rows without an IKOF. In the admin-org case it matches
                    // ORGJEDCODE against enuCode; in the other two cases it matches ENUCODE. Only
                    // the date part of DATUM_RACUNA is compared with today.
                    checking = db1.fiscRequests.Where(x => !reportInfo.errors.Contains(x.ORG) && x.SUBSEQUENT == false && x.IKOF != null && ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode) || (!admin && x.ENUCODE == enuCode)) && DbFunctions.TruncateTime(x.DATUM_RACUNA) == DbFunctions.TruncateTime(DateTime.Now)).ToList();

                    writelist.Vrsta = "x";
                }
                else if (selected == "Periodični izvještaj")
                {
                    dateFrom = dtpPocetniDatum.Value.Date;
                    // The end is the picked end date plus one day minus one second. For example,
                    // 05.03 gives 05.03 23:59:59, so the last day is fully included. The query
                    // itself compares truncated dates inclusively at both ends.
                    dateTo = dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1);
                    checking = db1.fiscRequests.Where(x => !reportInfo.errors.Contains(x.ORG) && x.SUBSEQUENT == false && x.IKOF != null && ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode) || (!admin && x.ENUCODE == enuCode)) && DbFunctions.TruncateTime(x.DATUM_RACUNA) >= dtpPocetniDatum.Value.Date && DbFunctions.TruncateTime(x.DATUM_RACUNA) <= dtpKrajnjiDatum.Value.Date).ToList();

                    writelist.OD = dtpPocetniDatum.Value.Date.ToString("dd.MM.yyyy HH:mm:ss");
                    writelist.DO = dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd.MM.yyyy HH:mm:ss");
                    writelist.Vrsta = "y";
                }
                else if (selected == "Kraj dana")
                {
                    dateFrom = DateTime.Now.Date;
                    dateTo = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    // Unlike the other bounds, this query follows the date picker's value, not
                    // today's date.
                    checking = db1.fiscRequests.Where(x => !reportInfo.errors.Contains(x.ORG) && x.SUBSEQUENT == false && x.IKOF != null && ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode) || (!admin && x.ENUCODE == enuCode)) && DbFunctions.TruncateTime(x.DATUM_RACUNA) == dtpDatumKrajDana.Value.Date).ToList();

                    writelist.OD = dtpDatumKrajDana.Value.Date.ToString("dd.MM.yyyy HH:mm:ss");
                    writelist.DO = dtpDatumKrajDana.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd.MM.yyyy HH:mm:ss");
                    writelist.Vrsta = "z";
                    // Point the cash queries further down at the picked end-of-day date instead of
                    // today.
                    reportInfo = new { errors = reportInfo.errors, operatorCode = reportInfo.operatorCode, datum = dtpDatumKrajDana.Value.Date };
                }
                #endregion
            }
            catch (Exception mb)
            {
                // Shows the database error text below a retry message, then abandons the report
                // without printing.
                MessageBox.Show($"Desila se greška u vezi sa bazom. Molimo pokušajte ponovo. {Environment.NewLine}{Environment.NewLine}{mb.Message}");
                return;
            }
            #region GenerisanaLista
            #region SubsequentUpdate
            // The back-fill runs only when at least one loaded row still lacks INVTYPE or
            // SUBSEQUENT.
            if (checking.Any(a => a.INVTYPE == null || a.SUBSEQUENT == null))
            {
                // A separate context holds the updated rows. Each pass of the loop below saves
                // through it.
                var db2 = new FiscalContext(false);

                XmlSerializer deserializerInvoice = new XmlSerializer(typeof(RegisterInvoiceRequest));
                RegisterInvoiceRequest ric = new RegisterInvoiceRequest();

                // The back-fill scans every row from the lowest loaded ID onward for this ENUCODE
                // with a non-zero amount. That can include rows outside the reported date range.
                var minId = checking.Min(a => a.ID);

                if (db2.fiscRequests.Any(a => a.ID >= minId && (a.INVTYPE == null || a.SUBSEQUENT == null) && a.AMOUNT != 0 && a.ENUCODE == enuCode))
                {
                    // A candidate is kept only if some request with the same IKOF has a FIC, which
                    // may be the row itself. Candidates are handled newest DATUM first.
                    var update = db2.fiscRequests.Where(a => a.ID >= minId && a.AMOUNT != 0 && a.ENUCODE == enuCode && (a.INVTYPE == null || a.SUBSEQUENT == null) && db2.fiscRequests.Any(b => b.IKOF == a.IKOF && b.FIC != null)).OrderByDescending(a => a.DATUM).ToList();
                    if (update.Any())
                    {
                        foreach (var upd in update)
                        {
                            // Flags and the other-payment total are reset before parsing so each
                            // row is rebuilt from its XML alone. A stored VOIDED value is kept,
                            // and null becomes false.
                            upd.VOIDED = upd.VOIDED ?? false;
                            upd.ORDERS = false;
                            upd.DISCOUNT = false;
                            upd.SUBSEQUENT = false;
                            upd.PAYMENT_OTHER = 0;
                            // A fresh request object for each row keeps a previous row's parse
                            // from carrying into this one.
                            ric = new RegisterInvoiceRequest();

                            try
                            {
                                // A request whose XML will not deserialize is skipped with
                                // INVTYPE still null and read back as it is stored, so the reset
                                // above is not stored when a later row is saved.
                                ric = (RegisterInvoiceRequest)deserializerInvoice.Deserialize(new StringReader(upd.REQUEST));
                            }
                            catch (Exception)
                            {
                                db2.Entry(upd).Reload();
                                continue;
                            }

                            // Classification precedence: any ADVANCE payment makes the row
                            // ADVANCE, even if it is also corrective. Otherwise a corrective block
                            // makes it CORRECTIVE, then any IIC reference list makes it SUMMARY.
                            // Everything else stays INVOICE.
                            string invType = "INVOICE";

                            if (ric.Invoice.PayMethods.Any(a => a.Type == PaymentMethodTypeSType.ADVANCE))
                            {
                                invType = "ADVANCE";
                            }

                            else if (ric.Invoice.CorrectiveInv != null)
                            {
                                invType = "CORRECTIVE";

                                upd.CORRECTIVE_REF = ric.Invoice.CorrectiveInv.IICRef;

                                // A corrective invoice whose original was never fiscalized stays
                                // unclassified, as it is stored, and is retried on the next report.
                                if (!db2.fiscRequests.Where(a => a.IKOF == upd.CORRECTIVE_REF && a.FIC != null).Any())
                                {
                                    db2.Entry(upd).Reload();
                                    continue;
                                }

                                // A corrective total whose absolute value differs from the
                                // original's amount marks a partial correction. For example, an
                                // original of 100.00 corrected by -30.00 gives 30 ≠ 100, so
                                // DISCOUNT becomes true.
                                var rootInv = db2.fiscRequests.Where(a => a.IKOF == upd.CORRECTIVE_REF && a.FIC != null).FirstOrDefault().AMOUNT;

                                if (rootInv != Math.Abs(ric.Invoice.TotPrice))
                                {
                                    upd.DISCOUNT = true;
                                }

                                // This correction is counted from the row, as its reference is
                                // not saved yet.
                                var sumCorrective = (db2.fiscRequests.Where(a => a.CORRECTIVE_REF == upd.CORRECTIVE_REF && a.FIC != null && a.ID != upd.ID).Select(a => a.AMOUNT).Sum() ?? 0) + (upd.FIC != null ? upd.AMOUNT ?? 0 : 0);
                                // sign is -1, so the check below marks the original as voided
                                // only when the fiscalized corrections add up to the exact
                                // negative of its amount. For example, an original of 100.00
                                // becomes voided once its corrections sum to -100.00.

                                if ((sumCorrective) == (db2.fiscRequests.Where(a => a.IKOF == upd.CORRECTIVE_REF && a.FIC != null).FirstOrDefault().AMOUNT * sign))
                                {
                                    // The original is a tracked entity of db2, so this VOIDED flag
                                    // is written by the same SaveChanges as the current row.
                                    db2.fiscRequests.Where(a => a.IKOF == upd.CORRECTIVE_REF && a.FIC != null).FirstOrDefault().VOIDED = true;
                                }
                            }

                            else if (ric.Invoice.IICRefs != null || ric.Invoice.SumInvIICRefs != null)
                            {
                                invType = "SUMMARY";
                                if (ric.Invoice.IICRefs != null)
                                {

                                    foreach (var iic in ric.Invoice.IICRefs.Select(a => a.IIC))
                                    {
                                        // Each referenced invoice gets the IIC of this summary as
                                        // its SUMMARY_REF; a referenced IIC with no fiscalized
                                        // request has nothing to tag.
                                        var summed = db2.fiscRequests.Where(a => a.IKOF == iic && a.FIC != null).FirstOrDefault();
                                        if (summed != null)
                                        {
                                            summed.SUMMARY_REF = ric.Invoice.IIC;
                                        }
                                    }
                                }
                            }

                            upd.INVTYPE = invType;

                            if (ric.Invoice.SameTaxes != null)
                            {
                                // Rates map to fixed columns: A is 21, B is 7, C is 0 and D is 15.
                                // DefaultIfEmpty(0) stores 0 for a rate the invoice does not use.
                                // VAT groups at any other rate are not stored, and a null
                                // SameTaxes leaves every stored tax column as it was.
                                upd.TAX_A = ric.Invoice.SameTaxes.Where(a => a.VATRate == 21).Select(a => a.VATAmt).DefaultIfEmpty(0).Sum();
                                upd.TAX_B = ric.Invoice.SameTaxes.Where(a => a.VATRate == 7).Select(a => a.VATAmt).DefaultIfEmpty(0).Sum();
                                upd.TAX_C = ric.Invoice.SameTaxes.Where(a => a.VATRate == 0).Select(a => a.VATAmt).DefaultIfEmpty(0).Sum();
                                upd.TAX_D = ric.Invoice.SameTaxes.Where(a => a.VATRate == 15).Select(a => a.VATAmt).DefaultIfEmpty(0).Sum();

                                upd.TAX_A_BASE = ric.Invoice.SameTaxes.Where(a => a.VATRate == 21).Select(a => a.PriceBefVAT).DefaultIfEmpty(0).Sum();
                                upd.TAX_B_BASE = ric.Invoice.SameTaxes.Where(a => a.VATRate == 7).Select(a => a.PriceBefVAT).DefaultIfEmpty(0).Sum();
                                upd.TAX_C_BASE = ric.Invoice.SameTaxes.Where(a => a.VATRate == 0).Select(a => a.PriceBefVAT).DefaultIfEmpty(0).Sum();
                                upd.TAX_D_BASE = ric.Invoice.SameTaxes.Where(a => a.VATRate == 15).Select(a => a.PriceBefVAT).DefaultIfEmpty(0).Sum();
                            }

                            // A buyer with an ID number, or an issuer outside VAT, puts the whole
                            // invoice total into TAX_EXEMPT. An issuer outside VAT also puts it
                            // into TAX_NONVAT.
                            if ((ric.Invoice.Buyer != null && ric.Invoice.Buyer.IDNum != null) || !ric.Invoice.IsIssuerInVAT)
                            {
                                upd.TAX_EXEMPT = ric.Invoice.TotPrice;
                            }
                            if (!ric.Invoice.IsIssuerInVAT)
                            {
                                upd.TAX_NONVAT = ric.Invoice.TotPrice;
                            }

                            // ORDER payments go into PAYMENT_OTHER first, and OTHER payments are
                            // added to them below. For example, ORDER 20.00 and OTHER 5.00 store
                            // 25.00, while a row with no ORDER keeps only its OTHER amount because
                            // of the earlier reset to 0.
                            if (ric.Invoice.PayMethods.Any(a => a.Type == PaymentMethodTypeSType.ORDER))
                            {
                                upd.ORDERS = true;
                                upd.PAYMENT_OTHER = ric.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.ORDER).Select(a => a.Amt).Sum();
                            }
                            upd.PAYMENT_CASH = ric.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.BANKNOTE).Select(a => a.Amt).DefaultIfEmpty(0).Sum();
                            upd.PAYMENT_CC = ric.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.CARD).Select(a => a.Amt).DefaultIfEmpty(0).Sum();
                            upd.PAYMENT_VIRMAN = ric.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.ACCOUNT).Select(a => a.Amt).DefaultIfEmpty(0).Sum();
                            upd.PAYMENT_ADVANCE = ric.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.ADVANCE).Select(a => a.Amt).DefaultIfEmpty(0).Sum();
                            upd.PAYMENT_OTHER = upd.PAYMENT_OTHER + ric.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.OTHER).Select(a => a.Amt).DefaultIfEmpty(0).Sum();

                            // With XmlSerializer, a ...Specified flag is true when the optional
                            // element was present. Rows marked subsequent here drop out of the
                            // reload below, because it keeps only SUBSEQUENT false.
                            if (ric.Header.SubseqDelivTypeSpecified)
                            {
                                upd.SUBSEQUENT = true;
                            }
                            else
                            {
                                upd.SUBSEQUENT = false;
                            }
                            // Changes are saved one row at a time. Rows rolled back by Reload
                            // carry no changes, so they are not written.
                            db2.SaveChanges();
                        }
                    }
                }
                #endregion

                #region Calculations
                // The fresh context reads the values just saved through db2.
                db1 = new FiscalContext(false);
                if (selected == "Presjek stanja")
                {
                    checking = db1.fiscRequests.Where(x => !reportInfo.errors.Contains(x.ORG) && x.SUBSEQUENT == false && x.IKOF != null && ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode) || (!admin && x.ENUCODE == enuCode)) && DbFunctions.TruncateTime(x.DATUM_RACUNA) == DbFunctions.TruncateTime(DateTime.Now)).ToList();

                    writelist.Vrsta = "x";
                }
                else if (selected == "Periodični izvještaj")
                {
                    checking = db1.fiscRequests.Where(x => !reportInfo.errors.Contains(x.ORG) && x.SUBSEQUENT == false && x.IKOF != null && ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode) || (!admin && x.ENUCODE == enuCode)) && DbFunctions.TruncateTime(x.DATUM_RACUNA) >= dtpPocetniDatum.Value.Date && DbFunctions.TruncateTime(x.DATUM_RACUNA) <= dtpKrajnjiDatum.Value.Date).ToList();

                    writelist.OD = dtpPocetniDatum.Value.Date.ToString("dd.MM.yyyy HH:mm:ss");
                    writelist.DO = dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd.MM.yyyy HH:mm:ss");
                    writelist.Vrsta = "y";
                }
                else if (selected == "Kraj dana")
                {
                    checking = db1.fiscRequests.Where(x => !reportInfo.errors.Contains(x.ORG) && x.SUBSEQUENT == false && x.IKOF != null && ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode) || (!admin && x.ENUCODE == enuCode)) && DbFunctions.TruncateTime(x.DATUM_RACUNA) == dtpDatumKrajDana.Value.Date).ToList();

                    writelist.OD = dtpDatumKrajDana.Value.Date.ToString("dd.MM.yyyy HH:mm:ss");
                    writelist.DO = dtpDatumKrajDana.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd.MM.yyyy HH:mm:ss");
                    writelist.Vrsta = "z";
                    reportInfo = new { errors = reportInfo.errors, operatorCode = reportInfo.operatorCode, datum = dtpDatumKrajDana.Value.Date };
                }
            }
            // SetReportData derives the tax, payment and invoice totals read below from the
            // reloaded rows.
            ReportData reportData = new ReportData();
            // dateFrom and dateTo give the reported range. For "Kraj dana" they still span
            // today, not the picked date, while checking follows the picked date.
            reportData.SetReportData(dateFrom, dateTo, enuCode, checking);
            #endregion

            #region Tax&Payment

            var PayMethods = new List<PayMethodType>();
            // The tax-exempt turnover is printed as its own block after the per-rate lines.
            var taxExempt = reportData.taxExempt;
            var list1 = checking.Where(a => a.INVTYPE != "SUMMARY").ToList();

            // Each rate gives at most one tax line, and Promet is base plus tax; for example, base
            // 100.00 and tax 21.00 give 121.00. At 21% both base and tax must be non-zero for the
            // line to be added.
            if (reportData.taxABase != 0)
            {
                var pibase = reportData.taxABase;
                var pi = reportData.taxA;

                if (pibase != 0 && pi != 0)
                {
                    var p = new XYZReport.Tax();
                    p.Osnovica = pibase;
                    p.Porez = pi;
                    p.Promet = p.Osnovica + p.Porez;
                    p.Stopa = "21%";
                    taxList.Add(p);
                }
            }
            // The 15% line needs only a non-zero base, so it is printed even when its tax is 0.
            if (reportData.taxDBase != 0)
            {
                var pdbase = reportData.taxDBase;
                var listD = list1.Select(a => a.AMOUNT).DefaultIfEmpty(0).Sum();

                var pd = reportData.taxD;
                var listD2 = list1.Select(a => a.TAX_A + a.TAX_B + a.TAX_C + a.TAX_D).DefaultIfEmpty(0).Sum();

                if (pdbase != 0)
                {
                    var p = new XYZReport.Tax();
                    p.Osnovica = pdbase;
                    p.Porez = pd;
                    p.Promet = p.Osnovica + p.Porez;
                    p.Stopa = "15%";
                    taxList.Add(p);
                }
            }
            // As with 21%, the 7% line is added only when both its base and its tax are non-zero.
            if (reportData.taxBBase != 0)
            {
                var pbase = reportData.taxBBase;
                var listB = list1.Select(a => a.AMOUNT).DefaultIfEmpty(0).Sum();

                var pb = reportData.taxB;
                var listB2 = list1.Select(a => a.TAX_A + a.TAX_B + a.TAX_C + a.TAX_D).DefaultIfEmpty(0).Sum();

                if (pbase != 0 && pb != 0)
                {
                    var p = new XYZReport.Tax();
                    p.Osnovica = pbase;
                    p.Porez = pb;
                    p.Promet = p.Osnovica + p.Porez;
                    p.Stopa = "7%";
                    taxList.Add(p);
                }
            }
            // The 0% line needs only a non-zero base, since its tax is normally 0.
            if (reportData.taxCBase != 0)
            {
                var pcbase = reportData.taxCBase;
                var listC = list1.Select(a => a.AMOUNT).DefaultIfEmpty(0).Sum();

                var pc = reportData.taxC;
                var listC2 = list1.Select(a => a.TAX_A + a.TAX_B + a.TAX_C + a.TAX_D).DefaultIfEmpty(0).Sum();

                if (pcbase != 0)
                {
                    var p = new XYZReport.Tax();
                    p.Osnovica = pcbase;
                    p.Porez = pc;
                    p.Promet = p.Osnovica + p.Porez;
                    p.Stopa = "0%";
                    taxList.Add(p);
                }
            }
            var inv = new List<FiscalRequest>();

            inv = checking.ToList();
            // Each non-zero payment total becomes one Amount. GOTOVINA and KARTICA are grouped as
            // CASH, and the rest as NONCASH. That grouping decides which printed section they
            // appear in and what counts as non-cash in the cash calculation.
            if (reportData.paymentCA != 0)
            {
                var am = new XYZReport.Amount();
                am.Vrsta = "CASH";
                am.Promet = reportData.paymentCA;
                am.Naziv = "GOTOVINA";
                if (am.Promet != 0)
                {
                    amList.Add(am);
                }
            }
            if (reportData.paymentCC != 0)
            {
                var am = new XYZReport.Amount();
                am.Vrsta = "CASH";
                am.Promet = reportData.paymentCC;
                am.Naziv = "KARTICA";
                if (am.Promet != 0)
                {
                    amList.Add(am);
                }
            }
            if (reportData.paymentCL != 0)
            {
                var am = new XYZReport.Amount();
                am.Vrsta = "NONCASH";
                am.Promet = reportData.paymentCL;
                am.Naziv = "VIRMAN";
                if (am.Promet != 0)
                {
                    amList.Add(am);
                }
            }
            if (reportData.paymentAD != 0)
            {
                var am = new XYZReport.Amount();
                am.Vrsta = "NONCASH";
                am.Promet = reportData.paymentAD;
                am.Naziv = "AVANS";
                if (am.Promet != 0)
                {
                    amList.Add(am);
                }
            }
            if (reportData.paymentRC != 0)
            {
                var am = new XYZReport.Amount();
                am.Vrsta = "NONCASH";
                am.Promet = reportData.paymentRC;
                am.Naziv = "ORDER (ROOM CHARGE)";
                if (am.Promet != 0)
                {
                    amList.Add(am);
                }
            }
            if (reportData.paymentOR != 0)
            {
                var am = new XYZReport.Amount();
                am.Vrsta = "NONCASH";
                am.Promet = reportData.paymentOR;
                am.Naziv = "ORDER (OPEN TABLE)";
                if (am.Promet != 0)
                {
                    amList.Add(am);
                }
            }
            if (reportData.paymentOT != 0)
            {
                var am = new XYZReport.Amount();
                am.Vrsta = "NONCASH";
                am.Promet = reportData.paymentOT;
                am.Naziv = "OTHER";
                if (am.Promet != 0)
                {
                    amList.Add(am);
                }
            }

            #endregion

            #region Invoice

            // An invoice line is added per category: KOREKCIJA when any row is corrective, OFFLINE
            // when any row lacks a FIC, and ORDER when any row has ORDERS set. Each count is cast
            // from ReportData to int.
            if (checking.Any(a => a.INVTYPE == "CORRECTIVE"))
            {
                var invoice = new XYZReport.Invoice();
                invoice.Vrsta = "KOREKCIJA";
                invoice.Broj = (int)reportData.correctiveCount;
                invoice.Porez = reportData.correctiveTax;
                invoice.Promet = reportData.correctiveAmount;
                invoiceList.Add(invoice);
            }

            // All returns true on an empty list, so an empty report never shows an OFFLINE line.
            if (!(checking.All(a => a.FIC != null)))
            {
                var invoice = new XYZReport.Invoice();
                invoice.Vrsta = "OFFLINE";
                invoice.Broj = (int)reportData.offlineCount;
                invoice.Porez = reportData.offlineTax;
                invoice.Promet = reportData.offlineAmount;
                invoiceList.Add(invoice);
            }

            if (checking.Any(a => a.ORDERS == true))
            {
                var invoice = new XYZReport.Invoice();
                invoice.Vrsta = "ORDER";
                invoice.Broj = (int)reportData.orderCount;
                invoice.Porez = reportData.orderTax;
                invoice.Promet = reportData.orderAmount;
                invoiceList.Add(invoice);
            }

            #endregion

            #region Cash

            #region fiscalDay
            // The opening deposit is the latest fiscalized initial deposit on the report date.
            // Withdrawals on that date, or over the period's days, are summed. Both give 0 when
            // there are none.
            var cashin = db1.fiscRequests.Where(x => x.REQUEST_TYPE == "RegisterCashDepositInitial" && x.ENUCODE == enuCode && DbFunctions.TruncateTime(x.DATUM) == reportInfo.datum && x.FCDC != null).OrderByDescending(a => a.DATUM).Select(a => a.AMOUNT ?? 0).DefaultIfEmpty(0).FirstOrDefault();
            // The fiscal day is the number of distinct earlier dates with a fiscalized initial
            // deposit, plus one. For example, deposits on three earlier days give day 4. It is
            // printed only on the end-of-day report.
            var fiscalDay = (db1.fiscRequests.Where(x => x.REQUEST_TYPE == "RegisterCashDepositInitial" && x.ENUCODE == enuCode && DbFunctions.TruncateTime(x.DATUM) < reportInfo.datum && x.FCDC != null).Select(x => DbFunctions.TruncateTime(x.DATUM)).Distinct().Count()) + 1;
            // Only withdrawals with an FCDC count. In a period report the truncated date is
            // compared with dateFrom and with dateTo, which ends at 23:59:59, so the last day
            // counts in full.
            var cashout = db1.fiscRequests.Where(x => x.REQUEST_TYPE == "RegisterCashDepositWithdraw" && x.ENUCODE == enuCode && ((selected != "Periodični izvještaj" && DbFunctions.TruncateTime(x.DATUM) == reportInfo.datum) || (selected == "Periodični izvještaj" && DbFunctions.TruncateTime(x.DATUM) >= dateFrom && DbFunctions.TruncateTime(x.DATUM) <= dateTo)) && x.FCDC != null).Select(a => a.AMOUNT ?? 0).DefaultIfEmpty(0).Sum();

            #endregion

            // Grouping collapses entries sharing a rate, a type and name, or an invoice category
            // into one summed entry. The code above adds each key at most once, so one line per
            // key is printed.
            taxList = taxList.GroupBy(a => a.Stopa).Select(a => new XYZReport.Tax { Stopa = a.Key, Porez = a.Sum(b => b.Porez), Osnovica = a.Sum(b => b.Osnovica), Promet = a.Sum(b => b.Promet) }).ToList();
            amList = amList.GroupBy(a => new { a.Vrsta, a.Naziv }).Select(a => new XYZReport.Amount { Vrsta = a.Key.Vrsta, Naziv = a.Key.Naziv, Promet = a.Sum(b => b.Promet) }).ToList();
            invoiceList = invoiceList.GroupBy(a => new { a.Vrsta }).Select(a => new XYZReport.Invoice { Vrsta = a.Key.Vrsta, Broj = a.Sum(b => b.Broj), Porez = a.Sum(b => b.Porez), Promet = a.Sum(b => b.Promet) }).ToList();
            // Only one Cash entry exists, and the printout reads it with First.
            cashList.Add(new XYZReport.Cash { Deposit = cashin, Withdraw = cashout, FiskalniDan = fiscalDay });
            #endregion
            #endregion

            #region GenerisanaLista

            writelist.Taxes = taxList;
            writelist.Amounts = amList;
            writelist.Invoices = invoiceList;
            writelist.Cashes = cashList;
            #endregion

            #region Printer

            // sr-Latn-RS formats "n2" with a dot for thousands and a comma for decimals, as in
            // 1.234,56. The thread culture is changed for the calling thread and stays that way
            // after this method returns.
            CultureInfo SRB = new CultureInfo("sr-Latn-RS");
            Thread.CurrentThread.CurrentCulture = SRB;

            // The emitter only builds command byte arrays. Nothing reaches the printer until the
            // whole list is sent at the end, in the order added.
            var e = new EPSON();
            var bytes = new List<byte[]>();

            bytes.Add(e.Print(writelist.Header));
            bytes.Add(e.FeedLines(2));

            // Each section heading sets its alignment and style, prints, then restores left
            // alignment and no style so the body lines print plainly.
            bytes.Add(e.CenterAlign());
            bytes.Add(e.SetStyles(PrintStyle.Bold | PrintStyle.DoubleWidth));
            bytes.Add(e.PrintLine(selected.ToUpper()));
            bytes.Add(e.FeedLines(1));
            bytes.Add(e.SetStyles(PrintStyle.None));
            bytes.Add(e.LeftAlign());

            bytes.Add(e.PrintLine(separator('=')));

            bytes.Add(e.SetStyles(PrintStyle.Bold));
            bytes.Add(e.CenterAlign());
            bytes.Add(e.PrintLine(writelist.OD + " - " + writelist.DO));
            bytes.Add(e.SetStyles(PrintStyle.None));
            bytes.Add(e.LeftAlign());

            bytes.Add(e.PrintLine(separator('=')));

            bytes.Add(e.SetStyles(PrintStyle.Bold));
            bytes.Add(e.CenterAlign());
            bytes.Add(e.PrintLine("PREGLED POREZA"));
            bytes.Add(e.LeftAlign());
            bytes.Add(e.SetStyles(PrintStyle.None));
            bytes.Add(e.PrintLine(separator('=')));
            // One block per grouped tax rate, each closed by a dashed separator.
            foreach (var tax in writelist.Taxes)
            {
                bytes.Add(e.PrintLine("PORESKA STOPA = " + tax.Stopa));
                bytes.Add(e.PrintLine(oneline("Osnovica:", tax.Osnovica.ToString("n2", SRB), 3)));
                bytes.Add(e.PrintLine(oneline("Iznos poreza:", tax.Porez.ToString("n2", SRB), 3)));
                bytes.Add(e.PrintLine(oneline("Promet:", tax.Promet.ToString("n2", SRB), 3)));
                bytes.Add(e.PrintLine(separator('-')));
            }

            // The exempt block prints the exempt turnover as both base and turnover, with a tax of
            // zero.
            if (taxExempt != 0)
            {
                bytes.Add(e.PrintLine("PORESKA STOPA = Oslobodjeni promet"));
                bytes.Add(e.PrintLine(oneline("Osnovica:", taxExempt.ToString("n2", SRB), 3)));
                bytes.Add(e.PrintLine(oneline("Iznos poreza:", 0.ToString("n2", SRB), 3)));
                bytes.Add(e.PrintLine(oneline("Promet:", taxExempt.ToString("n2", SRB), 3)));
                bytes.Add(e.PrintLine(separator('-')));
            }

            // These totals sum only the per-rate tax lines, so the exempt turnover printed above
            // is not part of them.
            bytes.Add(e.PrintLine("UKUPAN POREZ"));
            bytes.Add(e.PrintLine(oneline("Osnovica:", writelist.Taxes.Sum(a => a.Osnovica).ToString("n2", SRB), 3)));
            bytes.Add(e.PrintLine(oneline("Iznos poreza:", writelist.Taxes.Sum(a => a.Porez).ToString("n2", SRB), 3)));
            bytes.Add(e.PrintLine(oneline("Promet:", writelist.Taxes.Sum(a => a.Promet).ToString("n2", SRB), 3)));

            // The invoice section appears only when some category has a count above zero.
            // Zero-count categories are also left out of the loop.
            if (writelist.Invoices.Any(a => a.Broj > 0))
            {
                bytes.Add(e.PrintLine(separator('=')));

                bytes.Add(e.SetStyles(PrintStyle.Bold));
                bytes.Add(e.CenterAlign());
                bytes.Add(e.PrintLine("PREGLED RACUNA"));
                bytes.Add(e.LeftAlign());
                bytes.Add(e.SetStyles(PrintStyle.None));

                bytes.Add(e.PrintLine(separator('=')));

                int count = 0;
                foreach (var i in writelist.Invoices.Where(a => a.Broj > 0).ToList())
                {
                    // The post-increment skips the separator before the first entry only, so
                    // dashes fall between entries.
                    if (count++ != 0)
                        bytes.Add(e.PrintLine(separator('-')));

                    bytes.Add(e.PrintLine(i.Vrsta));
                    bytes.Add(e.PrintLine(oneline("Broj racuna:", i.Broj.ToString("n0", SRB), 3)));
                    bytes.Add(e.PrintLine(oneline("Porez:", i.Porez.ToString("n2", SRB), 3)));
                    bytes.Add(e.PrintLine(oneline("Promet:", i.Promet.ToString("n2", SRB), 3)));
                }
            }

            if (writelist.Amounts.Any())
            {

                bytes.Add(e.PrintLine(separator('=')));

                bytes.Add(e.SetStyles(PrintStyle.Bold));
                bytes.Add(e.CenterAlign());
                bytes.Add(e.PrintLine("PREGLED PROMETA"));
                bytes.Add(e.LeftAlign());
                bytes.Add(e.SetStyles(PrintStyle.None));

                bytes.Add(e.PrintLine(separator('=')));
                // GroupBy keeps the order in which each type first appears. Any type other than
                // CASH prints under the non-cash heading.
                foreach (var a in writelist.Amounts.GroupBy(a => a.Vrsta).Select(a => a))
                {
                    bytes.Add(e.PrintLine(a.Key == "CASH" ? "GOTOVINSKI PROMET" : "BEZGOTOVINSKI PROMET"));
                    foreach (var b in a)
                    {
                        bytes.Add(e.PrintLine(oneline(b.Naziv, b.Promet.ToString("n2", SRB), 3)));
                    }
                    // The dashed line follows the cash group only when it holds more than one
                    // line, as when both cash and card are present.
                    if (a.Key == "CASH" && a.Count() > 1)
                    {
                        bytes.Add(e.PrintLine(separator('-')));
                    }
                }
            }

            bytes.Add(e.PrintLine(separator('=')));

            bytes.Add(e.SetStyles(PrintStyle.Bold));
            bytes.Add(e.CenterAlign());
            bytes.Add(e.PrintLine("KALKULACIJA GOTOVINE"));
            bytes.Add(e.LeftAlign());
            bytes.Add(e.SetStyles(PrintStyle.None));
            bytes.Add(e.PrintLine(separator('=')));

            // Cash in the device is cash turnover plus the opening deposit minus withdrawals. For
            // example, 500.00 + 100.00 − 50.00 prints 550.00. The card and non-cash lines are
            // shown but do not enter that sum.
            bytes.Add(e.PrintLine(oneline("Gotovinski depozit:", writelist.Cashes.First().Deposit.ToString("n2", SRB), 0)));
            // Total turnover sums every payment line, cash and non-cash alike.
            bytes.Add(e.PrintLine(oneline("Ukupan promet:", writelist.Amounts.Sum(a => a.Promet).ToString("n2", SRB), 0)));
            bytes.Add(e.PrintLine(oneline("Bezgotovinski promet:", writelist.Amounts.Where(a => a.Vrsta == "NONCASH").Sum(a => a.Promet).ToString("n2", SRB), 0)));
            bytes.Add(e.PrintLine(oneline("Kartica:", writelist.Amounts.Where(a => a.Naziv == "KARTICA").Sum(a => a.Promet).ToString("n2", SRB), 0)));
            bytes.Add(e.PrintLine(oneline("Podignuto gotovine:", writelist.Cashes.First().Withdraw.ToString("n2", SRB), 0)));

            bytes.Add(e.PrintLine(oneline("Gotovina u ENU:", (writelist.Amounts.Where(a => a.Naziv == "GOTOVINA").Sum(a => a.Promet) + writelist.Cashes.First().Deposit - writelist.Cashes.First().Withdraw).ToString("n2", SRB), 0)));
            bytes.Add(e.PrintLine(separator('=')));

            bytes.Add(e.CenterAlign());
            // Only the end-of-day report, marked "z", prints the fiscal day number.
            if (writelist.Vrsta == "z")
            {
                bytes.Add(e.PrintLine($"Broj fiskalnog dana: {writelist.Cashes.FirstOrDefault().FiskalniDan}"));
            }
            bytes.Add(e.PrintLine("Datum i vrijeme: " + writelist.Datum));
            bytes.Add(e.PrintLine("Operator: " + writelist.Operator));
            // Blank lines feed the printed text past the cutter before the cut.
            bytes.Add(e.PrintLine(""));
            bytes.Add(e.PrintLine(""));
            bytes.Add(e.PrintLine(""));
            bytes.Add(e.PrintLine(""));
            bytes.Add(e.PrintLine(""));
            bytes.Add(e.PrintLine(""));
            bytes.Add(e.PrintLine("Obnora Software"));
            bytes.Add(e.FullCut());


            // The full list of commands goes to the printer in this single call, after every
            // command is built. An exception while building therefore prints nothing.
            PrinterSettings.PrintByteArray(bytes);
            #endregion
        }
    }
}
