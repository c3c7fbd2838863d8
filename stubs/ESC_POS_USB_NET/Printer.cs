// Stand-in for ESC_POS_USB_NET.Printer.Printer (ESC/POS printing through a Windows printer queue):
// the document's bytes are appended to spool/<printer name>.prn under the working folder.
using System.IO;

namespace ESC_POS_USB_NET.Printer
{
    public class Printer
    {
        readonly string printerName;
        readonly MemoryStream document = new MemoryStream();

        /// <summary>encoding names the printer's code page (e.g. "IBM860"); the bytes appended are already encoded.</summary>
        public Printer(string printerName, string encoding)
        {
            this.printerName = printerName;
        }

        /// <summary>Starts a new, empty document.</summary>
        public void Clear()
        {
            document.SetLength(0);
        }

        /// <summary>Adds raw ESC/POS bytes to the document.</summary>
        public void Append(byte[] bytes)
        {
            document.Write(bytes, 0, bytes.Length);
        }

        /// <summary>Sends the document to the printer's queue: spool/&lt;printer name&gt;.prn.</summary>
        public void PrintDocument()
        {
            Directory.CreateDirectory("spool");
            using (var f = new FileStream(Path.Combine("spool", printerName + ".prn"), FileMode.Append, FileAccess.Write))
                document.WriteTo(f);
        }
    }
}
