// Test helper: starts the tax authority stand-in (stubs/efi, copied beside the tests as efi.exe)
// on a free port of 127.0.0.1, and stops it on Dispose.
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace eFiscalTray.Tests
{
    public sealed class EfiStub : IDisposable
    {
        readonly Process process;
        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        public EfiStub(params string[] knownTcrCodes)
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            Port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "efi.exe");
            process = new Process
            {
                StartInfo = new ProcessStartInfo("mono", "\"" + exe + "\" 127.0.0.1 " + Port + " " + string.Join(" ", knownTcrCodes))
                { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true }
            };
            var ready = new ManualResetEventSlim();
            process.OutputDataReceived += (s, e) => ready.Set();
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            if (!ready.Wait(20000)) { Dispose(); throw new Exception("efi stand-in did not start"); }
        }

        public void Dispose()
        {
            try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }
}
