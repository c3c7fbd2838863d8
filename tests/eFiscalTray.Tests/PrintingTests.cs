// Receipt printing: PrinterSettings.Set / PrintReceipt / PrintRecentOrders with PrintFiscal layouts,
// the printer being a TcpListener on 127.0.0.1. Rows: settings of ENU 7001-7002, requests of ENU code prnt7000.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using Xunit;
using ZXing;
using ZXing.Common;
using ZXing.QrCode;

namespace eFiscalTray.Tests
{
    /// <summary>
    /// xUnit makes a new instance for each test, so every test gets its own listener on a free
    /// loopback port. The constructor clears leftover rows before listening, and Dispose stops the
    /// listener and clears the rows again.
    /// </summary>
    public class PrintingTests : IDisposable
    {
        /// <summary>
        /// Used as both the invoice's TCRCode and the row's ENUCODE. The literal in Cleanup must
        /// stay equal to it, or request rows pile up between runs.
        /// </summary>
        const string EnuCode = "prnt7000";
        /// <summary>
        /// Port 0 lets the operating system choose a free port, which Port reads back once the
        /// listener has started.
        /// </summary>
        readonly TcpListener printer = new TcpListener(IPAddress.Loopback, 0);

        public PrintingTests()
        {
            // Clearing before the test also removes rows left by a run that stopped before
            // Dispose.
            Cleanup();
            printer.Start();
        }

        public void Dispose()
        {
            printer.Stop();
            Cleanup();
        }

        static void Cleanup()
        {
            using (var db = new FiscalContext())
            {
                // The range 7000–7099 covers both ENUs that Station writes, 7001 and 7002.
                db.Database.ExecuteSqlCommand("delete from settings where enu between 7000 and 7099");
                db.Database.ExecuteSqlCommand("delete from fiscalrequests where enucode = 'prnt7000'");
            }
        }

        /// <summary>Settings rows of an ENU whose network printer is 127.0.0.1:port (with a comPort, its serial printer
        /// there and no IP address), then App and printer set as at start-up.</summary>
        static void Station(int enu, int port, bool inVAT, string comPort = "")
        {
            using (var db = new FiscalContext())
            {
                foreach (var s in new[] {
                    new[] { "Stampaci", "PrinterType", comPort == "" ? "Mrežni" : "Serijski" }, new[] { "Stampaci", "IPAdress", comPort == "" ? "127.0.0.1" : "" },
                    new[] { "Stampaci", "TCPPort", port.ToString() }, new[] { "Stampaci", "ComPort", comPort }, new[] { "Stampaci", "BaudRate", "" },
                    new[] { "Stampaci", "PaperWidth", "42" }, new[] { "Stampaci", "Name", "" },
                    new[] { "ENU", "InVAT", inVAT.ToString() }, new[] { "Objekat", "NameO", "Restoran Test" } })
                    db.fiscSettings.Add(new Setting { TYPE = s[0], KEY = s[1], VALUE = s[2], ENU = enu });
                // The rows are saved before App.Set and PrinterSettings.Set run, which follow in
                // start-up order once App.id names this ENU.
                db.SaveChanges();
            }
            App.id = enu;
            App.Set(false);
            PrinterSettings.Set();
        }

        /// <summary>A registered invoice: its request row with IKOF and FIC, the request stored as XML.</summary>
        static FiscalRequest Registered(bool buyer, string storno_ref = null, params InvoiceItemType[] more)
        {
            // A fresh 32-character uppercase hex IIC for each invoice. The same value goes into
            // the URL, Invoice.IIC and the row's IKOF, so one invoice's text and QR code can be
            // told from another's.
            string iic = Guid.NewGuid().ToString("N").ToUpper();
            // The figures agree with each other: items 3.00 + 4.00 = 7.00; bases 3.00/1.21 ≈ 2.48
            // and 4.00/1.07 ≈ 3.74, summing to 6.22; VAT 0.52 + 0.26 = 0.78.
            var r = new RegisterInvoiceRequest
            {
                URL = "https://verify.test/ic/#/verify?iic=" + iic + "&tin=02999999&ord=17&prc=7.00",
                Invoice = new InvoiceType
                {
                    Seller = new SellerType { IDNum = "02999999", Name = "Prodavac Test d.o.o.", Address = "Njegoseva 1", Town = "Podgorica" },
                    Buyer = buyer ? new BuyerType { IDNum = "03111111", Name = "Kupac Test d.o.o.", Address = "Bulevar 2", Town = "Budva" } : null,
                    Items = new[] {
                        new InvoiceItemType { N = "Espresso", C = "101", Q = 2, UPA = 1.50m, PB = 2.48m, VR = 21, VRSpecified = true, VA = 0.52m, VASpecified = true, PA = 3.00m },
                        new InvoiceItemType { N = "Supa dana", C = "205", Q = 1, UPA = 4.00m, PB = 3.74m, VR = 7, VRSpecified = true, VA = 0.26m, VASpecified = true, PA = 4.00m } }.Concat(more).ToArray(),
                    SameTaxes = new[] {
                        new SameTaxType { NumOfItems = 1, VATRate = 21, VATRateSpecified = true, PriceBefVAT = 2.48m, VATAmt = 0.52m, VATAmtSpecified = true },
                        new SameTaxType { NumOfItems = 1, VATRate = 7, VATRateSpecified = true, PriceBefVAT = 3.74m, VATAmt = 0.26m, VATAmtSpecified = true } },
                    PayMethods = new[] { new PayMethodType { Type = PaymentMethodTypeSType.BANKNOTE, Amt = 7.00m } },
                    TotPrice = 7.00m, TotPriceWoVAT = 6.22m, TotVATAmt = 0.78m, TotVATAmtSpecified = true,
                    IIC = iic, InvOrdNum = 17, InvNum = "bu123ab/17/2024/tc456cd", TCRCode = EnuCode,
                    BusinUnitCode = "bu123ab", OperatorCode = "op123", IssueDateTime = DateTime.Now
                }
            };
            var xml = new StringWriter();
            // The request is stored as XML because Print reads it back through the same
            // serializer.
            new XmlSerializer(typeof(RegisterInvoiceRequest)).Serialize(xml, r);
            using (var db = new FiscalContext())
            {
                // A non-null storno_ref also sets ORDERS, which is how the order tests create
                // backlog rows. PRINTED starts false so each test can see it change.
                var row = db.fiscRequests.Add(new FiscalRequest
                {
                    IND = "S", ENUCODE = EnuCode, ORG = "t7000", ORGJED = 17, INVNO = 17, IKOF = iic, FIC = Guid.NewGuid().ToString(),
                    STORNO_REF = storno_ref, ORDERS = storno_ref != null, PRINTED = false, AMOUNT = 7.00m, REQUEST = xml.ToString(),
                    USER_NAME = "Marko Markovic", DATUM = DateTime.Now, DATUM_RACUNA = DateTime.Now
                });
                db.SaveChanges();
                // After SaveChanges the returned entity carries its database ID, which Printed
                // looks up.
                return row;
            }
        }

        /// <summary>Reprints the stored request as the program does: XML back to the request, FIC and user from the row.</summary>
        static void Print(FiscalRequest row, bool copy)
        {
            var ri = (RegisterInvoiceRequest)new XmlSerializer(typeof(RegisterInvoiceRequest)).Deserialize(new StringReader(row.REQUEST));
            // FIC and user are not in the serialized invoice; they are copied from the row before
            // printing.
            ri.FIC = row.FIC;
            ri.User = row.USER_NAME;
            PrinterSettings.PrintReceipt(ri, copy);
        }

        /// <summary>Runs the print job and returns what the printer received.</summary>
        byte[] Received(Action job)
        {
            // The accept is started before the job runs so the connection is always taken. CopyTo
            // returns only when the printing side closes its socket, so the result is the whole
            // job.
            var received = Task.Run(() =>
            {
                using (var c = printer.AcceptTcpClient())
                {
                    var ms = new MemoryStream();
                    c.GetStream().CopyTo(ms);
                    return ms.ToArray();
                }
            });
            job();
            // This waits at most 20 seconds; a job that never connects or never closes fails here
            // with the message rather than hanging.
            Assert.True(received.Wait(20000), "nothing reached the printer");
            return received.Result;
        }

        /// <summary>
        /// Valid only after printer.Start, because port 0 is resolved on start.
        /// </summary>
        int Port => ((IPEndPoint)printer.LocalEndpoint).Port;

        static bool? Printed(FiscalRequest row)
        {
            // A new context reads the stored PRINTED value instead of an entity cached earlier.
            using (var db = new FiscalContext())
                return db.fiscRequests.Where(a => a.ID == row.ID).Select(a => a.PRINTED).First();
        }

        /// <summary>The content of the first raster image (GS v 0) in the bytes, read as a QR code.</summary>
        static string QrText(byte[] b)
        {
            // This finds the first GS 'v' '0' sequence. The range ends 8 bytes short of the end so
            // that the header reads below stay inside the array, and First throws if no image is
            // present.
            int i = Enumerable.Range(0, b.Length - 8).First(k => b[k] == 0x1D && b[k + 1] == (byte)'v' && b[k + 2] == (byte)'0');
            // The header after the mode byte is xL xH (bytes per row) and yL yH (rows),
            // little-endian. For example, 0x10 0x00 gives 16 bytes, which is 128 pixels wide.
            int rowBytes = b[i + 4] | b[i + 5] << 8, h = b[i + 6] | b[i + 7] << 8, w = rowBytes * 8;
            var lum = new byte[w * h];
            for (int y = 0; y < h; y++)
                for (int x = 0; x < w; x++)
                    lum[y * w + x] = (b[i + 8 + y * rowBytes + x / 8] & (0x80 >> (x % 8))) != 0 ? (byte)0 : (byte)255;
            var bitmap = new BinaryBitmap(new HybridBinarizer(new RGBLuminanceSource(lum, w, h, RGBLuminanceSource.BitmapFormat.Gray8)));
            return new QRCodeReader().decode(bitmap).Text;
        }

        /// <summary>
        /// "F" gives two decimals with the current culture's separator, so 1.50m gives "1.50" or
        /// "1,50". Callers pass it through Regex.Escape because '.' is a regex metacharacter.
        /// </summary>
        static string F(decimal d) => d.ToString("F");

        [Fact]
        public void RegisteredInvoice_PrintsSellerItemsTotalsTaxesIicFicAndQrCode()
        {
            Station(7001, Port, true);
            var row = Registered(false);
            byte[] bytes = Received(() => Print(row, false));
            string text = Encoding.ASCII.GetString(bytes);

            Assert.Contains("Restoran Test", text);
            Assert.Contains("Prodavac Test d.o.o.", text);
            Assert.Contains("PIB: 02999999", text);
            Assert.Matches(@"Espresso\s+2 x " + Regex.Escape(F(1.50m)) + @"\s+" + Regex.Escape(F(3.00m)), text);
            Assert.Matches(@"Supa dana\s+1 x " + Regex.Escape(F(4.00m)) + @"\s+" + Regex.Escape(F(4.00m)), text);
            Assert.Matches(@"UKUPNO\s+" + Regex.Escape(F(7.00m)), text);
            Assert.Matches(@"GOTOVINA\s+" + Regex.Escape(F(7.00m)), text);
            Assert.Matches(@"21%\s+" + Regex.Escape(F(2.48m)) + @"\s+" + Regex.Escape(F(0.52m)), text);
            Assert.Matches(@"7%\s+" + Regex.Escape(F(3.74m)) + @"\s+" + Regex.Escape(F(0.26m)), text);
            Assert.Matches(@"Ukupno PDV\s+" + Regex.Escape(F(0.78m)), text);
            Assert.Contains("Operator: Marko Markovic", text);
            Assert.Contains("IKOF: " + row.IKOF, text);
            Assert.Contains("JIKR: " + row.FIC, text);
            // The QR code must carry the request's URL exactly, IIC included.
            Assert.Equal("https://verify.test/ic/#/verify?iic=" + row.IKOF + "&tin=02999999&ord=17&prc=7.00", QrText(bytes));
            Assert.DoesNotContain("KOPIJA", text);
            Assert.DoesNotContain("Kupac", text);
            // The job must end with GS V 66 10, the ESC/POS command to feed and then cut.
            Assert.Equal(new byte[] { 0x1D, (byte)'V', 66, 10 }, bytes.Skip(bytes.Length - 4));
            // PRINTED is set only after a job has been sent.
            Assert.True(Printed(row));
        }

        [Fact]
        public void CopyOfNonVatInvoiceWithBuyer_IsMarkedCopy_HasBuyerBlock_NoTaxGroups()
        {
            // ENU 7002 is set up as not in the VAT system, and the invoice has a buyer and is
            // printed as a copy.
            Station(7002, Port, false);
            var row = Registered(true);
            string text = Encoding.ASCII.GetString(Received(() => Print(row, true)));

            Assert.Contains("KOPIJA", text);
            Assert.Contains("Kopija racuna", text);
            Assert.Contains("Kupac: Kupac Test d.o.o.", text);
            Assert.Contains("PIB/ID kupca: 03111111", text);
            Assert.Contains("nije u sistemu PDV", text);
            Assert.DoesNotContain("21%", text);
            Assert.DoesNotContain("Ukupno PDV", text);
            Assert.Contains("JIKR: " + row.FIC, text);
        }

        [Fact]
        public void NoPrinterListening_ErrorGoesToPrinterDebug_RowStaysUnprinted()
        {
            int port = Port;
            // The port is read first, then the listener is stopped, so connections to that port
            // are refused.
            printer.Stop();
            Station(7001, port, true);
            var row = Registered(false);
            // PRINTERDEBUG.txt is resolved against the working directory. The length is measured
            // so the test can check that something was appended, even when the file already
            // existed.
            long before = File.Exists("PRINTERDEBUG.txt") ? new FileInfo("PRINTERDEBUG.txt").Length : 0;

            Print(row, false);

            Assert.True(new FileInfo("PRINTERDEBUG.txt").Length > before);
            Assert.False(Printed(row));

            // An order row (ORDERS true) tests the backlog path against the same dead printer.
            var order = Registered(false, "ORDER");
            PrinterSettings.PrintRecentOrders(EnuCode);
            Assert.False(Printed(order));
            Assert.False(PrinterSettings.PrintBarcode("4001234", "101"));

            // The serial variant names a port path that cannot be opened; the network address is
            // empty.
            Station(7002, port, true, "/nonexistent/ttyS0");
            Print(row, false);
            Assert.False(Printed(row));
            Assert.False(PrinterSettings.PrintBarcode("4001234", "101"));
        }

        [Fact]
        public void FidelioReceipt_FractionalQuantityLineAndTotal_VatSummedPerRate()
        {
            Station(7001, Port, true);
            // The extra item is 0.5 × 4.00 = 2.00, while the SameTaxes and TotPrice of Registered
            // stay at 7.00 and 3.74. The expected 9.00 total and the 7% base 3.74 + 1.87 = 5.61
            // with VAT 0.26 + 0.13 = 0.39 therefore have to come from the items themselves.
            var row = Registered(false, null, new InvoiceItemType { N = "Sir", C = "301", Q = 0.5, UPA = 4.00m, PB = 1.87m, VR = 7, VRSpecified = true, VA = 0.13m, VASpecified = true, PA = 2.00m });
            // This printer is given only the IKOF and loads the stored request by itself.
            string text = Encoding.ASCII.GetString(Received(() => eFiscalTray.Fiscalization.PrintingReceiptFidelio.Print(row.IKOF)));

            Assert.Matches(@"Sir\s+" + Regex.Escape(F(2.00m)), text);
            Assert.Matches(@"UKUPNO\s+" + Regex.Escape(F(9.00m)), text);
            Assert.Matches(@"7%\s+" + Regex.Escape(F(5.61m)) + @"\s+" + Regex.Escape(F(0.39m)), text);
        }

        [Fact]
        public void UnprintedOrderBacklog_PrintsWithItsFic()
        {
            Station(7001, Port, true);
            // An order row that is left unprinted is what PrintRecentOrders picks up.
            var row = Registered(false, "ORDER");
            string text = Encoding.ASCII.GetString(Received(() => PrinterSettings.PrintRecentOrders(EnuCode)));

            Assert.Contains("IKOF: " + row.IKOF, text);
            Assert.Contains("JIKR: " + row.FIC, text);
            Assert.True(Printed(row));
        }
    }
}
