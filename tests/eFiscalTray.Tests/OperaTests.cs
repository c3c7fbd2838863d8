/*
 * Fiscalizes hotel bills written straight into the PMS table fiskalizacija through the Fiskalizuj
 * form, then checks the stored requests, the printouts and the message boxes. OperaFixture, built
 * once for the class, picks a random run, clears that run's rows and stores the ENU's settings.
 * Each test instance sets the App and PrinterSettings statics itself, starts its own loopback
 * printer and a message-box reader that also answers the administrator password dialog. Tests
 * write bill lines with Line or PlainBill, call Fiscalize, which invokes the form's private click
 * handler, and read the results back through Requests.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using Xunit;

namespace eFiscalTray.Tests
{
    // Hotel bills of the PMS (view fiskalizacija) on an ENU of this run (6000-6099, so that runs from other
    // checkouts sharing the database keep apart), its bills Bill(0..99) and resort; the tax service
    // stand-in and a throw-away certificate.
    public sealed class OperaFixture : IDisposable
    {
        /// <summary>
        /// A run number from 0 to 99. For 42, EnuId is 6042, Tcr is "zz642zz001", Resort is "OP42"
        /// and Bill(n) is 604200 + n.
        /// </summary>
        public static readonly int Run = new Random().Next(100);
        public static readonly int EnuId = 6000 + Run;
        public static readonly string Tcr = "zz6" + Run.ToString("00") + "zz001";
        public static readonly string Resort = "OP" + Run.ToString("00");
        /// <summary>
        /// Bill(0..99) stays inside the run's own block of 100 numbers, which Cleanup deletes as a
        /// range; a larger n would reach the next run's block.
        /// </summary>
        public static int Bill(int n) => 600000 + Run * 100 + n;
        public readonly EfiStub Service = new EfiStub(Tcr);

        public OperaFixture()
        {
            // Clears rows that a previous run with the same number left, before the settings are
            // added.
            Cleanup();
            Service.AddSettings(EnuId, ("IssuerTIN", "60010001"));
            using (var db = new FiscalContext(false, false))
            {
                db.fiscSettings.Add(new Setting { KEY = "Menu", VALUE = "Fidelio", TYPE = "ENU", ENU = EnuId });
                // The OperaVoid value is the password the voiding tests type to get past the
                // administrator password dialog.
                db.fiscSettings.Add(new Setting { KEY = "Fiscalization", TYPE = "OperaVoid", VALUE = "lozinka6", ENU = EnuId });
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Removes the ENU's requests with their data rows, the OPERA claims on the run's bill
        /// numbers and the ENU's settings. Then, through raw SQL after SaveChanges, it removes the
        /// PMS lines of the run's bill numbers and the run's resort transactions.
        /// </summary>
        public static void Cleanup()
        {
            int first = Bill(0), last = Bill(99);
            using (var db = new FiscalContext(false, false))
            {
                var rows = db.fiscRequests.Where(a => a.ENU == EnuId).ToList();
                var iics = rows.Select(a => a.IKOF).ToList();
                db.fiscData.RemoveRange(db.fiscData.Where(a => iics.Contains(a.IKOF)));
                db.fiscRequests.RemoveRange(rows);
                // PLACEHOLDER4 holds the claimed bill number, as the test of a number claimed by
                // another ENU stores it.
                db.fiscMisc.RemoveRange(db.fiscMisc.Where(a => a.TYPE == "OPERA" && a.PLACEHOLDER4 >= first && a.PLACEHOLDER4 <= last));
                db.fiscSettings.RemoveRange(db.fiscSettings.Where(a => a.ENU == EnuId));
                db.SaveChanges();
                db.Database.ExecuteSqlCommand("delete from fiskalizacija where racun_br between {0} and {1}", first, last);
                db.Database.ExecuteSqlCommand("delete from financial_transactions where resort = {0}", Resort);
            }
        }

        public void Dispose()
        {
            Cleanup();
            Service.Dispose();
        }
    }

    /// <summary>
    /// Each test gets its own instance, whose constructor sets the App and PrinterSettings statics
    /// directly, so every test starts from the same state even after another test changed them.
    /// </summary>
    public class OperaTests : IClassFixture<OperaFixture>, IDisposable
    {
        static int Bill(int n) => OperaFixture.Bill(n);
        readonly OperaFixture fixture;
        /// <summary>
        /// Read by the password answering below on each tick; a test sets it before a voiding
        /// Fiscalize.
        /// </summary>
        string password;
        /// <summary>
        /// Each instance listens on its own free port and stops in Dispose.
        /// </summary>
        readonly TcpListener printer = new TcpListener(IPAddress.Loopback, 0);
        readonly MessageBoxCloser closer;

        public OperaTests(OperaFixture fixture)
        {
            this.fixture = fixture;
            App.id = OperaFixture.EnuId;
            App.code = OperaFixture.Tcr;
            App.name = "Recepcija " + OperaFixture.EnuId;
            App.appType = App.AppType.Opera;
            App.hotelCode = null;
            App.PIB = "60010001";
            App.company = "Hotel Test d.o.o.";
            App.BUC = "zz600zz600";
            App.inVAT = true;
            App.defaultOperator = "zz600zz602";
            App.settings = new List<Setting> { new Setting { KEY = "SoftCode", VALUE = "zz600zz601", TYPE = "ENU", ENU = OperaFixture.EnuId } };
            App.autoDeposit = true;
            App.deposit = 0;
            App.olderThan48 = false;
            // Message boxes are read and closed; the administrator password dialog is filled in and accepted.
            closer = new MessageBoxCloser(alsoOnTick: () =>
            {
                // OpenForms is copied first, because accepting a dialog closes it and would change
                // the collection while it is walked.
                foreach (var dialog in Application.OpenForms.OfType<AdministratorskaLozinka>().ToList())
                {
                    dialog.Controls["txtLozinka"].Text = password;
                    dialog.AcceptButton.PerformClick();
                }
            });
            printer.Start();
            // A network printer at this instance's loopback listener, whose port is read after
            // Start; the name and COM port are left empty.
            PrinterSettings.printerType = "Mrežni";
            PrinterSettings.printerAddress = "127.0.0.1";
            PrinterSettings.tcpPort = ((IPEndPoint)printer.LocalEndpoint).Port.ToString();
            PrinterSettings.paperWidth = "42";
            PrinterSettings.printerName = "";
            PrinterSettings.comPort = "";
        }

        public void Dispose()
        {
            closer.Dispose();
            printer.Stop();
        }

        // A bill line (quantity, price with VAT, VAT rate) or, with pdv "P", a payment (kind, amount).
        static void Line(int bill, string code, string name, decimal quantity, decimal price, string pdv, DateTime date, string vrsta = "R", string storno = null)
        {
            // Writes one manual line with ind 'O'. bruto is quantity × price; neto equals bruto
            // for a payment and otherwise is bruto without VAT rounded to cents, e.g. 2 × 45 at 21
            // gives 90 / 1.21 = 74.38.
            using (var db = new FiscalContext(false, false))
                db.Database.ExecuteSqlCommand("insert into fiskalizacija (racun_br, ind, sifra_usluge, opis_usluge, vrsta_placanja, kolicina, cijena_bruto, bruto, neto, pdv, manuelno, datum, storno) values ({0}, 'O', {1}, {2}, {3}, {4}, {5}, {6}, {7}, {8}, 'Y', {9}, {10})",
                    bill, code, name, vrsta, quantity, price, quantity * price, pdv == "P" ? quantity * price : Math.Round(quantity * price / (1 + decimal.Parse(pdv) / 100), 2), pdv, date, (object)storno ?? DBNull.Value);
        }

        /// <summary>
        /// Two nights at 45 (21 %) and two lines of code 205 at 1 (0 %), paid 92 in cash. An "X#"
        /// storno negates all three into -90, -2 and a -92 payment, and only the payment line
        /// carries the storno text.
        /// </summary>
        static void PlainBill(int bill, DateTime date, string storno = null)
        {
            var sign = storno != null && storno.StartsWith("X#") ? -1 : 1;
            Line(bill, "101", "Nocenje dvokrevetna", sign * 2, 45m, "21", date);
            Line(bill, "205", "Boravisna taksa", sign * 2, 1m, "0", date);
            Line(bill, "G", "Gotovina", 1, sign * 92m, "P", date, "G", storno);
        }

        // Types the bill number into the form and presses "Fiskalizuj".
        void Fiscalize(object bill)
        {
            // The bill is an object so tests can pass a number, an "S"-prefixed number or
            // malformed text. The private handler is invoked by reflection with a null sender, and
            // any message box it opens blocks until the closer closes it.
            using (var form = new Fiskalizuj())
            {
                form.Show();
                form.txtReceiptNumber.Text = bill.ToString();
                typeof(Fiskalizuj).GetMethod("btnFiscalize_Click_1", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(form, new object[] { null, EventArgs.Empty });
            }
        }

        static List<FiscalRequest> Requests(int bill)
        {
            // Only RegisterInvoice requests of this ENU with the bill number in ORGJED, ordered by
            // ID so the first is the oldest and Last is the newest.
            using (var db = new FiscalContext(false, false))
                return db.fiscRequests.Where(a => a.ENU == OperaFixture.EnuId && a.ORGJED == bill && a.REQUEST_TYPE == "RegisterInvoice").OrderBy(a => a.ID).ToList();
        }

        [Fact]
        public void Plain_bill_is_fiscalized_and_printed_with_its_FIC()
        {
            PlainBill(Bill(1), DateTime.Now);
            // ReadToEnd returns once the printing side closes the connection, so the whole
            // printout is compared.
            var printed = Task.Run(() =>
            {
                using (var c = printer.AcceptTcpClient())
                using (var reader = new StreamReader(c.GetStream(), Encoding.ASCII))
                    return reader.ReadToEnd();
            });

            Fiscalize(Bill(1));

            var row = Assert.Single(Requests(Bill(1)));
            Assert.NotNull(row.FIC);
            // 92 is PlainBill's total, 90 + 2.
            Assert.Equal(92m, row.AMOUNT);
            Assert.Equal("INVOICE", row.INVTYPE);
            Assert.Contains("Uspješno fiskalizovan račun.", closer.Texts);
            Assert.True(printed.Wait(20000), "nothing reached the printer");
            Assert.Contains("JIKR: " + row.FIC, printed.Result);
        }

        [Fact]
        public void Storno_bill_voids_the_original_with_a_corrective_invoice()
        {
            PlainBill(Bill(2), DateTime.Now);
            Fiscalize(Bill(2));
            var original = Assert.Single(Requests(Bill(2)));
            // The "X#" payment line names bill 2 as the bill it cancels, and bill 3's lines are
            // the negated ones.
            PlainBill(Bill(3), DateTime.Now, "X#" + Bill(2));

            Fiscalize(Bill(3));

            var storno = Assert.Single(Requests(Bill(3)));
            Assert.NotNull(storno.FIC);
            Assert.Equal(-92m, storno.AMOUNT);
            Assert.Equal("CORRECTIVE", storno.INVTYPE);
            Assert.Equal(original.IKOF, storno.CORRECTIVE_REF);
            // The reference joins "STORNO", the current year and the cancelled number; for run 2
            // that ends in "#600202". The year is taken when the assertion runs.
            Assert.Equal("STORNO" + DateTime.Now.Year + "#" + Bill(2), storno.STORNO_REF);
        }

        [Fact]
        public void Final_bill_with_AVANS_pays_with_the_advance_bill()
        {
            // Advance bill: 100 at 21 % paid with kind "A".
            Line(Bill(7), "901", "Avans", 1, 100m, "21", DateTime.Now);
            Line(Bill(7), "A", "Avans", 1, 100m, "P", DateTime.Now, "A");
            Fiscalize(Bill(7));
            var advance = Assert.Single(Requests(Bill(7)));
            // "AVANS#" on the final bill's payment line names the advance bill; with this marker
            // the lines stay positive.
            PlainBill(Bill(8), DateTime.Now, "AVANS#" + Bill(7));

            Fiscalize(Bill(8));

            var final = Assert.Single(Requests(Bill(8)));
            Assert.NotNull(final.FIC);
            var payment = MutualMethods.DeserializeRequest(final).Invoice.PayMethods.Single();
            Assert.Equal((PaymentMethodTypeSType.ADVANCE, advance.IKOF), (payment.Type, payment.AdvIIC));
        }

        // An advance bill of 100.00, paid 50.00 as an advance and 50.00 by card, fiscalized.
        void AdvancePaidPartlyByCard(int bill)
        {
            Line(bill, "901", "Avans", 1, 100m, "21", DateTime.Now);
            Line(bill, "A", "Avans", 1, 50m, "P", DateTime.Now, "A");
            Line(bill, "K", "Kartica", 1, 50m, "P", DateTime.Now, "K");
            Fiscalize(bill);
        }

        [Fact]
        public void Final_bill_paying_more_by_card_than_the_advance_card_payment_is_refused()
        {
            AdvancePaidPartlyByCard(Bill(32));
            Line(Bill(33), "101", "Nocenje dvokrevetna", 2, 45m, "21", DateTime.Now);
            Line(Bill(33), "205", "Boravisna taksa", 2, 1m, "0", DateTime.Now);
            // The final bill of 92 is paid 22 in cash, tied to the advance, and 70 by card. That
            // is more than the advance's 50 by card, so it is refused and nothing is stored.
            Line(Bill(33), "G", "Gotovina", 1, 22m, "P", DateTime.Now, "G", "AVANS#" + Bill(32));
            Line(Bill(33), "K", "Kartica", 1, 70m, "P", DateTime.Now, "K");

            Fiscalize(Bill(33));

            Assert.Contains("Avansno kartično plaćanje ima manji iznos od kartičnog plaćanja konačnog računa.", closer.Texts);
            Assert.Empty(Requests(Bill(33)));
        }

        [Fact]
        public void Fidelio_repair_corrects_the_2024_bills_of_this_ENU_whose_VAT_changed()
        {
            var year2024 = new DateTime(2024, 6, 1);
            var xml = new StringWriter();
            // An empty invoice serialized as the REQUEST of the two rows stored directly below.
            App.serializer.Serialize(xml, new RegisterInvoiceRequest { Invoice = new InvoiceType() });
            using (var db = new FiscalContext(false, false))
            {
                // Another device's 2024 bill of the same number, and a bill of this ENU with payments only.
                db.fiscRequests.Add(new FiscalRequest { IND = "O", ORGJED = Bill(35), ENUCODE = "zz699zz999", ENU = OperaFixture.EnuId, IKOF = "I" + Bill(35), FIC = "F" + Bill(35), AMOUNT = 92,
                    REQUEST_TYPE = "RegisterInvoice", ORDERS = false, SUBSEQUENT = false, DATUM = year2024, DATUM_RACUNA = year2024, REQUEST = xml.ToString() });
                // Stored with a 2024 date, as is bill 34's only PMS line written below, a cash
                // payment of 50.
                db.fiscRequests.Add(new FiscalRequest { IND = "O", ORGJED = Bill(34), ENUCODE = OperaFixture.Tcr, ENU = OperaFixture.EnuId, IKOF = "I" + Bill(34), FIC = "F" + Bill(34), AMOUNT = 50,
                    REQUEST_TYPE = "RegisterInvoice", ORDERS = false, SUBSEQUENT = false, DATUM = year2024, DATUM_RACUNA = year2024, REQUEST = xml.ToString() });
                db.SaveChanges();
            }
            Line(Bill(34), "G", "Gotovina", 1, 50m, "P", year2024, "G");
            // Two nights on two lines at 21 %, which the PMS now has at 7 %: both lines are taken back and both given anew.
            Line(Bill(35), "101", "Nocenje", 1, 45m, "21", DateTime.Now);
            Line(Bill(35), "101", "Nocenje", 1, 45m, "21", DateTime.Now);
            Line(Bill(35), "205", "Boravisna taksa", 2, 1m, "0", DateTime.Now);
            Line(Bill(35), "G", "Gotovina", 1, 92m, "P", DateTime.Now, "G");
            Fiscalize(Bill(35));
            // The newest request by ID is the one Fiscalize just stored, after the other device's
            // row.
            var original = Requests(Bill(35)).Last();
            using (var db = new FiscalContext(false, false))
            {
                // Moving its bill date into 2024 and setting code 101 to 7 % in the PMS makes this
                // bill one the repair corrects.
                db.Database.ExecuteSqlCommand("update fiscalrequests set datum_racuna = {0} where id = {1}", year2024, original.ID);
                db.Database.ExecuteSqlCommand("update fiskalizacija set pdv = '7' where racun_br = {0} and sifra_usluge = '101'", Bill(35));
            }
            // The PIB and host are swapped only for the repair call and restored in finally, even
            // when it throws.
            var (pib, host) = (App.PIB, App.host);
            (App.PIB, App.host) = ("02335433", "workstation.example");
            try
            {
                eFiscalTray.Fiscalization.ReceiptFiscalization.FixFidelioChecks();
            }
            finally
            {
                (App.PIB, App.host) = (pib, host);
            }

            var rows = Requests(Bill(35));
            // The corrected original is marked in TABLE_NUMBER.
            Assert.Equal("CORRECTED", rows.Single(a => a.ID == original.ID).TABLE_NUMBER);
            var correction = MutualMethods.DeserializeRequest(rows.Last()).Invoice;
            // The newest row is the corrective: it references the original's IKOF, and its four
            // quantities cancel, so it totals 0.
            Assert.Equal((original.IKOF, 0m), (correction.CorrectiveInv?.IICRef, correction.TotPrice));
            Assert.Equal(new[] { -1d, -1d, 1d, 1d }, correction.Items.Select(a => a.Q));
            Assert.NotNull(rows.Last().FIC);
        }

        [Fact]
        public void Final_bill_without_a_card_payment_uses_an_advance_paid_partly_by_card()
        {
            AdvancePaidPartlyByCard(Bill(52));
            var advance = Assert.Single(Requests(Bill(52)));
            Line(Bill(53), "101", "Nocenje dvokrevetna", 1, 40m, "21", DateTime.Now);
            Line(Bill(53), "G", "Gotovina", 1, 40m, "P", DateTime.Now, "G", "AVANS#" + Bill(52));

            Fiscalize(Bill(53));

            var final = Assert.Single(Requests(Bill(53)));
            Assert.NotNull(final.FIC);
            var payment = MutualMethods.DeserializeRequest(final).Invoice.PayMethods.Single();
            // The final bill of 40 has no card payment and takes one ADVANCE payment of 40 from
            // the advance, though that advance was paid half by card.
            Assert.Equal((PaymentMethodTypeSType.ADVANCE, 40m, advance.IKOF), (payment.Type, payment.Amt, payment.AdvIIC));
        }

        [Fact]
        public void Bill_number_with_S_is_voided_after_the_admin_password()
        {
            PlainBill(Bill(6), DateTime.Now);
            Fiscalize(Bill(6));

            // A wrong password leaves the bill untouched, with still one request.
            password = "pogresna";
            Fiscalize("S" + Bill(6));
            Assert.Single(Requests(Bill(6)));

            password = "lozinka6";
            Fiscalize("S" + Bill(6));
            var rows = Requests(Bill(6));
            // With the OperaVoid value, the original is marked VOIDED and a -92 corrective
            // referencing its IKOF is fiscalized.
            Assert.Equal(2, rows.Count);
            Assert.True(rows[0].VOIDED);
            Assert.Equal(-92m, rows[1].AMOUNT);
            Assert.Equal(rows[0].IKOF, rows[1].CORRECTIVE_REF);
            Assert.NotNull(rows[1].FIC);
        }

        [Fact]
        public void Bill_stornoed_by_an_X_bill_is_only_marked_VOIDED_by_S()
        {
            PlainBill(Bill(13), DateTime.Now);
            Fiscalize(Bill(13));
            PlainBill(Bill(14), DateTime.Now, "X#" + Bill(13));
            Fiscalize(Bill(14));

            password = "lozinka6";
            // Bill 13 is already cancelled by X bill 14, so S only marks it VOIDED and stores no
            // further request for either bill.
            Fiscalize("S" + Bill(13));

            Assert.True(Assert.Single(Requests(Bill(13))).VOIDED);
            Assert.Single(Requests(Bill(14)));
            Assert.Contains("Račun je uspješno storniran.", closer.Texts);
        }

        [Fact]
        public void Bill_number_that_is_not_a_number_is_refused_with_a_message()
        {
            Fiscalize("12a");
            Fiscalize("12/x");

            // Each malformed number shows the same message once, and nothing else is shown.
            Assert.Equal(new[] { "Broj računa nije ispravan!", "Broj računa nije ispravan!" }, closer.Texts);
        }

        [Fact]
        public void Netted_lines_keep_the_lines_of_their_code_at_another_VAT_rate()
        {
            // A discount larger than each night (bill 20), a refund with a correction line (bill 21); breakfast
            // has the nights' code at 7%.
            Line(Bill(20), "101", "Nocenje", 1, 30m, "21", DateTime.Now);
            Line(Bill(20), "101", "Nocenje", 1, 30m, "21", DateTime.Now);
            Line(Bill(20), "101", "Popust", -1, 50m, "21", DateTime.Now);
            Line(Bill(20), "101", "Dorucak", 2, 10m, "7", DateTime.Now);
            Line(Bill(20), "G", "Gotovina", 1, 30m, "P", DateTime.Now, "G");
            Line(Bill(21), "101", "Korekcija", 1, 10m, "21", DateTime.Now);
            Line(Bill(21), "101", "Nocenje", -1, 8m, "21", DateTime.Now);
            Line(Bill(21), "101", "Dorucak", -2, 10m, "7", DateTime.Now);
            Line(Bill(21), "300", "Povrat", -1, 60m, "21", DateTime.Now);
            Line(Bill(21), "G", "Gotovina", 1, -78m, "P", DateTime.Now, "G");

            // Bill 20: code 101 nets 30 + 30 - 50 = 10 at 21 %, breakfast adds 2 × 10 = 20 at 7 %,
            // total 30. Bill 21: 10 - 8 - 20 - 60 = -78.
            foreach (var (bill, amount) in new[] { (Bill(20), 30m), (Bill(21), -78m) })
            {
                Fiscalize(bill);
                var row = Assert.Single(Requests(bill));
                Assert.Equal(amount, row.AMOUNT);
                // The 7 % line of code 101 survives the netting of the 21 % lines.
                Assert.Contains(MutualMethods.DeserializeRequest(row).Invoice.Items, a => a.VR == 7);
            }
        }

        [Fact]
        public void Request_with_a_FIC_and_an_error_is_cleared_beside_another_request_of_its_number()
        {
            PlainBill(Bill(22), DateTime.Now);
            using (var db = new FiscalContext(false, false))
            {
                // Row "a" has a FIC and an error; row "b" has a FIC, no error and a date a year
                // back. Both carry bill 22's number beside its PMS lines.
                foreach (var (iic, error, date) in new[] { ("a", "Greska", DateTime.Now), ("b", null, DateTime.Now.AddYears(-1)) })
                {
                    var ikof = "IIC" + Bill(22) + iic;
                    db.fiscRequests.Add(new FiscalRequest { ENU = OperaFixture.EnuId, ENUCODE = OperaFixture.Tcr, IND = "O", ORG = "1", ORGJED = Bill(22), INVNO = 1,
                        REQUEST_TYPE = "RegisterInvoice", IKOF = ikof, FIC = "FIC" + iic, ERROR = error, ORDERS = false, DATUM = date, DATUM_RACUNA = date });
                    db.fiscData.Add(new FiscalData { IKOF = ikof, JIKR = "FIC" + iic, IND = "O", DATUM_RACUNA = date });
                }
                db.SaveChanges();
            }

            Fiscalize(Bill(22));

            var row = Requests(Bill(22)).Single(a => a.IKOF.EndsWith("a"));
            // Fiscalizing the bill moves row a's error into TABLE_NUMBER and clears ERROR.
            Assert.Equal(("Greska", null), (row.TABLE_NUMBER, row.ERROR));
        }

        [Fact]
        public void Bill_older_than_two_days_is_refused()
        {
            // Three days old is past the two-day limit the message names.
            PlainBill(Bill(4), DateTime.Now.AddDays(-3));

            Fiscalize(Bill(4));

            Assert.Empty(Requests(Bill(4)));
            Assert.Contains(closer.Texts, a => a.Contains("više od 2 dana"));
        }

        [Fact]
        public void Bill_number_claimed_by_another_ENU_is_refused()
        {
            PlainBill(Bill(5), DateTime.Now);
            using (var db = new FiscalContext(false, false))
            {
                // An OPERA claim on bill 5 by another reception, named in MEALS, which the refusal
                // message repeats.
                db.fiscMisc.Add(new FiscalMisc { DATUM = DateTime.Now, TYPE = "OPERA", MEALS = "Recepcija 6002", PLACEHOLDER4 = Bill(5), RESERVATION = "zz600zz002" });
                db.SaveChanges();
            }

            Fiscalize(Bill(5));

            Assert.Empty(Requests(Bill(5)));
            Assert.Contains("Postoji pokušaj fiskalizacije ovog računa na Recepcija 6002!", closer.Texts);
        }

        [Fact]
        public void Highest_bill_number_prefills_the_form()
        {
            using (var db = new FiscalContext(false, false))
                db.Database.ExecuteSqlCommand("insert into financial_transactions (resort, bill_no, tc_group, trx_amount) values ({0}, {1}, 'PAYMENT', 10), ({0}, {2}, 'PAYMENT', 12), ({0}, {3}, 'REVENUE', 11)",
                    OperaFixture.Resort, Bill(10), Bill(12), Bill(11));
            // The resort is set only for this test and reset in finally, so App is left as the
            // constructor set it.
            App.hotelCode = OperaFixture.Resort;
            try
            {
                using (var form = new Fiskalizuj())
                {
                    form.Show();
                    Assert.Equal(Bill(12).ToString(), form.txtReceiptNumber.Text);
                }
            }
            finally
            {
                App.hotelCode = null;
            }
        }
    }
}
