/*
 * User control for the listener port with a read-only status box; it holds a database context,
 * which its Dispose releases, and the ENU id from the executable's config.
 */
using eFiscal.Shared.Models;
using System;
using System.Windows.Forms;

namespace eFiscalTray.Controls
{
    public partial class ListenerSettings : UserControl
    {

        private FiscalContext db;
        private int enu_id;

        public ListenerSettings()
        {
            InitializeComponent();
            db = new FiscalContext(false, false);
            var enuSetting = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None).AppSettings.Settings["ENU"];
            // A missing ENU key or a non-integer value makes the constructor throw.
            this.enu_id = int.Parse(enuSetting.Value);
        }

        private void txtAddress_Leave(object sender, EventArgs e)
        {
        }

        private void txtPort_Leave(object sender, EventArgs e)
        {
        }

    }
}
