using eFiscal.Shared.Models;
using System;
using System.Linq;

namespace eFiscalTray
{
    /// <summary>
    /// The printer shared by every ENU: the Stampaci settings stored for ENU 0. Runs after
    /// PrinterSettings.Set; an ENU with no printer type of its own prints on the shared printer.
    /// </summary>
    public static class SharedPrinterSettings
    {
        public static void Set()
        {
            if (!string.IsNullOrEmpty(PrinterSettings.printerType))
                return;
            PrinterSettings.printerType = Shared("PrinterType");
            PrinterSettings.printerAddress = Shared("IPAdress");
            PrinterSettings.tcpPort = Shared("TCPPort");
            PrinterSettings.comPort = Shared("ComPort");
            PrinterSettings.paperWidth = Shared("PaperWidth");
            PrinterSettings.printerName = Shared("Name");
            // As for the ENU's own printer: an empty or missing baud rate is 38400.
            string baudRate = Shared("BaudRate");
            if (PrinterSettings.printerType == "Serijski")
                PrinterSettings.baudRate = Int32.Parse(string.IsNullOrEmpty(baudRate) ? "38400" : baudRate);
        }

        private static string Shared(string key)
        {
            return App.settings.Where(x => x.KEY == key && x.ENU == 0).FirstOrDefault()?.VALUE;
        }
    }
}
