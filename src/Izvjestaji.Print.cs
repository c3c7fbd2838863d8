/*
 * Prints thermal reports from the reports form. The print button handler picks the ENU or business
 * unit the report is for and stores it in the shared enuCode, adminOrg and adminEnu fields. It
 * then prints either the meal registration slip or the chosen report, and may follow the report
 * with an operators summary. The meal slip merges meal records of type "U" by meal kind, date and
 * meal time, then sends ESC/POS bytes to the printer. The operators summary reads enuCode, so it
 * must run after the handler has set it.
 */
using eFiscal.Shared.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using System.IO;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using System.Globalization;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Windows.Forms;
using System.Threading;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
        #region Print

        private void btnStampaj_Click(object sender, EventArgs e)
        {
            FiscalContext context = new FiscalContext(false, false);

            string reportType = cbxIzvjestaj.SelectedItem.ToString();

            // Only admins pick a target. An empty selection, or a non-admin user, falls back to
            // App.code. Entries starting with "PJ:" in any case name a business unit; all other
            // entries name an ENU.
            if (admin && cbxEnuSelector.SelectedItem != null && cbxEnuSelector.SelectedItem.ToString().Trim() != "")
            {
                enuCode = cbxEnuSelector.SelectedItem.ToString();
                if (enuCode.ToUpper().StartsWith("PJ:"))
                {
                    adminOrg = true;
                    adminEnu = false;

                    // Keeps the text after the first colon, so "PJ: AB123" becomes "AB123".
                    enuCode = enuCode.Substring(enuCode.IndexOf(":") + 1).Trim();
                }
                else
                {
                    adminEnu = true;
                    adminOrg = false;

                    // Takes exactly ten characters after the first '('. If fewer follow it,
                    // Substring throws.
                    enuCode = enuCode.Substring(enuCode.IndexOf('(') + 1, 10);
                }
            }
            else
            {
                enuCode = App.code;
            }

            // The meal slip skips both the report printing and the operators summary.
            if (reportType == "Registracija obroka")
            {
                RegistracijaObrokaThermal();
                return;
            }

            // If ThermalReportsReportDataFE throws, ThermalReportsReportData prints the same
            // report instead, and the exception is discarded.
            try
            {
                ThermalReportsReportDataFE(reportType);
            }
            catch(Exception exc)
            {
                ThermalReportsReportData(reportType);
            }

            // The setting is looked up by App.id, not by the ENU chosen above.
            int enuId = App.id;

            // An ENU with no OperatorsSummary setting prints no summary. Only the exact string
            // "True" enables the summary.
            if (context
                .fiscSettings
                .Where(a => a.KEY == "Reports" && a.TYPE == "OperatorsSummary" && a.ENU == enuId)
                .FirstOrDefault()?.VALUE == "True")
            {
                // Waits two seconds before the second print job. The form stays blocked during the
                // wait because this runs in the click handler.
                Thread.Sleep(2000);

                // "Presjek stanja" summarises today; every other report uses the end-of-day
                // picker's date.
                if (reportType == "Presjek stanja")
                    OperatorsSummary(DateTime.Now);
                else
                    OperatorsSummary(dtpDatumKrajDana.Value.Date);
            }

        }

        private void RegistracijaObrokaThermal()
        {
            // The thread culture stays changed after this method returns.
            CultureInfo ci = new CultureInfo("en-US");
            System.Threading.Thread.CurrentThread.CurrentCulture = ci;

            FiscalContext context = new FiscalContext(false, false);

            List<FiscalMisc> obroci;

            DateTime krajnjiDatum = dtpKrajnjiDatum.Value.Date;
            DateTime dayAfterEnd = krajnjiDatum.AddDays(1);
            // The upper bound is midnight after the end date, inclusive, so the whole end day is
            // covered.
            obroci = context.fiscMisc.Where(a => a.DATUM >= DbFunctions.TruncateTime(dtpPocetniDatum.Value.Date) && a.DATUM <= DbFunctions.TruncateTime(dayAfterEnd) && a.TYPE == "U").ToList();

            // Merges "Lunch paket" with "Lunch packet" and keeps "Personal meal" separate. Every
            // other row has "Regular meal" written into its RESERVATION. Adults are summed per
            // key, but the label shown is the first row's RESERVATION. For example, 3 "Lunch
            // paket" and 2 "Lunch packet" lunches on one day give one row of 5, under either
            // spelling.
            obroci = obroci.GroupBy(d =>   
              new { RESERVATION = (d.RESERVATION == "Lunch paket" || d.RESERVATION == "Lunch packet") ? "Lunch packet" : ((d.RESERVATION == "Personal meal") ? "Personal meal" : d.RESERVATION = "Regular meal") , DATUM=d.DATUM.Date, PLACEHOLDER1=d.PLACEHOLDER1}
            ).Select(cl => new FiscalMisc
            {
                TYPE = cl.Select(x => x.TYPE).First(),
                DATUM = cl.Select(x => x.DATUM.Date).First(),
                RESERVATION = cl.Select(x => x.RESERVATION).First(),
                PLACEHOLDER1 = cl.Select(x => x.PLACEHOLDER1).First(),
                ADULTS = cl.Sum(x => x.ADULTS),
            }).ToList();

            // Sorting here makes the distinct dates below come out in ascending order.
            obroci = (from a in obroci orderby a.DATUM select a).ToList();

            var printer = new EPSON();
            var b = new List<byte[]>();
            b.Add(printer.FeedLines(2));
            b.Add(printer.CenterAlign());
            b.Add(printer.SetStyles(PrintStyle.DoubleWidth | PrintStyle.Bold));
            b.Add(printer.PrintLine("Registracija obroka"));
            b.Add(printer.FeedLines(1));
            b.Add(printer.SetStyles(PrintStyle.None));

            b.Add(printer.CenterAlign());
            b.Add(printer.SetStyles(PrintStyle.Bold));
            b.Add(printer.PrintLine(dtpPocetniDatum.Text + " - " + dtpKrajnjiDatum.Text));
            
            b.Add(printer.CenterAlign());
            b.Add(printer.SetStyles(PrintStyle.None));
            b.Add(printer.LeftAlign());
            b.Add(printer.PrintLine(separator('=')));

            foreach (DateTime datum in obroci.Select(a => a.DATUM).Distinct())
            {
                // Each date prints breakfast, then lunch, then dinner rows; rows with any other
                // PLACEHOLDER1 value are not printed.
                foreach(FiscalMisc fm in obroci.Where(a => a.DATUM == datum && a.PLACEHOLDER1 == "Dorucak"))
                {
                    b.Add(printer.PrintLine(string.Format("{0} Dorucak - {1} x {2}", datum.ToString("dd-MM-yyyy"), fm.ADULTS, fm.RESERVATION))); 
                }
                foreach(FiscalMisc fm in obroci.Where(a => a.DATUM == datum && a.PLACEHOLDER1 == "Rucak"))
                {
                    b.Add(printer.PrintLine(string.Format("{0} Rucak   - {1} x {2}", datum.ToString("dd-MM-yyyy"), fm.ADULTS, fm.RESERVATION))); 
                }
                foreach(FiscalMisc fm in obroci.Where(a => a.DATUM == datum && a.PLACEHOLDER1 == "Vecera"))
                {
                    b.Add(printer.PrintLine(string.Format("{0} Vecera  - {1} x {2}", datum.ToString("dd-MM-yyyy"), fm.ADULTS, fm.RESERVATION))); 
                }
                b.Add(printer.PrintLine(separator('=')));
            }

            b.Add(printer.PrintLine(separator('=')));

            b.Add(printer.SetStyles(PrintStyle.Bold));
            // Feeds seven blank lines in total before the cut.
            b.Add(printer.FeedLines(2));
            b.Add(printer.FeedLines(2));
            b.Add(printer.FeedLines(3));
            b.Add(printer.FullCut());
            PrinterSettings.PrintByteArray(b);
        }

        private void OperatorsSummary(DateTime date)
        {
            FiscalContext context = new FiscalContext(false, false);
            
            // Uses the enuCode field set by btnStampaj_Click. It includes only requests from the
            // calendar day of date that have an IKOF and are not marked subsequent.
            var rezultat = context.fiscRequests.Where(a => DbFunctions.TruncateTime(a.DATUM) == DbFunctions.TruncateTime(date) && a.ENUCODE == enuCode && a.IKOF != null && a.SUBSEQUENT == false).ToList();
            try
            {
                PrinterSettings.PrintOperators(null, rezultat);
            }
            catch(Exception exe)
            {
                // A printer failure is only appended to DEBUG.txt in the working directory.
                File.AppendAllText("DEBUG.txt", "Printer exception " + exe.Message + "\n");
            }
        }

        #endregion
    }
}
