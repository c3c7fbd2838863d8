/*
 * Shows today's cash-register figures for the device code in App.code: cash taken, the opening
 * deposit, withdrawals and the resulting balance, all read from fiscRequests through
 * FiscalContext. RefreshData runs the three queries, each on its own new context, then asks
 * UkupnoStanje for the balance. UkupnoStanje runs the same three queries again, so one refresh
 * makes six database round trips. The two buttons open UnosDepozita as a modal dialog with either
 * INITIAL or WITHDRAW, passing this form along.
 */
using eFiscal.Shared.Models;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Entity;
using System.Drawing;
using System.Linq;
using System.Linq.Expressions;
using System.Windows.Forms;
using eFiscal.Shared.FiscalService;

namespace eFiscalTray
{
    public class StanjeKase : Form
    {
        private IContainer components;
        private Label lblStanje;
        private TextBox txtStanje;
        private Label lblPodizanje;
        private Button btnPodizanje;
        public TextBox txtPodizanje;
        private Label lblGotovina;
        public TextBox txtGotovina;
        private Label lblDeposit;
        private Button btnUnesiDepozit;
        private Label label1;
        private Label lblDatum;
        private TextBox txtPocetnoStanje;

        public StanjeKase()
        {
            InitializeComponent();
            new FiscalContext(false, false);
            RefreshData();
        }

        public void RefreshData()
        {
            try
            {

                decimal gotovina = Gotovina();
                decimal pocetnoStanje = PocetnoStanjeIznos();
                decimal podignutoIznos = PodignutoIznos();
                decimal stanje = UkupnoStanje();

                // All four boxes are written only after every query has succeeded. The "0.00"
                // pattern rounds to two places and uses the current culture's decimal separator.
                txtGotovina.Text = string.Format("{0:0.00}", gotovina);
                txtPocetnoStanje.Text = string.Format("{0:0.00}", pocetnoStanje);
                txtPodizanje.Text = string.Format("{0:0.00}", podignutoIznos);
                txtStanje.Text = string.Format("{0:0.00}", stanje);

            }
            catch (Exception ex)
            {
                // On any failure the error is shown once and the figures stay as they were; the
                // cashier tries again by reopening the form.
                MessageBox.Show("Loša veza sa bazom, pokušajte ponovo." + Environment.NewLine + ex.Message + Environment.NewLine + ex.InnerException?.Message);
            }

        }

        /// <summary>
        /// The day is matched on the date part only, since TruncateTime drops the time on both
        /// sides.
        /// </summary>
        private decimal Gotovina()
        {
            var fiscalDb = new FiscalContext(false, false);
            var enu = App.code;
            decimal result = 0.00M;
            var now = DateTime.Now;
            // For B0 and B1, a request counts if it has a FIC. It must also be either an invoice
            // or a cash withdrawal without a corrective reference, or another type whose
            // CORRECTIVE_REF points at a non-ADVANCE request. Other app types count non-subsequent
            // requests that have an IKOF.
            if (App.appType == App.AppType.B0 || App.appType == App.AppType.B1)
                result = fiscalDb.fiscRequests
                   .Where(a => DbFunctions.TruncateTime(a.DATUM_RACUNA) == DbFunctions.TruncateTime(now) &&
                   (a.FIC != null &&
                   a.ENUCODE == enu &&
                   ((new List<string> { "TaxPayerInvoice", "CashPaymentWithdraw" }.Contains(a.REQUEST_TYPE) && a.CORRECTIVE_REF == null) 
                   ||
                    (!new List<string> { "TaxPayerInvoice", "CashPaymentWithdraw" }.Contains(a.REQUEST_TYPE) &&
                    fiscalDb.fiscRequests.Any(b => b.IKOF == a.CORRECTIVE_REF && b.INVTYPE != "ADVANCE"
                    )))))
                    .Select(c => c.CASH)
                    .Sum()
                    .GetValueOrDefault();
            else
                result = fiscalDb.fiscRequests
                   .Where(a => DbFunctions.TruncateTime(a.DATUM_RACUNA) == DbFunctions.TruncateTime(now) && a.SUBSEQUENT == false && a.IKOF != null && a.ENUCODE == enu)
                   .Select(c => c.CASH)
                   .Sum()
                   .GetValueOrDefault();
            // When no rows match, Sum yields null and GetValueOrDefault turns it into 0. For
            // example, cash of 10.00 and 5.50 gives 15.50.
            return result;
        }

        private decimal PocetnoStanjeIznos()
        {
            var fiscalDb = new FiscalContext(false, false);
            var enu = App.code;
            var now = DateTime.Now;
            // Only deposits with an FCDC for today and this code are considered. The last ordering
            // is by ID, so the highest ID wins, not the latest DATUM. No match returns 0.
            var zahtjevZaPocetnoStanje = fiscalDb.fiscRequests.OrderByDescending(x => x.DATUM).Where(x => x.FCDC != null && x.REQUEST_TYPE == nameof(RegisterCashDepositInitial) && x.ENUCODE == enu && DbFunctions.TruncateTime(x.DATUM) == DbFunctions.TruncateTime(now)).OrderByDescending(x => x.ID).FirstOrDefault();
            return (decimal)(zahtjevZaPocetnoStanje != null ? zahtjevZaPocetnoStanje.AMOUNT : 0);
        }
        private decimal PodignutoIznos()
        {
            var fiscalDb = new FiscalContext(false, false);
            var enu = App.code;
            var now = DateTime.Now;
            // ToList never gives null, so only the count check matters. An empty day returns 0,
            // and withdrawals of 20 and 30 return 50.
            var zahtjeviZaDepozitPodignuto = fiscalDb.fiscRequests.OrderByDescending(x => x.DATUM).Where(x => x.FCDC != null && x.REQUEST_TYPE == nameof(RegisterCashDepositWithdraw) && x.ENUCODE == enu && DbFunctions.TruncateTime(x.DATUM) == DbFunctions.TruncateTime(now)).ToList();
            return (decimal)(zahtjeviZaDepozitPodignuto != null && zahtjeviZaDepozitPodignuto.Count > 0 ? zahtjeviZaDepozitPodignuto.Sum(x => x.AMOUNT) : 0);
        }

        public decimal UkupnoStanje()
        {
            // For example, cash 150 plus opening 100 minus withdrawn 50 gives 200.
            return Gotovina() + PocetnoStanjeIznos() - PodignutoIznos();
        }
        private void btnUnesiDepozit_Click(object sender, EventArgs e)
        {
            using (UnosDepozita unos = new UnosDepozita(CashDepositOperationSType.INITIAL, this))
                unos.ShowDialog();
        }

        private void btnPodizanje_Click(object sender, EventArgs e)
        {
            using (UnosDepozita unos = new UnosDepozita(CashDepositOperationSType.WITHDRAW, this))
                unos.ShowDialog();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// The date label is set once when the form is built, while the queries read the clock on
        /// every refresh.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblStanje = new Label();
            this.txtStanje = new TextBox();
            this.lblPodizanje = new Label();
            this.btnPodizanje = new Button();
            this.txtPodizanje = new TextBox();
            this.lblGotovina = new Label();
            this.txtGotovina = new TextBox();
            this.lblDeposit = new Label();
            this.btnUnesiDepozit = new Button();
            this.label1 = new Label();
            this.lblDatum = new Label();
            this.txtPocetnoStanje = new TextBox();
            this.SuspendLayout();
            // 
            // lblStanje
            // 
            this.lblStanje.AutoSize = true;
            this.lblStanje.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblStanje.Location = new Point(105, 354);
            this.lblStanje.Name = "lblStanje";
            this.lblStanje.Size = new Size(74, 24);
            this.lblStanje.TabIndex = 21;
            this.lblStanje.Text = "Stanje:";
            // 
            // txtStanje
            // 
            this.txtStanje.Cursor = Cursors.Arrow;
            this.txtStanje.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.txtStanje.Location = new Point(214, 351);
            this.txtStanje.Name = "txtStanje";
            this.txtStanje.ReadOnly = true;
            this.txtStanje.Size = new Size(142, 29);
            this.txtStanje.TabIndex = 20;
            this.txtStanje.Text = "0.00";
            this.txtStanje.TextAlign = HorizontalAlignment.Right;
            // 
            // lblPodizanje
            // 
            this.lblPodizanje.AutoSize = true;
            this.lblPodizanje.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblPodizanje.Location = new Point(105, 267);
            this.lblPodizanje.Name = "lblPodizanje";
            this.lblPodizanje.Size = new Size(98, 24);
            this.lblPodizanje.TabIndex = 19;
            this.lblPodizanje.Text = "Podizanje:";
            // 
            // btnPodizanje
            // 
            this.btnPodizanje.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnPodizanje.Location = new Point(214, 299);
            this.btnPodizanje.Name = "btnPodizanje";
            this.btnPodizanje.Size = new Size(142, 34);
            this.btnPodizanje.TabIndex = 18;
            this.btnPodizanje.Text = "Podigni novac";
            this.btnPodizanje.UseVisualStyleBackColor = true;
            this.btnPodizanje.Click += new EventHandler(this.btnPodizanje_Click);
            // 
            // txtPodizanje
            // 
            this.txtPodizanje.Cursor = Cursors.Arrow;
            this.txtPodizanje.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.txtPodizanje.Location = new Point(214, 264);
            this.txtPodizanje.Name = "txtPodizanje";
            this.txtPodizanje.ReadOnly = true;
            this.txtPodizanje.Size = new Size(142, 29);
            this.txtPodizanje.TabIndex = 17;
            this.txtPodizanje.Text = "0.00";
            this.txtPodizanje.TextAlign = HorizontalAlignment.Right;
            // 
            // lblGotovina
            // 
            this.lblGotovina.AutoSize = true;
            this.lblGotovina.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblGotovina.Location = new Point(105, 218);
            this.lblGotovina.Name = "lblGotovina";
            this.lblGotovina.Size = new Size(89, 24);
            this.lblGotovina.TabIndex = 16;
            this.lblGotovina.Text = "Gotovina:";
            // 
            // txtGotovina
            // 
            this.txtGotovina.Cursor = Cursors.Arrow;
            this.txtGotovina.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.txtGotovina.Location = new Point(214, 215);
            this.txtGotovina.Name = "txtGotovina";
            this.txtGotovina.ReadOnly = true;
            this.txtGotovina.Size = new Size(142, 29);
            this.txtGotovina.TabIndex = 15;
            this.txtGotovina.Text = "0.00";
            this.txtGotovina.TextAlign = HorizontalAlignment.Right;
            // 
            // lblDeposit
            // 
            this.lblDeposit.AutoSize = true;
            this.lblDeposit.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.lblDeposit.Location = new Point(105, 131);
            this.lblDeposit.Name = "lblDeposit";
            this.lblDeposit.Size = new Size(78, 24);
            this.lblDeposit.TabIndex = 14;
            this.lblDeposit.Text = "Depozit:";
            // 
            // btnUnesiDepozit
            // 
            this.btnUnesiDepozit.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.btnUnesiDepozit.Location = new Point(214, 163);
            this.btnUnesiDepozit.Name = "btnUnesiDepozit";
            this.btnUnesiDepozit.Size = new Size(142, 34);
            this.btnUnesiDepozit.TabIndex = 13;
            this.btnUnesiDepozit.Text = "Unesi depozit";
            this.btnUnesiDepozit.UseVisualStyleBackColor = true;
            this.btnUnesiDepozit.Click += new EventHandler(this.btnUnesiDepozit_Click);
            // 
            // label1
            // 
            this.label1.Font = new Font("Microsoft Sans Serif", 18F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new Point(-8, 22);
            this.label1.Name = "label1";
            this.label1.Size = new Size(481, 23);
            this.label1.TabIndex = 24;
            this.label1.Text = "STANJE KASE";
            this.label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // lblDatum
            // 
            this.lblDatum.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Bold, GraphicsUnit.Point, ((byte)(0)));
            this.lblDatum.Location = new Point(-8, 57);
            this.lblDatum.Name = "lblDatum";
            this.lblDatum.Size = new Size(481, 23);
            this.lblDatum.TabIndex = 25;
            this.lblDatum.Text = "Datum: " + DateTime.Now.ToString("dd.MM.yyyy.");
            this.lblDatum.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // txtPocetnoStanje
            // 
            this.txtPocetnoStanje.Cursor = Cursors.Arrow;
            this.txtPocetnoStanje.Font = new Font("Microsoft Sans Serif", 14F, FontStyle.Regular, GraphicsUnit.Point, ((byte)(0)));
            this.txtPocetnoStanje.Location = new Point(214, 128);
            this.txtPocetnoStanje.Name = "txtPocetnoStanje";
            this.txtPocetnoStanje.ReadOnly = true;
            this.txtPocetnoStanje.Size = new Size(142, 29);
            this.txtPocetnoStanje.TabIndex = 26;
            this.txtPocetnoStanje.Text = "0.00";
            this.txtPocetnoStanje.TextAlign = HorizontalAlignment.Right;
            // 
            // StanjeKase
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new Size(465, 423);
            this.Controls.Add(this.txtPocetnoStanje);
            this.Controls.Add(this.lblDatum);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblStanje);
            this.Controls.Add(this.txtStanje);
            this.Controls.Add(this.lblPodizanje);
            this.Controls.Add(this.btnPodizanje);
            this.Controls.Add(this.txtPodizanje);
            this.Controls.Add(this.lblGotovina);
            this.Controls.Add(this.txtGotovina);
            this.Controls.Add(this.lblDeposit);
            this.Controls.Add(this.btnUnesiDepozit);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "StanjeKase";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Stanje u kasi";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
