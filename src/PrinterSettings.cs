/*
 * Drives an ESC/POS receipt printer over TCP, a serial port or a named USB printer. Set loads the
 * transport, address, port, printer name, baud rate and paper width from App.settings into static
 * fields. Each print method builds bytes with a PrintFiscal instance and an EPSON emitter, sends
 * them on the transport that printerType names, usually adds a partial cut, and then releases the
 * connection. If printerType matches no transport, nothing is printed; PrintCopies always uses
 * TCP. PrintRecentOrders picks pending rows from fiscRequests and passes them to PrintReceipt,
 * which marks rows PRINTED and returns false when a print fails.
 */
using ESCPOS_NET;
using eFiscal.Shared;
using eFiscal.Shared.Models;
using eFiscalTray.Printing;
using ESC_POS_USB_NET.Printer;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using Newtonsoft.Json;
using QRCoder;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Timers;
using System.Windows.Forms;
using System.Xml.Serialization;
using Timer = System.Timers.Timer;

namespace eFiscalTray
{
    public class PrinterSettings
    {
        /// <summary>
        /// Connection settings shared by every print method; as static strings they start out null,
        /// so Set must run before printing. The network branch needs printerAddress and tcpPort,
        /// the serial branch comPort and baudRate, and the USB branch printerName. Every branch
        /// parses paperWidth with Int32.Parse at print time, so a null or non-numeric width throws
        /// there rather than in Set.
        /// </summary>
        public static string printerType, printerAddress, printerName, tcpPort, comPort;
        /// <summary>
        /// After Set, baudRate is -1 unless printerType is "Serijski"; only the serial branches
        /// read it, and they run only for that type.
        /// </summary>
        public static int baudRate, count;
        public static string paperWidth;
        public static PrinterStatus status;
        /// <summary>
        /// Re-entry guards for the single serial retry in PrintBarcode and PrintReceipt. Because
        /// they are static, all callers and threads share them, so a serial failure that happens
        /// while a retry is in progress rethrows instead of retrying.
        /// </summary>
        private static bool retryingBarcode, retryingReceipt;
        /// <summary>
        /// Copies the settings whose ENU equals App.id out of the in-memory App.settings list into
        /// the static fields. Each lookup takes the first matching entry. PrinterType, PaperWidth
        /// and Name must also have TYPE "Stampaci", while the address, TCP port, COM port and baud
        /// rate match on KEY and ENU alone.
        /// </summary>
        public static void Set()
        {
            using (FiscalContext db = new FiscalContext())
            {
                int enuId = App.id;
                List<eFiscal.Shared.Models.Setting> settings = App.settings;
                printerType = settings.Where(x => x.KEY == "PrinterType" && x.TYPE == "Stampaci" && x.ENU == enuId).FirstOrDefault().VALUE;
                printerAddress = settings.Where(x => x.KEY == "IPAdress" && x.ENU == enuId).FirstOrDefault().VALUE;
                tcpPort = settings.Where(x => x.KEY == "TCPPort" && x.ENU == enuId).FirstOrDefault().VALUE;
                comPort = settings.Where(x => x.KEY == "ComPort" && x.ENU == enuId).FirstOrDefault().VALUE;
                baudRate = -1;
                if (printerType == "Serijski")
                {
                    // Baud rate rule: an empty VALUE gives 38400, a null VALUE falls back to the
                    // string "38400" and also gives 38400, and any other text goes through
                    // Int32.Parse. So "9600" gives 9600, and non-numeric text throws
                    // FormatException out of Set.
                    baudRate = settings.Where(x => x.KEY == "BaudRate" && x.ENU == enuId).FirstOrDefault().VALUE == "" ? 38400 : Int32.Parse(settings.Where(x => x.KEY == "BaudRate" && x.ENU == enuId).FirstOrDefault().VALUE ?? "38400");
                }
                paperWidth = settings.Where(x => x.KEY == "PaperWidth" && x.TYPE == "Stampaci" && x.ENU == enuId).FirstOrDefault().VALUE;
                // Registering this provider is what makes legacy code pages such as IBM860
                // available on this runtime.
                Encoding.RegisterProvider(System.Text.CodePagesEncodingProvider.Instance);
                printerName = settings.Where(x => x.KEY == "Name" && x.TYPE == "Stampaci" && x.ENU == enuId).FirstOrDefault().VALUE;
            }
        }
        /// <summary>
        /// Prints fiscalized (IKOF set) order rows of enuCode that are not yet printed. Each row is
        /// deserialized, passed to PrintReceipt, and then has PRINTED set in this method's own
        /// context. Printing stops at the first row that PrintReceipt reports as failed, which
        /// leaves that row and later ones for the next call. Rows whose ORG appears in App.errors
        /// are never picked.
        /// </summary>
        public static void PrintRecentOrders(string enuCode)
        {
            FiscalContext db = new FiscalContext();
            DateTime today = DateTime.Now;
            var errors = App.errors;
            // Two regimes. Once any row of this enuCode has been printed, the newest fiscalized
            // row decides whether anything is pending. Before the first print, the else branch
            // works from the highest invoice number of the current year instead.
            if (db.fiscRequests.Any(a => a.ENUCODE == enuCode && a.IKOF != null && a.PRINTED == true))
            {
                // lastId is the highest ID among fiscalized rows, and if that row is already
                // printed the method returns, so older unprinted rows are not revisited. Example:
                // IDs 10 (printed), 11 (not printed), 12 (printed) give lastId 12, which is
                // printed, so 11 is never printed.
                int lastId = db.fiscRequests.Where(a => a.ENUCODE == enuCode && a.IKOF != null).Max(a => a.ID);
                var lastIsPrinted = db.fiscRequests.Where(a => a.ID == lastId).FirstOrDefault().PRINTED ?? false;
                if (lastIsPrinted)
                    return;
                // Only rows after the newest printed one are candidates. With lastPrintedId 12,
                // rows from ID 13 up qualify if they are unprinted and fiscalized, have ORDERS
                // true, and have a STORNO_REF containing "ORDER".
                int lastPrintedId = db.fiscRequests.Where(a => a.ENUCODE == enuCode && a.IKOF != null && a.PRINTED == true).Max(a => a.ID);
                var orders = db.fiscRequests.Where(a => a.ENUCODE == enuCode && a.PRINTED == false && a.ID > lastPrintedId && (a.STORNO_REF != null && a.STORNO_REF.Contains("ORDER")) && a.ORDERS == true && !errors.Contains(a.ORG) && a.IKOF != null).ToList();
                if (orders.Count > 0)
                {
                    // Candidates are narrowed to a single ORGJED value, taken from the candidate
                    // with the highest INVNO. Example: ORGJED 5 rows with INVNO 40 and 41 and an
                    // ORGJED 7 row with INVNO 42 leave only the ORGJED 7 row.
                    var lastCheck = orders.OrderByDescending(a => a.INVNO).FirstOrDefault().ORGJED;
                    orders = orders.Where(a => a.ORGJED == lastCheck).ToList();
                    // More than four pending rows for that ORGJED collapse to one print: only the
                    // row with the latest DATUM goes out, and the rest stay unprinted. With 6
                    // pending rows 1 receipt is printed; with 4 rows all 4 are printed one by one
                    // in the else branch.
                    if (orders.Count > 4)
                    {
                        FiscalRequest order = orders.OrderByDescending(a => a.DATUM).FirstOrDefault();
                        // The row is skipped when another row with the same IKOF is already marked
                        // printed, so one fiscal code is not printed twice.
                        if (db.fiscRequests.Any(a => a.IKOF == order.IKOF && a.PRINTED == true))
                        { return; }
                        XmlSerializer serializer = new XmlSerializer(typeof(eFiscal.Shared.FiscalService.RegisterInvoiceRequest));
                        // A new XmlSerializer reads the stored REQUEST text; text that is not a
                        // RegisterInvoiceRequest document makes Deserialize throw
                        // InvalidOperationException, which this method does not catch.
                        var receipt = (eFiscal.Shared.FiscalService.RegisterInvoiceRequest)serializer.Deserialize(new StringReader(order.REQUEST));
                        // The deserialized request is completed from the row before printing: FIC,
                        // MICROS_NO from ORGJED (whose .Value throws when ORGJED is null), and the
                        // user name.
                        receipt.FIC = order.FIC;
                        receipt.MICROS_NO = order.ORGJED.Value;
                        receipt.User = order.USER_NAME;
                        // copy and onRequest are passed as false. So when App.simphonyChecks is
                        // on, PrintReceipt prints nothing yet returns true, and this method still
                        // marks the row PRINTED. A false result returns at once and leaves the row
                        // unprinted.
                        if (!PrintReceipt(receipt, false, "", false))
                            return;
                        // PrintReceipt also marks the first row with this IKOF through its own
                        // context. This save sets the flag on the exact row read here, which
                        // matters when several rows share an IKOF.
                        order.PRINTED = true;
                        db.SaveChanges();
                    }
                    else
                        foreach (var order in orders)
                        {
                            // With four or fewer rows, each is printed in list order, skipping any
                            // whose IKOF is already printed. Each row is saved right after its
                            // print, so a failure midway leaves the earlier rows marked.
                            if (db.fiscRequests.Any(a => a.IKOF == order.IKOF && a.PRINTED == true))
                            { continue; }
                            else
                            {
                                XmlSerializer serializer = new XmlSerializer(typeof(eFiscal.Shared.FiscalService.RegisterInvoiceRequest));
                                var receipt = (eFiscal.Shared.FiscalService.RegisterInvoiceRequest)serializer.Deserialize(new StringReader(order.REQUEST));
                                receipt.FIC = order.FIC;
                                receipt.MICROS_NO = order.ORGJED.Value;
                                receipt.User = order.USER_NAME;
                                if (!PrintReceipt(receipt, false, "", false))
                                    return;
                                order.PRINTED = true;
                                db.SaveChanges();
                            }
                        }
                }
            }
            else
            {
                // Nothing has been printed yet: lastInvNo is the highest INVNO among unprinted
                // fiscalized rows dated in the current calendar year, so only that newest invoice
                // number is considered.
                int? lastInvNo = db.fiscRequests.Where(a => a.ENUCODE == enuCode && a.IKOF != null && a.PRINTED == false && a.DATUM.Year == today.Year).Max(a => a.INVNO);
                // Every unprinted fiscalized row of this year with that INVNO is printed,
                // including "SUMMARY" and "DISCOUNT" rows as well as "ORDER" ones. This path has
                // no four-row limit and no shared-IKOF check.
                foreach (var order in db.fiscRequests.Where(a => a.ENUCODE == enuCode && a.PRINTED == false && a.INVNO == lastInvNo && ((a.STORNO_REF != null && a.STORNO_REF.Contains("ORDER")) || a.STORNO_REF == "SUMMARY" || a.STORNO_REF == "DISCOUNT") && !errors.Contains(a.ORG) && a.IKOF != null && a.DATUM.Year == today.Year).ToList())
                {
                    XmlSerializer serializer = new XmlSerializer(typeof(eFiscal.Shared.FiscalService.RegisterInvoiceRequest));
                    var receipt = (eFiscal.Shared.FiscalService.RegisterInvoiceRequest)serializer.Deserialize(new StringReader(order.REQUEST));
                    receipt.FIC = order.FIC;
                    receipt.MICROS_NO = order.ORGJED.Value;
                    receipt.User = order.USER_NAME;
                    if (!PrintReceipt(receipt, false, "", false))
                        return;
                    order.PRINTED = true;
                    db.SaveChanges();
                }
            }
        }
        /// <summary>
        /// Sends the output of PrintFiscal.PrintUnfiscalized for the two given lists to the
        /// configured printer, followed by a partial cut. Nothing is returned, and transport
        /// exceptions reach the caller because there is no try/catch.
        /// </summary>
        public static void PrintUnfiscalized(bool copy, string enuCode, List<FiscalRequest> unfiscalized, List<FiscalRequest> unsummarized)
        {

            if (printerType == "Mrežni" && printerAddress != null && tcpPort != null)
            {
                var emitter = new EPSON();
                // Network branch: the whole command is written and the connection disposed before
                // the method returns. tcpPort must be numeric text, or Int32.Parse throws before
                // anything is sent.
                NetworkPrinter printer = new NetworkPrinter(printerAddress, Int32.Parse(tcpPort));
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.PrintUnfiscalized(emitter, false, enuCode, unfiscalized, unsummarized);
                printer.Write(command);
                // The cut is a second write of the emitter's feed-then-partial-cut bytes, so it is
                // sent only if the report write did not throw.
                printer.Write(emitter.PartialCutAfterFeed(10));
                printer.Dispose();
            }
            else if (printerType == "Serijski" && comPort != null)
            {
                var emitter = new EPSON();
                SerialPrinter serial = new SerialPrinter(portName: comPort, baudRate: baudRate);
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.PrintUnfiscalized(emitter, false, enuCode, unfiscalized, unsummarized);
                serial.Write(command);
                serial.Write(emitter.PartialCutAfterFeed(10));
                // The serial port stays open after the writes. A System.Timers.Timer disposes it
                // about 500 ms later on a thread-pool thread and stops itself in the handler so it
                // fires once. The method therefore returns before the port is closed. Every serial
                // branch in this class uses this pattern.
                Timer disposeTimer = new Timer();
                disposeTimer.Interval = 500;
                disposeTimer.Start();
                disposeTimer.Elapsed += (a, b) =>
                {
                    disposeTimer.Stop();
                    serial.Dispose();
                };
            }
            else if (printerType == "USB" && printerName != null)
            {
                var emitter = new EPSON();
                // USB branch: the named printer is opened with the "IBM860" code page. Clear
                // empties its buffer so no earlier content is resent, Append adds the report and
                // the cut, and PrintDocument sends the accumulated buffer.
                Printer printer = new Printer(printerName, "IBM860");
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.PrintUnfiscalized(emitter, false, enuCode, unfiscalized, unsummarized);
                printer.Clear();
                printer.Append(command);
                printer.Append(emitter.PartialCutAfterFeed(10));
                printer.PrintDocument();
            }
        }

        /// <summary>
        /// Writes ready-made ESC/POS chunks to the configured printer. Unlike the other print
        /// methods it appends no cut, so the chunks must include one if the paper should be cut.
        /// </summary>
        public static void PrintByteArray(List<byte[]> chunks)
        {
            if (printerType == "Mrežni" && printerAddress != null && tcpPort != null)
            {
                NetworkPrinter printer = new NetworkPrinter(printerAddress, Int32.Parse(tcpPort));
                // ByteSplicer.Combine joins the chunks in list order into one array, which goes
                // out in a single write.
                var command = ByteSplicer.Combine(chunks.ToArray());
                printer.Write(command);
                printer.Dispose();
            }
            else if (printerType == "Serijski" && comPort != null)
            {
                SerialPrinter serial = new SerialPrinter(portName: comPort, baudRate: baudRate);
                var command = ByteSplicer.Combine(chunks.ToArray());
                serial.Write(command);
                Timer disposeTimer = new Timer();
                disposeTimer.Interval = 500;
                disposeTimer.Start();
                disposeTimer.Elapsed += (a, b) =>
                {
                    disposeTimer.Stop();
                    serial.Dispose();
                };
            }
            else if (printerType == "USB" && printerName != null)
            {
                Printer printer = new Printer(printerName, "IBM860");
                var command = ByteSplicer.Combine(chunks.ToArray());
                printer.Clear();
                printer.Append(command);
                printer.PrintDocument();

            }
        }
        /// <summary>
        /// Uses the same transport dispatch as PrintUnfiscalized to print
        /// PrintFiscal.OperatorsSummary, built from both lists, with a trailing partial cut.
        /// </summary>
        public static void PrintOperators(List<eFiscal.Shared.FiscalService.RegisterInvoiceRequest> requests, List<FiscalRequest> fRequests)
        {
            if (printerType == "Mrežni" && printerAddress != null && tcpPort != null)
            {
                var emitter = new EPSON();
                NetworkPrinter printer = new NetworkPrinter(printerAddress, Int32.Parse(tcpPort));
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.OperatorsSummary(emitter, requests, fRequests);
                printer.Write(command);
                printer.Write(emitter.PartialCutAfterFeed(10));
                printer.Dispose();
            }
            else if (printerType == "Serijski" && comPort != null)
            {
                var emitter = new EPSON();
                SerialPrinter serial = new SerialPrinter(portName: comPort, baudRate: baudRate);
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.OperatorsSummary(emitter, requests, fRequests);
                serial.Write(command);
                serial.Write(emitter.PartialCutAfterFeed(10));
                Timer disposeTimer = new Timer();
                disposeTimer.Interval = 500;
                disposeTimer.Start();
                disposeTimer.Elapsed += (a, b) =>
                {
                    disposeTimer.Stop();
                    serial.Dispose();
                };
            }
            else if (printerType == "USB" && printerName != null)
            {
                var emitter = new EPSON();
                Printer printer = new Printer(printerName, "IBM860");
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.OperatorsSummary(emitter, requests, fRequests);
                printer.Clear();
                printer.Append(command);
                printer.Append(emitter.PartialCutAfterFeed(10));
                printer.PrintDocument();
            }
        }

        /// <summary>
        /// Prints PrintFiscal.PrintSoldItems for the given invoice items through the same three
        /// transports, each followed by a partial cut.
        /// </summary>
        internal static void PrintSoldItems(List<eFiscal.Shared.FiscalService.InvoiceItemType> allItems)
        {
            if (printerType == "Mrežni" && printerAddress != null && tcpPort != null)
            {
                var emitter = new EPSON();
                NetworkPrinter printer = new NetworkPrinter(printerAddress, Int32.Parse(tcpPort));
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.PrintSoldItems(emitter, allItems);
                printer.Write(command);
                printer.Write(emitter.PartialCutAfterFeed(10));
                printer.Dispose();
            }
            else if (printerType == "Serijski" && comPort != null)
            {
                var emitter = new EPSON();
                SerialPrinter serial = new SerialPrinter(portName: comPort, baudRate: baudRate);
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.PrintSoldItems(emitter, allItems);
                serial.Write(command);
                serial.Write(emitter.PartialCutAfterFeed(10));
                Timer disposeTimer = new Timer();
                disposeTimer.Interval = 500;
                disposeTimer.Start();
                disposeTimer.Elapsed += (a, b) =>
                {
                    disposeTimer.Stop();
                    serial.Dispose();
                };
            }
            else if (printerType == "USB" && printerName != null)
            {
                var emitter = new EPSON();
                Printer printer = new Printer(printerName, "IBM860");
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.PrintSoldItems(emitter, allItems);
                printer.Clear();
                printer.Append(command);
                printer.Append(emitter.PartialCutAfterFeed(10));
                printer.PrintDocument();
            }
        }

        /// <summary>
        /// Prints PrintFiscal.ElectronicJournal for the given rows and the from/to range. This
        /// method only passes the range through and filters nothing itself.
        /// </summary>
        public static void ElectronicJournal(List<FiscalRequest> fRequests, DateTime from, DateTime to)
        {
            if (printerType == "Mrežni" && printerAddress != null && tcpPort != null)
            {
                var emitter = new EPSON();
                NetworkPrinter printer = new NetworkPrinter(printerAddress, Int32.Parse(tcpPort));
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.ElectronicJournal(emitter, fRequests, from, to);
                printer.Write(command);
                printer.Write(emitter.PartialCutAfterFeed(10));
                printer.Dispose();
            }
            else if (printerType == "Serijski" && comPort != null)
            {
                var emitter = new EPSON();
                SerialPrinter serial = new SerialPrinter(portName: comPort, baudRate: baudRate);
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.ElectronicJournal(emitter, fRequests, from, to);
                serial.Write(command);
                serial.Write(emitter.PartialCutAfterFeed(10));
                Timer disposeTimer = new Timer();
                disposeTimer.Interval = 500;
                disposeTimer.Start();
                disposeTimer.Elapsed += (a, b) =>
                {
                    disposeTimer.Stop();
                    serial.Dispose();
                };
            }
            else if (printerType == "USB" && printerName != null)
            {
                var emitter = new EPSON();
                Printer printer = new Printer(printerName, "IBM860");
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.ElectronicJournal(emitter, fRequests, from, to);
                printer.Clear();
                printer.Append(command);
                printer.Append(emitter.PartialCutAfterFeed(10));
                printer.PrintDocument();
            }
        }

        /// <summary>
        /// Prints PrintFiscal.StornoChecks for the given rows with the usual dispatch and trailing
        /// partial cut; transport errors propagate to the caller.
        /// </summary>
        public static void PrintStorno(List<FiscalRequest> fRequests)
        {
            if (printerType == "Mrežni" && printerAddress != null && tcpPort != null)
            {
                var emitter = new EPSON();
                NetworkPrinter printer = new NetworkPrinter(printerAddress, Int32.Parse(tcpPort));
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.StornoChecks(emitter, fRequests);
                printer.Write(command);
                printer.Write(emitter.PartialCutAfterFeed(10));
                printer.Dispose();
            }
            else if (printerType == "Serijski" && comPort != null)
            {
                var emitter = new EPSON();
                SerialPrinter serial = new SerialPrinter(portName: comPort, baudRate: baudRate);
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.StornoChecks(emitter, fRequests);
                serial.Write(command);
                serial.Write(emitter.PartialCutAfterFeed(10));
                Timer disposeTimer = new Timer();
                disposeTimer.Interval = 500;
                disposeTimer.Start();
                disposeTimer.Elapsed += (a, b) =>
                {
                    disposeTimer.Stop();
                    serial.Dispose();
                };
            }
            else if (printerType == "USB" && printerName != null)
            {
                var emitter = new EPSON();
                Printer printer = new Printer(printerName, "IBM860");
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                var command = printFiscal.StornoChecks(emitter, fRequests);
                printer.Clear();
                printer.Append(command);
                printer.Append(emitter.PartialCutAfterFeed(10));
                printer.PrintDocument();
            }
        }

        /// <summary>
        /// Sends an extra copy of the receipt to each entry in App.printCopies except "Copy". It
        /// always uses TCP with the shared tcpPort, whatever printerType says. Every copy is
        /// printed with copy set to true. A failing host is only logged, and the loop moves on to
        /// the next one. No row is marked PRINTED here.
        /// </summary>
        public static void PrintCopies(eFiscal.Shared.FiscalService.RegisterInvoiceRequest receipt)
        {
            using (FiscalContext db = new FiscalContext())
            {
                bool inVAT = App.inVAT;
                var name = App.name;
                // Header rule: only an empty App.headerLines falls back to object name, town and
                // address on three lines joined by "\n"; any other value, null included, is used
                // as it is. PrintReceipt applies the same rule.
                var headerLines = App.headerLines == "" ? App.objectName + "\n" + App.objectTown + "\n" + App.objectAddress : App.headerLines;
                foreach (var printerForCopies in App.printCopies.Where(a => a != "Copy"))
                    try
                    {
                        var emitter = new EPSON();
                        // Each list entry is used directly as the network printer's host. tcpPort
                        // is parsed per entry, so a bad port value fails every copy.
                        NetworkPrinter printer = new NetworkPrinter(printerForCopies, Int32.Parse(tcpPort));
                        // The receipt goes into PrintFiscal's constructor, unlike the report
                        // methods, which pass null. A buyer on the invoice selects the buyer
                        // layout.
                        PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), receipt);
                        byte[] command = null;
                        if (receipt.Invoice.Buyer != null)
                        {
                            command = printFiscal.PrintBuyerReciept(emitter, true, name, headerLines);
                        }
                        else
                        {
                            command = printFiscal.PrintReciept(emitter, true, name, headerLines);
                        }
                        printer.Write(command);
                        printer.Write(emitter.PartialCutAfterFeed(10));
                        printer.Dispose();
                    }
                    catch (Exception r)
                    {
                        try
                        {
                            // Copy failures are appended with a timestamp to PRINTERDEBUG.txt in
                            // the working directory. The message box appears only if that write
                            // fails, and neither path stops the loop.
                            File.AppendAllText("PRINTERDEBUG.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + r.Message + "\n");
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show("Greska kod stampe.");
                        }
                    }
            }

        }
        /// <summary>
        /// Parses "host:port" text into an IPEndPoint. The text must split on ':' into exactly two
        /// parts, so an IPv6 literal, which contains colons itself, is rejected with "Invalid
        /// endpoint format". The first part must be a numeric IP address, because
        /// IPAddress.TryParse does no name lookup, so a host name fails with "Invalid ip-adress".
        /// </summary>
        public static IPEndPoint CreateIPEndPoint(string endPoint)
        {
            // Trace: an IPv4 address, one colon and "9100" split into two parts; the address
            // parses and the port becomes 9100.
            string[] ep = endPoint.Split(':');
            if (ep.Length != 2) throw new FormatException("Invalid endpoint format");
            IPAddress ip;
            if (!IPAddress.TryParse(ep[0], out ip))
            {
                throw new FormatException("Invalid ip-adress");
            }
            int port;
            // NumberStyles.None accepts digits only: "9100" parses, while " 9100", "+9100" or
            // "9,100" throw "Invalid port". A digit string above 65535 parses here, but the
            // IPEndPoint constructor then throws ArgumentOutOfRangeException.
            if (!Int32.TryParse(ep[1], NumberStyles.None, NumberFormatInfo.CurrentInfo, out port))
            {
                throw new FormatException("Invalid port");
            }
            return new IPEndPoint(ip, port);
        }
        /// <summary>
        /// Prints a barcode slip. Returns false when the printing failed.
        /// </summary>
        public static bool PrintBarcode(string barcode, string room)
        {

            using (FiscalContext db = new FiscalContext())
            {
                var name = App.name;
                try
                {
                    // Printing is attempted only when at least one of address, printer name or COM
                    // port is non-empty; otherwise the method returns true without printing. A
                    // printerType that matches no branch below also ends in true.
                    if ((printerAddress != null && printerAddress != "") ||
                       (printerName != null && printerName != "") ||
                       (comPort != null && comPort != ""))
                    {
                        // Network and USB failures are not retried: they reach the outer catch,
                        // and the method returns false.
                        if (printerType == "Mrežni" && printerAddress != null && tcpPort != null)
                        {
                            var emitter = new EPSON();
                            NetworkPrinter printer = new NetworkPrinter(printerAddress, Int32.Parse(tcpPort));
                            PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                            byte[] command = printFiscal.PrintBarcode(emitter, barcode, room);
                            printer.Write(command);
                            printer.Write(emitter.PartialCutAfterFeed(10));
                            printer.Dispose();
                        }
                        else if (printerType == "Serijski" && comPort != null)
                        {
                            try
                            {
                                var emitter = new EPSON();
                                SerialPrinter serial = new SerialPrinter(portName: comPort, baudRate: baudRate);
                                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                                byte[] command = null;

                                command = printFiscal.PrintBarcode(emitter, barcode, room);
                                serial.Write(command);
                                serial.Write(emitter.PartialCutAfterFeed(10));
                                // Errors from Stop and Dispose are swallowed inside the handler.
                                // They occur on a timer thread after this method has already
                                // returned, so they never change its result.
                                Timer disposeTimer = new Timer();
                                disposeTimer.Interval = 500;
                                disposeTimer.Start();
                                disposeTimer.Elapsed += (a, b) =>
                                {
                                    try
                                    {
                                        disposeTimer.Stop();
                                    }
                                    catch (Exception e)
                                    {
                                    }
                                    try
                                    {
                                        serial.Dispose();
                                    }
                                    catch (Exception e)
                                    {
                                    }
                                };

                            }
                            catch (Exception e)
                            {
                                // A serial failure retries the whole barcode print once. The
                                // static flag stops the retry from recursing, and finally clears
                                // it so the next call can retry again; a failed retry fails this
                                // call too.
                                if (!retryingBarcode)
                                {
                                    retryingBarcode = true;
                                    try
                                    {
                                        // Trace of a double failure: the first serial failure sets
                                        // the flag and calls PrintBarcode again. The retry's
                                        // serial failure sees the flag set and rethrows, its own
                                        // outer catch turns that into false, and this call returns
                                        // false. If the retry succeeds, this call falls through to
                                        // return true.
                                        if (!PrintBarcode(barcode, room))
                                            return false;
                                    }
                                    catch (Exception r) { }
                                    finally { retryingBarcode = false; }
                                }
                                else
                                    throw;
                            }
                        }
                        else if (printerType == "USB" && printerName != null)
                        {
                            var emitter = new EPSON();
                            Printer printer = new Printer(printerName, "IBM860");
                            PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                            byte[] command = null;
                            command = printFiscal.PrintBarcode(emitter, barcode, room);
                            printer.Clear();
                            printer.Append(command);
                            printer.Append(emitter.PartialCutAfterFeed(10));
                            printer.PrintDocument();
                        }
                    }
                }
                catch (Exception r)
                {
                    return false;
                }

                // true means the bytes reached the transport without an exception, or that nothing
                // was attempted. It does not confirm that the slip came out.
                return true;
            }
        }
        /// <summary>
        /// Prints a fiscal receipt or copy and then marks the request with the matching IKOF as
        /// PRINTED. A storno reference containing "RABAT" is never printed. Returns false when the
        /// printing failed.
        /// </summary>
        public static bool PrintReceipt(eFiscal.Shared.FiscalService.RegisterInvoiceRequest receipt, bool copy = false, string infoCheck = "", bool onRequest = false)
        {
            // These App.Log calls mark progress through steps 1 to 4, "end" and "printed"; the
            // last message logged shows how far a print got.
            App.Log("Printing...", "Printer", false);
            using (FiscalContext db = new FiscalContext())
            {
                if (receipt.Storno_ref != null)
                {
                    // A storno reference containing "RABAT" returns true before any other work, so
                    // such a receipt is neither printed nor marked PRINTED, and callers treat it
                    // as a success.
                    if (receipt.Storno_ref.Contains("RABAT"))
                    {
                        return true;
                    }
                }
                bool inVAT = App.inVAT;
                var name = App.name;
                var headerLines = App.headerLines == "" ? App.objectName + "\n" + App.objectTown + "\n" + App.objectAddress : App.headerLines;

                bool qrP = false;
                // A printer name containing "QRP" sets qrP, which every receipt builder below
                // receives. qrP depends only on printerName, so it can be true even when
                // printerType selects the network or serial branch.
                if (printerName != null && printerName.Contains("QRP"))
                { qrP = true; }
                try
                {
                    // Same guard as in PrintBarcode: with no address, printer name or COM port
                    // set, nothing is printed or marked, and true is returned.
                    if ((printerAddress != null && printerAddress != "") ||
                       (printerName != null && printerName != "") ||
                       (comPort != null && comPort != ""))
                    {
                        // When App.simphonyChecks is on, only calls with onRequest true print. All
                        // other calls skip both the print and the PRINTED update, yet still return
                        // true.
                        if (!App.simphonyChecks || onRequest)
                        {
                            App.Log("Printing...1", "Printer", false);
                            // inVAT selects the VAT layouts (PrintReciept or PrintBuyerReciept);
                            // otherwise the non-VAT layouts are used. In both cases a non-null
                            // Invoice.Buyer selects the buyer variant.
                            if (inVAT)
                            {
                                if (printerType == "Mrežni" && printerAddress != null && tcpPort != null)
                                {
                                    var emitter = new EPSON();
                                    App.Log("Printing...2", "Printer", false);
                                    NetworkPrinter printer = new NetworkPrinter(printerAddress, Int32.Parse(tcpPort));
                                    App.Log("Printing...3", "Printer", false);
                                    PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), receipt);
                                    byte[] command = null;
                                    if (receipt.Invoice.Buyer != null)
                                    {
                                        command = printFiscal.PrintBuyerReciept(emitter, copy, name, headerLines, qrP);
                                    }
                                    else
                                    {
                                        command = printFiscal.PrintReciept(emitter, copy, name, headerLines, qrP);
                                    }
                                    App.Log("Printing...4", "Printer", false);
                                    printer.Write(command);
                                    printer.Write(emitter.PartialCutAfterFeed(10));
                                    printer.Dispose();
                                }
                                else if (printerType == "Serijski" && comPort != null)
                                {
                                    // Only this VAT serial branch is wrapped for a retry. The
                                    // non-VAT serial branch lets its failures go straight to the
                                    // outer catch.
                                    try
                                    {

                                        var emitter = new EPSON();
                                        SerialPrinter serial = new SerialPrinter(portName: comPort, baudRate: baudRate);
                                        PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), receipt);
                                        byte[] command = null;
                                        if (receipt.Invoice.Buyer != null)
                                        {
                                            command = printFiscal.PrintBuyerReciept(emitter, copy, name, headerLines, qrP);
                                        }
                                        else
                                        {
                                            command = printFiscal.PrintReciept(emitter, copy, name, headerLines, qrP);
                                        }

                                        serial.Write(command);
                                        serial.Write(emitter.PartialCutAfterFeed(10));
                                        // Disposal errors are swallowed in the handler. It runs
                                        // after this method has returned, so those errors never
                                        // change the result or the PRINTED flag.
                                        Timer disposeTimer = new Timer();
                                        disposeTimer.Interval = 500;
                                        disposeTimer.Start();
                                        disposeTimer.Elapsed += (a, b) =>
                                        {
                                            try
                                            {
                                                disposeTimer.Stop();
                                            }
                                            catch (Exception e)
                                            {
                                            }
                                            try
                                            {
                                                serial.Dispose();
                                            }
                                            catch (Exception e)
                                            {
                                            }
                                        };
                                    }
                                    catch (Exception e)
                                    {
                                        // A serial failure retries the same receipt once, guarded
                                        // by the static retryingReceipt flag so the retry cannot
                                        // recurse; a failed retry fails this call too.
                                        if (!retryingReceipt)
                                        {
                                            retryingReceipt = true;
                                            try
                                            {
                                                // The retry passes an empty infoCheck but keeps copy
                                                // and onRequest. A successful retry already logs and
                                                // marks the row; this outer call then continues past
                                                // the catch and runs the log line and PRINTED update
                                                // again for the same receipt.
                                                if (!PrintReceipt(receipt, copy, "", onRequest))
                                                    return false;
                                            }
                                            catch (Exception r) { }
                                            finally { retryingReceipt = false; }
                                        }
                                        else
                                            throw;
                                    }

                                }
                                else if (printerType == "USB" && printerName != null)
                                {
                                    var emitter = new EPSON();
                                    Printer printer = new Printer(printerName, "IBM860");
                                    PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), receipt);
                                    byte[] command = null;
                                    if (receipt.Invoice.Buyer != null)
                                    {
                                        command = printFiscal.PrintBuyerReciept(emitter, copy, name, headerLines, qrP);
                                    }
                                    else
                                    {
                                        command = printFiscal.PrintReciept(emitter, copy, name, headerLines, qrP);
                                    }
                                    printer.Clear();
                                    printer.Append(command);
                                    printer.Append(emitter.PartialCutAfterFeed(10));
                                    printer.PrintDocument();
                                }
                            }
                            else
                            {
                                // Non-VAT path: the same three transports with PrintNonVATReciept
                                // or PrintBuyerNonVATReciept, and no serial retry.
                                if (printerType == "Mrežni" && printerAddress != null && tcpPort != null)
                                {
                                    var emitter = new EPSON();
                                    NetworkPrinter printer = new NetworkPrinter(printerAddress, Int32.Parse(tcpPort));
                                    PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), receipt);
                                    byte[] command = null;
                                    if (receipt.Invoice.Buyer != null)
                                    {
                                        command = printFiscal.PrintBuyerNonVATReciept(emitter, copy, name, headerLines, qrP);
                                    }
                                    else
                                    {
                                        command = printFiscal.PrintNonVATReciept(emitter, copy, name, headerLines, qrP);
                                    }
                                    printer.Write(command);
                                    printer.Write(emitter.PartialCutAfterFeed(10));
                                    printer.Dispose();
                                }
                                else if (printerType == "Serijski" && comPort != null)
                                {
                                    var emitter = new EPSON();
                                    SerialPrinter serial = new SerialPrinter(portName: comPort, baudRate: baudRate);
                                    PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), receipt);
                                    byte[] command = null;
                                    if (receipt.Invoice.Buyer != null)
                                    {
                                        command = printFiscal.PrintBuyerNonVATReciept(emitter, copy, name, headerLines, qrP);
                                    }
                                    else
                                    {
                                        command = printFiscal.PrintNonVATReciept(emitter, copy, name, headerLines, qrP);
                                    }
                                    serial.Write(command);
                                    serial.Write(emitter.PartialCutAfterFeed(10));
                                    Timer disposeTimer = new Timer();
                                    disposeTimer.Interval = 500;
                                    disposeTimer.Start();
                                    disposeTimer.Elapsed += (a, b) =>
                                    {
                                        disposeTimer.Stop();
                                        serial.Dispose();
                                    };
                                }
                                else if (printerType == "USB" && printerName != null)
                                {
                                    var emitter = new EPSON();
                                    Printer printer = new Printer(printerName, "IBM860");
                                    PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), receipt);
                                    byte[] command = null;
                                    if (receipt.Invoice.Buyer != null)
                                    {
                                        command = printFiscal.PrintBuyerNonVATReciept(emitter, copy, name, headerLines, qrP);
                                    }
                                    else
                                    {
                                        command = printFiscal.PrintNonVATReciept(emitter, copy, name, headerLines, qrP);
                                    }
                                    printer.Clear();
                                    printer.Append(command);
                                    printer.Append(emitter.PartialCutAfterFeed(10));
                                    printer.PrintDocument();
                                }
                            }
                            // The print log goes to a file named from the current year and month
                            // without zero-padding, so month 3 gives a name ending "3LOG.txt" and
                            // month 11 one ending "11LOG.txt". A failed write is ignored.
                            try
                            {
                                File.AppendAllText($"{DateTime.Now.Year}{DateTime.Now.Month}LOG.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Print Check no " + receipt.Invoice.InvOrdNum.ToString() + " \n");

                            }
                            catch (Exception r)
                            {

                            }
                            try
                            {
                                App.Log("Printing... end", "Printer", false);
                                // The row to mark is the first whose IKOF equals the invoice's
                                // IIC. If no row matches or SaveChanges fails, the catch logs the
                                // invoice order number to InfoCheckDebug.txt and the method still
                                // returns true, so a printed receipt can stay unmarked.
                                var fr = db.fiscRequests.Where(a => a.IKOF == receipt.Invoice.IIC).FirstOrDefault();
                                fr.PRINTED = true;
                                App.Log("Printing... printed", "Printer", false);
                                db.SaveChanges();
                            }
                            catch (Exception e)
                            {
                                try
                                {
                                    File.AppendAllText($"InfoCheckDebug.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + "Couldnt save requestuid " + receipt.Invoice.InvOrdNum.ToString() + "\n");
                                }
                                catch (Exception r) { }
                            }
                        }
                    }
                }
                catch (Exception r)
                {
                    // Any failure while building or sending is appended to PRINTERDEBUG.txt, and
                    // the message box appears only if that log write fails. Either way the method
                    // then returns false.
                    try
                    {
                        File.AppendAllText("PRINTERDEBUG.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss ") + r.Message + "\n");
                    }
                    catch (Exception e)
                    {
                        MessageBox.Show("Greska kod stampe.");
                    }
                    return false;
                }
            }
            return true;
        }
        /// <summary>
        /// Loads every row whose ORG equals id in a short-lived context, which is disposed before
        /// printing starts. It then prints PrintFiscal.OrdersSoFar for those rows with the usual
        /// transport dispatch and partial cut. Nothing is marked PRINTED, and transport errors
        /// propagate to the caller.
        /// </summary>
        internal static void PrintOrders(string id)
        {
            List<FiscalRequest> orders;
            using (FiscalContext db = new FiscalContext())
            {
                orders = db.fiscRequests.Where(a => a.ORG == id).ToList();
            }
            if (printerType == "Mrežni" && printerAddress != null && tcpPort != null)
            {
                var emitter = new EPSON();
                NetworkPrinter printer = new NetworkPrinter(printerAddress, Int32.Parse(tcpPort));
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                byte[] command = printFiscal.OrdersSoFar(emitter, orders);
                printer.Write(command);
                printer.Write(emitter.PartialCutAfterFeed(10));
                printer.Dispose();
            }
            else if (printerType == "Serijski" && comPort != null)
            {
                var emitter = new EPSON();
                SerialPrinter serial = new SerialPrinter(portName: comPort, baudRate: baudRate);
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                byte[] command = null;
                command = printFiscal.OrdersSoFar(emitter, orders);
                serial.Write(command);
                serial.Write(emitter.PartialCutAfterFeed(10));
                Timer disposeTimer = new Timer();
                disposeTimer.Interval = 500;
                disposeTimer.Start();
                disposeTimer.Elapsed += (a, b) =>
                {
                    disposeTimer.Stop();
                    serial.Dispose();
                };
            }
            else if (printerType == "USB" && printerName != null)
            {
                var emitter = new EPSON();
                Printer printer = new Printer(printerName, "IBM860");
                PrintFiscal printFiscal = new PrintFiscal(Int32.Parse(paperWidth), null);
                byte[] command = null;
                command = printFiscal.OrdersSoFar(emitter, orders);
                printer.Clear();
                printer.Append(command);
                printer.Append(emitter.PartialCutAfterFeed(10));
                printer.PrintDocument();
            }
        }
    }
}
