// The start: the tray context built as Program builds it, its menu, the POS listener, the file listener and
// "Ugasi program". Rows: ENUs 11000-11098 (three per test run), their settings and requests.
using System;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using Xunit;

namespace eFiscalTray.Tests
{
    // The tax service stand-in knowing this run's three TCR codes, and a throw-away signing certificate.
    public sealed class StartFixture : IDisposable
    {
        /// <summary>
        /// Picks this process's block of three ENUs from its process id: 11000 plus (id mod 33)
        /// times 3, so First lies between 11000 and 11096 and the block ends at 11098 at most. For
        /// example, id 100 gives 100 mod 33 = 1, so the ENUs are 11003 to 11005.
        /// </summary>
        public static readonly int First = 11000 + Process.GetCurrentProcess().Id % 33 * 3;
        /// <summary>
        /// Builds a TCR code from the ENU number: ENU 11003 gives "tt11003aa1". The service is
        /// built with these codes, and the tests expect them in invoice numbers.
        /// </summary>
        public static string Code(int enu) => "tt" + enu + "aa1";
        /// <summary>
        /// The folder is named with a new GUID on every fixture, so runs never share one; Dispose
        /// deletes it with all its contents.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "t11-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// The service knows the three codes of this run's block, from First to First + 2.
        /// </summary>
        public readonly EfiStub Service = new EfiStub(Code(First), Code(First + 1), Code(First + 2));

        public StartFixture()
        {
            Directory.CreateDirectory(Dir);
        }

        public void Dispose()
        {
            // The service is disposed before the folder is deleted.
            Service.Dispose();
            Directory.Delete(Dir, true);
        }
    }

    /// <summary>
    /// xUnit builds one StartFixture for all tests in this class, but a new StartTests for each
    /// test. Each test starts with its ENU rows cleared, and it leaves the config file as it found
    /// it.
    /// </summary>
    public class StartTests : IClassFixture<StartFixture>, IDisposable
    {
        static readonly int first = StartFixture.First;
        static string Code(int enu) => StartFixture.Code(enu);
        /// <summary>
        /// This is the config file of the test's AppDomain; Station writes ENU and env into it
        /// through OpenExeConfiguration.
        /// </summary>
        static readonly string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        /// <summary>
        /// The config text is read as each test starts, and Dispose writes it back.
        /// </summary>
        readonly string configText = File.ReadAllText(configFile);
        readonly string dir;
        readonly EfiStub service;
        /// <summary>
        /// Port 0 lets the OS choose a free port. Station writes that port into the ENU's printer
        /// settings, so the tray's network printing connects here.
        /// </summary>
        readonly TcpListener printer = new TcpListener(IPAddress.Loopback, 0);
        // A message box waits for a click: each is closed (so declined); the first one's text is the question.
        readonly MessageBoxCloser closer = new MessageBoxCloser();
        string question => closer.Texts.FirstOrDefault();

        public StartTests(StartFixture fixture)
        {
            dir = fixture.Dir;
            service = fixture.Service;
            // Clearing before the test removes rows that an earlier run with the same ENU block
            // may have left.
            Cleanup();
            printer.Start();
        }

        public void Dispose()
        {
            closer.Dispose();
            // The listener is static on eFiscalTrayContext. It is stopped here so the next test's
            // tray can start its own.
            eFiscalTrayContext.listener.Stop();
            printer.Stop();
            // Writing the saved text back and refreshing appSettings undoes what Station saved.
            // Without the refresh, ConfigurationManager would still serve the cached ENU.
            File.WriteAllText(configFile, configText);
            ConfigurationManager.RefreshSection("appSettings");
            Cleanup();
        }

        static void Cleanup()
        {
            using (var db = new FiscalContext(false, false))
            {
                // These are the three ENUs of this run, as nullable ints for the ENU comparisons
                // below.
                var ids = Enumerable.Range(first, 3).Select(a => (int?)a).ToList();
                // The IKOFs are collected before the requests are deleted, because fiscData rows
                // are found only through their request's IKOF.
                var iics = db.fiscRequests.Where(a => ids.Contains(a.ENU)).Select(a => a.IKOF).ToList();
                db.fiscData.RemoveRange(db.fiscData.Where(a => iics.Contains(a.IKOF)));
                db.fiscRequests.RemoveRange(db.fiscRequests.Where(a => ids.Contains(a.ENU)));
                db.fiscSettings.RemoveRange(db.fiscSettings.Where(a => ids.Contains(a.ENU)));
                db.SaveChanges();
                // The enus rows go last, after every row that refers to the ENU has been removed,
                // and they go through raw SQL.
                db.Database.ExecuteSqlCommand($"delete from enus where id between {first} and {first + 2}");
            }
        }

        /// <summary>A registered ENU of this machine with its settings, written into the exe's config as the first start does.</summary>
        void Station(int enu, string appType, params (string type, string key, string value)[] more)
        {
            using (var db = new FiscalContext(false, false))
            {
                // The ENU row is inserted only when missing, so calling Station twice for one ENU
                // reuses the row.
                if (db.fiscENU.Find(enu) == null)
                    db.Database.ExecuteSqlCommand($"insert into enus (id, code, descr) values ({enu}, '{Code(enu)}', 'Kasa T11')");
                // The ENU is marked as belonging to this machine's name.
                db.fiscENU.Find(enu).HOST = Environment.MachineName;
                db.SaveChanges();
            }
            App.AddRows(enu);
            // Each setting is upserted by (ENU, TYPE, KEY). The pairs in "more" come after the
            // defaults; the callers pass ListenerPort, FileFolder and AutoDeposit, which the
            // defaults do not contain.
            var values = new[] { ("ENU", "AppType", appType), ("ENU", "IssuerTIN", "11000001"), ("ENU", "Company", "Firma T11"),
                ("ENU", "BusinessUnitCode", "tt110bu001"), ("ENU", "OperatorCode", "tt110op001"), ("ENU", "SoftCode", "tt110sw001"),
                ("ENU", "ServiceURL", service.Url), ("ENU", "CertificatePath", service.Certificate), ("ENU", "CertificatePassword", "pw"),
                ("Stampaci", "PrinterType", "Mrežni"), ("Stampaci", "IPAdress", "127.0.0.1"),
                ("Stampaci", "TCPPort", ((IPEndPoint)printer.LocalEndpoint).Port.ToString()), ("Stampaci", "PaperWidth", "42") }.Concat(more);
            using (var db = new FiscalContext(false, false))
            {
                foreach (var (type, key, value) in values)
                {
                    // This query reads the database, so a row added earlier in this same loop and
                    // not yet saved is not found.
                    var row = db.fiscSettings.FirstOrDefault(a => a.ENU == enu && a.TYPE == type && a.KEY == key);
                    if (row == null) db.fiscSettings.Add(new Setting { ENU = enu, TYPE = type, KEY = key, VALUE = value });
                    else row.VALUE = value;
                }
                db.SaveChanges();
            }
            var cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Remove comes before Add, so each key holds only the new value and not a list of
            // values.
            cfg.AppSettings.Settings.Remove("ENU");
            cfg.AppSettings.Settings.Add("ENU", enu.ToString());
            cfg.AppSettings.Settings.Remove("env");
            cfg.AppSettings.Settings.Add("env", "live");
            cfg.Save(ConfigurationSaveMode.Modified);
            // The refresh makes the next ConfigurationManager.AppSettings read, by the tray, see
            // the saved ENU and env.
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Returns the texts of the top-level context menu items, in menu order.
        /// </summary>
        static string[] Menu(eFiscalTrayContext tray) => tray.TrayIconContextMenu.Items.Cast<ToolStripItem>().Select(a => a.Text).ToArray();

        // Pumps the tray's messages until the condition holds.
        void Pump(Func<bool> done)
        {
            // Runs at most 600 rounds of 50 ms, about 30 seconds. DoEvents lets the tray's
            // messages and the MessageBoxCloser timer run on this thread.
            for (int i = 0; i < 600 && !done(); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            // On a timeout, the message includes the text of the first message box, if one
            // appeared.
            Assert.True(done(), "timed out " + question);
        }

        T Wait<T>(Func<T> job)
        {
            // The job runs on the thread pool while this thread pumps messages, because the job
            // may need the tray to act on this thread. Result rethrows the job's failure.
            var task = Task.Run(job);
            Pump(() => task.IsCompleted);
            return task.Result;
        }

        string Printed()
        {
            // Blocks until the tray connects to the printer listener.
            using (var c = printer.AcceptTcpClient())
            using (var m = new MemoryStream())
            {
                // Reads until the tray closes the connection. The ASCII decoding turns non-ASCII
                // bytes into "?".
                c.GetStream().CopyTo(m);
                return Encoding.ASCII.GetString(m.ToArray());
            }
        }

        [Fact]
        public void The_menu_is_the_one_of_the_ENUs_app_type()
        {
            // An app type of "unknown" gives the full menu. A second Station call on the same ENU
            // only changes AppType, and a new tray reads it.
            Station(first, "unknown");
            var tray = new eFiscalTrayContext();
            // Starting the tray showed no message box.
            Assert.Null(question);
            Assert.Equal(new[] { "ENU: Kasa T11 (" + Code(first) + ")", "Izvještaji", "Generiši IKOF", "Ručni unos!", "Operatori", "Registracija ENU",
                "Nefiskalizovani računi", "Stanje kase", "Fiskalizovani računi", "Podešavanja", "Ugasi program" }, Menu(tray));

            // With "winequipment", "Generiši IKOF" and "Ručni unos!" are gone and "Fiskalizuj
            // račun" appears.
            Station(first, "winequipment");
            tray = new eFiscalTrayContext();
            Assert.Equal(new[] { "ENU: Kasa T11 (" + Code(first) + ")", "Izvještaji", "Operatori", "Registracija ENU",
                "Nefiskalizovani računi", "Stanje kase", "Fiskalizovani računi", "Fiskalizuj račun", "Podešavanja", "Ugasi program" }, Menu(tray));
        }

        [Fact]
        public void Ugasi_program_asks_first_and_declined_keeps_running()
        {
            Station(first, "unknown");
            var tray = new eFiscalTrayContext();
            // The confirmation box is closed by the closer, which counts as declining, and its
            // text is kept.
            tray.CloseMenuItem.PerformClick();
            Assert.StartsWith("Da li ste sigurni da želite da zatvorite eFiscal aplikaciju?", question);
        }

        // The tray of a station of app type unknown with its POS listener; the POS posts the bill to the helper.
        string Post(int enu, string helper, RegisterInvoiceRequest bill)
        {
            // A listener on port 0 gets a free port; it is stopped so the tray's POS listener can
            // take that port.
            var free = new TcpListener(IPAddress.Loopback, 0);
            free.Start();
            int port = ((IPEndPoint)free.LocalEndpoint).Port;
            free.Stop();
            Station(enu, "unknown", ("ENU", "ListenerPort", port.ToString()));
            // The tray is not kept; its POS listener is started on the ENU's ListenerPort.
            new eFiscalTrayContext();
            var xml = new StringWriter();
            // The bill is posted as XML from App.serializer, and the answer comes back as a
            // string.
            App.serializer.Serialize(xml, bill);
            return Wait(() =>
            {
                using (var http = new HttpClient())
                    return http.PostAsync("http://127.0.0.1:" + port + "/" + helper, new StringContent(xml.ToString())).Result.Content.ReadAsStringAsync().Result;
            });
        }

        static RegisterInvoiceRequest Bill(int enu)
        {
            // One line: two pieces at 1.50 with a VAT rate of 21.
            var item = new InvoiceItemType { N = "Espresso T11", C = "101", U = "kom", Q = 2, UPA = 1.50m, VR = 21 };
            eFiscal.Shared.Fiscal.MutualMethods.CalculateItemValues(1, item);
            var bill = Micros.CreateEmptyInvoice(new[] { item }.ToList(), null);
            // The tests find this bill's requests by ORG, which equals MICROS_ID.
            bill.MICROS_ID = "T11-" + enu;
            bill.MICROS_NO = 7;
            bill.RevID = "1";
            return bill;
        }

        [Fact]
        public void An_order_posted_to_the_listener_is_fiscalized_and_printed()
        {
            int enu = first + 1;
            var order = Bill(enu);
            order.Storno_ref = "ORDER";
            // The order carries Storno_ref "ORDER" and the finalOrder=true query.
            Post(enu, "OrderTest?finalOrder=true", order);
            using (var db = new FiscalContext(false, false))
                Assert.NotNull(db.fiscRequests.Single(a => a.ENU == enu && a.ORG == order.MICROS_ID).FIC);
            Assert.Contains("Espresso T11", Wait(Printed));
        }

        [Fact]
        public void A_bill_posted_without_its_number_takes_the_ENUs_next_one_and_comes_back_fiscalized()
        {
            var bill = Bill(first);
            // the answer is the fiscalized receipt, which the POS prints
            var receipt = (RegisterInvoiceRequest)App.serializer.Deserialize(new StringReader(Post(first, "Fiskalizuj?ind=S&discount=false", bill)));
            using (var db = new FiscalContext(false, false))
            {
                var row = db.fiscRequests.Single(a => a.ENU == first);
                // Cleanup left no requests for this ENU, so this bill takes invoice number 1. Its
                // number is built as business unit / 1 / current year / TCR code.
                Assert.Equal((1, "tt110bu001/1/" + DateTime.Now.Year + "/" + Code(first)), (row.INVNO, db.fiscData.Single(a => a.IKOF == row.IKOF).BROJ_RACUNA));
                // The receipt carries the same FIC, IIC and invoice number as the stored rows.
                Assert.Equal((row.FIC, row.IKOF, "tt110bu001/1/" + DateTime.Now.Year + "/" + Code(first)), (receipt.FIC, receipt.Invoice.IIC, receipt.Invoice.InvNum));
            }
        }

        [Fact]
        public void A_bill_listed_in_the_storno_file_is_voided_at_the_start()
        {
            int enu = first + 1;
            Station(enu, "unknown");
            var tray = new eFiscalTrayContext();
            var bill = Bill(enu);
            // Fiskalizuj is private, so it is called through reflection to create the bill's first
            // request before the file names it.
            typeof(eFiscalTrayContext).GetMethod("Fiskalizuj", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(tray, new object[] { bill, null, "S", false });
            // Each line of the file holds a bill's MICROS_ID and MICROS_NO, separated by a comma.
            File.WriteAllText("C:\\Obnora\\storno.txt", bill.MICROS_ID + "," + bill.MICROS_NO);
            // The new tray reads the file as it starts. The finally block deletes the file even if
            // the start throws, so no later start reads it.
            try
            {
                new eFiscalTrayContext();
            }
            finally
            {
                File.Delete("C:\\Obnora\\storno.txt");
            }
            using (var db = new FiscalContext(false, false))
            {
                var rows = db.fiscRequests.Where(a => a.ENU == enu && a.ORG == bill.MICROS_ID).OrderBy(a => a.ID).ToList();
                // The first request of the bill is marked voided, and the last one refers to it
                // through CORRECTIVE_REF.
                Assert.Equal((true, rows[0].IKOF), (rows[0].VOIDED, rows.Last().CORRECTIVE_REF));
            }
        }

        [Fact]
        public void The_item_comparer_takes_a_storno_line_for_its_original()
        {
            var line = new InvoiceItemType { C = "101", Q = 2, UPA = 1.50m, VR = 21 };
            var storno = new InvoiceItemType { C = "101", Q = -2, UPA = 1.50m, VR = 21 };
            // Distinct keeps one of the two lines, so the comparer treats them as equal even
            // though their Q differs in sign.
            Assert.Single(new[] { line, storno }.Distinct(new eFiscalTrayContext.Comparer()));
        }

        [Fact]
        public void A_CSV_dropped_into_the_watched_folder_is_fiscalized_and_printed()
        {
            int enu = first + 2;
            // A folder per ENU inside the fixture's folder.
            var folder = Path.Combine(dir, "in" + enu);
            Directory.CreateDirectory(folder);
            Station(enu, "bookingmest", ("ENU", "FileFolder", folder), ("ENU", "AutoDeposit", "True"));
            new eFiscalTrayContext();
            // The watcher comes up on the tray's background worker; the PMS's file comes once that is done.
            var worker = (System.ComponentModel.BackgroundWorker)typeof(eFiscalTrayContext).GetField("fileListenerWorker", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(eFiscalTrayContext.appContext);
            // The file is written only after the worker has finished, so the watcher is running
            // before the file appears.
            Pump(() => !worker.IsBusy);

            // Both lines share INV_ID and INV_NO 15, so they form one invoice of 80.00 + 2.00 =
            // 82.00.
            File.WriteAllText(Path.Combine(folder, "racun.csv"),
                "INV_ID;INV_NO;INV_DATE;ITEM_TYPE;ITEM_CODE;ITEM_NAME;UNIT;QUANTITY;PRICE;VAT_RATE;PAYMENT_TYPE;PAYMENT_AMOUNT\n" +
                $"{enu};15;{DateTime.Now:yyyy-MM-dd HH:mm:ss};P;7;Nocenje T11;kom;2;40.00;7;BANKNOTE;80.00\n" +
                $"{enu};15;{DateTime.Now:yyyy-MM-dd HH:mm:ss};P;8;Boravisna taksa T11;kom;2;1.00;0;BANKNOTE;2.00\n");

            var printed = Wait(Printed);
            Assert.Contains("Nocenje T11", printed);
            // the ENU's first invoice (the PMS's number 15 stays its bill's)
            Assert.Contains("Broj racuna: tt110bu001/1/" + DateTime.Now.Year + "/" + Code(enu), printed);
            using (var db = new FiscalContext(false, false))
            {
                var row = db.fiscRequests.Single(a => a.ENU == enu && a.REQUEST_TYPE == "RegisterInvoice");
                // The amount is 82.00, INVNO is the ENU's own first number 1, and ORGJED keeps the
                // PMS number 15.
                Assert.Equal((82.00m, 1, 15), (row.AMOUNT, row.INVNO, row.ORGJED));
                Assert.NotNull(row.FIC);
            }
        }
    }
}
