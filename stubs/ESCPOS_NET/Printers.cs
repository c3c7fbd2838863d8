// Stand-in for the printers of the ESCPOS_NET library (BasePrinter, NetworkPrinter, SerialPrinter,
// PrinterStatus) and its ByteSplicer: the bytes go to a TCP endpoint or a serial port.
using System;
using System.IO;
using System.IO.Ports;
using System.Net.Sockets;

namespace ESCPOS_NET
{
    /// <summary>A printer's status as reported to listeners.</summary>
    public class PrinterStatus : EventArgs
    {
    }

    /// <summary>A printer reached through a byte stream; Dispose closes the connection.</summary>
    public abstract class BasePrinter : IDisposable
    {
        protected Stream Stream;

        /// <summary>Sends the arrays, joined in order, and flushes them to the printer.</summary>
        public void Write(params byte[][] arrays)
        {
            byte[] bytes = Utilities.ByteSplicer.Combine(arrays);
            Stream.Write(bytes, 0, bytes.Length);
            Stream.Flush();
        }

        public virtual void Dispose()
        {
            Stream?.Dispose();
        }
    }

    /// <summary>A printer on the network: connects to ip:port at once (raw port, 9100 usually).</summary>
    public class NetworkPrinter : BasePrinter
    {
        readonly TcpClient client;

        public NetworkPrinter(string ipAddress, int port)
        {
            client = new TcpClient();
            client.Connect(ipAddress, port);
            Stream = client.GetStream();
        }

        public override void Dispose()
        {
            base.Dispose();
            client.Close();
        }
    }

    /// <summary>A printer on a serial port (8 data bits, no parity, one stop bit), opened at once.</summary>
    public class SerialPrinter : BasePrinter
    {
        readonly SerialPort port;

        public SerialPrinter(string portName, int baudRate)
        {
            port = new SerialPort(portName, baudRate, Parity.None, 8, StopBits.One);
            port.Open();
            Stream = port.BaseStream;
        }

        public override void Dispose()
        {
            base.Dispose();
            port.Close();
        }
    }
}

namespace ESCPOS_NET.Utilities
{
    public static class ByteSplicer
    {
        /// <summary>Joins the arrays in order into one; null arrays are skipped.</summary>
        public static byte[] Combine(params byte[][] arrays)
        {
            var ms = new MemoryStream();
            foreach (var a in arrays)
                if (a != null) ms.Write(a, 0, a.Length);
            return ms.ToArray();
        }
    }
}
