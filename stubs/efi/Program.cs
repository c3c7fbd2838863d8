// Stand-in for the tax authority's fiscalization service (EFI).
// Usage: mono efi.exe <ip> <port> [known TCR code ...]
// Serves SOAP 1.1 over plain HTTP. Takes RegisterInvoiceRequest, RegisterTCRRequest and
// RegisterCashDepositRequest, checks the enveloped XML signature over Id="Request" (RSA-SHA256,
// certificate in KeyInfo/X509Data) and, for invoices, the IIC and its signature against the
// request's own fields. Answers a new FIC / TCR code / FCDC, or a SOAP fault with the service's code:
//   0 unexpected error (not a SOAP request, unknown request), 11 required element missing,
//   38 signature invalid, 44 IIC signature invalid, 45 IIC invalid, 48 TCR unknown.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;

namespace Efi
{
    class Fault : Exception
    {
        public readonly int Code;
        public Fault(int code, string message) : base(message) { Code = code; }
    }

    static class Program
    {
        const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        const string Fs = "https://efi.tax.gov.me/fs/schema";
        static readonly HashSet<string> tcrs = new HashSet<string>();
        static readonly Random random = new Random();

        static void Main(string[] args)
        {
            foreach (var t in args.Skip(2)) tcrs.Add(t);
            var listener = new HttpListener();
            listener.Prefixes.Add("http://" + args[0] + ":" + args[1] + "/");
            listener.Start();
            Console.WriteLine("listening on " + args[0] + ":" + args[1]);
            while (true)
            {
                var ctx = listener.GetContext();
                string body;
                using (var r = new StreamReader(ctx.Request.InputStream, Encoding.UTF8)) body = r.ReadToEnd();
                string answer;
                try
                {
                    answer = Envelope(Handle(body));
                    ctx.Response.StatusCode = 200;
                }
                catch (Fault f)
                {
                    answer = FaultEnvelope(f.Code, f.Message);
                    ctx.Response.StatusCode = 500;
                }
                catch (Exception e)
                {
                    answer = FaultEnvelope(0, e.Message);
                    ctx.Response.StatusCode = 500;
                }
                Console.WriteLine(ctx.Response.StatusCode + " " + answer);
                var bytes = Encoding.UTF8.GetBytes(answer);
                ctx.Response.ContentType = "text/xml; charset=utf-8";
                ctx.Response.OutputStream.Write(bytes, 0, bytes.Length);
                ctx.Response.Close();
            }
        }

        static string Handle(string body)
        {
            var env = new XmlDocument { PreserveWhitespace = true };
            try { env.LoadXml(body); } catch (XmlException e) { throw new Fault(0, "Not XML: " + e.Message); }
            var ns = new XmlNamespaceManager(env.NameTable);
            ns.AddNamespace("s", Soap);
            var req = env.SelectSingleNode("/s:Envelope/s:Body/*", ns) as XmlElement;
            if (req == null || req.NamespaceURI != Fs) throw new Fault(0, "No request in the SOAP body");

            // the request on its own, as it was signed
            var doc = new XmlDocument { PreserveWhitespace = true };
            doc.AppendChild(doc.ImportNode(req, true));
            var root = doc.DocumentElement;
            var cert = CheckSignature(doc);

            var header = Child(root, "Header");
            var uuid = Attr(header, "UUID");
            Attr(header, "SendDateTime");
            string name, value;
            switch (root.LocalName)
            {
                case "RegisterInvoiceRequest":
                    CheckInvoice(Child(root, "Invoice"), cert);
                    name = "FIC"; value = Guid.NewGuid().ToString();
                    break;
                case "RegisterCashDepositRequest":
                    var dep = Child(root, "CashDeposit");
                    Attr(dep, "ChangeDateTime"); Attr(dep, "Operation"); Attr(dep, "CashAmt"); Attr(dep, "IssuerTIN");
                    KnownTcr(Attr(dep, "TCRCode"));
                    name = "FCDC"; value = Guid.NewGuid().ToString();
                    break;
                case "RegisterTCRRequest":
                    var tcr = Child(root, "TCR");
                    Attr(tcr, "IssuerTIN"); Attr(tcr, "BusinUnitCode"); Attr(tcr, "TCRIntID");
                    name = "TCRCode"; value = NewTcrCode();
                    // Codes registered here are kept only in memory and are gone when the process
                    // stops. Pass codes that must stay known on the command line.
                    tcrs.Add(value);
                    break;
                default:
                    throw new Fault(0, "Unknown request " + root.LocalName);
            }
            var resp = root.LocalName.Replace("Request", "Response");
            return "<" + resp + " xmlns=\"" + Fs + "\" Id=\"Response\" Version=\"1\">"
                + "<Header UUID=\"" + Guid.NewGuid() + "\" RequestUUID=\"" + SecurityElement(uuid) + "\" SendDateTime=\""
                + DateTime.Now.ToString("yyyy-MM-ddTHH:mm:sszzz", CultureInfo.InvariantCulture) + "\"/>"
                + "<" + name + ">" + value + "</" + name + "></" + resp + ">";
        }

        static X509Certificate2 CheckSignature(XmlDocument doc)
        {
            var sig = doc.GetElementsByTagName("Signature", SignedXml.XmlDsigNamespaceUrl).OfType<XmlElement>()
                .FirstOrDefault(e => e.ParentNode == doc.DocumentElement);
            if (sig == null) throw new Fault(11, "Required element missing: Signature");
            var signed = new SignedXml(doc);
            X509Certificate2 cert;
            try
            {
                signed.LoadXml(sig);
                var data = signed.KeyInfo.OfType<KeyInfoX509Data>().FirstOrDefault();
                cert = data == null ? null : data.Certificates.OfType<X509Certificate2>().FirstOrDefault();
            }
            catch (Exception e) { throw new Fault(38, "Signature invalid: " + e.Message); }
            if (cert == null) throw new Fault(38, "Signature invalid: no certificate in KeyInfo/X509Data");
            if (doc.DocumentElement.GetAttribute("Id") != "Request"
                || signed.SignedInfo.References.Count != 1
                || ((Reference)signed.SignedInfo.References[0]).Uri != "#Request")
                throw new Fault(38, "Signature invalid: it must cover the element Id=\"Request\"");
            if (signed.SignatureMethod != "http://www.w3.org/2001/04/xmldsig-more#rsa-sha256")
                throw new Fault(38, "Signature invalid: method must be RSA-SHA256");
            bool ok;
            try { ok = signed.CheckSignature(cert, true); }
            catch (Exception e) { throw new Fault(38, "Signature invalid: " + e.Message); }
            if (!ok) throw new Fault(38, "Signature invalid");
            return cert;
        }

        static void CheckInvoice(XmlElement inv, X509Certificate2 cert)
        {
            var seller = Child(inv, "Seller");
            var totPrice = decimal.Parse(Attr(inv, "TotPrice"), NumberStyles.Number, CultureInfo.InvariantCulture);
            var plain = string.Join("|", Attr(seller, "IDNum"), Attr(inv, "IssueDateTime"), Attr(inv, "InvOrdNum"),
                Attr(inv, "BusinUnitCode"), Attr(inv, "TCRCode"), Attr(inv, "SoftCode"),
                totPrice.ToString("0.00", CultureInfo.InvariantCulture));
            var iic = Attr(inv, "IIC");
            var iicSignature = Attr(inv, "IICSignature");
            byte[] sigBytes;
            try { sigBytes = Enumerable.Range(0, iicSignature.Length / 2).Select(i => Convert.ToByte(iicSignature.Substring(i * 2, 2), 16)).ToArray(); }
            catch (FormatException) { throw new Fault(44, "IIC signature invalid: not hex"); }
            using (var rsa = cert.GetRSAPublicKey())
                if (!rsa.VerifyData(Encoding.UTF8.GetBytes(plain), sigBytes, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
                    throw new Fault(44, "IIC signature invalid for " + plain);
            using (var md5 = MD5.Create())
                if (Hex(md5.ComputeHash(sigBytes)) != iic) throw new Fault(45, "IIC invalid");
            KnownTcr(Attr(inv, "TCRCode"));
        }

        static void KnownTcr(string code)
        {
            if (!tcrs.Contains(code)) throw new Fault(48, "TCR unknown: " + code);
        }

        static string NewTcrCode()
        {
            const string letters = "abcdefghijklmnopqrstuvwxyz";
            var sb = new StringBuilder();
            for (int i = 0; i < 10; i++)
                sb.Append(i % 5 < 2 ? letters[random.Next(26)] : (char)('0' + random.Next(10)));
            return sb.ToString();
        }

        static XmlElement Child(XmlElement parent, string name)
        {
            var e = parent.ChildNodes.OfType<XmlElement>().FirstOrDefault(c => c.LocalName == name && c.NamespaceURI == Fs);
            if (e == null) throw new Fault(11, "Required element missing: " + name);
            return e;
        }

        static string Attr(XmlElement e, string name)
        {
            if (!e.HasAttribute(name) || e.GetAttribute(name) == "") throw new Fault(11, "Required element missing: " + e.LocalName + "/@" + name);
            return e.GetAttribute(name);
        }

        static string Hex(byte[] b) { return string.Concat(b.Select(x => x.ToString("X2"))); }

        static string SecurityElement(string s) { return System.Security.SecurityElement.Escape(s); }

        static string Envelope(string body)
        {
            return "<?xml version=\"1.0\" encoding=\"UTF-8\"?><env:Envelope xmlns:env=\"" + Soap + "\"><env:Header/><env:Body>" + body + "</env:Body></env:Envelope>";
        }

        static string FaultEnvelope(int code, string message)
        {
            return Envelope("<env:Fault><faultcode>env:Server</faultcode><faultstring>" + SecurityElement(message)
                + "</faultstring><detail><code xmlns=\"" + Fs + "\">" + code + "</code></detail></env:Fault>");
        }
    }
}
