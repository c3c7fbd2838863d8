using eFiscal.Shared.Models;
using System;
using System.Linq;
using System.Windows.Forms;

namespace eFiscalTray
{
    /// <summary>The fiscalized orders of this ENU that no summary holds yet (no SUMMARY_REF).</summary>
    public partial class NesumarizovaniRacuni : Form
    {
        public NesumarizovaniRacuni()
        {
            InitializeComponent();
            RefreshData();
        }

        public void RefreshData()
        {
            dataGridView1.Rows.Clear();
            using (var db = new FiscalContext(false, false))
            {
                var orders = db.fiscRequests.Where(a => a.ENUCODE == App.code && a.IKOF != null && a.ORDERS == true && a.SUMMARY_REF == null)
                    .OrderBy(a => a.DATUM_RACUNA).ToList();
                foreach (var order in orders)
                    dataGridView1.Rows.Add(order.ID, order.ORG, order.ORGJED, order.TABLE_NUMBER, order.DATUM_RACUNA.ToString("dd.MM.yyyy HH:mm"), order.AMOUNT, order.USER_NAME);
                lblUkupno.Text = "Ukupno: " + orders.Sum(a => a.AMOUNT ?? 0).ToString("0.00");
            }
        }

        private void btnOsvjezi_Click(object sender, EventArgs e)
        {
            RefreshData();
        }
    }
}
