using System;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Xml;
using System.Text;
using System.Xml;
using System.Xml.Serialization;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;

namespace eFiscal.Shared.Fiscal
{
    /// <summary>
    /// Stores requests in fiscRequests and registers them with the tax service: each request is signed
    /// (XML-DSig, RSA-SHA256) with the ENU's certificate and sent as SOAP to the service's URL. Settings of
    /// the ENU (or of every ENU, ENU 0): ServiceURL, CertificatePath (.pfx), CertificatePassword.
    /// </summary>
    public static class FiscalMethods
    {
        const string Soap = "http://schemas.xmlsoap.org/soap/envelope/";
        const string VerifyUrl = "https://mapr.tax.gov.me/ic/#/verify";
        // held from an invoice's numbering until its row is saved, so no two threads take one number
        static readonly object Numbering = new object();

        /// <summary>
        /// Stores the invoice request as a new, unsent row. Null when its total does not match its items;
        /// an unsaved row whose STORNO_REF starts with "Greska! " when it is refused (its number is already
        /// fiscalized on this ENU this year). An invoice without its invoice number (InvNum), and a corrective
        /// that still carries the number of the invoice it corrects, take the ENU's next number; numbering and
        /// saving the row are one step for the whole program.
        /// </summary>
        public static FiscalRequest CreateDbRequest(RegisterInvoiceRequest request, string ind, string user = "")
        {
            var inv = request.Invoice;
            if (Math.Round((inv.Items ?? new InvoiceItemType[0]).Sum(a => a.PA), 2) != Math.Round(inv.TotPrice, 2))
                return null;
            var enu = inv.TCRCode ?? App.code;
            var from = new DateTime(inv.IssueDateTime.Year, 1, 1);
            var to = from.AddYears(1);
            lock (Numbering)
            using (var db = new FiscalContext(false, false))
            {
                var corrected = inv.CorrectiveInv?.IICRef;
                var own = inv.InvOrdNum;
                if (corrected != null && db.fiscRequests.Any(a => a.IKOF == corrected && a.INVNO == own))
                    inv.InvNum = null;
                else if (own > 0 && db.fiscRequests.Any(a => a.REQUEST_TYPE == "RegisterInvoice" && a.ENUCODE == enu && a.INVNO == own
                    && a.FIC != null && a.DATUM_RACUNA >= from && a.DATUM_RACUNA < to))
                    return new FiscalRequest { IND = ind, STORNO_REF = "Greska! Racun je vec fiskalizovan!" };
                if (string.IsNullOrEmpty(inv.InvNum))
                    NumberInvoice(inv);
                var no = inv.InvOrdNum;

                var pays = inv.PayMethods ?? new PayMethodType[0];
                decimal Paid(params PaymentMethodTypeSType[] types) => pays.Where(p => types.Contains(p.Type)).Sum(p => p.Amt);
                var orders = request.Storno_ref != null && request.Storno_ref.Contains("ORDER");
                var row = new FiscalRequest
                {
                    IND = ind,
                    ORG = string.IsNullOrEmpty(request.MICROS_ID) ? (request.ZWIN_ID != 0 ? request.ZWIN_ID.ToString() : null) : request.MICROS_ID,
                    ORGJED = request.MICROS_NO > 0 ? request.MICROS_NO : (int?)null,
                    ORGJEDCODE = inv.BusinUnitCode,
                    REV = request.RevID,
                    INVNO = no,
                    // the type as the reports' repair works it out (ADVANCE when an advance pays it); orders keep theirs
                    INVTYPE = orders ? (request.Storno_ref == "ORDER S" ? "ORDER S" : "ORDER") : pays.Any(p => p.Type == PaymentMethodTypeSType.ADVANCE) ? "ADVANCE"
                        : inv.InvTypeSpecified ? inv.InvType.ToString() : "INVOICE",
                    REQUEST_TYPE = "RegisterInvoice",
                    ENUCODE = enu,
                    ENU = App.id,
                    HOTELCODE = App.hotelCode,
                    STORNO_REF = request.Storno_ref,
                    CORRECTIVE_REF = inv.CorrectiveInv?.IICRef,
                    ORDERS = orders,
                    SUBSEQUENT = request.Header != null && request.Header.SubseqDelivTypeSpecified,
                    VOIDED = false,
                    FISCALIZED = false,
                    DATUM = DateTime.Now,
                    DATUM_RACUNA = inv.IssueDateTime,
                    AMOUNT = inv.TotPrice,
                    CASH = Paid(PaymentMethodTypeSType.BANKNOTE),
                    NONCASH = inv.TypeOfInv == InvoiceSType.NONCASH ? inv.TotPrice : 0,
                    PAYMENT_CASH = Paid(PaymentMethodTypeSType.BANKNOTE),
                    PAYMENT_CC = Paid(PaymentMethodTypeSType.CARD, PaymentMethodTypeSType.BUSINESSCARD),
                    PAYMENT_VIRMAN = Paid(PaymentMethodTypeSType.ACCOUNT),
                    PAYMENT_ADVANCE = Paid(PaymentMethodTypeSType.ADVANCE),
                    PAYMENT_OTHER = Paid(PaymentMethodTypeSType.SVOUCHER, PaymentMethodTypeSType.COMPANY, PaymentMethodTypeSType.ORDER,
                        PaymentMethodTypeSType.FACTORING, PaymentMethodTypeSType.OTHER, PaymentMethodTypeSType.OTHERCASH),
                    REQUEST = Stored(request),
                    USER_NAME = string.IsNullOrEmpty(user) ? request.User ?? request.Operator : user,
                    TABLE_NUMBER = request.TableNo,
                    GROUP_CODE = request.Group,
                };
                // the repair fills the tax columns only on rows lacking INVTYPE or SUBSEQUENT, so a new row has its own
                Micros.Taxes(row, inv);
                db.fiscRequests.Add(row);
                db.SaveChanges();
                return row;
            }
        }

        /// <summary>
        /// Computes the invoice's IIC and IIC signature, signs it and sends it for the stored row requestId.
        /// On success the row gets its FIC and the bill's codes go to fiscData (with a QR image when qrCode);
        /// a refusal leaves the service's error on the row; when the service can't be reached the row stays
        /// unsent (IKOF set, FIC empty) for a later resend, its ERROR and Error starting with "Offline Mode:".
        /// </summary>
        public static Response RegisterInvoiceFiscalize(RegisterInvoiceRequest request, int requestId, string ind, bool qrCode = true)
        {
            var response = new Response();
            using (var db = new FiscalContext(false, false))
            {
                var row = db.fiscRequests.Find(requestId);
                if (row == null)
                {
                    response.Error = "Greska! Zahtjev nije sacuvan.";
                    return response;
                }
                if (row.FIC != null)
                {
                    response.Error = "Greska! Racun je vec fiskalizovan!";
                    return response;
                }
                try
                {
                    var cert = Certificate(db);
                    if (request.Header == null)
                        request.Header = new RegisterInvoiceRequestHeaderType();
                    request.Header.UUID = Guid.NewGuid().ToString();
                    request.Header.SendDateTime = Common.forXML(DateTime.Now);
                    request.Signature = null;
                    var message = ToXml(Common.ServiceSerializer, request);
                    SetIIC(request, message, cert);
                    row.IKOF = request.Invoice.IIC;
                    row.REQUESTUUID = request.Header.UUID;
                    row.REQUEST = Stored(request);
                    db.SaveChanges();

                    var answer = Send(db, row, message, cert, "RegisterInvoice", response);
                    if (answer != null)
                    {
                        row.FIC = answer["FIC", Common.Namespace].InnerText;
                        row.FISCALIZED = true;
                        // earlier unsent requests of the same bill (same IIC) are done with as well
                        foreach (var earlier in db.fiscRequests.Where(a => a.IKOF == row.IKOF && a.ID != row.ID && a.FIC == null))
                            earlier.FISCALIZED = true;
                        request.FIC = row.FIC;
                        row.REQUEST = Stored(request);
                        db.SaveChanges();
                        SaveFiscalData(db, row, request, ind, qrCode);
                    }
                }
                catch (Exception e)
                {
                    // after a FIC (fiscData failed) the bill stays fiscalized and the error is kept beside it
                    response.Error = e.Message;
                    row.ERROR = e.Message;
                }
                db.SaveChanges();
            }
            return response;
        }

        /// <summary>Registers a cash deposit (initial amount or withdrawal) and stores it with its FCDC.</summary>
        public static Response RegisterCashDeposit(RegisterCashDepositRequest request)
        {
            var response = new Response();
            var deposit = request.CashDeposit;
            using (var db = new FiscalContext(false, false))
            {
                var row = new FiscalRequest
                {
                    REQUEST_TYPE = deposit.Operation == CashDepositOperationSType.INITIAL ? nameof(RegisterCashDepositInitial) : nameof(RegisterCashDepositWithdraw),
                    ENUCODE = deposit.TCRCode,
                    ENU = App.id,
                    HOTELCODE = App.hotelCode,
                    AMOUNT = deposit.CashAmt,
                    DATUM = DateTime.Now,
                    DATUM_RACUNA = deposit.ChangeDateTime,
                    ORDERS = false,
                    SUBSEQUENT = false,
                    VOIDED = false,
                };
                db.fiscRequests.Add(row);
                try
                {
                    var cert = Certificate(db);
                    request.Header.SendDateTime = Common.forXML(DateTime.Now);
                    request.Signature = null;
                    var message = ToXml(new XmlSerializer(typeof(RegisterCashDepositRequest)), request);
                    row.REQUESTUUID = request.Header.UUID;
                    row.REQUEST = message.OuterXml;
                    db.SaveChanges();
                    var answer = Send(db, row, message, cert, "RegisterCashDeposit", response);
                    if (answer != null)
                        row.FCDC = answer["FCDC", Common.Namespace].InnerText;
                }
                catch (Exception e)
                {
                    response.Error = e.Message;
                    row.ERROR = e.Message;
                }
                db.SaveChanges();
            }
            return response;
        }

        /// <summary>
        /// Registers this place's cash register (TCR) and stores the request (REQUEST_TYPE RegisterTCR) with the
        /// TCR code the service gives it.
        /// </summary>
        public static Response RegisterTCR(RegisterTCRRequest request, out string tcrCode)
        {
            tcrCode = null;
            var response = new Response();
            using (var db = new FiscalContext(false, false))
            {
                var row = new FiscalRequest
                {
                    REQUEST_TYPE = "RegisterTCR",
                    ORGJEDCODE = request.TCR.BusinUnitCode,
                    ENU = App.id,
                    DATUM = DateTime.Now,
                    DATUM_RACUNA = DateTime.Now,
                    ORDERS = false,
                    SUBSEQUENT = false,
                    VOIDED = false,
                };
                db.fiscRequests.Add(row);
                try
                {
                    var cert = Certificate(db);
                    request.Header = new RequestHeaderType { UUID = Guid.NewGuid().ToString(), SendDateTime = Common.forXML(DateTime.Now) };
                    request.Signature = null;
                    var message = ToXml(new XmlSerializer(typeof(RegisterTCRRequest)), request);
                    row.REQUESTUUID = request.Header.UUID;
                    row.REQUEST = message.OuterXml;
                    db.SaveChanges();
                    var answer = Send(db, row, message, cert, "RegisterTCR", response);
                    if (answer != null)
                        tcrCode = row.TCR = row.ENUCODE = answer["TCRCode", Common.Namespace].InnerText;
                }
                catch (Exception e)
                {
                    response.Error = e.Message;
                    row.ERROR = e.Message;
                }
                db.SaveChanges();
            }
            return response;
        }

        /// <summary>
        /// Voids a fiscalized request the administrator marked for storno: sends its corrective (all amounts
        /// negated, referring to its IIC) and marks it VOIDED. Null when there is nothing to do (not fiscalized,
        /// already voided, or a fiscalized corrective already refers to it).
        /// </summary>
        public static Response StornoCheck(FiscalRequest request, bool qrCode = true)
        {
            RegisterInvoiceRequest storno;
            using (var db = new FiscalContext(false, false))
            {
                var original = db.fiscRequests.Find(request.ID);
                if (original == null || original.FIC == null || original.VOIDED == true)
                    return null;
                if (db.fiscRequests.Any(a => a.CORRECTIVE_REF == original.IKOF && a.FIC != null))
                {
                    original.VOIDED = request.VOIDED = true;
                    db.SaveChanges();
                    return null;
                }
                storno = MutualMethods.DeserializeRequest(original);
                var inv = storno.Invoice;
                foreach (var item in inv.Items)
                {
                    item.Q = -item.Q;
                    item.PB = -item.PB;
                    item.VA = -item.VA;
                    item.PA = -item.PA;
                }
                foreach (var tax in inv.SameTaxes ?? new SameTaxType[0])
                {
                    tax.PriceBefVAT = -tax.PriceBefVAT;
                    tax.VATAmt = -tax.VATAmt;
                }
                foreach (var pay in inv.PayMethods ?? new PayMethodType[0])
                    pay.Amt = -pay.Amt;
                inv.TotPrice = -inv.TotPrice;
                inv.TotPriceWoVAT = -inv.TotPriceWoVAT;
                inv.TotVATAmt = -inv.TotVATAmt;
                inv.TaxFreeAmt = -inv.TaxFreeAmt;
                inv.InvType = InvoiceTSType.CORRECTIVE;
                inv.InvTypeSpecified = true;
                inv.CorrectiveInv = new CorrectiveInvType { IICRef = original.IKOF, IssueDateTime = inv.IssueDateTime, Type = CorrectiveInvTypeSType.CORRECTIVE };
                inv.IssueDateTime = Common.forXML(DateTime.Now);
                inv.IIC = inv.IICSignature = null;
                storno.FIC = storno.URL = null;
                storno.Header.SubseqDelivTypeSpecified = false;
            }
            var row = CreateDbRequest(storno, request.IND);
            if (row == null || row.ID == 0)
                return new Response { Error = row?.STORNO_REF ?? "Iznos racuna ne odgovara stavkama." };
            var response = RegisterInvoiceFiscalize(storno, row.ID, request.IND, qrCode);
            if (response.Success)
            {
                using (var db = new FiscalContext(false, false))
                {
                    db.fiscRequests.Find(request.ID).VOIDED = true;
                    db.SaveChanges();
                }
                request.VOIDED = true;
            }
            return response;
        }

        /// <summary>Gives the invoice the next ordinal of its ENU's invoices in its year, and the invoice number built from it.</summary>
        public static void NumberInvoice(InvoiceType inv)
        {
            var from = new DateTime(inv.IssueDateTime.Year, 1, 1);
            var enu = inv.TCRCode;
            using (var db = new FiscalContext(false))
                inv.InvOrdNum = (db.fiscRequests.Where(a => a.REQUEST_TYPE == "RegisterInvoice" && a.ENUCODE == enu && a.DATUM_RACUNA >= from).Max(a => a.INVNO) ?? 0) + 1;
            inv.InvNum = inv.BusinUnitCode + "/" + inv.InvOrdNum + "/" + inv.IssueDateTime.Year + "/" + inv.TCRCode;
        }

        /// <summary>Sets the IIC and IIC signature of the invoice's fields as they are set when it is sent (with this ENU's certificate).</summary>
        public static void CalculateIIC(RegisterInvoiceRequest request)
        {
            using (var db = new FiscalContext(false, false))
                SetIIC(request, ToXml(Common.ServiceSerializer, request), Certificate(db));
        }

        // The IIC signature signs "IssuerTIN|IssueDateTime|InvOrdNum|BusinUnitCode|TCRCode|SoftCode|TotPrice" of the
        // message (RSA-SHA256, PKCS#1 v1.5); the IIC is the MD5 of that signature. Both go in hex, upper case.
        static void SetIIC(RegisterInvoiceRequest request, XmlDocument message, X509Certificate2 cert)
        {
            var inv = message.DocumentElement["Invoice", Common.Namespace];
            var issued = inv.GetAttribute("IssueDateTime");
            var tin = inv["Seller", Common.Namespace].GetAttribute("IDNum");
            var price = request.Invoice.TotPrice.ToString("0.00", CultureInfo.InvariantCulture);
            var plain = string.Join("|", tin, issued, inv.GetAttribute("InvOrdNum"), inv.GetAttribute("BusinUnitCode"),
                inv.GetAttribute("TCRCode"), inv.GetAttribute("SoftCode"), price);
            var signature = cert.GetRSAPrivateKey().SignData(Encoding.UTF8.GetBytes(plain), HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
            using (var md5 = MD5.Create())
                request.Invoice.IIC = Hex(md5.ComputeHash(signature));
            request.Invoice.IICSignature = Hex(signature);
            inv.SetAttribute("IIC", request.Invoice.IIC);
            inv.SetAttribute("IICSignature", request.Invoice.IICSignature);
            request.URL = VerifyUrl + "?iic=" + request.Invoice.IIC + "&tin=" + tin + "&crtd=" + Uri.EscapeDataString(issued)
                + "&ord=" + request.Invoice.InvOrdNum + "&bu=" + request.Invoice.BusinUnitCode + "&cr=" + request.Invoice.TCRCode
                + "&sw=" + request.Invoice.SoftCode + "&prc=" + price;
        }

        static void SaveFiscalData(FiscalContext db, FiscalRequest row, RegisterInvoiceRequest request, string ind, bool qrCode)
        {
            byte[] qr = null;
            if (qrCode)
            {
                using (var generator = new QRCoder.QRCodeGenerator())
                using (var code = new QRCoder.QRCode(generator.CreateQrCode(request.URL, QRCoder.QRCodeGenerator.ECCLevel.M)))
                using (var image = code.GetGraphic(5))
                using (var ms = new MemoryStream())
                {
                    image.Save(ms, ImageFormat.Png);
                    qr = ms.ToArray();
                }
            }
            db.fiscData.Add(new FiscalData
            {
                IKOF = row.IKOF,
                JIKR = row.FIC.Replace("-", string.Empty).ToUpper(),
                QR = qr,
                INVNO = request.Invoice.InvOrdNum,
                INVID = row.ORGJED ?? request.MICROS_NO,
                IND = ind,
                LINK = request.URL,
                DATUM_RACUNA = request.Invoice.IssueDateTime,
                OPERATOR = request.Invoice.OperatorCode,
                BROJ_RACUNA = request.Invoice.InvNum,
                HOTELCODE = row.HOTELCODE,
            });
            db.SaveChanges();
        }

        // Signs the message and posts it. Returns the service's answer (kept on the row), or null with the
        // response's and the row's error set: the service's fault or "Offline Mode: ..." when it can't be
        // reached (the row stays unsent).
        static XmlElement Send(FiscalContext db, FiscalRequest row, XmlDocument message, X509Certificate2 cert, string action, Response response)
        {
            Sign(message, cert);
            var http = (HttpWebRequest)WebRequest.Create(Setting(db, "ServiceURL"));
            http.Method = "POST";
            http.ContentType = "text/xml; charset=utf-8";
            http.Headers.Add("SOAPAction", "https://efi.tax.gov.me/fs/" + action);
            http.Timeout = 15000;
            var envelope = new XmlDocument();
            HttpWebResponse answer;
            try
            {
                var body = Encoding.UTF8.GetBytes("<soap:Envelope xmlns:soap=\"" + Soap + "\"><soap:Body>" + message.DocumentElement.OuterXml + "</soap:Body></soap:Envelope>");
                using (var stream = http.GetRequestStream())
                    stream.Write(body, 0, body.Length);
                answer = (HttpWebResponse)http.GetResponse();
            }
            catch (WebException e) when (e.Response != null)
            {
                answer = (HttpWebResponse)e.Response;
            }
            catch (WebException e)
            {
                row.ERROR = response.Error = "Offline Mode: " + e.Message;
                return null;
            }
            using (answer)
            using (var stream = answer.GetResponseStream())
                envelope.Load(stream);
            var result = envelope.DocumentElement["Body", Soap].ChildNodes.OfType<XmlElement>().First();
            if (result.LocalName == "Fault" && result.NamespaceURI == Soap)
            {
                var code = result.SelectSingleNode("detail/*[local-name()='code']");
                row.ERROR = response.Error = result["faultstring"]?.InnerText + (code != null ? " (" + code.InnerText + ")" : "");
                return null;
            }
            row.RESPONSE = result.OuterXml;
            row.RESPONSEUUID = result["Header", Common.Namespace]?.GetAttribute("UUID");
            row.ERROR = null;
            response.Success = true;
            response.Error = "";
            return result;
        }

        // Enveloped XML-DSig over the element Id="Request": RSA-SHA256, exclusive canonicalization, the
        // certificate in KeyInfo/X509Data.
        static void Sign(XmlDocument message, X509Certificate2 cert)
        {
            var signed = new SignedXml(message) { SigningKey = cert.GetRSAPrivateKey() };
            signed.SignedInfo.SignatureMethod = SignedXml.XmlDsigRSASHA256Url;
            signed.SignedInfo.CanonicalizationMethod = SignedXml.XmlDsigExcC14NTransformUrl;
            var reference = new Reference("#Request") { DigestMethod = SignedXml.XmlDsigSHA256Url };
            reference.AddTransform(new XmlDsigEnvelopedSignatureTransform());
            reference.AddTransform(new XmlDsigExcC14NTransform());
            signed.AddReference(reference);
            var keyInfo = new KeyInfo();
            keyInfo.AddClause(new KeyInfoX509Data(cert));
            signed.KeyInfo = keyInfo;
            signed.ComputeSignature();
            message.DocumentElement.AppendChild(message.ImportNode(signed.GetXml(), true));
        }

        static X509Certificate2 Certificate(FiscalContext db)
        {
            return new X509Certificate2(Setting(db, "CertificatePath"), Setting(db, "CertificatePassword"), X509KeyStorageFlags.Exportable);
        }

        // A setting of this ENU, else the one for every ENU (ENU 0 or none).
        static string Setting(FiscalContext db, string key)
        {
            var id = App.id;
            var rows = db.fiscSettings.Where(a => a.KEY == key && (a.ENU == id || a.ENU == 0 || a.ENU == null)).ToList();
            return (rows.FirstOrDefault(a => a.ENU == id) ?? rows.FirstOrDefault())?.VALUE;
        }

        static XmlDocument ToXml(XmlSerializer serializer, object request)
        {
            var doc = new XmlDocument { PreserveWhitespace = true };
            using (var writer = doc.CreateNavigator().AppendChild())
                serializer.Serialize(writer, request);
            return doc;
        }

        /// <summary>The request as the REQUEST column keeps it (with the program's own members), as App.serializer writes it.</summary>
        public static string Stored(RegisterInvoiceRequest request)
        {
            using (var writer = new StringWriter())
            {
                App.serializer.Serialize(writer, request);
                return writer.ToString();
            }
        }

        static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("X2")));
        }
    }
}
