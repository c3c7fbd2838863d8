/*
 * Edits the settings of one ENU and of its premises, stored as ENU/TYPE/KEY rows in fiscSettings.
 * The constructor fills the controls from the rows of the ENU in the exe's appSettings and lists
 * every fiscENU row in the combo box. Saving checks the input, takes the id from the chosen entry
 * and upserts each row through the context. It then commits them with one SaveChanges before the
 * id goes into appSettings and App.Set runs. The form therefore reads under the old ENU id and
 * writes under the chosen one.
 */
using eFiscal.Shared.Models;
using eFiscalTray.Controls;
using System;
using System.Configuration;
using System.Linq;
using System.Windows.Forms;

namespace eFiscalTray
{
    public partial class Podesavanja : Form
    {
        private FiscalContext db;
        private ListenerSettings listenerSettings;
        /// <summary>
        /// -1 when no ENU is configured. Value always reads under this id, even after another ENU
        /// is picked in the combo box.
        /// </summary>
        private int enuId;

        public Podesavanja()
        {
            InitializeComponent();
            db = new FiscalContext(false, false);
            enuId = App.getENUId();

            // The listener control reads the ENU id of the exe's appSettings in its constructor, so
            // it is shown only once an ENU is configured.
            if (enuId != -1)
            {
                listenerSettings = new ListenerSettings();
                listenerSettings.Location = new System.Drawing.Point(12, 425);
                listenerSettings.Name = "listenerSettings";
                this.Controls.Add(listenerSettings);
                listenerSettings.txtPort.Text = Value("ENU", "ListenerPort");
            }

            foreach (var enu in db.fiscENU.OrderBy(a => a.ID))
            {
                // btnSacuvaj_Click parses the id back from the text before the first space, so
                // entries must keep starting with "ID ".
                cbxENU.Items.Add(enu.ID + " - " + enu.DESCR + " (" + enu.CODE + ")");
                if (enu.ID == enuId)
                    cbxENU.SelectedIndex = cbxENU.Items.Count - 1;
            }

            // A missing row or a text that matches no button leaves every radio button unchecked.
            string menu = Value("ENU", "Menu");
            foreach (var rbt in MenuButtons())
                rbt.Checked = string.Equals(rbt.Text, menu, StringComparison.OrdinalIgnoreCase);
            // Save stores bool.ToString(), so only an exact "True" checks the box; a missing row
            // leaves it unchecked.
            menuSettings.cbxMaloprodaja.Checked = Value("ENU", "Maloprodaja") == "True";
            menuSettings.cbxVeleprodaja.Checked = Value("ENU", "Veleprodaja") == "True";

            objectSettings.txtObjekat.Text = Value("Objekat", "NameO");
            objectSettings.txtGradObjekta.Text = Value("Objekat", "TownO");
            objectSettings.txtAdresaObjekta.Text = Value("Objekat", "AddressO");
            objectSettings.txtLogoObjekta.Text = Value("Objekat", "LogoO");
        }

        private RadioButton[] MenuButtons()
        {
            return new[] { menuSettings.rbtMicros, menuSettings.rbtOpera, menuSettings.rbtFidelio, menuSettings.rbteBar,
                menuSettings.rbtSpasoft, menuSettings.rbtQUASANIX, menuSettings.rbtRudo };
        }

        private string Value(string type, string key)
        {
            // A missing row gives null; with duplicates, the first match wins.
            return db.fiscSettings.FirstOrDefault(a => a.ENU == enuId && a.TYPE == type && a.KEY == key)?.VALUE;
        }

        private void Save(int enu, string type, string key, string value)
        {
            // This only stages an insert or an update in the context; nothing reaches the database
            // until SaveChanges in btnSacuvaj_Click.
            var row = db.fiscSettings.FirstOrDefault(a => a.ENU == enu && a.TYPE == type && a.KEY == key);
            if (row == null)
                db.fiscSettings.Add(new Setting { ENU = enu, TYPE = type, KEY = key, VALUE = value });
            else
                row.VALUE = value;
        }

        /// <summary>Writes the ENU id into the exe's appSettings, where start-up and App.Set read it.</summary>
        public static void SaveENU(int id)
        {
            var configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            // Removing first means Add creates a fresh single-value entry instead of extending an
            // existing one.
            configuration.AppSettings.Settings.Remove("ENU");
            configuration.AppSettings.Settings.Add("ENU", id.ToString());
            configuration.Save(ConfigurationSaveMode.Modified);
            // Without the refresh, later ConfigurationManager.AppSettings reads would return the
            // cached old id.
            ConfigurationManager.RefreshSection(configuration.AppSettings.SectionInformation.Name);
        }

        private void btnSacuvaj_Click(object sender, EventArgs e)
        {
            if (cbxENU.SelectedItem == null)
            {
                MessageBox.Show(this, "Izaberite ENU.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            int port;
            // An empty port is accepted and saved as empty text; only non-numeric text is
            // rejected.
            if (listenerSettings != null && listenerSettings.txtPort.Text.Trim() != "" && !int.TryParse(listenerSettings.txtPort.Text.Trim(), out port))
            {
                MessageBox.Show(this, "Port mora biti broj.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            string selected = cbxENU.SelectedItem.ToString();
            // For example, "3 - Bar (AB1)" gives Substring(0, 1) = "3", so id is 3.
            int id = int.Parse(selected.Substring(0, selected.IndexOf(' ')));
            App.AddRows(id);

            // The checked radio button is the "Menu" setting (with Fidelio an Opera/Fidelio bill's receipt is printed,
            // ReceiptFiscalization); the app type is a row of its own that no form writes.
            var checkedMenu = MenuButtons().FirstOrDefault(a => a.Checked);
            // With no button checked, the stored Menu row keeps its old value.
            if (checkedMenu != null)
                Save(id, "ENU", "Menu", checkedMenu.Text);
            Save(id, "ENU", "Maloprodaja", menuSettings.cbxMaloprodaja.Checked.ToString());
            Save(id, "ENU", "Veleprodaja", menuSettings.cbxVeleprodaja.Checked.ToString());

            Save(id, "Objekat", "NameO", objectSettings.txtObjekat.Text.Trim());
            Save(id, "Objekat", "TownO", objectSettings.txtGradObjekta.Text.Trim());
            Save(id, "Objekat", "AddressO", objectSettings.txtAdresaObjekta.Text.Trim());
            Save(id, "Objekat", "LogoO", objectSettings.txtLogoObjekta.Text.Trim());
            // The list shows PLACEHOLDER2 of the hotel codes; the code itself is PLACEHOLDER1.
            if (objectSettings.cbxHotelCode.Text != "")
            {
                string shown = objectSettings.cbxHotelCode.Text;
                var hotel = db.fiscMisc.FirstOrDefault(a => a.TYPE == "HOTELCODE" && a.PLACEHOLDER2 == shown);
                // An empty box or text with no matching HOTELCODE row leaves the HotelCode row
                // unchanged.
                if (hotel != null)
                    Save(id, "Objekat", "HotelCode", hotel.PLACEHOLDER1);
            }
            if (listenerSettings != null)
                Save(id, "ENU", "ListenerPort", listenerSettings.txtPort.Text.Trim());
            // If this throws, SaveENU and App.Set are skipped, so appSettings keeps the previous
            // ENU.
            db.SaveChanges();

            SaveENU(id);
            App.Set();
            Close();
        }

        private void btnOdustani_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
