using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using Xunit;

namespace eFiscalTray.Tests
{
    // An ENU of this test run (ids 8000-8099, apart from other worktrees' runs on the same database) with its
    // settings, a throw-away certificate and the service stand-in; operators named "T8-{run}-...", meals of hotel T8H{run}.
    public sealed class ExistingFormsFixture : IDisposable
    {
        /// <summary>
        /// The process id modulo 100 is formatted as two digits. For example, pid 4537 gives "37",
        /// so EnuId is 8037, Tcr "tt837tt001", Hotel "T8H37", Name "T8-37-" and Bill 803701.
        /// </summary>
        static readonly string run = (Process.GetCurrentProcess().Id % 100).ToString("00");
        public static readonly int EnuId = 8000 + int.Parse(run);
        public static readonly string Tcr = "tt8" + run + "tt001", Hotel = "T8H" + run, Name = "T8-" + run + "-";
        public static readonly int Bill = EnuId * 100 + 1;
        public readonly EfiStub Service = new EfiStub(Tcr);

        public ExistingFormsFixture()
        {
            // Cleanup runs first as well, to clear rows left by an earlier run that had the same
            // two digits.
            Cleanup();
            // AddSettings writes CertificatePath, CertificatePassword and ServiceURL, plus
            // IssuerTIN.
            Service.AddSettings(EnuId, ("IssuerTIN", "80010001"));
        }

        public static void CleanRequests()
        {
            using (var db = new FiscalContext(false, false))
            {
                // Requests are matched by ENU id or by TCR code, so rows stored under either one
                // are removed.
                var rows = db.fiscRequests.Where(a => a.ENU == EnuId || a.ENUCODE == Tcr).ToList();
                var iics = rows.Where(a => a.IKOF != null).Select(a => a.IKOF).ToList();
                // The fiscData rows tied to these requests by IKOF are removed together with them.
                db.fiscData.RemoveRange(db.fiscData.Where(a => iics.Contains(a.IKOF)));
                db.fiscRequests.RemoveRange(rows);
                db.SaveChanges();
            }
        }

        static void Cleanup()
        {
            CleanRequests();
            using (var db = new FiscalContext(false, false))
            {
                db.fiscSettings.RemoveRange(db.fiscSettings.Where(a => a.ENU == EnuId));
                db.fiscOperators.RemoveRange(db.fiscOperators.Where(a => a.IME_I_PREZIME.StartsWith(Name)));
                db.fiscMisc.RemoveRange(db.fiscMisc.Where(a => a.PLACEHOLDER2 == Hotel));
                // EF6 turns the {0} placeholders of ExecuteSqlCommand into parameters. These
                // tables are reached only through raw SQL here, keyed by Hotel or Bill.
                db.Database.ExecuteSqlCommand("delete from meal_plan_novi where resort = {0}", Hotel);
                db.Database.ExecuteSqlCommand("delete from financial_transactions where resort = {0}", Hotel);
                db.Database.ExecuteSqlCommand("delete from folio_history where resort = {0}", Hotel);
                db.Database.ExecuteSqlCommand("delete from fiskalizacija where racun_br = {0}", Bill);
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
            Cleanup();
            Service.Dispose();
        }
    }

    public class ExistingFormsTests : IClassFixture<ExistingFormsFixture>, IDisposable
    {
        readonly MessageBoxCloser closer = new MessageBoxCloser();
        /// <summary>
        /// App's statics are captured field by field when the test instance is built, and Dispose
        /// assigns them back. App.settings is restored as the same list reference.
        /// </summary>
        readonly (int, string, App.AppType, string, string, bool, decimal, string, string, string, string, bool, List<Setting>) app =
            (App.id, App.code, App.appType, App.hotelCode, App.mealPlan, App.autoDeposit, App.deposit, App.PIB, App.company, App.BUC, App.defaultOperator, App.inVAT, App.settings);

        public ExistingFormsTests(ExistingFormsFixture fixture)
        {
            App.id = ExistingFormsFixture.EnuId;
            App.code = ExistingFormsFixture.Tcr;
            App.appType = App.AppType.Opera;
            App.hotelCode = ExistingFormsFixture.Hotel;
            App.mealPlan = null;
            App.autoDeposit = false;
            // Each test starts with no requests of this ENU, which the deposit checks and the
            // deposit refusals rely on.
            ExistingFormsFixture.CleanRequests();
        }

        public void Dispose()
        {
            closer.Dispose();
            (App.id, App.code, App.appType, App.hotelCode, App.mealPlan, App.autoDeposit, App.deposit, App.PIB, App.company, App.BUC, App.defaultOperator, App.inVAT, App.settings) = app;
        }

        // Runs open, which shows T modally, and drives T once it shows; closes it if it is still open, then
        // disposes it (the program leaves its dialogs to the finalizer, which fails under Mono).
        static void Modal<T>(Action open, Action<T> drive) where T : Form
        {
            Exception failed = null;
            T shown = null;
            var driver = new Timer { Interval = 100 };
            // open() blocks in the dialog's modal loop, which still dispatches this Windows Forms
            // timer. Every 100 ms the tick looks for the first open T.
            driver.Tick += (s, e) =>
            {
                shown = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (shown == null) return;
                driver.Stop();
                // A failure in drive is kept and rethrown once open returns, so the dialog still
                // gets closed first.
                try { drive(shown); } catch (Exception ex) { failed = ex; }
                // The dialog is closed if drive left it open, so that open() returns.
                if (!shown.IsDisposed) shown.Close();
            };
            driver.Start();
            open();
            driver.Dispose();
            shown?.Dispose();
            if (failed != null) throw failed;
        }

        /// <summary>
        /// Code is the fixture's TCR with "001" replaced by "801". For example, "tt837tt001"
        /// becomes "tt837tt801".
        /// </summary>
        static readonly string N = ExistingFormsFixture.Name, Code = ExistingFormsFixture.Tcr.Replace("001", "801");

        static T Get<T>(Control form, string name) where T : Control => (T)form.Controls.Find(name, true).Single();
        static void Click(Control form, string name) => Get<Button>(form, name).PerformClick();
        static string Money(decimal x) => string.Format("{0:0.00}", x);

        // Types the text key by key into the box, as its KeyPress handler lets through.
        static void Type(TextBox box, string text)
        {
            foreach (char c in text)
            {
                var key = new KeyPressEventArgs(c);
                // The protected OnKeyPress is invoked through reflection so that the box's
                // KeyPress handlers run. A handler that sets Handled drops the character;
                // otherwise it is appended.
                typeof(Control).GetMethod("OnKeyPress", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(box, new object[] { key });
                if (!key.Handled) box.AppendText(c.ToString());
            }
        }

        static void Enter(Form owner, string button, string amount, DateTime? date = null)
        {
            Modal<UnosDepozita>(() => Click(owner, button), d =>
            {
                // The date is set before the amount, and btnPotvrdi confirms.
                if (date != null) Get<DateTimePicker>(d, "depositDate").Value = date.Value;
                Type(Get<TextBox>(d, "txtIznos"), amount);
                Click(d, "btnPotvrdi");
            });
        }

        static void CashReceipt(decimal cash)
        {
            using (var db = new FiscalContext(false, false))
            {
                // The row is stored as an already fiscalized cash invoice (FIC set, CASH = AMOUNT)
                // so that the cash state counts it as cash received.
                db.fiscRequests.Add(new FiscalRequest
                {
                    ENU = ExistingFormsFixture.EnuId, ENUCODE = ExistingFormsFixture.Tcr, ORG = "T8-" + cash, REQUEST_TYPE = "RegisterInvoice",
                    IKOF = Guid.NewGuid().ToString("N"), FIC = Guid.NewGuid().ToString(), AMOUNT = cash, CASH = cash, NONCASH = 0,
                    SUBSEQUENT = false, DATUM = DateTime.Now, DATUM_RACUNA = DateTime.Now,
                });
                db.SaveChanges();
            }
        }

        static List<FiscalRequest> Deposits()
        {
            using (var db = new FiscalContext(false, false))
                return db.fiscRequests.Where(a => a.ENU == ExistingFormsFixture.EnuId && a.REQUEST_TYPE.StartsWith("RegisterCashDeposit")).OrderBy(a => a.ID).ToList();
        }

        [Fact]
        public void Cash_state_shows_the_deposit_cash_and_withdrawal_entered_through_its_dialog()
        {
            using (var form = new StanjeKase())
            {
                form.Show();
                Enter(form, "btnUnesiDepozit", "100.50");
                CashReceipt(30m);
                Enter(form, "btnPodizanje", "50");

                Assert.Empty(closer.Texts);
                Assert.Equal(Money(100.50m), Get<TextBox>(form, "txtPocetnoStanje").Text);
                Assert.Equal(Money(30), Get<TextBox>(form, "txtGotovina").Text);
                Assert.Equal(Money(50), Get<TextBox>(form, "txtPodizanje").Text);
                // The balance is the deposit plus cash minus the withdrawal: 100.50 + 30 − 50 =
                // 80.50.
                Assert.Equal(Money(80.50m), Get<TextBox>(form, "txtStanje").Text);
            }
            var deposits = Deposits();
            Assert.Equal(new[] { "RegisterCashDepositInitial", "RegisterCashDepositWithdraw" }, deposits.Select(a => a.REQUEST_TYPE));
            Assert.Equal(new decimal?[] { 100.50m, 50m }, deposits.Select(a => a.AMOUNT));
            Assert.All(deposits, a => Assert.NotNull(a.FCDC));
        }

        [Fact]
        public void Deposit_dialog_refuses_an_old_date_more_than_the_drawer_holds_and_a_deposit_after_cash_receipts()
        {
            CashReceipt(30m);
            using (var form = new StanjeKase())
            {
                form.Show();
                // A date 3 days back is expected to be refused with the first message below.
                Enter(form, "btnUnesiDepozit", "100", DateTime.Now.AddDays(-3));
                // 31 is more than the 30 in cash, so the withdrawal is expected to be refused.
                Enter(form, "btnPodizanje", "31");
                // This text goes through the box's key filter and is expected to get the same
                // refusal as 31.
                Enter(form, "btnPodizanje", "-3-1");
                // A cash receipt is already stored, and this deposit is expected to be refused
                // with the last message.
                Enter(form, "btnUnesiDepozit", "100");
            }
            Assert.Equal(new[] { "Nije moguće unijeti depozit za više od 2 dana unazad.", "Nema dovoljno novca u kasi.", "Nema dovoljno novca u kasi.", "Depozit je već unesen." }, closer.Texts);
            Assert.Empty(Deposits());
        }

        [Fact]
        public void Cash_state_reports_a_failing_database_once()
        {
            using (var db = new FiscalContext(false, false))
            {
                // The table comes back after 3 s, or at the end.
                void Back() => db.Database.ExecuteSqlCommand("alter table if exists fiscalrequests_t8 rename to fiscalrequests");
                // Renaming the table makes the form's load fail.
                db.Database.ExecuteSqlCommand("alter table fiscalrequests rename to fiscalrequests_t8");
                using (var back = new Timer { Interval = 3000 })
                    try
                    {
                        // The tick can only run while a message loop pumps, for example while the
                        // form shows its error. The finally block renames the table back in any
                        // case, and "if exists" makes the later call harmless.
                        back.Tick += (s, e) => { back.Stop(); Back(); };
                        back.Start();
                        using (new StanjeKase()) { }
                    }
                    finally { Back(); }
            }
            // Exactly one message is expected, however many reads fail before the table returns.
            Assert.StartsWith("Loša veza sa bazom, pokušajte ponovo.", Assert.Single(closer.Texts));
        }

        [Fact]
        public void Payment_dialog_leaves_the_ID_box_to_the_cashier()
        {
            using (var form = new QUASANIXPayment(10m))
            {
                form.Show();
                Get<TextBox>(form, "txt_buyerName").Text = "Ana";
                Get<CheckBox>(form, "cbx_person").Checked = true;
                var id = Get<TextBox>(form, "txt_PIB");
                // Once a person is checked, the ID box is expected to hold "00000000". Focusing it
                // clears the box, and typed digits are kept.
                Assert.Equal("00000000", id.Text);
                id.Focus();
                Assert.Equal("", id.Text);
                Type(id, "12345678");
                Assert.Equal("12345678", id.Text);
            }
        }

        [Fact]
        public void Receipt_viewer_shows_its_report()
        {
            using (var viewer = new ReceiptViewer())
                Assert.StartsWith("RacunA4", Get<Control>(viewer, "CRReceiptViewer").Controls[0].Text);
        }

        [Fact]
        public void Operator_is_added_and_edited_and_a_wrong_code_or_empty_name_is_refused()
        {
            using (var form = new Operatori())
            {
                form.Show();
                var grid = Get<DataGridView>(form, "dataGridView1");
                Modal<DodajIzmijeniOperatora>(() => Click(form, "btnNoviOperator"), d =>
                {
                    // The upper-case code is expected to be refused with the first message. The
                    // lower-case retry is then refused with the second message, because the name
                    // is still empty.
                    Get<TextBox>(d, "txtKodOperatora").Text = Code.ToUpper();
                    Click(d, "btnSacuvaj");
                    Get<TextBox>(d, "txtKodOperatora").Text = Code;
                    Click(d, "btnSacuvaj");
                    Get<TextBox>(d, "txtSifraSluzbenika").Text = "801";
                    Get<TextBox>(d, "txtImeIPrezime").Text = N + "Ana";
                    Click(d, "btnSacuvaj");
                });
                Assert.Equal(new[] { "Šifra poreske uprave nije ispravna (npr. ab123cd456).", "Unesite ime i prezime operatora." }, closer.Texts);
                // Grid columns by index: 1 app type, 2 code, 3 employee number, 4 name.
                var row = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[4].Value == N + "Ana");
                Assert.Equal(new object[] { "Opera", Code, "801" }, new[] { row.Cells[1].Value, row.Cells[2].Value, row.Cells[3].Value });

                var click = typeof(Operatori).GetMethod("dataGridView1_CellClick", BindingFlags.Instance | BindingFlags.NonPublic);
                // The grid's CellClick handler is invoked through reflection on the Izmjena
                // column, which opens the dialog for editing.
                Modal<DodajIzmijeniOperatora>(() => click.Invoke(form, new object[] { grid, new DataGridViewCellEventArgs(grid.Columns["Izmjena"].Index, row.Index) }), d =>
                {
                    Assert.Equal("801", Get<TextBox>(d, "txtSifraSluzbenika").Text);
                    Get<TextBox>(d, "txtImeIPrezime").Text = N + "Ana Anić";
                    Click(d, "btnSacuvaj");
                });
                Assert.Contains(grid.Rows.Cast<DataGridViewRow>(), r => (string)r.Cells[4].Value == N + "Ana Anić");
            }
            using (var db = new FiscalContext(false, false))
                Assert.Equal(Code, db.fiscOperators.Single(a => a.IME_I_PREZIME.StartsWith(N)).KOD_OPERATORA);
        }

        [Fact]
        public void Room_meal_is_registered_and_counted_against_the_expected_guests()
        {
            using (var db = new FiscalContext(false, false))
                foreach (var (room, guest, adults, kids) in new[] { ("101", "T8 Gost A", 2, 1), ("102", "T8 Gost B", 2, 0) })
                    db.Database.ExecuteSqlCommand("insert into meal_plan_novi (resort, confirmation_no, room_no, guest_name, adults, ch_02, ch_212, ch1218, arrival, departure, mealplan, startni_obrok) values ({0}, {1}, {2}, {3}, {4}, 0, {5}, 0, {6}, {7}, 'FB', 'RUCAK')",
                        ExistingFormsFixture.Hotel, "T8" + room, room, guest, adults, kids, DateTime.Today.AddDays(-1), DateTime.Today.AddDays(1));
            Directory.CreateDirectory("Meals");
            using (var form = new RegisterMeal())
            {
                form.Show();
                Click(form, "btnStartShift");
                // Registration runs only by setting the two boxes' Text. The room is set first,
                // then the meal count.
                void Register(string room, string meals)
                {
                    Get<TextBox>(form, "txtSoba").Text = room;
                    Get<TextBox>(form, "txtObrok").Text = meals;
                }
                Register("101", "2");
                Assert.Equal("Uspješno sačuvano jelo.", Get<Label>(form, "lblInfo").Text);
                // "2 od 5." reports the 2 meals registered against the 5 guests expected.
                Assert.Equal("2 od 5.", Get<Label>(form, "lblRegisteredInfo").Text);
                Register("101", "2");
                // Room 101 has 3 guests and already 2 meals, so a second entry of 2 is expected to
                // be refused with 1 meal left.
                Assert.Equal("Ovoj sobi je preostalo 1 obroka.", Get<Label>(form, "lblInfo").Text);
                Register("999", "1");
                Assert.Equal("Upisana soba nema goste u ovom periodu.", Get<Label>(form, "lblInfo").Text);
            }
            using (var db = new FiscalContext(false, false))
            {
                var rows = db.fiscMisc.Where(a => a.PLACEHOLDER2 == ExistingFormsFixture.Hotel).ToList();
                // The "E" row holds the expected guest count. The "U" row is the one meal entry,
                // for room 101 with 2 meals.
                Assert.Equal(5m, rows.Single(a => a.TYPE == "E").ADULTS);
                var meal = rows.Single(a => a.TYPE == "U");
                Assert.Equal(("101", "T8 Gost A", 2m), (meal.ROOMNO, meal.RESERVATION, meal.ADULTS.Value));
            }
        }

        // An invoice of this ENU stored as the program stores it and left unsent: its send found the service down.
        static FiscalRequest Unsent(int no, decimal price)
        {
            // The price is split at 21% VAT. For example, 3 gives 3 / 1.21 ≈ 2.48 before VAT and
            // 0.52 of VAT.
            var pb = Math.Round(price / 1.21m, 2);
            var invoice = new RegisterInvoiceRequest
            {
                Header = new RegisterInvoiceRequestHeaderType(), MICROS_ID = "T8-" + no, MICROS_NO = no,
                Invoice = new InvoiceType
                {
                    TypeOfInv = InvoiceSType.CASH, IssueDateTime = Common.forXML(DateTime.Now), InvOrdNum = no, BusinUnitCode = "tt800tt800",
                    TCRCode = ExistingFormsFixture.Tcr, SoftCode = "tt800tt802", OperatorCode = "tt800tt803", IsIssuerInVAT = true,
                    Seller = new SellerType { IDType = IDTypeSType.TIN, IDNum = "80010001", Name = "T8" },
                    Items = new[] { new InvoiceItemType { N = "Kafa", U = "kom", Q = 1, UPA = price, UPB = pb, PA = price, PB = pb, VA = price - pb, VR = 21, VRSpecified = true, VASpecified = true } },
                    SameTaxes = new[] { new SameTaxType { NumOfItems = 1, PriceBefVAT = pb, VATRate = 21, VATRateSpecified = true, VATAmt = price - pb, VATAmtSpecified = true } },
                    PayMethods = new[] { new PayMethodType { Type = PaymentMethodTypeSType.BANKNOTE, Amt = price } },
                    TotPrice = price, TotPriceWoVAT = pb, TotVATAmt = price - pb, TotVATAmtSpecified = true,
                },
            };
            var row = FiscalMethods.CreateDbRequest(invoice, "S");
            using (var db = new FiscalContext(false, false))
            {
                var url = db.fiscSettings.Single(a => a.ENU == ExistingFormsFixture.EnuId && a.KEY == "ServiceURL");
                var service = url.VALUE;
                // Port 1 on the loopback address is pointed to so that the send fails. The URL is
                // put back straight after, and the row stays as the failed send left it.
                url.VALUE = "http://127.0.0.1:1/";
                db.SaveChanges();
                FiscalMethods.RegisterInvoiceFiscalize(invoice, row.ID, "S", false);
                url.VALUE = service;
                db.SaveChanges();
                // Find goes to the database here, because this context has not loaded the row.
                return db.fiscRequests.Find(row.ID);
            }
        }

        [Fact]
        public void Unfiscalized_list_shows_unsent_requests_and_hotel_bills_and_fiscalizes_the_checked_ones()
        {
            App.PIB = "80010001";
            App.company = "T8";
            App.BUC = "tt800tt800";
            App.defaultOperator = "tt800tt803";
            App.settings = new List<Setting> { new Setting { KEY = "SoftCode", VALUE = "tt800tt802", TYPE = "ENU", ENU = ExistingFormsFixture.EnuId } };
            App.inVAT = true;
            App.autoDeposit = true;
            App.deposit = 0;
            // Empty printer settings are given for the fiscalizing run below.
            PrinterSettings.printerAddress = PrinterSettings.printerName = PrinterSettings.comPort = "";
            var a = Unsent(ExistingFormsFixture.Bill + 10, 3m);
            var b = Unsent(ExistingFormsFixture.Bill + 11, 4m);
            int bill = ExistingFormsFixture.Bill;
            using (var db = new FiscalContext(false, false))
            {
                // The hotel bill is 12 gross. The room line has 9.92 net at 21% (9.92 × 1.21 ≈
                // 12.00) and is paid by a cash line of 12.
                db.Database.ExecuteSqlCommand("insert into financial_transactions (resort, bill_no, ft_subtype, trx_amount) values ({0}, {1}, 'FC', 12)", ExistingFormsFixture.Hotel, bill);
                db.Database.ExecuteSqlCommand("insert into folio_history (resort, bill_no, bill_generation_date) values ({0}, {1}, {2})", ExistingFormsFixture.Hotel, bill, DateTime.Now);
                foreach (var (code, name, pdv, vrsta, neto) in new[] { ("101", "Nocenje", "21", "R", 9.92m), ("G", "Gotovina", "P", "G", 12m) })
                    db.Database.ExecuteSqlCommand("insert into fiskalizacija (racun_br, ind, sifra_usluge, opis_usluge, vrsta_placanja, kolicina, cijena_bruto, bruto, neto, pdv, manuelno, datum) values ({0}, 'O', {1}, {2}, {3}, 1, 12, 12, {4}, {5}, 'Y', {6})",
                        bill, code, name, vrsta, neto, pdv, DateTime.Now);
            }
            using (var form = new NefiskalizovaniRacuni2())
            {
                form.Show();
                var grid = Get<DataGridView>(form, "unfiscalizedChecksDGV");
                // Rows are found by column 0, which holds the hotel bill number or the request's
                // ORGJED.
                DataGridViewRow Row(int? orgjed) => grid.Rows.Cast<DataGridViewRow>().SingleOrDefault(r => (int?)r.Cells[0].Value == orgjed);
                Assert.StartsWith("Nefiskalizovan: Iznos:12", (string)Row(bill).Cells[2].Value);
                Assert.Equal(a.IKOF, Row(a.ORGJED).Cells[6].Value);
                Assert.StartsWith("Offline Mode:", (string)Row(a.ORGJED).Cells[2].Value);
                Assert.Equal(b.IKOF, Row(b.ORGJED).Cells[6].Value);

                // Only the hotel bill and invoice a are checked. Invoice b is left unchecked so
                // the test can show it stays.
                Row(bill).Cells[3].Value = true;
                Row(a.ORGJED).Cells[3].Value = true;
                Click(form, "FiscalizeRows");

                Assert.Null(Row(bill));
                Assert.Null(Row(a.ORGJED));
                Assert.NotNull(Row(b.ORGJED));
            }
            using (var db = new FiscalContext(false, false))
            {
                // The hotel bill is expected to get a request of its own, with IND "O" and a FIC.
                Assert.Single(db.fiscRequests.Where(r => r.ORGJED == bill && r.IND == "O" && r.FIC != null));
                Assert.Single(db.fiscRequests.Where(r => r.IKOF == a.IKOF && r.FIC != null));
                Assert.Empty(db.fiscRequests.Where(r => r.IKOF == b.IKOF && r.FIC != null));
            }
        }

        // Runs test with the PMS's export folder and the working folder (where C:\Intel\ lies under Mono) in a folder of its own.
        static void InFolder(Action<string> test)
        {
            var dir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "t8-" + Guid.NewGuid().ToString("N"))).FullName;
            // The working folder and App.fileFolder are swapped together and restored in finally,
            // so even a failing test puts them back.
            var (cwd, folder) = (Environment.CurrentDirectory, App.fileFolder);
            (Environment.CurrentDirectory, App.fileFolder) = (dir, dir);
            try { test(dir); }
            finally { (Environment.CurrentDirectory, App.fileFolder) = (cwd, folder); Directory.Delete(dir, true); }
        }

        /// <summary>
        /// The column names of the export CSV, separated by semicolons.
        /// </summary>
        const string CsvHeader = "INV_ID;INV_NO;INV_DATE;ITEM_TYPE;ITEM_CODE;ITEM_NAME;UNIT;QUANTITY;PRICE;VAT_RATE;PAYMENT_TYPE;PAYMENT_AMOUNT\n";

        [Fact]
        public void Old_unfiscalized_list_opens_past_a_bare_CSV_or_ERP_file_keeps_the_print_types_list_and_resends_an_unfinished_request()
        {
            var a = Unsent(ExistingFormsFixture.Bill + 20, 3m);
            var b = Unsent(ExistingFormsFixture.Bill + 21, 4m);
            App.company = "T8";
            using (var db = new FiscalContext(false, false))
            {
                // With ERROR null, a reads as a request whose send never finished. Clearing
                // FISCALIZED on b is what leaves it out of the FILE and ERP lists.
                db.fiscRequests.Find(a.ID).ERROR = null; // its send never ended
                db.fiscRequests.Find(b.ID).FISCALIZED = null;
                db.SaveChanges();
            }
            InFolder(dir =>
            {
                // The header-only CSV and the ROOM_1.txt file must not stop the list from opening.
                File.WriteAllText(Path.Combine(dir, "racun.csv"), CsvHeader);
                File.WriteAllText(Path.Combine(Directory.CreateDirectory("C:\\Intel\\").FullName, "ROOM_1.txt"), "prekinut izvoz");
                // FILE and ERP are expected to list only a, while PRINTANDBASIC lists both. The
                // forms are built without being shown, so each list is loaded by construction
                // alone.
                foreach (var (type, listed) in new[] { (App.AppType.FILE, new[] { a.IKOF }), (App.AppType.ERP, new[] { a.IKOF }), (App.AppType.PRINTANDBASIC, new[] { a.IKOF, b.IKOF }) })
                {
                    App.appType = type;
                    using (var form = new NefiskalizovaniRacuni())
                        Assert.Equal(listed.OrderBy(x => x), Get<DataGridView>(form, "dataGridView1").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["IKOF"].Value).OrderBy(x => x));
                }
                using (var form = new NefiskalizovaniRacuni())
                {
                    var grid = Get<DataGridView>(form, "dataGridView1");
                    var row = grid.Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells["IKOF"].Value == a.IKOF);
                    // A click on the Fiskalizacija cell resends a, which the FIC check below
                    // confirms.
                    typeof(NefiskalizovaniRacuni).GetMethod("dataGridView1_CellClick", BindingFlags.Instance | BindingFlags.NonPublic)
                        .Invoke(form, new object[] { grid, new DataGridViewCellEventArgs(grid.Columns["Fiskalizacija"].Index, row.Index) });
                }
            });
            Assert.Empty(closer.Texts);
            using (var db = new FiscalContext(false, false))
                Assert.Single(db.fiscRequests.Where(r => r.IKOF == a.IKOF && r.FIC != null));
        }

        [Fact]
        public void Unfiscalized_list_shows_why_a_checked_export_file_was_not_sent()
        {
            App.appType = App.AppType.postec;
            InFolder(dir =>
            {
                var file = Path.Combine(dir, "racun.csv");
                // One CSV line for the fixture's bill, paid in banknotes.
                File.WriteAllText(file, CsvHeader + $"{ExistingFormsFixture.Bill};7;{DateTime.Now:yyyy-MM-dd HH:mm:ss};P;1;Kafa;kom;1;2.00;21;BANKNOTE;0\n");
                using (var form = new NefiskalizovaniRacuni2())
                {
                    form.Show();
                    var row = Get<DataGridView>(form, "unfiscalizedChecksDGV").Rows.Cast<DataGridViewRow>().Single(r => (string)r.Cells[10].Value == file);
                    row.Cells[3].Value = true;
                    // The file is deleted after its row is checked, so the send fails and the form
                    // is expected to report the file's name.
                    File.Delete(file);
                    Click(form, "FiscalizeRows");
                }
                Assert.Contains(closer.Texts, t => t.Contains("racun.csv"));
            });
        }
    }
}
