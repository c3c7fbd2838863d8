/*
 * Renders a RegisterInvoiceRequest as a fixed-width text receipt and returns it as one ESC/POS
 * byte array. Each helper formats one section (seller header, items, total, payments, tax rates)
 * into strings whose columns are sized from the paper width in characters. PrintReciept then
 * splices these with the emitter's alignment, style, feed and image commands in print order. The
 * invoice is held in a field set by the constructor or setInvoice, so one instance can render
 * several invoices at the same width. A QR code of the request URL and the IKOF and JIKR lines
 * close the receipt.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ESCPOS_NET;
using ESCPOS_NET.Emitters;
using eFiscal.Shared.FiscalService;
using ESCPOS_NET.Utilities;
using System.Xml.Serialization;
using Oracle.ManagedDataAccess.Client;
using System.Data;
using System.IO;

namespace eFiscalTray.Printing
{
    public class PrintFiscalFidelio
    {
        /// <summary>
        /// Characters per printed line. Every column split, the dashed separators and the item-name
        /// cutoff derive from it.
        /// </summary>
        private int _paperWidth;
        private RegisterInvoiceRequest _requestInvoice;

        public PrintFiscalFidelio(int paperWidth, RegisterInvoiceRequest requestInvoice)
        {
            _paperWidth = paperWidth;
            _requestInvoice = requestInvoice;
        }
        public void setInvoice(RegisterInvoiceRequest requestInvoice)
        {
            _requestInvoice = requestInvoice;
        }

        private List<String> GetItems()
        {
            List<String> items = new List<string>();
            foreach (InvoiceItemType item in _requestInvoice.Invoice.Items)
            {
                // Names longer than half the width are cut to that half, so the name column never
                // overflows. At width 32, a 20-character name keeps its first 16 characters.
                string name = item.N.Length > _paperWidth / 2 ? item.N.Substring(0, _paperWidth / 2) : item.N;
                // The quantity keeps its fractional part: Q 2.5 at UPA 4.00 prints 10.00.
                string total = ((decimal)item.Q * item.UPA).ToString("F");
                // The amount column takes the other half plus the odd character: width 32 gives 16
                // and 16, width 33 gives 16 and 17. PadLeft never shortens, so a longer amount
                // pushes the line past the width.
                string line = name.PadRight(_paperWidth / 2) + total.PadLeft((_paperWidth / 2 + _paperWidth % 2));
                items.Add(line);
            }
            return items;
        }

        private List<String> GetTaxes()
        {
            List<string> taxes = new List<string>();

            // One line per distinct VR rate. Vrednost sums the PB of every item at that rate.
            foreach (decimal tax in _requestInvoice.Invoice.Items.Select(x => x.VR).Distinct().ToList())
            {
                string taxClass = tax.ToString() + "%";
                string Vrednost = _requestInvoice.Invoice.Items.Where(x => decimal.Equals(tax, x.VR)).Select(x => x.PB).Sum().ToString();
                // The amount column sums VA over every item with this rate.
                string Porez = _requestInvoice.Invoice.Items.Where(x => decimal.Equals(tax, x.VR)).Select(x => x.VA).Sum().ToString();

                // Three columns of width/3 each, with the last also taking width%3: width 32 gives
                // 10, 10 and 12.
                string taxClassStr = taxClass.PadRight(_paperWidth / 3);
                string vrednostStr = Vrednost.PadLeft(_paperWidth / 3);
                string porezStr = Porez.PadLeft((_paperWidth / 3 + _paperWidth % 3));

                string line = taxClassStr + vrednostStr + porezStr;

                taxes.Add(line);
            }
            return taxes;
        }

        private List<string> GetPayMethods()
        {
            List<string> items = new List<string>();
            foreach (PayMethodType payMethod in _requestInvoice.Invoice.PayMethods)
            {
                string label = "";
                switch (payMethod.Type)
                {
                    // A payment type not listed here keeps an empty label and prints only its
                    // amount.
                    case PaymentMethodTypeSType.BANKNOTE:
                        label = "GOTOVINA";
                        break;
                    case PaymentMethodTypeSType.ACCOUNT:
                        label = "VIRMAN";
                        break;
                    case PaymentMethodTypeSType.CARD:
                        label = "KARTICA";
                        break;
                    case PaymentMethodTypeSType.ORDER:
                        label = "KREDIT/ORDER";
                        break;
                }
                string line = label.PadRight(_paperWidth / 2) + payMethod.Amt.ToString("F").PadLeft(_paperWidth / 2 + _paperWidth % 2);
                items.Add(line);
            }

            return items;
        }

        private string GetDateTime()
        {
            // Uses the clock at print time rather than any time stored on the invoice, so a
            // reprint shows a new time.
            return DateTime.Now.ToString("dd-MM-yyyy-HH:mm:ss");
        }

        /// <summary>
        /// Sums the same Q * UPA as the item lines, so total and item lines agree with each other.
        /// </summary>
        private string GetTotal()
        {
            return "UKUPNO".PadRight(_paperWidth / 2) + _requestInvoice.Invoice.Items.Sum(x => (decimal)x.Q * x.UPA).ToString("F").PadLeft(_paperWidth / 2 + _paperWidth % 2);
        }


        private byte[] getQRCode()
        {
            var qrGenerator = new QRCoder.QRCodeGenerator();
            // The QR encodes the request URL at error-correction level M. GetGraphic(6) draws 6
            // pixels per module, and the bitmap is serialized to BMP bytes for the emitter's
            // PrintImage.
            var qrCodeData = qrGenerator.CreateQrCode(_requestInvoice.URL, QRCoder.QRCodeGenerator.ECCLevel.M);
            var qRCode = new QRCoder.QRCode(qrCodeData);
            var qr = qRCode.GetGraphic(6);
            byte[] bmp = null;
            using (MemoryStream memoryStream = new MemoryStream())
            {

                qr.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                bmp = memoryStream.ToArray();
            }

            return bmp;
        }

        private string getItemsHeaderLine()
        {
            string items = "Artikal";
            string price = "Cijena";
            return items.PadRight(_paperWidth / 2) + price.PadLeft(_paperWidth / 2 + _paperWidth % 2);
        }

        private string getTaxesHeaderLine()
        {
            string taxClass = "Stopa";
            string base_ = "Osnovica";
            string taxAmt = "Iznos";

            return taxClass.PadRight(_paperWidth / 3) + base_.PadLeft(_paperWidth / 3) + taxAmt.PadLeft(_paperWidth / 3 + _paperWidth % 3);
        }

        private string[] getHeaderLines()
        {
            string[] line = null;
            // A ';' in the seller name splits it at its first occurrence into two lines, so
            // "A;B;C" gives "A" and "B;C", followed by address and town for four lines in all.
            // Without a ';' there are three lines.
            if (_requestInvoice.Invoice.Seller.Name.Contains(';'))
            {
                line = new string[4];
                line[0] = _requestInvoice.Invoice.Seller.Name.Substring(0, _requestInvoice.Invoice.Seller.Name.IndexOf(';'));
                line[1] = _requestInvoice.Invoice.Seller.Name.Substring(_requestInvoice.Invoice.Seller.Name.IndexOf(';') + 1);
                line[2] = _requestInvoice.Invoice.Seller.Address;
                line[3] = _requestInvoice.Invoice.Seller.Town;
            }
            else
            {
                line = new string[3];
                line[0] = _requestInvoice.Invoice.Seller.Name;
                line[1] = _requestInvoice.Invoice.Seller.Address;
                line[2] = _requestInvoice.Invoice.Seller.Town;
            }
            return line;
        }

        private string getPayMethodsHeaderLine()
        {
            string payMethods = "Vrsta placanja";
            string total = "Iznos";
            return payMethods.PadRight(_paperWidth / 2) + total.PadLeft(_paperWidth / 2 + _paperWidth % 2);
        }

        private string GetOperator()
        {
            // The User copied in by the caller takes precedence. OperatorCode from the invoice is
            // used only when User is null or empty.
            if (string.IsNullOrEmpty(_requestInvoice.User))
            {
                return _requestInvoice.Invoice.OperatorCode;
            }
            else
            {
                return _requestInvoice.User;
            }

        }

        private string PrintDotLine()
        {
            string dots = "";
            for (int i = 0; i < _paperWidth; i++)
            {
                dots += "-";
            }

            return dots;
        }


        public byte[] PrintReciept(ICommandEmitter e, bool copy)
        {
            // Order matters because alignment and styles persist on the printer until changed.
            // Each bold or double-height block is therefore closed with PrintStyle.None, and the
            // final CenterAlign keeps the QR and code lines centred. Joined sections end with an
            // explicit "\n" because String.Join adds none after the last line. With copy set to
            // false, the copy notice prints as an empty line.
            return ByteSplicer.Combine(
            e.CenterAlign(),
            e.Print(String.Join("\n", getHeaderLines())),
            e.Print("\n"),
            e.PrintLine("PIB: " + _requestInvoice.Invoice.Seller.IDNum),
            e.FeedLines(1),
            e.LeftAlign(),
            e.PrintLine("Datum i vrijeme: " + GetDateTime()),
            e.PrintLine("Broj racuna: " + _requestInvoice.Invoice.InvOrdNum),
            e.PrintLine("Operator: " + GetOperator()),
            e.FeedLines(1),

            e.PrintLine(getItemsHeaderLine()),
            e.PrintLine(PrintDotLine()),
            e.Print(String.Join("\n", GetItems().ToArray())),
            e.Print("\n"),
            e.PrintLine(PrintDotLine()),
            e.SetStyles(PrintStyle.Bold),
            e.PrintLine(GetTotal()),
            e.SetStyles(PrintStyle.None),

            e.FeedLines(1),
            e.PrintLine(getPayMethodsHeaderLine()),
            e.PrintLine(PrintDotLine()),
            e.SetStyles(PrintStyle.Bold | PrintStyle.DoubleHeight),
            e.Print(String.Join("\n", GetPayMethods().ToArray())),
            e.SetStyles(PrintStyle.None),

            e.PrintLine(PrintDotLine()),

            e.FeedLines(1),

            e.PrintLine(getTaxesHeaderLine()),
            e.PrintLine(PrintDotLine()),
            e.Print(String.Join("\n", GetTaxes().ToArray())),
            e.Print("\n"),
            e.PrintLine(PrintDotLine()),

            e.FeedLines(1),
            e.SetStyles(PrintStyle.Bold | PrintStyle.DoubleHeight),
            e.PrintLine(copy ? "Kopija racuna, molimo provjerite racun." : ""),
            e.SetStyles(PrintStyle.None),


            e.FeedLines(1),

            e.CenterAlign(),
            e.PrintImage(getQRCode(), true, -1, 1),
            e.FeedLines(1),
            e.PrintLine("IKOF: " + _requestInvoice.Invoice.IIC),
            e.PrintLine("JIKR: " + _requestInvoice.FIC)
          );
        }
    }
}
