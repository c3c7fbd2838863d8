/*
 * Lets an operator enter a receipt number and fiscalize that receipt from rows in the Oracle
 * "fiskalizacija" data. On load the text box is filled by MaxRacun with the highest bill number
 * found in the FiscalDbContext database. The button or the Enter key starts FiskalizujRacun, which
 * reads the input and validates it. It then loads and checks the receipt rows, nets opposite
 * lines, and either sends the receipt through ReceiptFiscalization.FiscalizeReceipt or rebuilds
 * missing fiscal data for requests that already hold a FIC. Settings such as hotelCode, appType,
 * code and deposit are read from the static App class. When FiskalizujRacun reaches its end, it
 * starts two background threads: one for void requests and one for summary links.
 */
using eFiscal.Shared;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscalTray.Fiscalization;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace eFiscalTray
{
    /// <summary>
    /// Dialog that keeps no receipt state between runs: every operation reads the text box again
    /// and opens its own FiscalContext.
    /// </summary>
    public class Fiskalizuj : Form
    {
        public Fiskalizuj()
        {
            InitializeComponent();
            // Runs after InitializeComponent on purpose, so this title with the ENU name replaces
            // the designer's "Fiskalizacija" text.
            this.Text = "Fiskalizuj (ENU: " + App.name + ")";
        }

        /// <summary>
        /// Standard designer disposal; components is only disposed when the call comes from
        /// Dispose() and the container was created.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. The fiscalize button goes to btnFiscalize_Click_1, the cancel button to
        /// btnOdustani_Click_1, the text box to the TextChanged, KeyDown and KeyPress handlers, and
        /// Load to Fiskalizacija_Load.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblReceiptNumber = new System.Windows.Forms.Label();
            this.btnFiscalize = new System.Windows.Forms.Button();
            this.txtReceiptNumber = new System.Windows.Forms.TextBox();
            this.btnOdustani = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblReceiptNumber
            // 
            this.lblReceiptNumber.AutoSize = true;
            this.lblReceiptNumber.Location = new System.Drawing.Point(16, 20);
            this.lblReceiptNumber.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblReceiptNumber.Name = "lblReceiptNumber";
            this.lblReceiptNumber.Size = new System.Drawing.Size(85, 17);
            this.lblReceiptNumber.TabIndex = 5;
            this.lblReceiptNumber.Text = "Broj računa:";
            this.lblReceiptNumber.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
            // 
            // btnFiscalize
            // 
            this.btnFiscalize.Location = new System.Drawing.Point(236, 64);
            this.btnFiscalize.Margin = new System.Windows.Forms.Padding(4);
            this.btnFiscalize.Name = "btnFiscalize";
            this.btnFiscalize.Size = new System.Drawing.Size(73, 44);
            this.btnFiscalize.TabIndex = 4;
            this.btnFiscalize.Text = "Fiskalizuj";
            this.btnFiscalize.UseVisualStyleBackColor = false;
            this.btnFiscalize.Click += new System.EventHandler(this.btnFiscalize_Click_1);
            // 
            // txtReceiptNumber
            // 
            this.txtReceiptNumber.Location = new System.Drawing.Point(177, 16);
            this.txtReceiptNumber.Margin = new System.Windows.Forms.Padding(4);
            this.txtReceiptNumber.Name = "txtReceiptNumber";
            this.txtReceiptNumber.Size = new System.Drawing.Size(213, 23);
            this.txtReceiptNumber.TabIndex = 3;
            this.txtReceiptNumber.TextChanged += new System.EventHandler(this.txtReceiptNumber_TextChanged);
            this.txtReceiptNumber.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtReceiptNumber_KeyDown);
            this.txtReceiptNumber.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txtReceiptNumber_KeyPress);
            // 
            // btnOdustani
            // 
            this.btnOdustani.Location = new System.Drawing.Point(317, 64);
            this.btnOdustani.Margin = new System.Windows.Forms.Padding(4);
            this.btnOdustani.Name = "btnOdustani";
            this.btnOdustani.Size = new System.Drawing.Size(73, 44);
            this.btnOdustani.TabIndex = 6;
            this.btnOdustani.Text = "Odustani";
            this.btnOdustani.UseVisualStyleBackColor = false;
            this.btnOdustani.Click += new System.EventHandler(this.btnOdustani_Click_1);
            // 
            // Fiskalizuj
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(409, 116);
            this.Controls.Add(this.btnOdustani);
            this.Controls.Add(this.lblReceiptNumber);
            this.Controls.Add(this.btnFiscalize);
            this.Controls.Add(this.txtReceiptNumber);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Fiskalizuj";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Fiskalizacija";
            this.Load += new System.EventHandler(this.Fiskalizacija_Load);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        /// <summary>
        /// Button path: logs the click, registers a cash deposit for today if none exists and
        /// automatic deposits are on, then runs the full fiscalization.
        /// </summary>
        private void btnFiscalize_Click_1(object sender, EventArgs e)
        {
            App.Log(DateTime.Now.ToString() + ":Click", txtReceiptNumber.Text);

            var autoDeposit = App.autoDeposit;
            var deposit = App.deposit;
            // The single & evaluates Depozit.Unesen() even when autoDeposit is false. The result
            // of this registration is not inspected here; FiskalizujRacun checks the deposit again
            // for the receipt's own date and stops if that fails.
            if (!Depozit.Unesen() & autoDeposit)
            {
                FiscalMethods.RegisterCashDeposit(Opera.CashDeposit(deposit));
            }
            
            FiskalizujRacun();
        }

        private void btnOdustani_Click(object sender, EventArgs e)
        {
            Close();
        }

        private void txtReceiptNumber_KeyPress(object sender, KeyPressEventArgs e)
        {
        }

        /// <summary>
        /// Keeps the fiscalize button disabled while the box is empty or only whitespace. Setting
        /// the text in Fiskalizacija_Load also fires this, so "-1" leaves it enabled.
        /// </summary>
        private void txtReceiptNumber_TextChanged(object sender, EventArgs e)
        {
            btnFiscalize.Enabled = !string.IsNullOrWhiteSpace(txtReceiptNumber.Text);
        }

        /// <summary>
        /// Returns the highest bill number as text, read from the first connection string named
        /// "FiscalDbContext". Opera reads BILL_NO from FINANCIAL_TRANSACTIONS, filtered by resort
        /// when a hotel code is set. Niss reads max(racun) from fiskalizacija. If the first attempt
        /// throws, the catch block runs a second query that also requires tc_group='PAYMENT'.
        /// Exceptions from that second attempt go to the caller.
        /// </summary>
        public string MaxRacun()
        {
            try
            {
                foreach (ConnectionStringSettings connectionString in ConfigurationManager.ConnectionStrings)
                {
                    // Default when the reader yields no row; declared per connection string but
                    // only returned for the matching one.
                    var result = "-1";
                    if (connectionString.Name == "FiscalDbContext")
                    {
                        using (var con = new Oracle.ManagedDataAccess.Client.OracleConnection(connectionString.ConnectionString))
                        {
                            con.Open();

                            var sql = "";
                            var cmd = con.CreateCommand();

                            // With an app type other than Opera or Niss, sql stays empty, so
                            // ExecuteReader throws and control moves to the catch block.
                            if(App.appType == App.AppType.Opera)
                            {
                                if (App.hotelCode != null && App.hotelCode != "")
                                {
                                    sql = "select max(BILL_NO) from FINANCIAL_TRANSACTIONS where resort is not null and resort = :hotelCode";
                                    // The hotel code is bound as the :hotelCode parameter, not
                                    // concatenated into the SQL.
                                    cmd.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("hotelCode", App.hotelCode));
                                }
                                else
                                {
                                    sql = "select max(BILL_NO) from FINANCIAL_TRANSACTIONS";
                                }
                            }
                            else if(App.appType == App.AppType.Niss)
                            {
                                sql = "select max(racun) from fiskalizacija";
                            }
                            
                            cmd.CommandText = sql;

                            // max() produces a single row, so the loop reads at most one value.
                            // GetString(0) treats the column as text.
                            var opreader = cmd.ExecuteReader();

                            while (opreader.Read())
                            {
                                result = opreader.GetString(0);
                            }

                            con.Close();
                        }
                        // Returning inside the name check means later entries with the same name
                        // are never queried.
                        return result;
                    }
                }
            }
            catch (Exception ex)
            {
                // Logs the outer and inner messages, then repeats the lookup with a query limited
                // to PAYMENT transactions.
                App.Log("MaxRacun Exception :" + ex.Message);
                if (ex.InnerException != null)
                {
                    App.Log("MaxRacun Exception :" + ex.InnerException.Message);
                }
                foreach (ConnectionStringSettings connectionString in ConfigurationManager.ConnectionStrings)
                {
                    var result = "-1";
                    if (connectionString.Name == "FiscalDbContext")
                    {
                        using (var con = new Oracle.ManagedDataAccess.Client.OracleConnection(connectionString.ConnectionString))
                        {
                            con.Open();
                            var sql = "";
                            var cmd = con.CreateCommand();

                            if (App.appType == App.AppType.Opera)
                            {
                                if (App.hotelCode != null && App.hotelCode != "")
                                {
                                    // Same as the first Opera query plus the tc_group='PAYMENT'
                                    // filter.
                                    sql = "select max(BILL_NO) from FINANCIAL_TRANSACTIONS where resort is not null and resort = :hotelCode and tc_group is not null and tc_group='PAYMENT'";
                                    cmd.Parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("hotelCode", App.hotelCode));
                                }
                                else
                                {
                                    sql = "select max(BILL_NO) from FINANCIAL_TRANSACTIONS where tc_group is not null and tc_group='PAYMENT'";
                                }
                            }
                            else if (App.appType == App.AppType.Niss)
                            {
                                sql = "select max(racun) from fiskalizacija";
                            }

                            cmd.CommandText = sql;

                            var opreader = cmd.ExecuteReader();

                            while (opreader.Read())
                            {
                                result = opreader.GetString(0);
                            }

                            con.Close();
                        }
                        return result;
                    }
                }
            }
            // Reached only when no connection string is named "FiscalDbContext". int.Parse in
            // Fiskalizacija_Load then throws and the user sees the error message.
            return "none";
        }
        /// <summary>
        /// Prefills the box with the latest bill number so the operator normally only presses
        /// Enter.
        /// </summary>
        private void Fiskalizacija_Load(object sender, EventArgs e)
        {
            FiscalContext db = new FiscalContext(false);
            var start = $"{DateTime.Now} - Load";
            int max = -1;
            try
            {
                // For example, "1523" becomes 1523. "none", or an exception thrown by MaxRacun,
                // leaves max at -1 and shows the error box.
                max = int.Parse(MaxRacun());
            }
            catch(Exception ex)
            {
                App.Log("FiskalizacijaLoad Exception :" + ex.Message);
                if (ex.InnerException != null)
                {
                    App.Log("FiskalizacijaLoad Exception :" + ex.InnerException.Message);
                }
                MessageBox.Show("Došlo je do greške pri određivanju broja za fiskalizaciju.");
            }
            // Always writes a value, "-1" on failure, which the operator must overwrite.
            txtReceiptNumber.Text = max.ToString();
            txtReceiptNumber.Focus();
            App.Log(start, max.ToString());
            App.Log($"{DateTime.Now} - Load number", max.ToString());
        }

        private System.ComponentModel.IContainer components;
        /// <summary>
        /// The label and text box are public fields, so code outside the form can reach them; the
        /// buttons are private.
        /// </summary>
        public Label lblReceiptNumber;
        private Button btnFiscalize;
        public TextBox txtReceiptNumber;
        private Button btnOdustani;

        /// <summary>
        /// Wired to the Odustani button; closes the dialog without fiscalizing.
        /// </summary>
        private void btnOdustani_Click_1(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// Main flow, in this order: parse input (or take the void path), block numbers already
        /// started on another ENU, load rows, check amounts, date and deposit, reject mixed buyers,
        /// reconcile Niss payments, net negative lines, apply discounts, claim the number in
        /// fiscMisc, then send or repair. Every failed check shows a message and returns before
        /// anything is sent.
        /// </summary>
        void FiskalizujRacun()
        {
            // Divisor for the Niss payment check. When totals differ, every row's amounts are
            // halved once and compared again.
            int count = 2;

            // This context is used for all checks and writes, and is also captured by the first
            // background thread started at the end.
            var db = new FiscalContext(false);

            #region validacija

            var now = DateTime.Now;
            App.Log(now.ToString() + ":Fiskalizuj", txtReceiptNumber.Text);

            // Needed even though the button is disabled for empty text, because the Enter key
            // calls this method directly.
            if (string.IsNullOrWhiteSpace(txtReceiptNumber.Text))
            {
                MessageBox.Show("Unesite broj računa!");
                return;
            }

            // Input is either "number" or "number/reservation". The first form leaves zwin at -1,
            // which later means "any reservation". Anything else is refused with a message.
            int broj = -1; // broj racuna - npr 27 ako je "27/3"
            int zwin = -1; // broj rezervacije - npr 3 ako je "27/3"
            // A leading or trailing "S" means void, not fiscalize. The void needs the
            // Fiscalization/OperaVoid setting as a password and confirmation through
            // AdministratorskaLozinka. Every outcome of this branch returns without fiscalizing.
            if (txtReceiptNumber.Text.ToUpper().StartsWith("S") || txtReceiptNumber.Text.ToUpper().EndsWith("S"))
            {
                Setting voidPassword = db.fiscSettings.FirstOrDefault(a => a.KEY == "Fiscalization" && a.TYPE == "OperaVoid");
                if (voidPassword != null && voidPassword.VALUE != null && voidPassword.VALUE != "")
                {
                    using (AdministratorskaLozinka passwordDialog = new AdministratorskaLozinka() { password = voidPassword.VALUE })
                    {
                        passwordDialog.ShowDialog();
                        if (passwordDialog.success == true)
                        {

                            StornoModel reverse = new StornoModel();
                            // Removes every S or s, not only the marker, so "S123" becomes "123".
                            reverse.toBeVoided = txtReceiptNumber.Text.Replace("S", "").Replace("s", "");
                            reverse.checkNo = -1;
                            // Only the exact string "OK" counts as success and closes the form. A
                            // non-empty other result is shown as an error, and an empty or null
                            // result shows nothing.
                            string result = MutualMethods.StornoChecks(new List<StornoModel> { reverse }, "", true);
                            if (result == "OK")
                            {
                                MessageBox.Show("Račun je uspješno storniran.", "Storniranje računa", MessageBoxButtons.OK, MessageBoxIcon.Information);
                                Close();
                            }
                            else
                            {
                                if (result != null && result != "")
                                {
                                    MessageBox.Show(result, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                                }
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Ne postoji lozinka za Opera void.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }
            else if (txtReceiptNumber.Text.Contains("/"))
            {
                // Splits at the first '/'. "27/3" gives broj 27 and zwin 3. "27/" fails because
                // the empty part is not a number, and "27/3/1" fails because "3/1" is not a
                // number.
                if (!int.TryParse(txtReceiptNumber.Text.Substring(0, txtReceiptNumber.Text.IndexOf('/')), out broj) || !int.TryParse(txtReceiptNumber.Text.Substring(txtReceiptNumber.Text.IndexOf('/') + 1), out zwin))
                {
                    MessageBox.Show("Broj računa nije ispravan!", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            else if (!int.TryParse(txtReceiptNumber.Text, out broj))
            {
                MessageBox.Show("Broj računa nije ispravan!", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // zwinString is compared with the string column ORG. When zwin is -1, the zwin == -1
            // test in the query makes that comparison irrelevant.
            var ci = App.ci;
            var zwinString = zwin.ToString(ci);
            var enuCode = App.code;
            var hotelCode = App.hotelCode;
            // Finds current-year requests for this number that another ENU has started. ORGJED is
            // matched when it is set and INVNO otherwise. Each such request has an IKOF, is not
            // yet fiscalized, has a nonzero INVNO, IND "O" or "F", an ENU code without '+', the
            // same reservation if one was given, and the same hotel unless no hotel is configured.
            var otherEnu = db.fiscRequests.Where(a => a.DATUM_RACUNA.Year == DateTime.Now.Year && ((a.ORGJED == null && a.INVNO == broj) || (a.ORGJED != null && a.ORGJED == broj)) && a.ENUCODE != enuCode && a.IKOF != null && a.INVNO != null && a.INVNO != 0 && a.FISCALIZED == false && (zwin == -1 || a.ORG == zwinString) && (!a.ENUCODE.Contains("+")) && (a.IND == "O" || a.IND == "F") && (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null));

            if (otherEnu.Any())
            {
                // Runs otherEnu.FirstOrDefault() as a new query each time to name the ENU that
                // holds the receipt.
                var otherEnuRecord = db.fiscENU.Where(a => a.CODE == otherEnu.FirstOrDefault().ENUCODE).FirstOrDefault();
                MessageBox.Show($"Fiskalizacija ovog računa je započeta na drugom ENU. {otherEnu.FirstOrDefault().ID} {Environment.NewLine}{otherEnuRecord.DESCR}({otherEnuRecord.CODE})", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var autoDeposit = App.autoDeposit;
            var deposit = App.deposit;

            string query = "";
            var parameters = new List<object>();
            // When hotelCode is set, the query filters by hotel and ignores zwin. The number is
            // interpolated directly because int.TryParse has already forced it to an integer.
            if (App.hotelCode != null && App.hotelCode != "")
            {
                // Only this variant selects trxno, and only this variant passes a bind parameter
                // to SqlQuery.
                query = $"select trxno, zwin_id, id, id1, racun_br, ind, kod_operator, kupac, pib, adresa, grad, drzava, sifra_usluge, opis_usluge, grupa_usluge, vrsta_placanja, kolicina, cijena_bruto, bruto, neto, pdv, manuelno, datum_izdavanja, datum, storno from fiskalizacija where racun_br = {broj} and HOTELCODE = :hotelCode";
                parameters.Add(new Oracle.ManagedDataAccess.Client.OracleParameter("hotelCode", App.hotelCode));
            }
            else if (zwin == -1)
            {
                query = $"select zwin_id, id, id1, racun_br, ind, kod_operator, kupac, pib, adresa, grad, drzava, sifra_usluge, opis_usluge, grupa_usluge, vrsta_placanja, kolicina, cijena_bruto, bruto, neto, pdv, manuelno, datum_izdavanja, datum, storno from fiskalizacija where racun_br = {broj}";
            }
            else
            {
                query = $"select zwin_id, id, id1, racun_br, ind, kod_operator, kupac, pib, adresa, grad, drzava, sifra_usluge, opis_usluge, grupa_usluge, vrsta_placanja, kolicina, cijena_bruto, bruto, neto, pdv, manuelno, datum_izdavanja, datum, storno from fiskalizacija where racun_br = {broj} and zwin_id = {zwin}";
            }

            now = DateTime.Now;
            App.Log(now.ToString() + ":Start", txtReceiptNumber.Text);
            List<Fiskalizacija> rows = new List<Fiskalizacija>();
            try
            {
                // SqlQuery maps result columns by name onto Fiskalizacija. Any database error is
                // shown and stops the run.
                rows = db.Database.SqlQuery<Fiskalizacija>(query, parameters.ToArray()).ToList();
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.Message);
                return;
            }

            if (rows.Count == 0 || !rows.Any())
            {
                MessageBox.Show("Ne postoje fiskalni podaci o ovom računu. " + Environment.NewLine + "Molimo provjerite da li je upisana adresa na profilu kupca ovog računa.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // PDV "P" marks payment lines. A receipt made only of payments has nothing to
            // fiscalize.
            if (rows.All(a => a.PDV != null && a.PDV == "P") && rows.Count > 0)
            {
                MessageBox.Show("Račun sadrži samo plaćanja i ne treba da se fiskalizuje.", $"Račun {txtReceiptNumber.Text}");
                return;
            }

            // On a credit note (STORNO "CREDITN#"), lines with payment type "D" are changed to
            // "R". This lets them take part in the netting and sign handling that only look at "R"
            // lines.
            if (rows.Any(a => a.STORNO != null && a.STORNO == "CREDITN#"))
            {
                foreach (Fiskalizacija item in rows.Where(a => a.VRSTA_PLACANJA == "D"))
                {
                    item.VRSTA_PLACANJA = "R";
                }
            }

            // Without any payment line there is nothing to balance the items, which the message
            // ties to a zero total.
            if (!rows.Any(a => a.PDV == "P"))
            {
                MessageBox.Show("Molimo provjerite da li je ovom računu iznos 0.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // invDate becomes the receipt date unless the receipt is over 2 days old. Example:
            // today is the 10th and the receipt is from the 7th, a 3-day difference, so it is
            // blocked unless olderThan48 is set, and if allowed invDate stays today. A receipt
            // from the 8th (2 days) gives invDate = the 8th.
            now = DateTime.Now;
            DateTime invDate = now.Date;
            var date = rows.FirstOrDefault(a => a.DATUM.HasValue).DATUM.Value;
            DateTime newDate = date.Date;
            if ((invDate - newDate).TotalDays > 2)
            {
                if (!App.olderThan48)
                {
                    MessageBox.Show("Račun nije moguće fiskalizovati jer je prošlo više od 2 dana od njegovog izdavanja.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }
            }
            else
            {
                invDate = newDate;
            }

            // The deposit must exist for invDate. With autoDeposit, an INITIAL deposit is
            // registered for that date and a failed response stops the run. Without autoDeposit, a
            // missing deposit also stops the run.
            if (!Depozit.Unesen(invDate) & autoDeposit)
            {
                if (!FiscalMethods.RegisterCashDeposit(Opera.CashDeposit(deposit, CashDepositOperationSType.INITIAL, invDate)).Success)
                {
                    MessageBox.Show("Neuspješna registracija depozita!");
                    return;
                }
            }
            else if (!Depozit.Unesen(invDate))
            {
                MessageBox.Show("Molimo unesite dnevni depozit.");
                return;
            }

            #endregion validacija

            #region rowsIfAll

            // Keeps the unprocessed rows as loaded. They are passed to FiscalizeReceipt next to
            // the filtered and netted rows.
            List<Fiskalizacija> all = new List<Fiskalizacija>(rows);

            now = DateTime.Now;
            App.Log(now.ToString() + ":Sql", txtReceiptNumber.Text);

            bool large = false;

            // More than one (KUPAC, ADRESA) pair always ends the run. Only when the rows also span
            // several reservations is a list shown, after dropping reservations that already have
            // a request with a FIC. With one reservation the method returns without a message.
            if (rows.Select(a => new { a.KUPAC, a.ADRESA }).Distinct().Count() > 1)
            {
                if (rows.Select(a => new { a.ZWIN_ID }).Distinct().Count() > 1)
                {
                    foreach (var zwinId in rows.Select(a => a.ZWIN_ID).Distinct())
                    {
                        string zwinTmp = zwinId.Value.ToString(ci);
                        if (db.fiscRequests.Any(a => a.FIC != null && a.ORG == zwinTmp))
                        {
                            rows = rows.Where(a => !(a.ZWIN_ID == zwinId.Value)).ToList();
                        }
                    }
                    var buyers = rows.Select(o => new { o.ZWIN_ID, o.KUPAC }).Distinct().OrderBy(o => o.ZWIN_ID).ThenBy(o => o.KUPAC).ToList();
                    var display = string.Join(Environment.NewLine, buyers.Select(o => $"{o.ZWIN_ID} - {o.KUPAC}"));
                    MessageBox.Show($"Racun ima vise od jednog kupca, molimo ispravite.{Environment.NewLine}{display}", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
                return;
            }

            #endregion rowsIfAll

            #region logic

            #region otherZpos

            // Niss only: sums ZPOS amounts in document groups 900–960 for the first row's
            // reservation and compares the total with the receipt's payment lines. Example:
            // payments 200 and ZPOS 100 means all amounts are halved to 100 and accepted. If they
            // still differ, the user is told to close the open windows. A query exception is shown
            // but the run continues.
            if (App.appType == App.AppType.Niss)
            {
                query = $"select sum(ZPOS.ZPOS_SUMUPAMOUNT) from zpos, zdco, zdcg where zpos_zwin_id = {rows.FirstOrDefault().ZWIN_ID} and zpos_zdco_id = ZDCO.ZDCO_ID and ZDCO.ZDCO_ZDCG_ID = ZDCG.ZDCG_ID and ZDCG.ZDCG_SHORTDESC in ('900', '910', '920', '930', '940', '950', '960')";

                try
                {
                    var otherZpos = db.Database.SqlQuery<decimal>(query).FirstOrDefault();

                    decimal? paymentsTotal = rows.Where(a => a.PDV == "P").Sum(a => a.CIJENA_BRUTO);

                    if (otherZpos != paymentsTotal)
                    {
                        foreach (var item in rows)
                        {
                            // The halving stays on the rows when the second comparison matches, so
                            // the halved amounts are what gets fiscalized.
                            item.CIJENA_BRUTO = item.CIJENA_BRUTO / count;
                            item.BRUTO = item.BRUTO / count;
                            item.NETO = item.NETO / count;
                        }

                        paymentsTotal = rows.Where(a => a.PDV == "P").Sum(a => a.CIJENA_BRUTO);
                        if (otherZpos != paymentsTotal)
                        {
                            MessageBox.Show($"Molimo zatvorite sve prozore u Fideliu vezane za ovaj račun pa fiskalizujte isti." + string.Format("{0}{1} - {2}", Environment.NewLine, otherZpos.ToString(App.ci), rows.Where(a => a.PDV == "P").Sum(a => a.CIJENA_BRUTO)));
                            return;
                        }
                    }
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                }
            }

            #endregion otherZpos

            // Rows are counted after the buyer check and the Niss adjustment but before netting.
            if (rows.Count > 700)
            {
                large = true;
            }

            // Sum of the payment lines. Its sign picks which netting branch runs; a null sum
            // counts as non-negative.
            decimal? avans = rows.Where(a => a.PDV == "P").Sum(a => a.CIJENA_BRUTO);

            // On a non-negative-payment receipt, each negative line is netted against a line with
            // the same service code and PDV. An exact opposite removes both lines. A larger
            // positive line is merged with it by GroupFiskalizacijaRows. Otherwise all lines with
            // that code and PDV are grouped, and zero-price results are dropped.
            if (rows.Any(a => a.BRUTO < 0 && a.VRSTA_PLACANJA == "R") && !(avans < 0))
            {
                now = DateTime.Now;
                App.Log(now.ToString() + ":Negative items", txtReceiptNumber.Text);

                // Snapshot of the negative lines. Lines removed while netting earlier items can
                // still come up here, and List.Remove on a missing line does nothing.
                List<Fiskalizacija> items = rows.Where(a => a.BRUTO < 0).ToList();

                foreach (Fiskalizacija item in items)
                {
                    // Exact opposite, for example -50 against 50 with the same code and PDV: both
                    // lines are removed.
                    if (rows.Any(a => a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.BRUTO == (item.BRUTO * -1) && a.PDV == item.PDV))
                    {
                        Fiskalizacija counterpart = rows.Where(a => a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.BRUTO == (item.BRUTO * -1) && a.PDV == item.PDV).FirstOrDefault();
                        rows.Remove(counterpart);
                        rows.Remove(item);
                    }
                    else if (rows.Any(a => a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.BRUTO >= (item.BRUTO * -1) && a.PDV == item.PDV))
                    {
                        // The >= test and the > selection differ only on equality, which the
                        // exact-opposite branch has already handled. Example: -30 against 100
                        // sends both lines to GroupFiskalizacijaRows, and its result is added
                        // back.
                        Fiskalizacija counterpart = rows.Where(a => a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.BRUTO > (item.BRUTO * -1) && a.PDV == item.PDV).FirstOrDefault();
                        rows.Remove(counterpart);
                        rows.Remove(item);
                        List<Fiskalizacija> lines = new List<Fiskalizacija>
                        {
                            counterpart,
                            item
                        };
                        lines = Opera.GroupFiskalizacijaRows(lines);
                        rows.AddRange(lines);
                    }
                    else
                    {
                        // No single line covers the negative amount, so every line with that code
                        // and PDV is regrouped. Grouped lines with a zero price are dropped.
                        List<Fiskalizacija> lines = rows.Where(a => a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.PDV == item.PDV).ToList();
                        lines = Opera.GroupFiskalizacijaRows(lines);
                        rows = rows.Where(a => !(a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.PDV == item.PDV)).ToList();
                        rows.AddRange(lines.Where(a => a.CIJENA_BRUTO != 0));
                    }
                }
            }
            else if (rows.Any(a => a.BRUTO > 0 && a.VRSTA_PLACANJA == "R") && avans < 0)
            {
                List<Fiskalizacija> items = rows.Where(a => a.BRUTO > 0).ToList();

                foreach (Fiskalizacija item in items)
                {
                    if (rows.Any(a => a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.BRUTO == (item.BRUTO * -1) && a.PDV == item.PDV))
                    {
                        Fiskalizacija counterpart = rows.Where(a => a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.BRUTO == (item.BRUTO * -1) && a.PDV == item.PDV).FirstOrDefault();
                        rows.Remove(counterpart);
                        rows.Remove(item);
                    }
                    else if (rows.Any(a => a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.BRUTO <= (item.BRUTO * -1) && a.PDV == item.PDV))
                    {
                        Fiskalizacija counterpart = rows.Where(a => a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.BRUTO < (item.BRUTO * -1) && a.PDV == item.PDV).FirstOrDefault();
                        rows.Remove(counterpart);
                        rows.Remove(item);
                        List<Fiskalizacija> lines = new List<Fiskalizacija>
                        {
                            counterpart,
                            item
                        };
                        lines = Opera.GroupFiskalizacijaRows(lines);
                        rows.AddRange(lines);
                    }
                    else
                    {
                        List<Fiskalizacija> lines = rows.Where(a => a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.PDV == item.PDV).ToList();
                        lines = Opera.GroupFiskalizacijaRows(lines);
                        rows = rows.Where(a => !(a.SIFRA_USLUGE == item.SIFRA_USLUGE && a.PDV == item.PDV)).ToList();
                        rows.AddRange(lines);
                    }
                }
            }

            // Netting can cancel every line, in which case the number is reported as not existing.
            if (rows.FirstOrDefault() != null)
            {
                var ind = rows.FirstOrDefault().IND;
                var type = Opera.ReceiptType(rows);

                #region invoiceId

                // Reservation id of the first row, used as ORG when matching requests. A null
                // ZWIN_ID makes .Value throw, which falls back to "1".
                string id = "1";
                try
                {
                    id = rows.FirstOrDefault().ZWIN_ID.Value.ToString(App.ci);
                }
                catch (Exception)
                {
                    id = "1";
                }

                #endregion invoiceId

                now = DateTime.Now;
                App.Log(now.ToString() + ":Type", txtReceiptNumber.Text);

                // For receipt types 4 and 5, "R" lines get a negative quantity and a positive
                // price. For example, KOLICINA 2 and CIJENA_BRUTO -10 become -2 and 10.
                if (type == 4 || type == 5)
                {
                    foreach (Fiskalizacija item in rows.Where(a => a.VRSTA_PLACANJA == "R"))
                    {
                        item.KOLICINA = Math.Abs(item.KOLICINA.Value) * -1;
                        item.CIJENA_BRUTO = Math.Abs(item.CIJENA_BRUTO.Value);
                    }
                }
                // Counts payment lines whose STORNO starts, before a space or a U+0001 character,
                // with a GUID. More than one such advance payment is refused.
                if (rows.Count(a => a.PDV == "P" && a.STORNO != null && Guid.TryParse(a.STORNO.Split(' ', '\u0001').FirstOrDefault(), out _)) > 1)
                {
                    MessageBox.Show("Račun sadrži više od jednog avansnog plaćanja!", $"Račun {broj}", MessageBoxButtons.OK, MessageBoxIcon.Error);
                    return;
                }

                // A null result from the discount step ends the run without a message from this
                // method.
                rows = Opera.PopustiProMaxUltra(rows);

                now = DateTime.Now;
                App.Log(now.ToString() + ":Rabat", txtReceiptNumber.Text);

                if (rows == null)
                {
                    return;
                }

                // Issue year of the receipt. Requests from that year or the current year count as
                // matches.
                int godinaIzdavanja = rows.Where(b => b.DATUM.HasValue).FirstOrDefault().DATUM.Value.Year;

                // fiscMisc rows of TYPE "OPERA" record which ENU (RESERVATION = App.code, MEALS =
                // App.name) claimed this number. A missing claim is inserted and insert errors are
                // ignored. A claim by another ENU stops the run and names that ENU. The hotel
                // filter is skipped only when hotelCode is null; an empty code must match an empty
                // PLACEHOLDER1.
                if (!db.fiscMisc.Any(a => a.TYPE == "OPERA" && a.PLACEHOLDER4 == broj && (App.hotelCode == null || a.PLACEHOLDER1 == App.hotelCode)))
                {
                    try
                    {
                        FiscalMisc misc = new FiscalMisc()
                        {
                            DATUM = DateTime.Now,
                            TYPE = "OPERA",
                            MEALS = App.name,
                            PLACEHOLDER1 = App.hotelCode,
                            PLACEHOLDER4 = broj,
                            RESERVATION = App.code

                        };
                        db.fiscMisc.Add(misc);
                        db.SaveChanges();
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                if (db.fiscMisc.Any(a => a.TYPE == "OPERA" && a.PLACEHOLDER4 == broj && a.RESERVATION != App.code && (App.hotelCode == null || a.PLACEHOLDER1 == App.hotelCode)))
                {
                    var old = db.fiscMisc.Where(a => a.TYPE == "OPERA" && a.PLACEHOLDER4 == broj && a.RESERVATION != App.code && (App.hotelCode == null || a.PLACEHOLDER1 == App.hotelCode)).FirstOrDefault();
                    MessageBox.Show($"Postoji pokušaj fiskalizacije ovog računa na {old.MEALS}!");
                    return;
                }

                // The outer test asks whether a request for this number, reservation and year
                // already has a FIC with no ERROR; if so the receipt counts as already fiscalized.
                // The inner test drops the ERROR condition: no FIC at all means a fresh send, and
                // otherwise the repair branch runs.
                if (!db.fiscRequests.Any(x => (x.IND == "O" || x.IND == "F") && ((x.ORGJED == null && x.INVNO == broj) || (x.ORGJED != null && x.ORGJED == broj)) && (x.DATUM_RACUNA.Year == godinaIzdavanja || x.DATUM_RACUNA.Year == DateTime.Now.Year) && x.ORG == id && x.FIC != null && x.ERROR == null && x.ORDERS == false && (hotelCode == null || hotelCode == "" || x.HOTELCODE == hotelCode)))
                {
                    if (!db.fiscRequests.Any(x => (x.IND == "O" || x.IND == "F") && ((x.ORGJED == null && x.INVNO == broj) || (x.ORGJED != null && x.ORGJED == broj)) && (x.DATUM_RACUNA.Year == godinaIzdavanja || x.DATUM_RACUNA.Year == DateTime.Now.Year) && x.ORG == id && x.FIC != null && x.ORDERS == false && (hotelCode == null || hotelCode == "" || x.HOTELCODE == hotelCode)))
                    {
                        now = DateTime.Now;
                        App.Log(now.ToString() + ":Check ready", txtReceiptNumber.Text);

                        ReceiptFiscalization.FiscalizeReceipt(rows, all, ind, type, broj, large, null);

                        now = DateTime.Now;
                        App.Log(now.ToString() + ":Check sent", txtReceiptNumber.Text);
                    }
                    else
                    {
                        var code = App.code;
                        var serializer = App.serializer;
                        // Repair pass over this ENU's requests that have a FIC for the number. If
                        // FiscalData already exists for the IKOF, the first errored request only
                        // has its ERROR moved to TABLE_NUMBER. Otherwise FiscalData is rebuilt
                        // from the stored request XML and the ERROR is moved to GROUP_CODE.
                        foreach (var fisc in db.fiscRequests.Where(a => a.ORGJED != null && a.ORGJED == broj && a.FIC != null && a.ENUCODE == code).ToList())
                        {
                            if (db.fiscData.Any(a => a.IKOF == fisc.IKOF))
                            {
                                var withError = db.fiscRequests.Where(x => (x.IND == "O" || x.IND == "F") && ((x.ORGJED == null && x.INVNO == broj) || (x.ORGJED != null && x.ORGJED == broj)) && (x.DATUM_RACUNA.Year == godinaIzdavanja || x.DATUM_RACUNA.Year == DateTime.Now.Year) && x.ORG == id && x.FIC != null && x.ERROR != null && x.ORDERS == false && (hotelCode == null || hotelCode == "" || x.HOTELCODE == hotelCode)).FirstOrDefault();
                                if (withError != null)
                                {
                                    withError.TABLE_NUMBER = withError.ERROR;
                                    withError.ERROR = null;
                                    db.SaveChanges();
                                }
                            }
                            else
                            {
                                // The stored REQUEST XML is read back with the shared App
                                // serializer to recover the URL and invoice fields.
                                var invoice = serializer.Deserialize(new StringReader(fisc.REQUEST)) as RegisterInvoiceRequest;

                                QRCoder.QRCodeGenerator qrGenerator = new QRCoder.QRCodeGenerator();
                                // QR code of the verification URL at error-correction level M,
                                // drawn with 5 pixels per module and stored as PNG bytes.
                                QRCoder.QRCodeData qrCodeData = qrGenerator.CreateQrCode(invoice.URL, QRCoder.QRCodeGenerator.ECCLevel.M);
                                QRCoder.QRCode qrCode = new QRCoder.QRCode(qrCodeData);
                                Bitmap qrCodeImage = qrCode.GetGraphic(5);
                                byte[] qrPng = null;
                                using (MemoryStream ms = new MemoryStream())
                                {
                                    qrCodeImage.Save(ms, System.Drawing.Imaging.ImageFormat.Png);
                                    qrPng = ms.ToArray();
                                }

                                FiscalData data = db.fiscData.Create();
                                data.IKOF = fisc.IKOF;
                                // The FIC with hyphens removed and in upper case, for example
                                // "ab-12" becomes "AB12".
                                data.JIKR = fisc.FIC.Replace("-", string.Empty).ToUpper();
                                data.QR = qrPng;
                                data.INVNO = invoice.Invoice.InvOrdNum;
                                data.IND = fisc.IND;
                                data.LINK = invoice.URL;
                                data.DATUM_RACUNA = invoice.Invoice.IssueDateTime;
                                data.OPERATOR = invoice.Invoice.OperatorCode;
                                data.BROJ_RACUNA = invoice.Invoice.InvNum;
                                data.HOTELCODE = fisc.HOTELCODE;

                                // INVID comes from ORGJED for Niss, and for Opera unless the
                                // invoice has an ORDER payment method, which gives -1. Micros uses
                                // MICROS_NO. Any other type parses MICROS_ID, and failures are
                                // appended to INVID.txt in the working directory.
                                if (App.appType == App.AppType.Niss)
                                {
                                    data.INVID = fisc.ORGJED.Value;
                                }
                                else if (App.appType == App.AppType.Opera)
                                {
                                    if (!invoice.Invoice.PayMethods.Any(a => a.Type == PaymentMethodTypeSType.ORDER))
                                    {
                                        data.INVID = fisc.ORGJED.Value;
                                    }
                                    else
                                    {
                                        data.INVID = -1;
                                    }
                                }
                                else
                                {
                                    if (App.appType == App.AppType.Micros)
                                    {
                                        try
                                        {
                                            data.INVID = invoice.MICROS_NO;
                                        }
                                        catch (Exception ex)
                                        {
                                            File.AppendAllText("INVID.txt", ex.Message + "\n");
                                        }
                                    }
                                    else
                                    {
                                        try
                                        {
                                            data.INVID = int.Parse(invoice.MICROS_ID);
                                        }
                                        catch (Exception ex)
                                        {
                                            File.AppendAllText("INVID.txt", ex.Message + "\n");
                                        }
                                    }
                                }
                                db.fiscData.Add(data);
                                db.SaveChanges();

                                MessageBox.Show("Računu je dodijeljen QR kod.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Information);

                                var withError = db.fiscRequests.Where(x => (x.IND == "O" || x.IND == "F") && ((x.ORGJED == null && x.INVNO == broj) || (x.ORGJED != null && x.ORGJED == broj)) && (x.DATUM_RACUNA.Year == godinaIzdavanja || x.DATUM_RACUNA.Year == DateTime.Now.Year) && x.ORG == id && x.FIC != null && x.ERROR != null && x.ORDERS == false && (hotelCode == null || hotelCode == "" || x.HOTELCODE == hotelCode)).FirstOrDefault();
                                if (withError != null)
                                {
                                    withError.GROUP_CODE = withError.ERROR;
                                    withError.ERROR = null;
                                    db.SaveChanges();
                                }
                            }
                        }
                    }
                }
                else
                {
                    MessageBox.Show("Račun nije moguće fiskalizovati jer je već fiskalizovan.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                }
            }
            else { MessageBox.Show("Račun sa ovim brojem ne postoji.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error); }

            #endregion logic

            // Runs only when the method reaches its end, including the "already fiscalized" and
            // "does not exist" paths. It voids "C" requests with status "ADMIN STORNO" and a FIC
            // on this ENU that are not yet VOIDED, and shows a message box from this thread for
            // each failure. It uses the outer db context.
            new System.Threading.Thread(new ThreadStart(() =>
            {
                if (db.fiscRequests.Any(a => a.IND != null && a.IND == "C" && a.STATUS != null && a.STATUS == "ADMIN STORNO" && a.FIC != null && a.ENUCODE == App.code))
                {
                    // VOIDED is filtered in memory after ToList, and checked again before each
                    // void call.
                    foreach (var item in db.fiscRequests.Where(a => a.IND == "C" && a.STATUS == "ADMIN STORNO" && a.FIC != null && a.ENUCODE == App.code).ToList().Where(a => a.VOIDED == false))
                    {
                        if (item.VOIDED == false)
                        {
                            var result = FiscalMethods.StornoCheck(item);
                            if (result != null)
                            {
                                if (result.Success == false)
                                {
                                    MessageBox.Show($"Račun {item.IKOF} sa iznosom {item.AMOUNT} nije storniran! {Environment.NewLine}{result.Error}.");
                                }
                            }
                        }
                    }
                }
            })).Start();
            // Uses its own context. It picks summary invoices with a FIC from the last month whose
            // amount exceeds the sum of their linked non-subsequent order requests. Each request
            // named in a summary's IIC references then gets SUMMARY_REF and SUMMARY_DATE set from
            // that summary, and changes are saved after each request.
            new System.Threading.Thread(new ThreadStart(() =>
            {

                using (var tmpDb = new FiscalContext(false))
                {
                    var start = DateTime.Now;
                    var monthAgo = start.AddMonths(-1);
                    var summaries = tmpDb.fiscRequests.Where(summary => summary.INVTYPE == "SUMMARY" && summary.FIC != null && summary.DATUM_RACUNA > monthAgo).Where(summary => summary.AMOUNT > tmpDb.fiscRequests.Where(detail => detail.SUBSEQUENT == false && detail.SUMMARY_REF == summary.IKOF && detail.ORDERS == true).Sum(detail => detail.AMOUNT)).Select(summary => summary).ToList();
                    foreach (var item in summaries)
                    {
                        var request = MutualMethods.DeserializeRequest(item);
                        var refs = request.Invoice.IICRefs;
                        for (int i = 0; i < refs.Length; i++)
                        {
                            var iicRef = refs[i];
                            foreach (var order in tmpDb.fiscRequests.Where(a => a.IKOF == iicRef.IIC))
                            {
                                order.SUMMARY_REF = item.IKOF;
                                order.SUMMARY_DATE = item.DATUM_RACUNA;
                                tmpDb.SaveChanges();
                            }
                        }
                    }
                }
            })).Start();
        }

        /// <summary>
        /// Enter runs FiskalizujRacun directly, without the today's-deposit step of the button
        /// handler; the deposit for the receipt date is still checked inside.
        /// </summary>
        private void txtReceiptNumber_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Return)
            {
                FiskalizujRacun();
            }
        }
    }
}
