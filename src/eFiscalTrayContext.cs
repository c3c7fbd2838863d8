/*
 * Sets up the tray application context that holds the tray icon, its context menu items,
 * background workers, a file watcher and shared printer state. The constructor first probes the
 * database through a FiscalContext and writes any failure to DEBUG.txt instead of stopping. It
 * then calls LinkSummaries, registers OnApplicationExit for application exit, and finally runs
 * InitializeComponent.
 */
using System;
using System.Linq;
using System.Windows.Forms.VisualStyles;
using eFiscal.Shared.Models;
using System.IO;
using System.ComponentModel;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using eFiscalTray.Printing;
using System.Security.Policy;
using System.Security.Cryptography.X509Certificates;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using System.Net.Sockets;

namespace eFiscalTray
{
    partial class eFiscalTrayContext : ApplicationContext
    {
        private NotifyIcon TrayIcon;
        public ContextMenuStrip TrayIconContextMenu;
        public ToolStripMenuItem HeaderMenuItem;
        public ToolStripMenuItem CloseMenuItem;
        public ToolStripMenuItem SettingsMenuItem;
        public ToolStripMenuItem ViewMenuItem;
        public ToolStripMenuItem FiscalizationMenuItem;
        public ToolStripMenuItem StanjeKaseMenuItem;
        public ToolStripMenuItem ItemsReportMenuItem;
        public ToolStripMenuItem NefiskalizovaniRacuniMenuItem;
        public ToolStripMenuItem RegistracijaENUMenuItem;
        public ToolStripMenuItem OperatorsMenuItem;
        public ToolStripMenuItem UnsummarizedChecksMenuItem;
        public ToolStripMenuItem AllReceiptsMenuItem;
        public ToolStripMenuItem ManualInvoiceItem;
        public ToolStripMenuItem GenerateIKOFItem;
        public ToolStripMenuItem ManualRoomEntry;
        public ToolStripMenuItem RegistracijaObrokaMenuItem;
        private Control syncControl = new Control();

        private string paperWidth;
        /// <summary>
        /// The listener's port (App.listenerPort), set as the menu is built; until then it holds the loopback address.
        /// </summary>
        private string port = "127.0.0.1";
        private string path;

        private string seller;
        private string enuName;
        private string enuCode;

        private PrintFiscal printFiscal;

        /// <summary>
        /// Both workers are created with the instance, but the constructor does not start either of
        /// them.
        /// </summary>
        private BackgroundWorker listenerWorker = new BackgroundWorker();
        private BackgroundWorker fileListenerWorker = new BackgroundWorker();
        static FileSystemWatcher fsw;

        /// <summary>
        /// These static fields are shared by every instance rather than held per context.
        /// </summary>
        static ESCPOS_NET.Emitters.ICommandEmitter ep;
        public static eFiscalTrayContext appContext;
        public static BasePrinter printer;

        public eFiscalTrayContext()
        {
            // The outer try catches failures in creating or disposing the context, and logs only
            // the messages of the exception and its inner exception.
            try
            {
                using (var ctx = new FiscalContext(false, false))
                {
                    try
                    {
                        // Count() forces a real query, so a database problem shows up here rather
                        // than on first use later.
                        ctx.fiscSettings.Count();
                    }
                    catch (Exception e)
                    {
                        // AppendAllText creates DEBUG.txt in the current working directory if it
                        // is missing; both catches write there and then let startup go on.
                        File.AppendAllText("DEBUG.txt", "InitDebug:" + e.Message + "\n");
                        File.AppendAllText("DEBUG.txt", e.StackTrace + "\n");
                    }
                }
            }
            catch (Exception e) {
                File.AppendAllText("DEBUG.txt", "InitException:" + e.Message + "\n");
                if (e.InnerException != null)
                {
                    File.AppendAllText("DEBUG.txt", "InitInnerException: " + e.InnerException.Message + "\n");
                }
            }
            // Runs whether or not the database probe succeeded.
            LinkSummaries();
            Application.ApplicationExit += new EventHandler(this.OnApplicationExit);
            InitializeComponent();
        }
    }
}
