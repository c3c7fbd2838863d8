/*
 * Windows Forms screen where a user picks a report type, sees filter controls for that type, and
 * runs it for the local ENU or, as an admin, for a chosen ENU or business unit. The constructor
 * takes the ENU code from App, sizes the Crystal Reports viewer and trims the report list. For
 * admins it also fills a selector from FiscalContext. setPanel rebuilds the filter panel on every
 * selection change. The run handler parses the selector text back into enuCode and the
 * adminEnu/adminOrg flags before it calls the report method. Two helpers build 42-column text
 * lines.
 */
using ClosedXML.Excel;
using eFiscal.Shared;
using eFiscal.Shared.Models;
using eFiscalTray.Reports;
using ESC_POS_USB_NET;
using ESC_POS_USB_NET.Printer;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using System.Text.RegularExpressions;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
        private string projectFolder;
        /// <summary>
        /// Starts as App.code. The run handler replaces it with the admin selector's choice or
        /// resets it to App.code.
        /// </summary>
        private string enuCode;
        private int enuId;
        /// <summary>
        /// Set only in the constructor, and only when App.admin is true. It gates the selector
        /// parsing in the run handler.
        /// </summary>
        bool admin;
        /// <summary>
        /// True when the admin's last run targeted one ENU entry. Runs by non-admins, or with an
        /// empty selector, do not reset it.
        /// </summary>
        bool adminEnu;
        /// <summary>
        /// True when the admin's last run targeted "Svi ENU" or a "PJ: " business unit. It is
        /// always the opposite of adminEnu whenever the selector is parsed.
        /// </summary>
        bool adminOrg;
        /// <summary>
        /// True only while "Fiskalizovani računi" is selected. setPanel updates it on every
        /// selection.
        /// </summary>
        bool specificCheck;
        List<string> enuList;
        private IContainer components;
        private Label label1;
        private CrystalDecisions.Windows.Forms.CrystalReportViewer crystalReportViewer1;
        private Label lblDatum;
        private DateTimePicker dtpDatumKrajDana;
        private Button btnStampaj;
        private DateTimePicker dtpKrajnjiDatum;
        private Label lblKrajnjiDatum;
        private Label lblPocetniDatum;
        private DateTimePicker dtpPocetniDatum;
        private Panel pnlIzvjestaji;
        private ComboBox cbxIzvjestaj;
        private Label label2;
        private Button btnPokreniIzvjestaj;
        private CheckBox operatorsSummary;
        private ComboBox cbxEnuSelector;
        private TextBox txtMicrosNo;
        private TextBox txtFiscalNo;
        private Label lblMicros;
        private Label lblFiscal;
        private Button excelFile;
        private CheckBox cbxMicrosTimes;
        private CheckBox cbxMicrosSales;

        public Izvjestaji()
        {
            InitializeComponent();
            FiscalContext fc = new FiscalContext();
            projectFolder = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location);
            enuCode = App.code;
            enuId = App.id;
            cbxIzvjestaj.SelectedIndex = 0;
            CultureInfo ci = App.ci;
            // The panel is built here for index 0. Any items added to the report list afterwards
            // do not change it.
            setPanel(this.cbxIzvjestaj.SelectedItem.ToString());
            _ = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).AppSettings.Settings["ADMIN"];
            // The viewer uses the culture from App.ci, so dates and numbers in reports follow it.
            crystalReportViewer1.SetProductLocale(ci.LCID);
            // On narrow screens the viewer leaves 360 pixels for the filter panel and the form
            // opens maximized. For example, a 1024x768 screen gives a 664x718 viewer.
            if (System.Windows.SystemParameters.PrimaryScreenWidth <= 1080)
            {
                this.crystalReportViewer1.Width = (int)(System.Windows.SystemParameters.PrimaryScreenWidth - 360);
                this.crystalReportViewer1.Height = (int)(System.Windows.SystemParameters.PrimaryScreenHeight - 50);
                this.WindowState = FormWindowState.Maximized;
            }
            if (App.hotelCode == "LANTETOR" || App.hotelCode == "WELNEZO3" || App.hotelCode == "ZENVANO" || App.hotelCode == "ELVOVIO" || App.hotelCode == "DRASARO")
            {
                cbxIzvjestaj.Items.Add("Registracija obroka");
            }
            // With no ENU id, meal registration becomes the only report available, replacing the
            // whole list.
            if (App.getENUId() == -1)
            {
                cbxIzvjestaj.Items.Clear();
                cbxIzvjestaj.Items.Add("Registracija obroka");
                cbxIzvjestaj.SelectedIndex = 0;
            }
            if (App.admin)
            {
                this.cbxMicrosTimes.Visible = true;
                this.cbxMicrosSales.Visible = true;
                this.cbxEnuSelector.Visible = true;
                admin = true;
                // ENU ids come from settings rows whose SoftCode value equals the fixed string.
                // Only those ENUs show up in the selector.
                List<int?> enuIds = fc.fiscSettings.Where(a => (a.KEY == "SoftCode" && a.VALUE != null && a.VALUE == "cl141rw453")).Select(a => a.ENU).ToList();
                List<ENU> describedEnus = fc.fiscENU.Where(a => enuIds.Contains(a.ID) && a.DESCR != null && a.HOST != null).ToList();
                // ENUs with a HOST, ordered by ORG, feed the business-unit entries below. Unlike
                // describedEnus, these do not need a DESCR.
                var enus = fc.fiscENU.Where(a => enuIds.Contains(a.ID) && a.HOST != null).ToList().OrderBy(a => a.ORG);
                List<Setting> listasettinga = fc.fiscSettings.Where(a => a.KEY == "IssuerTIN").ToList();
                // "Svi ENU" is always the first entry and the default selection. The run handler
                // treats it as an organisation-wide run.
                cbxEnuSelector.Items.Add("Svi ENU");
                btnStampaj.Visible = false;
                // Entries read "DESCR(CODE)", sorted by description. The run handler takes the
                // code from inside the parentheses.
                foreach (ENU enu in describedEnus.OrderBy(a => a.DESCR))
                {

                    cbxEnuSelector.Items.Add(enu.DESCR + "(" + enu.CODE + ")");
                }
                

                // Each distinct non-empty ORG becomes one "PJ: " entry in ORG order. Distinct
                // keeps the first occurrence, so that order holds.
                foreach (var pj in enus.Where(a => a.ORG != null && a.ORG != "").Select(a=> a.ORG).Distinct())
                {
                    string enuOrg = "";
                    enuOrg = pj;
                    if (!cbxEnuSelector.Items.Contains(enuOrg))
                    {
                        cbxEnuSelector.Items.Add("PJ: " + enuOrg);
                        enuOrg = "";
                    }
                }
                if (cbxEnuSelector.Items.Count > 0)
                {
                    cbxEnuSelector.SelectedIndex = 0;
                }
            }
        }
        /// <summary>
        /// Fills SUMMARY_DATE only for requests whose BROJ_UR starts with four digits, a dash and
        /// one to three digits, for example "2024-7". The date is copied from the stored request
        /// whose IKOF equals that request's SUMMARY_REF; with no such request the date stays as it is.
        /// </summary>
        public void UpdateSummaryDate(List<FiscalRequest> requests)
        {
            using (FiscalContext fc = new FiscalContext())
            {
                DateTime firstDay = new DateTime(DateTime.Now.Year, 1, 1);
                // The pattern has no end anchor, so "2024-15/A" and "2024-1234" both match.
                if (requests.Any(a => a.BROJ_UR != null && Regex.IsMatch(a.BROJ_UR, @"^\d{4}\-\d{1,3}")))
                {
                    foreach (var order in requests.Where(a => a.BROJ_UR != null && Regex.IsMatch(a.BROJ_UR, @"^\d{4}\-\d{1,3}")))
                    {
                        // Each matching request costs its own query for a stored request with the
                        // same IKOF.
                        FiscalRequest otherRequest = fc.fiscRequests.FirstOrDefault(a => a.IKOF != null && a.IKOF == order.SUMMARY_REF);
                        if (otherRequest != null)
                            order.SUMMARY_DATE = otherRequest.DATUM_RACUNA;
						// Runs once per matching request, whether or not a referenced request was
						// found.
						fc.SaveChanges();
                    }
                }
            }
        }

        /// <summary>
        /// Builds one 42-character line with left at the start, after pleft spaces, and right flush
        /// against the end. For example, left "Ukupno" and right "12.50" give "Ukupno", 31 spaces,
        /// then "12.50". If pleft plus left is longer than 42 minus right's length, left is cut
        /// short. right must be at most 42 characters, or the Substring length becomes negative.
        /// </summary>
        string oneline(string left, string right, int pleft = 0, int pright = 0)
        {
            var s = new string(' ', pleft) + left + new string(' ', 42);
            var remaining = 42 - right.Length;
            return s.Substring(0, remaining) + right;
        }

        /// <summary>
        /// Produces a full-width rule of the same 42 columns that oneline fills.
        /// </summary>
        string separator(char chr)
        {
            return new string(chr, 42);
        }

        private void cbxIzvjestaj_SelectedValueChanged(object sender, EventArgs e)
        {
            string item = (sender as ComboBox).SelectedItem.ToString();
            setPanel(item);
        }

        /// <summary>
        /// The panel is emptied first and then refilled for the chosen report. The report selector,
        /// run button and its label are re-added last every time. Controls that are left out stay
        /// on the form but are not shown in the panel.
        /// </summary>
        private void setPanel(string selectedItem)
        {
            this.pnlIzvjestaji.Controls.Clear();
            // "Presjek stanja" takes no date. It gets only the print button and the
            // operators-summary box.
            if (selectedItem == "Presjek stanja")
            {
                if (this.pnlIzvjestaji.Controls.Contains(dtpDatumKrajDana))
                {
                    this.pnlIzvjestaji.Controls.Remove(lblDatum);
                    this.pnlIzvjestaji.Controls.Remove(dtpDatumKrajDana);
                }
                if (this.pnlIzvjestaji.Controls.Contains(dtpPocetniDatum))
                {
                    this.pnlIzvjestaji.Controls.Remove(lblPocetniDatum);
                    this.pnlIzvjestaji.Controls.Remove(dtpPocetniDatum);
                }
                if (this.pnlIzvjestaji.Controls.Contains(dtpKrajnjiDatum))
                {
                    this.pnlIzvjestaji.Controls.Remove(lblKrajnjiDatum);
                    this.pnlIzvjestaji.Controls.Remove(dtpKrajnjiDatum);
                }
                this.pnlIzvjestaji.Controls.Add(this.btnStampaj);
                this.pnlIzvjestaji.Controls.Add(operatorsSummary);
            }
            else if(selectedItem == "Kraj dana")
            {
                if (this.pnlIzvjestaji.Controls.Contains(dtpPocetniDatum))
                {
                    this.pnlIzvjestaji.Controls.Remove(lblPocetniDatum);
                    this.pnlIzvjestaji.Controls.Remove(dtpPocetniDatum);
                }
                if (this.pnlIzvjestaji.Controls.Contains(dtpKrajnjiDatum))
                {
                    this.pnlIzvjestaji.Controls.Remove(lblKrajnjiDatum);
                    this.pnlIzvjestaji.Controls.Remove(dtpKrajnjiDatum);
                }
                this.pnlIzvjestaji.Controls.Add(lblDatum);
                this.pnlIzvjestaji.Controls.Add(dtpDatumKrajDana);
                this.pnlIzvjestaji.Controls.Add(this.btnStampaj);
                this.pnlIzvjestaji.Controls.Add(operatorsSummary);
            }
            else if (selectedItem == "Registracija obroka")
            {
                this.pnlIzvjestaji.Controls.Remove(dtpDatumKrajDana);
                this.pnlIzvjestaji.Controls.Remove(operatorsSummary);
                this.pnlIzvjestaji.Controls.Remove(btnPokreniIzvjestaj);
                pnlIzvjestaji.Controls.Add(this.btnStampaj);
                pnlIzvjestaji.Controls.Add(this.lblPocetniDatum);
                pnlIzvjestaji.Controls.Add(this.dtpPocetniDatum);
                pnlIzvjestaji.Controls.Add(this.lblKrajnjiDatum);
                pnlIzvjestaji.Controls.Add(this.dtpKrajnjiDatum);
            }
            else
            {
                // Every other report gets a start and end date. Only "Periodični izvještaj" also
                // gets the print button.
                if (selectedItem == "Periodični izvještaj")
                {
                    this.pnlIzvjestaji.Controls.Add(this.btnStampaj);
                }
                else
                {
                    if (this.pnlIzvjestaji.Controls.Contains(this.btnStampaj))
                    {
                        this.pnlIzvjestaji.Controls.Remove(this.btnStampaj);
                        this.pnlIzvjestaji.Controls.Remove(operatorsSummary);
                    }

                }
                if (this.pnlIzvjestaji.Controls.Contains(dtpDatumKrajDana))
                {
                    this.pnlIzvjestaji.Controls.Remove(lblDatum);
                    this.pnlIzvjestaji.Controls.Remove(dtpDatumKrajDana);
                }
                this.pnlIzvjestaji.Controls.Add(lblPocetniDatum);
                this.pnlIzvjestaji.Controls.Add(dtpPocetniDatum);
                this.pnlIzvjestaji.Controls.Add(lblKrajnjiDatum);
                this.pnlIzvjestaji.Controls.Add(dtpKrajnjiDatum);
            }
            // The fiscal and Micros number boxes show only for "Fiskalizovani računi". The Excel
            // button follows the same rule, but only for admins.
            if (selectedItem == "Fiskalizovani računi")
            {
                this.txtFiscalNo.Visible = true;
                this.txtMicrosNo.Visible = true;
                this.lblFiscal.Visible = true;
                this.lblMicros.Visible = true;
				specificCheck = true;
                if (App.admin)
                {
                    this.excelFile.Visible = true;
                }
            }
            else
            {
                this.txtFiscalNo.Visible = false;
                this.txtMicrosNo.Visible = false;
                this.lblFiscal.Visible = false;
                this.lblMicros.Visible = false;
                specificCheck = false;
                if (App.admin)
                {
                    this.excelFile.Visible = false;
                }
            }
            this.pnlIzvjestaji.Controls.Add(this.cbxIzvjestaj);
            this.pnlIzvjestaji.Controls.Add(this.btnPokreniIzvjestaj);
            this.pnlIzvjestaji.Controls.Add(this.label2);
            // The checkbox is reset from App.operatorsSummary each time, so any manual change is
            // lost when the report type changes.
            this.operatorsSummary.Checked = App.operatorsSummary;
        }

        /// <summary>
        /// The selector is read only for admins with a non-blank entry. Otherwise the run falls
        /// back to the local App.code.
        /// </summary>
        private void btnPokreniIzvjestaj_Click(object sender, EventArgs e)
        {
            string selectedItem = this.cbxIzvjestaj.SelectedItem.ToString();
            if (admin == true && cbxEnuSelector.SelectedItem != null && cbxEnuSelector.SelectedItem.ToString().Trim() != "")
            {
                enuCode = cbxEnuSelector.SelectedItem.ToString();
                {
                    // The prefix check ignores case. For example, "PJ: Centar" becomes "Centar",
                    // while "Svi ENU" stays as it is.
                    if (enuCode.ToUpper().StartsWith("PJ:") || enuCode == "Svi ENU")
                    {
                        adminOrg = true;
                        adminEnu = false;
                        if (enuCode != "Svi ENU")
                        {
                            // Keeps everything after the colon of a "PJ: " entry, without the
                            // space added in the constructor.
                            enuCode = enuCode.Substring(enuCode.IndexOf(":")+1).Trim();
                        }
                    }
                    else
                    {
                        adminEnu = true;
                        adminOrg = false;
                        // Takes exactly ten characters after "(". For example, "Kasa
                        // 1(ab123cd456)" gives "ab123cd456". This relies on entries built as
                        // "DESCR(CODE)" with ten-character codes.
                        enuCode = enuCode.Substring(enuCode.IndexOf('(') + 1, 10);
                    }
                }
            }
            else
            {
                enuCode = App.code;
            }
            // Report names must match the combo box item texts exactly, including diacritics.
            switch (selectedItem)
            {
                case "Prodati artikli":
                    IzvjestajProdatiArtikliFE();
                    break;
                case "Fiskalizovani računi":
                    IzvjestajFiskalizovaniRacuniProMaxUltra();
                    break;
                case "Nefiskalizovani računi":
                    IzvjestajNefiskalizovaniRacuni();
                    break;
                case "Stornirani računi":
                    IzvjestajStorniraniRacuni();
                    break;
                case "PDV promet i vrste plaćanja":
                    IzvjestajPdvPrometVrstePlacanja();
                    break;
                case "Registracija obroka":
                    IzvjestajRegistracijaObrokaReport();
                    break;
                default:
                    // Anything not listed above, such as "Kraj dana", goes through the XYZ
                    // methods. Admin runs that are not for a single ENU always use
                    // IzvjestajXYZReportData. Otherwise, with the Micros times box cleared, the FE
                    // variant runs first and any exception falls back to IzvjestajXYZReportData.
                    if (App.admin && !adminEnu)
                    {
                        IzvjestajXYZReportData(selectedItem);
                    }
                    else if(!cbxMicrosTimes.Checked)
                    {
                        try
                        {
                            IzvjestajXYZReportDataFE(selectedItem);
                        }
                        catch (Exception)
                        {
                            IzvjestajXYZReportData(selectedItem);
                        }
                    }
                    else
                    {
                        IzvjestajXYZReportData(selectedItem);
                    }
                        break;
            }
        }
    }
}
