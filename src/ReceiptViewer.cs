/*
 * Shows a Crystal Reports viewer docked to fill a window, loading a new RacunA4 report as its
 * source as soon as the window is built.
 */
using CrystalDecisions.Windows.Forms;
using eFiscal.Shared.FiscalService;
using eFiscalTray.Reports;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using ESCPOS_NET;

namespace eFiscalTray
{
    public class ReceiptViewer : Form
    {
        public static RegisterInvoiceRequest invoice;
        private IContainer components;
        private CrystalReportViewer CRReceiptViewer;

        public ReceiptViewer()
        {
            InitializeComponent();
            // Must follow InitializeComponent, since the viewer control is created there; setting
            // ReportSource earlier would hit a null field.
            RunReport();
        }

        #region Report Functions

        private void RunReport()
        {
            var rpt = new RacunA4();
            CRReceiptViewer.ReportSource = rpt;
        }

        #endregion

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.CRReceiptViewer = new CrystalReportViewer();
            this.SuspendLayout();
            // 
            // CRReceiptViewer
            // 
            this.CRReceiptViewer.ActiveViewIndex = -1;
            this.CRReceiptViewer.BorderStyle = BorderStyle.FixedSingle;
            this.CRReceiptViewer.Cursor = Cursors.Default;
            this.CRReceiptViewer.Dock = DockStyle.Fill;
            this.CRReceiptViewer.Location = new Point(0, 0);
            this.CRReceiptViewer.Name = "CRReceiptViewer";
            this.CRReceiptViewer.Size = new Size(1234, 852);
            this.CRReceiptViewer.TabIndex = 0;
            // 
            // ReceiptViewer
            // 
            this.AutoScaleDimensions = new SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(1234, 852);
            this.Controls.Add(this.CRReceiptViewer);
            this.Name = "ReceiptViewer";
            this.Text = "ReceiptViewer";
            this.ResumeLayout(false);
        }
    }
}
