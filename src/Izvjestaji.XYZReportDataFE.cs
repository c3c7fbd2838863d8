/*
 * Builds one fiscal cash-register report and shows it in crystalReportViewer1, for the ENU chosen
 * in the form's enuCode field. It first resolves the company and business-unit header from App
 * values or per-ENU settings. When fiscalized requests in the period lack derived fields, it
 * re-derives each such request's type, tax, payment and flag columns from its stored XML and saves
 * them. It then fills order summary dates, asks ReportData for the period's totals, and turns
 * those totals into typed datasets for taxes, payments, invoice categories and cash. Each dataset
 * is bound to one subreport of PresjekStanja. The stored rows are updated and saved before
 * ReportData.SetReportData reads the period.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using eFiscal.Shared.Models;
using System.Xml.Serialization;
using eFiscal.Shared.FiscalService;
using eFiscalTray.Reports;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
        /// <summary>
        /// The type text selects the report: "Presjek stanja" sets reportType 1, "Kraj dana" sets 2
        /// and "Periodični izvještaj" sets 3. It must match exactly. Any other text leaves
        /// reportType at -1, with from and to both at the current time. The method returns early
        /// with a message box when an admin runs the EmarksPay or BOSAPOS app type, or when no ENU
        /// is chosen.
        /// </summary>
        private void IzvjestajXYZReportDataFE(string type)
        {
            // -1 marks that no known type matched. The deposit and withdrawal lookups in the cash
            // calculation run only for types 1 and 2, and the cash-in-ENU line is left out only
            // for type 3.
            int reportType = -1;
            // Multiplier applied to the original invoice amount when the code checks whether its
            // corrections add up to it.
            int sign = -1;
            // This context is replaced by a new FiscalContext(false) before recovery and again
            // after it. Entities loaded through this first instance are not the ones saved later.
            FiscalContext db = new FiscalContext(true);

            // These App values are the defaults for the header. The admin branch below overwrites
            // them with per-ENU settings when an ENU is chosen.
            int? enu_id = App.id;
            string firma = App.company;
            string mjestoFirma = App.town;
            string adresaFirma = App.companyAddress;
            // Town and address are joined with a comma. For example, town "A" and address "B" give
            // "A, B", and two empty values give ", ".
            string tacnaAdresaFirma = mjestoFirma + ", " + adresaFirma;
            string PIBFirma = App.PIB;

            string objekat = App.objectName;
            string tacnaAdresaObjekat = App.objectTown + ", " + App.objectAddress;

            // Both tables are loaded once into memory. Every ENU and settings lookup below runs as
            // in-memory LINQ over these lists, not as a database query.
            var enuLista = db.fiscENU.ToList();
            var settings = db.fiscSettings.ToList();

            // Filled from the firmaObjekat pairs once the header values are final.
            PodaciFirma dsPodaciFirma;
            string odgovornaOsoba = App.defaultOperator;

            #region Get Enu info
            // enuCode is trimmed before any lookup, because the comparisons below are exact string
            // matches against the ENU list and ENUCODE.
            enuCode = enuCode?.Trim();

            // With no ENU chosen there is nothing to look up; the message below says so.
            if (admin && !string.IsNullOrEmpty(enuCode))
            {
                // Org admins pick an ENU by its DESCR, and other admins by its CODE. In both cases
                // only the ID of the first match is kept as enu_id.
                if (adminOrg)
                {
                    // "Svi ENU" is the all-ENU choice. It has no settings of its own, so the
                    // settings of the first ENU with a non-empty description are used.
                    if (enuCode != "Svi ENU")
                    {
                        enu_id = enuLista.Where(a => a.DESCR == enuCode).FirstOrDefault().ID;
                    }
                    else
                    {
                        enu_id = enuLista.Where(a => a.DESCR != null && a.DESCR != "").FirstOrDefault().ID;
                    }
                }
                else
                {
                    enu_id = enuLista.Where(a => a.CODE == enuCode).FirstOrDefault().ID;
                }

                // Each setting is read with FirstOrDefault().VALUE. A missing key for enu_id makes
                // FirstOrDefault return null, and reading VALUE then throws, which sends control
                // to the catch block. Values assigned before the throw are all reassigned there.
                try
                {
                    // Each key is looked up twice: once to test VALUE for null and once to read
                    // it. A null VALUE becomes "".
                    firma = settings.Where(a => a.KEY == "Company" && a.ENU == enu_id).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "Company" && a.ENU == enu_id).FirstOrDefault().VALUE;
                    string town = settings.Where(a => a.KEY == "Town" && a.ENU == enu_id).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "Town" && a.ENU == enu_id).FirstOrDefault().VALUE;
                    string address = settings.Where(a => a.KEY == "Address" && a.ENU == enu_id).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "Address" && a.ENU == enu_id).FirstOrDefault().VALUE;
                    tacnaAdresaFirma = town + ", " + address;
                    PIBFirma = settings.Where(a => a.KEY == "IssuerTIN" && a.ENU == enu_id).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "IssuerTIN" && a.ENU == enu_id).FirstOrDefault().VALUE;
                    if (settings.Where(a => a.KEY == "BusinessUnitCode" && a.ENU == enu_id).FirstOrDefault().VALUE != null)
                    {
                        string BUC1 = settings.Where(a => a.KEY == "BusinessUnitCode" && a.ENU == enu_id).FirstOrDefault().VALUE;
                    }

                    objekat = settings.Where(a => a.KEY == "NameO" && a.ENU == enu_id).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "NameO" && a.ENU == enu_id).FirstOrDefault().VALUE;
                    string townO = settings.Where(a => a.KEY == "TownO" && a.ENU == enu_id).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "TownO" && a.ENU == enu_id).FirstOrDefault().VALUE;
                    string addressO = settings.Where(a => a.KEY == "AddressO" && a.ENU == enu_id).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "AddressO" && a.ENU == enu_id).FirstOrDefault().VALUE;
                    tacnaAdresaObjekat = townO + ", " + addressO;
                }
                catch (Exception)
                {
                    // The fallback reads the settings of the first ENU in the list. It also
                    // filters by TYPE: "ENU" for the company keys and "Objekat" for the
                    // business-unit keys.
                    int enu = enuLista.FirstOrDefault().ID;
                    firma = settings.Where(a => a.KEY == "Company" && a.TYPE == "ENU" && a.ENU == enu).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "Company" && a.TYPE == "ENU" && a.ENU == enu).FirstOrDefault().VALUE;
                    string town = settings.Where(a => a.KEY == "Town" && a.TYPE == "ENU" && a.ENU == enu).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "Town" && a.TYPE == "ENU" && a.ENU == enu).FirstOrDefault().VALUE;
                    string address = settings.Where(a => a.KEY == "Address" && a.TYPE == "ENU" && a.ENU == enu).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "Address" && a.TYPE == "ENU" && a.ENU == enu).FirstOrDefault().VALUE;
                    tacnaAdresaFirma = town + ", " + address;
                    PIBFirma = settings.Where(a => a.KEY == "IssuerTIN" && a.TYPE == "ENU" && a.ENU == enu).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "IssuerTIN" && a.TYPE == "ENU" && a.ENU == enu).FirstOrDefault().VALUE;
                    if (settings.Where(a => a.KEY == "BusinessUnitCode" && a.TYPE == "ENU" && a.ENU == enu).FirstOrDefault().VALUE != null)
                    {
                        string BUC1 = settings.Where(a => a.KEY == "BusinessUnitCode" && a.TYPE == "ENU" && a.ENU == enu).FirstOrDefault().VALUE;
                    }

                    objekat = settings.Where(a => a.KEY == "NameO" && a.TYPE == "Objekat" && a.ENU == enu).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "NameO" && a.TYPE == "Objekat" && a.ENU == enu).FirstOrDefault().VALUE;
                    string townO = settings.Where(a => a.KEY == "TownO" && a.TYPE == "Objekat" && a.ENU == enu).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "TownO" && a.TYPE == "Objekat" && a.ENU == enu).FirstOrDefault().VALUE;
                    string addressO = settings.Where(a => a.KEY == "AddressO" && a.TYPE == "Objekat" && a.ENU == enu).FirstOrDefault().VALUE == null ? "" : settings.Where(a => a.KEY == "AddressO" && a.TYPE == "Objekat" && a.ENU == enu).FirstOrDefault().VALUE;
                    tacnaAdresaObjekat = townO + ", " + addressO;
                }
            }

            // The substitution happens after the settings lookup. From here on the header row and
            // every query below compare ENUCODE against "*", and ReportData also receives "*".
            if (enuCode == "Svi ENU")
            {
                enuCode = "*";
            }

            // Each pair becomes one label/value row of the company subreport.
            Dictionary<string, string> firmaObjekat = new Dictionary<string, string>() { { "Naziv poreskog obveznika:", firma }, { "Sjedište poreskog obveznika:", tacnaAdresaFirma }, { "PIB:", PIBFirma },
                        { "Naziv objekta:", objekat }, { "Adresa objekta:", tacnaAdresaObjekat }, { "ENU kod:", enuCode} };

            dsPodaciFirma = new PodaciFirma();
            foreach (var getdata in firmaObjekat)
            {
                // Rows.Add() with no values appends a row with default fields and returns it, so
                // its fields can be set one by one.
                DataRow drPodaciFirma = dsPodaciFirma._PodaciFirma.Rows.Add();
                drPodaciFirma.SetField(dsPodaciFirma._PodaciFirma.OpisColumn, getdata.Key);
                drPodaciFirma.SetField(dsPodaciFirma._PodaciFirma.VrijednostColumn, getdata.Value);
            }
            #endregion

            // StanjaPresjek holds the single header row of the main report. Fields of this row are
            // set here and again in the type branches below.
            var dsIzvjestaj = new StanjaPresjek();
            DataRow dr = dsIzvjestaj._StanjaPresjek.Rows.Add();

            dr.SetField(dsIzvjestaj._StanjaPresjek.TipColumn, type);
            // The date carries a trailing dot, as in "05.03.2024.", which is the same format used
            // for the observation date.
            dr.SetField(dsIzvjestaj._StanjaPresjek.DatumColumn, DateTime.Now.ToString("dd.MM.yyyy."));
            dr.SetField(dsIzvjestaj._StanjaPresjek.VrijemeColumn, DateTime.Now.ToString("HH:mm:ss"));
            dr.SetField(dsIzvjestaj._StanjaPresjek.OperatorColumn, odgovornaOsoba);

            // This check comes after the header data is built, so on return that data is simply
            // dropped.
            if (App.appType == App.AppType.EmarksPay || App.appType == App.AppType.BOSAPOS)
            {
                if (admin)
                {
                    MessageBox.Show("Izvjestaje nije moguce generisati, molimo kontaktirajte administratora.");
                    return;
                }
            }
            #region Izvjestaj params
            // An empty or null code means no ENU was chosen. "Svi ENU" has already become "*" at
            // this point, so it passes.
            if (enuCode == null || enuCode == "")
            {
                MessageBox.Show("Molimo odaberite ENU");
                return;
            }
            #endregion
            // Both bounds default to now. The queries compare only .Date, so with these defaults
            // the period is today alone.
            DateTime from = DateTime.Now;
            DateTime to = DateTime.Now;

            if (type == "Presjek stanja")
            {
                reportType = 1;

                from = DateTime.Now;
                // For the snapshot the range is shown as text, from midnight to the current time.
                dr.SetField(dsIzvjestaj._StanjaPresjek.OdColumn, "00:00:00");
                dr.SetField(dsIzvjestaj._StanjaPresjek.DoColumn, DateTime.Now.ToString("HH:mm:ss"));
                dr.SetField(dsIzvjestaj._StanjaPresjek.DatumOsmatranjaColumn, DateTime.Now.ToString("dd.MM.yyyy."));
            }
            else if (type == "Periodični izvještaj")
            {
                reportType = 3;

                // Only the date parts of the pickers are used. Both bounds are inclusive through
                // TruncateTime in the queries.
                from = dtpPocetniDatum.Value.Date;
                to = dtpKrajnjiDatum.Value.Date;
                dr.SetField(dsIzvjestaj._StanjaPresjek.OdColumn, dtpPocetniDatum.Value.ToString("dd.MM.yyyy"));
                dr.SetField(dsIzvjestaj._StanjaPresjek.DoColumn, dtpKrajnjiDatum.Value.ToString("dd.MM.yyyy."));
                // The range filter uses two different columns: DATUM_RACUNA on or after from, and
                // DATUM on or before to. Max and Min over the nullable INVNO give null when no row
                // matches. Fiscalized invoices numbered 12 to 40 give RacunOd 12 and RacunDo 40.
                int? rangeMax = db.fiscRequests.Where(a => DbFunctions.TruncateTime(a.DATUM_RACUNA) >= from.Date && DbFunctions.TruncateTime(a.DATUM) <= to.Date && a.ENUCODE == enuCode && a.IKOF != null && a.SUBSEQUENT != true).Max(a => a.INVNO);
                int? rangeMin = db.fiscRequests.Where(a => DbFunctions.TruncateTime(a.DATUM_RACUNA) >= from.Date && DbFunctions.TruncateTime(a.DATUM) <= to.Date && a.ENUCODE == enuCode && a.IKOF != null && a.SUBSEQUENT != true).Min(a => a.INVNO);
                dr.SetField(dsIzvjestaj._StanjaPresjek.RacunOdColumn, rangeMin);
                dr.SetField(dsIzvjestaj._StanjaPresjek.RacunDoColumn, rangeMax);
            }
            else if (type == "Kraj dana")
            {
                reportType = 2;

                from = dtpDatumKrajDana.Value.Date;
                to = dtpDatumKrajDana.Value.Date;
                // Counts the distinct earlier days that have a fiscalized request for this ENU,
                // plus one for the chosen day. Three earlier days give 4, even when the chosen day
                // itself has no requests.
                int ukupanBrojDana = db.fiscRequests.Where(x => x.ENUCODE == enuCode && x.IKOF != null && DbFunctions.TruncateTime(x.DATUM) < dtpDatumKrajDana.Value.Date).Select(x => DbFunctions.TruncateTime(x.DATUM)).Distinct().Count() + 1;
                dr.SetField(dsIzvjestaj._StanjaPresjek.BrojDanaColumn, ukupanBrojDana);
                dr.SetField(dsIzvjestaj._StanjaPresjek.DatumOsmatranjaColumn, dtpDatumKrajDana.Value.ToString("dd.MM.yyyy."));
            }

            // Recovery runs only when the period holds a fiscalized, non-subsequent request that
            // still lacks INVTYPE or has a null SUBSEQUENT.
            if (db.fiscRequests.Any(a => DbFunctions.TruncateTime(a.DATUM_RACUNA) >= from.Date && DbFunctions.TruncateTime(a.DATUM) <= to.Date && a.ENUCODE == enuCode && a.IKOF != null && a.SUBSEQUENT != true && (a.INVTYPE == null || a.SUBSEQUENT == null)))
            {
                db = new FiscalContext(false);
                // dayBefore keeps the time of from. For "Presjek stanja" from is now, so dayBefore
                // is yesterday at the current time, and a truncated DATUM beats it only from today
                // on. For the other types from is midnight: from 10.03 gives dayBefore 09.03
                // 00:00, and rows dated 10.03 or later qualify. No upper bound at to is applied
                // here.
                DateTime dayBefore = from.AddDays(-1);
                //Recovery
                if (db.fiscRequests.Any(a => DbFunctions.TruncateTime(a.DATUM) > dayBefore && a.IKOF != null && (a.INVTYPE == null || a.SUBSEQUENT == null) && a.AMOUNT != 0 && a.ENUCODE == enuCode))
                {
                    // One serializer instance is reused for every request in the loop.
                    XmlSerializer xml = new XmlSerializer(typeof(RegisterInvoiceRequest));
                    // Only rows whose IKOF also appears on a row with a FIC are taken, and rows
                    // with a zero AMOUNT are left out. They are processed newest first.
                    List<FiscalRequest> requests = db.fiscRequests.Where(a => DbFunctions.TruncateTime(a.DATUM) > dayBefore && a.IKOF != null && a.AMOUNT != 0 && a.ENUCODE == enuCode && (a.INVTYPE == null || a.SUBSEQUENT == null) && db.fiscRequests.Any(b => b.IKOF == a.IKOF && b.FIC != null)).OrderByDescending(a => a.DATUM).ToList();
                    if (requests.Any())
                    {
                        foreach (FiscalRequest r in requests)
                        {
                            // A null VOIDED becomes false, and true is kept, so a voided invoice
                            // stays voided.
                            if (r.VOIDED != true)
                            {
                                r.VOIDED = false;
                            }

                            // These flags and PAYMENT_OTHER are reset so that every value written
                            // below comes only from this request's XML.
                            r.ORDERS = false;
                            r.DISCOUNT = false;
                            r.SUBSEQUENT = false;
                            r.PAYMENT_OTHER = 0;

                            // Replaced by the deserialized request. On failure the row is reloaded
                            // and skipped.
                            RegisterInvoiceRequest request = new RegisterInvoiceRequest();
                            try
                            {
                                request = (RegisterInvoiceRequest)xml.Deserialize(new StringReader(r.REQUEST));
                            }
                            catch (Exception)
                            {
                                // A stored request that does not deserialize is skipped and left as
                                // stored: the resets above are undone.
                                db.Entry(r).Reload();
                                continue;
                            }

                            // The type follows a fixed precedence: any ADVANCE payment wins, then
                            // a CorrectiveInv, then summary references, and otherwise INVOICE.
                            string invoiceType = "INVOICE";
                            if (request.Invoice.PayMethods.Any(a => a.Type == PaymentMethodTypeSType.ADVANCE))
                            {
                                invoiceType = "ADVANCE";
                            }
                            else if (request.Invoice.CorrectiveInv != null)
                            {
                                invoiceType = "CORRECTIVE";
                                r.CORRECTIVE_REF = request.Invoice.CorrectiveInv.IICRef;
                                bool correctiveExists = db.fiscRequests.Where(a => a.IKOF == r.CORRECTIVE_REF && a.FIC != null).Any();
                                if (!correctiveExists)
                                {
                                    // A correction whose referenced invoice was never fiscalized
                                    // is left as stored (the resets above are undone), so it keeps
                                    // its null INVTYPE and is picked up again by the next report.
                                    db.Entry(r).Reload();
                                    continue;
                                }

                                // AMOUNT of the original fiscalized invoice. DISCOUNT is set when
                                // it differs from the correction's absolute total. An original of
                                // 50.00 with a correction of -20.00 sets it, and a correction of
                                // -50.00 does not.
                                decimal? correctiveProcessed = db.fiscRequests.Where(a => a.IKOF == r.CORRECTIVE_REF && a.FIC != null).FirstOrDefault().AMOUNT;

                                if (correctiveProcessed != Math.Abs(request.Invoice.TotPrice))
                                {
                                    r.DISCOUNT = true;
                                }


                                // This correction counts as itself, its CORRECTIVE_REF may be unsaved.
                                decimal? alreadyCorrected = (db.fiscRequests.Where(a => a.CORRECTIVE_REF == r.CORRECTIVE_REF && a.FIC != null && a.ID != r.ID).Sum(a => a.AMOUNT) ?? 0) + (r.FIC != null ? r.AMOUNT : 0);
                                // sign stays -1 in this method, so the target is the original
                                // amount negated: an original of 50.00 gives -50.00, and negative
                                // corrections summing to -50.00 mark the original as fully
                                // corrected.
                                decimal? toBeCorrected = db.fiscRequests.Where(a => a.IKOF == r.CORRECTIVE_REF && a.FIC != null).FirstOrDefault().AMOUNT * sign;
                                // When earlier corrections of -30.00 and this one of -20.00 (with
                                // a FIC) sum to -50.00 against an original of 50.00, the original
                                // row is marked VOIDED. The change is saved by the SaveChanges
                                // call at the end of this iteration.
                                if (alreadyCorrected == toBeCorrected)
                                {
                                    db.fiscRequests.Where(a => a.IKOF == r.CORRECTIVE_REF && a.FIC != null).FirstOrDefault().VOIDED = true;
                                }
                            }
                            else if (request.Invoice.IICRefs != null || request.Invoice.SumInvIICRefs != null)
                            {
                                // A summary invoice is recognised by either IICRefs or
                                // SumInvIICRefs. Only IICRefs is walked to link the listed
                                // invoices.
                                invoiceType = "SUMMARY";
                                if (request.Invoice.IICRefs != null)
                                {
                                    // Every invoice listed in the summary is pointed back to the
                                    // summary through its SUMMARY_REF. The lookup requires a
                                    // fiscalized row with that IKOF; one not stored here is skipped.
                                    foreach (string iic in request.Invoice.IICRefs.Select(a => a.IIC))
                                    {
                                        FiscalRequest listed = db.fiscRequests.Where(a => a.IKOF == iic && a.FIC != null).FirstOrDefault();
                                        if (listed != null)
                                            listed.SUMMARY_REF = request.Invoice.IIC;
                                    }
                                }
                            }

                            // Once saved with both INVTYPE and SUBSEQUENT set, the row no longer
                            // matches the recovery filter. Only rows reloaded on skip come back
                            // next time.
                            r.INVTYPE = invoiceType;

                            // VAT lines are bucketed by rate: 21 to A, 7 to B, 0 to C and 15 to D.
                            // Lines at any other rate are not counted, and DefaultIfEmpty(0) gives
                            // 0 for a rate with no lines. When SameTaxes is null, the TAX columns
                            // keep their stored values.
                            if (request.Invoice.SameTaxes != null)
                            {
                                r.TAX_A = request.Invoice.SameTaxes.Where(a => a.VATRate == 21).Select(a => a.VATAmt).DefaultIfEmpty(0).Sum();
                                r.TAX_B = request.Invoice.SameTaxes.Where(a => a.VATRate == 7).Select(a => a.VATAmt).DefaultIfEmpty(0).Sum();
                                r.TAX_C = request.Invoice.SameTaxes.Where(a => a.VATRate == 0).Select(a => a.VATAmt).DefaultIfEmpty(0).Sum();
                                r.TAX_D = request.Invoice.SameTaxes.Where(a => a.VATRate == 15).Select(a => a.VATAmt).DefaultIfEmpty(0).Sum();

                                r.TAX_A_BASE = request.Invoice.SameTaxes.Where(a => a.VATRate == 21).Select(a => a.PriceBefVAT).DefaultIfEmpty(0).Sum();
                                r.TAX_B_BASE = request.Invoice.SameTaxes.Where(a => a.VATRate == 7).Select(a => a.PriceBefVAT).DefaultIfEmpty(0).Sum();
                                r.TAX_C_BASE = request.Invoice.SameTaxes.Where(a => a.VATRate == 0).Select(a => a.PriceBefVAT).DefaultIfEmpty(0).Sum();
                                r.TAX_D_BASE = request.Invoice.SameTaxes.Where(a => a.VATRate == 15).Select(a => a.PriceBefVAT).DefaultIfEmpty(0).Sum();
                            }

                            // The whole total counts as exempt when the buyer has an ID number or
                            // the issuer is outside VAT. Otherwise TAX_EXEMPT is left as stored,
                            // because it is not reset above.
                            if ((request.Invoice.Buyer != null && request.Invoice.Buyer.IDNum != null) || !request.Invoice.IsIssuerInVAT)
                            {
                                r.TAX_EXEMPT = request.Invoice.TotPrice;
                            }

                            if (!request.Invoice.IsIssuerInVAT)
                            {
                                r.TAX_NONVAT = request.Invoice.TotPrice;
                            }

                            // Order payments start PAYMENT_OTHER, and non-cash OTHER payments are
                            // added to it below. PAYMENT_OTHER was reset to 0 above, so only the
                            // amounts of this request are summed.
                            if (request.Invoice.PayMethods.Any(a => a.Type == PaymentMethodTypeSType.ORDER))
                            {
                                r.ORDERS = true;
                                // This Sum needs no DefaultIfEmpty, since the Any check guarantees
                                // at least one ORDER payment.
                                r.PAYMENT_OTHER = request.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.ORDER).Select(a => a.Amt).Sum();
                            }
                            // Each payment column is overwritten with this request's sum for its
                            // type, or 0 when the request has none.
                            r.PAYMENT_CASH = request.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.BANKNOTE).Select(a => a.Amt).DefaultIfEmpty(0).Sum();
                            r.PAYMENT_CC = request.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.CARD).Select(a => a.Amt).DefaultIfEmpty(0).Sum();
                            r.PAYMENT_VIRMAN = request.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.ACCOUNT).Select(a => a.Amt).DefaultIfEmpty(0).Sum();
                            r.PAYMENT_ADVANCE = request.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.ADVANCE).Select(a => a.Amt).DefaultIfEmpty(0).Sum();
                            r.PAYMENT_OTHER += request.Invoice.PayMethods.Where(a => a.Type == PaymentMethodTypeSType.OTHER).Select(a => a.Amt).DefaultIfEmpty(0).Sum();

                            // SUBSEQUENT is taken from the header on every pass, replacing the
                            // false set above.
                            if (request.Header.SubseqDelivTypeSpecified)
                            {
                                r.SUBSEQUENT = true;
                            }
                            else
                            {
                                r.SUBSEQUENT = false;
                            }

                            // Changes are saved per request. A failure part-way through leaves the
                            // earlier requests saved.
                            db.SaveChanges();
                        }
                    }
                }
                // A fresh context for the queries below, so they read the values just saved.
                db = new FiscalContext(false);
                #region Find Params
                // The header fields are set again after recovery. The invoice range and day count
                // filter on SUBSEQUENT, which recovery may have changed.
                if (type == "Presjek stanja")
                {
                    reportType = 1;

                    dr.SetField(dsIzvjestaj._StanjaPresjek.OdColumn, "00:00:00");
                    dr.SetField(dsIzvjestaj._StanjaPresjek.DoColumn, DateTime.Now.ToString("HH:mm:ss"));
                    dr.SetField(dsIzvjestaj._StanjaPresjek.DatumOsmatranjaColumn, DateTime.Now.ToString("dd.MM.yyyy."));
                }
                else if (type == "Periodični izvještaj")
                {
                    reportType = 3;

                    dr.SetField(dsIzvjestaj._StanjaPresjek.OdColumn, dtpPocetniDatum.Value.ToString("dd.MM.yyyy"));
                    dr.SetField(dsIzvjestaj._StanjaPresjek.DoColumn, dtpKrajnjiDatum.Value.ToString("dd.MM.yyyy."));

                    int? rangeMax = db.fiscRequests.Where(a => DbFunctions.TruncateTime(a.DATUM_RACUNA) >= from.Date && DbFunctions.TruncateTime(a.DATUM) <= to.Date && a.ENUCODE == enuCode && a.IKOF != null && a.SUBSEQUENT != true).Max(a => a.INVNO);
                    int? rangeMin = db.fiscRequests.Where(a => DbFunctions.TruncateTime(a.DATUM_RACUNA) >= from.Date && DbFunctions.TruncateTime(a.DATUM) <= to.Date && a.ENUCODE == enuCode && a.IKOF != null && a.SUBSEQUENT != true).Min(a => a.INVNO);
                    dr.SetField(dsIzvjestaj._StanjaPresjek.RacunOdColumn, rangeMin);
                    dr.SetField(dsIzvjestaj._StanjaPresjek.RacunDoColumn, rangeMax);
                }
                else if (type == "Kraj dana")
                {
                    reportType = 2;

                    int ukupanBrojDana = db.fiscRequests.Where(x => x.ENUCODE == enuCode && x.IKOF != null && DbFunctions.TruncateTime(x.DATUM) < dtpDatumKrajDana.Value.Date).Select(x => DbFunctions.TruncateTime(x.DATUM)).Distinct().Count() + 1;
                    dr.SetField(dsIzvjestaj._StanjaPresjek.BrojDanaColumn, ukupanBrojDana);
                    dr.SetField(dsIzvjestaj._StanjaPresjek.DatumOsmatranjaColumn, dtpDatumKrajDana.Value.ToString("dd.MM.yyyy."));
                }
                #endregion
            }

            #region Update SummaryDate
            // Selects order-paid requests in the period that reference a summary invoice,
            // excluding the "NONE", "NO SUMMARY" and "NULL" markers, and that have no SUMMARY_DATE
            // yet.
            if (db.fiscRequests.Any(a => DbFunctions.TruncateTime(a.DATUM_RACUNA) >= from.Date && DbFunctions.TruncateTime(a.DATUM) <= to.Date && a.ENUCODE == enuCode && a.IKOF != null && a.ORDERS == true && a.SUMMARY_REF != null && a.SUMMARY_REF != "NONE" && a.SUMMARY_REF != "NO SUMMARY" && a.SUMMARY_REF != "NULL" && a.SUMMARY_DATE == null))
            {
                foreach (FiscalRequest order in db.fiscRequests.Where(a => DbFunctions.TruncateTime(a.DATUM_RACUNA) >= from.Date && DbFunctions.TruncateTime(a.DATUM) <= to.Date && a.ENUCODE == enuCode && a.IKOF != null && a.ORDERS == true && a.SUMMARY_REF != null && a.SUMMARY_REF != "NONE" && a.SUMMARY_REF != "NO SUMMARY" && a.SUMMARY_REF != "NULL" && a.SUMMARY_DATE == null).ToList())
                {
                    // The referenced summary must itself be fiscalized. If it is not, the order is
                    // logged and keeps a null SUMMARY_DATE, so the next report tries it again.
                    FiscalRequest summary = db.fiscRequests.Where(a => a.IKOF == order.SUMMARY_REF && a.FIC != null).FirstOrDefault();
                    if (summary == null)
                    {
                        App.Log(order.SUMMARY_REF + " nije fiskalizovan.", "UpdateSummaryDate", true);
                        continue;
                    }

                    // The order takes the invoice date of its summary. The change is saved
                    // immediately, per order.
                    order.SUMMARY_DATE = summary.DATUM_RACUNA;
                    db.SaveChanges();
                }
            }
            #endregion

            // Reads the totals for from..to and enuCode, after recovery and the summary dates have
            // been saved. All tax, payment, category and count values below come from this object.
            ReportData reportData = new ReportData();
            reportData.SetReportData(from, to, enuCode, null);


            decimal porezA = reportData.taxA;
            decimal izuzeci = reportData.taxExempt;

            List<PayMethodType> methodList = new List<PayMethodType>();

            PlacanjePDV dsPlacanjePDV = new PlacanjePDV();
            PlacanjePDV dsPlacanjePDV_RC = new PlacanjePDV();
            VrstePlacanja dsVrstePlacanja = new VrstePlacanja();


            #region Poreske stope
            // Exempt turnover gets its own row with zero tax. Its base, base-plus-tax and net are
            // all the exempt amount, and its grand-total columns are not filled.
            if (izuzeci != 0)
            {
                DataRow newTax = dsPlacanjePDV.Porezi.Rows.Add();
                newTax.SetField(dsPlacanjePDV.Porezi.IznosColumn, 0);
                newTax.SetField(dsPlacanjePDV.Porezi.StopaColumn, "Oslobodjeni promet");
                newTax.SetField(dsPlacanjePDV.Porezi.UkupnoColumn, 0);
                newTax.SetField(dsPlacanjePDV.Porezi.OsnovicaColumn, izuzeci);
                newTax.SetField(dsPlacanjePDV.Porezi.OsnovicaUkupnoColumn, izuzeci);
                newTax.SetField(dsPlacanjePDV.Porezi.NetoColumn, izuzeci);
            }

            decimal taxABase = reportData.taxABase;
            decimal taxB = reportData.taxB;
            decimal taxBBase = reportData.taxBBase;
            decimal taxC = reportData.taxC;
            decimal taxCBase = reportData.taxCBase;
            decimal taxD = reportData.taxD;
            decimal taxDBase = reportData.taxDBase;

            // A rate row appears only when its base is non-zero, and rows are added in the order
            // 21%, 15%, 7%, 0%.
            if (taxABase != 0)
            {
                DataRow newTax = dsPlacanjePDV.Porezi.Rows.Add();
                newTax.SetField(dsPlacanjePDV.Porezi.StopaColumn, "21%");
                newTax.SetField(dsPlacanjePDV.Porezi.OsnovicaColumn, taxABase);
                newTax.SetField(dsPlacanjePDV.Porezi.IznosColumn, porezA);
                // Every rate row carries the same grand totals. For example, a base of 100.00 at
                // 21% with tax 21.00 and no other rates gives a total tax of 21.00, base plus tax
                // of 121.00 and net of 100.00.
                newTax.SetField(dsPlacanjePDV.Porezi.UkupnoColumn, porezA + taxB + taxC + taxD);
                // The exempt amount is included here but not in net. A base of 100.00 at 21% with
                // tax 21.00 and 30.00 exempt gives 151.00.
                newTax.SetField(dsPlacanjePDV.Porezi.OsnovicaUkupnoColumn, taxABase + taxBBase + taxCBase + taxDBase + porezA + taxB + taxC + taxD + izuzeci);
                newTax.SetField(dsPlacanjePDV.Porezi.NetoColumn, taxABase + taxBBase + taxCBase + taxDBase);
            }
            if (taxDBase != 0)
            {
                DataRow newTax = dsPlacanjePDV.Porezi.Rows.Add();
                newTax.SetField(dsPlacanjePDV.Porezi.StopaColumn, "15%");
                newTax.SetField(dsPlacanjePDV.Porezi.OsnovicaColumn, taxDBase);
                newTax.SetField(dsPlacanjePDV.Porezi.IznosColumn, taxD);
                newTax.SetField(dsPlacanjePDV.Porezi.UkupnoColumn, porezA + taxB + taxC + taxD);
                newTax.SetField(dsPlacanjePDV.Porezi.OsnovicaUkupnoColumn, taxABase + taxBBase + taxCBase + taxDBase + porezA + taxB + taxC + taxD + izuzeci);
                newTax.SetField(dsPlacanjePDV.Porezi.NetoColumn, taxABase + taxBBase + taxCBase + taxDBase);
            }
            if (taxBBase != 0)
            {
                DataRow newTax = dsPlacanjePDV.Porezi.Rows.Add();
                newTax.SetField(dsPlacanjePDV.Porezi.StopaColumn, "7%");
                newTax.SetField(dsPlacanjePDV.Porezi.OsnovicaColumn, taxBBase);
                newTax.SetField(dsPlacanjePDV.Porezi.IznosColumn, taxB);
                newTax.SetField(dsPlacanjePDV.Porezi.UkupnoColumn, porezA + taxB + taxC + taxD);
                newTax.SetField(dsPlacanjePDV.Porezi.OsnovicaUkupnoColumn, taxABase + taxBBase + taxCBase + taxDBase + porezA + taxB + taxC + taxD + izuzeci);
                newTax.SetField(dsPlacanjePDV.Porezi.NetoColumn, taxABase + taxBBase + taxCBase + taxDBase);
            }
            if (taxCBase != 0)
            {
                DataRow newTax = dsPlacanjePDV.Porezi.Rows.Add();
                newTax.SetField(dsPlacanjePDV.Porezi.StopaColumn, "0%");
                newTax.SetField(dsPlacanjePDV.Porezi.OsnovicaColumn, taxCBase);
                newTax.SetField(dsPlacanjePDV.Porezi.IznosColumn, taxC);
                newTax.SetField(dsPlacanjePDV.Porezi.UkupnoColumn, porezA + taxB + taxC + taxD);
                newTax.SetField(dsPlacanjePDV.Porezi.OsnovicaUkupnoColumn, taxABase + taxBBase + taxCBase + taxDBase + porezA + taxB + taxC + taxD + izuzeci);
                newTax.SetField(dsPlacanjePDV.Porezi.NetoColumn, taxABase + taxBBase + taxCBase + taxDBase);
            }

            // A payment entry is added only for a non-zero amount. The list order is cash, card,
            // account, advance, room charge, open table, other, and it is also the printed order.
            decimal paymentCA = reportData.paymentCA;
            if (paymentCA != 0)
            {
                PayMethodType cash = new PayMethodType();
                cash.Type = PaymentMethodTypeSType.BANKNOTE;
                cash.Amt = paymentCA;
                methodList.Add(cash);
            }

            decimal paymentCC = reportData.paymentCC;
            if (paymentCC != 0)
            {
                PayMethodType cc = new PayMethodType();
                cc.Type = PaymentMethodTypeSType.CARD;
                cc.Amt = paymentCC;
                methodList.Add(cc);
            }

            decimal paymentCL = reportData.paymentCL;
            if (paymentCL != 0)
            {
                PayMethodType cl = new PayMethodType();
                cl.Type = PaymentMethodTypeSType.ACCOUNT;
                cl.Amt = paymentCL;
                methodList.Add(cl);
            }

            decimal paymentAD = reportData.paymentAD;
            if (paymentAD != 0)
            {
                PayMethodType ad = new PayMethodType();
                ad.Type = PaymentMethodTypeSType.ADVANCE;
                ad.Amt = paymentAD;
                methodList.Add(ad);
            }

            // Room charge and open-table orders are both type ORDER; their PayMethod label is what
            // separates them in the printed list.
            decimal paymentRC = 0;
            paymentRC = reportData.paymentRC;
            if (paymentRC != 0)
            {
                PayMethodType rc = new PayMethodType();
                rc.Type = PaymentMethodTypeSType.ORDER;
                rc.Amt = paymentRC;
                rc.PayMethod = "ORDER (ROOM CHARGE)";
                methodList.Add(rc);
            }

            decimal paymentOR = reportData.paymentOR;
            if (paymentOR != 0)
            {
                PayMethodType or = new PayMethodType();
                or.Type = PaymentMethodTypeSType.ORDER;
                or.Amt = paymentOR;
                or.PayMethod = "ORDER (OPEN TABLE)";
                methodList.Add(or);
            }

            decimal paymentOT = reportData.paymentOT;
            if (paymentOT != 0)
            {
                PayMethodType ot = new PayMethodType();
                ot.Type = PaymentMethodTypeSType.OTHER;
                ot.Amt = paymentOT;
                methodList.Add(ot);
            }

            // Each payment row carries the grand total of all entries. Cash 80.00 and card 20.00
            // give Ukupno 100.00 on both rows.
            foreach (var payment in methodList)
            {
                // A type with no case below keeps the empty label.
                string paymentMethod = "";
                switch (payment.Type)
                {
                    case PaymentMethodTypeSType.BANKNOTE:
                        paymentMethod = "GOTOVINA";
                        break;
                    case PaymentMethodTypeSType.ACCOUNT:
                        paymentMethod = "VIRMAN";
                        break;
                    case PaymentMethodTypeSType.CARD:
                        paymentMethod = "KARTICA";
                        break;
                    case PaymentMethodTypeSType.ORDER:
                        // For type ORDER the label comes from the entry built above, so each order
                        // kind prints under its own name.
                        paymentMethod = payment.PayMethod;
                        break;
                    case PaymentMethodTypeSType.ADVANCE:
                        paymentMethod = "AVANS";
                        break;
                    case PaymentMethodTypeSType.OTHER:
                        paymentMethod = "OTHER (NONCASH)";
                        break;
                }
                DataRow newMethod = dsVrstePlacanja.TipoviPlacanja.Rows.Add();
                newMethod.SetField(dsVrstePlacanja.TipoviPlacanja.IznosColumn, payment.Amt);
                newMethod.SetField(dsVrstePlacanja.TipoviPlacanja.VrstaColumn, paymentMethod);
                newMethod.SetField(dsVrstePlacanja.TipoviPlacanja.UkupnoColumn, methodList.Sum(x => x.Amt));
            }
            #endregion

            #region Racuni
            // Exactly three category rows are added (corrections, offline and order), even when
            // their counts are zero.
            Racuni dsRacuni = new Racuni();

            decimal correctiveCount = reportData.correctiveCount;
            decimal correctiveAmount = reportData.correctiveAmount;
            decimal correctiveTax = reportData.correctiveTax;

            decimal offlineCount = reportData.offlineCount;
            decimal offlineAmount = reportData.offlineAmount;
            decimal offlineTax = reportData.offlineTax;

            decimal orderCount = reportData.orderCount;
            decimal orderAmount = reportData.orderAmount;
            decimal orderTax = reportData.orderTax;

            DataRow correctiveRow = dsRacuni._Racuni.Rows.Add();
            correctiveRow.SetField(dsRacuni._Racuni.OpisColumn, "Računi sa korekcijom");
            correctiveRow.SetField(dsRacuni._Racuni.UkupanBrojColumn, correctiveCount);
            correctiveRow.SetField(dsRacuni._Racuni.UkupanPrometColumn, correctiveAmount);
            correctiveRow.SetField(dsRacuni._Racuni.UkupanPorezColumn, correctiveTax);

            DataRow offlineRow = dsRacuni._Racuni.Rows.Add();
            offlineRow.SetField(dsRacuni._Racuni.OpisColumn, "Računi u offline režimu rada");
            offlineRow.SetField(dsRacuni._Racuni.UkupanBrojColumn, offlineCount);
            offlineRow.SetField(dsRacuni._Racuni.UkupanPrometColumn, offlineAmount);
            offlineRow.SetField(dsRacuni._Racuni.UkupanPorezColumn, offlineTax);

            DataRow orderRow = dsRacuni._Racuni.Rows.Add();
            orderRow.SetField(dsRacuni._Racuni.OpisColumn, "Računi \"order\"");
            orderRow.SetField(dsRacuni._Racuni.UkupanBrojColumn, orderCount);
            orderRow.SetField(dsRacuni._Racuni.UkupanPrometColumn, orderAmount);
            orderRow.SetField(dsRacuni._Racuni.UkupanPorezColumn, orderTax);

            #endregion

            #region Kalkulacija
            KalkulacijaGotovine dsKalkulacija = new KalkulacijaGotovine();
            // -1 marks that no initial deposit was found. The calculation below replaces it with
            // 0.
            decimal depozit = -1;
            if (reportType == 1 || reportType == 2)
            {
                if (db.fiscRequests.Any(a => a.ENUCODE == enuCode && a.FCDC != null && a.REQUEST_TYPE == "RegisterCashDepositInitial" && DbFunctions.TruncateTime(a.DATUM_RACUNA) == from.Date))
                {
                    // When a day has several initial deposits, only the one with the highest ID
                    // counts.
                    depozit = db.fiscRequests.Where(a => a.ENUCODE == enuCode && a.FCDC != null && a.REQUEST_TYPE == "RegisterCashDepositInitial" && DbFunctions.TruncateTime(a.DATUM_RACUNA) == from.Date).OrderByDescending(a => a.ID).FirstOrDefault().AMOUNT.Value;
                }
            }
            // Total turnover is the sum of every listed entry. Non-cash turnover is everything
            // except cash and card: account, advance, both order kinds and other.
            decimal prometU = methodList.Sum(a => a.Amt);
            decimal prometBez = methodList.Where(a => a.Type != PaymentMethodTypeSType.BANKNOTE).Where(a => a.Type != PaymentMethodTypeSType.CARD).Sum(a => a.Amt);
            decimal prometKar = methodList.Where(a => a.Type == PaymentMethodTypeSType.CARD).Sum(a => a.Amt);
            // -1 marks that no withdrawal was found, and it is replaced with 0 below.
            decimal prometIzplata = -1;
            if (reportType == 1 || reportType == 2)
            {
                if (db.fiscRequests.Any(a => a.ENUCODE == enuCode && a.FCDC != null && a.REQUEST_TYPE == "RegisterCashDepositWithdraw" && DbFunctions.TruncateTime(a.DATUM_RACUNA) == from.Date))
                {
                    // Every withdrawal of the day is taken off: their amounts are summed.
                    prometIzplata = db.fiscRequests.Where(a => a.ENUCODE == enuCode && a.FCDC != null && DbFunctions.TruncateTime(a.DATUM_RACUNA) == from.Date && a.REQUEST_TYPE == "RegisterCashDepositWithdraw").Sum(a => a.AMOUNT).Value;
                }
            }
            Dictionary<string, decimal> kalkulacija = new Dictionary<string, decimal>();
            // The deposit line is printed only when a deposit was found. Otherwise 0 enters the
            // cash formula.
            if (depozit != -1 && reportType != 3)
            {
                kalkulacija.Add("Inicijalni gotovinski depozit:", depozit);
            }
            else
            {
                depozit = 0;
            }
            kalkulacija.Add("Ukupan promet:", prometU);
            kalkulacija.Add("Bezgotovinski promet:", prometBez);
            kalkulacija.Add("Kartica:", prometKar);
            if (prometIzplata != -1)
            {
                kalkulacija.Add("Isplata gotovine:", prometIzplata);
            }
            else
            {
                prometIzplata = 0;
            }
            if (reportType != 3)
            {
                // Cash in the ENU is the deposit plus turnover, minus non-cash, card and
                // withdrawals. Deposit 50, total 300, non-cash 70, card 80 and withdrawals 40 give
                // 160, which equals cash payments of 150 plus 50 minus 40.
                decimal gotovinaUENU = depozit + prometU - prometBez - prometKar - prometIzplata;
                kalkulacija.Add("Gotovina u ENU:", gotovinaUENU);
            }

            foreach (var getdata in kalkulacija)
            {
                DataRow drKalkulacija = dsKalkulacija._KalkulacijaGotovine.Rows.Add();
                drKalkulacija.SetField(dsKalkulacija._KalkulacijaGotovine.OpisColumn, getdata.Key);
                drKalkulacija.SetField(dsKalkulacija._KalkulacijaGotovine.VrijednostColumn, getdata.Value);
            }
            #endregion

            #region XY Report
            // Each dataset is bound to the subreport with the matching file name. A name the
            // report does not contain would fail at the indexer.
            PresjekStanja presjekcr;
            presjekcr = new PresjekStanja();
            presjekcr.SetDataSource(dsIzvjestaj);
            presjekcr.Subreports["FirmaPodaci.rpt"].SetDataSource(dsPodaciFirma);
            presjekcr.Subreports["Porezi.rpt"].SetDataSource(dsPlacanjePDV);
            // Nothing in this method adds rows to dsPlacanjePDV_RC. The check below therefore
            // finds it empty and suppresses the RoomCharge section.
            presjekcr.Subreports["PoreziRC.rpt"].SetDataSource(dsPlacanjePDV_RC);
            presjekcr.Subreports["Placanja.rpt"].SetDataSource(dsVrstePlacanja);
            presjekcr.Subreports["RacuniPresjek.rpt"].SetDataSource(dsRacuni);
            presjekcr.Subreports["GotovinaKalkulacija.rpt"].SetDataSource(dsKalkulacija);


            if (!dsPlacanjePDV_RC.Porezi.Any())
            {
                presjekcr.RoomCharge.SectionFormat.EnableSuppress = true;
            }

            // For the EmarksPay app, the end-of-day report also calls NotFiscalizedOperaChecks for
            // the chosen day before the report is shown.
            if (App.appType == App.AppType.EmarksPay && type == "Kraj dana")
            {
                NotFiscalizedOperaChecks(dtpDatumKrajDana.Value.Date);
            }

            // Assigning the report to the viewer displays it, with all datasets already bound
            // above.
            crystalReportViewer1.ReportSource = presjekcr;
            #endregion
        }
    }
}
