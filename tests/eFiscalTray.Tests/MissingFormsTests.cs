// The forms the tray menu opens (issue #10), each opened as its caller opens it and driven through its controls.
// Rows of this test run (apart from other worktrees' runs on the same database): ENU 100xx (TCR t10aa000xx) and its
// settings, requests of that ENU or with ORG "T10-xx-..."; an ENU registered here is named "T10-xx-...".
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using Xunit;

namespace eFiscalTray.Tests
{
    /// <summary>
    /// Built once by xUnit for the whole MissingFormsTests class and disposed after its last test.
    /// The constructor starts the loopback printer, clears this run's leftovers, inserts the ENU
    /// row and lets App.AddRows add its rows. It then upserts eleven ENU settings that point the
    /// app at the stub tax service, its certificate and the loopback printer.
    /// </summary>
    public sealed class MissingFormsFixture : IDisposable
    {
        /// <summary>
        /// The process id modulo 100 keeps a run within 0..99. For process id 4321, run is 21, so
        /// EnuId is 10021, Tcr is "t10aa00021" and Tag is "T10-21-".
        /// </summary>
        static readonly int run = Process.GetCurrentProcess().Id % 100;
        public static readonly int EnuId = 10000 + run;
        /// <summary>
        /// "00" pads to two digits so the code keeps its length: run 7 gives "t10aa00007", while
        /// Tag stays unpadded as "T10-7-".
        /// </summary>
        public static readonly string Tcr = "t10aa000" + run.ToString("00");
        public static readonly string Tag = "T10-" + run + "-";
        public readonly EfiStub Service = new EfiStub(Tcr);
        /// <summary>
        /// Port 0 lets the system pick a free port. The real port is read from LocalEndpoint only
        /// after Start, which the constructor calls first.
        /// </summary>
        public readonly TcpListener Printer = new TcpListener(IPAddress.Loopback, 0);

        public MissingFormsFixture()
        {
            Printer.Start();
            // Removes rows left by an earlier run that got the same number, so the insert of the
            // fixed ENU id below does not meet an existing one.
            Cleanup();
            using (var db = new FiscalContext(false, false))
                db.Database.ExecuteSqlCommand("insert into enus (id, code, descr, host) values ({0}, {1}, 'Kasa T10', 'host T10')", EnuId, Tcr);
            // Runs before the settings loop, so any listed key it already added is overwritten by
            // the loop rather than duplicated.
            App.AddRows(EnuId);
            using (var db = new FiscalContext(false, false))
            {
                foreach (var s in new[] { ("IssuerTIN", "10010001"), ("BusinessUnitCode", "t10bu00001"), ("OperatorCode", "t10op00001"), ("SoftCode", "t10sw00001"),
                    ("CertificatePath", Service.Certificate), ("CertificatePassword", "pw"), ("ServiceURL", Service.Url), ("PrinterType", "Mrežni"),
                    ("IPAdress", "127.0.0.1"), ("TCPPort", ((IPEndPoint)Printer.LocalEndpoint).Port.ToString()), ("PaperWidth", "42") })
                {
                    // Upsert by ENU and key: a missing setting is added and an existing one gets
                    // the new value, so each key keeps one row.
                    var row = db.fiscSettings.FirstOrDefault(a => a.ENU == EnuId && a.KEY == s.Item1);
                    if (row == null) db.fiscSettings.Add(new Setting { KEY = s.Item1, VALUE = s.Item2, TYPE = "ENU", ENU = EnuId });
                    else row.VALUE = s.Item2;
                }
                db.SaveChanges();
            }
        }

        /// <summary>
        /// Deletes what this run can leave: the fixed ENU and any ENU whose description starts with
        /// Tag, as the registration test creates. It also deletes requests of that ENU or with a
        /// tagged ORG, their data rows by IKOF, and the settings of those ENUs, all committed by
        /// one SaveChanges.
        /// </summary>
        static void Cleanup()
        {
            using (var db = new FiscalContext(false, false))
            {
                var enus = db.fiscENU.Where(a => a.ID == EnuId || a.DESCR.StartsWith(Tag)).ToList();
                // Nullable ids so the list can be matched against the settings' ENU values in the
                // settings query below.
                var ids = enus.Select(a => (int?)a.ID).ToList();
                var rows = db.fiscRequests.Where(a => a.ENU == EnuId || a.ORG.StartsWith(Tag)).ToList();
                // Data rows are tied to requests by IKOF, so their keys are collected before the
                // requests are removed.
                var iics = rows.Select(a => a.IKOF).ToList();
                db.fiscData.RemoveRange(db.fiscData.Where(a => iics.Contains(a.IKOF)));
                db.fiscRequests.RemoveRange(rows);
                // The direct EnuId comparison also removes the fixed ENU's settings when its enus
                // row is already gone.
                db.fiscSettings.RemoveRange(db.fiscSettings.Where(a => ids.Contains(a.ENU) || a.ENU == EnuId));
                db.fiscENU.RemoveRange(enus);
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
            Cleanup();
            Printer.Stop();
            Service.Dispose();
        }
    }

    /// <summary>
    /// xUnit makes a new instance for each test. The constructor points the config's ENU key at the
    /// fixture's ENU and reloads App and PrinterSettings. Dispose closes the message-box reader and
    /// writes the config file back as it was.
    /// </summary>
    public class MissingFormsTests : IClassFixture<MissingFormsFixture>, IDisposable
    {
        static readonly string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        /// <summary>
        /// Field initializers run before the constructor body, so this holds the config text from
        /// before ConfigEnu changes it; Dispose writes this text back.
        /// </summary>
        readonly string configText = File.ReadAllText(configFile);
        /// <summary>
        /// Collects the texts of message boxes the forms show, which tests read through Texts.
        /// </summary>
        readonly MessageBoxCloser closer = new MessageBoxCloser();
        readonly MissingFormsFixture fixture;

        public MissingFormsTests(MissingFormsFixture fixture)
        {
            this.fixture = fixture;
            ConfigEnu(MissingFormsFixture.EnuId);
            // Comes after ConfigEnu, so the ENU just written to the config is the one App loads.
            App.Set();
            PrinterSettings.Set();
        }

        public void Dispose()
        {
            closer.Dispose();
            // Restores the config file; RefreshSection drops the cached appSettings section so the
            // next read sees the restored file.
            File.WriteAllText(configFile, configText);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>
        /// Writes the given id as the ENU key of the test host's config file; the old key is
        /// removed first so the file ends up with this single value.
        /// </summary>
        static void ConfigEnu(int id)
        {
            var cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            cfg.AppSettings.Settings.Remove("ENU");
            cfg.AppSettings.Settings.Add("ENU", id.ToString());
            cfg.Save(ConfigurationSaveMode.Modified);
        }

        // Opens the form modally, as its menu item does, and drives it once it shows; closes it if still open.
        static void ShowDialog<T>(Func<T> create, Action<T> drive) where T : Form
        {
            Exception failed = null;
            // A Windows Forms timer ticks on the thread's message loop, which the modal ShowDialog
            // below keeps pumping, so drive runs on the form's own thread while ShowDialog blocks.
            var driver = new Timer { Interval = 100 };
            driver.Tick += (s, e) =>
            {
                var form = Application.OpenForms.OfType<T>().FirstOrDefault();
                if (form == null) return;
                // Stopped before drive, so a slow drive or one that opens further dialogs does not
                // trigger a second run.
                driver.Stop();
                // An exception thrown inside Tick would not reach the test, so it is kept and
                // rethrown once ShowDialog has returned.
                try { drive(form); } catch (Exception ex) { failed = ex; }
                // Closing ends ShowDialog also when drive failed, so the test does not wait on an
                // open dialog.
                form.Close();
            };
            driver.Start();
            using (var form = create())
                form.ShowDialog();
            driver.Dispose();
            if (failed != null) throw failed;
        }

        static TControl Find<TControl>(Control form, string name) where TControl : Control
        {
            // Searches all nested controls; Single throws when no control, or more than one, has
            // the name, and this fails the test.
            return (TControl)form.Controls.Find(name, true).Single();
        }

        static void Click(Control form, string name) => Find<Button>(form, name).PerformClick();

        /// <summary>
        /// Setting Text works for any control, such as a text box or the editable text of a combo
        /// box.
        /// </summary>
        static void Type(Control form, string name, string text) => Find<Control>(form, name).Text = text;

        // What the loopback printer receives while the job runs.
        string Printed(Action job)
        {
            // Accepts and reads on a worker thread while the job runs on this one; CopyTo ends
            // only when the printing side closes the connection, so the text is the whole job.
            var received = Task.Run(() =>
            {
                using (var c = fixture.Printer.AcceptTcpClient())
                {
                    var ms = new MemoryStream();
                    c.GetStream().CopyTo(ms);
                    // ASCII decoding turns bytes above 127 into '?', so the tests only look for
                    // plain ASCII text in a printout.
                    return Encoding.ASCII.GetString(ms.ToArray());
                }
            });
            job();
            // Waits at most 20 seconds; if no connection comes, the worker stays blocked in
            // AcceptTcpClient.
            Assert.True(received.Wait(20000), "nothing reached the printer");
            return received.Result;
        }

        static FiscalRequest Row(string iic)
        {
            using (var db = new FiscalContext(false, false))
                return db.fiscRequests.Single(a => a.IKOF == iic);
        }

        [Fact]
        public void Settings_are_saved_and_read_back_by_AppSet()
        {
            App.hotelCode = null;
            ShowDialog(() => new Podesavanja(), f =>
            {
                Find<RadioButton>(f, "rbtFidelio").Checked = true;
                Find<CheckBox>(f, "cbxMaloprodaja").Checked = true;
                Type(f, "txtObjekat", "Restoran T10");
                Type(f, "txtGradObjekta", "Budva");
                Type(f, "txtPort", "8110");
                Click(f, "btnSacuvaj");
            });

            // Reopening the form checks that it reads the saved menu choice back.
            ShowDialog(() => new Podesavanja(), f => Assert.True(Find<RadioButton>(f, "rbtFidelio").Checked));
            // Reloads App so the assertions below see what was stored.
            App.Set();
            Assert.Equal(MissingFormsFixture.EnuId, App.id);
            // The radio buttons are the "Menu" setting; the app type (the fixture's default row) stays.
            Assert.Contains(App.settings, a => a.TYPE == "ENU" && a.KEY == "Menu" && a.VALUE == "Fidelio");
            Assert.Contains(App.settings, a => a.KEY == "AppType" && a.VALUE == "unknown");
            Assert.Equal("Restoran T10", App.objectName);
            Assert.Equal("Budva", App.objectTown);
            Assert.Equal("8110", App.listenerPort);
            Assert.Contains(App.settings, a => a.KEY == "Maloprodaja" && a.VALUE == "True");
        }

        [Fact]
        public void Settings_open_with_no_ENU_and_refuse_to_save_without_one()
        {
            // Puts back the config text the host started with, undoing the ENU key the constructor
            // wrote, so the form opens with no ENU selected.
            File.WriteAllText(configFile, configText);
            App.hotelCode = null;
            ShowDialog(() => new Podesavanja(), f =>
            {
                Assert.Null(Find<ComboBox>(f, "cbxENU").SelectedItem);
                Click(f, "btnSacuvaj");
                // The form is still visible after the click: saving was refused.
                Assert.True(f.Visible);
            });

            // Exactly one message box was shown, the refusal.
            Assert.Equal(new[] { "Izaberite ENU." }, closer.Texts);
            // With no ENU configured, getENUId gives -1.
            Assert.Equal(-1, App.getENUId());
        }

        [Fact]
        public void An_ENU_is_registered_with_the_service_and_its_rows_stored()
        {
            App.id = MissingFormsFixture.EnuId;
            ShowDialog(() => new RegistracijaENU(), f =>
            {
                Type(f, "txtNaziv", MissingFormsFixture.Tag + "Kasa 2");
                Type(f, "txtPIB", "10010001");
                Type(f, "txtPoslovnaJedinica", "t10bu00002");
                Type(f, "txtInterniID", "2");
                Type(f, "txtSoftver", "t10sw00001");
                Click(f, "btnRegistruj");
            });

            using (var db = new FiscalContext(false, false))
            {
                // The tagged description finds the new ENU and also lets Cleanup remove it.
                var enu = db.fiscENU.Single(a => a.DESCR == MissingFormsFixture.Tag + "Kasa 2");
                Assert.Equal(Environment.MachineName, enu.HOST);
                // Code shape: two letters, three digits, two letters, three digits, e.g.
                // "ab123cd456".
                Assert.Matches("^[a-z]{2}[0-9]{3}[a-z]{2}[0-9]{3}$", enu.CODE);
                var request = db.fiscRequests.Single(a => a.REQUEST_TYPE == "RegisterTCR" && a.TCR == enu.CODE);
                Assert.Equal("t10bu00002", request.ORGJEDCODE);
                // Registration leaves the new ENU as the configured one; Dispose restores the
                // config afterwards.
                Assert.Equal(enu.ID, App.getENUId());
                Assert.Equal("t10bu00002", db.fiscSettings.Single(a => a.ENU == enu.ID && a.KEY == "BusinessUnitCode").VALUE);
            }
        }

        [Fact]
        public void Unsummarized_orders_are_listed()
        {
            using (var db = new FiscalContext(false, false))
            {
                // The null is cast so the array's element type is (string, string). O1 has no
                // summary reference; O2 has one.
                foreach (var (org, summary) in new[] { (MissingFormsFixture.Tag + "O1", (string)null), (MissingFormsFixture.Tag + "O2", "T10SUMMARY") })
                    db.fiscRequests.Add(new FiscalRequest { ORG = org, ORGJED = 7, ENU = MissingFormsFixture.EnuId, ENUCODE = MissingFormsFixture.Tcr, IKOF = org + "IKOF",
                        ORDERS = true, SUMMARY_REF = summary, AMOUNT = 12.5m, TABLE_NUMBER = "5", DATUM = DateTime.Now, DATUM_RACUNA = DateTime.Now });
                db.SaveChanges();
            }
            var listed = new List<string>();
            // Collects the Racun cell of each grid row, the values compared with the two ORGs
            // below.
            ShowDialog(() => new NesumarizovaniRacuni(), f =>
                listed.AddRange(Find<DataGridView>(f, "dataGridView1").Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["Racun"].Value)));

            Assert.Contains(MissingFormsFixture.Tag + "O1", listed);
            Assert.DoesNotContain(MissingFormsFixture.Tag + "O2", listed);
        }

        [Fact]
        public void A_fiscalized_receipt_is_found_and_reprinted_as_a_copy()
        {
            // A receipt of 2 × 1.50 is built and fiscalized first; Fiskalizuj returns an empty
            // string when it succeeds.
            var receipt = Micros.CreateInvoiceRequest(new RegisterInvoiceRequest { Invoice = new InvoiceType {
                Items = new[] { new InvoiceItemType { N = "Kafa T10", U = "kom", Q = 2, UPA = 1.5m, VR = 21 } },
                PayMethods = new[] { new PayMethodType { Type = PaymentMethodTypeSType.BANKNOTE } } } }, "S");
            Assert.Equal("", Micros.Fiskalizuj(receipt, "S"));

            string printed = null;
            ShowDialog(() => new SviRacuni(), f =>
            {
                Type(f, "txtBroj", receipt.Invoice.InvOrdNum.ToString());
                Click(f, "btnPretrazi");
                var grid = Find<DataGridView>(f, "dataGridView1");
                // Searching by order number must give exactly one row, the receipt's IIC.
                Assert.Equal(new[] { receipt.Invoice.IIC }, grid.Rows.Cast<DataGridViewRow>().Select(r => (string)r.Cells["IKOF"].Value));
                grid.Rows[0].Selected = true;
                printed = Printed(() => Click(f, "btnStampaj"));
            });

            Assert.Contains("KOPIJA", printed);
            Assert.Contains("Kafa T10", printed);
            Assert.Contains("IKOF: " + receipt.Invoice.IIC, printed);
        }

        [Fact]
        public void The_IKOF_of_entered_fields_is_the_one_the_invoice_got_when_fiscalized()
        {
            var receipt = Micros.CreateInvoiceRequest(new RegisterInvoiceRequest { Invoice = new InvoiceType {
                Items = new[] { new InvoiceItemType { N = "Caj T10", U = "kom", Q = 3, UPA = 1.7m, VR = 21 } },
                PayMethods = new[] { new PayMethodType { Type = PaymentMethodTypeSType.BANKNOTE } } } }, "S");
            Assert.Equal("", Micros.Fiskalizuj(receipt, "S"));

            // Shown without a modal loop, so the test drives it directly and closes it at the end.
            var form = new GenerisiIKOF();
            form.Show();
            Find<DateTimePicker>(form, "dtpDatum").Value = receipt.Invoice.IssueDateTime;
            Type(form, "txtBroj", receipt.Invoice.InvOrdNum.ToString());
            // 5.10 is the receipt total, 3 × 1.70. With the issue time and order number, it must
            // reproduce the stored IIC and signature.
            Type(form, "txtIznos", "5.10");
            Click(form, "btnGenerisi");

            Assert.Equal(receipt.Invoice.IIC, Find<TextBox>(form, "txtIKOF").Text);
            Assert.Equal(receipt.Invoice.IICSignature, Find<TextBox>(form, "txtPotpis").Text);
            // No message box was shown, so generating reported no error.
            Assert.Empty(closer.Texts);
            form.Close();
        }

        [Fact]
        public void A_manual_invoice_is_fiscalized_and_printed()
        {
            string printed = null;
            ShowDialog(() => new ManuelniUnos(), f =>
            {
                // Prices use both "1.50" and "2,45", so the form takes either decimal separator.
                // The 7 % lines give 4.50 + 4.90 = 9.40 gross, and 9.40 / 1.07 = 8.785 rounds to
                // 8.79 base with 0.61 VAT. The 21 % line gives 5.40, and 5.40 / 1.21 = 4.463
                // rounds to 4.46 with 0.94 VAT. Totals are 13.25 + 1.55 = 14.80.
                foreach (var (name, q, price, vat) in new[] { ("Sok T10", "3", "1.50", "7"), ("Caj T10", "2", "2,45", "7"), ("Pivo T10", "2", "2.70", "21") })
                {
                    Type(f, "txtArtikal", name);
                    Type(f, "txtKolicina", q);
                    Type(f, "txtCijena", price);
                    Find<ComboBox>(f, "cbxPDV").Text = vat;
                    Click(f, "btnDodaj");
                }
                // The first payment method, which the stored row shows as all 14.80 paid in cash.
                Find<ComboBox>(f, "cbxNacinPlacanja").SelectedIndex = 0;
                Type(f, "txtKupac", "Kupac T10");
                Type(f, "txtPIBKupca", "10029999");
                printed = Printed(() => Click(f, "btnFiskalizuj"));
            });

            Assert.Contains("Račun je fiskalizovan.", closer.Texts);
            using (var db = new FiscalContext(false, false))
            {
                var row = db.fiscRequests.Single(a => a.ENU == MissingFormsFixture.EnuId && a.IND == "S" && a.AMOUNT == 14.80m);
                Assert.NotNull(row.FIC);
                Assert.Equal(14.80m, row.PAYMENT_CASH);
                Assert.Contains("JIKR: " + row.FIC, printed);
                var invoice = eFiscal.Shared.Fiscal.MutualMethods.DeserializeRequest(row).Invoice;
                Assert.Equal(new[] { (7m, 8.79m, 0.61m), (21m, 4.46m, 0.94m) }, invoice.SameTaxes.Select(a => (a.VATRate, a.PriceBefVAT, a.VATAmt)));
                Assert.Equal((13.25m, 1.55m, 14.80m), (invoice.TotPriceWoVAT, invoice.TotVATAmt, invoice.TotPrice));
            }
            // '+' lets any run of spaces pad the label out to the amount on the 42-column line.
            Assert.Matches(@"Ukupno bez PDV +13\.25", printed);
            Assert.Matches(@"Ukupno PDV +1\.55", printed);
            Assert.Contains("Pivo T10", printed);
            Assert.Contains("Kupac T10", printed);
        }

        [Fact]
        public void A_room_charge_is_stored_as_a_room_order()
        {
            // Shown modeless and driven directly; saving leaves the form disposed, which is
            // asserted last.
            var form = new ManualRoomEntry();
            form.Show();
            Type(form, "txtSoba", MissingFormsFixture.Tag + "101");
            Type(form, "txtOpis", "Minibar");
            Type(form, "txtIznos", "25.50");
            Click(form, "btnSacuvaj");

            using (var db = new FiscalContext(false, false))
            {
                // The tagged room in ORG ties the row to this run, so Cleanup removes it.
                var row = db.fiscRequests.Single(a => a.ORG == MissingFormsFixture.Tag + "101");
                // A room charge is an "M" order on the ROOM table with the entered amount, not yet
                // summarized but already given a FIC.
                Assert.Equal(("M", "ROOM", true, 25.50m), (row.IND, row.TABLE_NUMBER, row.ORDERS, row.AMOUNT.Value));
                Assert.Null(row.SUMMARY_REF);
                Assert.NotNull(row.FIC);
            }
            Assert.True(form.IsDisposed);
        }
    }
}
