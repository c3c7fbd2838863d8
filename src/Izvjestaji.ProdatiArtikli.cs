/*
 * Builds a sold-items report for the chosen date range and ENU scope. Matching fiscalized invoice
 * requests are loaded, and each stored XML request is deserialized back into a
 * RegisterInvoiceRequest. Its item lines are then totalled into a typed dataset, which is shown in
 * the Crystal Reports viewer.
 */
using CrystalDecisions.CrystalReports.Engine;
using eFiscal.Shared;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscal.Shared.Models.Misc;
using eFiscalTray.Reports;
using System;
using System.Data;
using System.Data.Entity;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
        #region Gotovi Izvjestaji
        private void IzvjestajProdatiArtikliFE()
        {
            FiscalContext fc = new FiscalContext(false, false);
            XmlSerializer xs = new XmlSerializer(typeof(RegisterInvoiceRequest));

            // Keeps only non-zero, fiscalized (IKOF set), non-subsequent, non-summary invoices.
            // "Svi ENU" takes every ENU, an ORGJEDCODE match skips ENU codes containing "+", and
            // dates are compared by day only.
            var fiscRequests = fc.fiscRequests.Where(x => x.AMOUNT != 0 && x.IKOF != null && x.SUBSEQUENT == false && x.INVTYPE != "SUMMARY" && (enuCode == "Svi ENU" || (adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode && !x.ENUCODE.Contains("+")) || (!admin && x.ENUCODE == enuCode)) && DbFunctions.TruncateTime(x.DATUM_RACUNA) >= this.dtpPocetniDatum.Value.Date && DbFunctions.TruncateTime(x.DATUM_RACUNA) <= this.dtpKrajnjiDatum.Value.Date).ToList();

            // Deserialization runs in memory on the loaded list. Lines are grouped by name, code,
            // price, discount and VAT rate, so one item sold at two prices gives two rows. A group
            // whose quantities net to zero, such as 2 sold and 2 returned, is dropped.
            var stavke = fiscRequests.Select(x => new
            {
                x.INVNO,
                i = (RegisterInvoiceRequest)xs.Deserialize(new StringReader(x.REQUEST))
            })
            .SelectMany(r =>
            r.i.Invoice.Items.Select(b => new ReportItems
            {
                N = b.N,
                C = b.C,
                Q = b.Q,
                VR = b.VR,
                UPA = b.UPA,
                R = b.R
            })
            .ToList())
            .ToList()
            .GroupBy(r => new
            {
                r.N,
                r.C,
                r.UPA,
                r.R,
                r.VR
            }).Select(r => new
            {
                r.Key.N,
                r.Key.C,
                r.Key.R,
                r.Key.VR,
                r.Key.UPA,
                K = r.Sum(b => b.Q)
            }).Where(y => y.K != 0).OrderBy(y => y.N);

            Artikli ds = new Artikli();
            // The print date is stored as text with a trailing dot, for example "05.03.2024.".
            string dtn = DateTime.Now.ToString("dd.MM.yyyy.");
            foreach (var stavka in stavke)
            {
                var row = ds.DataTable1.Rows.Add();
                row.SetField(ds.DataTable1.DatumColumn, dtn);
                // The VAT rate is appended to the name, so N "Bread" with VR 21 shows as "Bread
                // (21%)".
                row.SetField(ds.DataTable1.NazivColumn, $"{stavka.N} ({stavka.VR}%)");
                row.SetField(ds.DataTable1.KolicinaColumn, stavka.K);
                row.SetField(ds.DataTable1.RabatColumn, stavka.R);

                // The amount takes off the discount R (a percentage), and a null UPA gives a null
                // amount. For example, K 3 at UPA 2.50 and R 10 gives 6.75.
                row.SetField(ds.DataTable1.IznosSaRabatomColumn, (decimal)stavka.K * stavka.UPA * (1 - stavka.R / 100));
                // Each row repeats the chosen date range so the report can show it.
                row.SetField(ds.DataTable1.DatumOdColumn, this.dtpPocetniDatum.Value.Date);
                row.SetField(ds.DataTable1.DatumDoColumn, this.dtpKrajnjiDatum.Value.Date);
            }


            Reports.ArtikliIzvjestaj report = new Reports.ArtikliIzvjestaj();
            report.SetDataSource(ds);
            this.crystalReportViewer1.ReportSource = report;
        }
    }
    #endregion
}
