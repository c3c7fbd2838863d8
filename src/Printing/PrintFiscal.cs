using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using ESCPOS_NET.Emitters;
using ESCPOS_NET.Utilities;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;

namespace eFiscalTray.Printing
{
    /// <summary>
    /// Builds the ESC/POS byte stream of a fiscal receipt and of the register's slips (unfiscalized
    /// list, operators, sold items, journal, storno list, barcode, orders); every line is laid out to
    /// _paperWidth characters, split into halves or thirds. The slips take no receipt (null).
    /// </summary>
    public class PrintFiscal
    {
        private int _paperWidth;
        private RegisterInvoiceRequest _requestInvoice;

        public PrintFiscal(int paperWidth, RegisterInvoiceRequest requestInvoice)
        {
            _paperWidth = paperWidth;
            _requestInvoice = requestInvoice;
        }

        private string TwoColumns(string left, string right)
        {
            if (left.Length > _paperWidth / 2)
                left = left.Substring(0, _paperWidth / 2);
            return left.PadRight(_paperWidth / 2) + right.PadLeft(_paperWidth / 2 + _paperWidth % 2);
        }

        private string ThreeColumns(string left, string middle, string right)
        {
            return left.PadRight(_paperWidth / 3) + middle.PadLeft(_paperWidth / 3) + right.PadLeft(_paperWidth / 3 + _paperWidth % 3);
        }

        private string PrintDotLine()
        {
            return new string('-', _paperWidth);
        }

        /// <summary>
        /// Two lines per item: the name (cut to the paper width), then quantity x unit price with
        /// the line total (PA, price after VAT) right-aligned.
        /// </summary>
        private List<String> GetItems()
        {
            List<String> items = new List<string>();
            foreach (InvoiceItemType item in _requestInvoice.Invoice.Items)
            {
                items.Add(item.N.Length > _paperWidth ? item.N.Substring(0, _paperWidth) : item.N);
                items.Add(TwoColumns("  " + ((decimal)item.Q).ToString("0.###") + " x " + item.UPA.ToString("F"), item.PA.ToString("F")));
            }
            return items;
        }

        /// <summary>
        /// One line per tax group of the invoice (SameTaxes): rate, base and VAT amount in thirds.
        /// </summary>
        private List<String> GetTaxes()
        {
            List<string> taxes = new List<string>();
            if (_requestInvoice.Invoice.SameTaxes == null)
                return taxes;
            foreach (SameTaxType tax in _requestInvoice.Invoice.SameTaxes)
            {
                taxes.Add(ThreeColumns(tax.VATRate.ToString("0.##") + "%", tax.PriceBefVAT.ToString("F"), tax.VATAmt.ToString("F")));
            }
            return taxes;
        }

        /// <summary>
        /// Method names as the register's reports print them; a type not listed there prints
        /// under its schema name.
        /// </summary>
        private List<string> GetPayMethods()
        {
            List<string> items = new List<string>();
            foreach (PayMethodType payMethod in _requestInvoice.Invoice.PayMethods ?? new PayMethodType[0])
            {
                string label = payMethod.Type.ToString();
                switch (payMethod.Type)
                {
                    case PaymentMethodTypeSType.BANKNOTE:
                        label = "GOTOVINA";
                        break;
                    case PaymentMethodTypeSType.CARD:
                        label = "KARTICA";
                        break;
                    case PaymentMethodTypeSType.ACCOUNT:
                        label = "VIRMAN";
                        break;
                    case PaymentMethodTypeSType.ORDER:
                        label = "KREDIT/ORDER";
                        break;
                    case PaymentMethodTypeSType.ADVANCE:
                        label = "AVANS";
                        break;
                }
                items.Add(TwoColumns(label, payMethod.Amt.ToString("F")));
            }
            return items;
        }

        /// <summary>
        /// The premises lines (headerLines: name, town, address of the object) first, then the
        /// seller: a ';' in its name splits it into two lines, as on the Fidelio receipt.
        /// </summary>
        private string[] getHeaderLines(string headerLines)
        {
            List<string> lines = new List<string>();
            if (!string.IsNullOrWhiteSpace(headerLines))
                lines.AddRange(headerLines.Split('\n'));
            SellerType seller = _requestInvoice.Invoice.Seller;
            lines.AddRange(seller.Name.Split(new[] { ';' }, 2));
            lines.Add(seller.Address);
            lines.Add(seller.Town);
            return lines.Where(l => !string.IsNullOrEmpty(l)).ToArray();
        }

        private string GetDateTime()
        {
            return _requestInvoice.Invoice.IssueDateTime.ToString("dd-MM-yyyy HH:mm:ss");
        }

        /// <summary>
        /// The user name stored with the request is preferred; the invoice operator code is used
        /// only when it is null or empty.
        /// </summary>
        private string GetOperator()
        {
            if (string.IsNullOrEmpty(_requestInvoice.User))
            {
                return _requestInvoice.Invoice.OperatorCode;
            }
            else
            {
                return _requestInvoice.User;
            }
        }

        private List<string> GetBuyer()
        {
            BuyerType buyer = _requestInvoice.Invoice.Buyer;
            List<string> lines = new List<string>();
            lines.Add("Kupac: " + buyer.Name);
            lines.Add("PIB/ID kupca: " + buyer.IDNum);
            if (!string.IsNullOrEmpty(buyer.Address))
                lines.Add(buyer.Address);
            if (!string.IsNullOrEmpty(buyer.Town))
                lines.Add(buyer.Town);
            return lines;
        }

        /// <summary>
        /// Renders the verification URL as a QR bitmap at error correction level M, 6 pixels per
        /// module, and returns it as BMP bytes for PrintImage.
        /// </summary>
        private byte[] getQRCode()
        {
            var qrGenerator = new QRCoder.QRCodeGenerator();
            var qrCodeData = qrGenerator.CreateQrCode(_requestInvoice.URL, QRCoder.QRCodeGenerator.ECCLevel.M);
            var qRCode = new QRCoder.QRCode(qrCodeData);
            var qr = qRCode.GetGraphic(6);
            using (MemoryStream memoryStream = new MemoryStream())
            {
                qr.Save(memoryStream, System.Drawing.Imaging.ImageFormat.Bmp);
                return memoryStream.ToArray();
            }
        }

        /// <summary>A block of the receipt: its column heads, then its lines between dashed lines.</summary>
        private byte[] Table(ICommandEmitter e, string heads, List<string> lines)
        {
            return ByteSplicer.Combine(
                e.PrintLine(heads),
                e.PrintLine(PrintDotLine()),
                e.PrintLine(String.Join("\n", lines)),
                e.PrintLine(PrintDotLine()));
        }

        /// <summary>
        /// The whole fiscal receipt. buyer adds the buyer block, vat the tax groups and the VAT
        /// totals (otherwise the issuer is printed as outside VAT). qrP (a printer whose name holds
        /// "QRP") lets the printer draw the QR code itself instead of receiving it as an image.
        /// </summary>
        private byte[] Receipt(ICommandEmitter e, bool copy, string name, string headerLines, bool qrP, bool buyer, bool vat)
        {
            InvoiceType inv = _requestInvoice.Invoice;
            List<byte[]> b = new List<byte[]>();
            b.Add(e.CenterAlign());
            if (copy)
            {
                b.Add(e.SetStyles(PrintStyle.Bold | PrintStyle.DoubleHeight));
                b.Add(e.PrintLine("KOPIJA"));
                b.Add(e.SetStyles(PrintStyle.None));
            }
            b.Add(e.PrintLine(String.Join("\n", getHeaderLines(headerLines))));
            b.Add(e.PrintLine("PIB: " + inv.Seller.IDNum));
            b.Add(e.FeedLines(1));
            b.Add(e.LeftAlign());
            b.Add(e.PrintLine("ENU: " + name + " (" + inv.TCRCode + ")"));
            b.Add(e.PrintLine("PJ: " + inv.BusinUnitCode));
            b.Add(e.PrintLine("Broj racuna: " + inv.InvNum));
            b.Add(e.PrintLine("Datum i vrijeme: " + GetDateTime()));
            b.Add(e.PrintLine("Operator: " + GetOperator()));
            if (buyer)
            {
                b.Add(e.PrintLine(PrintDotLine()));
                b.Add(e.PrintLine(String.Join("\n", GetBuyer())));
            }
            b.Add(e.FeedLines(1));

            b.Add(Table(e, TwoColumns("Artikal", "Iznos"), GetItems()));
            b.Add(e.SetStyles(PrintStyle.Bold));
            b.Add(e.PrintLine(TwoColumns("UKUPNO", inv.TotPrice.ToString("F"))));
            b.Add(e.SetStyles(PrintStyle.None));
            b.Add(e.FeedLines(1));

            b.Add(Table(e, TwoColumns("Vrsta placanja", "Iznos"), GetPayMethods()));
            b.Add(e.FeedLines(1));

            if (vat)
            {
                b.Add(Table(e, ThreeColumns("Stopa", "Osnovica", "PDV"), GetTaxes()));
                b.Add(e.PrintLine(TwoColumns("Ukupno bez PDV", inv.TotPriceWoVAT.ToString("F"))));
                b.Add(e.PrintLine(TwoColumns("Ukupno PDV", inv.TotVATAmt.ToString("F"))));
            }
            else
            {
                b.Add(e.PrintLine("Izdavalac nije u sistemu PDV-a."));
            }
            b.Add(e.FeedLines(1));

            if (copy)
            {
                b.Add(e.SetStyles(PrintStyle.Bold | PrintStyle.DoubleHeight));
                b.Add(e.PrintLine("Kopija racuna, molimo provjerite racun."));
                b.Add(e.SetStyles(PrintStyle.None));
                b.Add(e.FeedLines(1));
            }

            b.Add(e.CenterAlign());
            b.Add(qrP ? e.PrintQRCode(_requestInvoice.URL) : e.PrintImage(getQRCode(), true, -1, 1));
            b.Add(e.FeedLines(1));
            b.Add(e.PrintLine("IKOF: " + inv.IIC));
            b.Add(e.PrintLine("JIKR: " + _requestInvoice.FIC));
            return ByteSplicer.Combine(b.ToArray());
        }

        /// <summary>
        /// Builds the whole receipt as one byte array; the caller sends it and adds the paper cut.
        /// </summary>
        public byte[] PrintReciept(ICommandEmitter e, bool copy, string name, string headerLines, bool qrP = false)
        {
            return Receipt(e, copy, name, headerLines, qrP, false, true);
        }

        public byte[] PrintBuyerReciept(ICommandEmitter e, bool copy, string name, string headerLines, bool qrP = false)
        {
            return Receipt(e, copy, name, headerLines, qrP, true, true);
        }

        public byte[] PrintNonVATReciept(ICommandEmitter e, bool copy, string name, string headerLines, bool qrP = false)
        {
            return Receipt(e, copy, name, headerLines, qrP, false, false);
        }

        public byte[] PrintBuyerNonVATReciept(ICommandEmitter e, bool copy, string name, string headerLines, bool qrP = false)
        {
            return Receipt(e, copy, name, headerLines, qrP, true, false);
        }

        /// <summary>Title of a slip: bold, centred, then a dashed line.</summary>
        private byte[] Title(ICommandEmitter e, string title)
        {
            return ByteSplicer.Combine(
                e.CenterAlign(),
                e.SetStyles(PrintStyle.Bold),
                e.PrintLine(title),
                e.SetStyles(PrintStyle.None),
                e.LeftAlign(),
                e.PrintLine(PrintDotLine()));
        }

        /// <summary>
        /// A request row as one line: bill number (ORGJED, else INVNO), issue date and amount.
        /// </summary>
        private string RequestLine(FiscalRequest r)
        {
            return ThreeColumns((r.ORGJED ?? r.INVNO).ToString(), r.DATUM_RACUNA.ToString("dd-MM-yy HH:mm"), (r.AMOUNT ?? 0).ToString("F"));
        }

        /// <summary>The closing line of a request list: how many requests, and the sum of their amounts.</summary>
        private string CountTotal(List<FiscalRequest> requests)
        {
            return TwoColumns("UKUPNO (" + requests.Count + ")", requests.Sum(a => a.AMOUNT ?? 0).ToString("F"));
        }

        private byte[] RequestList(ICommandEmitter e, List<FiscalRequest> requests)
        {
            return ByteSplicer.Combine(
                e.PrintLine(ThreeColumns("Racun", "Datum", "Iznos")),
                e.PrintLine(String.Join("\n", requests.Select(RequestLine))),
                e.PrintLine(PrintDotLine()),
                e.PrintLine(CountTotal(requests)),
                e.FeedLines(1));
        }

        /// <summary>
        /// The register's requests still without a FIC, then the orders not yet summarized.
        /// </summary>
        public byte[] PrintUnfiscalized(ICommandEmitter e, bool copy, string enuCode, List<FiscalRequest> unfiscalized, List<FiscalRequest> unsummarized)
        {
            return ByteSplicer.Combine(
                e.CenterAlign(),
                e.PrintLine(copy ? "KOPIJA" : ""),
                e.PrintLine("ENU: " + enuCode),
                e.PrintLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss")),
                Title(e, "NEFISKALIZOVANI RACUNI"),
                RequestList(e, unfiscalized),
                Title(e, "NESUMARIZOVANI RACUNI"),
                RequestList(e, unsummarized));
        }

        /// <summary>
        /// Number of receipts and turnover per operator: from the deserialized requests when they
        /// are given, otherwise from the stored rows (USER_NAME, AMOUNT).
        /// </summary>
        public byte[] OperatorsSummary(ICommandEmitter e, List<RegisterInvoiceRequest> requests, List<FiscalRequest> fRequests)
        {
            var operators = requests != null
                ? requests.GroupBy(a => string.IsNullOrEmpty(a.User) ? a.Invoice.OperatorCode : a.User).Select(g => new { Name = g.Key, Count = g.Count(), Amount = g.Sum(a => a.Invoice.TotPrice) })
                : fRequests.GroupBy(a => a.USER_NAME).Select(g => new { Name = g.Key, Count = g.Count(), Amount = g.Sum(a => a.AMOUNT ?? 0) });
            return ByteSplicer.Combine(
                Title(e, "PROMET PO OPERATERIMA"),
                e.PrintLine(ThreeColumns("Operater", "Racuna", "Iznos")),
                e.PrintLine(String.Join("\n", operators.OrderBy(a => a.Name).Select(a => ThreeColumns(a.Name ?? "", a.Count.ToString(), a.Amount.ToString("F"))))),
                e.PrintLine(PrintDotLine()),
                e.PrintLine(TwoColumns("UKUPNO", operators.Sum(a => a.Amount).ToString("F"))),
                e.PrintLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss")));
        }

        /// <summary>
        /// Sold quantity and amount per article (name and code), largest amount first.
        /// </summary>
        public byte[] PrintSoldItems(ICommandEmitter e, List<InvoiceItemType> allItems)
        {
            var sold = allItems.GroupBy(a => new { a.N, a.C }).Select(g => new { g.Key.N, Q = g.Sum(a => (decimal)a.Q), PA = g.Sum(a => a.PA) }).OrderByDescending(a => a.PA).ToList();
            return ByteSplicer.Combine(
                Title(e, "PRODATI ARTIKLI"),
                e.PrintLine(String.Join("\n", sold.Select(a => TwoColumns(a.N, a.Q.ToString("0.###") + "  " + a.PA.ToString("F"))))),
                e.PrintLine(PrintDotLine()),
                e.PrintLine(TwoColumns("UKUPNO", sold.Sum(a => a.PA).ToString("F"))),
                e.PrintLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss")));
        }

        /// <summary>
        /// Every request of the period with its IKOF and JIKR, then the total.
        /// </summary>
        public byte[] ElectronicJournal(ICommandEmitter e, List<FiscalRequest> fRequests, DateTime from, DateTime to)
        {
            List<string> lines = new List<string>();
            foreach (FiscalRequest r in fRequests.OrderBy(a => a.DATUM_RACUNA))
            {
                lines.Add(RequestLine(r));
                lines.Add("IKOF: " + r.IKOF);
                lines.Add("JIKR: " + r.FIC);
                lines.Add(PrintDotLine());
            }
            return ByteSplicer.Combine(
                Title(e, "ELEKTRONSKI ZURNAL"),
                e.PrintLine("Od: " + from.ToString("dd-MM-yyyy HH:mm") + "  Do: " + to.ToString("dd-MM-yyyy HH:mm")),
                e.PrintLine(PrintDotLine()),
                e.PrintLine(String.Join("\n", lines)),
                e.PrintLine(CountTotal(fRequests)));
        }

        /// <summary>
        /// The storno requests: bill, date and amount, with the IKOF of each.
        /// </summary>
        public byte[] StornoChecks(ICommandEmitter e, List<FiscalRequest> fRequests)
        {
            return ByteSplicer.Combine(
                Title(e, "STORNIRANI RACUNI"),
                e.PrintLine(String.Join("\n", fRequests.Select(a => RequestLine(a) + "\nIKOF: " + a.IKOF))),
                e.PrintLine(PrintDotLine()),
                e.PrintLine(CountTotal(fRequests)));
        }

        /// <summary>
        /// The room, then the barcode (CODE128) with its text under it.
        /// </summary>
        public byte[] PrintBarcode(ICommandEmitter e, string barcode, string room)
        {
            return ByteSplicer.Combine(
                e.CenterAlign(),
                e.SetStyles(PrintStyle.Bold | PrintStyle.DoubleHeight),
                e.PrintLine("Soba: " + room),
                e.SetStyles(PrintStyle.None),
                e.FeedLines(1),
                e.PrintBarcode(BarcodeType.CODE128, barcode),
                e.PrintLine(barcode));
        }

        /// <summary>
        /// The orders of one check so far, with their total.
        /// </summary>
        public byte[] OrdersSoFar(ICommandEmitter e, List<FiscalRequest> orders)
        {
            return ByteSplicer.Combine(
                Title(e, "ORDERI"),
                RequestList(e, orders),
                e.PrintLine(DateTime.Now.ToString("dd-MM-yyyy HH:mm:ss")));
        }
    }
}
