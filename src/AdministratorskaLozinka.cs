using System;
using System.Windows.Forms;

namespace eFiscalTray
{
    /// <summary>
    /// Asks for a password before a protected action. The caller sets <see cref="password"/>,
    /// shows the dialog and then reads <see cref="success"/>, which is true only when the typed
    /// text equals the password and the user confirmed it.
    /// </summary>
    public partial class AdministratorskaLozinka : Form
    {
        public string password;
        public bool success;

        public AdministratorskaLozinka()
        {
            InitializeComponent();
        }

        private void btnPotvrdi_Click(object sender, EventArgs e)
        {
            success = password != null && txtLozinka.Text == password;
            DialogResult = success ? DialogResult.OK : DialogResult.Cancel;
            Close();
        }

        private void btnOdustani_Click(object sender, EventArgs e)
        {
            success = false;
            DialogResult = DialogResult.Cancel;
            Close();
        }
    }
}
