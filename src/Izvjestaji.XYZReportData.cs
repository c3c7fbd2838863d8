/*
 * Builds the data behind one Crystal Reports fiscal summary and shows it in the form's viewer: a
 * current-day snapshot, a date-range report or an end-of-day report. The method first settles
 * which device (ENU) and which company and premises details apply. It then reads fiscal requests
 * from FiscalContext for the chosen window, refreshing them through Micros.UpdateColumns when some
 * lack INVTYPE or SUBSEQUENT. ReportData turns the request list into tax, payment and invoice
 * totals, which are copied into typed data sets for the main report and its six subreports. The
 * form members enuCode, admin, adminOrg and adminEnu, the date pickers and the two Micros check
 * boxes must be set before the call, and enuCode is rewritten along the way.
 */
using CrystalDecisions.CrystalReports.Engine;
using eFiscal.Shared;
using eFiscal.Shared.Models;
using ESC_POS_USB_NET.Printer;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Data.SqlClient;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using eFiscalTray.Reports;
using eFiscal.Shared.FiscalService;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
       
        /// <summary>
        /// Builds the data sets for one report: type is matched exactly against "Presjek stanja",
        /// "Periodični izvještaj" or "Kraj dana", and any other value leaves requests empty. Company
        /// header, tax rows, payment rows, invoice counts and cash position are filled in that
        /// order and bound to the report viewer at the end.
        /// </summary>
        private void IzvjestajXYZReportData(string type)
        {
            // Every query below goes through this context until it is replaced for the re-read
            // after Micros.UpdateColumns; the cash-deposit lookup at the end uses whichever
            // context is current then.
            FiscalContext fisContext = new FiscalContext(true);

            var inVat = App.inVAT;

            // Outside the admin branch these App values stay as the report header; the admin
            // branch replaces them with per-ENU settings, and enuId serves only those settings
            // lookups.
            int enuId = App.id;
            var company = App.company;
            var town = App.town;
            var address = App.companyAddress;
            var companyAddress = town + ", " + address;
            var tin = App.PIB;
            var buc = App.BUC;
            var objectName = App.objectName;
            var objectAddress = App.objectTown + ", " + App.objectAddress;
            // Both lists are loaded whole, so the ENU and settings lookups below run in memory
            // rather than as database queries.
            var enuList = fisContext.fiscENU.ToList();
            var settings = fisContext.fiscSettings.ToList();
            // Defaults for the report window. Each of the three recognised types overwrites them,
            // and they also bound the cash-deposit lookup at the end.
            var dateFrom = DateTime.Now.Date;
            var dateTo = DateTime.Now.Date;

            // "*" becomes the sentinel "Svi ENU", which the non-FCDC request filters below read as
            // every device.
            if (enuCode == "*")
            {
                enuCode = "Svi ENU";
            }
            App.Log("start", "repots");

            // With no ENU chosen there is nothing to look up; the message below says so.
            if (admin && !string.IsNullOrEmpty(enuCode))
            {
                App.Log("start", "repots");

                if (adminOrg)
                {
                    App.Log("start1", "repots");

                    if (enuCode != "Svi ENU")
                    {
                        App.Log(enuCode, "repots");

                        // The chosen code may name a unit or a device. If a fiscMisc ORGJED row
                        // has it as PLACEHOLDER2, that row's PLACEHOLDER1 is used; otherwise the
                        // code is used as is. enuId is then the first ENU whose ORG equals the
                        // result.
                        enuCode = enuCode.Trim();
                        var orgjedCode = "";
                        var fiscMisc = fisContext.fiscMisc.ToList();

                        if (fisContext.fiscMisc.Any(a => a.TYPE == "ORGJED" && a.PLACEHOLDER2 == enuCode.Trim()))
                        {
                            orgjedCode = fisContext.fiscMisc.Where(a => a.TYPE == "ORGJED" && a.PLACEHOLDER2 == enuCode.Trim()).FirstOrDefault().PLACEHOLDER1;
                        }
                        else
                        {
                            orgjedCode = enuCode;
                        }
                        orgjedCode = orgjedCode.Trim();
                        enuId = enuList.Where(a => a.ORG == orgjedCode).FirstOrDefault().ID;
                    }
                    else
                    {
                        App.Log("start12", "repots");
                        // For all devices, the header settings come from the first ENU that has a
                        // non-empty DESCR.
                        enuId = enuList.Where(a => a.DESCR != null && a.DESCR != "").FirstOrDefault().ID;
                    }


                    // When enuCode matches neither an ENU CODE nor an ENU ORG, it is replaced by
                    // its ORGJED PLACEHOLDER1, so the adminOrg filters later compare ORGJEDCODE
                    // with a unit code. For example, a code found only as PLACEHOLDER2 of an
                    // ORGJED row becomes that row's PLACEHOLDER1.
                    if (!fisContext.fiscENU.Any(a => a.CODE == enuCode) && enuCode != "Svi ENU")
                    {
                        if (!fisContext.fiscENU.Any(a => a.ORG == enuCode))
                        {
                            enuCode = fisContext.fiscMisc.Where(a => a.TYPE == "ORGJED" && a.PLACEHOLDER2 == enuCode.Trim()).FirstOrDefault().PLACEHOLDER1;
                        }
                    }

                }
                else
                {
                    App.Log("start2", "repots");
                    // Admins outside org mode pick the ENU by its exact CODE.
                    enuId = enuList.Where(a => a.CODE == enuCode).FirstOrDefault().ID;
                }

                App.Log("start", "repots");
                try
                {
                    // Each header value is the VALUE of the first settings row with that KEY, TYPE
                    // and ENU, and a null VALUE becomes "". With no matching row, FirstOrDefault
                    // gives null, the member access throws, and the catch below repeats every
                    // lookup for the first ENU in the list.
                    company = settings
                 .Where(a => a.KEY == "Company" && a.TYPE == "ENU" && a.ENU == enuId)
                 .FirstOrDefault().VALUE == null ? "" : settings
                 .Where(a => a.KEY == "Company" && a.TYPE == "ENU" && a.ENU == enuId)
                 .FirstOrDefault()
                 .VALUE;

                    var townE = settings
                               .Where(a => a.KEY == "Town" && a.TYPE == "ENU" && a.ENU == enuId)
                               .FirstOrDefault().VALUE == null ? "" : settings
                               .Where(a => a.KEY == "Town" && a.TYPE == "ENU" && a.ENU == enuId)
                               .FirstOrDefault()
                               .VALUE;

                    address = settings
                             .Where(a => a.KEY == "Address" && a.TYPE == "ENU" && a.ENU == enuId)
                             .FirstOrDefault().VALUE == null ? "" : settings
                             .Where(a => a.KEY == "Address" && a.TYPE == "ENU" && a.ENU == enuId)
                             .FirstOrDefault()
                             .VALUE;

                    // Town and address are joined with a comma and a space; for example, Town "A"
                    // and Address "B 1" give "A, B 1", and a missing town gives ", B 1".
                    companyAddress = townE + ", " + address;

                    tin = settings
                         .Where(a => a.KEY == "IssuerTIN" && a.TYPE == "ENU" && a.ENU == enuId)
                         .FirstOrDefault().VALUE == null ? "" : settings
                         .Where(a => a.KEY == "IssuerTIN" && a.TYPE == "ENU" && a.ENU == enuId)
                         .FirstOrDefault()
                         .VALUE;

                    buc = settings
                         .Where(a => a.KEY == "BusinessUnitCode" && a.TYPE == "ENU" && a.ENU == enuId)
                         .FirstOrDefault().VALUE == null ? "" : settings
                         .Where(a => a.KEY == "BusinessUnitCode" && a.TYPE == "ENU" && a.ENU == enuId)
                         .FirstOrDefault()
                         .VALUE;

                    // Premises name, town and address come from TYPE "Objekat" rows instead of
                    // "ENU" rows, keyed by the same enuId.
                    objectName = settings
                                .Where(a => a.KEY == "NameO" && a.TYPE == "Objekat" && a.ENU == enuId)
                                .FirstOrDefault().VALUE == null ? "" : settings
                                .Where(a => a.KEY == "NameO" && a.TYPE == "Objekat" && a.ENU == enuId)
                                .FirstOrDefault()
                                .VALUE;

                   var townO = settings
                                .Where(a => a.KEY == "TownO" && a.TYPE == "Objekat" && a.ENU == enuId)
                                .FirstOrDefault().VALUE == null ? "" : settings
                                .Where(a => a.KEY == "TownO" && a.TYPE == "Objekat" && a.ENU == enuId)
                                .FirstOrDefault()
                                .VALUE;

                    var addressO = settings
                             .Where(a => a.KEY == "AddressO" && a.TYPE == "Objekat" && a.ENU == enuId)
                             .FirstOrDefault().VALUE == null ? "" : settings
                             .Where(a => a.KEY == "AddressO" && a.TYPE == "Objekat" && a.ENU == enuId)
                             .FirstOrDefault()
                             .VALUE; ;
                    objectAddress = townO + ", " + addressO;
                }
                catch (Exception ex)
                {
                    // Fallback: the same keys are read for the first ENU row in the table,
                    // whatever device was chosen, while the "ENU kod:" header line still shows
                    // enuCode.
                    var enuIdA = enuList.FirstOrDefault().ID;
                    company = settings
                 .Where(a => a.KEY == "Company" && a.TYPE == "ENU" && a.ENU == enuIdA)
                 .FirstOrDefault().VALUE == null ? "" : settings
                 .Where(a => a.KEY == "Company" && a.TYPE == "ENU" && a.ENU == enuIdA)
                 .FirstOrDefault()
                 .VALUE;

                    var townE = settings
                               .Where(a => a.KEY == "Town" && a.TYPE == "ENU" && a.ENU == enuIdA)
                               .FirstOrDefault().VALUE == null ? "" : settings
                               .Where(a => a.KEY == "Town" && a.TYPE == "ENU" && a.ENU == enuIdA)
                               .FirstOrDefault()
                               .VALUE;

                    address = settings
                             .Where(a => a.KEY == "Address" && a.TYPE == "ENU" && a.ENU == enuIdA)
                             .FirstOrDefault().VALUE == null ? "" : settings
                             .Where(a => a.KEY == "Address" && a.TYPE == "ENU" && a.ENU == enuIdA)
                             .FirstOrDefault()
                             .VALUE;

                    companyAddress = townE + ", " + address;

                    tin = settings
                         .Where(a => a.KEY == "IssuerTIN" && a.TYPE == "ENU" && a.ENU == enuIdA)
                         .FirstOrDefault().VALUE == null ? "" : settings
                         .Where(a => a.KEY == "IssuerTIN" && a.TYPE == "ENU" && a.ENU == enuIdA)
                         .FirstOrDefault()
                         .VALUE;

                    buc = settings
                         .Where(a => a.KEY == "BusinessUnitCode" && a.TYPE == "ENU" && a.ENU == enuIdA)
                         .FirstOrDefault().VALUE == null ? "" : settings
                         .Where(a => a.KEY == "BusinessUnitCode" && a.TYPE == "ENU" && a.ENU == enuIdA)
                         .FirstOrDefault()
                         .VALUE;

                    objectName = settings
                                .Where(a => a.KEY == "NameO" && a.TYPE == "Objekat" && a.ENU == enuIdA)
                                .FirstOrDefault().VALUE == null ? "" : settings
                                .Where(a => a.KEY == "NameO" && a.TYPE == "Objekat" && a.ENU == enuIdA)
                                .FirstOrDefault()
                                .VALUE;

                    var townO = settings
                                .Where(a => a.KEY == "TownO" && a.TYPE == "Objekat" && a.ENU == enuIdA)
                                .FirstOrDefault().VALUE == null ? "" : settings
                                .Where(a => a.KEY == "TownO" && a.TYPE == "Objekat" && a.ENU == enuIdA)
                                .FirstOrDefault()
                                .VALUE;

                    var addressO = settings
                             .Where(a => a.KEY == "AddressO" && a.TYPE == "Objekat" && a.ENU == enuIdA)
                             .FirstOrDefault().VALUE == null ? "" : settings
                             .Where(a => a.KEY == "AddressO" && a.TYPE == "Objekat" && a.ENU == enuIdA)
                             .FirstOrDefault()
                             .VALUE; ;
                    objectAddress = townO + ", " + addressO;
                }
            }

            // Each entry becomes one PodaciFirma row, with the label in Opis and the value in
            // Vrijednost, for the FirmaPodaci subreport. Dictionary.Add throws on a repeated key,
            // so the labels must stay distinct.
            var reportFisParams = new Dictionary<string, string>();
            App.Log("start", "repots");

            reportFisParams.Add("Naziv poreskog obveznika:", company);
            reportFisParams.Add("Sjedište poreskog obveznika:", companyAddress);
            reportFisParams.Add("PIB:", tin);
            reportFisParams.Add("Naziv objekta:", objectName);
            reportFisParams.Add("Adresa objekta:", objectAddress);
            reportFisParams.Add("ENU kod:", enuCode);
            reportFisParams.Add("Poslovna jedinica:", buc);

            var dsFir = new PodaciFirma();
            foreach (var parameter in reportFisParams)
            {
                var newPodaciFirmaRow = dsFir._PodaciFirma.Rows.Add();
                newPodaciFirmaRow.SetField(dsFir._PodaciFirma.OpisColumn, parameter.Key);
                newPodaciFirmaRow.SetField(dsFir._PodaciFirma.VrijednostColumn, parameter.Value);
            }

            var defOper = App.defaultOperator;
            // StanjaPresjek holds a single row: type, build date and build time are set here, and
            // the type branches below add the window labels, invoice-number range or day count.
            var ds = new StanjaPresjek();
            var newRow = ds._StanjaPresjek.Rows.Add();
            newRow.SetField(ds._StanjaPresjek.TipColumn, type);
            // Datum and Vrijeme record when the report was built, not the period it covers.
            newRow.SetField(ds._StanjaPresjek.DatumColumn, DateTime.Now.ToString("dd.MM.yyyy"));
            newRow.SetField(ds._StanjaPresjek.VrijemeColumn, DateTime.Now.ToString("HH:mm:ss"));
            newRow.SetField(ds._StanjaPresjek.OperatorColumn, defOper);

            var requests = new List<FiscalRequest>();
            // App.errors holds ORG values whose requests most queries below leave out.
            var errors = App.errors;
            // Admins on the two FCDC app types get a message and no report; only non-admins go on
            // to the FCDC queries.
            if (App.appType == App.AppType.mOPERA_FCDC || App.appType == App.AppType.mOPERA_FCDC_TOPOL)
            {
                if (admin)
                {
                    MessageBox.Show("Izvjestaje nije moguce generisati, molimo kontaktirajte administratora.");
                    return;
                }
            }

            if (enuCode == null || enuCode == "")
            {
                MessageBox.Show("Molimo odaberite ENU");
            }
            App.Log("start", "repots");

            // The FCDC queries match ENUCODE exactly and require a FIC, with no role or "Svi ENU"
            // handling. They compare whole calendar days through DbFunctions.TruncateTime on the
            // database side.
            if (App.appType == App.AppType.mOPERA_FCDC || App.appType == App.AppType.mOPERA_FCDC_TOPOL)
            {
                if (type == "Presjek stanja")
                {
                    dateFrom = DateTime.Now.Date;
                    // dateTo is 23:59:59 of today. The query below does not use it, but ReportData
                    // and the cash-deposit lookup do.
                    dateTo = DateTime.Now.Date.AddDays(1).AddSeconds(-1);

                    // Truncating both sides compares dates only, so a request from any time today
                    // matches.
                    requests = fisContext.fiscRequests
                        .Where(x => x.FIC != null
                        && (x.ORG == null || !errors.Contains(x.ORG))
                        && x.IKOF != null
                        && x.ENUCODE == enuCode &&
                        DbFunctions.TruncateTime(x.DATUM_RACUNA) == DbFunctions.TruncateTime(DateTime.Now)
                        )
                        .ToList();

                    // Od shows midnight and Do shows the time of building; DatumOsmatranja is
                    // today's date.
                    newRow.SetField(ds._StanjaPresjek.OdColumn, "00:00:00");
                    newRow.SetField(ds._StanjaPresjek.DoColumn, DateTime.Now.ToString("HH:mm:ss"));
                    newRow.SetField(ds._StanjaPresjek.DatumOsmatranjaColumn, DateTime.Now.ToString("dd.MM.yyyy"));

                }
                else if (type == "Periodični izvještaj")
                {
                    // The pickers give a range of whole days, compared on truncated dates with
                    // both ends inclusive.
                    dateFrom = dtpPocetniDatum.Value.Date;
                    dateTo = dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1);
                    requests = fisContext.fiscRequests
                        .Where(x => x.FIC != null
                        && (x.ORG == null || !errors.Contains(x.ORG))
                         && x.IKOF != null
                        && x.ENUCODE == enuCode &&
                        DbFunctions.TruncateTime(x.DATUM_RACUNA) >= dtpPocetniDatum.Value.Date &&
                        DbFunctions.TruncateTime(x.DATUM_RACUNA) <= dtpKrajnjiDatum.Value.Date
                        )
                        .ToList();

                    // Od and Do show the picked dates; RacunOd and RacunDo take the lowest and
                    // highest INVNO among the loaded requests.
                    newRow.SetField(ds._StanjaPresjek.OdColumn, dtpPocetniDatum.Value.ToString("dd.MM.yyyy"));
                    newRow.SetField(ds._StanjaPresjek.DoColumn, dtpKrajnjiDatum.Value.ToString("dd.MM.yyyy."));
                    // INVNO is nullable: a period with no invoices gets no invoice numbers.
                    newRow.SetField(ds._StanjaPresjek.RacunOdColumn, requests.Min(x => x.INVNO).ToString());
                    newRow.SetField(ds._StanjaPresjek.RacunDoColumn, requests.Max(x => x.INVNO).ToString());

                }
                else if (type == "Kraj dana")
                {

                    dateFrom = dtpDatumKrajDana.Value.Date;
                    dateTo = dtpDatumKrajDana.Value.Date.AddDays(1).AddSeconds(-1);

                    // Unlike the other two FCDC queries, this one has no App.errors check on ORG.
                    // The descending DATUM order carries over into requests.
                    requests = fisContext.fiscRequests.OrderByDescending(x => x.DATUM)
                        .Where(x => x.FIC != null && x.IKOF != null &&
                        x.ENUCODE == enuCode &&
                        DbFunctions.TruncateTime(x.DATUM_RACUNA) == dtpDatumKrajDana.Value.Date
                        ).ToList();

                    // BrojDana counts the distinct calendar days, by DATUM, before the chosen date
                    // on which this ENU has requests with an IKOF, then adds one for the chosen
                    // day. For example, requests on three earlier days give 3 + 1 = 4.
                    var count = fisContext.fiscRequests
                        .Where(x => x.ENUCODE == enuCode && x.IKOF != null &&
                               DbFunctions.TruncateTime(x.DATUM) < dtpDatumKrajDana.Value.Date)
                        .Select(x => DbFunctions.TruncateTime(x.DATUM))
                        .Distinct()
                        .Count();

                    newRow.SetField(ds._StanjaPresjek.BrojDanaColumn, count + 1);

                    newRow.SetField(ds._StanjaPresjek.DatumOsmatranjaColumn, dtpDatumKrajDana.Value.ToString("dd.MM.yyyy."));
                }
            }
            else
            {
                if (type == "Presjek stanja")
                {
                    // With Micros times on, the business day is shifted four hours and runs from
                    // 04:00:00 to 03:59:59 the next morning; otherwise it runs from 00:00:00 to
                    // 23:59:59.
                    if (cbxMicrosTimes.Checked)
                    {
                        dateFrom = DateTime.Now.Date.AddHours(4);
                        dateTo = DateTime.Now.Date.AddDays(1).AddSeconds(-1).AddHours(4);
                    }
                    else
                    {
                        dateFrom = DateTime.Now.Date;
                        dateTo = DateTime.Now.Date.AddDays(1).AddSeconds(-1);
                    }

                    // Kept requests have an IKOF, SUBSEQUENT false or null, no "+" in ENUCODE and
                    // an ORG not in App.errors. The device test depends on role: "Svi ENU" takes
                    // all, adminEnu compares ENUCODE, adminOrg compares ORGJEDCODE, and non-admins
                    // compare ENUCODE. The window excludes dateFrom and includes dateTo.
                    requests = fisContext.fiscRequests.Where(x => (x.ORG == null || !errors.Contains(x.ORG))
                        && (x.SUBSEQUENT == false || x.SUBSEQUENT == null)
                        && x.IKOF != null
                    && !x.ENUCODE.Contains("+") && (enuCode == "Svi ENU" || ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode && !x.ENUCODE.Contains("+")) || (!admin && x.ENUCODE == enuCode))) && x.DATUM_RACUNA > dateFrom && x.DATUM_RACUNA <= dateTo).ToList();

                    newRow.SetField(ds._StanjaPresjek.OdColumn, "00:00:00");
                    newRow.SetField(ds._StanjaPresjek.DoColumn, DateTime.Now.ToString("HH:mm:ss"));
                    newRow.SetField(ds._StanjaPresjek.DatumOsmatranjaColumn, DateTime.Now.ToString("dd.MM.yyyy."));
                }
                else if (type == "Periodični izvještaj")
                {
                    if (cbxMicrosTimes.Checked)
                    {
                        // With Micros times, the start day begins at 04:00 and the end day runs on
                        // to 03:59:59 after it. For example, picking the same day in both pickers
                        // gives one 24-hour window starting at 04:00.
                        dateFrom = dtpPocetniDatum.Value.Date.AddHours(4);
                        dateTo = dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).AddHours(4);
                    }
                    else
                    {
                        dateFrom = dtpPocetniDatum.Value.Date;
                        dateTo = dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1);
                    }
                    // When cbxMicrosSales is checked, only requests with IND "M" pass; unchecked,
                    // that clause is true for every row. The snapshot branch above does not apply
                    // this box.
                    requests = fisContext.fiscRequests.Where(x => (x.ORG == null || !errors.Contains(x.ORG))
                       && (x.SUBSEQUENT == false || x.SUBSEQUENT == null)
                         && x.IKOF != null
                          && ((cbxMicrosSales.Checked && x.IND == "M") || (!cbxMicrosSales.Checked && true))
                       && !x.ENUCODE.Contains("+") && (enuCode == "Svi ENU" || ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode && !x.ENUCODE.Contains("+")) || (!admin && x.ENUCODE == enuCode))) && x.DATUM_RACUNA > dateFrom && x.DATUM_RACUNA <= dateTo).ToList();

                    newRow.SetField(ds._StanjaPresjek.OdColumn, dtpPocetniDatum.Value.ToString("dd.MM.yyyy"));
                    newRow.SetField(ds._StanjaPresjek.DoColumn, dtpKrajnjiDatum.Value.ToString("dd.MM.yyyy."));
                    // INVNO is nullable: a period with no invoices gets no invoice numbers.
                    newRow.SetField(ds._StanjaPresjek.RacunOdColumn, requests.Min(x => x.INVNO).ToString());
                    newRow.SetField(ds._StanjaPresjek.RacunDoColumn, requests.Max(x => x.INVNO).ToString());
                }
                else if (type == "Kraj dana")
                {
                    if (cbxMicrosTimes.Checked)
                    {
                        dateFrom = dtpDatumKrajDana.Value.Date.AddHours(4);
                        dateTo = dtpDatumKrajDana.Value.Date.AddDays(1).AddSeconds(-1).AddHours(4);
                    }
                    else
                    {
                        dateFrom = dtpDatumKrajDana.Value.Date;
                        dateTo = dtpDatumKrajDana.Value.Date.AddDays(1).AddSeconds(-1);
                    }


                    requests = fisContext.fiscRequests.Where(x => (x.ORG == null || !errors.Contains(x.ORG))
                    && (x.SUBSEQUENT == false || x.SUBSEQUENT == null)
                    && x.IKOF != null
                    && ((cbxMicrosSales.Checked && x.IND == "M") || (!cbxMicrosSales.Checked && true))
                    && !x.ENUCODE.Contains("+") && (enuCode == "Svi ENU" || ((adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode && !x.ENUCODE.Contains("+")) || (!admin && x.ENUCODE == enuCode))) && x.DATUM_RACUNA > dateFrom
                    && x.DATUM_RACUNA <= dateTo).ToList();

                    // Same day count as in the FCDC branch, matched on ENUCODE alone and on
                    // calendar dates of DATUM, whatever the Micros-times setting.
                    var count = fisContext.fiscRequests
                   .Where(x => x.ENUCODE == enuCode && x.IKOF != null &&
                          DbFunctions.TruncateTime(x.DATUM) < dtpDatumKrajDana.Value.Date)
                   .Select(x => DbFunctions.TruncateTime(x.DATUM))
                   .Distinct()
                   .Count();

                    newRow.SetField(ds._StanjaPresjek.BrojDanaColumn, count + 1);

                    newRow.SetField(ds._StanjaPresjek.DatumOsmatranjaColumn, dtpDatumKrajDana.Value.ToString("dd.MM.yyyy."));
                }
            }
            App.Log("start", "repots");

            // Requests with INVTYPE or SUBSEQUENT unset go to Micros.UpdateColumns. The list is
            // then read again for the same type and window, so the totals below use the updated
            // rows.
            if (requests.Any(a => a.INVTYPE == null || !a.SUBSEQUENT.HasValue))
            {
                Micros.UpdateColumns(requests.Where(a => a.INVTYPE == null || !a.SUBSEQUENT.HasValue));

                // The re-read and every later query, including the cash-deposit lookup, use this
                // new context instead of the first one.
                fisContext = new FiscalContext(false);
                if (type == "Presjek stanja")
                {
                    // The re-read needs SUBSEQUENT to be false, since null should now be filled,
                    // and takes the devices and the times (dateFrom, dateTo) of the first read.
                    requests = fisContext.fiscRequests
                        .Where(x => (x.ORG == null || !errors.Contains(x.ORG)) && x.SUBSEQUENT == false && x.IKOF != null
                        && (enuCode == "Svi ENU" && !x.ENUCODE.Contains("+") || adminEnu && x.ENUCODE == enuCode || (adminOrg && x.ORGJEDCODE == enuCode && !x.ENUCODE.Contains("+")) || (!admin && x.ENUCODE == enuCode)) &&
                        x.DATUM_RACUNA > dateFrom && x.DATUM_RACUNA <= dateTo
                        )
                        .ToList();

                    newRow.SetField(ds._StanjaPresjek.OdColumn, "00:00:00");
                    newRow.SetField(ds._StanjaPresjek.DoColumn, DateTime.Now.ToString("HH:mm:ss"));
                    newRow.SetField(ds._StanjaPresjek.DatumOsmatranjaColumn, DateTime.Now.ToString("dd.MM.yyyy"));
                }
                else if (type == "Periodični izvještaj")
                {
                    requests = fisContext.fiscRequests
                        .Where(x => (x.ORG == null || !errors.Contains(x.ORG)) && x.SUBSEQUENT == false && x.IKOF != null
                         && ((cbxMicrosSales.Checked && x.IND == "M") || (!cbxMicrosSales.Checked && true))
                        && (enuCode == "Svi ENU" && !x.ENUCODE.Contains("+") || adminEnu && x.ENUCODE == enuCode || (adminOrg && x.ORGJEDCODE == enuCode && !x.ENUCODE.Contains("+")) || (!admin && x.ENUCODE == enuCode))
                         &&
                        x.DATUM_RACUNA > dateFrom && x.DATUM_RACUNA <= dateTo
                        )
                        .ToList();

                    // The window labels and invoice-number range are rebuilt from the re-read
                    // list, so they replace the values set in the first pass.
                    newRow.SetField(ds._StanjaPresjek.OdColumn, dtpPocetniDatum.Value.ToString("dd.MM.yyyy"));
                    newRow.SetField(ds._StanjaPresjek.DoColumn, dtpKrajnjiDatum.Value.ToString("dd.MM.yyyy"));
                    newRow.SetField(ds._StanjaPresjek.RacunOdColumn, requests.Min(x => x.INVNO).ToString());
                    newRow.SetField(ds._StanjaPresjek.RacunDoColumn, requests.Max(x => x.INVNO).ToString());
                }
                else if (type == "Kraj dana")
                {

                    requests = fisContext.fiscRequests
                        .Where(x => (x.ORG == null || !errors.Contains(x.ORG)) && x.SUBSEQUENT == false && x.IKOF != null
                         && ((cbxMicrosSales.Checked && x.IND == "M") || (!cbxMicrosSales.Checked && true))
                        && (enuCode == "Svi ENU" && !x.ENUCODE.Contains("+") || adminEnu && x.ENUCODE == enuCode || (adminOrg && x.ORGJEDCODE == enuCode && !x.ENUCODE.Contains("+")) || (!admin && x.ENUCODE == enuCode))

                         && x.DATUM_RACUNA > dateFrom && x.DATUM_RACUNA <= dateTo
                        )
                        .ToList();

                    // Same count of earlier request days plus one as in the first pass, now read
                    // through the new context.
                    var count = fisContext.fiscRequests
                        .Where(x => x.ENUCODE == enuCode && x.IKOF != null &&
                               DbFunctions.TruncateTime(x.DATUM) < dtpDatumKrajDana.Value.Date)
                        .Select(x => DbFunctions.TruncateTime(x.DATUM))
                        .Distinct()
                        .Count();

                    newRow.SetField(ds._StanjaPresjek.BrojDanaColumn, count + 1);

                    newRow.SetField(ds._StanjaPresjek.DatumOsmatranjaColumn, dtpDatumKrajDana.Value.ToString("dd.MM.yyyy"));

                }
            }

            // SetReportData receives the window, the device code and the request list. The fields
            // read below all come from it: exempt turnover, base and tax per rate, payment totals,
            // and corrective, offline and order counts.
            var reportData = new ReportData();
            reportData.SetReportData(dateFrom, dateTo, enuCode, requests);

            var taxExempt = reportData.taxExempt;

            App.Log("start", "repots");

            List<PayMethodType> payments = new List<PayMethodType>();

            var poreziPl = new PlacanjePDV();
            var poreziRC = new PlacanjePDV();
            var tipoviPlacanja = new VrstePlacanja();

            // A nonzero exempt turnover gets the first Porezi row, with that turnover as base,
            // total base and net, and zero tax.
            if (taxExempt != 0)
            {
                var exemptRow = poreziPl.Porezi.Rows.Add();
                exemptRow.SetField(poreziPl.Porezi.IznosColumn, 0);
                exemptRow.SetField(poreziPl.Porezi.StopaColumn, "Oslobodjeni promet");
                exemptRow.SetField(poreziPl.Porezi.UkupnoColumn, 0);
                exemptRow.SetField(poreziPl.Porezi.OsnovicaColumn, taxExempt);
                exemptRow.SetField(poreziPl.Porezi.OsnovicaUkupnoColumn, taxExempt);
                exemptRow.SetField(poreziPl.Porezi.NetoColumn, taxExempt);
            }
            // SUMMARY requests are left out of the amount and tax totals but stay in requests for the
            // per-rate checks and the cash sums.
            var reports = requests.Where(a => a.INVTYPE != "SUMMARY").ToList();

            // A rate block runs when at least one request, SUMMARY ones included, has a nonzero
            // amount in that tax column, and an empty list skips every block. It adds a row only
            // when ReportData gives a nonzero base and tax. Rows come out in this order: exempt,
            // 21% (TAX_A), 15% (TAX_D), 7% (TAX_B), 0% (TAX_C).
            if (!requests.All(a => a.TAX_A == 0))
            {
                var osnovica = reportData.taxABase;
                // OsnovicaUkupno and Ukupno are totals over all non-SUMMARY requests and all four
                // tax columns, not per rate, so every rate row carries the same two figures. Neto
                // is their difference: amounts summing to 121 with taxes summing to 21 give 100.
                // DefaultIfEmpty(0) yields 0 when only SUMMARY requests exist.
                var osnovicaUkupno = reports.Select(a => a.AMOUNT).DefaultIfEmpty(0).Sum();

                var iznos = reportData.taxA;
                var ukupno = reports.Select(a => a.TAX_A + a.TAX_B + a.TAX_C + a.TAX_D).DefaultIfEmpty(0).Sum();

                if (osnovica != 0 && iznos != 0)
                {
                    var newPRow = poreziPl.Porezi.Rows.Add();
                    newPRow.SetField(poreziPl.Porezi.StopaColumn, "21%");
                    newPRow.SetField(poreziPl.Porezi.OsnovicaColumn, osnovica);
                    newPRow.SetField(poreziPl.Porezi.IznosColumn, iznos);

                    newPRow.SetField(poreziPl.Porezi.UkupnoColumn, ukupno);
                    newPRow.SetField(poreziPl.Porezi.OsnovicaUkupnoColumn, osnovicaUkupno);
                    newPRow.SetField(poreziPl.Porezi.NetoColumn, osnovicaUkupno - ukupno);
                }
            }
            if (!requests.All(a => a.TAX_D == 0))
            {
                var osnovica = reportData.taxDBase;
                var osnovicaUkupno = reports.Select(a => a.AMOUNT).DefaultIfEmpty(0).Sum();

                var iznos = reportData.taxD;
                var ukupno = reports.Select(a => a.TAX_A + a.TAX_B + a.TAX_C + a.TAX_D).DefaultIfEmpty(0).Sum();

                //UPP15
                if (osnovica != 0 && iznos != 0)
                {
                    var newPRow = poreziPl.Porezi.Rows.Add();
                    newPRow.SetField(poreziPl.Porezi.IznosColumn, iznos);
                    newPRow.SetField(poreziPl.Porezi.StopaColumn, "15%");
                    newPRow.SetField(poreziPl.Porezi.UkupnoColumn, ukupno);
                    newPRow.SetField(poreziPl.Porezi.OsnovicaColumn, osnovica);
                    newPRow.SetField(poreziPl.Porezi.OsnovicaUkupnoColumn, osnovicaUkupno);
                    newPRow.SetField(poreziPl.Porezi.NetoColumn, osnovicaUkupno - ukupno);
                }
            }
            if (!requests.All(a => a.TAX_B == 0))
            {
                var osnovica = reportData.taxBBase;
                var osnovicaUkupno = reports.Select(a => a.AMOUNT).DefaultIfEmpty(0).Sum();

                var iznos = reportData.taxB;
                var ukupno = reports.Select(a => a.TAX_A + a.TAX_B + a.TAX_C + a.TAX_D).DefaultIfEmpty(0).Sum();

                //UPP7
                if (osnovica != 0 && iznos != 0)
                {
                    var newPRow = poreziPl.Porezi.Rows.Add();
                    newPRow.SetField(poreziPl.Porezi.IznosColumn, iznos);
                    newPRow.SetField(poreziPl.Porezi.StopaColumn, "7%");
                    newPRow.SetField(poreziPl.Porezi.UkupnoColumn, ukupno);
                    newPRow.SetField(poreziPl.Porezi.OsnovicaColumn, osnovica);
                    newPRow.SetField(poreziPl.Porezi.OsnovicaUkupnoColumn, osnovicaUkupno);
                    newPRow.SetField(poreziPl.Porezi.NetoColumn, osnovicaUkupno - ukupno);
                }
            }
            // The 0% block is gated on TAX_C_BASE rather than TAX_C, and its row needs only a
            // nonzero base.
            if (!requests.All(a => a.TAX_C_BASE == 0))
            {
                var osnovica = reportData.taxCBase;
                var osnovicaUkupno = reports.Select(a => a.AMOUNT).DefaultIfEmpty(0).Sum();

                var iznos = reportData.taxC;
                var ukupno = reports.Select(a => a.TAX_A + a.TAX_B + a.TAX_C + a.TAX_D).DefaultIfEmpty(0).Sum();
                //0%
                if (osnovica != 0)
                {
                    var newPRow = poreziPl.Porezi.Rows.Add();
                    newPRow.SetField(poreziPl.Porezi.IznosColumn, iznos);
                    newPRow.SetField(poreziPl.Porezi.StopaColumn, "0%");
                    newPRow.SetField(poreziPl.Porezi.UkupnoColumn, ukupno);
                    newPRow.SetField(poreziPl.Porezi.OsnovicaColumn, osnovica);

                    newPRow.SetField(poreziPl.Porezi.OsnovicaUkupnoColumn, osnovicaUkupno);
                    newPRow.SetField(poreziPl.Porezi.NetoColumn, osnovicaUkupno - ukupno);
                }

            }

            var rooter = new List<PayMethodType>();
            App.Log("start", "repots");

            // nonCashTotal gathers the account, advance, room-charge order and other amounts;
            // banknote, card and open-table amounts stay out. For example, account 50, advance 20
            // and room charge 30 give 100.
            var nonCashTotal = decimal.Zero;
            #region Get Payment data
            // Each nonzero payment total from ReportData becomes one PayMethodType, in this order:
            // banknote, card, account, advance, room charge, open table, other.
            if (reportData.paymentCA != 0)
            {
                var payMethodTypeCA = new PayMethodType();
                payMethodTypeCA.Type = PaymentMethodTypeSType.BANKNOTE;
                payMethodTypeCA.Amt = reportData.paymentCA;

                if (payMethodTypeCA.Amt != 0)
                    payments.Add(payMethodTypeCA);
            }
            if (reportData.paymentCC != 0)
            {
                var payMethodTypeCC = new PayMethodType();
                payMethodTypeCC.Type = PaymentMethodTypeSType.CARD;
                payMethodTypeCC.Amt = reportData.paymentCC;

                if (payMethodTypeCC.Amt != 0)
                    payments.Add(payMethodTypeCC);
            }
            if (reportData.paymentCL != 0)
            {
                var payMethodTypeCL = new PayMethodType();
                payMethodTypeCL.Type = PaymentMethodTypeSType.ACCOUNT;
                payMethodTypeCL.Amt = reportData.paymentCL;

                if (payMethodTypeCL.Amt != 0)
                    payments.Add(payMethodTypeCL);
                nonCashTotal += payMethodTypeCL.Amt;
            }
            if (reportData.paymentAD != 0)
            {
                var payMethodTypeAD = new PayMethodType();
                payMethodTypeAD.Type = PaymentMethodTypeSType.ADVANCE;
                payMethodTypeAD.Amt = reportData.paymentAD;

                if (payMethodTypeAD.Amt != 0)
                    payments.Add(payMethodTypeAD);
                nonCashTotal += payMethodTypeAD.Amt;
            }
            //POS:ORDER
            if (reportData.paymentRC != 0)
            {
                var payMethodTypeRC = new PayMethodType();
                payMethodTypeRC.Type = PaymentMethodTypeSType.ORDER;
                // Room-charge and open-table orders share type ORDER, so PayMethod carries the label
                // that tells them apart in the payments table.
                payMethodTypeRC.PayMethod = "ORDER (ROOM CHARGE)";
                payMethodTypeRC.Amt = reportData.paymentRC;

                if (payMethodTypeRC.Amt != 0)
                    payments.Add(payMethodTypeRC);
                nonCashTotal += payMethodTypeRC.Amt;
            }
            if (reportData.paymentOR != 0)
            {
                var payMethodTypeOR = new PayMethodType();
                payMethodTypeOR.Type = PaymentMethodTypeSType.ORDER;
                payMethodTypeOR.PayMethod = "ORDER (OPEN TABLE)";
                payMethodTypeOR.Amt = reportData.paymentOR;

                if (payMethodTypeOR.Amt != 0)
                    payments.Add(payMethodTypeOR);
            }

            //POS:OTHER
            if (reportData.paymentOT != 0)
            {
                var payMethodTypeOT = new PayMethodType();
                payMethodTypeOT.Type = PaymentMethodTypeSType.OTHER;
                payMethodTypeOT.Amt = reportData.paymentOT;

                if (payMethodTypeOT.Amt != 0)
                    payments.Add(payMethodTypeOT);
                nonCashTotal += payMethodTypeOT.Amt;
            }
            #endregion
            App.Log("start", "repots");

            // One TipoviPlacanja row per payment, labelled by type. Ukupno is the sum over all
            // payments, so every row shows the same grand total: cash 300 and card 200 give rows
            // of 300 and 200, each with Ukupno 500.
            foreach (var payment in payments)
            {
                var type1 = "";
                switch (payment.Type)
                {
                    case PaymentMethodTypeSType.BANKNOTE:
                        type1 = "GOTOVINA";
                        break;
                    case PaymentMethodTypeSType.ACCOUNT:
                        type1 = "VIRMAN";
                        break;
                    case PaymentMethodTypeSType.CARD:
                        type1 = "KARTICA";
                        break;
                    // Type ORDER takes its label from PayMethod, which is set above only for the two
                    // order kinds.
                    case PaymentMethodTypeSType.ORDER:
                        type1 = payment.PayMethod;
                        break;
                    case PaymentMethodTypeSType.ADVANCE:
                        type1 = "AVANS";
                        break;
                    case PaymentMethodTypeSType.OTHER:
                        type1 = "OTHER (NONCASH)";
                        break;
                }
                var newVrste = tipoviPlacanja.TipoviPlacanja.Rows.Add();
                newVrste.SetField(tipoviPlacanja.TipoviPlacanja.IznosColumn, payment.Amt);
                newVrste.SetField(tipoviPlacanja.TipoviPlacanja.VrstaColumn, type1);
                newVrste.SetField(tipoviPlacanja.TipoviPlacanja.UkupnoColumn, payments.Sum(x => x.Amt));
            }

            // Racuni always gets three rows, in this order: corrective, offline and "order"
            // invoices. Each row has count, turnover and tax from ReportData, and the rows are
            // added even when the counts are zero.
            var racuni = new Racuni();
            var correctiveRow = racuni._Racuni.Rows.Add();
            correctiveRow.SetField(racuni._Racuni.OpisColumn, "Računi sa korekcijom");
            correctiveRow.SetField(racuni._Racuni.UkupanBrojColumn, reportData.correctiveCount);
            correctiveRow.SetField(racuni._Racuni.UkupanPrometColumn, reportData.correctiveAmount);
            correctiveRow.SetField(racuni._Racuni.UkupanPorezColumn, reportData.correctiveTax);

            var offlineRow = racuni._Racuni.Rows.Add();
            offlineRow.SetField(racuni._Racuni.OpisColumn, "Računi u offline režimu rada");
            offlineRow.SetField(racuni._Racuni.UkupanBrojColumn, reportData.offlineCount);
            offlineRow.SetField(racuni._Racuni.UkupanPrometColumn, reportData.offlineAmount);
            offlineRow.SetField(racuni._Racuni.UkupanPorezColumn, reportData.offlineTax);

            var orderRow = racuni._Racuni.Rows.Add();
            orderRow.SetField(racuni._Racuni.OpisColumn, "Računi \"order\"");
            orderRow.SetField(racuni._Racuni.UkupanBrojColumn, reportData.orderCount);
            orderRow.SetField(racuni._Racuni.UkupanPrometColumn, reportData.orderAmount);
            orderRow.SetField(racuni._Racuni.UkupanPorezColumn, reportData.orderTax);

            var gotovina = new KalkulacijaGotovine();

            // Cash-register requests are matched on the chosen enuCode, so deposits and
            // withdrawals come from the device the report is for.
            var enu = enuCode;
            var reportsValues = requests.Select(a => a.PAYMENT_CASH + a.PAYMENT_CC).DefaultIfEmpty(0).Sum();
            // cashSum adds the CASH column over every request, SUMMARY ones included; with no
            // requests, DefaultIfEmpty gives 0.
            var cashSum = requests.Select(a => a.CASH).DefaultIfEmpty(0).Sum();

            // Total turnover is the sum of the payment rows, so it matches the Ukupno column of
            // the payments table.
            var totalTurnover = payments.Sum(a => a.Amt);

            var cardTotal = payments.Where(a => a.Type == PaymentMethodTypeSType.CARD).Sum(a => a.Amt);
            // Cash-register requests are rows with an FCDC value for this ENU whose DATUM falls on
            // a calendar day from dateFrom to dateTo, both ends inclusive. With Micros times the
            // date part of dateTo is the next day, so that day's rows count too. The query runs
            // only when the two lookups below enumerate it.
            var cashDepositRequests = fisContext.fiscRequests.OrderByDescending(x => x.DATUM).Where(x => x.FCDC != null
            && x.ENUCODE == enu &&
                   DbFunctions.TruncateTime(x.DATUM) >= DbFunctions.TruncateTime(dateFrom.Date) &&
                   DbFunctions.TruncateTime(x.DATUM) <= DbFunctions.TruncateTime(dateTo.Date)

             );

            // Only the initial deposit with the highest ID counts, while all withdrawals in the
            // range are summed.
            var depositRequest = cashDepositRequests.Where(x => x.REQUEST_TYPE == "RegisterCashDepositInitial")
               .OrderByDescending(x => x.ID)
               .FirstOrDefault();

            var depositWithdrawRequest = cashDepositRequests
                   .Where(x => x.REQUEST_TYPE == "RegisterCashDepositWithdraw")
                   .OrderByDescending(x => x.ID)
                    .ToList();
            App.Log("start", "repots");

            // With no initial deposit, 0 is used. Cash in the ENU is initial deposit plus cash
            // takings minus withdrawals; for example, 100 + 350 - 50 = 400.
            var inicDeposit = depositRequest != null ? depositRequest.AMOUNT : 0;
            var withdrawDeposit = depositWithdrawRequest != null ? depositWithdrawRequest.Sum(x => x.AMOUNT).GetValueOrDefault() : 0;
            var cashInEnu = inicDeposit.Value + cashSum.Value - withdrawDeposit;

            // These six figures become the Opis/Vrijednost rows of the GotovinaKalkulacija
            // subreport.
            var fieldValues = new Dictionary<string, decimal>();
            fieldValues.Add("Inicijalni gotovinski depozit:", inicDeposit.Value);
            fieldValues.Add("Ukupan promet:", totalTurnover);
            fieldValues.Add("Bezgotovinski promet:", nonCashTotal);
            fieldValues.Add("Kartica:", cardTotal);
            fieldValues.Add("Isplata gotovine:", withdrawDeposit);
            fieldValues.Add("Gotovina u ENU:", cashInEnu);
            foreach (var newParameter in fieldValues)
            {
                var newRa = gotovina._KalkulacijaGotovine.Rows.Add();
                newRa.SetField(gotovina._KalkulacijaGotovine.OpisColumn, newParameter.Key);
                newRa.SetField(gotovina._KalkulacijaGotovine.VrijednostColumn, newParameter.Value);
            }

            // The main report takes the StanjaPresjek row. Each subreport is fetched by its .rpt
            // name, so these names must match the subreports inside PresjekStanja.
            var crRprt = new PresjekStanja();
            crRprt.SetDataSource(ds);
            crRprt.Subreports["FirmaPodaci.rpt"].SetDataSource(dsFir);
            crRprt.Subreports["Porezi.rpt"].SetDataSource(poreziPl);
            crRprt.Subreports["PoreziRC.rpt"].SetDataSource(poreziRC);
            crRprt.Subreports["Placanja.rpt"].SetDataSource(tipoviPlacanja);
            crRprt.Subreports["RacuniPresjek.rpt"].SetDataSource(racuni);
            crRprt.Subreports["GotovinaKalkulacija.rpt"].SetDataSource(gotovina);
            // The RoomCharge section is hidden whenever poreziRC has no tax rows.
            if (!poreziRC.Porezi.Any())
                crRprt.RoomCharge.SectionFormat.EnableSuppress = true;

            // NotFiscalizedOperaChecks runs only for end-of-day reports on the mOPERA_FCDC app
            // type, not on mOPERA_FCDC_TOPOL. It receives the chosen day without its time and runs
            // before the report reaches the viewer.
            if (App.appType == App.AppType.mOPERA_FCDC && type != "Periodični izvještaj")
            {
                if (type == "Kraj dana")
                {
                    var date = dtpDatumKrajDana.Value;
                    NotFiscalizedOperaChecks(date.Date);
                }
            }
            // Assigning ReportSource shows the finished report in the viewer.
            crystalReportViewer1.ReportSource = crRprt;
        }
    }
}
