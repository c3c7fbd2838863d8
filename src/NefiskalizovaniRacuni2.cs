/*
 * Lists receipts that still need fiscalization and lets the user resend the checked ones.
 * GetUnfiscalized builds the list from three sources in order: recent CSV export files for the
 * file-based app types, Opera bills from the last 30 days that have no matching fiscal request,
 * and stored database requests that failed. The grid is bound to that list on load and rebuilt
 * after every batch. FiscalizeRows_Click passes each checked row's cells by column index to
 * CreateAndFiscalizeInvoice, which uses the row's error text to choose a path. The public stop
 * flag lets a Yes/No prompt inside that method end the batch early.
 */
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.Models;

using Oracle.ManagedDataAccess.Client;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection.Emit;
using System.Runtime.Remoting.Messaging;
using System.Windows.Forms;

namespace eFiscalTray
{
    public partial class NefiskalizovaniRacuni2 : Form
    {
        public NefiskalizovaniRacuni2()
        {
            InitializeComponent();           

            // When App.code and App.PIB both equal these two exact values, the heading label and
            // the window title are replaced with different text. Every other configuration keeps
            // the designer texts.
            if (App.code == "ENU_CODE_PLACEHOLDER" && App.PIB == "PIB_PLACEHOLDER")
            {
                label1.Text = "Drugačije";
                this.Text = "Drugačije";
            }
        }

        /// <summary>
        /// Cleared at the start of each batch in FiscalizeRows_Click and set to true only when the
        /// user answers No in the resend error prompt of CreateAndFiscalizeInvoice. The batch loop
        /// checks it before each row, so the row in progress always finishes.
        /// </summary>
        public bool stop;
        private void NefiskalizovaniRacuni2_Load(object sender, EventArgs e)
        {
            // Binds the list directly and replaces the designer binding source. Because
            // AutoGenerateColumns is false, only the designed columns appear, matched by
            // DataPropertyName.
            unfiscalizedChecksDGV.DataSource = GetUnfiscalized();
        }

        /// <summary>
        /// Returns file-based rows first, then Opera rows, then database rows. The grid keeps this
        /// order until the user sorts it. The context db is reused for the duplicate checks and for
        /// the final query.
        /// </summary>
        private List<FiscalRequest> GetUnfiscalized()
        {
            var enu = App.code;
            var db = new FiscalContext(false);
            var unFiscalized = new List<FiscalRequest>();
            // Used only by the database query at the end. The file scan uses 31 days and the Opera
            // query uses 30 days.
            var twoMonthsAgo = DateTime.Now.AddMonths(-2);
            if (App.appType == App.AppType.spasoft || App.appType == App.AppType.postec || App.appType == App.AppType.sol)
            {
                // Scans only the top level of App.fileFolder for *.csv files. Files that a
                // successful resend renamed to -FISCALIZED.txt no longer match and drop out of
                // later lists.
                var di = new System.IO.DirectoryInfo(App.fileFolder);
                var files = di.GetFiles("*.csv");
                string enuCode = App.code;
                foreach (System.IO.FileInfo file in files)
                {
                    // The age comes from the file's last write time. For example, a file written
                    // 40 days ago gives 40 > 31 and is skipped, while one written 10 days ago is
                    // read.
                    if (((DateTime.Now) - file.LastWriteTime).TotalDays > 31)
                    {
                        continue;
                    }
                    var filePath = file.FullName;
                    List<SpasoftItem> spasoftItems = null;
                    try
                    {
                        spasoftItems = SpasoftItem.readFile(filePath);
                    }
                    catch (Exception ex)
                    {
                        // A file that SpasoftItem.readFile cannot parse is skipped without any
                        // message, and the scan goes on with the next file.
                        continue;
                    }
                    // Only files with at least one item whose PAYMENT_TYPE is "ORDER", or with an
                    // item of type "P" whose PAYMENT_AMOUNT is zero, are considered. All other
                    // files are ignored here.
                    if (spasoftItems.Any(a => (a.PAYMENT_TYPE == "ORDER") || (a.ITEM_TYPE == "P" && a.PAYMENT_AMOUNT == 0)))
                    {
                        // The first item supplies the invoice ID, number and date for the whole
                        // file.
                        SpasoftItem spasoftItem = spasoftItems.FirstOrDefault();
                        var invID = spasoftItem.INV_ID.ToString();
                        int invNo = spasoftItem.INV_NO;
                        // The file is listed only if no stored request exists with the same ORG
                        // (invoice ID as text), the same ORGJED (invoice number), a non-null IKOF,
                        // the same invoice-date year and the same ENU code.
                        if (!db.fiscRequests.Any(a => a.ORG != null && a.ORGJED != null && a.ORGJED == invNo && a.ORG == invID && a.IKOF != null && a.DATUM_RACUNA.Year == spasoftItem.INV_DATE.Year && a.ENUCODE == enuCode))
                        {
                            // The ERROR text is the exact marker that CreateAndFiscalizeInvoice
                            // compares against. IKOF holds the file's full text and STORNO_REF
                            // holds its path, so grid cells 6 and 10 carry them back as the ikof
                            // and storno arguments.
                            var record = new FiscalRequest
                            {
                                ORGJED = spasoftItem.INV_ID,
                                DATUM_RACUNA = spasoftItem.INV_DATE,
                                ERROR = "Nema registrovanog pokušaja fiskalizacije.",
                                IKOF = System.IO.File.ReadAllText(filePath),
                                STORNO_REF = filePath,
                            };
                            unFiscalized.Add(record);
                        }
                    }
                }

            }
            if (App.appType == App.AppType.Opera)
            {
                var now = DateTime.Now.Date;
                // Based on midnight today, so the window spans 30 whole days. The date is written
                // into the SQL as a dd/MM/yyyy literal with the invariant culture, so it always
                // matches the 'DD/MM/YYYY' mask of TO_DATE.
                var thirtyDaysAgo = now.AddDays(-30);

                var operaSQL = "";
                var operaParameters = new object[0];
                var operaBills = new List<FinancialTransaction>();
                // With a hotel code set, both tables and the subquery are filtered by resort. Each
                // :hotelCodeN placeholder gets its own OracleParameter, in the order the
                // placeholders appear. Without a hotel code, bills of every resort are listed.
                if (App.hotelCode != null && App.hotelCode != "")
                {
                    operaSQL = $@"select financial_transactions.bill_no, FOLIO_HISTORY.BILL_GENERATION_DATE, financial_transactions.reference, financial_transactions.trx_amount
                                        from financial_transactions, FOLIO_HISTORY
                                        where financial_transactions.bill_no is not null
                                        and financial_transactions.ft_subtype='FC'
                                        and financial_transactions.cheque_number is null
                                        and FINANCIAL_TRANSACTIONS.BILL_NO = FOLIO_HISTORY.BILL_NO
                                        and FOLIO_HISTORY.BILL_GENERATION_DATE > to_date('{thirtyDaysAgo.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)}', 'DD/MM/YYYY')
                                        and financial_transactions.resort = :hotelCode1
                                        and FOLIO_HISTORY.Resort=:hotelCode2
                                        and financial_transactions.bill_no not in(
                                        select orgjed
                                        from fiscalrequests
                                        where ind = 'O'
                                        and fic is not null
                                        and orders = 0
                                        and orgjed is not null
                                        and HOTELCODE = :hotelCode3
                                        and datum_racuna > to_date('{thirtyDaysAgo.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)}', 'DD/MM/YYYY')
                                        )
                                        order by FOLIO_HISTORY.BILL_GENERATION_DATE desc";
                    operaParameters = new object[]
                    {
                        new OracleParameter("hotelCode1", App.hotelCode),
                        new OracleParameter("hotelCode2", App.hotelCode),
                        new OracleParameter("hotelCode3", App.hotelCode)
                    };
                }
                else
                {
                    operaSQL = $@"select financial_transactions.bill_no, FOLIO_HISTORY.BILL_GENERATION_DATE, financial_transactions.reference, financial_transactions.trx_amount
                                        from financial_transactions, FOLIO_HISTORY
                                        where financial_transactions.bill_no is not null
                                        and financial_transactions.ft_subtype='FC'
                                        and financial_transactions.cheque_number is null
                                        and FINANCIAL_TRANSACTIONS.BILL_NO = FOLIO_HISTORY.BILL_NO
                                        and FOLIO_HISTORY.BILL_GENERATION_DATE > to_date('{thirtyDaysAgo.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)}', 'DD/MM/YYYY')
                                        and financial_transactions.bill_no not in(
                                        select orgjed
                                        from fiscalrequests
                                        where ind = 'O'
                                        and fic is not null
                                        and orders = 0
                                        and orgjed is not null
                                        and datum_racuna > to_date('{thirtyDaysAgo.ToString("dd/MM/yyyy", System.Globalization.CultureInfo.InvariantCulture)}', 'DD/MM/YYYY')
                                        )
                                        order by FOLIO_HISTORY.BILL_GENERATION_DATE desc";
                }
                try
                {
                    // Runs on a separate context built with true, and maps columns onto
                    // FinancialTransaction by name. On failure the exception message, and the
                    // inner one if present, are shown. The list stays empty, so no Opera rows are
                    // added and the method goes on to the database query.
                    operaBills = new FiscalContext(true).Database.SqlQuery<FinancialTransaction>(operaSQL, operaParameters).ToList();
                }
                catch (Exception ex)
                {
                    MessageBox.Show(ex.Message);
                    if (ex.InnerException != null)
                    {
                        MessageBox.Show(ex.InnerException.Message);
                    }
                }
                if (operaBills.Count > 0)
                {
                    // Bills whose reference contains "BEZ FISKALIZACIJE" in any case are skipped.
                    // The check below then drops every other line of such a bill, so one marked line
                    // excludes the whole bill.
                    foreach (var transaction in operaBills.Where(a => a.Reference == null || !a.Reference.ToUpper().Contains("BEZ FISKALIZACIJE")).OrderByDescending(a => a.Bill_No))
                    {
                        if (!operaBills.Any(a => a.Reference != null && a.Reference.ToUpper().Contains("BEZ FISKALIZACIJE") && a.Bill_No == transaction.Bill_No))
                        {
                            // A bill is kept only when its lines do not cancel out. For example,
                            // lines of 100 and -100 sum to 0 and the bill is skipped, while lines
                            // of 100 and 20 sum to 120 and the bill is listed.
                            if (operaBills.Where(a => a.Bill_No == transaction.Bill_No).Sum(a => a.Trx_Amount) != 0)
                            {
                                // A bill with several lines would otherwise be added once per
                                // line. The first line reached after the descending Bill_No
                                // ordering supplies the date and reference.
                                if (unFiscalized.Any(a => a.ORGJED == transaction.Bill_No))
                                {
                                    continue;
                                }
                                var record = new FiscalRequest();
                                record.ORGJED = transaction.Bill_No;
                                record.DATUM_RACUNA = transaction.BILL_GENERATION_DATE;
                                // The amount shown is that single line's Trx_Amount, formatted
                                // with App.ci, not the bill total. The "Nefiskalizovan: " prefix
                                // is what CreateAndFiscalizeInvoice checks to route the row to the
                                // hotel receipt handler.
                                record.ERROR = "Nefiskalizovan: " + (transaction.Reference != null ?
                                    $"Reference:{transaction.Reference}, iznos:{transaction.Trx_Amount.ToString(App.ci)}" :
                                    $"Iznos:{transaction.Trx_Amount.ToString(App.ci)}");
                                // Empty IKOF and STORNO_REF values keep the cells non-null, which
                                // matters for the IKOF comparison after a resend.
                                record.IKOF = "";
                                record.STORNO_REF = "";
                                unFiscalized.Add(record);
                            }
                        }
                    }
                }
            }
            // Stored requests for this ENU code newer than two months that are not subsequent
            // deliveries, have an IKOF, have a non-zero amount, are not fiscalized and carry an
            // error. They are sorted newest first and added after the file and Opera rows.
            var requests = db.fiscRequests.Where(a => a.ENUCODE == enu && a.DATUM_RACUNA > twoMonthsAgo && (a.SUBSEQUENT == false) && (a.IKOF != null) && (a.AMOUNT != 0)
            && a.FISCALIZED == false && a.ERROR != null && a.FISCALIZED == false).OrderByDescending(a => a.DATUM_RACUNA).ToList();
            unFiscalized.AddRange(requests);
            return unFiscalized;
        }

        private void checkAll_Click(object sender, EventArgs e)
        {
            // Column index 3 is the unbound Oznaci checkbox column. The button only checks rows
            // and never clears them.
            foreach (var row in unfiscalizedChecksDGV.Rows)
            {
                ((DataGridViewRow)row).Cells[3].Value = true;
            }
        }

        private void FiscalizeRows_Click(object sender, EventArgs e)
        {
            // Column indexes follow the designer order: 0 ORGJED, 2 ERROR, 3 Oznaci, 4 REQUEST, 5
            // REV, 6 IKOF, 7 USER_NAME, 8 GROUP_CODE, 9 TABLE_NUMBER, 10 STORNO_REF, 11 IND, 13
            // ORG, 14 INVNO. Reordering the designer columns changes what every index reads.
            var selectedRows = unfiscalizedChecksDGV.Rows.Cast<DataGridViewRow>().Where(r => Convert.ToBoolean(r.Cells[3].Value));
            // Reset so that a No answer in an earlier batch does not stop this one.
            stop = false;
            // Checked rows are processed in ascending order of their ORGJED cell value.
            foreach (var row in selectedRows.OrderBy(a => a.Cells[0].Value))
            {
                try
                {
                    if (stop)
                    {
                        break;
                    }
                    // Null cells become empty strings, so CreateAndFiscalizeInvoice always
                    // receives non-null text. The arguments are, in order: request, invno, orgjed,
                    // rev, org, user, table, group, storno, error, ind, ikof.
                    CreateAndFiscalizeInvoice(
                        row.Cells[4].Value == null ? "" : row.Cells[4].Value.ToString(),
                        row.Cells[14].Value == null ? "" : row.Cells[14].Value.ToString(),
                        row.Cells[0].Value == null ? "" : row.Cells[0].Value.ToString(),
                        row.Cells[5].Value == null ? "" : row.Cells[5].Value.ToString(),
                        row.Cells[13].Value == null ? "" : row.Cells[13].Value.ToString(),
                        row.Cells[7].Value == null ? "" : row.Cells[7].Value.ToString(),
                        row.Cells[9].Value == null ? "" : row.Cells[9].Value.ToString(),
                        row.Cells[8].Value == null ? "" : row.Cells[8].Value.ToString(),
                        row.Cells[10].Value == null ? "" : row.Cells[10].Value.ToString(),
                        row.Cells[2].Value == null ? "" : row.Cells[2].Value.ToString(),
                        row.Cells[11].Value == null ? "" : row.Cells[11].Value.ToString(),
                        row.Cells[6].Value == null ? "" : row.Cells[6].Value.ToString()
                        );
                }
                catch (Exception ex)
                {
                    // An exception for one row is shown, and the loop continues with the next row.
                    MessageBox.Show(ex.Message);
                }
            }
            // Reloads from all sources, so rows fiscalized in this batch drop out and new failures
            // appear.
            unfiscalizedChecksDGV.DataSource = GetUnfiscalized();
        }

        /// <summary>
        /// Resends one row. The error text picks the path: an exact match on the file marker
        /// rebuilds the request from the export file. The "Nefiskalizovan: " text of hotel rows goes
        /// to the hotel receipt handler. Anything else deserializes the stored request XML and sends
        /// it again.
        /// </summary>
        private void CreateAndFiscalizeInvoice(string request, string invno, string orgjed, string rev, string org, string user, string table, string group, string storno, string error, string ind, string ikof)
        {
            var db = new FiscalContext(false);
            var serializer = new System.Xml.Serialization.XmlSerializer(typeof(eFiscal.Shared.FiscalService.RegisterInvoiceRequest));
            eFiscal.Shared.FiscalService.RegisterInvoiceRequest invRequest = new eFiscal.Shared.FiscalService.RegisterInvoiceRequest();
            try
            {
                // Exact match on the marker text that GetUnfiscalized writes for export files with
                // no recorded attempt.
                if (error == "Nema registrovanog pokušaja fiskalizacije.")
                {
                    // For these rows storno carries the CSV path taken from STORNO_REF.
                    List<SpasoftItem> spasoftItems = SpasoftItem.readFile(storno);
                    invRequest = SpasoftItem.CreateRegisterInvoiceRequest(spasoftItems, db, true);
                    if (App.appType == App.AppType.sol)
                    {
                        // One payment dialog is shown per payment method. Each dialog overwrites
                        // the invoice type and buyer, so with two methods the second dialog's
                        // choices are the ones kept.
                        foreach (var payMethod in invRequest.Invoice.PayMethods)
                        {
                            using (var quasanixForm = new QUASANIXPayment(payMethod.Amt))
                            {
                                quasanixForm.StartPosition = FormStartPosition.CenterScreen;
                                quasanixForm.BringToFront();
                                quasanixForm.ShowDialog();

                                payMethod.Type = quasanixForm.paymentMethodType;
                                invRequest.Invoice.TypeOfInv = quasanixForm.InvoiceSType;
                                invRequest.Invoice.Buyer = quasanixForm.buyer;
                            }
                        }
                    }
                    if (invRequest.Invoice.InvType == eFiscal.Shared.FiscalService.InvoiceTSType.CORRECTIVE)
                    {
                        // Finds the fiscalized original by IKOF equal to the corrective reference
                        // and deserializes its stored REQUEST XML. The buyers then match only if
                        // both are null, or if both have a non-null Name and IDNum and those
                        // values are equal.
                        var originalInv = serializer.Deserialize(new System.IO.StringReader(db.fiscRequests.Where(a => a.IKOF == invRequest.Invoice.CorrectiveInv.IICRef && a.FIC != null).FirstOrDefault().REQUEST)) as eFiscal.Shared.FiscalService.RegisterInvoiceRequest;
                        if (!((originalInv.Invoice.Buyer == null && invRequest.Invoice.Buyer == null) || (originalInv.Invoice.Buyer.Name != null && invRequest.Invoice.Buyer.Name != null && originalInv.Invoice.Buyer.IDNum != null && invRequest.Invoice.Buyer.IDNum != null && originalInv.Invoice.Buyer.Name == invRequest.Invoice.Buyer.Name && originalInv.Invoice.Buyer.IDNum == invRequest.Invoice.Buyer.IDNum)))
                        {
                            MessageBox.Show("Greska! Kupac na storno racunu nije isti kao onaj na originalnom.");
                            return;
                        }
                    }
                    // Request building signals an error by placing text that starts with
                    // "GRESKA!", in any case, in Storno_ref. That text is shown and nothing is
                    // sent.
                    if (invRequest.Storno_ref != null && invRequest.Storno_ref.ToUpper().StartsWith("GRESKA!"))
                    {
                        MessageBox.Show(invRequest.Storno_ref);
                        return;
                    }
                    // When every payment is of type ORDER, nothing is sent, unless Storno_ref is
                    // "MICROS".
                    if (invRequest.Invoice.PayMethods.All(a => a.Type == eFiscal.Shared.FiscalService.PaymentMethodTypeSType.ORDER) && invRequest.Storno_ref != "MICROS")
                    {
                        return;
                    }

                    eFiscal.Shared.FiscalService.RegisterInvoiceRequest receipt = new eFiscal.Shared.FiscalService.RegisterInvoiceRequest();
                    bool autoDeposit = App.autoDeposit;
                    decimal deposit = App.deposit;
                    // If auto deposit is on and no deposit has been entered, the day's initial
                    // cash deposit is registered first. If that fails, the invoice is not sent.
                    if (!Depozit.Unesen() && autoDeposit)
                    {
                        if (!FiscalMethods.RegisterCashDeposit(eFiscal.Shared.Opera.CashDeposit(deposit, eFiscal.Shared.FiscalService.CashDepositOperationSType.INITIAL)).Success)
                        {
                            MessageBox.Show("Neuspješna registracija depozita!");
                            return;
                        }
                    }

                    // The "S" value is passed as ind to Micros.CreateInvoiceRequest and to the
                    // database record.
                    var fiscalizationError = Fiskalizuj(invRequest, out receipt, "S");
                    // Only a null, empty or GDI+ error message leads to the post-send steps. Any
                    // other text skips them and is shown by the message box at the end of this
                    // branch.
                    if (fiscalizationError == null || fiscalizationError == "" || fiscalizationError == "A generic error occurred in GDI+.")
                    {
                        if (fiscalizationError == null || (fiscalizationError != "Greska! Racun je vec fiskalizovan!"
                            && !fiscalizationError.Contains("The TIN")
                            && !fiscalizationError.Contains("XML validation against")
                            && fiscalizationError != "Iznos racuna ne odgovara stavkama. Molimo provjerite stavke."
                            && !fiscalizationError.ToUpper().StartsWith("GRESKA!")
                            && fiscalizationError != "Order nije u potpunosti storniran. Molimo provjerite ordere."))
                        {
                            if (App.appType == App.AppType.spasoft)
                            {
                                try
                                {
                                    // Renaming the CSV removes it from the *.csv scan in
                                    // GetUnfiscalized. The copy is named from the current year
                                    // followed by InvOrdNum and overwrites any existing file.
                                    // Failures are appended to RenameDebugEx.txt in the working
                                    // directory and do not stop the remaining steps.
                                    System.IO.File.Move(storno, storno.Replace(".csv", "-FISCALIZED.txt"));
                                    System.IO.File.Copy(storno.Replace(".csv", "-FISCALIZED.txt"), @"C:\spareceipts\" + DateTime.Now.Year.ToString() + invRequest.Invoice.InvOrdNum.ToString() + ".csv", true);
                                }
                                catch (Exception ex)
                                {
                                    System.IO.File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Exception: " + ex.Message + "\n");
                                    if (ex.InnerException != null)
                                    {
                                        System.IO.File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Inner Exception: " + ex.InnerException.Message + "\n");
                                    }
                                }
                            }
                            if (App.appType == App.AppType.postec)
                            {
                                try
                                {
                                    // The postec type only renames the file and does not copy it.
                                    System.IO.File.Move(storno, storno.Replace(".csv", "-FISCALIZED.txt"));
                                }
                                catch (Exception ex)
                                {
                                    System.IO.File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Exception: " + ex.Message + "\n");
                                    if (ex.InnerException != null)
                                    {
                                        System.IO.File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Inner Exception: " + ex.InnerException.Message + "\n");
                                    }
                                }
                            }
                            if (App.appType == App.AppType.sol || App.appType == App.AppType.spasoft)
                            {
                                // The receipt is printed only for the sol and spasoft types.
                                PrinterSettings.PrintReceipt(invRequest);
                            }

                            // One text file per issue year, under a postec folder or under the
                            // spareceipts folder for every other type.
                            var path = "";
                            if (App.appType == App.AppType.postec)
                            {
                                path = @"D:\QRCodeImages\CSV\" + invRequest.Invoice.IssueDateTime.Year + ".txt";
                            }
                            else
                            {
                                path = @"C:\spareceipts\" + invRequest.Invoice.IssueDateTime.Year + ".txt";
                            }
                            // The stored fiscal data is found by the invoice IIC. The line
                            // appended is MICROS_NO, IKOF, JIKR and LINK separated by commas and
                            // ending with a semicolon. Any exception here, including a missing
                            // fiscal data row, is logged to FileListenerDebug.txt.
                            var fiskal = db.fiscData.Where(a => a.IKOF == invRequest.Invoice.IIC).FirstOrDefault();
                            try
                            {

                                System.IO.File.AppendAllText(
                                                            path,
                                                            invRequest.MICROS_NO + "," + fiskal.IKOF + "," + fiskal.JIKR + "," + fiskal.LINK + ";" + Environment.NewLine
                                                        );
                            }
                            catch (Exception ex)
                            {
                                System.IO.File.AppendAllText(
                                                            "FileListenerDebug.txt",
                                                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Exception: " + ex.Message + "\n"
                                                        );
                                if (ex.InnerException != null)
                                {
                                    System.IO.File.AppendAllText(
                                                            "FileListenerDebug.txt",
                                                            DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Inner Exception: " + ex.InnerException.Message + "\n"
                                                        );
                                }
                            }
                            // Returns so that the success path never reaches the error message box
                            // below.
                            return;
                        }
                    }
                    MessageBox.Show(fiscalizationError);
                }
                else if (error.StartsWith("Nefiskalizovan: "))
                {
                    // orgjed is parsed with App.ci. A non-numeric value throws, and the catch below
                    // shows its message.
                    eFiscalTray.Fiscalization.ReceiptFiscalization.ProcessOperaReceipt(int.Parse(orgjed, App.ci));
                }
                else
                {
                    // Rebuilds the stored request from the REQUEST XML in cell 4.
                    invRequest = serializer.Deserialize(new System.IO.StringReader(request)) as eFiscal.Shared.FiscalService.RegisterInvoiceRequest;
                    if (invRequest != null && invRequest.Invoice.InvType == eFiscal.Shared.FiscalService.InvoiceTSType.CORRECTIVE)
                    {
                        // A corrective invoice is resent only after its original has a FIC.
                        // Otherwise the user is told to fiscalize the original first.
                        var originalInv = db.fiscRequests.Where(a => a.IKOF == invRequest.Invoice.CorrectiveInv.IICRef && a.FIC != null).FirstOrDefault();
                        if (originalInv == null)
                        {
                            MessageBox.Show("Molimo prvo fiskalizujte originalni račun kojim se ovaj račun koriguje.");
                            return;
                        }
                    }
                    if (invRequest != null && invRequest.Invoice.InvType == eFiscal.Shared.FiscalService.InvoiceTSType.SUMMARY)
                    {
                        // A summary invoice waits until every IIC it references belongs to a
                        // stored request whose FISCALIZED value is true.
                        var iicRefs = invRequest.Invoice.IICRefs.Select(a => a.IIC).ToList();
                        if (db.fiscRequests.Any(a => iicRefs.Contains(a.IKOF) && a.FISCALIZED != true))
                        {
                            MessageBox.Show("Molimo prvo fiskalizujte sve ordere pa zatim fiskalizujte ovaj sumarni račun.");
                            return;
                        }
                    }

                    // Issued more than two days ago means BUSINESSNEEDS; for example, 3 days gives
                    // BUSINESSNEEDS and 1 day gives NOINTERNET. Specified must be set or the serializer leaves
                    // the field out.
                    if ((DateTime.Now - invRequest.Invoice.IssueDateTime).TotalDays > 2)
                    {
                        invRequest.Header.SubseqDelivType = eFiscal.Shared.FiscalService.SubseqDelivTypeSType.BUSINESSNEEDS;
                    }
                    else
                    {
                        invRequest.Header.SubseqDelivType = eFiscal.Shared.FiscalService.SubseqDelivTypeSType.NOINTERNET;
                    }
                    invRequest.Header.SubseqDelivTypeSpecified = true;

                    // Values from the grid row are copied back onto the request. For microsZimmer,
                    // org must parse as an integer into ZWIN_ID. A non-numeric org or orgjed
                    // throws, and the outer catch shows the message. An empty orgjed gives
                    // MICROS_NO -1.
                    invRequest.RevID = rev;
                    if (App.appType == App.AppType.microsZimmer)
                    {
                        invRequest.ZWIN_ID = int.Parse(org);
                    }
                    else
                    {
                        invRequest.MICROS_ID = org;
                    }
                    invRequest.MICROS_NO = orgjed != null && orgjed != "" ? int.Parse(orgjed) : -1;
                    invRequest.Operator = user;
                    invRequest.TableNo = table;
                    invRequest.Group = group;
                    invRequest.Storno_ref = storno;

                    if (!string.IsNullOrEmpty(error))
                    {
                        // The stored error text decides the repair. An invalid operator is
                        // replaced with App.defaultOperator.
                        if (error.Contains("Operator code is not valid."))
                        {
                            invRequest.Invoice.OperatorCode = App.defaultOperator;
                        }
                        else if (error.Contains("Real issuer VAT status is different than claimed.") && !App.inVAT)
                        {
                            // When the service reported a different VAT status and the app is not
                            // in VAT, the invoice is rewritten as non-VAT. The VAT fields are
                            // unset, the B prices are copied from the A prices, and the sum of PA
                            // becomes the total, the total without VAT and the tax-free amount.
                            // For example, items with PA 12.40 and 7.60 give 20.00 for all three.
                            invRequest.Invoice.IsIssuerInVAT = false;
                            invRequest.Invoice.SameTaxes = null;
                            foreach (var item in invRequest.Invoice.Items)
                            {
                                item.VASpecified = false;
                                item.VRSpecified = false;
                                item.UPB = item.UPA;
                                item.PB = item.PA;
                            }
                            invRequest.Invoice.TotPrice = eFiscal.Shared.FiscalService.Common.RoundDecimal(invRequest.Invoice.Items.Sum(a => a.PA).ToString("0.0000"), "0.00");
                            invRequest.Invoice.TotPriceWoVAT = invRequest.Invoice.TotPrice;
                            invRequest.Invoice.TotVATAmtSpecified = false;
                            invRequest.Invoice.TaxFreeAmt = invRequest.Invoice.TotPrice;
                            invRequest.Invoice.TaxFreeAmtSpecified = true;
                        }
                    }

                    // The old signature is dropped, and a new UUID and send time are set, so the
                    // resend goes out as a new message.
                    invRequest.Signature = null;
                    invRequest.Header.UUID = Guid.NewGuid().ToString();
                    invRequest.Header.SendDateTime = eFiscal.Shared.FiscalService.Common.forXML(DateTime.Now);
                    var receipt = new eFiscal.Shared.FiscalService.RegisterInvoiceRequest();
                    receipt.RevID = invRequest.RevID;
                    // An invoice type left unset becomes INVOICE.
                    if (!invRequest.Invoice.InvTypeSpecified)
                    {
                        invRequest.Invoice.InvType = eFiscal.Shared.FiscalService.InvoiceTSType.INVOICE;
                        invRequest.Invoice.InvTypeSpecified = true;
                    }
                    if (invRequest.Invoice.Buyer != null && !invRequest.Invoice.Buyer.IDTypeSpecified)
                    {
                        // Marks IDType as present so the serializer writes it for an existing
                        // buyer.
                        invRequest.Invoice.Buyer.IDTypeSpecified = true;
                    }
                    // Uses the row's own IND and sends the request as rebuilt here, without going
                    // through Micros.CreateInvoiceRequest.
                    var resendError = FiskalizujRed(invRequest, out receipt, ind);

                    // Only an empty error string counts as success. The row whose IKOF cell equals
                    // ikof is then removed, although the whole grid is reloaded after the batch
                    // anyway.
                    if (resendError == "")
                    {
                        foreach (DataGridViewRow row in unfiscalizedChecksDGV.Rows)
                        {
                            if (row.Cells[6].Value.ToString().Equals(ikof))
                            {
                                unfiscalizedChecksDGV.Rows.Remove(row);
                                break;
                            }
                        }
                    }
                    else
                    {
                        var message = "";
                        // Three known service messages get a short translated text. Any other
                        // error shows a general text followed by the raw error.
                        switch (resendError.Trim())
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
                                message = "Račun nije moguće fiskalizovati, molimo kontaktirajte administratora." + System.Environment.NewLine + System.Environment.NewLine + resendError;
                                break;
                        }
                        // Yes lets the batch continue with the next checked row. No sets stop, so
                        // the loop in FiscalizeRows_Click breaks before the next row.
                        if (MessageBox.Show(message + System.Environment.NewLine + System.Environment.NewLine + "Da li želite da nastavite sa fiskalizacijom odabranih računa?", "Greška", MessageBoxButtons.YesNo) == DialogResult.No)
                        {
                            stop = true;
                            return;
                        }

                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception on these paths, including parse, XML or file errors, is shown
                // here. stop stays unchanged, so the batch continues.
                MessageBox.Show(ex.Message);
            }
        }

        /// <summary>
        /// Sends the given request object as is, since receipt refers to the same instance. It
        /// first stores a database record and then fiscalizes with that record's ID and IND. A null
        /// record returns "Greska!" and nothing is sent.
        /// </summary>
        private string FiskalizujRed(eFiscal.Shared.FiscalService.RegisterInvoiceRequest r, out eFiscal.Shared.FiscalService.RegisterInvoiceRequest receipt, string ind)
        {
            receipt = r;
            var fiscalRecord = FiscalMethods.CreateDbRequest(receipt, ind, "");
            if (fiscalRecord == null)
            {
                return "Greska!";
            }
            return FiscalMethods.RegisterInvoiceFiscalize(receipt, fiscalRecord.ID, fiscalRecord.IND).Error;
        }

        /// <summary>
        /// Rebuilds the request through Micros.CreateInvoiceRequest, then returns either the
        /// "GRESKA!" text from Storno_ref or the amount-mismatch message when no database record is
        /// created. Unlike FiskalizujRed, it passes the ind argument to the fiscalize call instead
        /// of the record's IND.
        /// </summary>
        private string Fiskalizuj(eFiscal.Shared.FiscalService.RegisterInvoiceRequest r, out eFiscal.Shared.FiscalService.RegisterInvoiceRequest receipt, string ind)
        {
            receipt = Micros.CreateInvoiceRequest(r, ind, false);

            if (receipt.Storno_ref != null && receipt.Storno_ref.ToUpper().StartsWith("GRESKA!"))
            {
                return receipt.Storno_ref;
            }

            var fiscalRecord = FiscalMethods.CreateDbRequest(receipt, ind, "");
            if (fiscalRecord == null)
            {
                return "Iznos racuna ne odgovara stavkama. Molimo provjerite stavke.";
            }
            return FiscalMethods.RegisterInvoiceFiscalize(receipt, fiscalRecord.ID, ind).Error;
        }
    }
}
