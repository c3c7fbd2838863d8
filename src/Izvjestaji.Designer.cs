using eFiscal.Shared.Models;
using ClosedXML;
using ClosedXML.Excel;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using eFiscal.Shared;
using System.Data.Entity;
using System.Security.Policy;
using CrystalDecisions.CrystalReports.Engine;
using eFiscal.Shared.FiscalService;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
        /// <summary>
        /// Stores the per-operator summary checkbox state as the text "True" or "False" in the
        /// settings row for this ENU.
        /// </summary>
        private void checkBox1_CheckedChanged(object sender, EventArgs e)
        {
            FiscalContext context = new FiscalContext(false, false);
            var enuId = App.id;
            // An ENU with no OperatorsSummary row has nothing to store.
            var opSummarySetting = context.fiscSettings.Where(a => a.KEY == "Reports" && a.TYPE == "OperatorsSummary" && a.ENU == enuId).FirstOrDefault();
            if (opSummarySetting != null)
                opSummarySetting.VALUE = operatorsSummary.Checked.ToString();

            try
            {
                context.SaveChanges();
                // App.Set runs only after a successful save; a failed save is reported in a
                // message box and the setting is left unchanged.
                App.Set(false);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        private void excelFile_Click(object sender, EventArgs e)
        {
            FiscalContext context = new FiscalContext(false, false);
            var errors = App.errors;
            string num = App.code;
            // Only the "Svi ENU" entry is copied into enuCode here; any other selection leaves
            // enuCode at whatever value it already held.
            if (cbxEnuSelector.SelectedItem != null && cbxEnuSelector.SelectedItem.ToString() == "Svi ENU")
                enuCode = cbxEnuSelector.SelectedItem.ToString();
            // The ENU filter is evaluated in the database: "Svi ENU" matches every device, an ENU
            // admin matches the exact ENU code, an org admin matches the unit code while excluding
            // combined ENU codes containing "+", and a non-admin matches only its own ENU code.
            var requests = context.fiscRequests.Where(x => !errors.Contains(x.ORG) && x.IKOF != null && x.FIC != null &&
                (enuCode == "Svi ENU" || (adminEnu && x.ENUCODE == enuCode) || (adminOrg && x.ORGJEDCODE == enuCode && !x.ENUCODE.Contains("+")) || (!admin && x.ENUCODE == enuCode)) &&
            DbFunctions.TruncateTime(x.DATUM) >= dtpPocetniDatum.Value.Date && DbFunctions.TruncateTime(x.DATUM) <= dtpKrajnjiDatum.Value.Date).ToList();

            using (XLWorkbook wb = new XLWorkbook())
            {
                IXLWorksheet worksheet = wb.Worksheets.Add("Fiskalizovani racuni");
                // Row 1 holds the headers; i is incremented before each record is written, so the
                // first data row is 2.
                int i = 1;

                worksheet.Cell(i, 1).Value = "JIKR";
                worksheet.Cell(i, 2).Value = "Datum izdavanja";
                worksheet.Cell(i, 3).Value = "Datum fiskalizovanja";
                worksheet.Cell(i, 4).Value = "IKOF računa";
                worksheet.Cell(i, 5).Value = "Ukupna cijena";
                worksheet.Cell(i, 6).Value = "Redni broj";
                worksheet.Cell(i, 7).Value = "Interni redni broj";
                worksheet.Cell(i, 8).Value = "Kod poslovne jedinice";
                worksheet.Cell(i, 9).Value = "ENU kod";
                worksheet.Cell(i, 10).Value = "Referentni IKOF";
                worksheet.Cell(i, 11).Value = "Ime operatera";
                worksheet.Cell(i, 12).Value = "Naziv kupca";
                worksheet.Cell(i, 13).Value = "Tip racuna";
                worksheet.Cell(i, 14).Value = "21% Base";
                worksheet.Cell(i, 15).Value = "21% Tax";
                worksheet.Cell(i, 16).Value = "7% Base";
                worksheet.Cell(i, 17).Value = "7% Tax";
                worksheet.Cell(i, 18).Value = "0% Base";
                worksheet.Cell(i, 19).Value = "0% Tax";
                worksheet.Cell(i, 20).Value = "15% Base";
                worksheet.Cell(i, 21).Value = "15% Tax";
                worksheet.Cell(i, 22).Value = "Revenue centar";

                foreach (var item in requests)
                {
                    i++;
                    // Only Opera-origin rows (IND "O") that are not ORDER rows have their stored
                    // XML request deserialized; this is the one place the export reads the buyer
                    // name from the request payload rather than a column.
                    if (item.STORNO_REF != null && !item.STORNO_REF.Contains("ORDER") && item.IND != null && item.IND == "O")
                    {
                        XmlSerializer ser = new XmlSerializer(typeof(RegisterInvoiceRequest));
                        TextReader reader = new StringReader(item.REQUEST);
                        RegisterInvoiceRequest request = (RegisterInvoiceRequest)ser.Deserialize(reader);
                        // When no operator in App.operators has the request's operator code, the
                        // raw code is written instead of a name.
                        worksheet.Cell(i, 11).Value = (App.operators.Where(a => a.KOD_OPERATORA == request.Invoice.OperatorCode).FirstOrDefault() == null) ? request.Invoice.OperatorCode : App.operators.Where(a => a.KOD_OPERATORA == request.Invoice.OperatorCode).FirstOrDefault().IME_I_PREZIME;
                        if (request.Invoice.Buyer != null)
                        {
                            worksheet.Cell(i, 12).Value = request.Invoice.Buyer.Name;
                        }
                    }
                    else if (item.STORNO_REF != null && item.STORNO_REF.Contains("ORDER") && item.TABLE_NUMBER != null && item.TABLE_NUMBER.Contains("ROOM"))
                    {
                        worksheet.Cell(i, 12).Value = "ORDER ROOM CHARGE";
                    }
                    else if (item.STORNO_REF != null && item.STORNO_REF.Contains("ORDER"))
                    {
                        worksheet.Cell(i, 12).Value = "ORDER";
                    }
                    worksheet.Cell(i, 1).Value = item.FIC;
                    worksheet.Cell(i, 2).Value = item.DATUM_RACUNA;
                    worksheet.Cell(i, 3).Value = item.DATUM;
                    worksheet.Cell(i, 4).Value = item.IKOF;
                    worksheet.Cell(i, 5).Value = item.AMOUNT;
                    worksheet.Cell(i, 6).Value = item.INVNO;
                    worksheet.Cell(i, 7).Value = item.ORGJED;
                    worksheet.Cell(i, 8).Value = item.ORGJEDCODE;
                    worksheet.Cell(i, 9).Value = item.ENUCODE;
                    if (item.CORRECTIVE_REF != null)
                    {
                        worksheet.Cell(i, 10).Value = item.CORRECTIVE_REF;
                    }
                    // This line always runs after the branch above, so column 11 ends up as
                    // USER_NAME and the operator name resolved from the request is overwritten.
                    worksheet.Cell(i, 11).Value = item.USER_NAME;
                    // Summary invoices are labelled by source: IND "M" as MICROS and IND "O" as
                    // OPERA; every other row shows its raw invoice type.
                    if (item.INVTYPE == "SUMMARY" && item.IND == "M")
                    {
                        worksheet.Cell(i, 13).Value = "SUMMARY MICROS";
                    }
                    else if (item.INVTYPE == "SUMMARY" && item.IND == "O")
                    {
                        worksheet.Cell(i, 13).Value = "SUMMARY OPERA";
                    }
                    else
                    {
                        worksheet.Cell(i, 13).Value = item.INVTYPE;
                    }
                    // The tax columns map in a fixed order: A to 21%, B to 7%, C to 0% and D to
                    // 15%, matching the headers in columns 14 to 21.
                    worksheet.Cell(i, 14).Value = item.TAX_A_BASE;
                    worksheet.Cell(i, 15).Value = item.TAX_A;
                    worksheet.Cell(i, 16).Value = item.TAX_B_BASE;
                    worksheet.Cell(i, 17).Value = item.TAX_B;
                    worksheet.Cell(i, 18).Value = item.TAX_C_BASE;
                    worksheet.Cell(i, 19).Value = item.TAX_C;
                    worksheet.Cell(i, 20).Value = item.TAX_D_BASE;
                    worksheet.Cell(i, 21).Value = item.TAX_D;
                    worksheet.Cell(i, 22).Value = item.REV;
                }
                worksheet.Columns().AdjustToContents();
                using (MemoryStream stream = new MemoryStream())
                {
                    wb.SaveAs(stream);
                    byte[] dataArray = stream.ToArray();
                    // The suggested file name is the current local time as yyyyMMddHHmmss, for
                    // example 20240305143007.
                    string fileName = DateTime.Now.Year + DateTime.Now.ToString("MM") + DateTime.Now.ToString("dd") + DateTime.Now.ToString("HH") + DateTime.Now.ToString("mm") + DateTime.Now.ToString("ss");
                    // This is the WPF-style dialog from Microsoft.Win32, whose ShowDialog returns
                    // a nullable bool, so only an explicit true means the user confirmed.
                    Microsoft.Win32.SaveFileDialog sfd = new Microsoft.Win32.SaveFileDialog();
                    sfd.FileName = fileName;
                    sfd.DefaultExt = ".xlsx";
                    sfd.Filter = "Excel documents (.xlsx)|*.xlsx";

                    var result = sfd.ShowDialog();
                    if (result == true)
                    {
                        string path = sfd.FileName;
                        File.WriteAllBytes(path, dataArray);
                        FileInfo fileInfo = new FileInfo(path);
                        // The saved file is opened with its associated application only when it
                        // exists after the write.
                        if (fileInfo.Exists)
                        {
                            System.Diagnostics.Process.Start(path);
                        }
                    }
                }
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            label1 = new Label();
            crystalReportViewer1 = new CrystalDecisions.Windows.Forms.CrystalReportViewer();
            lblKrajnjiDatum = new Label();
            lblPocetniDatum = new Label();
            dtpPocetniDatum = new DateTimePicker();
            lblDatum = new Label();
            dtpDatumKrajDana = new DateTimePicker();
            dtpKrajnjiDatum = new DateTimePicker();
            btnStampaj = new Button();
            pnlIzvjestaji = new Panel();
            operatorsSummary = new CheckBox();
            btnPokreniIzvjestaj = new Button();
            cbxIzvjestaj = new ComboBox();
            label2 = new Label();
            cbxEnuSelector = new ComboBox();
            txtMicrosNo = new TextBox();
            txtFiscalNo = new TextBox();
            lblMicros = new Label();
            lblFiscal = new Label();
            excelFile = new Button();
            cbxMicrosTimes = new CheckBox();
            cbxMicrosSales = new CheckBox();
            pnlIzvjestaji.SuspendLayout();
            SuspendLayout();
            // 
            // label1
            // 
            label1.Font = new Font("Microsoft Sans Serif", 14.25F, FontStyle.Bold, GraphicsUnit.Point);
            label1.Location = new Point(25, 25);
            label1.Name = "label1";
            label1.Size = new Size(298, 24);
            label1.TabIndex = 4;
            label1.Text = "IZVJEŠTAJI O PROMETU";
            label1.TextAlign = ContentAlignment.MiddleCenter;
            // 
            // crystalReportViewer1
            // 
            crystalReportViewer1.ActiveViewIndex = -1;
            crystalReportViewer1.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            crystalReportViewer1.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            crystalReportViewer1.Cursor = Cursors.Default;
            crystalReportViewer1.Location = new Point(344, 8);
            crystalReportViewer1.Name = "crystalReportViewer1";
            crystalReportViewer1.Size = new Size(863, 586);
            crystalReportViewer1.TabIndex = 9;
            crystalReportViewer1.ToolPanelView = CrystalDecisions.Windows.Forms.ToolPanelViewType.None;
            // 
            // lblKrajnjiDatum
            // 
            lblKrajnjiDatum.AutoSize = true;
            lblKrajnjiDatum.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            lblKrajnjiDatum.Location = new Point(3, 102);
            lblKrajnjiDatum.Name = "lblKrajnjiDatum";
            lblKrajnjiDatum.Size = new Size(112, 20);
            lblKrajnjiDatum.TabIndex = 6;
            lblKrajnjiDatum.Text = "Krajnji datum:";
            // 
            // lblPocetniDatum
            // 
            lblPocetniDatum.AutoSize = true;
            lblPocetniDatum.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            lblPocetniDatum.Location = new Point(3, 63);
            lblPocetniDatum.Name = "lblPocetniDatum";
            lblPocetniDatum.Size = new Size(121, 20);
            lblPocetniDatum.TabIndex = 5;
            lblPocetniDatum.Text = "Početni datum:";
            // 
            // dtpPocetniDatum
            // 
            dtpPocetniDatum.CustomFormat = "dd.MM.yyyy.";
            dtpPocetniDatum.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            dtpPocetniDatum.Format = DateTimePickerFormat.Custom;
            dtpPocetniDatum.Location = new Point(140, 58);
            dtpPocetniDatum.Name = "dtpPocetniDatum";
            dtpPocetniDatum.Size = new Size(155, 26);
            dtpPocetniDatum.TabIndex = 2;
            // 
            // lblDatum
            // 
            lblDatum.AutoSize = true;
            lblDatum.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            lblDatum.Location = new Point(3, 63);
            lblDatum.Name = "lblDatum";
            lblDatum.Size = new Size(64, 20);
            lblDatum.TabIndex = 13;
            lblDatum.Text = "Datum:";
            // 
            // dtpDatumKrajDana
            // 
            dtpDatumKrajDana.CustomFormat = "dd.MM.yyyy.";
            dtpDatumKrajDana.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            dtpDatumKrajDana.Format = DateTimePickerFormat.Custom;
            dtpDatumKrajDana.Location = new Point(140, 57);
            dtpDatumKrajDana.Name = "dtpDatumKrajDana";
            dtpDatumKrajDana.Size = new Size(155, 26);
            dtpDatumKrajDana.TabIndex = 12;
            // 
            // dtpKrajnjiDatum
            // 
            dtpKrajnjiDatum.CustomFormat = "dd.MM.yyyy.";
            dtpKrajnjiDatum.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            dtpKrajnjiDatum.Format = DateTimePickerFormat.Custom;
            dtpKrajnjiDatum.Location = new Point(140, 97);
            dtpKrajnjiDatum.Name = "dtpKrajnjiDatum";
            dtpKrajnjiDatum.Size = new Size(155, 26);
            dtpKrajnjiDatum.TabIndex = 3;
            // 
            // btnStampaj
            // 
            btnStampaj.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            btnStampaj.Location = new Point(140, 139);
            btnStampaj.Name = "btnStampaj";
            btnStampaj.Size = new Size(155, 30);
            btnStampaj.TabIndex = 7;
            btnStampaj.Text = "Štampaj";
            btnStampaj.UseVisualStyleBackColor = true;
            btnStampaj.Click += btnStampaj_Click;
            // 
            // pnlIzvjestaji
            // 
            pnlIzvjestaji.AutoSizeMode = System.Windows.Forms.AutoSizeMode.GrowAndShrink;
            pnlIzvjestaji.Controls.Add(operatorsSummary);
            pnlIzvjestaji.Controls.Add(btnPokreniIzvjestaj);
            pnlIzvjestaji.Controls.Add(cbxIzvjestaj);
            pnlIzvjestaji.Controls.Add(btnStampaj);
            pnlIzvjestaji.Controls.Add(label2);
            pnlIzvjestaji.Location = new Point(25, 52);
            pnlIzvjestaji.Name = "pnlIzvjestaji";
            pnlIzvjestaji.Size = new Size(298, 214);
            pnlIzvjestaji.TabIndex = 12;
            // 
            // operatorsSummary
            // 
            operatorsSummary.AutoSize = true;
            operatorsSummary.Location = new Point(2, 148);
            operatorsSummary.Name = "operatorsSummary";
            operatorsSummary.Size = new Size(132, 17);
            operatorsSummary.TabIndex = 13;
            operatorsSummary.Text = "Promet po operaterima";
            operatorsSummary.UseVisualStyleBackColor = true;
            operatorsSummary.CheckedChanged += checkBox1_CheckedChanged;
            // 
            // btnPokreniIzvjestaj
            // 
            btnPokreniIzvjestaj.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            btnPokreniIzvjestaj.Location = new Point(140, 175);
            btnPokreniIzvjestaj.Name = "btnPokreniIzvjestaj";
            btnPokreniIzvjestaj.Size = new Size(155, 30);
            btnPokreniIzvjestaj.TabIndex = 12;
            btnPokreniIzvjestaj.Text = "Pokreni izvještaj";
            btnPokreniIzvjestaj.UseVisualStyleBackColor = true;
            btnPokreniIzvjestaj.Click += btnPokreniIzvjestaj_Click;
            // 
            // cbxIzvjestaj
            // 
            cbxIzvjestaj.DropDownStyle = ComboBoxStyle.DropDownList;
            cbxIzvjestaj.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            cbxIzvjestaj.FormattingEnabled = true;
            cbxIzvjestaj.Items.AddRange(new object[] { "Presjek stanja", "Kraj dana", "Periodični izvještaj", "Prodati artikli", "Fiskalizovani računi", "Nefiskalizovani računi", "Stornirani računi", "PDV promet i vrste plaćanja" });
            cbxIzvjestaj.Location = new Point(140, 15);
            cbxIzvjestaj.Name = "cbxIzvjestaj";
            cbxIzvjestaj.Size = new Size(155, 28);
            cbxIzvjestaj.TabIndex = 10;
            cbxIzvjestaj.SelectedValueChanged += cbxIzvjestaj_SelectedValueChanged;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            label2.Location = new Point(3, 18);
            label2.Name = "label2";
            label2.Size = new Size(75, 20);
            label2.TabIndex = 11;
            label2.Text = "Izvještaj:";
            // 
            // cbxEnuSelector
            // 
            cbxEnuSelector.DropDownStyle = ComboBoxStyle.DropDownList;
            cbxEnuSelector.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            cbxEnuSelector.FormattingEnabled = true;
            cbxEnuSelector.Location = new Point(25, 284);
            cbxEnuSelector.Name = "cbxEnuSelector";
            cbxEnuSelector.Size = new Size(295, 28);
            cbxEnuSelector.TabIndex = 14;
            cbxEnuSelector.Visible = false;
            // 
            // txtMicrosNo
            // 
            txtMicrosNo.AcceptsTab = true;
            txtMicrosNo.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            txtMicrosNo.Location = new Point(110, 333);
            txtMicrosNo.Name = "txtMicrosNo";
            txtMicrosNo.Size = new Size(210, 26);
            txtMicrosNo.TabIndex = 19;
            txtMicrosNo.Visible = false;
            // 
            // txtFiscalNo
            // 
            txtFiscalNo.AcceptsTab = true;
            txtFiscalNo.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            txtFiscalNo.Location = new Point(110, 380);
            txtFiscalNo.Name = "txtFiscalNo";
            txtFiscalNo.Size = new Size(210, 26);
            txtFiscalNo.TabIndex = 20;
            txtFiscalNo.Visible = false;
            // 
            // lblMicros
            // 
            lblMicros.AutoSize = true;
            lblMicros.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point);
            lblMicros.Location = new Point(21, 336);
            lblMicros.Name = "lblMicros";
            lblMicros.Size = new Size(76, 20);
            lblMicros.TabIndex = 21;
            lblMicros.Text = "Interni br.";
            // 
            // lblFiscal
            // 
            lblFiscal.AutoSize = true;
            lblFiscal.Font = new Font("Microsoft Sans Serif", 12F, FontStyle.Regular, GraphicsUnit.Point);
            lblFiscal.Location = new Point(21, 383);
            lblFiscal.Name = "lblFiscal";
            lblFiscal.Size = new Size(84, 20);
            lblFiscal.TabIndex = 22;
            lblFiscal.Text = "Fiskalni br.";
            // 
            // excelFile
            // 
            excelFile.Font = new Font("Microsoft Sans Serif", 12.25F, FontStyle.Regular, GraphicsUnit.Point);
            excelFile.Location = new Point(168, 564);
            excelFile.Name = "excelFile";
            excelFile.Size = new Size(155, 30);
            excelFile.TabIndex = 14;
            excelFile.Text = "Generiši excel";
            excelFile.UseVisualStyleBackColor = true;
            excelFile.Visible = false;
            excelFile.Click += excelFile_Click;
            // 
            // cbxMicrosTimes
            // 
            cbxMicrosTimes.AutoSize = true;
            cbxMicrosTimes.Location = new Point(17, 573);
            cbxMicrosTimes.Name = "cbxMicrosTimes";
            cbxMicrosTimes.Size = new Size(107, 17);
            cbxMicrosTimes.TabIndex = 23;
            cbxMicrosTimes.Text = "Micros Kraj Dana";
            cbxMicrosTimes.UseVisualStyleBackColor = true;
            cbxMicrosTimes.Visible = false;
            // 
            // cbxMicrosSales
            // 
            cbxMicrosSales.AutoSize = true;
            cbxMicrosSales.Location = new Point(17, 540);
            cbxMicrosSales.Name = "cbxMicrosSales";
            cbxMicrosSales.Size = new Size(93, 17);
            cbxMicrosSales.TabIndex = 24;
            cbxMicrosSales.Text = "Micros Promet";
            cbxMicrosSales.UseVisualStyleBackColor = true;
            cbxMicrosSales.Visible = false;
            // 
            // Izvjestaji
            // 
            AutoScaleDimensions = new SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            AutoSize = true;
            ClientSize = new Size(1207, 607);
            Controls.Add(cbxMicrosSales);
            Controls.Add(cbxMicrosTimes);
            Controls.Add(excelFile);
            Controls.Add(lblFiscal);
            Controls.Add(lblMicros);
            Controls.Add(txtFiscalNo);
            Controls.Add(txtMicrosNo);
            Controls.Add(cbxEnuSelector);
            Controls.Add(pnlIzvjestaji);
            Controls.Add(crystalReportViewer1);
            Controls.Add(label1);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "Izvjestaji";
            StartPosition = FormStartPosition.CenterScreen;
            Text = "Izvještaji";
            pnlIzvjestaji.ResumeLayout(false);
            pnlIzvjestaji.PerformLayout();
            ResumeLayout(false);
            PerformLayout();

        }

        /// <summary>
        /// Data shape for the summary reports: header fields plus tax, amount, cash and invoice
        /// breakdowns.
        /// </summary>
        public class XYZReport
        {
            public string Header { get; set; }
            public string Vrsta { get; set; }
            public string Datum { get; set; }
            public string OD { get; set; }
            public string DO { get; set; }
            public string Operator { get; set; }
            public List<Tax> Taxes { get; set; }
            public List<Amount> Amounts { get; set; }
            public List<Cash> Cashes { get; set; }
            public List<Invoice> Invoices { get; set; }

            public class Tax
            {
                public string Stopa { get; set; }
                public int FkPorez { get; set; }
                public decimal Porez { get; set; }
                public decimal Osnovica { get; set; }
                public decimal Promet { get; set; }
            }

            public class Amount
            {
                public string Vrsta { get; set; }
                public string Naziv { get; set; }
                public int Tip { get; set; }
                public decimal Promet { get; set; }
            }

            public class Invoice
            {
                public string Vrsta { get; set; }
                public int Broj { get; set; }
                public decimal Promet { get; set; }
                public decimal Porez { get; set; }
            }

            public class Cash
            {
                public decimal Withdraw { get; set; }
                public decimal Deposit { get; set; }
                public int FiskalniDan { get; set; }
            }
        }

        #endregion
    }
}
