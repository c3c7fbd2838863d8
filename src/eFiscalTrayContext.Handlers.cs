/*
 * Watches a folder for new invoice files, fiscalizes each one and prints the receipt, and also
 * holds the tray menu handlers that open the application's forms. FileListener builds a
 * FileSystemWatcher whose Created events go to File_Created. That handler reads the file into a
 * request, checks the cash deposit, and passes the request to Fiskalizuj. Fiskalizuj builds the
 * final request, stores it and registers it, returning an error text. The handler then renames or
 * archives the file by app type and prints unless the error text or the type rules it out.
 * OrderTest and Comparer are static helpers for order handling and item matching.
 */
using System.Windows.Forms;
using System;
using System.Linq;
using eFiscal.Shared.Models;
using eFiscal.Shared.FiscalService;
using System.Net;
using System.Xml.Serialization;
using System.IO;
using eFiscalTray.Printing;
using eFiscalTray.Fiscalization;
using System.Globalization;
using System.Configuration;
using eFiscal.Shared.Fiscal;
using System.Collections.Generic;
using eFiscal.Shared;
using System.Threading;
using System.ComponentModel;

namespace eFiscalTray
{
    partial class eFiscalTrayContext : ApplicationContext
    {
        #region Declarations

        /// <summary>
        /// A fixed en-US culture held once for the whole class, not per instance.
        /// </summary>
        public static CultureInfo ci = CultureInfo.GetCultureInfo("en-US");
        /// <summary>
        /// One HttpListener shared by every instance, created by the static field initializer
        /// before the type is first used.
        /// </summary>
        public static HttpListener listener = new HttpListener();

        #endregion
        /// <summary>
        /// Has the DoWork signature of a BackgroundWorker. It reads configuration and then attaches
        /// the folder watcher that drives File_Created.
        /// </summary>
        public void FileListener(object sender, DoWorkEventArgs e)
        {
            Configuration configuration =ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);


            var elem = configuration.AppSettings.Settings["ENU"];
            if (elem != null)
            {
                // int.Parse throws FormatException if the ENU setting is present but not numeric,
                // which ends the method before the watcher is created.
                var id = int.Parse(elem.Value);
            }

            // With no folder path configured, no watcher is created and no file events are ever
            // raised.
            if (path != null)
            {
                try
                {
                    fsw = new FileSystemWatcher(path);
                    // Setting SynchronizingObject makes the watcher raise Created through
                    // syncControl, so File_Created runs on that control's thread rather than a
                    // thread-pool thread.
                    fsw.SynchronizingObject = syncControl;
                    fsw.EnableRaisingEvents = true;
                    fsw.Created += File_Created;
                }
                catch (Exception)
                {
                    // The FileSystemWatcher constructor throws when the directory does not exist,
                    // which lands here and shows the message instead of crashing the worker.
                    MessageBox.Show("Odabrani folder ne postoji!");
                }
            }
        }

        /// <summary>
        /// Handles one created file from start to finish: parse, validate, check the deposit,
        /// fiscalize, rename or archive, then print.
        /// </summary>
        private void File_Created(Object sender, FileSystemEventArgs e)
        {
            // Only these three app types wait two seconds before the file is read. Because events
            // come through syncControl, the wait blocks that control's thread.
            if (App.appType == App.AppType.MB || App.appType == App.AppType.Autograf || App.appType == App.AppType.Spareceipts)
            {
                Thread.Sleep(2000);
            }
            try
            {
                #region vars

                string csv = e.FullPath;
                var appType = App.appType;

                #endregion vars
                try
                {
                    
                    // The test matches ".txt" anywhere in the full path, not only as the
                    // extension. For example, "a.txt.csv" is skipped as well.
                    if (csv.Contains(".txt"))
                    {
                        return;
                    }

                    var ctx = new FiscalContext(false, false);
                    List<SpasoftItem> items = SpasoftItem.readFile(csv);
                    var request = SpasoftItem.CreateRegisterInvoiceRequest(items, ctx, false);
                    

                    // This exact text stops processing without fiscalizing. Any other Storno_ref
                    // starting with "GRESKA!" in any letter case is shown but processing
                    // continues.
                    if (request.Storno_ref == "Greska! Racun je vec fiskalizovan!")
                    {
                        System.Windows.Forms.MessageBox.Show(request.Storno_ref);
                        return;
                    }
                    else if (request.Storno_ref != null && request.Storno_ref.ToUpper().StartsWith("GRESKA!"))
                    {
                        System.Windows.Forms.MessageBox.Show(request.Storno_ref);
                    }


                    // All returns true on an empty PayMethods array, so an invoice with no payment
                    // methods is also skipped here, as is one with a zero total.
                    if ((request.Invoice.PayMethods.All(a => a.Type == PaymentMethodTypeSType.ORDER && request.Storno_ref != "MICROS")) || request.Invoice.TotPrice == 0) //ovdje je za micros, micros sigurno istu cijenu mora imati
                    {
                        return;
                    }

                    // For Autograf, a payment dialog is shown once per payment method. Each dialog
                    // sets that method's type, but TypeOfInv and Buyer are overwritten each time,
                    // so the last dialog's choices win.
                    if (App.appType == App.AppType.Autograf && request.Storno_ref != "MICROS")
                    {
                        foreach (var r in request.Invoice.PayMethods)
                        {
                            using (QUASANIXPayment paym = new QUASANIXPayment(r.Amt))
                            {
                                paym.StartPosition = FormStartPosition.CenterScreen;
                                paym.BringToFront();
                                paym.ShowDialog();
                                r.Type = paym.paymentMethodType;
                                request.Invoice.TypeOfInv = paym.InvoiceSType;
                                request.Invoice.Buyer = paym.buyer;
                            }
                        }
                    }

                    // This instance is replaced by Fiskalizuj's out parameter before it is read.
                    var receipt = new RegisterInvoiceRequest();

                    var depozitAutoRegValid = App.autoDeposit;
                    var depozitIznos = App.deposit;

                    // With automatic deposit on and no deposit recorded for the invoice date, an
                    // INITIAL deposit of App.deposit is registered first, and a failed
                    // registration aborts the invoice. The non-short-circuit & evaluates
                    // Depozit.Unesen even when auto deposit is off.
                    if (!Depozit.Unesen(request.Invoice.IssueDateTime.Date, false) & depozitAutoRegValid)
                    {
                        if (!FiscalMethods.RegisterCashDeposit(Opera.CashDeposit(depozitIznos, CashDepositOperationSType.INITIAL)).Success)
                        {
                            MessageBox.Show("Neuspješna registracija depozita!");

                            return;
                        }
                    }
                    else if(!Depozit.Unesen(request.Invoice.IssueDateTime.Date, false))
                    {
                        MessageBox.Show("Depozit nije registrovan.");
                        return;
                    }

                    // receipt gets the request built by Micros.CreateInvoiceRequest, and that request
                    // is what gets printed. An empty or null result means success.
                    string error = Fiskalizuj(request, out receipt, "S", false) ?? "";
                    // Because of the ?? "" above, error is never null here. Only the empty string
                    // marks success.
                    if (error == "" || error == null)
                    {
                        if (appType == App.AppType.Spareceipts)
                        {
                            try
                            {
                                string oldName = e.FullPath;
                                string dir = @"C:\spareceipts\";
                                // The year comes from the current clock, not the invoice date. For
                                // example, invoice number 57 gives the four-digit current year
                                // followed by "57.csv", with no separator.
                                string newName = dir + DateTime.Now.Year.ToString() + request.Invoice.InvOrdNum + ".csv";

                                File.Copy(oldName, newName, true);
                                // Replace changes every ".csv" in the path. For example, "r1.csv"
                                // becomes "r1-FISCALIZED.txt".
                                File.Move(csv, csv.Replace(".csv", "-FISCALIZED.txt"));
                            }
                            catch (Exception ex)
                            {
                                // Rename and copy failures are logged to RenameDebugEx.txt in the
                                // working directory and do not stop printing or the rest of the
                                // handler.
                                File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Exception: " + ex.Message + "\n");
                                if (ex.InnerException != null)
                                {
                                    File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Inner Exception: " + ex.InnerException.Message + "\n");
                                }
                            }
                        }
                        string codesFile = "";
                        if (App.appType == App.AppType.MB)
                        {
                            try
                            {
                                File.Move(csv, csv.Replace(".csv", "-FISCALIZED.txt"));
                            }
                            catch (Exception ex)
                            {
                                File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Exception: " + ex.Message + "\n");
                                if (ex.InnerException != null)
                                {
                                    File.AppendAllText("RenameDebugEx.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Inner Exception: " + ex.InnerException.Message + "\n");
                                }
                            }
                            // MB keeps one codes file per invoice issue year, named after the
                            // year, in a fixed folder.
                            string folder = @"D:\QRCodeImages\CSV\";
                            var year = request.Invoice.IssueDateTime.Year;
                            codesFile = folder + year + ".txt";

                            // The stored record is matched by the invoice IIC. If no row matches,
                            // fiscData is null, and the append below throws into its catch, which logs
                            // the error to FileListenerDebug.txt.
                            var fiscData = ctx.fiscData.Where(a => a.IKOF == request.Invoice.IIC).FirstOrDefault();

                            try
                            {
                                // Each record is one line of the form MICROS_NO,IKOF,JIKR,LINK;
                                // appended to that year's file.
                                File.AppendAllText(codesFile, request.MICROS_NO + "," + fiscData.IKOF + "," + fiscData.JIKR + "," + fiscData.LINK + ";" +
                                Environment.NewLine);
                            }
                            catch (Exception ex)
                            {
                                File.AppendAllText("FileListenerDebug.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Exception: " + ex.Message + "\n");
                                if (ex.InnerException != null)
                                {
                                    File.AppendAllText("FileListenerDebug.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Inner Exception: " + ex.InnerException.Message + "\n");
                                }
                            }
                        }

                        // This sets codesFile for every type except Autograf, which overwrites the MB
                        // path set above. codesFile is not read after this point.
                        if (App.appType != App.AppType.Autograf)
                        {
                            string folder = @"C:\spareceipts\";
                            var year = request.Invoice.IssueDateTime.Year;
                            codesFile = folder + year + ".txt";
                        }
                    }
                    else
                    {
                        MessageBox.Show(error);
                    }

                    // Printing is skipped for every error text this class or the fiscal helpers
                    // can return, and always for MB. A new error message that matches none of
                    // these tests would still print receipt, so any new message should be added here.
                    if (error != "Greska! Racun je vec fiskalizovan!" && !error.Contains("The TIN") && !error.Contains("Code=11") && !error.Contains("XML validation against") && error != "Iznos racuna ne odgovara stavkama. Molimo provjerite stavke." && !error.ToUpper().StartsWith("GRESKA!") && error != "Order nije u potpunosti storniran. Molimo provjerite ordere."
                         && App.appType != App.AppType.MB
                        )
                    {
                        // A failed print is retried once after two seconds. Only a second failure
                        // shows the printer-unavailable message.
                        try
                        {
                            PrinterSettings.PrintReceipt(receipt, false);
                        }
                        catch (Exception)
                        {
                            Thread.Sleep(2000);

                            try
                            {
                                PrinterSettings.PrintReceipt(receipt, false);
                            }
                            catch (Exception)
                            {
                                MessageBox.Show("Stampac je nedostupan.");
                            }

                        }

                    }
                }
                catch (Exception ex)
                {
                    // Any failure inside the processing block is logged to DEBUG.txt. The message
                    // box appears only if writing that log fails too.
                    try
                    {
                        File.AppendAllText("DEBUG.txt", "soltevikex:" + ex.Message + "\n");
                        if (ex.InnerException != null)
                        {
                            File.AppendAllText("DEBUG.txt", "Inner: " + ex.InnerException.Message + "\n");
                        }
                    }
                    catch (Exception)
                    {
                        MessageBox.Show(ex.Message);
                    }

                }
            }
            catch (Exception ex)
            {
                // Failures outside the inner block are logged, and then the whole handler runs
                // again for the same file after two seconds by calling itself. If the logging
                // fails, the error is shown and the same retry follows.
                try
                {
                    File.AppendAllText("QUASANIX file debug.txt", "QUASANIX:" + ex.Message + "\n");
                    Thread.Sleep(2000);
                    File_Created(sender, e);
                }
                catch (Exception ex2)
                {
                    MessageBox.Show(ex2.Message);
                    Thread.Sleep(2000);
                    File_Created(sender, e);
                }

            }

        }

        /// <summary>
        /// This and the other ENU-gated menu items show the "not registered" error instead of the
        /// form when App.registered is false.
        /// </summary>
        void MenuItemFiskalizuj(object sender, EventArgs e)
        {
            if(App.registered)
            {
                using (Fiskalizuj f = new Fiskalizuj())
                    f.ShowDialog();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("ENU nije registrovan.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        void MenuItemStanjeKase(object sender, EventArgs e)
        {
            if(App.registered)
            {
                using (StanjeKase f = new StanjeKase())
                    f.ShowDialog();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("ENU nije registrovan.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        void MenuItemNefiskalizovaniRacuni(object sender, EventArgs e)
        {
            if(App.registered)
            {
                // Both branches open NefiskalizovaniRacuni2, so the app type does not change which
                // form appears.
                if(App.appType == App.AppType.Std || App.appType == App.AppType.Spareceipts || App.appType == App.AppType.Autograf)
                {
                    using (NefiskalizovaniRacuni2 f = new NefiskalizovaniRacuni2())
                        f.ShowDialog();
                }
                else
                {
                    using (NefiskalizovaniRacuni2 f = new NefiskalizovaniRacuni2())
                        f.ShowDialog();
                }
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("ENU nije registrovan.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        void MenuItemIzvjestaji(object sender, EventArgs e)
        {
           using (var db = new FiscalContext(false, false))
            {
                // For admin users, the reports menu ends the whole process with exit code 1 when
                // no settings row has the VALUE "Fiscal". Non-admin users skip this check and
                // always get the form.
                if(App.admin)
                {
                    if (!db.fiscSettings.Any(a => a.VALUE == "Fiscal"))
                    {
                        // The tray icon is hidden before Environment.Exit so the icon does not
                        // stay in the notification area after the process ends.
                        TrayIcon.Visible = false;
                        Environment.Exit(1);
                        return;
                    }
                }
                using (Izvjestaji f = new Izvjestaji())
                    f.ShowDialog();
            }
        }

        void MenuItemOperatori(object sender, EventArgs e)
        {
            using (Operatori f = new Operatori())
                f.ShowDialog();
        }

        void MenuItemRegistrujENU(object sender, EventArgs e)
        {
            using (RegistracijaENU f = new RegistracijaENU())
                f.ShowDialog();
        }

        void MenuItemNefiskalizovani(object sender, EventArgs e)
        {
            using (NesumarizovaniRacuni f = new NesumarizovaniRacuni())
                f.ShowDialog();
        }

        void MenuItemFiskalizovani(object sender, EventArgs e)
        {
            if (App.registered)
            {
                // Only for this one PIB on the Std type, the full invoice list sits behind a
                // password prompt. Closing the prompt without success returns without opening the
                // list.
                if(App.PIB == "02326175" && App.appType == App.AppType.Std)
                {
                    using (AdministratorskaLozinka al = new AdministratorskaLozinka())
                    {
                        // The expected password is the four characters of the PIB starting at
                        // index 4.
                        al.password = App.PIB.Substring(4, 4);
                        al.ShowDialog();
                        if (!al.success)
                        {
                            return;
                        }
                    }
                }
                using (SviRacuni f = new SviRacuni())
                    f.ShowDialog();
            }
            else
            {
                System.Windows.Forms.MessageBox.Show("ENU nije registrovan.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Hand);
            }
        }

        void OnApplicationExit(Object sender, EventArgs e)
        {
            TrayIcon.Visible = false;
        }

        private void TrayIcon_DoubleClick(object sender, EventArgs e)
        {
        }
        void MenItemZatvoriAplikaciju(object sender, EventArgs e)
        {
           
                DialogResult upit;
                // Button2 (No) is the default, so pressing Enter does not close the application.
                upit = MessageBox.Show("Da li ste sigurni da želite da zatvorite eFiscal aplikaciju? Ubuduće se računi neće fiskalizovati!",
                        "Potvrda",
                        MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);

                if (upit == DialogResult.Yes)
                {
                    TrayIcon.Visible = false;
                    Environment.Exit(1);

                }

            

        }

        /// <summary>
        /// Runs the three fiscal steps in order: build the final request, store it, then register
        /// it. It returns the first error text met, or response.Error from registration.
        /// </summary>
        string Fiskalizuj(RegisterInvoiceRequest r, out RegisterInvoiceRequest receipt, string ind, bool discount)
        {
            paperWidth = PrinterSettings.paperWidth;
            // int.Parse requires the configured paper width to be numeric; a non-numeric value
            // throws FormatException before any fiscal step runs.
            printFiscal = new PrintFiscal(int.Parse(paperWidth), null);

            if(App.logging)
            {
                App.Log("Fiskalizuj() Precreate", r.MICROS_ID);

            }

            receipt = Micros.CreateInvoiceRequest(r, ind, discount, "", "", "", "");
            if(App.logging)
            {
                App.Log("Fiskalizuj() Created", r.MICROS_ID);
            }

            // The prefix test ignores letter case here, while the STORNO_REF test below is
            // case-sensitive.
            if (receipt.Storno_ref != null && receipt.Storno_ref.ToUpper().StartsWith("GRESKA!"))
            {
                App.Log("Fiskalizuj error: " + receipt.Storno_ref, "");
                return receipt.Storno_ref;
            }
            if(App.logging)
            {
                App.Log("Fiskalizuj() PrecreateDb", r.MICROS_ID);
            }
            FiscalRequest req = FiscalMethods.CreateDbRequest(receipt, ind, "");
            if(App.logging)
            {
                App.Log("Fiskalizuj() PrecreateDbcreated", r.MICROS_ID);
            }

            // A null request from CreateDbRequest is reported as an item-amount mismatch.
            // File_Created treats that exact text as a reason not to print.
            if (req == null)
            {
                return "Iznos racuna ne odgovara stavkama. Molimo provjerite stavke.";
            }
            else if (req.STORNO_REF != null && req.STORNO_REF.StartsWith("Greska!"))
            {
                // Substring(8) drops the "Greska! " prefix, which is seven characters plus a
                // space. For example, "Greska! X" returns "X".
                return req.STORNO_REF.Substring(8);
            }

            var response = FiscalMethods.RegisterInvoiceFiscalize(receipt, req.ID, ind, false);

            return response.Error;
        }

        /// <summary>
        /// Decides, for a Micros order, whether it is fiscalized as a new order, recalculated
        /// against a summary, or reported as already summarized. It returns the resulting text,
        /// with receipt set to the request after ENU settings are applied.
        /// </summary>
        public static string OrderTest(RegisterInvoiceRequest req, out RegisterInvoiceRequest receipt, bool finalOrder)
        {
            if(App.logging)
            {
                App.Log("OrderTest()", req.MICROS_ID);
            }

            using (var db = new FiscalContext(false, false))
            {
                req = Micros.AssignENUSettings(req);
                if(App.logging)
                {
                    App.Log("OrderTest().AssignEnuSettings", req.MICROS_ID);
                }

                string result = "";

                // An order is new when no stored request has the same ORG, ORGJED and REV, no
                // SUMMARY_REF, a table other than ROOM or PM, and a non-null IKOF, and the request
                // has at least one item. An order with no items always goes to the else branch.
                if (!db.fiscRequests.Any(a => a.ORG == req.MICROS_ID && a.ORGJED == req.MICROS_NO && a.REV == req.RevID
               && a.SUMMARY_REF == null && a.TABLE_NUMBER != "ROOM" && a.TABLE_NUMBER != "PM" && a.IKOF != null) && (req.Invoice.Items.Length > 0)) //da li order postoji u bazi
                {
                    if (App.logging)
                    {
                        App.Log("OrderTest().if", req.MICROS_ID);
                    }

                    result = Micros.Fiskalizuj(req, "M", "");
                    if (App.logging)
                    {
                        App.Log("OrderTest() resp:" + result, req.MICROS_ID);
                    }

                    // The order is printed only on the final order or when Storno_ref is "ORDER
                    // S".
                    if (finalOrder || req.Storno_ref == "ORDER S")
                    {
                        PrinterSettings.PrintReceipt(req, false, "yes");
                    }
                }
                else
                {
                    // This looks for a stored non-order request with a FIC for the same ORG,
                    // ORGJED and REV. Finding one means the order is already covered by a
                    // summarized receipt.
                    var dbReq = db.fiscRequests.Where(a => a.ORG == req.MICROS_ID && a.ORGJED == req.MICROS_NO && a.REV == req.RevID
               && a.ORDERS == false && a.TABLE_NUMBER != "ROOM" && a.TABLE_NUMBER != "PM" && a.FIC != null).FirstOrDefault();

                    if (App.logging)
                    {
                        App.Log("OrderTest().else.summary", req.MICROS_ID);
                    }

                    if (dbReq == null)
                    {
                        if (App.logging)
                        {
                            App.Log("OrderTest().else.summary.if", req.MICROS_ID);
                        }

                        result = ReceiptFiscalization.CalculateOrder(req, finalOrder, false, false, false, false, false);

                        if (App.logging)
                        {
                            App.Log("OrderTest().else.summary.if resp:" + result, req.MICROS_ID);
                        }

                        if (result.Contains("Suma ordera nije jednaka iznosu racuna"))
                        {
                            // With attempts starting at 1 and the break at 5, CalculateOrder is
                            // called at most five times in all: once above and up to four retries
                            // here.
                            int attempts = 1;
                            while (result.Contains("Suma ordera nije jednaka iznosu racuna"))
                            {
                                if (attempts == 5)
                                {
                                    break;
                                }
                                attempts++;
                                result = ReceiptFiscalization.CalculateOrder(req, finalOrder, false, false, false, false, false);
                            }
                        }


                    }
                    else
                    {
                        // The amount is written with the current culture's default number format,
                        // followed directly by "e".
                        result = $"Ovaj racun je sumarizovan iznosom {dbReq.AMOUNT}e.";
                    }
                }
                // receipt is the request returned by AssignENUSettings, not the caller's original
                // object.
                receipt = req;
                return result;
            }
        }
        /// <summary>
        /// Treats two invoice items as equal when C and VR match and Q and UPA match in absolute
        /// value. For example, a line with Q 2 equals one with Q -2 and otherwise the same fields.
        /// </summary>
        public class Comparer : IEqualityComparer<InvoiceItemType>
        {
            public bool Equals(InvoiceItemType x, InvoiceItemType y)
            {
                return x.C == y.C && Math.Abs(x.Q) == Math.Abs(y.Q) && Math.Abs(x.UPA) == Math.Abs(y.UPA) && x.VR == y.VR;
            }

            /// <summary>
            /// The hash uses the same absolute values as Equals, so items that compare equal also
            /// hash equally in sets and in Distinct.
            /// </summary>
            public int GetHashCode(InvoiceItemType obj) => (obj.C, Math.Abs(obj.Q), Math.Abs(obj.UPA), obj.VR).GetHashCode();
        }
    }
}
