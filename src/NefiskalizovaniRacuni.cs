/*
 * Shows a dialog grid of invoices that have a stored fiscalization request but were never
 * fiscalized, and lets the user resend each one from its button. For file-based and ERP app types
 * it also lists source files that have no recorded attempt. The constructor fixes the `requests`
 * query for the current ENU code, RefreshData fills the grid from that query and from the folders,
 * and dataGridView1_CellClick passes the clicked row to FiscalizeRow. Database rows are resent by
 * deserializing their stored XML and marking it as a subsequent delivery after a technical error,
 * through FiskalizujRed; file and JSON rows are rebuilt into new requests and sent through
 * Fiskalizuj. Only the "Greska" cell text tells the two kinds apart, and the hidden IKOF cell
 * holds an IKOF, a file path or raw JSON.
 */
using eFiscal.Shared;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscal.Shared.Fiscal;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using eFiscalTray.Printing;

namespace eFiscalTray
{
    /// <summary>
    /// RefreshData fills cells by index and FiscalizeRow reads them by column name, so the column
    /// order set in InitializeComponent (number, error, IKOF, date, button, check box) must stay as
    /// it is.
    /// </summary>
    public class NefiskalizovaniRacuni : Form
    {
        /// <summary>
        /// One context serves the listing queries, the duplicate checks for files and the lookups
        /// made while fiscalizing, and it lives as long as the form.
        /// </summary>
        private FiscalContext db;
        /// <summary>
        /// Deferred query: each read in RefreshData runs against db again, and removing a
        /// fiscalized row narrows it with an extra Where rather than re-running it.
        /// </summary>
        private IQueryable<FiscalRequest> requests;
        private PrintReceipt printReceipt;

        /// <summary>
        /// Every database query in this form filters on this code, taken from App.code at
        /// construction.
        /// </summary>
        private string enuCode = "";
        private string enuName = "";
        private int enuId = -1;
        private string seller = "";

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewTextBoxColumn BrojRacuna;
        private System.Windows.Forms.DataGridViewTextBoxColumn Greska;
        private System.Windows.Forms.DataGridViewTextBoxColumn IKOF;
        private System.Windows.Forms.DataGridViewTextBoxColumn Datum;
        private System.Windows.Forms.DataGridViewButtonColumn Fiskalizacija;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Select;

        public NefiskalizovaniRacuni()
        {
            db = new FiscalContext(false, false);
            enuCode = App.code;
            enuId = App.id;
            this.InitializeComponent();

            seller = App.company;
            enuName = "";
            // A company string with a semicolon makes the ENU description be looked up in
            // App.enus. App.enus must then hold an entry with this code, because DESCR is read
            // from the result without a null check.
            if (seller.Contains(';'))
            {
                var enu = App.enus.Where(a => a.CODE == enuCode).FirstOrDefault();
                enuName = enu.DESCR;
            }

            // The two print-and-basic types list every unfiscalized request that has an IKOF and a
            // non-zero amount, whether or not a FIC is set, with no ordering and no 100-row limit.
            // RefreshData never rebuilds this query for them.
            if (App.appType == App.AppType.PRINTANDBASIC || App.appType == App.AppType.PRINTANDBASICINVOICEONLY) { 
                this.requests = from a in db.fiscRequests where a.ENUCODE == this.enuCode && a.IKOF != null && a.AMOUNT != 0 && a.FISCALIZED != true  select a;
            }
            else {
                // All other types keep only requests without a FIC, ordered by invoice date with
                // the newest first and cut to 100.
                this.requests =
                (from a in db.fiscRequests
                 where
                a.ENUCODE == this.enuCode &&
                 a.FIC == null &&
                 a.IKOF != null &&
                 a.AMOUNT != 0 &&
                 a.FISCALIZED != true
                 select a).OrderByDescending(a => a.DATUM_RACUNA).Take(100);
            }

            // initial is true, so RefreshData skips its narrowing branch and fills the grid.
            this.RefreshData(true);
        }

        /// <summary>
        /// Only a click on the button column of a data row sends anything. Any other click,
        /// including one on the header (RowIndex -1), still refreshes the list.
        /// </summary>
        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
            if (e.ColumnIndex == dataGridView1.Columns["Fiskalizacija"].Index && e.RowIndex >= 0)
            {
                bool autoDeposit = App.autoDeposit;
                decimal deposit = App.deposit;

                // When the daily deposit is not yet entered and auto-deposit is on, the
                // App.deposit amount is registered first, and the row is not sent if that
                // registration fails.
                if (Depozit.Unesen() == false && autoDeposit == true)
                {
                    if (FiscalMethods.RegisterCashDeposit(Opera.CashDeposit(deposit, 0)).Success)
                    {
                        this.FiscalizeRow(e.RowIndex);
                    }
                }
                else
                {
                    this.FiscalizeRow(e.RowIndex);
                }
            }

            // With no arguments this takes the full path: it rebuilds the query for non-print
            // types and redraws the whole grid.
            this.RefreshData();
        }

        /// <summary>
        /// Called with initial false and an IKOF, it only narrows the requests query and returns
        /// without touching the grid, so the caller must already have removed that row. Otherwise
        /// it clears the grid and adds one row per distinct INVNO from requests, then CSV file rows
        /// for the file types, then JSON rows for ERP.
        /// </summary>
        private void RefreshData(bool initial = false, string ikofToBeRemoved = null)
        {
            if (!initial && ikofToBeRemoved != null)
            {
                // The filter stacks onto the existing query. For non-print types the next full
                // refresh replaces the query anyway.
                requests = requests.Where(a => a.IKOF != ikofToBeRemoved);
                return;
            }else if (App.appType != App.AppType.PRINTANDBASIC && App.appType != App.AppType.PRINTANDBASICINVOICEONLY){
                // A full refresh lists at most the 100 newest database requests that have an IKOF
                // but no FIC, have a non-zero amount and are not marked fiscalized; the two
                // print-and-basic app types keep the list the constructor built for them.
                this.requests = from a in db.fiscRequests
                                where
                                a.AMOUNT != 0 &&
                                a.ENUCODE == this.enuCode &&
                                a.FIC == null &&
                                a.IKOF != null &&
                                a.FISCALIZED == false
                                select a;
                // Ordering happens before Take so that the 100 kept rows are the newest by invoice
                // date.
                this.requests = requests.OrderByDescending(a => a.DATUM_RACUNA).Take(100);
            }
            this.dataGridView1.Rows.Clear();
            // Grouping by INVNO turns several attempts for the same invoice into one grid row.
            foreach(Nullable<int> invoiceNumber in this.requests.Select(x => x.INVNO).Distinct())
            {
                // The attempt with the latest DATUM is shown, so the error column reflects the
                // last try. Each group runs its own database query.
                var entry = this.requests.OrderByDescending(a => a.DATUM).Where(x => x.INVNO == invoiceNumber).First();
                DataGridViewRow dataGridViewRow = new DataGridViewRow();
                dataGridViewRow.CreateCells(this.dataGridView1);
                // The number column shows ORGJED when it is set and falls back to INVNO.
                dataGridViewRow.Cells[0].Value = ((entry.ORGJED == null) ? entry.INVNO : entry.ORGJED);
                dataGridViewRow.Cells[1].Value = (Opera.TranslateError(entry.ERROR, null));
                // FiscalizeRow later uses this hidden IKOF to find the stored request.
                dataGridViewRow.Cells[2].Value = (entry.IKOF);
                dataGridViewRow.Cells[3].Value = (entry.DATUM_RACUNA.ToString("dd.MM.yyyy. HH:mm:ss"));
                DataGridViewButtonCell dataGridViewButtonCell = new DataGridViewButtonCell();
                dataGridViewButtonCell.Value = "Fiskalizuj";
                // Only the caption is copied; the button column draws the cell as a button.
                dataGridViewRow.Cells[4].Value = dataGridViewButtonCell.Value;
                this.dataGridView1.Rows.Add(dataGridViewRow);
            }

            // File-based types also scan App.fileFolder for CSV files that were never sent.
            if(App.appType == App.AppType.FILE || App.appType == App.AppType.LOCALFILE || App.appType == App.AppType.SPAREFILE)
            {
                DirectoryInfo dir = new DirectoryInfo(App.fileFolder);
                FileInfo[] fileInfo = dir.GetFiles("*.csv");
                var code = App.code;
                foreach (FileInfo item in fileInfo)
                {
                    // Files created more than 31 days ago, and the two check files named here, are
                    // skipped.
                    if(((TimeSpan)(DateTime.Now - item.CreationTime)).TotalDays > 31 || item.Name == "check_5507.csv" || item.Name == "check_5508.csv")
                    {
                        continue;
                    }
                    var fileName = item.FullName;
                    List<SpasoftItem> all = null;
                    // A file that cannot be read is skipped silently, so one bad file does not
                    // stop the listing.
                    try
                    {
                        all = SpasoftItem.readFile(fileName);
                    }
                    catch (Exception ex)
                    {
                        continue;
                    }

                    // Files without bill lines, or that contain any ORDER payment line, are not listed.
                    if (all.Count == 0 || all.Any(a => a.PAYMENT_TYPE == "ORDER")) { continue; }

                    SpasoftItem first = all.FirstOrDefault();
                    var invID = first.INV_ID.ToString();
                    var invNo = first.INV_NO;

                    // A file is listed only if no database request matches it. The first check
                    // looks for a request whose ORG equals the file's INV_ID and whose ORGJED is
                    // set; the second looks for a request with no ORG and the same INVNO. Both
                    // checks also require the same ENU code and invoice year. Example: a file with
                    // INV_ID 42 stays hidden once this ENU has a request from the same year with
                    // ORG "42" and any ORGJED.
                    if (!db.fiscRequests.Any(a => a.ORG != null && a.ORGJED != null && a.ORG == invID && a.DATUM_RACUNA.Year == first.INV_DATE.Year && a.ENUCODE == code))
                    {
                        if (!db.fiscRequests.Any(a => a.ORG == null && a.INVNO == invNo && a.DATUM_RACUNA.Year == first.INV_DATE.Year && a.ENUCODE == code))
                        {
                            DataGridViewRow fileRow = new DataGridViewRow();
                            fileRow.CreateCells(dataGridView1);
                            fileRow.Cells[0].Value = (first.INV_NO);
                            // FiscalizeRow compares the error cell with this exact text to treat a
                            // row as file-based, so the two strings must match.
                            fileRow.Cells[1].Value = ("Nema registrovanog pokušaja fiskalizacije.");
                            // For file rows the hidden IKOF cell holds the full file path instead
                            // of an IKOF.
                            fileRow.Cells[2].Value = (fileName);
                            fileRow.Cells[3].Value = (first.INV_DATE.ToString("dd.MM.yyyy. HH:mm:ss"));
                            var fileButtonCell = new DataGridViewButtonCell();
                            fileButtonCell.Value = "Fiskalizuj";
                            fileRow.Cells[4].Value = fileButtonCell.Value;
                            dataGridView1.Rows.Add(fileRow);
                        }
                    }
                }
            }

            // For ERP, text files with an underscore in their name in a fixed folder are parsed as
            // JSON invoice requests. If that folder cannot be listed, the method returns with only
            // the rows already added.
            if(App.appType == App.AppType.ERP)
            {
                DirectoryInfo dir = new DirectoryInfo("C:\\Intel\\");
                FileInfo[] fileInfo = null;
                try { fileInfo = dir.GetFiles("*.txt"); } catch (Exception ex) { return; }
                var code = App.code;
                foreach (FileInfo item in fileInfo)
                {
                    var fileName = item.FullName;
                    if(fileName.Contains("_"))
                    {
                        // Any failure while reading, parsing or checking a file drops only that
                        // file from the list.
                        try{
                            string contents = File.ReadAllText(fileName);
                            // The body starts at the first '{'. trailing is the index of '}' in
                            // the text returned by Micros.Reverse and is subtracted from the
                            // length; with reversed text, that index counts the characters after
                            // the last '}'. Example: "ab{x}\n" has its first brace at 2 and
                            // trailing 1, so the length is 6-1-2=3, which gives "{x}".
                            int trailing = Micros.Reverse(contents).IndexOf('}');
                            contents = contents.Substring(contents.IndexOf('{'), contents.Length - (trailing) - contents.IndexOf('{'));

                            var inv = JsonConvert.DeserializeObject<RegisterInvoiceRequest>(contents);
                            var invID = inv.MICROS_ID;
                            var invNo = inv.MICROS_NO;

                            // This uses the same two-step duplicate check as CSV files, matching
                            // on MICROS_ID and MICROS_NO and on the year of IssueDateTime.
                            if (!db.fiscRequests.Any(a => a.ORG != null && a.ORGJED != null && a.ORG == invID && a.DATUM_RACUNA.Year == inv.Invoice.IssueDateTime.Year && a.ENUCODE == code))
                            {
                                if (!db.fiscRequests.Any(a => a.ORG == null && a.INVNO == invNo && a.DATUM_RACUNA.Year == inv.Invoice.IssueDateTime.Year && a.ENUCODE == code))
                                {
                                    DataGridViewRow fileRow = new DataGridViewRow();
                                    fileRow.CreateCells(dataGridView1);
                                    fileRow.Cells[0].Value = (invNo);
                                    fileRow.Cells[1].Value = ("Nema registrovanog pokušaja fiskalizacije.");
                                    // For ERP rows the hidden cell holds the extracted JSON, which
                                    // FiscalizeRow deserializes again.
                                    fileRow.Cells[2].Value = (contents);
                                    fileRow.Cells[3].Value = (inv.Invoice.IssueDateTime.ToString("dd.MM.yyyy. HH:mm:ss"));
                                    var fileButtonCell = new DataGridViewButtonCell();
                                    fileButtonCell.Value = "Fiskalizuj";
                                    fileRow.Cells[4].Value = fileButtonCell.Value;
                                    dataGridView1.Rows.Add(fileRow);
                                }
                            }
                        }catch(Exception e){}
                    }
                }
            }
        }

        /// <summary>
        /// The error cell text picks the path. File and JSON rows build a fresh request and go
        /// through Fiskalizuj. Database rows resend their stored XML request through FiskalizujRed
        /// as a subsequent delivery.
        /// </summary>
        private void FiscalizeRow(int rowIndex)
        {
            if (this.dataGridView1.Rows[rowIndex].Cells["Greska"].Value?.ToString() == "Nema registrovanog pokušaja fiskalizacije.")
            {
                try
                {
                    var content = this.dataGridView1.Rows[rowIndex].Cells["IKOF"].Value.ToString();
                    RegisterInvoiceRequest request = null;
                    if(App.appType == App.AppType.ERP)
                    {
                        request = JsonConvert.DeserializeObject<RegisterInvoiceRequest>(content);
                        request.Storno_ref = "RESEND";
                    }
                    else
                    {
                        if(content.EndsWith(".txt"))
                        {
                            return;
                        }
                        List<SpasoftItem> model = SpasoftItem.readFile(content);
                        request = SpasoftItem.CreateRegisterInvoiceRequest(model, this.db, true);
                    }

                    // For LOCALFILE, one dialog per payment method asks for its type. Each dialog
                    // also overwrites the invoice type and buyer, so the values from the last
                    // dialog are the ones kept.
                    if (App.appType == App.AppType.LOCALFILE)
                    {
                        foreach (PayMethodType payMethod in request.Invoice.PayMethods)
                        {
                            using (var form = new QUASANIXPayment(payMethod.Amt))
                            {
                                form.StartPosition = FormStartPosition.CenterScreen;
                                form.BringToFront();
                                form.ShowDialog();
                                payMethod.Type = form.paymentMethodType;
                                request.Invoice.TypeOfInv = form.InvoiceSType;
                                request.Invoice.Buyer = form.buyer;
                            }
                        }
                    }

                    // A corrective invoice needs its fiscalized original (one with a FIC), found
                    // by the IIC reference. If none is found, reading REQUEST throws and the outer
                    // catch shows the message. The send is refused unless both invoices have no
                    // buyer, or both have buyers with equal, non-null Name and IDNum. Example: an
                    // original without a buyer and a correction with one are refused.
                    if (request.Invoice.InvType == InvoiceTSType.CORRECTIVE)
                    {
                        FiscalRequest originalRequest = this.db.fiscRequests.Where(a => a.IKOF == request.Invoice.CorrectiveInv.IICRef && a.FIC != null).FirstOrDefault<FiscalRequest>();
                        XmlSerializer serializer = new XmlSerializer(typeof(RegisterInvoiceRequest));
                        string input = originalRequest.REQUEST;
                        RegisterInvoiceRequest registerInvoiceRequest;
                        using (StringReader stringReader = new StringReader(input))
                        {
                            registerInvoiceRequest = (RegisterInvoiceRequest)serializer.Deserialize(stringReader);
                        }
                        if ((registerInvoiceRequest.Invoice.Buyer != null || request.Invoice.Buyer != null) && (registerInvoiceRequest.Invoice.Buyer == null || request.Invoice.Buyer == null || registerInvoiceRequest.Invoice.Buyer.Name == null || request.Invoice.Buyer.Name == null || registerInvoiceRequest.Invoice.Buyer.IDNum == null || request.Invoice.Buyer.IDNum == null || !(registerInvoiceRequest.Invoice.Buyer.Name == request.Invoice.Buyer.Name) || !(registerInvoiceRequest.Invoice.Buyer.IDNum == request.Invoice.Buyer.IDNum)))
                        {
                            MessageBox.Show("Greska! Kupac na storno racunu nije isti kao onaj na originalnom.");
                            return;
                        }
                    }

                    // A Storno_ref starting with "GRESKA!" carries an error from building the
                    // request and is shown instead of sending. Requests paid only by ORDER are
                    // neither sent nor reported.
                    if (request.Storno_ref != null && request.Storno_ref.ToUpper().StartsWith("GRESKA!"))
                    {
                        MessageBox.Show(request.Storno_ref);
                    }
                    else if (request.Invoice.PayMethods.All(a => a.Type == PaymentMethodTypeSType.ORDER))
                    {
                    }
                    else
                    {
                        var receipt = new RegisterInvoiceRequest();

                        bool autoDeposit = App.autoDeposit;
                        decimal deposit = App.deposit;

                        // The deposit rule matches the one in dataGridView1_CellClick, but here a
                        // failed registration is reported to the user.
                        if (Depozit.Unesen() == false && autoDeposit == true)
                        {
                            if (FiscalMethods.RegisterCashDeposit(Opera.CashDeposit(deposit, 0)).Success == false)
                            {
                                MessageBox.Show("Neuspješna registracija depozita!");
                                return;
                            }
                        }

                        string error = this.Fiskalizuj(request, out receipt, "S");
                        // An error equal to the GDI+ message counts as success, so the file is
                        // still renamed and the result line still written. Any other error text is
                        // shown to the user.
                        if (string.IsNullOrEmpty(error) || error == "" || error == "A generic error occurred in GDI+.")
                        {
                            if (string.IsNullOrEmpty(error) || (error != "Greska! Racun je vec fiskalizovan!" && !error.Contains("The TIN") && !error.Contains("XML validation against") && error != "Iznos racuna ne odgovara stavkama. Molimo provjerite stavke." && !error.ToUpper().StartsWith("GRESKA!") && error != "Order nije u potpunosti storniran. Molimo provjerite ordere."))
                            {
                                // For SPAREFILE, the CSV is renamed to -FISCALIZED.txt and copied
                                // into the spare folder under the current year followed by
                                // InvOrdNum. Example: order number 15 gives the year followed by
                                // "15.csv". After the rename, RefreshData, which scans only *.csv,
                                // no longer lists the file.
                                if (App.appType == App.AppType.SPAREFILE)
                                {
                                    try
                                    {
                                        File.Move(content, content.Replace(".csv", "-FISCALIZED.txt"));
                                        File.Copy(content.Replace(".csv", "-FISCALIZED.txt"), "C:\\spareceipts\\" + DateTime.Now.Year.ToString() + request.Invoice.InvOrdNum.ToString() + ".csv", true);
                                    }
                                    catch (Exception ex)
                                    {
                                        // Rename and copy failures are only appended to a log, and
                                        // the send still counts as done.
                                        File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Exception: " + ex.Message + "\n");
                                        if (ex.InnerException != null)
                                        {
                                            File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Inner Exception: " + ex.InnerException.Message + "\n");
                                        }
                                    }
                                }

                                // The FILE type only renames, which likewise drops the file from
                                // the next CSV scan.
                                if (App.appType == App.AppType.FILE)
                                {
                                    try
                                    {
                                        File.Move(content, content.Replace(".csv", "-FISCALIZED.txt"));
                                    }
                                    catch (Exception ex)
                                    {
                                        File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Exception: " + ex.Message + "\n");
                                        if (ex.InnerException != null)
                                        {
                                            File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Inner Exception: " + ex.InnerException.Message + "\n");
                                        }
                                    }
                                }

                                // LOCALFILE prints the receipt returned by Fiskalizuj, not the
                                // request built from the file.
                                if (App.appType == App.AppType.LOCALFILE)
                                {
                                    PrinterSettings.PrintReceipt(receipt);
                                }

                                var path = "";

                                // Result lines go to a per-year text file; the folder depends on
                                // the app type.
                                if (App.appType == App.AppType.FILE)
                                {
                                    path = "D:\\QRCodeImages\\CSV\\" + request.Invoice.IssueDateTime.Year.ToString() + ".txt";
                                }
                                else
                                {
                                    path = "C:\\spareceipts\\" + request.Invoice.IssueDateTime.Year.ToString() + ".txt";
                                }

                                // Each line has the form "MICROS_NO,IKOF,JIKR,LINK;". If no
                                // fiscData row matches the IIC, the null access throws inside the
                                // try and is logged to FileListenerDebug.txt.
                                var fiscData = this.db.fiscData.Where(a => a.IKOF == request.Invoice.IIC).FirstOrDefault();
                                try
                                {
                                    File.AppendAllText(path, request.MICROS_NO.ToString() + "," + fiscData.IKOF + "," + fiscData.JIKR + "," + fiscData.LINK + ";" + Environment.NewLine);
                                }catch (Exception ex)
                                {
                                    File.AppendAllText("FileListenerDebug.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Exception: " + ex.Message + "\n");
                                    if (ex.InnerException != null)
                                    {
                                        File.AppendAllText("FileListenerDebug.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Inner Exception: " + ex.InnerException.Message + "\n");
                                    }
                                }

                            }
                        }
                        else
                        {
                            MessageBox.Show(error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Any failure on the file path is shown and also appended to DEBUG.txt with
                    // its inner message.
                    MessageBox.Show(ex.Message);
                    File.AppendAllText("DEBUG.txt", "soltevikex:" + ex.Message + "\n");
                    if (ex.InnerException != null)
                    {
                        File.AppendAllText("DEBUG.txt", "Inner: " + ex.InnerException.Message + "\n");
                    }
                }

                // This return keeps file rows out of the database path below.
                return;
            }


            // The earliest stored attempt by DATUM with this IKOF for this ENU supplies the XML.
            // If none exists, reading REQUEST inside the try throws and its message is shown.
            string ikof = this.dataGridView1.Rows[rowIndex].Cells["IKOF"].Value.ToString();
            FiscalRequest entry = (from a in this.db.fiscRequests where a.IKOF == ikof && a.ENUCODE == this.enuCode orderby a.DATUM select a).FirstOrDefault<FiscalRequest>();
            XmlSerializer xmlSerializer = new XmlSerializer(typeof(RegisterInvoiceRequest));

            try
            {
                RegisterInvoiceRequest orginalReceipt;
                using (StringReader stringReader = new StringReader(entry.REQUEST))
                {
                    orginalReceipt = (RegisterInvoiceRequest)xmlSerializer.Deserialize(stringReader);
                }

                // Resending is allowed only within 48 hours of the original issue time. Example:
                // an invoice issued 49 hours ago is 2.04 days old and is refused.
                if (((TimeSpan)(DateTime.Now - orginalReceipt.Invoice.IssueDateTime)).TotalDays > 2)
                {
                    MessageBox.Show("Prošlo je više od 48h od prvog pokušaja fiskalizacije, račun nije moguće fiskalizovati.");
                    return;
                }
                else
                {
                    // ORG is parsed as an int into ZWIN_ID for the invoice-only type and copied as
                    // text into MICROS_ID otherwise. A non-numeric ORG makes int.Parse throw into
                    // the catch.
                    if (App.appType == App.AppType.PRINTANDBASICINVOICEONLY)
                    {
                        orginalReceipt.ZWIN_ID = int.Parse(entry.ORG);
                    }
                    else
                    {
                        orginalReceipt.MICROS_ID = entry.ORG;
                    }

                    orginalReceipt.RevID = entry.REV;

                    // A missing ORGJED becomes -1.
                    orginalReceipt.MICROS_NO = entry.ORGJED ?? -1;
                    orginalReceipt.Operator = entry.USER_NAME;
                    orginalReceipt.TableNo = entry.TABLE_NUMBER;
                    orginalReceipt.Group = entry.GROUP_CODE;
                    orginalReceipt.Storno_ref = entry.STORNO_REF;

                    // Two stored errors are corrected before resending. An invalid operator code
                    // is replaced by App.defaultOperator. A VAT-status mismatch, when App.inVAT is
                    // false, turns the invoice into a non-VAT one.
                    var error = entry.ERROR;
                    if (!String.IsNullOrEmpty(entry.ERROR))
                    {
                        if(error.Contains("Operator code is not valid."))
                        {
                            orginalReceipt.Invoice.OperatorCode = App.defaultOperator;
                        }
                        else if(error.Contains("Real issuer VAT status is different than claimed.") && !App.inVAT)
                        {
                            orginalReceipt.Invoice.IsIssuerInVAT = false;

                            orginalReceipt.Invoice.SameTaxes = null;

                            // Each item drops its VAT fields and takes its without-VAT prices as
                            // its with-VAT prices.
                            foreach(InvoiceItemType item in orginalReceipt.Invoice.Items)
                            {
                                item.VASpecified = false;
                                item.VRSpecified = false;
                                item.UPB = item.UPA;
                                item.PB = item.PA;
                            }

                            // The totals are recomputed from the sum of item PA values. The sum is
                            // formatted to four decimals and then rounded with the "0.00" format;
                            // for example, 3.1 is passed as "3.1000". The whole amount is declared
                            // tax-free.
                            orginalReceipt.Invoice.TotPrice = Common.RoundDecimal(orginalReceipt.Invoice.Items.Sum(a => a.PA).ToString("0.0000"), "0.00");
                            orginalReceipt.Invoice.TotPriceWoVAT = orginalReceipt.Invoice.TotPrice;
                            orginalReceipt.Invoice.TotVATAmtSpecified = false;
                            orginalReceipt.Invoice.TaxFreeAmt = orginalReceipt.Invoice.TotPrice;
                            orginalReceipt.Invoice.TaxFreeAmtSpecified = true;
                        }
                    }

                    // The resend is flagged as a subsequent delivery after a technical error. It
                    // drops the old Signature and gets a fresh UUID and send time.
                    orginalReceipt.Header.SubseqDelivTypeSpecified = true;
                    orginalReceipt.Header.SubseqDelivType = SubseqDelivTypeSType.TECHNICALERROR;
                    orginalReceipt.Signature = null;
                    orginalReceipt.Header.UUID = Guid.NewGuid().ToString();
                    orginalReceipt.Header.SendDateTime = Common.forXML(DateTime.Now);
                    var receipt = new RegisterInvoiceRequest();
                    receipt.RevID = orginalReceipt.RevID;
                    // Requests stored without an invoice type are sent as type INVOICE.
                    if(!orginalReceipt.Invoice.InvTypeSpecified)
                    {
                        orginalReceipt.Invoice.InvType = InvoiceTSType.INVOICE;
                        orginalReceipt.Invoice.InvTypeSpecified = true;
                    }
                    // Setting IDTypeSpecified makes XmlSerializer write the buyer's IDType, which
                    // it would otherwise leave out.
                    if(orginalReceipt.Invoice.Buyer != null)
                    {
                        if(!orginalReceipt.Invoice.Buyer.IDTypeSpecified)
                        {
                            orginalReceipt.Invoice.Buyer.IDTypeSpecified = true;
                        }
                    }
                    // The stored IND of the original attempt is passed on to the new database
                    // request.
                    var result = this.FiskalizujRed(orginalReceipt, out receipt, entry.IND);
                    // An empty result removes the grid row first, because the narrowing call that
                    // follows does not touch the grid. dataGridView1_CellClick then does a full
                    // refresh.
                    if (result == "")
                    {
                        this.dataGridView1.Rows.RemoveAt(rowIndex);
                        this.RefreshData(false, orginalReceipt.Invoice.IIC);
                    }
                    else
                    {
                        var message = "";
                        // Three known server errors map to local messages; any other result gets a
                        // generic message.
                        switch (result.Trim())
                        {
                            case "Initial Cash Deposit must be registered before invoice fiscalization.":
                                message = "Molimo unesite dnevni depozit.";
                                break;
                            case "Operator code is not valid.":
                                message = "Operator nije aktivan, molimo pokušajte kasnije.";
                                break;
                            case "TCR is not valid.":
                                message = "ENU nije aktivan, molimo pokušajte kasnije.";
                                break;
                            default:
                                message = "Račun nije moguće fiskalizovati, molimo kontaktirajte administratora.";
                                break;
                        }
                        MessageBox.Show(message, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Hand);

                    }
                }
            }catch(Exception ex)
            {
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// The request is sent exactly as passed, and receipt is the same object. A new database
        /// request is stored first; if CreateDbRequest returns null, "Greska!" is returned and
        /// nothing is sent. The IND taken from the stored request, not ind, goes to the fiscalize
        /// call.
        /// </summary>
        private string FiskalizujRed(RegisterInvoiceRequest r, out RegisterInvoiceRequest receipt, string ind)
        {
            receipt = r;
            FiscalRequest fiscalRequest = FiscalMethods.CreateDbRequest(receipt, ind, "");
            if (fiscalRequest == null)
            {
                return "Greska!";
            }
            return FiscalMethods.RegisterInvoiceFiscalize(receipt, fiscalRequest.ID, fiscalRequest.IND).Error;
        }

        /// <summary>
        /// The final request is built by Micros.CreateInvoiceRequest. A "GRESKA!" Storno_ref from
        /// that step is returned as the error. A null database request returns the amount-mismatch
        /// text, which FiscalizeRow shows to the user. On success the returned error is empty.
        /// </summary>
        private string Fiskalizuj(RegisterInvoiceRequest r, out RegisterInvoiceRequest receipt, string ind)
        {
            receipt = Micros.CreateInvoiceRequest(r, ind);
            if (receipt.Storno_ref != null && receipt.Storno_ref.ToUpper().StartsWith("GRESKA!"))
            {
                return receipt.Storno_ref;
            }
            FiscalRequest fiscalRequest = FiscalMethods.CreateDbRequest(receipt, ind, "");
            if (fiscalRequest == null)
            {
                return "Iznos racuna ne odgovara stavkama. Molimo provjerite stavke.";
            }
            return FiscalMethods.RegisterInvoiceFiscalize(receipt, fiscalRequest.ID, ind).Error;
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
        /// The grid is read-only with the IKOF column hidden, and CellClick is wired here, so
        /// clicks are handled only after the constructor has called this.
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle2 = new System.Windows.Forms.DataGridViewCellStyle();
            this.label1 = new System.Windows.Forms.Label();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.BrojRacuna = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Greska = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.IKOF = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Datum = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Fiskalizacija = new System.Windows.Forms.DataGridViewButtonColumn();
            this.Select = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(-1, 21);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(707, 23);
            this.label1.TabIndex = 0;
            this.label1.Text = "SPISAK NEFISKALIZOVANIH RAČUNA";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dataGridView1.AutoSizeRowsMode = System.Windows.Forms.DataGridViewAutoSizeRowsMode.AllCells;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dataGridView1.CellBorderStyle = System.Windows.Forms.DataGridViewCellBorderStyle.Raised;
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle1.BackColor = System.Drawing.SystemColors.Control;
            dataGridViewCellStyle1.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle1.ForeColor = System.Drawing.SystemColors.WindowText;
            dataGridViewCellStyle1.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle1.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle1.WrapMode = System.Windows.Forms.DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = dataGridViewCellStyle1;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.BrojRacuna,
            this.Greska,
            this.IKOF,
            this.Datum,
            this.Fiskalizacija,
            this.Select});
            dataGridViewCellStyle2.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            dataGridViewCellStyle2.BackColor = System.Drawing.SystemColors.Window;
            dataGridViewCellStyle2.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            dataGridViewCellStyle2.ForeColor = System.Drawing.SystemColors.ControlText;
            dataGridViewCellStyle2.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            dataGridViewCellStyle2.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            dataGridViewCellStyle2.WrapMode = System.Windows.Forms.DataGridViewTriState.False;
            this.dataGridView1.DefaultCellStyle = dataGridViewCellStyle2;
            this.dataGridView1.GridColor = System.Drawing.SystemColors.Control;
            this.dataGridView1.Location = new System.Drawing.Point(12, 74);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.RowTemplate.ReadOnly = true;
            this.dataGridView1.Size = new System.Drawing.Size(680, 297);
            this.dataGridView1.TabIndex = 1;
            this.dataGridView1.CellClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            // 
            // BrojRacuna
            // 
            this.BrojRacuna.FillWeight = 60.2224F;
            this.BrojRacuna.HeaderText = "Broj računa";
            this.BrojRacuna.Name = "BrojRacuna";
            this.BrojRacuna.ReadOnly = true;
            // 
            // Greska
            // 
            this.Greska.FillWeight = 119.2165F;
            this.Greska.HeaderText = "Greska";
            this.Greska.Name = "Greska";
            this.Greska.ReadOnly = true;
            // 
            // IKOF
            // 
            this.IKOF.FillWeight = 138.0711F;
            this.IKOF.HeaderText = "IKOF";
            this.IKOF.Name = "IKOF";
            this.IKOF.ReadOnly = true;
            this.IKOF.Visible = false;
            // 
            // Datum
            // 
            this.Datum.FillWeight = 108.2881F;
            this.Datum.HeaderText = "Datum i vrijeme";
            this.Datum.Name = "Datum";
            this.Datum.ReadOnly = true;
            // 
            // Fiskalizacija
            // 
            this.Fiskalizacija.FillWeight = 76.99088F;
            this.Fiskalizacija.HeaderText = "";
            this.Fiskalizacija.Name = "Fiskalizacija";
            this.Fiskalizacija.ReadOnly = true;
            // 
            // Select
            // 
            this.Select.HeaderText = "Označi";
            this.Select.Name = "Select";
            this.Select.ReadOnly = true;
            // 
            // NefiskalizovaniRacuni
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.AutoSize = true;
            this.ClientSize = new System.Drawing.Size(704, 383);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "NefiskalizovaniRacuni";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Računi za fiskalizaciju";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
