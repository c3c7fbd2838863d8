// The data layer against the live database: App's settings and the object-settings control.
// Rows seeded here carry "dl92" and this run's number in a code or text (runs of the suite in other
// checkouts share the database) and are removed after each test.
using System;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using eFiscal.Shared.Models;
using eFiscalTray.Controls;
using Oracle.ManagedDataAccess.Client;
using Xunit;

namespace eFiscalTray.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so each test gets its own context, config
    /// snapshot and Dispose. App's fields are static, though, and Dispose resets only logging and
    /// hotelCode, so the other App values a test sets are still there when the next test starts.
    /// </summary>
    public class DataLayerTests : IDisposable
    {
        /// <summary>
        /// One context per test, used both to seed rows and to find them again for cleanup.
        /// </summary>
        readonly FiscalContext db = new FiscalContext();
        /// <summary>
        /// The process id modulo 100000 gives a run number from 0 to 99999. For example, pid 123456
        /// gives run 23456, so NewEnu(1, ...) inserts id 92234561.
        /// </summary>
        static readonly int run = System.Diagnostics.Process.GetCurrentProcess().Id % 100000;
        /// <summary>
        /// This description is the marker Dispose uses to find the ENUs this run seeded.
        /// </summary>
        static readonly string descr = "Kasa dl92 " + run;

        // ENU ids are 92000000 + run * 10 + n, away from the other tests' ids.
        ENU NewEnu(int n, string code)
        {
            int id = 92000000 + run * 10 + n;
            // The row goes in through raw SQL so the id can be chosen. A null code is sent as
            // DBNull.Value, the ADO.NET way to write SQL NULL.
            db.Database.ExecuteSqlCommand("insert into enus (id, code, descr, host) values (:id, :code, :descr, 'dl92host')",
                new OracleParameter("id", id), new OracleParameter("code", (object)code ?? DBNull.Value), new OracleParameter("descr", descr));
            // Reading the row back through the context gives the mapped entity. Single throws if
            // the insert did not land.
            return db.fiscENU.Single(a => a.ID == id);
        }

        static readonly string configFile = AppDomain.CurrentDomain.SetupInformation.ConfigurationFile;
        /// <summary>
        /// The config text is captured when the instance is built, before any ConfigEnu call.
        /// Dispose writes it back, so the ENU key a test adds does not outlive that test.
        /// </summary>
        readonly string configText = File.ReadAllText(configFile);

        // The exe's appSettings ENU, as the tray's first start writes it.
        static void ConfigEnu(int id)
        {
            var cfg = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing before adding leaves one ENU entry whatever the file held before.
            cfg.AppSettings.Settings.Remove("ENU");
            cfg.AppSettings.Settings.Add("ENU", id.ToString());
            cfg.Save(ConfigurationSaveMode.Modified);
        }

        void Put(int enuId, string type, string key, string value)
        {
            // Single needs the row to exist already, so App.AddRows must have created it first.
            // Otherwise this throws InvalidOperationException.
            db.fiscSettings.Single(a => a.ENU == enuId && a.TYPE == type && a.KEY == key).VALUE = value;
            db.SaveChanges();
        }

        public void Dispose()
        {
            var enus = db.fiscENU.Where(a => a.DESCR == descr).ToList();
            // The ids are cast to int? so that Contains can be compared with the nullable
            // Setting.ENU column.
            var ids = enus.Select(a => (int?)a.ID).ToList();
            db.fiscSettings.RemoveRange(db.fiscSettings.Where(a => ids.Contains(a.ENU)));
            db.fiscENU.RemoveRange(enus);
            // The prefix matches the codes HotelCode seeds ("DL92" + run + "A"/"B") and none from
            // runs with a different number.
            db.fiscMisc.RemoveRange(db.fiscMisc.Where(a => a.TYPE == "HOTELCODE" && a.PLACEHOLDER1.StartsWith("DL92" + run)));
            db.SaveChanges();
            File.WriteAllText(configFile, configText);
            App.logging = false;
            App.hotelCode = null;
        }

        [Fact]
        public void SetLoadsTheEnuSettingsAndAppType()
        {
            var enu = NewEnu(1, "dl920aa001");
            ConfigEnu(enu.ID);
            App.AddRows(enu.ID);
            Put(enu.ID, "ENU", "AppType", "Opera");
            Put(enu.ID, "ENU", "IssuerTIN", "02999920");
            Put(enu.ID, "ENU", "Company", "Firma dl92");
            Put(enu.ID, "ENU", "Deposit", "150.50");
            Put(enu.ID, "ENU", "InVAT", "False");
            Put(enu.ID, "ENU", "PrintCopies", "10.0.0.5, Copy");
            // Set splits this value at '*': the asserts below expect hotel code "DL92H" and meal
            // plan "3".
            Put(enu.ID, "Objekat", "HotelCode", "DL92H*3");

            App.Set();

            Assert.Equal(enu.ID, App.id);
            Assert.Equal("dl920aa001", App.code);
            Assert.Equal(descr, App.name);
            Assert.Equal("dl92host", App.host);
            // The code is non-null here. The next test, whose ENU has a null code, expects
            // registered to be false.
            Assert.True(App.registered);
            Assert.Equal(App.AppType.Opera, App.appType);
            Assert.Equal("02999920", App.PIB);
            Assert.Equal("Firma dl92", App.company);
            Assert.Equal(150.50m, App.deposit);
            Assert.False(App.inVAT);
            Assert.Equal(new[] { "10.0.0.5", "Copy" }, App.printCopies);
            Assert.Equal("DL92H", App.hotelCode);
            Assert.Equal("3", App.mealPlan);
            // AddRows creates rows of other types too, such as Stampaci/PrinterType.
            Assert.Contains(App.settings, a => a.TYPE == "Stampaci" && a.KEY == "PrinterType" && a.ENU == enu.ID);
        }

        [Fact]
        public void AddRowsKeepsRowsAndSetHandlesUnregisteredAndReload()
        {
            var enu = NewEnu(2, null);
            ConfigEnu(enu.ID);
            App.AddRows(enu.ID);
            Put(enu.ID, "ENU", "AppType", "NoSuchType");
            // The second AddRows must not add a second AppType row. The count below checks there
            // is still exactly one.
            App.AddRows(enu.ID);
            Assert.Equal(1, db.fiscSettings.Count(a => a.ENU == enu.ID && a.TYPE == "ENU" && a.KEY == "AppType"));

            App.Set();
            // An AppType value that names no enum member loads as unknown.
            Assert.Equal(App.AppType.unknown, App.appType);
            Assert.False(App.registered);
            Assert.False(App.enuRegistered());
            Assert.False(App.operatorsSummary);

            // The reports form saves the row, then reloads without the exe's config.
            File.WriteAllText(configFile, configText);
            // Restoring the snapshot drops the ENU key that ConfigEnu added. So Set(false) is
            // expected to keep App.id, while getENUId, which reads the config, returns -1.
            Put(enu.ID, "OperatorsSummary", "Reports", "True");
            App.Set(false);
            Assert.Equal(enu.ID, App.id);
            Assert.True(App.operatorsSummary);
            Assert.Equal(-1, App.getENUId());
        }

        [Fact]
        public void LogWritesOnlyWhenLoggingOrForced()
        {
            // The month has no leading zero, so month 3 of a year gives "<year>3LOG.txt" in the
            // working directory.
            string file = $"{DateTime.Now.Year}{DateTime.Now.Month}LOG.txt";
            App.logging = false;
            App.Log("dl92 quiet");
            // A forced write goes out even with logging off, as "tag: message".
            App.Log("dl92 forced", "dl92tag", true);
            string text = File.Exists(file) ? File.ReadAllText(file) : "";
            Assert.DoesNotContain("dl92 quiet", text);
            Assert.Contains("dl92tag: dl92 forced", text);
        }

        void HotelCode(string code, string name, string meals)
        {
            // HOTELCODE rows keep the code in PLACEHOLDER1 and the shown name in PLACEHOLDER2.
            db.fiscMisc.Add(new FiscalMisc { TYPE = "HOTELCODE", PLACEHOLDER1 = code, PLACEHOLDER2 = name, MEALS = meals, DATUM = DateTime.Now });
            db.SaveChanges();
        }

        [Fact]
        public void ObjectSettingsListsHotelCodesByMealsAndShowsTheSavedOne()
        {
            // B is inserted first, so the A-then-B order asserted below comes from the control,
            // not from insertion order.
            HotelCode("DL92" + run + "B", "Hotel B " + descr, "2");
            HotelCode("DL92" + run + "A", "Hotel A " + descr, "1");
            App.hotelCode = "DL92" + run + "B";

            var control = new ObjectSettings();
            var combo = (ComboBox)control.Controls.Find("cbxHotelCode", true).Single();

            Assert.True(combo.Visible);
            // Only names ending in this run's descr are compared, because the shared table can
            // hold other hotel codes.
            Assert.Equal(new[] { "Hotel A " + descr, "Hotel B " + descr }, combo.Items.Cast<string>().Where(a => a.EndsWith(descr)));
            Assert.Equal("Hotel B " + descr, combo.Text);
        }

        [Fact]
        public void ObjectSettingsHidesTheHotelCodeWhenThereIsNone()
        {
            // No HOTELCODE row carries this code, and the test expects both the box and its label
            // hidden.
            App.hotelCode = "DL92" + run + "X";
            var control = new ObjectSettings();
            Assert.False(control.Controls.Find("cbxHotelCode", true).Single().Visible);
            Assert.False(control.Controls.Find("lblKodHotela", true).Single().Visible);
        }

        [Fact]
        public void ObjectSettingsWritesThePickedLogoToItsSettingsRow()
        {
            var enu = NewEnu(3, "dl920aa003");
            // App.id is set directly instead of through Set, because the control writes to the
            // settings of App.id.
            App.id = enu.ID;
            string logo = Path.Combine(Path.GetTempPath(), "dl92logo.png");
            // Four bytes are enough, since only the stored path is asserted.
            File.WriteAllBytes(logo, new byte[] { 0x89, 0x50, 0x4E, 0x47 });

            var control = new ObjectSettings();
            var form = new Form();
            form.Controls.Add(control);
            form.Show();
            // Answers the file dialog as a user would: types the path and presses Open.
            void Pick()
            {
                // A Windows Forms timer ticks on the UI thread. The modal dialog's message loop
                // keeps dispatching it while PerformClick below is still blocked.
                var timer = new Timer { Interval = 300 };
                timer.Tick += (s, e) =>
                {
                    // Application.OpenForms lists only managed forms, so this finds the dialog
                    // only where the file dialog is itself one.
                    var dialog = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Text == "Open");
                    if (dialog == null) return;
                    // The timer is stopped before answering so that a later tick cannot act on the
                    // dialog a second time.
                    timer.Stop();
                    // The editable combo box is the file-name box.
                    dialog.Controls.OfType<ComboBox>().First(c => c.DropDownStyle == ComboBoxStyle.DropDown).Text = logo;
                    dialog.Controls.OfType<Button>().First(b => b.Text == "Open").PerformClick();
                };
                timer.Start();
                ((Button)control.Controls.Find("btnSelectFolder", true).Single()).PerformClick();
            }
            // With no LogoO row yet the path stays in its box for the settings' save.
            Pick();
            Assert.Equal(logo, control.Controls.Find("txtLogoObjekta", true).Single().Text);
            // AddRows creates the LogoO row, so the second pick is expected to write the path into
            // it.
            App.AddRows(enu.ID);
            Pick();
            form.Close();

            // A fresh context reads the stored value. The first context would hand back the entity
            // it already tracks, without its new value.
            using (var check = new FiscalContext())
                Assert.Equal(logo, check.fiscSettings.Single(a => a.ENU == enu.ID && a.TYPE == "Objekat" && a.KEY == "LogoO").VALUE);
        }
    }
}
