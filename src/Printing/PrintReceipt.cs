/*
 * Prepares receipt printing for the device whose ENU number is stored in the executable's
 * appSettings. It opens the fiscal context, creates an EPSON emitter and looks up the configured
 * printer type.
 */
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using System.Linq;
using ESC_POS_USB_NET.Printer;
using eFiscal.Shared.Models;
using eFiscal.Shared.FiscalService;

namespace eFiscalTray.Printing
{
    public class PrintReceipt
    {
        FiscalContext db;
        System.Configuration.Configuration config;
        System.Configuration.KeyValueConfigurationElement enuSetting;
        int enu_id;
        string printerType;
        EPSON emitter;

        string comPort;
        int baudRate;
        string address;
        string tcpport;

        Printer USBprinter;
        ESCPOS_NET.BasePrinter serialPrinter;
        ESCPOS_NET.NetworkPrinter networkPrinter;
        public PrintReceipt()
        {
            db = new FiscalContext(false, false);
            config = System.Configuration.ConfigurationManager.OpenExeConfiguration(System.Configuration.ConfigurationUserLevel.None);
            enuSetting = config.AppSettings.Settings["ENU"];
            emitter = new EPSON();
            // Without an ENU setting, enu_id stays 0 and printerType stays null. With one, a
            // matching PrinterType row must exist.
            if (enuSetting != null)
            {
                enu_id = int.Parse(enuSetting.Value);
                printerType = db.fiscSettings.Where(x => x.KEY == "PrinterType" && x.TYPE == "Stampaci" && x.ENU == enu_id).FirstOrDefault().VALUE;
            }

        }
    }
}
