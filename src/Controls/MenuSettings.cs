/*
 * Hosts public radio buttons and check boxes; the constructor only builds them.
 */
using System.Windows.Forms;

namespace eFiscalTray.Controls
{
    public partial class MenuSettings : UserControl
    {


        public MenuSettings()
        {
            InitializeComponent();
        }

        
    }
}
