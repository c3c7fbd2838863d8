// Stand-in for ESCPOS_NET.Emitters (the ESC/POS command emitter of the ESCPOS_NET library):
// each call returns the ESC/POS bytes of one command, to be joined and sent to a printer.
using System;
using System.Drawing;
using System.IO;
using System.Text;

namespace ESCPOS_NET.Emitters
{
    /// <summary>Print modes; the values are the bits of ESC ! n.</summary>
    [Flags]
    public enum PrintStyle
    {
        None = 0,
        Bold = 0x08,
        DoubleHeight = 0x10,
        DoubleWidth = 0x20
    }

    /// <summary>Barcode symbologies; the values are m of GS k m n.</summary>
    public enum BarcodeType
    {
        CODE128 = 73
    }

    public interface ICommandEmitter
    {
        byte[] LeftAlign();
        byte[] CenterAlign();
        byte[] SetStyles(PrintStyle style);
        byte[] Print(string text);
        byte[] PrintLine(string text);
        byte[] FeedLines(int lineCount);
        byte[] FullCut();
        byte[] PartialCutAfterFeed(int lineCount);
        byte[] PrintImage(byte[] image, bool isHiDPI, int maxWidth, int color);
        byte[] PrintBarcode(BarcodeType type, string barcode);
        byte[] PrintQRCode(string data);
    }

    /// <summary>Epson ESC/POS commands. Text goes out in code page 437, the printer's power-on table.</summary>
    public class EPSON : ICommandEmitter
    {
        const byte ESC = 0x1B, GS = 0x1D, LF = 0x0A;
        static readonly Encoding TextEncoding = Encoding.GetEncoding(437);

        public byte[] LeftAlign() { return new byte[] { ESC, (byte)'a', 0 }; }
        public byte[] CenterAlign() { return new byte[] { ESC, (byte)'a', 1 }; }
        public byte[] SetStyles(PrintStyle style) { return new byte[] { ESC, (byte)'!', (byte)style }; }
        public byte[] Print(string text) { return TextEncoding.GetBytes(text ?? ""); }
        public byte[] PrintLine(string text) { return Print((text ?? "") + "\n"); }
        public byte[] FeedLines(int lineCount) { return new byte[] { ESC, (byte)'d', (byte)lineCount }; }
        public byte[] FullCut() { return new byte[] { GS, (byte)'V', 0 }; }
        public byte[] PartialCutAfterFeed(int lineCount) { return new byte[] { GS, (byte)'V', 66, (byte)lineCount }; }

        /// <summary>
        /// A barcode 80 dots high with its text printed below (GS h, GS H, GS k). CODE128 data
        /// goes in code set B ("{B" first).
        /// </summary>
        public byte[] PrintBarcode(BarcodeType type, string barcode)
        {
            byte[] data = Encoding.ASCII.GetBytes((type == BarcodeType.CODE128 ? "{B" : "") + barcode);
            var ms = new MemoryStream();
            ms.Write(new byte[] { GS, (byte)'h', 80, GS, (byte)'H', 2, GS, (byte)'k', (byte)type, (byte)data.Length }, 0, 10);
            ms.Write(data, 0, data.Length);
            return ms.ToArray();
        }

        /// <summary>
        /// The printer draws the QR code itself (GS ( k): model 2, 6 dots per module, error
        /// correction M, the data stored in the symbol buffer, then printed.
        /// </summary>
        public byte[] PrintQRCode(string data)
        {
            byte[] d = Encoding.ASCII.GetBytes(data);
            int len = d.Length + 3;
            var ms = new MemoryStream();
            ms.Write(new byte[] { GS, (byte)'(', (byte)'k', 4, 0, 49, 65, 50, 0 }, 0, 9);
            ms.Write(new byte[] { GS, (byte)'(', (byte)'k', 3, 0, 49, 67, 6 }, 0, 8);
            ms.Write(new byte[] { GS, (byte)'(', (byte)'k', 3, 0, 49, 69, 49 }, 0, 8);
            ms.Write(new byte[] { GS, (byte)'(', (byte)'k', (byte)(len & 0xFF), (byte)(len >> 8), 49, 80, 48 }, 0, 8);
            ms.Write(d, 0, d.Length);
            ms.Write(new byte[] { GS, (byte)'(', (byte)'k', 3, 0, 49, 81, 48 }, 0, 8);
            return ms.ToArray();
        }

        /// <summary>
        /// Decodes the image, scales it down to maxWidth dots when maxWidth > 0, and prints it as a
        /// raster bit image (GS v 0): normal density when isHiDPI, else double width and height.
        /// A pixel prints when it is dark and not transparent. color 2 selects the printer's second
        /// colour for the image (ESC r).
        /// </summary>
        public byte[] PrintImage(byte[] image, bool isHiDPI, int maxWidth, int color)
        {
            using (var source = new Bitmap(new MemoryStream(image)))
            {
                int w = source.Width, h = source.Height;
                if (maxWidth > 0 && w > maxWidth) { h = Math.Max(1, h * maxWidth / w); w = maxWidth; }
                using (var bmp = new Bitmap(source, w, h))
                {
                    int rowBytes = (w + 7) / 8;
                    var ms = new MemoryStream();
                    if (color == 2) ms.Write(new byte[] { ESC, (byte)'r', 1 }, 0, 3);
                    ms.Write(new byte[] { GS, (byte)'v', (byte)'0', (byte)(isHiDPI ? 0 : 3),
                        (byte)(rowBytes & 0xFF), (byte)(rowBytes >> 8), (byte)(h & 0xFF), (byte)(h >> 8) }, 0, 8);
                    for (int y = 0; y < h; y++)
                        for (int bx = 0; bx < rowBytes; bx++)
                        {
                            byte b = 0;
                            for (int bit = 0; bit < 8; bit++)
                            {
                                int x = bx * 8 + bit;
                                if (x >= w) break;
                                Color c = bmp.GetPixel(x, y);
                                if (c.A >= 128 && (c.R * 299 + c.G * 587 + c.B * 114) / 1000 < 128)
                                    b |= (byte)(0x80 >> bit);
                            }
                            ms.WriteByte(b);
                        }
                    ms.WriteByte(LF);
                    if (color == 2) ms.Write(new byte[] { ESC, (byte)'r', 0 }, 0, 3);
                    return ms.ToArray();
                }
            }
        }
    }
}
