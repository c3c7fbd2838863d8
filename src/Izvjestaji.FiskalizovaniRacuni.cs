using System.Data;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscalTray.Reports;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
        /// <summary>
        /// Lists, line by line with their JIKR, the confirmed invoices (IKOF and FIC) of the chosen ENU
        /// fiscalized on the chosen days, the same invoices the Excel export writes; a number in
        /// "Interni br." keeps the invoice of that internal number (ORGJED), one in "Fiskalni br." the
        /// invoice of that ordinal number (INVNO). Nothing found is told in a message.
        /// </summary>
        private void IzvjestajFiskalizovaniRacuniProMaxUltra()
        {
            FiscalContext db = new FiscalContext(false, false);
            var errors = App.errors;
            int microsNo, fiscalNo;
            bool byMicros = int.TryParse(txtMicrosNo.Text.Trim(), out microsNo);
            bool byFiscal = int.TryParse(txtFiscalNo.Text.Trim(), out fiscalNo);
            var racuni = db.fiscRequests.Where(x => (x.ORG == null || !errors.Contains(x.ORG)) && x.IKOF != null && x.FIC != null &&
                (enuCode == "Svi ENU" || (adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode && !x.ENUCODE.Contains("+")) || (!admin && x.ENUCODE == enuCode)) &&
                DbFunctions.TruncateTime(x.DATUM) >= dtpPocetniDatum.Value.Date && DbFunctions.TruncateTime(x.DATUM) <= dtpKrajnjiDatum.Value.Date &&
                (!byMicros || x.ORGJED == microsNo) && (!byFiscal || x.INVNO == fiscalNo)).OrderBy(x => x.DATUM_RACUNA).ToList();
            if (!racuni.Any())
            {
                MessageBox.Show("Nema fiskalizovanih računa za zadate kriterijume.");
                return;
            }

            StornoRacuni report = new StornoRacuni();
            foreach (FiscalRequest fr in racuni)
            {
                RegisterInvoiceRequest reg = MutualMethods.DeserializeRequest(fr);
                foreach (InvoiceItemType i in reg.Invoice.Items)
                {
                    DataRow row = report.Items.Rows.Add();
                    row.SetField(report.Items.NazivColumn, i.N);
                    row.SetField(report.Items.KolicinaColumn, i.Q);
                    row.SetField(report.Items.CijenaColumn, (decimal)i.Q * i.UPA);
                    row.SetField(report.Items.BrojRacunaColumn, reg.Invoice.InvNum);
                    row.SetField(report.Items.IKOFColumn, fr.IKOF);
                    row.SetField(report.Items.JIKRColumn, fr.FIC);
                    row.SetField(report.Items.DatumIzdavanjaColumn, fr.DATUM_RACUNA);
                    row.SetField(report.Items.DatumOdColumn, dtpPocetniDatum.Value);
                    row.SetField(report.Items.DatumDoColumn, dtpKrajnjiDatum.Value);
                }
            }

            RacuniFiskalizovani rep = new RacuniFiskalizovani();
            rep.SetDataSource(report);
            crystalReportViewer1.ReportSource = rep;
        }
    }
}
