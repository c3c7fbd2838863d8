// Test helper: starts the tax authority stand-in (stubs/efi, copied beside the tests as efi.exe)
// on a free port of 127.0.0.1 with a throw-away signing certificate, writes both into an ENU's settings, and
// stops it and deletes the certificate on Dispose.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using eFiscal.Shared.Models;

namespace eFiscalTray.Tests
{
    public sealed class EfiStub : IDisposable
    {
        readonly Process process;
        readonly string dir = Path.Combine(Path.GetTempPath(), "efi-" + Guid.NewGuid().ToString("N"));
        // The .pfx the settings name as CertificatePath; its password is "pw".
        public string Certificate => Path.Combine(dir, "c.pfx");
        public int Port { get; }
        public string Url => "http://127.0.0.1:" + Port + "/";

        public EfiStub(params string[] knownTcrCodes)
        {
            Directory.CreateDirectory(dir);
            foreach (var args in new[] { "req -x509 -newkey rsa:2048 -nodes -keyout k.pem -out c.pem -days 2 -subj /CN=test",
                "pkcs12 -export -in c.pem -inkey k.pem -out c.pfx -passout pass:pw -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1" })
                using (var p = Process.Start(new ProcessStartInfo("openssl", args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true }))
                {
                    p.StandardError.ReadToEnd();
                    p.WaitForExit();
                }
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

        // Adds the ENU settings rows naming this stand-in and the certificate, with the other rows given.
        public void AddSettings(int enu, params (string key, string value)[] more)
        {
            using (var db = new FiscalContext(false, false))
            {
                foreach (var s in new[] { ("CertificatePath", Certificate), ("CertificatePassword", "pw"), ("ServiceURL", Url) }.Concat(more))
                    db.fiscSettings.Add(new Setting { KEY = s.Item1, VALUE = s.Item2, TYPE = "ENU", ENU = enu });
                db.SaveChanges();
            }
        }

        public void Dispose()
        {
            try { if (!process.HasExited) { process.Kill(); process.WaitForExit(5000); } } catch (InvalidOperationException) { }
            process.Dispose();
            Directory.Delete(dir, true);
        }
    }
}
