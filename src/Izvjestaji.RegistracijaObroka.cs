using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace eFiscalTray
{
    public partial class Izvjestaji : System.Windows.Forms.Form
    {
        /// <summary>
        /// Builds the meal registration report for the chosen date range and the current hotel
        /// code. It has per-meal totals split by TYPE and reservation kind, plus a per-day table of
        /// used meals.
        /// </summary>
        private void IzvjestajRegistracijaObrokaReport()
        {
            var context = new eFiscal.Shared.Models.FiscalContext(false, false);

            // "*" means no meal-plan filter. Only plans "3" and "4" restrict rows by PLACEHOLDER3,
            // and any other or empty plan reports all rows.
            var type = "*";
            if (eFiscal.Shared.Models.App.mealPlan != null && eFiscal.Shared.Models.App.mealPlan != "") 
            {
                if (eFiscal.Shared.Models.App.mealPlan == "3" || eFiscal.Shared.Models.App.mealPlan == "4")
                {
                    type = eFiscal.Shared.Models.App.mealPlan;
                }
            }

            var report = new Reports.CrystalReport3();

            // Dates are compared by day on the database side, so the whole end day is included.
            // Lunch packets and personal meals are left out here and counted separately below.
            // ToList pulls the rows before grouping, so grouping and the later lookups run in
            // memory. The filter fixes PLACEHOLDER2, so each group is one TYPE and meal, and ID is
            // just the first row's.
            var regularMeals = context.fiscMisc.Where(a =>
                 DbFunctions.TruncateTime(a.DATUM) >= dtpPocetniDatum.Value.Date &&
                 DbFunctions.TruncateTime(a.DATUM) <= dtpKrajnjiDatum.Value.Date &&
                 a.PLACEHOLDER2 != null && a.PLACEHOLDER2 == eFiscal.Shared.Models.App.hotelCode &&
                 ( type == "*" || (type != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == type) ) &&
                 (a.RESERVATION != "Lunch packet" && a.RESERVATION != "Personal meal")
            ).ToList().GroupBy(l => new { l.TYPE, l.PLACEHOLDER1, l.PLACEHOLDER2 }).Select(cl => new eFiscal.Shared.Models.FiscalMisc
            {
                ID = cl.Select(x => x.ID).First(),
                TYPE = cl.Select(x => x.TYPE).First(),
                PLACEHOLDER1 = cl.Select(x => x.PLACEHOLDER1).First(),
                PLACEHOLDER2 = cl.Select(x => x.PLACEHOLDER2).First(),
                ADULTS = cl.Sum(x => x.ADULTS)
            }).OrderBy(t => t.PLACEHOLDER1);

            // Same filter, limited to the two reservation kinds and also grouped by RESERVATION,
            // so each kind gets its own total per TYPE and meal.
            var packetAndPersonalMeals = context.fiscMisc.Where(a =>
                 DbFunctions.TruncateTime(a.DATUM) >= dtpPocetniDatum.Value.Date &&
                 DbFunctions.TruncateTime(a.DATUM) <= dtpKrajnjiDatum.Value.Date &&
                 a.PLACEHOLDER2 != null && a.PLACEHOLDER2 == eFiscal.Shared.Models.App.hotelCode &&
                 ( type == "*" || (type != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == type) ) &&
                 (a.RESERVATION == "Lunch packet" || a.RESERVATION == "Personal meal")
            ).ToList().GroupBy(l => new { l.TYPE, l.PLACEHOLDER1, l.PLACEHOLDER2, l.RESERVATION }).Select(cl => new eFiscal.Shared.Models.FiscalMisc
            {
                ID = cl.Select(x => x.ID).First(),
                TYPE = cl.Select(x => x.TYPE).First(),
                PLACEHOLDER1 = cl.Select(x => x.PLACEHOLDER1).First(),
                PLACEHOLDER2 = cl.Select(x => x.PLACEHOLDER2).First(),
                RESERVATION = cl.Select(x => x.RESERVATION).First(),
                ADULTS = cl.Sum(x => x.ADULTS)
            }).OrderBy(t => t.PLACEHOLDER1);

            List<Printing.FiscalMiscReport> header = new List<Printing.FiscalMiscReport>();
            List<Printing.FiscalMiscReport> breakfast = new List<Printing.FiscalMiscReport>();
            List<Printing.FiscalMiscReport> lunch = new List<Printing.FiscalMiscReport>();
            List<Printing.FiscalMiscReport> dinner = new List<Printing.FiscalMiscReport>();

            var itemLoc = "A";
            var itemNum = 1;

            // Adding a day and taking away a second gives 23:59:59 of the end day, so the printed
            // date is still the end date.
            var itemDesc = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
            // For one hotel code the configured meal plan is appended after an asterisk. If the
            // plan is null, only the asterisk follows.
            Printing.FiscalMiscReport lHeader = new Printing.FiscalMiscReport(itemLoc, itemNum, itemDesc, eFiscal.Shared.Models.App.hotelCode == "DRASARO" ? "DRASARO*" + eFiscal.Shared.Models.App.mealPlan : eFiscal.Shared.Models.App.hotelCode);
            
            header.Add(lHeader);

            // Each meal gets up to four rows, in this order: TYPE "E" as expected guests, TYPE "U"
            // as board meals, then "U" personal meals, then "U" lunch packets. A row is added only
            // when its group exists, so a meal with no data has no row.
            var cEDoruc = regularMeals.Where(a => a.TYPE == "E" && a.PLACEHOLDER1 == "Dorucak").FirstOrDefault();
            if (cEDoruc != null) {
                var itemLoc1 = "Očekivanih gostiju";
                // The nullable Sum in the grouping skips nulls and yields 0, so .Value does not
                // fail here.
                var itemNum1 = (int)cEDoruc.ADULTS.Value;
                var itemDesc1 = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
                Printing.FiscalMiscReport l5 = new Printing.FiscalMiscReport(itemLoc1, itemNum1, itemDesc1, "");
                breakfast.Add(l5);
            }
            var cEDoruc1 = regularMeals.Where(a => a.TYPE == "U" && a.PLACEHOLDER1 == "Dorucak").FirstOrDefault();
            if (cEDoruc1 != null)
            {
                var itemLoc1D = "Pansionska ishrana";
                var itemNum1D = (int)cEDoruc1.ADULTS.Value;
                var itemDesc1D = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
                Printing.FiscalMiscReport l5D = new Printing.FiscalMiscReport(itemLoc1D, itemNum1D, itemDesc1D, "");
                breakfast.Add(l5D);
            }

            var cEDoruc1P = packetAndPersonalMeals.Where(a => a.TYPE == "U" && a.PLACEHOLDER1 == "Dorucak" && a.RESERVATION == "Personal meal").FirstOrDefault();
            if (cEDoruc1P != null)
            {
                var itemLoc1P = "Personalna ishrana";
                var itemNum1P = (int)cEDoruc1P.ADULTS.Value;
                var itemDesc1P = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy"); ;
                Printing.FiscalMiscReport l5P = new Printing.FiscalMiscReport(itemLoc1P, itemNum1P, itemDesc1P, "");
                breakfast.Add(l5P);
            }

            var cEDoruc1L = packetAndPersonalMeals.Where(a => a.TYPE == "U" && a.PLACEHOLDER1 == "Dorucak" && a.RESERVATION == "Lunch packet").FirstOrDefault();
            if (cEDoruc1L != null)
            {
                var itemLoc1L = "Lanč paket";
                var itemNum1L = (int)cEDoruc1L.ADULTS.Value;
                var itemDesc1L = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
                Printing.FiscalMiscReport l5L = new Printing.FiscalMiscReport(itemLoc1L, itemNum1L, itemDesc1L, "");
                breakfast.Add(l5L);
            }

            var cERucak = regularMeals.Where(a => a.TYPE == "E" && a.PLACEHOLDER1 == "Rucak").FirstOrDefault();
            if (cERucak != null)
            {
                var itemLoc2 = "Očekivanih gostiju";
                var itemNum2 = (int)cERucak.ADULTS.Value;
                var itemDesc2 = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
                Printing.FiscalMiscReport l6 = new Printing.FiscalMiscReport(itemLoc2, itemNum2, itemDesc2, "");
                lunch.Add(l6);
            }
            var cERucak1 = regularMeals.Where(a => a.TYPE == "U" && a.PLACEHOLDER1 == "Rucak").FirstOrDefault();
            if (cERucak1 != null)
            {
                var itemLoc2R = "Pansionska ishrana";
                var itemNum2R = (int)cERucak1.ADULTS.Value;
                var itemDesc2R = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
                Printing.FiscalMiscReport l6R = new Printing.FiscalMiscReport(itemLoc2R, itemNum2R, itemDesc2R, "");
                lunch.Add(l6R);
            }

            var cERucak1P = packetAndPersonalMeals.Where(a => a.TYPE == "U" && a.PLACEHOLDER1 == "Rucak" && a.RESERVATION == "Personal meal").FirstOrDefault();
            if (cERucak1P != null)
            {
                var itemLoc2P = "Personalna ishrana";
                var itemNum2P = (int)cERucak1P.ADULTS.Value;
                var itemDesc2P = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
                Printing.FiscalMiscReport l6P = new Printing.FiscalMiscReport(itemLoc2P, itemNum2P, itemDesc2P, "");
                lunch.Add(l6P);
            }

            var cERucak1L = packetAndPersonalMeals.Where(a => a.TYPE == "U" && a.PLACEHOLDER1 == "Rucak" && a.RESERVATION == "Lunch packet").FirstOrDefault();
            if (cERucak1L != null)
            {
                var itemLoc2L = "Lanč paket";
                var itemNum2L = (int)cERucak1L.ADULTS.Value;
                var itemDesc2L = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
                Printing.FiscalMiscReport l6L = new Printing.FiscalMiscReport(itemLoc2L, itemNum2L, itemDesc2L, "");
                lunch.Add(l6L);
            }

            var cEVecera = regularMeals.Where(a => a.TYPE == "E" && a.PLACEHOLDER1 == "Vecera").FirstOrDefault();
            if (cEVecera != null)
            {
                var itemLoc3 = "Očekivanih gostiju";
                var itemNum3 = (int)cEVecera.ADULTS.Value;
                var itemDesc3 = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
                Printing.FiscalMiscReport l7 = new Printing.FiscalMiscReport(itemLoc3, itemNum3, itemDesc3, "");
                dinner.Add(l7);
            }

            var cEVecera1 = regularMeals.Where(a => a.TYPE == "U" && a.PLACEHOLDER1 == "Vecera").FirstOrDefault();
            if (cEVecera1 != null)
            {
                var itemLoc3V = "Pansionska ishrana";
                var itemNum3V = (int)cEVecera1.ADULTS.Value;
                var itemDesc3V = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
                Printing.FiscalMiscReport l7V = new Printing.FiscalMiscReport(itemLoc3V, itemNum3V, itemDesc3V, "");
                dinner.Add(l7V);
            }

            var cEVecera1P = packetAndPersonalMeals.Where(a => a.TYPE == "U" && a.PLACEHOLDER1 == "Vecera" && a.RESERVATION == "Personal meal").FirstOrDefault();
            if (cEVecera1P != null)
            {
                var itemLoc3P = "Personalna ishrana";
                var itemNum3P = (int)cEVecera1P.ADULTS.Value;
                var itemDesc3P = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy"); ;
                Printing.FiscalMiscReport l7P = new Printing.FiscalMiscReport(itemLoc3P, itemNum3P, itemDesc3P, "");
                dinner.Add(l7P);
            }

            var cEVecera1L = packetAndPersonalMeals.Where(a => a.TYPE == "U" && a.PLACEHOLDER1 == "Vecera" && a.RESERVATION == "Lunch packet").FirstOrDefault();
            if (cEVecera1L != null)
            {
                var itemLoc3L = "Lanč paket";
                var itemNum3L = (int)cEVecera1L.ADULTS.Value;
                var itemDesc3L = "Registracija obroka za period " + dtpPocetniDatum.Value.Date.ToString("dd-MM-yyyy") + " do " + dtpKrajnjiDatum.Value.Date.AddDays(1).AddSeconds(-1).ToString("dd-MM-yyyy");
                Printing.FiscalMiscReport l7L = new Printing.FiscalMiscReport(itemLoc3L, itemNum3L, itemDesc3L, "");
                dinner.Add(l7L);
            }

            // Daily totals take every TYPE "U" row, so board, personal and packet meals are added
            // together per day.
            var usedMeals = context.fiscMisc.Where(a =>
                 DbFunctions.TruncateTime(a.DATUM) >= dtpPocetniDatum.Value.Date &&
                 DbFunctions.TruncateTime(a.DATUM) <= dtpKrajnjiDatum.Value.Date &&
                 ( type == "*" || (type != "*" && a.PLACEHOLDER3 != null && a.PLACEHOLDER3 == type) ) &&
                 a.PLACEHOLDER2 != null && a.PLACEHOLDER2 == eFiscal.Shared.Models.App.hotelCode && a.TYPE == "U"
            ).ToList();
            // Every query above is already materialized by ToList, so nothing below touches the
            // context.
            context.Dispose();

            List<Printing.FiscalMiscReportDaily> daily = new List<Printing.FiscalMiscReportDaily>();
            // Days come from the date part of DATUM. A meal with no rows on a given day sums to 0.
            foreach (var day in usedMeals.Select(a => a.DATUM.Date).Distinct())
            {
                Printing.FiscalMiscReportDaily l5 = new Printing.FiscalMiscReportDaily();
                l5.Date = day;
                l5.Breakfast = (int)usedMeals.Where(a => a.DATUM.Date == day && a.PLACEHOLDER1 == "Dorucak").Sum(a => a.ADULTS).Value;
                l5.Lunch = (int)usedMeals.Where(a => a.DATUM.Date == day && a.PLACEHOLDER1 == "Rucak").Sum(a => a.ADULTS).Value;
                l5.Dinner = (int)usedMeals.Where(a => a.DATUM.Date == day && a.PLACEHOLDER1 == "Vecera").Sum(a => a.ADULTS).Value;
                daily.Add(l5);
            }
            // Distinct keeps the order the rows came back in, which is not by date, hence the
            // sort.
            daily  = daily.OrderBy(a => a.Date.Date).ToList<Printing.FiscalMiscReportDaily>();

            // Subreport indices follow the report layout, not meal order: 0 is breakfast, 1 the
            // daily table, 2 dinner and 3 lunch.
            report.Subreports[0].SetDataSource(breakfast);
            report.Subreports[2].SetDataSource(dinner);
            report.Subreports[3].SetDataSource(lunch);
            report.Subreports[1].SetDataSource(daily);

            // The main report only carries the single header row.
            report.SetDataSource(header);

            crystalReportViewer1.ReportSource = report;


        }
    }
}
