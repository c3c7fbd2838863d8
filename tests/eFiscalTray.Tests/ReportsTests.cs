// The reports form ("Izvještaji") through its own controls, on fiscalized requests of ENU 9000 seeded
// for two days and two operators. Seeded rows carry ORG / ROOMNO "T9-..." or ENU 9000 and are removed
// after each test.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data.Entity;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Reflection.Emit;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using System.Xml.Serialization;
using ClosedXML.Excel;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using Xunit;

namespace eFiscalTray.Tests
{
    /// <summary>
    /// Each test seeds ENU 9000 with its settings, five bills over two days, meal rows and the ENU
    /// entry in the exe config. Dispose removes the rows and restores the config file, the static
    /// App flags and the thread culture, so tests do not affect one another.
    /// </summary>
    public class ReportsTests : IDisposable
    {
        const int Enu = 9000;
        const string Code = "tt900aa900";
        static readonly DateTime Today = DateTime.Today, Yesterday = DateTime.Today.AddDays(-1);
        /// <summary>
        /// The one context that seeds and edits rows; where a test needs the database's own values,
        /// it reads them through AsNoTracking or a fresh context.
        /// </summary>
        readonly FiscalContext db = new FiscalContext(false, false);
        readonly string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        /// <summary>
        /// The config file's text before the test rewrites its ENU key; Dispose writes it back.
        /// </summary>
        readonly string configText;
        readonly CultureInfo culture = Thread.CurrentThread.CurrentCulture;
        Izvjestaji form;

        // The test host's domain has no entry assembly (the program's exe, whose folder the form reads):
        // a do-nothing exe run in the domain becomes it.
        static ReportsTests()
        {
            // The static constructor runs once per domain, and it does nothing when an entry
            // assembly already exists.
            if (Assembly.GetEntryAssembly() != null)
                return;
            var dir = AppDomain.CurrentDomain.BaseDirectory;
            // Save access lets the dynamic assembly be written as a file, and ExecuteAssembly
            // needs a path to run. The module's file name must match the name passed to Save.
            var exe = AppDomain.CurrentDomain.DefineDynamicAssembly(new AssemblyName("t9entry"), AssemblyBuilderAccess.Save, dir);
            var type = exe.DefineDynamicModule("t9entry", "t9entry.exe").DefineType("Entry");
            var main = type.DefineMethod("Main", MethodAttributes.Public | MethodAttributes.Static, typeof(void), Type.EmptyTypes);
            // Main only returns, so running the exe has no effect beyond the entry assembly.
            main.GetILGenerator().Emit(OpCodes.Ret);
            type.CreateType();
            exe.SetEntryPoint(main);
            exe.Save("t9entry.exe");
            AppDomain.CurrentDomain.ExecuteAssembly(Path.Combine(dir, "t9entry.exe"));
        }

        public ReportsTests()
        {
            // The config text is read before Cleanup and before the ENU key is changed, so Dispose
            // restores the file as it was found.
            configText = File.ReadAllText(configFile);
            Cleanup();
            // The enus row gives the device its code and its "T9 Kasa" description, which the
            // admin tests select as "T9 Kasa(tt900aa900)".
            db.Database.ExecuteSqlCommand("INSERT INTO enus (id, code, descr, host, org) VALUES (9000, 'tt900aa900', 'T9 Kasa', 't9host', 'T9-PJ')");
            // Put edits existing rows, and its Single throws unless exactly one row matches, so
            // the keys it sets must already be among the rows this call adds. SoftCode is added as
            // a new row instead.
            App.AddRows(Enu);
            Put("ENU", "Company", "T9 Firma");
            Put("ENU", "OperatorCode", "aa111aa111");
            Put("Objekat", "HotelCode", "ZENVANO*4");
            Put("OperatorsSummary", "Reports", "True");
            db.fiscSettings.Add(new Setting { KEY = "SoftCode", VALUE = "cl141rw453", TYPE = "ENU", ENU = Enu });
            // Yesterday: Ana's coffee in cash, Marko's pizza by card. Today: a coffee, its reversal, and a
            // transfer that has no FIC (already classified); the rest are classified by the report.
            Add(1, Yesterday.AddHours(9), "T9 Ana", "T9 Kafa", 2, 1.21m, 21, PaymentMethodTypeSType.BANKNOTE);
            // Yesterday's figures: 2 × 1.21 = 2.42 at 21% (base 2.00, tax 0.42, cash) and 10.70 at
            // 7% (base 10.00, tax 0.70, card), as the "Kraj dana" expectations require.
            Add(2, Yesterday.AddHours(10), "T9 Marko", "T9 Pizza", 1, 10.70m, 7, PaymentMethodTypeSType.CARD);
            Add(3, Today.AddHours(9), "T9 Ana", "T9 Kafa", 1, 1.21m, 21, PaymentMethodTypeSType.BANKNOTE);
            // Quantity -1 reverses bill 3, so the 21% turnover over both days stays 2.42 and bill
            // 3 becomes VOIDED once classified.
            Add(4, Today.AddHours(10), "T9 Marko", "T9 Kafa", -1, 1.21m, 21, PaymentMethodTypeSType.BANKNOTE, "T9IKOF3");
            var offline = Add(5, Today.AddHours(11), "T9 Marko", "T9 Sok", 1, 2.14m, 7, PaymentMethodTypeSType.ACCOUNT);
            // With no FIC the bill counts as offline and not fiscalized. Its tax, base and
            // transfer amount (2.14 at 7% is 2.00 + 0.14) are stored ready-made, as "Presjek
            // stanja" expects.
            offline.FIC = null;
            offline.INVTYPE = "INVOICE";
            offline.SUBSEQUENT = false;
            offline.TAX_B = 0.14m;
            offline.TAX_B_BASE = 2.00m;
            offline.PAYMENT_VIRMAN = 2.14m;
            // Type E gives the expected guests (10). Type U is split by reservation into board (8)
            // and personal meals (6).
            Meal(Today, "E", "Dorucak", 10, "Regular meal");
            Meal(Today, "U", "Dorucak", 8, "Regular meal");
            Meal(Yesterday, "U", "Vecera", 6, "Personal meal");
            // One save for everything seeded above; until then the requests exist only in the
            // context.
            db.SaveChanges();

            var cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // The key is removed first so that only one ENU value remains. Saving in Modified mode
            // writes the exe's config file, which App.Set then reads.
            cfg.AppSettings.Settings.Remove("ENU");
            cfg.AppSettings.Settings.Add("ENU", Enu.ToString());
            cfg.Save(ConfigurationSaveMode.Modified);
            App.Set();
        }

        void Put(string type, string key, string value)
        {
            db.fiscSettings.Single(a => a.ENU == Enu && a.TYPE == type && a.KEY == key).VALUE = value;
            db.SaveChanges();
        }

        FiscalRequest Add(int no, DateTime when, string user, string item, double q, decimal upa, decimal rate, PaymentMethodTypeSType pay, string correctiveOf = null)
        {
            // For example, coffee 2 × 1.21 = 2.42 and 2.42/1.21 = 2.00, so the tax is 0.42; pizza
            // 10.70/1.07 = 10.00, tax 0.70. Adding 0.00m gives the rounded value at least two
            // decimal places, so 2 is serialized as 2.00.
            decimal total = (decimal)q * upa, net = Math.Round(total / (1 + rate / 100), 2) + 0.00m;
            var invoice = new RegisterInvoiceRequest
            {
                Header = new RegisterInvoiceRequestHeaderType(),
                Invoice = new InvoiceType
                {
                    IIC = "T9IKOF" + no, InvNum = "T9/" + no, IssueDateTime = when, TotPrice = total, IsIssuerInVAT = true, OperatorCode = user,
                    Items = new[] { new InvoiceItemType { N = item, C = item, Q = q, UPA = upa, VR = rate, VRSpecified = true } },
                    SameTaxes = new[] { new SameTaxType { VATRate = rate, VATRateSpecified = true, PriceBefVAT = net, VATAmt = total - net, VATAmtSpecified = true } },
                    PayMethods = new[] { new PayMethodType { Type = pay, Amt = total } },
                    CorrectiveInv = correctiveOf == null ? null : new CorrectiveInvType { IICRef = correctiveOf, IssueDateTime = when },
                }
            };
            var xml = new StringWriter();
            new XmlSerializer(typeof(RegisterInvoiceRequest)).Serialize(xml, invoice);
            // INVTYPE, SUBSEQUENT and the other classification columns are left empty. ORG "T9-" +
            // no is what Cleanup matches and what the tests look rows up by.
            var request = new FiscalRequest
            {
                IND = "M", ORG = "T9-" + no, ORGJED = 100 + no, ORGJEDCODE = "T9-PJ", ENUCODE = Code, ENU = Enu, INVNO = no,
                IKOF = "T9IKOF" + no, FIC = "T9-FIC-" + no, DATUM = when, DATUM_RACUNA = when, AMOUNT = total,
                USER_NAME = user, REQUEST = xml.ToString(), REQUEST_TYPE = "RegisterInvoice"
            };
            // The request is added but not saved, so callers can change the returned entity (FIC,
            // IKOF, type) before their own SaveChanges.
            db.fiscRequests.Add(request);
            return request;
        }

        void Meal(DateTime day, string type, string meal, int adults, string reservation)
        {
            // The ROOMNO prefix "T9-" is what Cleanup matches.
            db.fiscMisc.Add(new FiscalMisc { DATUM = day, TYPE = type, PLACEHOLDER1 = meal, PLACEHOLDER2 = "ZENVANO", PLACEHOLDER3 = "4", ADULTS = adults, RESERVATION = reservation, ROOMNO = "T9-" + meal });
        }

        void Cleanup()
        {
            // The fiscaldata rows go first because their subquery needs the seeded requests, which
            // the next statement deletes.
            db.Database.ExecuteSqlCommand("DELETE FROM fiscaldata WHERE ikof IN (SELECT ikof FROM fiscalrequests WHERE org LIKE 'T9-%')");
            db.Database.ExecuteSqlCommand("DELETE FROM fiscalrequests WHERE org LIKE 'T9-%'");
            db.Database.ExecuteSqlCommand("DELETE FROM fiscalmisc WHERE roomno LIKE 'T9-%'");
            db.Database.ExecuteSqlCommand("DELETE FROM settings WHERE enu = 9000");
            db.Database.ExecuteSqlCommand("DELETE FROM enus WHERE id = 9000");
        }

        public void Dispose()
        {
            // form stays null in a test that failed before Open.
            form?.Dispose();
            Cleanup();
            File.WriteAllText(configFile, configText);
            // App's static fields outlive the test instance, so the flags the tests set are reset
            // here.
            App.admin = false;
            App.hotelCode = null;
            App.operatorsSummary = false;
            Thread.CurrentThread.CurrentCulture = culture;
        }

        T Control<T>(string name)
        {
            // This reads the designer's private control field by name. A renamed control makes
            // GetField return null, and the test then fails with a NullReferenceException.
            return (T)typeof(Izvjestaji).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        void Open()
        {
            form = new Izvjestaji();
            // Show raises the form's Load, and DoEvents processes the queued messages before the
            // test touches the controls.
            form.Show();
            Application.DoEvents();
        }

        // Picks the report and the days, then clicks the button; returns what the viewer shows.
        string Run(string report, DateTime from, DateTime to, string button = "btnPokreniIzvjestaj")
        {
            Control<ComboBox>("cbxIzvjestaj").SelectedItem = report;
            Control<DateTimePicker>("dtpPocetniDatum").Value = from;
            Control<DateTimePicker>("dtpKrajnjiDatum").Value = to;
            // The end-of-day date picker gets the start day, so single-day runs and "Kraj dana"
            // refer to the same day.
            Control<DateTimePicker>("dtpDatumKrajDana").Value = from;
            Control<Button>(button).PerformClick();
            // The viewer's first child holds the rendered report text, with fields joined by " | "
            // as the expectations assume.
            return Control<Control>("crystalReportViewer1").Controls[0].Text;
        }

        [Fact]
        public void EachReportRendersItsFiguresAndTheThermalVersionPrints()
        {
            // Over yesterday and today, the 21% totals stay 2.00/0.42 because bill 3 and its
            // reversal cancel. The 7% base is 10.00 + 2.00 = 12.00 with tax 0.84, and the coffee
            // quantity is 2 + 1 − 1 = 2 with 2.42.
            var expected = new Dictionary<string, string[]>
            {
                { "Presjek stanja", new[] { "7% | 2.00 | 0.14 | 0.14 | 2.14 | 2.00", "VIRMAN | 2.14", "Računi sa korekcijom | 1 | -1.21 | -0.21", "Računi u offline režimu rada | 1 | 2.14 | 0.14" } },
                { "Kraj dana", new[] { "21% | 2.00 | 0.42", "7% | 10.00 | 0.70", "GOTOVINA | 2.42", "KARTICA | 10.70" } },
                { "Periodični izvještaj", new[] { "21% | 2.00 | 0.42", "7% | 12.00 | 0.84", "GOTOVINA | 2.42", "KARTICA | 10.70", "VIRMAN | 2.14" } },
                { "Prodati artikli", new[] { "T9 Kafa (21%) | 2 | 0 | 2.42", "T9 Pizza (7%) | 1 | 0 | 10.70", "T9 Sok (7%) | 1 | 0 | 2.14" } },
                { "Fiskalizovani računi", new[] { "T9 Pizza | 1 | 10.70 | T9/2 | T9IKOF2 | T9-FIC-2", "T9 Kafa | -1 | -1.21 | T9/4 | T9IKOF4 | T9-FIC-4" } },
                { "Nefiskalizovani računi", new[] { "T9 Sok | 1 | 2.14 | T9/5 | T9IKOF5" } },
                { "Stornirani računi", new[] { "T9 Kafa | -1 | -1.21 | T9/4 | T9IKOF4 | T9-FIC-4" } },
                { "PDV promet i vrste plaćanja", new[] { "21% | 2.00 | 0.42", "7% | 12.00 | 0.84", "GOTOVINA | 2.42", "KARTICA | 10.70", "VIRMAN | 2.14" } },
                { "Registracija obroka", new[] { "Očekivanih gostiju | 10", "Pansionska ishrana | 8", "Personalna ishrana | 6" } },
            };
            Open();
            var items = Control<ComboBox>("cbxIzvjestaj").Items.Cast<string>().ToList();
            // The combo must list exactly these nine reports; order is ignored.
            Assert.Equal(expected.Keys.OrderBy(a => a), items.OrderBy(a => a));
            foreach (var report in items)
            {
                // Only "Presjek stanja" starts today; "Kraj dana" and the others start yesterday.
                var from = report == "Kraj dana" ? Yesterday : report == "Presjek stanja" ? Today : Yesterday;
                var text = Run(report, from, Today);
                foreach (var line in expected[report])
                    Assert.True(text.Contains(line), report + ": no \"" + line + "\" in\n" + text);
                if (report == "Fiskalizovani računi")
                    Assert.DoesNotContain("T9IKOF5", text);
            }

            // The default action clicks print on "Kraj dana". With the operators' summary enabled
            // this makes two jobs: the day receipt, then each operator's turnover. The printed
            // amounts use a comma as decimal separator.
            var printed = Print(Yesterday);
            Assert.Equal(2, printed.Count);
            foreach (var line in new[] { "KRAJ DANA", "PORESKA STOPA = 21%", "2,42", "PORESKA STOPA = 7%", "10,70", "KARTICA" })
                Assert.Contains(line, printed[0]);
            Assert.Contains("T9 Ana", printed[1]);
            Assert.Contains("T9 Marko", printed[1]);
        }

        [Fact]
        public void TheVATTurnoverCountsABillResentFromTheListOnce()
        {
            // the pizza sent again from "Nefiskalizovani računi": a subsequent delivery of the same IIC
            var resent = Add(6, Yesterday.AddHours(12), "T9 Marko", "T9 Pizza", 1, 10.70m, 7, PaymentMethodTypeSType.CARD);
            // Giving it the pizza's IKOF marks it as the same bill sent again, so the 7% base must
            // stay 12.00 rather than 22.00.
            resent.IKOF = "T9IKOF2";
            resent.INVTYPE = "INVOICE";
            resent.SUBSEQUENT = true;
            db.SaveChanges();
            Open();
            Assert.Contains("7% | 12.00 | 0.84", Run("Periodični izvještaj", Yesterday, Today));
            Assert.Contains("7% | 12.00 | 0.84", Run("PDV promet i vrste plaćanja", Yesterday, Today));
        }

        // A cash deposit (RegisterCashDepositInitial) or withdrawal (RegisterCashDepositWithdraw) of today, registered.
        void Cash(int no, string type, decimal amount)
        {
            // The row has an FCDC but no IKOF or invoice XML, and its DATUM is today at 08:00.
            db.fiscRequests.Add(new FiscalRequest { ORG = "T9-" + no, ENUCODE = Code, ENU = Enu, FCDC = "T9-FCDC-" + no, REQUEST_TYPE = "RegisterCashDeposit" + type, AMOUNT = amount, DATUM = Today.AddHours(8), DATUM_RACUNA = Today.AddHours(8) });
        }

        // The X report classifies the day's bills: a corrective of a bill that was never fiscalized waits as it
        // is stored, a summary lists a bill stored elsewhere beside one stored here, the full corrective voids
        // its bill; the cash takes off both of the day's withdrawals.
        [Fact]
        public void TheXReportClassifiesTheDaysBillsAndTakesOffEachWithdrawal()
        {
            // This corrects T9IKOF99, which is never stored.
            Add(7, Today.AddHours(12), "T9 Ana", "T9 Kafa", -1, 1.21m, 21, PaymentMethodTypeSType.BANKNOTE, "T9IKOF99");
            var summary = Add(8, Today.AddHours(11), "T9 Ana", "T9 Kafa", 1, 1.21m, 21, PaymentMethodTypeSType.BANKNOTE);
            var xml = new XmlSerializer(typeof(RegisterInvoiceRequest));
            var invoice = (RegisterInvoiceRequest)xml.Deserialize(new StringReader(summary.REQUEST));
            // The summary names one unknown bill and bill 3, which is stored.
            invoice.Invoice.IICRefs = new[] { new IICRefType { IIC = "T9IKOF99" }, new IICRefType { IIC = "T9IKOF3" } };
            var text = new StringWriter();
            xml.Serialize(text, invoice);
            summary.REQUEST = text.ToString();
            Cash(9, "Initial", 100.00m);
            Cash(10, "Withdraw", 20.00m);
            // The two withdrawals, 20.00 + 30.00 = 50.00, are what "Isplata gotovine" must show.
            Cash(11, "Withdraw", 30.00m);
            db.SaveChanges();
            Open();
            // the report itself (a fault in it would hand the job to the other report)
            typeof(Izvjestaji).GetMethod("IzvjestajXYZReportDataFE", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { "Presjek stanja" });
            Assert.Contains("Isplata gotovine: | 50.00", Control<Control>("crystalReportViewer1").Controls[0].Text);
            // A fresh context reads the classification the report wrote, not the seeding context's
            // cached entities.
            using (var fresh = new FiscalContext(false, false))
            {
                var listed = fresh.fiscRequests.Single(a => a.ORG == "T9-3");
                Assert.Equal("T9IKOF8", listed.SUMMARY_REF);
                // Bill 3 is listed by summary 8 and is also fully reversed by bill 4.
                Assert.True(listed.VOIDED);
                var waiting = fresh.fiscRequests.Single(a => a.ORG == "T9-7");
                Assert.True(waiting.SUBSEQUENT == null && waiting.CORRECTIVE_REF == null && waiting.INVTYPE == null);
            }
        }

        // An administrator (whose own device is another one) reports on a chosen device with the POS's business
        // day (04:00 to 04:00), then on every device, while the bills still wait to be classified.
        [Fact]
        public void AdminReportsOnTheChosenDeviceOrOnEveryDevice()
        {
            // A bill at 02:00 today belongs to yesterday's business day from 04:00 to 04:00. On
            // that day the 7% base becomes 10.00 + 2.00 = 12.00 with tax 0.84.
            Add(6, Today.AddHours(2), "T9 Marko", "T9 Sok", 1, 2.14m, 7, PaymentMethodTypeSType.CARD);
            Cash(9, "Initial", 100.00m);
            db.SaveChanges();
            // The admin flag is set before Open, and the admin's own device code is changed only
            // afterwards.
            App.admin = true;
            Open();
            App.code = "tt901aa901";
            Control<ComboBox>("cbxEnuSelector").SelectedItem = "T9 Kasa(tt900aa900)";
            Control<CheckBox>("cbxMicrosTimes").Checked = true;
            Assert.Contains("7% | 12.00 | 0.84", Run("Kraj dana", Yesterday, Yesterday));
            Assert.Contains("Inicijalni gotovinski depozit: | 100.00", Run("Presjek stanja", Today, Today));
            // The classification written by the first runs is cleared, so the all-device run sees
            // unclassified bills.
            db.Database.ExecuteSqlCommand("UPDATE fiscalrequests SET invtype = NULL WHERE org LIKE 'T9-%'");
            Control<ComboBox>("cbxEnuSelector").SelectedItem = "Svi ENU";
            Control<CheckBox>("cbxMicrosTimes").Checked = false;
            var all = Run("Kraj dana", Yesterday, Yesterday);
            // With calendar days, the 02:00 bill falls on today, so yesterday shows only the pizza
            // at 7% (10.00, 0.70).
            Assert.True(all.Contains("21% | 2.00 | 0.42") && all.Contains("7% | 10.00 | 0.70"), all);
        }

        [Fact]
        public void ThePrintOfADeviceWithoutTheOperatorsSummarySettingIsTheReport()
        {
            // With the device's OperatorsSummary rows deleted and App reloaded, ticking the
            // checkbox must still give a single job.
            db.Database.ExecuteSqlCommand("DELETE FROM settings WHERE enu = 9000 AND type = 'OperatorsSummary'");
            App.Set();
            Open();
            Control<CheckBox>("operatorsSummary").Checked = true;
            Assert.Single(Print(Yesterday));
        }

        [Fact]
        public void AnOrderTakesTheDateOfTheSummaryItNamesAndNoneWhenItIsNotStored()
        {
            Open();
            var named = new FiscalRequest { BROJ_UR = "2024-7", SUMMARY_REF = "T9IKOF2" };
            var unknown = new FiscalRequest { BROJ_UR = "2024-8", SUMMARY_REF = "T9IKOF99" };
            form.UpdateSummaryDate(new List<FiscalRequest> { unknown, named });
            // T9IKOF2 is the pizza, stored at yesterday 10:00. The unknown reference comes first
            // in the list and gets no date.
            Assert.Equal(Yesterday.AddHours(10), named.SUMMARY_DATE);
            Assert.Null(unknown.SUMMARY_DATE);
        }

        // Prints the end-of-day receipt of the day, then the turnover of each operator, on a printer at 127.0.0.1;
        // or what print prints, a receipt first.
        List<string> Print(DateTime day, Action print = null)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var printed = new List<string>();
            // Each accepted connection is one print job, read until the sender closes it. The list
            // is locked because the test thread counts it while this thread adds to it.
            var reader = new Thread(() =>
            {
                try
                {
                    while (true)
                        using (var client = listener.AcceptTcpClient())
                        using (var ms = new MemoryStream())
                        {
                            client.GetStream().CopyTo(ms);
                            // ISO-8859-1 maps every byte to one character, so no byte of the job
                            // is lost in the text.
                            lock (printed) printed.Add(Encoding.GetEncoding("ISO-8859-1").GetString(ms.ToArray()));
                        }
                }
                catch (Exception) { } // the listener stopped
            });
            reader.Start();
            // The static printer fields are saved and then pointed at this listener; they are
            // restored after the jobs.
            var saved = new[] { PrinterSettings.printerType, PrinterSettings.printerAddress, PrinterSettings.tcpPort, PrinterSettings.paperWidth };
            PrinterSettings.printerType = "Mrežni";
            PrinterSettings.printerAddress = "127.0.0.1";
            PrinterSettings.tcpPort = ((IPEndPoint)listener.LocalEndpoint).Port.ToString();
            PrinterSettings.paperWidth = "42";
            (print ?? (() => Run("Kraj dana", day, day, "btnStampaj")))();
            // The wait is at most 50 × 100 ms = 5 seconds, for two jobs by default or one for a
            // given action.
            for (int i = 0; i < 50 && printed.Count < (print == null ? 2 : 1); i++) Thread.Sleep(100);
            // Stopping the listener makes the blocked AcceptTcpClient throw, which ends the
            // reader; Join then waits for its last add.
            listener.Stop();
            reader.Join();
            PrinterSettings.printerType = saved[0];
            PrinterSettings.printerAddress = saved[1];
            PrinterSettings.tcpPort = saved[2];
            PrinterSettings.paperWidth = saved[3];
            return printed;
        }

        // Gives the request the invoice that edit makes of its own.
        static void Edit(FiscalRequest request, Action<InvoiceType> edit)
        {
            var serializer = new XmlSerializer(typeof(RegisterInvoiceRequest));
            var invoice = (RegisterInvoiceRequest)serializer.Deserialize(new StringReader(request.REQUEST));
            // The edited invoice is serialized back into REQUEST, but the row is not saved here.
            edit(invoice.Invoice);
            var xml = new StringWriter();
            serializer.Serialize(xml, invoice);
            request.REQUEST = xml.ToString();
        }

        // The bills of a printed period, none on its first day (the end-of-day picker's), are classified by both
        // thermal reports: their taxes count, the reversed coffee is voided; a withdrawal of the day before counts.
        [Fact]
        public void APrintedPeriodClassifiesItsBillsAndSumsItsWithdrawals()
        {
            // A 5.00 withdrawal dated yesterday, inside the period being printed.
            db.fiscRequests.Add(new FiscalRequest { ORG = "T9-W", ENU = Enu, ENUCODE = Code, REQUEST_TYPE = "RegisterCashDepositWithdraw", DATUM = Yesterday.AddHours(15), AMOUNT = 5, FCDC = "T9-FCDC" });
            db.SaveChanges();
            Open();
            // Both the period and the end-of-day picker start two days ago, a day with no bills.
            Control<DateTimePicker>("dtpPocetniDatum").Value = Control<DateTimePicker>("dtpDatumKrajDana").Value = Yesterday.AddDays(-1);
            Control<DateTimePicker>("dtpKrajnjiDatum").Value = Today;
            foreach (var report in new Action<string>[] { form.ThermalReportsReportDataFE, form.ThermalReportsReportData })
            {
                // The classification is reset before each report, so the second method starts from
                // the same state as the first.
                db.Database.ExecuteSqlCommand("UPDATE fiscalrequests SET subsequent = false, invtype = NULL, corrective_ref = NULL, voided = NULL WHERE org IN ('T9-1', 'T9-2', 'T9-3', 'T9-4')");
                // Whitespace is collapsed so that labels and values match whatever padding the
                // receipt uses.
                var printed = Regex.Replace(Print(Today, () => report("Periodični izvještaj"))[0], @"\s+", " ");
                Assert.Contains("STOPA = 21% Osnovica: 2,00 Iznos poreza: 0,42", printed);
                Assert.Contains("STOPA = 7% Osnovica: 12,00 Iznos poreza: 0,84", printed);
                Assert.Contains("Podignuto gotovine: 5,00", printed);
                // AsNoTracking reads the voided flag from the database instead of the seeding
                // context's cached copy.
                Assert.True(db.fiscRequests.AsNoTracking().Single(a => a.ORG == "T9-3").VOIDED);
            }
        }

        // A summary invoice of the coffee and of a bill not fiscalized here: both thermal reports classify it
        // and print its payment. A correction of a bill not fiscalized here is left as it is stored.
        [Fact]
        public void ASummaryOfABillNotFiscalizedHereIsPrintedAndACorrectionOfOneIsLeftAsStored()
        {
            var summary = Add(6, Today.AddHours(12), "T9 Ana", "T9 Sok", 1, 2.14m, 7, PaymentMethodTypeSType.ACCOUNT);
            summary.SUBSEQUENT = false;
            // The summary lists bill 3 and the unknown T9IKOF99.
            Edit(summary, a => a.IICRefs = new[] { new IICRefType { IIC = "T9IKOF3" }, new IICRefType { IIC = "T9IKOF99" } });
            // A correction of the unknown bill, paid as OTHER −2.14, must keep that payment and
            // stay unclassified.
            Add(7, Today.AddHours(13), "T9 Ana", "T9 Sok", -1, 2.14m, 7, PaymentMethodTypeSType.OTHER, "T9IKOF99").PAYMENT_OTHER = -2.14m;
            db.SaveChanges();
            Open();
            Control<DateTimePicker>("dtpDatumKrajDana").Value = Today;
            foreach (var report in new Action<string>[] { form.ThermalReportsReportDataFE, form.ThermalReportsReportData })
            {
                db.Database.ExecuteSqlCommand("UPDATE fiscalrequests SET invtype = NULL, summary_ref = NULL WHERE org IN ('T9-3', 'T9-6')");
                var printed = Regex.Replace(Print(Today, () => report("Kraj dana"))[0], @"\s+", " ");
                // VIRMAN 4.28 is the offline bill's 2.14 plus the summary's 2.14, paid to account.
                Assert.Contains("VIRMAN 4,28", printed);
                Assert.Equal("T9IKOF6", db.fiscRequests.AsNoTracking().Single(a => a.ORG == "T9-3").SUMMARY_REF);
                var correction = db.fiscRequests.AsNoTracking().Single(a => a.ORG == "T9-7");
                Assert.Equal(new object[] { null, null, -2.14m }, new object[] { correction.SUBSEQUENT, correction.CORRECTIVE_REF, correction.PAYMENT_OTHER });
            }
        }

        // A tea sold at 10% off: its amount is its price less the discount.
        [Fact]
        public void SoldItemsShowTheirAmountLessTheDiscount()
        {
            // 2 × 2.50 = 5.00, and 10% off leaves 4.50, which is shown with three decimals as
            // 4.500.
            var tea = Add(6, Yesterday.AddHours(12), "T9 Ana", "T9 Caj", 2, 2.50m, 21, PaymentMethodTypeSType.BANKNOTE);
            (tea.SUBSEQUENT, tea.INVTYPE) = (false, "INVOICE");
            Edit(tea, a => { a.Items[0].R = 10; a.Items[0].RSpecified = true; });
            db.SaveChanges();
            Open();
            Assert.Contains("T9 Caj (21%) | 2 | 10 | 4.500", Run("Prodati artikli", Yesterday, Today));
        }

        [Fact]
        public void AdminExportsTheFiscalizedInvoicesAndAnEmptyPeriodShowsTheMessage()
        {
            App.admin = true;
            Open();
            var path = Path.Combine(Path.GetTempPath(), "t9-racuni.xlsx");
            // Deleting the file first (no error if it is missing) means the workbook read below
            // was written by this run.
            File.Delete(path);
            using (var dialogs = new MessageBoxCloser(200, () => SaveAs(path)))
            {
                Control<ComboBox>("cbxEnuSelector").SelectedItem = "T9 Kasa(tt900aa900)";
                var text = Run("Fiskalizovani računi", Yesterday, Today);
                Assert.Contains("T9-FIC-1", text);
                // Mono 6.8 cannot open the saved file with its application (Process.Start of a document).
                var error = Record.Exception(() => Control<Button>("excelFile").PerformClick());
                Assert.True(error == null || error is System.ComponentModel.Win32Exception, error?.ToString());
                using (var wb = new XLWorkbook(path))
                {
                    var sheet = wb.Worksheet("Fiskalizovani racuni");
                    var rows = sheet.RowsUsed().Skip(1).ToList();
                    // Header row skipped. Column 4 holds the IKOF, column 5 the amount and column
                    // 11 the operator; only the four bills with a FIC are exported.
                    Assert.Equal(new[] { "T9IKOF1", "T9IKOF2", "T9IKOF3", "T9IKOF4" }, rows.Select(r => r.Cell(4).GetString()).OrderBy(a => a));
                    Assert.Equal(10.70m, rows.Single(r => r.Cell(4).GetString() == "T9IKOF2").Cell(5).GetValue<decimal>());
                    Assert.Contains(rows, r => r.Cell(11).GetString() == "T9 Marko");
                }

                // A period in 2001 has no bills, so the only dialog text must be the empty-period
                // message.
                Run("Fiskalizovani računi", new DateTime(2001, 1, 1), new DateTime(2001, 1, 2));
                Assert.Equal(new[] { "Nema fiskalizovanih računa za zadate kriterijume." }, dialogs.Texts);
            }
        }

        // A receipt of two rates as the POS sends it, stored and sent by the program: X and Z show each rate's
        // base and tax, on screen and printed, and the export has them.
        [Fact]
        public void ReceiptSentByTheProgramShowsItsTaxesByRate()
        {
            (App.PIB, App.BUC, App.inVAT) = ("90010001", "tt900bu900", true);
            using (var service = new EfiStub(Code))
            {
                service.AddSettings(Enu);
                InvoiceItemType Item(string name, double q, decimal upa, decimal rate) => new InvoiceItemType { N = name, C = name, U = "kom", Q = q, UPA = upa, VR = rate };
                // 2 × 1.21 = 2.42 at 21% and 10.70 at 7% make 13.12, the amount the export row is
                // found by below. The items carry no VRSpecified and the payment no amount.
                var pos = new RegisterInvoiceRequest { MICROS_ID = "T9-6", MICROS_NO = 106, Invoice = new InvoiceType {
                    Items = new[] { Item("T9 Vino", 2, 1.21m, 21), Item("T9 Pizza", 1, 10.70m, 7) }, PayMethods = new[] { new PayMethodType { Type = PaymentMethodTypeSType.BANKNOTE } } } };
                // An empty result is expected from sending the built request.
                Assert.Equal("", Micros.Fiskalizuj(Micros.CreateInvoiceRequest(pos, "M"), "M"));
            }
            Open();
            foreach (var report in new[] { "Presjek stanja", "Kraj dana" })
            {
                var text = Run(report, Today, Today);
                Assert.True(text.Contains("21% | 2.00 | 0.42") && text.Contains("7% | 12.00 | 0.84"), report + ":\n" + text);
            }
            var printed = Regex.Replace(Print(Today)[0], @"\s+", " ");
            Assert.Contains("STOPA = 21% Osnovica: 2,00 Iznos poreza: 0,42", printed);
            Assert.Contains("STOPA = 7% Osnovica: 12,00 Iznos poreza: 0,84", printed);
            Thread.CurrentThread.CurrentCulture = culture;
            form.Dispose();
            App.admin = true;
            Open();
            var path = Path.Combine(Path.GetTempPath(), "t9-pdv.xlsx");
            File.Delete(path);
            using (new MessageBoxCloser(200, () => SaveAs(path)))
            {
                Control<ComboBox>("cbxEnuSelector").SelectedItem = "T9 Kasa(tt900aa900)";
                Run("Fiskalizovani računi", Today, Today);
                Record.Exception(() => Control<Button>("excelFile").PerformClick());
            }
            using (var wb = new XLWorkbook(path))
            {
                var row = wb.Worksheet("Fiskalizovani racuni").RowsUsed().Single(r => r.Cell(5).GetString() == "13.12");
                // Columns 14 to 17 are the 21% base and tax, then the 7% base and tax.
                Assert.Equal(new[] { 2.00m, 0.42m, 10.00m, 0.70m }, Enumerable.Range(14, 4).Select(c => row.Cell(c).GetValue<decimal>()));
            }
        }

        // Types the file name into the save dialog the form opens (under Mono, a modal form of this thread's
        // message loop) and saves.
        static void SaveAs(string path)
        {
            // The list is copied first because clicking Save closes the dialog and changes
            // OpenForms; message boxes are skipped.
            foreach (var dialog in Application.OpenForms.Cast<Form>().Where(f => f.Modal && f.GetType().Name != "MessageBoxForm").ToList())
            {
                // An exact ComboBox type that can be typed into is taken as the file-name field.
                dialog.Controls.OfType<ComboBox>().First(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList).Text = path;
                dialog.Controls.OfType<Button>().First(b => b.Text == "Save").PerformClick();
            }
        }
    }
}
