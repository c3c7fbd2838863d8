using System;
using System.Windows.Forms;

namespace eFiscalTray
{
    static class Program
    {
        /// <summary>The tray program: the context builds the tray icon and its menu and runs the start-up jobs.</summary>
        [STAThread]
        static void Main()
        {
            Application.EnableVisualStyles();
            Application.Run(new eFiscalTrayContext());
        }
    }
}
