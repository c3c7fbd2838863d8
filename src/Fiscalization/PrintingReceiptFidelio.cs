/*
 * Looks up a fiscalized request by its IKOF, rebuilds the invoice from the stored XML, and sends
 * the rendered receipt to the printer configured for the current device. Printer kind, address,
 * port, name and paper width come from fiscSettings rows filtered by App.id. PrintFiscalFidelio
 * turns the invoice into ESC/POS bytes through an EPSON emitter, and those bytes plus a partial
 * cut go out over TCP, a serial port or a named USB printer. If no request matches, or the
 * connection settings that the printer kind needs are absent, nothing is printed.
 */
using eFiscal.Shared.FiscalService;
using eFiscalTray.Printing;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using eFiscal.Shared.Models;
using System.Timers;
using System.Windows.Forms;

namespace eFiscalTray.Fiscalization
{
    public static class PrintingReceiptFidelio
    {
        public static void Print(string ikof)
        {
            FiscalContext fc = new FiscalContext(false, false);
            // Only requests that already carry a FIC qualify. With several matches the first is
            // used; with none, fr is null and the method does nothing.
            FiscalRequest fr = fc.fiscRequests.Where(x => x.IKOF == ikof && x.FIC != null).FirstOrDefault();

            if (fr != null)
            {
                XmlSerializer ser = new XmlSerializer(typeof(RegisterInvoiceRequest));
                string xmlInv = fr.REQUEST;
                RegisterInvoiceRequest ri = (RegisterInvoiceRequest)ser.Deserialize(new StringReader(xmlInv));
                // FIC and User are copied from the row onto the deserialized request because the
                // receipt prints ri.FIC on its last line and GetOperator prefers User over the
                // invoice's operator code.
                ri.FIC = fr.FIC;
                ri.User = fr.USER_NAME;

                int enu_id = App.id;
                // This lookup has no null-conditional, so a PrinterType row of TYPE "Stampaci" for
                // this ENU must exist. The same holds for PaperWidth below.
                string PrinterType = fc.fiscSettings.Where(x => x.KEY == "PrinterType" && x.TYPE == "Stampaci" && x.ENU == enu_id).FirstOrDefault().VALUE;
                string IpAdress = fc.fiscSettings.Where(x => x.KEY == "IPAdress" && x.ENU == enu_id).FirstOrDefault()?.VALUE;
                string TCPPort = fc.fiscSettings.Where(x => x.KEY == "TCPPort" && x.ENU == enu_id).FirstOrDefault()?.VALUE;
                string ComPort = fc.fiscSettings.Where(x => x.KEY == "ComPort" && x.ENU == enu_id).FirstOrDefault()?.VALUE;
                // The value stays -1 for non-serial printers because only the serial branch reads
                // it. There, a missing BaudRate setting falls back to 38400.
                int baudRate = -1;
                if (PrinterType == "Serijski")
                {
                    baudRate = int.Parse(fc.fiscSettings.Where(x => x.KEY == "BaudRate" && x.ENU == enu_id).FirstOrDefault()?.VALUE ?? "38400");
                }

                // Registers the code-page encodings so that legacy code pages can be resolved by
                // name, and does so before any printer is created.
                var cp = System.Text.CodePagesEncodingProvider.Instance;
                System.Text.Encoding.RegisterProvider(cp);
                string PrinterName = fc.fiscSettings.Where(x => x.KEY == "Name" && x.TYPE == "Stampaci" && x.ENU == enu_id).FirstOrDefault()?.VALUE;
                string paperWidth = fc.fiscSettings.Where(x => x.KEY == "PaperWidth" && x.TYPE == "Stampaci" && x.ENU == enu_id).FirstOrDefault().VALUE;

                if (PrinterType == "Mrežni" && IpAdress != null && TCPPort != null)
                {
                    // Every branch builds the receipt the same way with copy set to false, then
                    // sends a partial cut after a 10-line feed.
                    EPSON e = new EPSON();
                    NetworkPrinter networkPrinter = new NetworkPrinter(IpAdress, int.Parse(TCPPort));
                    PrintFiscalFidelio printF = new PrintFiscalFidelio(int.Parse(paperWidth), ri);
                    byte[] receipt = printF.PrintReciept(e, false);
                    networkPrinter.Write(receipt);
                    networkPrinter.Write(e.PartialCutAfterFeed(10));
                    networkPrinter.Dispose();
                }
                else if (PrinterType == "Serijski" && ComPort != null)
                {
                    EPSON e = new EPSON();
                    var serialPrinter = new SerialPrinter(ComPort, baudRate);
                    PrintFiscalFidelio printF = new PrintFiscalFidelio(int.Parse(paperWidth), ri);
                    byte[] receipt = printF.PrintReciept(e, false);
                    serialPrinter.Write(receipt);
                    serialPrinter.Write(e.PartialCutAfterFeed(10));

                    // Disposal is deferred by 500 ms on a timer instead of done inline, so the
                    // method returns before the port is closed. The handler stops the timer so
                    // that it fires only once.
                    System.Timers.Timer disposeTimer = new System.Timers.Timer(500);
                    disposeTimer.Start();
                    disposeTimer.Elapsed += (a, b) => { disposeTimer.Stop(); serialPrinter.Dispose(); };

                }
                else if (PrinterType == "USB" && PrinterName != null)
                {
                    EPSON e = new EPSON();
                    ESC_POS_USB_NET.Printer.Printer USBprinter = new ESC_POS_USB_NET.Printer.Printer(PrinterName, "IBM860");
                    PrintFiscalFidelio printF = new PrintFiscalFidelio(int.Parse(paperWidth), ri);
                    byte[] receipt = printF.PrintReciept(e, false);
                    // Clear empties the printer's buffer before the receipt and cut are appended,
                    // and PrintDocument then sends the whole buffer to the printer installed under
                    // PrinterName.
                    USBprinter.Clear();
                    USBprinter.Append(receipt);
                    USBprinter.Append(e.PartialCutAfterFeed(10));
                    USBprinter.PrintDocument();
                }
            }
        }
    }
}
