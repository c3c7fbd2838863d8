/*
 * Builds the tray menu from this station's ENU and app type, then runs file- and database-driven
 * startup tasks.
 */
using System;
using System.Linq;
using System.Security.AccessControl;
using System.Security.Principal;
using System.Threading;
using System.Windows.Forms;
using Shared = eFiscal.Shared;

namespace eFiscalTray
{
	internal partial class eFiscalTrayContext : ApplicationContext
    {

        /// <summary>
        /// App settings load before the menu is built, because the menu depends on app type and
        /// admin flag.
        /// </summary>
        private void InitializeComponent()
        {
            appContext = this;
            var bb = new System.ServiceModel.BasicHttpBinding();
            System.Configuration.Configuration configuration = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            Int32 enu_id = 0;
            var appSettingENU = configuration.AppSettings.Settings["ENU"];
            var appSettingMealCode = configuration.AppSettings.Settings["Meals"];
            this.TrayIcon = new System.Windows.Forms.NotifyIcon();
            this.TrayIcon.Text = "E-fiskalizacija";
            this.TrayIcon.Icon = Properties.Resources.eFiscalTrayIcon;
            this.TrayIcon.DoubleClick += new System.EventHandler(this.TrayIcon_DoubleClick);
            this.TrayIcon.Click += TrayIcon_Click;
            this.TrayIconContextMenu = new System.Windows.Forms.ContextMenuStrip();
            this.HeaderMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.CloseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.SettingsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.FiscalizationMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.StanjeKaseMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.NefiskalizovaniRacuniMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.ItemsReportMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.RegistracijaENUMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.OperatorsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.AllReceiptsMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            ManualInvoiceItem = new System.Windows.Forms.ToolStripMenuItem();
            GenerateIKOFItem = new System.Windows.Forms.ToolStripMenuItem();
            ManualRoomEntry = new System.Windows.Forms.ToolStripMenuItem();
            RegistracijaObrokaMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            UnsummarizedChecksMenuItem = new System.Windows.Forms.ToolStripMenuItem();
            this.TrayIconContextMenu.SuspendLayout();
            System.Drawing.Font MainFont = new System.Drawing.Font("Serif", 19, System.Drawing.FontStyle.Bold);
            System.Drawing.Font HeaderFont = new System.Drawing.Font("Serif", 15, System.Drawing.FontStyle.Bold);
            // 
            // TrayIconContextMenu
            // 
            this.TrayIconContextMenu.Name = "TrayIconContextMenu";
            this.TrayIconContextMenu.Size = new System.Drawing.Size(153, 70);
            // 
            // HeaderMenuItem
            // 
            this.HeaderMenuItem.Name = "HeaderMenuItem";
            this.HeaderMenuItem.Size = new System.Drawing.Size(152, 22);
            this.HeaderMenuItem.Text = "Enu:";
            this.HeaderMenuItem.Enabled = false;
            this.HeaderMenuItem.Click += new System.EventHandler(this.MenItemZatvoriAplikaciju);
            this.HeaderMenuItem.Font = HeaderFont;
            // 
            // CloseMenuItem
            // 
            this.CloseMenuItem.Name = "CloseMenuItem";
            this.CloseMenuItem.Size = new System.Drawing.Size(152, 22);
            this.CloseMenuItem.Text = "Ugasi program";
            this.CloseMenuItem.Click += new System.EventHandler(this.MenItemZatvoriAplikaciju);
            this.CloseMenuItem.Font = MainFont;
            // 
            // SettingsMenuItem
            // 
            this.SettingsMenuItem.Name = "SettingsMenuItem";
            this.SettingsMenuItem.Size = new System.Drawing.Size(152, 22);
            this.SettingsMenuItem.Text = "Podešavanja";
            this.SettingsMenuItem.Click += new System.EventHandler(this.MenuItemPodesavanja);
            this.SettingsMenuItem.Font = MainFont;
            // 
            // FiscalizationMenuItem
            // 
            this.FiscalizationMenuItem.Name = "FiscalizationMenuItem";
            this.FiscalizationMenuItem.Size = new System.Drawing.Size(152, 22);
            this.FiscalizationMenuItem.Text = "Fiskalizuj račun";
            this.FiscalizationMenuItem.Click += new System.EventHandler(this.MenuItemFiskalizuj);
            this.FiscalizationMenuItem.Font = MainFont;
            // 
            // StanjeKaseMenuItem
            // 
            this.StanjeKaseMenuItem.Name = "StanjeKaseMenuItem";
            this.StanjeKaseMenuItem.Size = new System.Drawing.Size(152, 22);
            this.StanjeKaseMenuItem.Text = "Stanje kase";
            this.StanjeKaseMenuItem.Click += new System.EventHandler(this.MenuItemStanjeKase);
            this.StanjeKaseMenuItem.Font = MainFont;
            // 
            // NefiskalizovaniRacuniMenuItem
            // 
            this.NefiskalizovaniRacuniMenuItem.Name = "NefiskalizovaniRacuniMenuItem";
            this.NefiskalizovaniRacuniMenuItem.Size = new System.Drawing.Size(152, 22);
            this.NefiskalizovaniRacuniMenuItem.Text = "Nefiskalizovani računi";
            this.NefiskalizovaniRacuniMenuItem.Click += new System.EventHandler(this.MenuItemNefiskalizovaniRacuni);
            this.NefiskalizovaniRacuniMenuItem.Font = MainFont;
            // 
            // ItemsReportMenuItem
            // 
            this.ItemsReportMenuItem.Name = "ItemsReportMenuItem";
            this.ItemsReportMenuItem.Size = new System.Drawing.Size(152, 22);
            this.ItemsReportMenuItem.Text = "Izvještaji";
            this.ItemsReportMenuItem.Click += new System.EventHandler(this.MenuItemIzvjestaji);
            this.ItemsReportMenuItem.Font = MainFont;
            // 
            // RegistracijaENUMenuItem
            // 
            this.RegistracijaENUMenuItem.Name = "RegistracijaENUMenuItem";
            this.RegistracijaENUMenuItem.Size = new System.Drawing.Size(152, 22);
            this.RegistracijaENUMenuItem.Text = "Registracija ENU";
            this.RegistracijaENUMenuItem.Click += new System.EventHandler(this.MenuItemRegistrujENU);
            this.RegistracijaENUMenuItem.Font = MainFont;
            // 
            // OperatorsMenuItem
            // 
            this.OperatorsMenuItem.Name = "OperatorsMenuItem";
            this.OperatorsMenuItem.Size = new System.Drawing.Size(152, 22);
            this.OperatorsMenuItem.Text = "Operatori";
            this.OperatorsMenuItem.Click += new System.EventHandler(this.MenuItemOperatori);
            this.OperatorsMenuItem.Font = MainFont;
            // 
            // AllReceiptsMenuItem
            // 
            this.AllReceiptsMenuItem.Name = "AllReceiptsMenuItem";
            this.AllReceiptsMenuItem.Size = new System.Drawing.Size(152, 22);
            this.AllReceiptsMenuItem.Text = "Fiskalizovani računi";
            this.AllReceiptsMenuItem.Click += new System.EventHandler(this.MenuItemFiskalizovani);
            this.AllReceiptsMenuItem.Font = MainFont;
            // 
            // ManualInvoiceItem
            //  
            ManualInvoiceItem.Name = "ManualInvoiceMenuItem";
            ManualInvoiceItem.Size = new System.Drawing.Size(152, 22);
            ManualInvoiceItem.Text = "Ručni unos!";
            ManualInvoiceItem.Click += new System.EventHandler(this.ManualInvoiceItem_Click);
            ManualInvoiceItem.Font = MainFont;
            GenerateIKOFItem.Name = "GenerateIKOF";
            GenerateIKOFItem.Size = new System.Drawing.Size(152, 22);
            GenerateIKOFItem.Text = "Generiši IKOF";
            GenerateIKOFItem.Click += new System.EventHandler(this.MenuItemGenerisiIKOF);
            GenerateIKOFItem.Font = MainFont;
            ManualRoomEntry.Name = "Unos sobe";
            ManualRoomEntry.Size = new System.Drawing.Size(152, 22);
            ManualRoomEntry.Text = "Unos sobe";
            ManualRoomEntry.Click += new System.EventHandler(this.ManualRoomEntry_Click);
            ManualRoomEntry.Font = MainFont;
            RegistracijaObrokaMenuItem.Name = "RegistracijaObroka";
            RegistracijaObrokaMenuItem.Size = new System.Drawing.Size(152, 22);
            RegistracijaObrokaMenuItem.Text = "Registracija Obroka";
            RegistracijaObrokaMenuItem.Click += new System.EventHandler(this.RegisterMealsClick);
            RegistracijaObrokaMenuItem.Font = MainFont;
            UnsummarizedChecksMenuItem.Text = "Nesumarizovani računi";
            UnsummarizedChecksMenuItem.Click += new System.EventHandler(this.MenuItemNefiskalizovani);
            UnsummarizedChecksMenuItem.Font = MainFont;

            // TrayIconContextMenu
            // 
            this.TrayIconContextMenu.ResumeLayout(false);
            // 
            // TrayIcon
            // 
            this.TrayIcon.ContextMenuStrip = this.TrayIconContextMenu;
            this.TrayIcon.Visible = true;


            string localPC;
            if (appSettingENU == null && appSettingMealCode == null)
            {
                localPC = Environment.MachineName;
                using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
                {
                    var enu = ctx.fiscENU.Where(a => a.HOST == localPC);
                    if (enu != null && enu.Count() == 1)
                    {
                        Shared.Models.ENU data = enu.FirstOrDefault(a => a.HOST == localPC);
                        string code = data.CODE == null ? "" : data.CODE;
                        string descr = data.DESCR == null ? "" : data.DESCR;
                        if (MessageBox.Show($"Enu je automatski dodijeljen. Da li su ovi podaci ispravni?{Environment.NewLine}{Environment.NewLine}Id: {data.ID}{Environment.NewLine}Kod: {code}{Environment.NewLine}Ime: {descr}", "Automatska dodjela ENU.", MessageBoxButtons.YesNo) == DialogResult.Yes)
                        {
                            using (AdministratorskaLozinka pass = new AdministratorskaLozinka())
                            {
                                pass.password = "<ADMIN_PASSWORD>";
                                pass.ShowDialog();
                                if (pass.success)
                                {
                                    configuration.AppSettings.Settings.Add("ENU", data.ID.ToString());
                                    configuration.Save(System.Configuration.ConfigurationSaveMode.Modified);
                                    System.Configuration.ConfigurationManager.RefreshSection(configuration.AppSettings.SectionInformation.Name);
                                    enu_id = ctx.fiscENU.FirstOrDefault(a => a.HOST == localPC).ID;
                                }
                            }
                        }
                    }
                    else if (enu != null && enu.Count() > 1)
                    {
                        MessageBox.Show($"Na ovom računaru je registrovano više od jednog ENU.");
                        Shared.Models.App.Log($"Na ovom računaru je registrovano više od jednog ENU.", "", true);
                    }
                }
            }
            if (appSettingMealCode != null)
            {
                using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
                {
                    if (!ctx.fiscSettings.Any(a => a.KEY == "HotelCode" && a.TYPE == "Objekat" && a.ENU == 0))
                    {
                        int max = ctx.fiscSettings.Select(a => a.ID).DefaultIfEmpty(0).Max();
                        try
                        {
                            Shared.Models.App.AddSettings("HotelCode", appSettingMealCode.Value, "Objekat", 0);
                        }
                        catch (Exception e)
                        {
                            System.IO.File.AppendAllText("DEBUG.txt", "Settings ex: " + e.Message + "\n");
                            if (e.InnerException != null)
                            {
                                System.IO.File.AppendAllText("DEBUG.txt", e.InnerException?.ToString() + "\n");
                            }
                        }
                    }
                    // The hotel code is taken on the start that adds its row too, so meals register from the first start.
                    {
                        if (appSettingMealCode.Value.Contains("*"))
                        {
                            if (appSettingMealCode.Value.EndsWith("*3"))
                            {
                                Shared.Models.App.mealPlan = "3";
                            }
                            else
                            {
                                Shared.Models.App.mealPlan = "4";
                            }
                            ctx.fiscSettings.Where(a => a.KEY == "HotelCode" && a.TYPE == "Objekat" &&  a.ENU == enu_id).FirstOrDefault().VALUE = appSettingMealCode.Value;
                            Shared.Models.App.hotelCode = appSettingMealCode.Value.Substring(0, appSettingMealCode.Value.IndexOf('*'));
                        }
                        else
                        {
                            ctx.fiscSettings.Where(a => a.KEY == "HotelCode" && a.TYPE == "Objekat" && a.ENU == enu_id).FirstOrDefault().VALUE = appSettingMealCode.Value;
                            Shared.Models.App.hotelCode = appSettingMealCode.Value;
                        }
                        ctx.SaveChanges();
                    }
                }
                this.TrayIconContextMenu.Items.AddRange(
                    new System.Windows.Forms.ToolStripItem[] {
                    this.ItemsReportMenuItem, RegistracijaObrokaMenuItem,
                    this.CloseMenuItem});
            }
            else if (appSettingENU == null && enu_id == 0)
            {
                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                this.ItemsReportMenuItem,
                this.OperatorsMenuItem,
                this.RegistracijaENUMenuItem,
                this.StanjeKaseMenuItem,
                this.SettingsMenuItem,
                this.CloseMenuItem});

                using (Podesavanja form = new Podesavanja())
                    form.ShowDialog();
            }
            else
            {
                if (enu_id == 0)
                {
                    enu_id = Int32.Parse(appSettingENU.Value);
                }
                try
                {
                    using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
                    {
                    }
                }
                catch(Exception e)
                {
                    MessageBox.Show(e.Message);
                    if (e.InnerException != null)
                    {
                        MessageBox.Show(e.InnerException.Message);
                    }
                    MessageBox.Show("Nije moguće uspostaviti vezu sa bazom.");
                    TrayIcon.Visible = false;
                    System.Environment.Exit(1);
                    return;
                }
                Shared.Models.App.AddRows(enu_id);
                Shared.Models.App.Set();
                Shared.Models.Simphony.SimphonyDatabase.Set();
                Shared.Models.App.Log("Settings ok");
                string env = configuration.AppSettings.Settings["env"].Value;
                try
                {
                    if (env.Contains("test") && Shared.Models.App.code != "xj574rb405")
                    {
                        System.Windows.Forms.MessageBox.Show("Testno okruzenje!");
                    }
                }
                catch (Exception) { }
                if (Shared.Models.App.code == "ws527hm306" && Shared.Models.App.PIB == "03266567")
                {
                    this.NefiskalizovaniRacuniMenuItem.Text = "Drugačije";
                }
                localPC = Environment.MachineName;
                if (localPC != "devstation.example" && appSettingMealCode == null && Shared.Models.App.host != null && localPC != Shared.Models.App.host && !Shared.Models.App.admin && localPC != "EKONOMIJA" && Shared.Models.App.host != "EKONOMIJA")
                {
                    System.Windows.Forms.MessageBox.Show("Ovaj ENU je registrovan na drugoj stanici.");
                    using (AdministratorskaLozinka pass = new AdministratorskaLozinka())
                    {
                        pass.password = "<ADMIN_PASSWORD>";
                        pass.ShowDialog();
                        if (!pass.success)
                        {
                            TrayIcon.Visible = false;
                            System.Environment.Exit(1);
                            return;
                        }
                    }
                    Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext();
                    ctx.fiscENU.Where(a => a.ID == enu_id).FirstOrDefault().HOST = localPC;
                    ctx.SaveChanges();
                }
                if (localPC == "devstation.example" && Shared.Models.App.code != "xj574rb405" && !env.Contains("test"))
                {
                    MessageBox.Show("Live okruzenje!", localPC, MessageBoxButtons.AbortRetryIgnore, MessageBoxIcon.Error);
                }
                // ADMIN
                if (Shared.Models.App.admin)
                {
                    this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                    this.ItemsReportMenuItem,
                    this.OperatorsMenuItem,
                    this.CloseMenuItem});
                }
                else
                {
                    if (Shared.Models.App.enuRegistered())
                    {
                        PrinterSettings.Set();
                        SharedPrinterSettings.Set();
                    }
                    Shared.Models.App.Log("Printer settings ok");
                    seller = Shared.Models.App.company;
                    if (Shared.Models.App.license == null && Shared.Models.App.appType == Shared.Models.App.AppType.sxtourist && Shared.Models.App.PIB != "02335433")
                    {
                        MessageBox.Show("Problem sa generisanjem licence.");
                        return;
                    }

                    enuName = Shared.Models.App.name;
                    enuCode = Shared.Models.App.code;
                    Shared.Models.App.AppType type = Shared.Models.App.appType;
                    using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
                    {
                        this.HeaderMenuItem.Text = "ENU: " + enuName + " (" + enuCode + ")";
                        switch (type)
                        {
                            case Shared.Models.App.AppType.unknown:
                                if (appSettingMealCode != null)
                                {
                                    this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                    RegistracijaObrokaMenuItem,
                                    this.CloseMenuItem});
                                    break;
                                }
                                else if (Shared.Models.App.order == "Old")
                                {
                                    if (ctx.fiscRequests.Any(a => a.ENUCODE == Shared.Models.App.code && a.IKOF != null && a.ORDERS == true && a.SUMMARY_REF == null && a.TABLE_NUMBER != null && a.TABLE_NUMBER != "ROOM" && a.TABLE_NUMBER != "PM"))
                                    {
                                        if (Shared.Models.App.code != null)
                                        {
                                            if (Shared.Models.App.code == "xi210dl055" || Shared.Models.App.code == "xj574rb405" || Shared.Models.App.code == "dg935ex791" || Shared.Models.App.code == "xr024mk450" || Shared.Models.App.code == "eq228un920")
                                            {
                                                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                                this.HeaderMenuItem,
                                                this.ItemsReportMenuItem,
                                                GenerateIKOFItem,
                                                this.OperatorsMenuItem,
                                                this.RegistracijaENUMenuItem,
                                                this.NefiskalizovaniRacuniMenuItem, UnsummarizedChecksMenuItem, this.StanjeKaseMenuItem, this.AllReceiptsMenuItem, RegistracijaObrokaMenuItem,
                                                this.SettingsMenuItem,
                                                this.CloseMenuItem});
                                                break;
                                            }
                                        }
                                        this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                        this.HeaderMenuItem,
                                        this.ItemsReportMenuItem,
                                        GenerateIKOFItem,
                                        this.OperatorsMenuItem,
                                        this.RegistracijaENUMenuItem,
                                        this.NefiskalizovaniRacuniMenuItem, UnsummarizedChecksMenuItem, this.StanjeKaseMenuItem, this.AllReceiptsMenuItem,
                                        this.SettingsMenuItem,
                                        this.CloseMenuItem});
                                        break;
                                    }
                                }
                                if (Shared.Models.App.order == "Old")
                                {
                                    if (ctx.fiscRequests.Any(a => a.ENUCODE == Shared.Models.App.code && a.IKOF != null && a.ORDERS == true && a.SUMMARY_REF == null && a.TABLE_NUMBER != null && a.TABLE_NUMBER != "ROOM" && a.TABLE_NUMBER != "PM"))
                                    {
                                        if (Shared.Models.App.code != null)
                                        {
                                            if (Shared.Models.App.code == "xi210dl055" || Shared.Models.App.code == "xj574rb405" || Shared.Models.App.code == "dg935ex791" || Shared.Models.App.code == "xr024mk450" || Shared.Models.App.code == "eq228un920")
                                            {
                                                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                                this.HeaderMenuItem,
                                                this.ItemsReportMenuItem,
                                                GenerateIKOFItem,
                                                this.OperatorsMenuItem,
                                                this.RegistracijaENUMenuItem,
                                                this.NefiskalizovaniRacuniMenuItem, this.StanjeKaseMenuItem, this.AllReceiptsMenuItem, RegistracijaObrokaMenuItem,
                                                this.SettingsMenuItem,
                                                this.CloseMenuItem});
                                                break;
                                            }
                                        }
                                        this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                        this.HeaderMenuItem,
                                        this.ItemsReportMenuItem,
                                        GenerateIKOFItem,
                                        this.OperatorsMenuItem,
                                        this.RegistracijaENUMenuItem,
                                        this.NefiskalizovaniRacuniMenuItem, this.StanjeKaseMenuItem, this.AllReceiptsMenuItem,
                                        this.SettingsMenuItem,
                                        this.CloseMenuItem});
                                        break;
                                    }
                                }
                                if (Shared.Models.App.code != null)
                                {
                                    if (Shared.Models.App.code == "xi210dl055" || Shared.Models.App.code == "xj574rb405" || Shared.Models.App.code == "dg935ex791" || Shared.Models.App.code == "xr024mk450" || Shared.Models.App.code == "eq228un920")
                                    {
                                        this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                        this.HeaderMenuItem,
                                        this.ItemsReportMenuItem,
                                        GenerateIKOFItem,
                                        this.OperatorsMenuItem,
                                        this.RegistracijaENUMenuItem,
                                        this.NefiskalizovaniRacuniMenuItem, this.StanjeKaseMenuItem, this.AllReceiptsMenuItem, RegistracijaObrokaMenuItem,
                                        this.SettingsMenuItem,
                                        this.CloseMenuItem});
                                        break;
                                    }
                                }
                                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                this.HeaderMenuItem,
                                this.ItemsReportMenuItem,
                                GenerateIKOFItem, ManualInvoiceItem,
                                this.OperatorsMenuItem,
                                this.RegistracijaENUMenuItem,
                                this.NefiskalizovaniRacuniMenuItem, this.StanjeKaseMenuItem, this.AllReceiptsMenuItem,
                                this.SettingsMenuItem,
                                this.CloseMenuItem});
                                break;
                            case Shared.Models.App.AppType.sxtourist:
                                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                this.HeaderMenuItem,
                                this.ItemsReportMenuItem,
                                GenerateIKOFItem,
                                this.OperatorsMenuItem,
                                this.RegistracijaENUMenuItem,
                                this.NefiskalizovaniRacuniMenuItem, this.StanjeKaseMenuItem, this.AllReceiptsMenuItem,
                                this.SettingsMenuItem,
                                this.CloseMenuItem});
                                break;
                            case Shared.Models.App.AppType.winequipment:
                            case Shared.Models.App.AppType.PoePDV:
                                if (Shared.Models.App.PIB == "02005328")
                                {
                                    if (Shared.Models.App.code == null || Shared.Models.App.code == "")
                                    {
                                        this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                        ManualRoomEntry,
                                        this.OperatorsMenuItem,
                                        this.RegistracijaENUMenuItem,
                                        this.SettingsMenuItem,
                                        this.CloseMenuItem});
                                        break;
                                    }
                                }
                                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                this.HeaderMenuItem,
                                this.ItemsReportMenuItem,
                                this.OperatorsMenuItem,
                                this.RegistracijaENUMenuItem,
                                this.NefiskalizovaniRacuniMenuItem, this.StanjeKaseMenuItem, this.AllReceiptsMenuItem, this.FiscalizationMenuItem,
                                this.SettingsMenuItem,
                                this.CloseMenuItem});
                                break;
                            case Shared.Models.App.AppType.bookingmest:
                            case Shared.Models.App.AppType.recepcija:
                            case Shared.Models.App.AppType.tis:
                                this.TrayIconContextMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
                                this.HeaderMenuItem,
                                this.ItemsReportMenuItem,
                                GenerateIKOFItem,
                                this.OperatorsMenuItem,
                                this.RegistracijaENUMenuItem,
                                this.NefiskalizovaniRacuniMenuItem, this.StanjeKaseMenuItem, this.AllReceiptsMenuItem,
                                this.SettingsMenuItem,
                                this.CloseMenuItem});
                                break;
                        }
                    }
                }

                port = Shared.Models.App.listenerPort;
                if (port != null && port != "")
                {
                    if (Shared.Models.App.appType == Shared.Models.App.AppType.unknown
                    || Shared.Models.App.appType == Shared.Models.App.AppType.sxtourist)
                    {
                        if (!Shared.Models.App.admin)
                        {
                            var identity = WindowsIdentity.GetCurrent();
                            var principal = new WindowsPrincipal(identity);
                            bool isElevated = principal.IsInRole(WindowsBuiltInRole.Administrator);
                            if (isElevated)
                            {
                                listenerWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(Listener);
                                listenerWorker.RunWorkerAsync();
                            }
                            else
                            {
                                System.Windows.Forms.MessageBox.Show("Nije moguce pokrenuti listener.\nMolimo pokrenite program pod pravima administratora.", "Listener", MessageBoxButtons.OK, MessageBoxIcon.Error);
                            }
                        }
                    }
                }
                path = Shared.Models.App.fileFolder;
                if (path != null && path != "")
                {
                    if (Shared.Models.App.appType == Shared.Models.App.AppType.bookingmest || Shared.Models.App.appType == Shared.Models.App.AppType.tis || Shared.Models.App.appType == Shared.Models.App.AppType.recepcija)
                    {
                        if (!Shared.Models.App.admin)
                        {
                            syncControl.CreateControl();
                            fileListenerWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(FileListener);
                            fileListenerWorker.RunWorkerAsync();
                        }
                    }
                }
            }

            try
            {
                using (Shared.Models.BackupContext ctx = new Shared.Models.BackupContext())
                {
                    ctx.fiscENU.Count();
                    using (AdministratorskaLozinka pass = new AdministratorskaLozinka())
                    {
                        pass.password = "<BACKUP_PASSWORD>";
                        pass.ShowDialog();
                        if (pass.success)
                        {
                            Shared.Models.FiscalContext f = new Shared.Models.FiscalContext();
                            ctx.Backup(f);
                        }
                    }
                }
            }
            catch (Exception) { }
            if (Shared.Models.App.wrongAmounts)
            {
                DateTime day = DateTime.Now.AddDays(-8);
                {
                    try
                    {
                        if (Shared.Models.Simphony.SimphonyDatabase.Datastore != null)
                        {
                            Shared.Models.SimphonyServerContext ctx = new Shared.Models.SimphonyServerContext();
                            Shared.Models.Simphony.Datastore datastore = Shared.Models.Simphony.SimphonyDatabase.Datastore;
                            using (Shared.Models.FiscalContext f = new Shared.Models.FiscalContext())
                            {
                                while (true)
                                {
                                    var checks = ctx.ChecksTrans.Where(a => a.CHECKCLOSE != null && a.PAYMENT != null && a.CHECKCLOSE.Day == day.Day && a.CHECKCLOSE.Month == day.Month && a.CHECKCLOSE.Year == day.Year).ToList();
                                    foreach (Shared.Models.Simphony.ChecksTrans check in checks)
                                    {
                                        if (f.fiscRequests.Any(a => a.ORG == check.GUID))
                                        {
                                            decimal? amt = f.fiscRequests.Where(a => a.ORG == check.GUID && a.IKOF != null && a.SUBSEQUENT == false && a.INVTYPE != "SUMMARY").Sum(a=>a.AMOUNT);
                                            if (amt != check.PAYMENT)
                                            {
                                                Shared.Models.App.Log($"{check.GUID} - {check.CHECKNUMBER} - {check.PAYMENT}", $"{check.REVCTRID}-{day.ToString("yyyy-dd-MM")}-UNEQUAL_AMOUNT", true);
                                            }
                                        }
                                        else
                                        {
                                            Shared.Models.App.Log($"{check.GUID} - {check.CHECKNUMBER} - {check.PAYMENT}", $"{check.REVCTRID}-{day.ToString("yyyy-dd-MM")}-UNFISCALIZED", true);
                                        }
                                    }
                                    day = day.AddDays(1);
                                    if (day.Date >= DateTime.Now.Date)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                        else if (Shared.Models.Simphony.SimphonyDatabase.CAPS != null)
                        {
                            Shared.Models.SimphonyCAPSContext ctx = Shared.Models.Simphony.SimphonyDatabase.CAPS;
                            using (Shared.Models.FiscalContext f = new Shared.Models.FiscalContext())
                            {
                                while (true)
                                {
                                    foreach (var check in ctx.CheckData.Where(a => a.CheckClose != null && a.CheckClose.Value.Day == day.Day && a.CheckClose.Value.Month == day.Month && a.CheckClose.Value.Year == day.Year && a.DetailType == 4).ToList())
                                    {
                                        if (f.fiscRequests.Any(a => a.ORG == check.Guid))
                                        {
                                            decimal? amt = f.fiscRequests.Where(a => a.ORG == check.Guid && a.IKOF != null && a.SUBSEQUENT == false && a.INVTYPE != "SUMMARY").Sum(a => a.AMOUNT);
                                            if (amt != check.TotalPrice)
                                            {
                                                Shared.Models.App.Log($"{check.Guid} - {check.CheckNumber} - {check.TotalPrice}", $"{check.RevenueCenter}-{day.ToString("yyyy-dd-MM")}-UNEQUAL_AMOUNT", true);
                                            }
                                        }
                                        else
                                        {
                                            if (check.TotalPrice != 0M)
                                            {
                                                Shared.Models.App.Log($"{check.Guid} - {check.CheckNumber} - {check.TotalPrice}", $"{check.RevenueCenter}-{day.ToString("yyyy-dd-MM")}-UNFISCALIZED", true);
                                            }
                                        }
                                    }
                                    foreach (var request in f.fiscRequests.Where(a => a.IND == "M" && a.IKOF != null && a.SUBSEQUENT == false && a.DATUM_RACUNA.Year == day.Year && a.DATUM_RACUNA.Month == day.Month && a.DATUM_RACUNA.Day == day.Day).ToList())
                                    {
                                        if (!ctx.CheckData.Any(a => a.Guid == request.ORG))
                                        {
                                            if (ctx.CheckData.Any(a => a.CheckClose != null && a.CheckClose.Value.Day == day.Day && a.CheckClose.Value.Month == day.Month && a.CheckClose.Value.Year == day.Year))
                                            {
                                                decimal? amt = f.fiscRequests
                                                            .Where(a => a.ORG == request.ORG && a.IKOF != null && a.SUBSEQUENT == false && a.INVTYPE != "SUMMARY").Sum(a => a.AMOUNT);
                                                Shared.Models.App.Log($"{request.ORG} - amt: {amt}", $"{request.REV} - {day.ToString("yyyy-dd-MM")}", true);
                                            }
                                        }
                                    }
                                    day = day.AddDays(1);
                                    if (day.Date >= DateTime.Now.Date)
                                    {
                                        break;
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
            using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
            {
                if (!Shared.Models.App.admin && Shared.Models.App.appType == Shared.Models.App.AppType.unknown && Shared.Models.App.enuRegistered())
                {
                    eFiscalTray.Fiscalization.ReceiptFiscalization.CheckForRoomCharge();
                    if (Shared.Models.App.microsDbConnection)
                    {
                        try
                        {
                            Shared.Models.Micros.CheckIfXferedTestRES();

                        }
                        catch (Exception e)
                        {
                            MessageBox.Show($"Neuspjesna konekcija sa Miros bazom. " + e.Message);
                        }
                    }
                }
            }

            if (Shared.Models.App.olderThan48)
            {
                MessageBox.Show("Beta 48 verzija programa.");
            }
            if (Shared.Models.App.date != 0)
            {
                MessageBox.Show($"Date je {Shared.Models.App.date}!");
            }
            string txt = "";
            string operatorName = "";
            string stornoTxt = "";
            try
            {
                stornoTxt = System.IO.File.ReadAllText("C:\\Obnora\\storno.txt");
            }
            catch (Exception) { }
            txt = "";
            try
            {
                txt = System.IO.File.ReadAllText("C:\\Obnora\\AMOUNTS.txt");
                if (txt != null && txt.Length > 0)
                {
                    var lines = txt.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
                    Shared.Models.SimphonyServerContext ctx = new Shared.Models.SimphonyServerContext();
                    Shared.Models.Simphony.Datastore datastore = Shared.Models.Simphony.SimphonyDatabase.Datastore;
                    foreach (var line in lines)
                    {
                        var check = ctx.ChecksTrans.Where(a => a.GUID == line.Trim()).FirstOrDefault();
                        eFiscalTray.Fiscalization.ReceiptFiscalization.CalculateOrder(datastore.GetInvoiceFromDatastore(check, check.GUID, check.CHECKNUMBER, check.REVCTRID, check.EMPLOYEEID), true, false, false, true, true, false);
                    }
                }
            }
            catch (Exception) { }
            txt = "";
            string roomCharges = "";
            try
            {
                roomCharges = System.IO.File.ReadAllText("C:\\Obnora\\roomcharge.txt");
            }
            catch (Exception) { }
            if (roomCharges != "")
            {
                new Thread(() =>
                {
                    Thread.CurrentThread.IsBackground = true;
                    try
                    {
                        eFiscalTray.Fiscalization.ReceiptFiscalization.CheckForStorno(roomCharges);
                    }
                    catch (Exception ee)
                    {
                        MessageBox.Show("Room charge:" + ee.Message);
                    }
                }).Start();
            }


            if (stornoTxt != "")
            {
                Shared.Fiscal.MutualMethods.StornoChecks(System.IO.File.ReadAllLines("C:\\Obnora\\storno.txt").Select(a => Shared.Models.StornoModel.ReadLines(a)).ToList(), operatorName, false);
            }
            using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
            {
                if (!Shared.Models.App.admin && Shared.Models.App.appType != Shared.Models.App.AppType.sxtourist)
                {
                    if (ctx.fiscRequests.Any(a => a.IND != null && a.IND == "C" && a.STATUS != null && a.STATUS == "ADMIN STORNO" && a.FIC != null && a.ENUCODE == Shared.Models.App.code))
                    {
                        foreach (var item in ctx.fiscRequests
                        .Where(a => a.IND == "C" && a.STATUS == "ADMIN STORNO" && a.FIC != null && a.ENUCODE == Shared.Models.App.code).ToList().Where(a => a.VOIDED == false))
                        {
                            if (item.VOIDED == false)
                            {
                                var resp = Shared.Fiscal.FiscalMethods.StornoCheck(item,false);
                                if (resp != null && !resp.Success)
                                {
                                    MessageBox.Show($"Račun {item.IKOF} sa iznosom {item.AMOUNT} nije storniran! {Environment.NewLine}{resp.Error}.");
                                }
                            }
                        }
                    }
                }
            }
            try
            {
                using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
                {
                    if (!Shared.Models.App.admin)
                    {
                        if (ctx.fiscENU.Any(a => a.DESCR != null && a.CODE != null && a.ORG == null))
                        {
                            foreach (Shared.Models.ENU enu in ctx.fiscENU.Where(a => a.DESCR != null && a.CODE != null && a.ORG == null).ToList())
                            {
                                try
                                {
                                    enu.ORG = ctx.fiscRequests.Where(a => a.REQUEST_TYPE == "RegisterTCR" && a.TCR == enu.CODE).FirstOrDefault().ORGJEDCODE;
                                    ctx.SaveChanges();
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception) { }
            txt = "";
            try
            {
                txt = System.IO.File.ReadAllText("C:\\Obnora\\correction.txt");
            }
            catch (Exception) { }
            using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
            {
                if (txt != "")
                {
                    Shared.Fiscal.MutualMethods.CheckCorrection(txt);
                    ctx.SaveChanges();
                }
            }
            try
            {
                using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
                {
                    if (!Shared.Models.App.admin)
                    {
                        if (ctx.fiscENU.Any(a => a.DESCR != null && a.CODE != null && a.ORG == null))
                        {
                            foreach (Shared.Models.ENU enu in ctx.fiscENU.Where(a => a.DESCR != null && a.CODE != null && a.ORG == null).ToList())
                            {
                                try
                                {
                                    enu.ORG = ctx.fiscRequests.Where(a => a.REQUEST_TYPE == "RegisterTCR" && a.TCR == enu.CODE).FirstOrDefault().ORGJEDCODE;
                                    ctx.SaveChanges();
                                }
                                catch (Exception)
                                {
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex) { System.IO.File.AppendAllText("InitializeDEBUG.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + ex.Message + "\n"); }
            txt = "";
            try
            {
                txt = System.IO.File.ReadAllText("C:\\Obnora\\stornoOrder.txt");
            }
            catch (Exception) { }
            if (txt != "")
            {
                Shared.Fiscal.MutualMethods.StornoOrders(txt);
            }

            txt = "";
            try
            {
                txt = System.IO.File.ReadAllText("C:\\Obnora\\checkSummary.txt");
            }
            catch (Exception) { }
            if (txt != "")
            {
                try
                {
                    eFiscalTray.Fiscalization.ReceiptFiscalization.CheckSummary(txt);
                }
                catch (Exception e)
                {
                    MessageBox.Show("Room charge:" + e.Message);
                }
            }
            txt = "";
            try
            {
                txt = System.IO.File.ReadAllText("C:\\Obnora\\doublevalue.txt");
            }
            catch (Exception) { }
            if (txt != "")
            {
                eFiscalTray.Fiscalization.ReceiptFiscalization.DoubleValues(txt);
            }
            using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
            {
                if (!Shared.Models.App.admin && Shared.Models.App.appType == Shared.Models.App.AppType.PoePDV)
                {
                    if (ctx.fiscRequests.Any(a => a.IND == "C" && a.STATUS == "DOUBLE VALUES" && a.FIC != null && a.ENUCODE == Shared.Models.App.code))
                    {
                        var list = ctx.fiscRequests.Where(a => a.IND == "C" && a.STATUS == "DOUBLE VALUES" && a.FIC != null && a.ENUCODE == Shared.Models.App.code).ToList();
                        string str = "";
                        foreach (var item in list)
                        {
                            str += $"{item.ORG},{item.INVNO},{item.ORGJED}{Environment.NewLine}";
                        }
                        str = str.Substring(0, str.Length - 2);
                        eFiscalTray.Fiscalization.ReceiptFiscalization.DoubleValues(str);
                    }
                }
            }
            if (!Shared.Models.App.admin && Shared.Models.App.appType == Shared.Models.App.AppType.unknown
                || Shared.Models.App.appType == Shared.Models.App.AppType.sxtourist)
            {
                Shared.Models.Micros.UpdateOrders();
            }
            if (Shared.Models.App.fixAmount)
            {
                MessageBox.Show("Fixing amounts!");
                using (Shared.Models.FiscalContext ctx = new Shared.Models.FiscalContext())
                {
                    if (Shared.Models.App.appType == Shared.Models.App.AppType.unknown)
                    {
                        if (ctx.fiscRequests
                        .Where(a => a.STATUS != null && a.STATUS == "WRONG AMOUNT" && a.IKOF != null && a.TABLE_NUMBER == "ROOM"
                        && a.ENUCODE == Shared.Models.App.code).Count() > 0)
                        {
                            eFiscalTray.Fiscalization.ReceiptFiscalization.FixAmount();
                        }
                    }
                }
            }
        }
    }
}
