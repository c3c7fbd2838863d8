/*
 * Lists the fiscalized invoice requests of the current ENU within a date range, optionally
 * narrowed to one invoice number, and reprints the selected one. The constructor sets both pickers
 * to today and loads the grid; the search button reloads it with the current filters. The print
 * button reads the hidden ID cell of the selected row, reloads that request, deserializes it into
 * a receipt, copies the FIC and user onto it and prints it.
 */
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.Models;
using System;
using System.Linq;
using System.Windows.Forms;

namespace eFiscalTray
{
    /// <summary>The fiscalized receipts of this ENU, found by date and number; the selected one is reprinted as a copy.</summary>
    public partial class SviRacuni : Form
    {
        public SviRacuni()
        {
            InitializeComponent();
            dtpOd.Value = DateTime.Now.Date;
            dtpDo.Value = DateTime.Now.Date;
            RefreshData();
        }

        public void RefreshData()
        {
            int broj = 0;
            // A blank number means no filter; non-numeric text shows an error and returns before
            // the grid is cleared, so the previous list stays.
            if (txtBroj.Text.Trim() != "" && !int.TryParse(txtBroj.Text.Trim(), out broj))
            {
                MessageBox.Show(this, "Broj računa mora biti broj.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            bool poBroju = txtBroj.Text.Trim() != "";
            DateTime od = dtpOd.Value.Date;
            // The upper bound is exclusive midnight after the Do date: with both pickers on one
            // day the range runs from that day's 00:00 up to, but not including, the next day's
            // 00:00.
            DateTime doDana = dtpDo.Value.Date.AddDays(1);

            dataGridView1.Rows.Clear();
            using (var db = new FiscalContext(false, false))
            {
                // Only requests with a FIC are listed; when no number is entered, !poBroju is true
                // and the INVNO test is skipped.
                var racuni = db.fiscRequests.Where(a => a.ENUCODE == App.code && a.REQUEST_TYPE == "RegisterInvoice" && a.FIC != null
                        && a.DATUM_RACUNA >= od && a.DATUM_RACUNA < doDana && (!poBroju || a.INVNO == broj))
                    .OrderByDescending(a => a.DATUM_RACUNA).ToList();
                // Values are added in grid column order, so the FIC lands in the JIKR column and
                // the ID in the hidden first column.
                foreach (var racun in racuni)
                    dataGridView1.Rows.Add(racun.ID, racun.INVNO, racun.DATUM_RACUNA.ToString("dd.MM.yyyy HH:mm"), racun.AMOUNT, racun.USER_NAME, racun.IKOF, racun.FIC);
            }
        }

        private void btnPretrazi_Click(object sender, EventArgs e)
        {
            RefreshData();
        }

        private void btnStampaj_Click(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count == 0)
            {
                MessageBox.Show(this, "Izaberite račun.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The cast assumes the hidden ID cell holds an int, as RefreshData puts the request ID
            // there.
            int id = (int)dataGridView1.SelectedRows[0].Cells["ID"].Value;
            using (var db = new FiscalContext(false, false))
            {
                var racun = db.fiscRequests.Find(id);
                var receipt = MutualMethods.DeserializeRequest(racun);
                // The FIC and user name are copied onto the rebuilt receipt before printing.
                receipt.FIC = racun.FIC;
                receipt.User = racun.USER_NAME;
                PrinterSettings.PrintReceipt(receipt, true);
            }
        }
    }
}
