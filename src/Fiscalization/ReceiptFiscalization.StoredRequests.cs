/*
 * Turns a batch of stored fiscal request records into printed receipts and saved HTML files, after
 * adjusting each parsed receipt for earlier voids, corrections and follow-ups. FiscalizeReceipt
 * sorts the batch into groups, parses every stored request into xmlInvoices, and sums item
 * quantities per invoice and correction into aggSoFar. correctFinalInvoice then rewrites those
 * parsed receipts in place and updates the records' Q, VOIDED and REQUEST, calling
 * manageInvoiceItemTypes in a loop to pair list lines against aggregate rows. The parsed receipts
 * are shared objects, so each correctFinalInvoice call sees what earlier calls changed. Records
 * are then added or removed and posted through del, and finally printed, written to files and
 * reported one by one.
 */
using eFiscal.Shared.Models.Misc;
using eFiscal.Shared.Models;
using eFiscal.Shared;
using eFiscal.Shared.FiscalService;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Xml.Serialization;
using eFiscal.Shared.Utils;

namespace eFiscalTray.Fiscalization
{
    public static partial class ReceiptFiscalization
    {
        /// <summary>
        /// Runs the batch in a fixed order: grouping, parsing and aggregation; then three
        /// correctFinalInvoice passes; then list changes and posting; and only then printing.
        /// orderRequests is changed in place. Records are added at the AddRange step and removed at
        /// the RemoveAll step, and their Q, VOIDED, REQUEST and docNo fields are updated along the
        /// way. The returned list gets one entry for each record the print loop handles, and that
        /// entry is null when AutoFiscalize is off.
        /// </summary>
        public static List<DiagnosticsRaport<RegisterInvoiceRequest>> FiscalizeReceipt(List<FiscalRequest> orderRequests)
        {
            var serializer = new XmlSerializer(typeof(RegisterInvoiceRequest));

            // Voided records, plus corrections whose target record in the batch is voided;
            // follow-up records are left out. Aggregated rows take their REFNO from this list, so
            // a row gets the INVNO of a record here only when its REF equals that record's IKOF.
            var ordersSoFar = orderRequests
                .Where(a => (a.VOIDED == true || (a.CORRECTIVE_REF != null && orderRequests.Any(b => b.IKOF == a.CORRECTIVE_REF && b.VOIDED == true))) && a.SUBSEQUENT == false)
                .ToList();

            // Plain originals: not voided, not follow-ups, not corrections themselves, and not
            // referenced by any correction in the batch. For example, an unvoided invoice whose
            // IKOF appears as another record's CORRECTIVE_REF goes to correctiveInvs instead.
            var origInvs = orderRequests
                .Where(a => a.VOIDED == false && a.SUBSEQUENT == false && !orderRequests.Any(b => b.CORRECTIVE_REF != null && b.CORRECTIVE_REF == a.IKOF) && a.CORRECTIVE_REF == null)
                .ToList();

            // Two kinds of records end up here. The first is unvoided, non-follow-up records that
            // some correction in the batch points at. The second is corrections whose target is in
            // the batch and not voided. The second condition does not look at the correction's own
            // VOIDED or SUBSEQUENT flags, so a voided correction with an unvoided target is in
            // both this list and ordersSoFar.
            var correctiveInvs = orderRequests
                .Where(a => (a.VOIDED == false
                    && a.SUBSEQUENT == false
                    && (orderRequests.Any(b => b.CORRECTIVE_REF != null && b.CORRECTIVE_REF == a.IKOF)))
                    || (a.CORRECTIVE_REF != null && orderRequests.Any(c => a.CORRECTIVE_REF == c.IKOF && c.VOIDED == false)))
                .ToList();

            // Follow-up candidates: unvoided, non-follow-up records with a positive amount, or
            // corrections whose target is not voided. A correction whose referenced IKOF is not in
            // the batch is left out of the list.
            var subsequentInvs = orderRequests
                .Where(a => a.VOIDED == false
                    && a.SUBSEQUENT == false
                    && (a.AMOUNT > 0
                        || (a.CORRECTIVE_REF != null
                            && orderRequests.Where(b => b.IKOF == a.CORRECTIVE_REF).FirstOrDefault()?.VOIDED == false)))
                .ToList();

            // Parses the REQUEST of every record in batch order and pairs it with that record's
            // INVNO. correctFinalInvoice finds a receipt by INVNO, so with repeated INVNOs the
            // first parsed one is used. A REQUEST that cannot be deserialized throws here, outside
            // any try, and the exception leaves FiscalizeReceipt before anything is posted or
            // printed.
            var xmlInvoices = orderRequests.Select(x => new
            {
                INVNO = x.INVNO,

                i = (RegisterInvoiceRequest)serializer.Deserialize(new StringReader(x.REQUEST))
            })
            .ToList();

            // Flattens every parsed receipt into one buff per invoice item. Each buff carries the
            // record's INVNO and, for a corrective receipt, the IICRef it points at; plain
            // receipts get an empty REF.
            var itemsSoFar = xmlInvoices
                .SelectMany(a => a.i.Invoice.InvoiceItems.Select(b => new buff
                {
                    INVNO = a.INVNO,
                    REF = a.i.Invoice.CorrectiveInv == null ? "" : a.i.Invoice.CorrectiveInv.IICRef,
                    C = b.C,
                    Q = b.Q,
                    VR = b.VR,
                    UPA = b.UPA,
                    R = b.R
                }))
                .ToList();

            // Sums quantities per invoice, reference and item key. The query is not materialised
            // here, so each Any, Where or ToList over it runs the grouping again and reads
            // ordersSoFar at that moment. REFNO falls back to 0 through DefaultIfEmpty when no
            // record in ordersSoFar has the row's REF as IKOF, so such rows pair with any record
            // whose INVNO is 0.
            var aggSoFar = itemsSoFar.GroupBy(s => new { s.INVNO, s.REF, s.C, s.R, s.VR, s.UPA, s.vrsta })
                .Select(a => new
                {
                    INVNO = a.Key.INVNO,
                    REFNO = ordersSoFar.Where(y => y.IKOF == a.Key.REF).Select(z => z.INVNO).DefaultIfEmpty(0).FirstOrDefault(),
                    C = a.Key.C,
                    R = a.Key.R,
                    VR = a.Key.VR,
                    UPA = a.Key.UPA,
                    vrsta = a.Key.vrsta,
                    Q = a.Sum(b => b.Q)
                });

            // A follow-up candidate counts as missed when no aggregated row has a REFNO equal to
            // its INVNO together with the same C and UPA. For example, a record with INVNO 12
            // needs a row whose REFNO is 12. This must run before the next statement, which
            // narrows subsequentInvs to the matched candidates.
            var missedSubsequentInvs = subsequentInvs.Where(a => !aggSoFar.Any(b => (b.REFNO == a.INVNO) && a.C == b.C && b.UPA == a.UPA)).ToList();
            subsequentInvs = subsequentInvs.Where(a => aggSoFar.Any(b => (b.REFNO == a.INVNO) && a.C == b.C && b.UPA == a.UPA)).ToList();

            // Lowers each remaining candidate's Q by the quantity of every matching row; ToList
            // takes a fresh snapshot of aggSoFar for each record. For example, Q 5 with matching
            // rows of 2 and 1 ends at 2. The change is made on the record objects themselves,
            // which are also in orderRequests.
            subsequentInvs.ForEach(a => aggSoFar.ToList().ForEach(b => { if ((b.REFNO == a.INVNO) && a.C == b.C && b.UPA == a.UPA) { a.Q -= b.Q; } }));

            // Both branches make the same call. It appends correctiveInvs to origInvs, so origInvs
            // holds both groups from here on. Its return value is not kept; the effect lies in the
            // rewritten receipts in xmlInvoices and in the records' Q, VOIDED and REQUEST fields.
            if (xmlInvoices.Count == orderRequests.Count)
            {
                correctFinalInvoice(origInvs, correctiveInvs, xmlInvoices, aggSoFar, orderRequests);
            }
            else
            {
                correctFinalInvoice(origInvs, correctiveInvs, xmlInvoices, aggSoFar, orderRequests);
            }

            var reports = new List<DiagnosticsRaport<RegisterInvoiceRequest>>();

            // Runs the follow-up candidates that have matching rows; the empty second list means
            // nothing else is appended to subsequentInvs. Because xmlInvoices holds the receipts
            // already rewritten by the call above, a receipt reached again here starts from that
            // rewritten state. The returned receipts become new records at the AddRange step.
            var subInvs = new List<RegisterInvoiceRequest> (correctFinalInvoice(subsequentInvs, new List<FiscalRequest>(), xmlInvoices, aggSoFar, orderRequests));

            // The same pass for the missed candidates. The receipts it returns are used only to
            // pick the records dropped at the RemoveAll step.
            var missedYetFiscalizedInvoices = new List<RegisterInvoiceRequest>(correctFinalInvoice(missedSubsequentInvs, new List<FiscalRequest>(), xmlInvoices, aggSoFar, orderRequests));

            // Adds a record for each returned follow-up receipt whose key is not the IKOF of a
            // record in ordersSoFar. The key is the corrective IICRef, or Get_IICOic of
            // Head.OicInv for a plain receipt. INVID, INVNO, IOD, ORDER_NO, ORDERID and TOTD are
            // copied from the first record whose IKOF equals that key, and AMOUNT is Head.B_VAT
            // plus Head.PDV. First throws when no record has the key, and because this step is
            // outside any try the exception leaves the method.
            orderRequests.AddRange(subInvs
                .Where(a => ordersSoFar.Any(b => (a.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(a.Invoice.Head.OicInv) : a.Invoice.CorrectiveInv.IICRef) == b.IKOF) == false)
                .Select(a => new FiscalRequest
                {
                    AMOUNT = a.Invoice.Head.B_VAT + a.Invoice.Head.PDV,
                    COMID = SharedSettings.Instance.BusinessID,
                    CORRECTIVE_REF = a.Invoice.CorrectiveInv == null ? null : a.Invoice.CorrectiveInv.IICRef,
                    FIPFR = "FiskalnaPWinFormsApp_1.0.0",
                    INVID = orderRequests.First(b => b.IKOF == (a.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(a.Invoice.Head.OicInv) : a.Invoice.CorrectiveInv.IICRef)).INVID,
                    INVNO = orderRequests.First(b => b.IKOF == (a.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(a.Invoice.Head.OicInv) : a.Invoice.CorrectiveInv.IICRef)).INVNO,
                    IKOF = a.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(a.Invoice.Head.OicInv) : Misc.Get_IICOic(a.Invoice.CorrectiveInv.IICRef),
                    INVTYPE = a.Invoice.CorrectiveInv == null ? "INVOICE" : "CORRECTIVE",
                    IOD = orderRequests.First(b => b.IKOF == (a.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(a.Invoice.Head.OicInv) : a.Invoice.CorrectiveInv.IICRef)).IOD,
                    ISSUER = SharedSettings.Instance.SelectedCashier,
                    ORDER_NO = orderRequests.First(b => b.IKOF == (a.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(a.Invoice.Head.OicInv) : a.Invoice.CorrectiveInv.IICRef)).INVNO,
                    ORDERID = orderRequests.First(b => b.IKOF == (a.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(a.Invoice.Head.OicInv) : a.Invoice.CorrectiveInv.IICRef)).INVID,
                    REQUEST = ObjectSerialize.ToXML(a).OuterXml,
                    RESPONSE = xmlSerializer.SerializeToXmlString(new RegisterInvoiceResponse
                    {
                        Body = new Body1
                        {
                            RegisterInvoice = new RegisterInvoiceReqType
                            {
                                BusinFuncCode = BusinFuncCodeType.Item25,
                                InvoiceOutInfo = new InvoiceOutInfoType
                                {
                                    IIC = new IICType
                                    {
                                        TCRCode = SharedSettings.Instance.TCRCode
                                    },
                                    IICRef = a.Invoice.CorrectiveInv != null ? a.Invoice.CorrectiveInv.IICRef : Misc.Get_IICOic(a.Invoice.Head.OicInv)
                                }
                            }
                        }
                    }),
                    TMARK = DateTime.Now.GetSEEReceiptDateTime(a.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(a.Invoice.Head.OicInv) : a.Invoice.CorrectiveInv.IICRef),
                    TOTD = orderRequests.First(b => b.IKOF == (a.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(a.Invoice.Head.OicInv) : a.Invoice.CorrectiveInv.IICRef)).TOTD,
                    CUST_NO = 0,
                    fisk_cnt = "",
                    VOIDED = false,
                    SUBSEQUENT = false
                }));

            // Drops every record whose IKOF equals the key of a missed receipt, with the key
            // worked out as above. This runs after AddRange, so a record just added with such an
            // IKOF is removed too.
            orderRequests.RemoveAll(a => missedYetFiscalizedInvoices.Any(b => (b.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(b.Invoice.Head.OicInv) : b.Invoice.CorrectiveInv.IICRef) == a.IKOF));

            // Each group is posted through del. After the first correctFinalInvoice call origInvs
            // also holds the corrective records, so those reach del twice. del marks a posted
            // record by setting docNo to OIBOP, which makes the second visit skip it unless OIBOP
            // is null.
            del(origInvs);
            del(correctiveInvs);
            del(subsequentInvs);

            try
            {
                // Walks the batch as changed above: added records are included and removed ones
                // are gone.
                foreach (var item in orderRequests)
                {
                    // The three counts do not change inside the loop, so this either stops at the
                    // first record or never fires. When all three groups are empty, nothing is
                    // printed and an empty list is returned.
                    if ((origInvs.Count + correctiveInvs.Count + subInvs.Count) == 0)
                    { break; }

                    // A failure on one record is reported with no receipt response, and the
                    // remaining records are still printed and saved. The outer try stops the loop
                    // silently if enumerating the list itself fails.
                    try
                    {
                        // A record with an INVNO prints its own REQUEST merged with the signed
                        // fields of the first record sharing its IKOF. A record without one prints
                        // that first record's request as it is.
                        if (item.INVNO != null)
                        {
                            // Parsed fresh from the record's own REQUEST, so the changes below do
                            // not touch the parsed receipts in xmlInvoices.
                            var request = (RegisterInvoiceRequest)new XmlSerializer(typeof(RegisterInvoiceRequest)).Deserialize(new StringReader(item.REQUEST));

                            RegisterInvoiceRequest invoice = null;
                            RegisterInvoiceResponse registerInvoiceResponse = null;
                            if (item != null)
                            {
                                // The lookup always finds at least item itself, since item is in
                                // orderRequests and its IKOF equals itself. When several records
                                // share an IKOF, the earliest one supplies the stored request and
                                // response. A RESPONSE that cannot be parsed throws and sends this
                                // record to the catch below.
                                invoice = (RegisterInvoiceRequest)new XmlSerializer(typeof(RegisterInvoiceRequest)).Deserialize(new StringReader(orderRequests.Where(a => a.IKOF == item.IKOF).FirstOrDefault().REQUEST));

                                registerInvoiceResponse = (RegisterInvoiceResponse)new XmlSerializer(typeof(RegisterInvoiceResponse)).Deserialize(new StringReader(orderRequests.Where(a => a.IKOF == item.IKOF).FirstOrDefault().RESPONSE));

                                // Copies the send time, IIC, IICOic and issue date from the stored
                                // request into this one. The printed and saved receipt then
                                // carries the values of the earliest record with this IKOF. The
                                // IIC is copied into a new object rather than shared.
                                request.Header.SendDateTime = invoice.Header.SendDateTime;
                                request.Invoice.Head.IIC = new IICType
                                {
                                    IICSignature = invoice.Invoice.Head.IIC.IICSignature,
                                    TCRCode = invoice.Invoice.Head.IIC.TCRCode,
                                    Value = invoice.Invoice.Head.IIC.Value
                                };
                                request.Invoice.Head.IICOic = invoice.Invoice.Head.IICOic;
                                request.Invoice.Head.IssueDate = invoice.Invoice.Head.IssueDate;
                            }

                            HTMLReqRespM htmlReqRes;

                            var isSum = false;

                            // The print call is tried once more, with isSum switched to true, when
                            // the first attempt returns no receipt response. After that attempt the
                            // loop ends with whatever came back.
                            while (true)
                            {
                                // The printer call gets the IIC value and a text built from
                                // TCRCode, IICOic and the issue date joined by '|'. It also gets
                                // the SDC date time from the stored response twice: once cut at
                                // the space, which keeps only the dd.MM.yyyy part, and once whole.
                                // The response's SdcInvNum goes in as text.
                                htmlReqRes = SendeSlip.sendAndPrintToPrinter(request, item.INVNO, true, true, SharedSettings.Instance.ePOSPrinterIP,
                                invoice.Invoice.Head.IIC.Value, (invoice.Invoice.Head.IIC.TCRCode + '|' + invoice.Invoice.Head.IICOic + '|' + invoice.Invoice.Head.IssueDate.ToString("dd.MM.yyyy HH:mm:ss")),
                                registerInvoiceResponse.Body.RegisterInvoice.InvoiceResult.SDCDateTime.ToString("dd.MM.yyyy HH:mm:ss").Split(' ')[0],
                                registerInvoiceResponse.Body.RegisterInvoice.InvoiceResult.SDCDateTime.ToString("dd.MM.yyyy HH:mm:ss"),
                                true,
                                registerInvoiceResponse.Body.RegisterInvoice.InvoiceResult.SdcInvNum.ToString(), isSum);

                                if (htmlReqRes.ReceiptResponse != null || isSum)
                                {
                                    break;
                                }
                                else
                                {
                                    isSum = true;
                                }
                            }


                            // An error counts only when the printer result has no receipt number.
                            // A result with both a number and an error text is handled as if there
                            // were no error.
                            var error = htmlReqRes.receipt_number == null ? htmlReqRes.error : null;

                            if (error != null)
                            {
                                // On an error, an IICOic shorter than 40 characters gets leading
                                // zeros up to 40; for example, a 36-character value gains four.
                                // This changes only the request that is serialized into the saved
                                // file below. A null IICOic throws here and sends the record to
                                // the catch.
                                if (request.Invoice.Head.IICOic.Length < 40)
                                {
                                    request.Invoice.Head.IICOic = String.Empty.PadLeft(40 - request.Invoice.Head.IICOic.Length, '0') + request.Invoice.Head.IICOic;
                                }
                            }

                            // Serializes the request, passes it through spojiTekstualneKomentare,
                            // then rewrites the text with case-sensitive string replacements run
                            // in order. Each replacement also hits matches produced by earlier
                            // ones and matching text in values, not only tag names. For example,
                            // the C step turns an element name CorrectiveInv into
                            // PaymentAmounts_CorrectiveInv. The XML declaration is added after the
                            // replacements, so it is never rewritten.
                            string xmlFormat = String.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>{0}", (spojiTekstualneKomentare(serializeInvoiceRequest(request)).InnerXml)
                              .Replace("utf-16", "UTF-8")
                              .Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "")
                              .Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "")
                              .Replace("xmlns:FiscalizationTypes=\"http://eFiskalizacija.hr/FiscalizationTypes\"", "")
                              .Replace("xmlns:RequestTypes=\"http://eFiskalizacija.hr/RequestTypes\"", "")
                              .Replace("xmlns=\"http://eFiskalizacija.hr/SendReceiptTypes\"", "")
                              .Replace("Header", "RequestHeader")
                              .Replace("RegisterInvoice", "Request")
                              .Replace("Buyer", "InvoiceRequestBuyer")
                              .Replace("C", "PaymentAmounts_C")
                              .Replace("PPMV", "PaymentAmounts_PPMV")
                              .Replace("BS", "PaymentAmounts_BS")
                              .Replace("OtherTaxes", "InvoiceRequestItem")
                              .Replace("Item", "InvoiceRequestItem")
                              .Replace(" xsi:type=\"ns2:BuyerBusinessNameType\"", "")
                              .Replace(" xsi:type=\"ns3:BuyerEUMemberIdType\"", "")
                              .Replace("ns4:", "")
                              .Replace(" xmlns:ns2=\"http://www.apis-it.hr/fin/2012/types/f73\"", "")
                              .Replace(" xmlns:ns3=\"http://www.apis-it.hr/fin/2012/types/f73\"", "")
                              .Replace(" xmlns:ns4=\"http://www.apis-it.hr/fin/2014/types/f73\"", "")
                              .Replace("Invoice", "Invoice>")
                              .Replace("Notes", "Notes>")
                            );

                            // Only records of type CORRECTIVE get the storno label, which is
                            // appended to the printed date below.
                            string rdrLogic = null;
                            if (item.INVTYPE == "CORRECTIVE")
                            {
                                rdrLogic = "storno";
                            }

                            // Strips NUL characters from the XML text before it is embedded in the
                            // file.
                            var fileData = xmlFormat.ToCharArray();
                            fileData = fileData.Where(a => a != '\0').ToArray();

                            // Starts from the printer's error text when there is no receipt
                            // number, and from its receipt HTML otherwise. Placeholders are filled
                            // by text replacement: the click handler becomes a script that opens a
                            // new window showing the data element's text, that element loses its
                            // hidden style, and TCR_NUM, OIC_NUM and DATETIME get quoted values.
                            // OIC_NUM gets the same zero padding to 40, taken from the stored
                            // invoice. For corrections, the literal text + ' | ' + rdrLogic
                            // follows the quoted date, with the word rdrLogic written as is.
                            var restOfInvoiceHTML = String.Format(@"{0}", htmlReqRes.receipt_number == null ? htmlReqRes.error : htmlReqRes.ReceiptResponse)
                                .Replace("this.click();", "javascript:window.open('', '_blank', 'menubar=no,toolbar=no,scrollbars=yes,resizable=yes,status=no,location=no').document.body.innerText = document.getElementById('data').textContent;")
                                .Replace("id=\"data\" style=\"visibility: hidden;\" ", "id=\"data\"")
                                .Replace("this.TCR_NUM", String.Format(@"""{0}""", invoice.Invoice.Head.IIC.TCRCode))
                                .Replace("this.OIC_NUM", String.Format(@"""{0}""", (invoice.Invoice.Head.IICOic.Length < 40) ? String.Empty.PadLeft(40 - invoice.Invoice.Head.IICOic.Length, '0') + invoice.Invoice.Head.IICOic : invoice.Invoice.Head.IICOic))
                                .Replace("this.DATETIME", String.Format(@"""{0}""", invoice.Invoice.Head.IssueDate.ToString("dd.MM.yyyy HH:mm:ss"))
                                + (rdrLogic == null ? "" : " + ' | ' + rdrLogic"));

                            // Writes the file, replacing any existing one. The contents are the
                            // bytes of the PDFTemplate file followed by UTF-8 text: a line break,
                            // the XML inside an HTML comment, then the receipt HTML. The name
                            // comes from FileNameParser. It uses DefaultInvoiceName without .htm,
                            // the request's head fields, the record ID, the selected cashier and
                            // the issue time in FileNameDateTimeFormat.
                            File.WriteAllBytes(Path.Combine(SharedSettings.Instance.InvoicePath,
                                FileNameParser.ParseFileName($"{SharedSettings.Instance.DefaultInvoiceName}".Replace(".htm", ""),
                                request.Invoice.Head.InvNum,
                                request.Invoice.Head.InvOrdNum,
                                request.Invoice.Head.BusinUnitCode,
                                request.Invoice.Head.TCRCode,
                                item.ID.ToString(),
                                SharedSettings.Instance.SelectedCashier,
                                request.Invoice.Head.IssueDateTime.ToString(FileNameParser.FileNameDateTimeFormat)
                                )), File.ReadAllBytes(SharedSettings.Instance.PDFTemplate)
                                .Concat(System.Text.Encoding.UTF8.GetBytes(
                                    "\r\n " + "<!-- " +
                                    new string(fileData)
                                    + " --> \r\n" + restOfInvoiceHTML)).ToArray());
                        }
                        else if (item.INVNO == null)
                        {
                            // A record without an INVNO prints the stored request of the first
                            // record with its IKOF, with no merge step. As above, that lookup
                            // always finds at least item itself.
                            RegisterInvoiceRequest invoice = null;
                            RegisterInvoiceResponse registerInvoiceResponse = null;
                            if (item != null)
                            {
                                invoice = (RegisterInvoiceRequest)new XmlSerializer(typeof(RegisterInvoiceRequest)).Deserialize(new StringReader(orderRequests.Where(a => a.IKOF == item.IKOF).FirstOrDefault().REQUEST));

                                registerInvoiceResponse = (RegisterInvoiceResponse)new XmlSerializer(typeof(RegisterInvoiceResponse)).Deserialize(new StringReader(orderRequests.Where(a => a.IKOF == item.IKOF).FirstOrDefault().RESPONSE));
                            }

                            var isSum = false;

                            HTMLReqRespM htmlReqRes;

                            // The same retry rule applies as in the numbered branch: one more
                            // attempt with isSum set to true when no receipt response comes back.
                            while (true)
                            {
                                // The arguments follow the numbered branch. Here, however, the
                                // stored invoice itself is passed as the request, and item.INVNO
                                // goes in as null.
                                htmlReqRes = SendeSlip.sendAndPrintToPrinter(invoice, item.INVNO, true, true, SharedSettings.Instance.ePOSPrinterIP,
                                invoice.Invoice.Head.IIC.Value, (invoice.Invoice.Head.IIC.TCRCode + '|' + invoice.Invoice.Head.IICOic + '|' + invoice.Invoice.Head.IssueDate.ToString("dd.MM.yyyy HH:mm:ss")),
                                registerInvoiceResponse.Body.RegisterInvoice.InvoiceResult.SDCDateTime.ToString("dd.MM.yyyy HH:mm:ss").Split(' ')[0],
                                registerInvoiceResponse.Body.RegisterInvoice.InvoiceResult.SDCDateTime.ToString("dd.MM.yyyy HH:mm:ss"),
                                true,
                                registerInvoiceResponse.Body.RegisterInvoice.InvoiceResult.SdcInvNum.ToString(), isSum);

                                if (htmlReqRes.ReceiptResponse != null || isSum)
                                {
                                    break;
                                }
                                else
                                {
                                    isSum = true;
                                }
                            }

                            var error = htmlReqRes.receipt_number == null ? htmlReqRes.error : null;

                            if (error != null)
                            {
                                // On an error, the zero padding is applied to the stored invoice
                                // itself, which is the object serialized below.
                                if (invoice.Invoice.Head.IICOic.Length < 40)
                                {
                                    invoice.Invoice.Head.IICOic = String.Empty.PadLeft(40 - invoice.Invoice.Head.IICOic.Length, '0') + invoice.Invoice.Head.IICOic;
                                }
                            }

                            // Like the numbered branch, this is a chain of ordered text
                            // replacements, here run over the stored invoice's serialized text.
                            // Each step also rewrites what earlier steps produced, and the
                            // declaration is prepended afterwards.
                            string xmlFormat = String.Format(@"<?xml version=""1.0"" encoding=""UTF-8""?>{0}", (spojiTekstualneKomentare(serializeInvoiceRequest(invoice)).InnerXml)
                              .Replace("utf-16", "UTF-8")
                              .Replace(" xmlns:xsd=\"http://www.w3.org/2001/XMLSchema\"", "")
                              .Replace(" xmlns:xsi=\"http://www.w3.org/2001/XMLSchema-instance\"", "")
                              .Replace("xmlns:FiscalizationTypes=\"http://eFiskalizacija.hr/FiscalizationTypes\"", "")
                              .Replace("xmlns:RequestTypes=\"http://eFiskalizacija.hr/RequestTypes\"", "")
                              .Replace("xmlns=\"http://eFiscalizacija.hr/SendReceiptTypes\"", "")
                              .Replace("Header", "RequestHeader")
                              .Replace("RegisterInvoice", "Request")
                              .Replace("Buyer", "InvoiceRequestBuyer")
                              .Replace("C", "PaymentAmounts_C")
                              .Replace("PPMV", "PaymentAmounts_PPMV")
                              .Replace("BS", "PaymentAmounts_BS")
                              .Replace("OtherTaxes", "InvoiceRequestItem")
                              .Replace("Item", "InvoiceRequestItem")
                              .Replace(" xsi:type=\"ns2:BuyerBusinessNameType\"", "")
                              .Replace(" xsi:type=\"ns3:BuyerEUMemberIdType\"", "")
                              .Replace("ns4:", "")
                              .Replace(" xmlns:ns2=\"http://www.apis-it.hr/fin/2012/types/f73\"", "")
                              .Replace(" xmlns:ns3=\"http://www.apis-it.hr/fin/2012/types/f73\"", "")
                              .Replace(" xmlns:ns4=\"http://www.apis-it.hr/fin/2014/types/f73\"", "")
                              .Replace("Invoice", "Invoice>")
                              .Replace("Notes", "Notes>")
                            );

                            string rdrLogic = null;
                            if (item.INVTYPE == "CORRECTIVE")
                            {
                                rdrLogic = "storno";
                            }

                            var fileData = xmlFormat.ToCharArray();
                            fileData = fileData.Where(a => a != '\0').ToArray();

                            var restOfInvoiceHTML = String.Format(@"{0}", htmlReqRes.receipt_number == null ? htmlReqRes.error : htmlReqRes.ReceiptResponse)
                               .Replace("this.click();", "javascript:window.open('', '_blank', 'menubar=no,toolbar=no,scrollbars=yes,resizable=yes,status=no,location=no').document.body.innerText = document.getElementById('data').textContent;")
                               .Replace("id=\"data\" style=\"visibility: hidden;\" ", "id=\"data\"")
                               .Replace("this.TCR_NUM", String.Format(@"""{0}""", invoice.Invoice.Head.IIC.TCRCode))
                               .Replace("this.OIC_NUM", String.Format(@"""{0}""", (invoice.Invoice.Head.IICOic.Length < 40) ? String.Empty.PadLeft(40 - invoice.Invoice.Head.IICOic.Length, '0') + invoice.Invoice.Head.IICOic : invoice.Invoice.Head.IICOic))
                               .Replace("this.DATETIME", String.Format(@"""{0}""", invoice.Invoice.Head.IssueDate.ToString("dd.MM.yyyy HH:mm:ss"))
                               + (rdrLogic == null ? "" : " + ' | ' + rdrLogic"));

                            // Only this branch fills the ISSUE placeholder. SUBSEQUENT records get
                            // the label 'Dostavna naknada', and every other type gets
                            // 'Račun/Storno Računa'; each is inserted as a quoted script string.
                            if (item.INVTYPE == "SUBSEQUENT")
                            {
                                restOfInvoiceHTML = restOfInvoiceHTML.Replace("this.ISSUE", "'Dostavna naknada'");
                            }
                            else
                            {
                                restOfInvoiceHTML = restOfInvoiceHTML.Replace("this.ISSUE", "'Račun/Storno Računa'");
                            }

                            // The file name and contents are built the same way as in the numbered
                            // branch, with the head fields taken from the stored invoice.
                            File.WriteAllBytes(Path.Combine(SharedSettings.Instance.InvoicePath,
                                FileNameParser.ParseFileName($"{SharedSettings.Instance.DefaultInvoiceName}".Replace(".htm", ""),
                                invoice.Invoice.Head.InvNum,
                                invoice.Invoice.Head.InvOrdNum,
                                invoice.Invoice.Head.BusinUnitCode,
                                invoice.Invoice.Head.TCRCode,
                                item.ID.ToString(),
                                SharedSettings.Instance.SelectedCashier,
                                invoice.Invoice.Head.IssueDateTime.ToString(FileNameParser.FileNameDateTimeFormat)
                                )), File.ReadAllBytes(SharedSettings.Instance.PDFTemplate)
                                .Concat(System.Text.Encoding.UTF8.GetBytes(
                                    "\r\n " + "<!-- " +
                                    new string(fileData)
                                    + " --> \r\n" + restOfInvoiceHTML)).ToArray());
                        }

                        // The record's own RESPONSE is parsed for the report. If it cannot be
                        // parsed, the catch below reports the record with no response, although
                        // its file has already been written.
                        var re = (RegisterInvoiceResponse)new XmlSerializer(typeof(RegisterInvoiceResponse)).Deserialize(new StringReader(item.RESPONSE));

                        // When AutoFiscalize is off, a null entry is added, so the list still has
                        // one entry per handled record.
                        reports.Add(SharedSettings.Instance.AutoFiscalize ? new DiagnosticsRaport<RegisterInvoiceRequest>
                        {
                            Request = (RegisterInvoiceRequest)new XmlSerializer(typeof(RegisterInvoiceRequest)).Deserialize(new StringReader(item.REQUEST)),
                            ReceiptResponse = re
                        }
                        : null);
                    }
                    catch
                    {
                        // The REQUEST is parsed again here. If that also throws, the exception
                        // escapes this catch, the outer catch ends the loop, and later records are
                        // neither printed nor reported.
                        reports.Add(new DiagnosticsRaport<RegisterInvoiceRequest>
                        {
                            Request = (RegisterInvoiceRequest)new XmlSerializer(typeof(RegisterInvoiceRequest)).Deserialize(new StringReader(item.REQUEST)),
                            ReceiptResponse = null
                        });
                    }
                }
            }
            catch { }

            return reports;
        }

        /// <summary>
        /// Rewrites in place the parsed receipt of every record in InvOrSno and InvOrSno2. It takes
        /// off quantities already covered by aggregated rows, rebuilds tax summaries, and in some
        /// cases turns a receipt into a correction. It returns the receipts that still have a
        /// nonzero quantity and updates the matching records' Q, VOIDED and REQUEST in
        /// orderRequests. Each record runs in its own try, so a failure leaves that record partly
        /// changed and the loop moves on to the next.
        /// </summary>
        private static List<RegisterInvoiceRequest> correctFinalInvoice(List<FiscalRequest> InvOrSno, List<FiscalRequest> InvOrSno2, IEnumerable<dynamic> xmlInvoices, IEnumerable<dynamic> aggSoFar, List<FiscalRequest> orderRequests, bool amountFix = false, bool includeSummarized = false)
        {
            var listOfStorno = new List<RegisterInvoiceRequest>();

            // Appends to the caller's first list object itself, so the caller's list grows. After
            // the first call in FiscalizeReceipt, origInvs holds the corrective records too.
            InvOrSno.AddRange(InvOrSno2);

            InvOrSno.ForEach(a =>
            {
                try
                {
                    // The receipt is found by INVNO, taking the first parsed one. If none matches,
                    // invoice is null, reading i throws, and the catch skips the record. receipt
                    // is the same object held in xmlInvoices, so every change below remains for
                    // later calls and for FiscalizeReceipt.
                    var invoice = xmlInvoices.FirstOrDefault(b => b.INVNO == a.INVNO);

                    RegisterInvoiceRequest receipt = invoice.i;

                    // Aggregated rows tied to this record through REF and the record's IKOF. When
                    // there are none, the whole adjustment block is skipped and the record goes
                    // straight to the final bookkeeping.
                    var fRequest = aggSoFar.Where(b => a.IKOF == b.REF).ToList();

                    if (fRequest.Any())
                    {
                        var invoiceItemTypes = new List<InvoiceItemType>();

                        // For each nonzero line, the quantities of rows with the same C, UPA, VR
                        // and R are subtracted from the receipt's own item objects, so the receipt
                        // keeps the reduced quantities. A null row quantity counts as 0. Lines
                        // left nonzero are copied into invoiceItemTypes. For example, Q 5 with one
                        // matching row of 2 is left at 3 and copied.
                        receipt.Invoice.InvoiceItems.Where(c => c.Q != 0).ToList().ForEach(s =>
                        {
                            fRequest.ForEach(b =>
                            {
                                if (b.C == s.C && b.UPA == s.UPA && b.VR == s.VR && b.R == s.R)
                                {
                                    s.Q -= b.Q ?? 0;
                                }
                            });

                            if (s.Q != 0)
                            {
                                invoiceItemTypes.Add(new InvoiceItemType
                                {
                                    Description = s.Description,
                                    N = s.N,
                                    PA = s.PA,
                                    Q = s.Q,
                                    R = s.R,
                                    C = s.C,
                                    U = s.U,
                                    UPA = s.UPA,
                                    UPB = s.UPB,
                                    VR = s.VR,
                                    BS = s.BS,
                                    PPMV = s.PPMV
                                });
                            }
                        });

                        // Merges copied lines that share N, C, VR, UPA, UPB and R into one line
                        // with the summed quantity, and drops lines that sum to 0. The merged
                        // lines carry only those fields and Q; Description, U and PA are not
                        // carried over.
                        var listItems = invoiceItemTypes.Select(s => new
                        {
                            u = s.U,
                            n = s.N,
                            UPB = s.UPB,
                            vrsta = s.vrsta,
                            C = s.C,
                            Q = s.Q,
                            VR = s.VR,
                            q = s.U,
                            PA = s.PA,
                            Description = s.Description,
                            R = s.R,
                            UPA = s.UPA

                        })
                        .GroupBy(pa => new { pa.n, pa.C, pa.VR, pa.UPA, pa.UPB, pa.R })
                        .Select(x => new InvoiceItemType
                        {
                            Q = x.Sum(b => b.Q),
                            UPB = x.Key.UPB,
                            C = x.Key.C,
                            VR = x.Key.VR,
                            UPA = x.Key.UPA,
                            N = x.Key.n,
                            R = x.Key.R
                        })
                        .Where(b => b.Q != 0)
                        .Select(s =>
                        {
                            // A merged line with no copied line matching on C, UPA, VR and R ends
                            // with UPB 0. A line that has a match keeps the UPB from its group
                            // key.
                            if (!invoiceItemTypes.Any(b =>
                                    amountFix ? b.C == s.C && b.UPA == s.UPA && b.VR == s.VR && b.R == s.R : b.C == s.C && b.UPA == s.UPA && b.VR == s.VR && b.R == s.R
                                )
                            )
                            {
                                s.UPB = invoiceItemTypes.Count == 0 ? 0 : invoiceItemTypes.Any(b =>
                                    amountFix ? b.C == s.C && b.UPA == s.UPA && b.VR == s.VR && b.R == s.R : b.C == s.C && b.UPA == s.UPA && b.VR == s.VR && b.R == s.R
                                ) ? invoiceItemTypes.Find(b =>
                                    amountFix ? b.C == s.C && b.UPA == s.UPA && b.VR == s.VR && b.R == s.R : b.C == s.C && b.UPA == s.UPA && b.VR == s.VR && b.R == s.R
                                ).UPB : 0;
                            }

                            return s;
                        })
                        .Select(s =>
                        {
                            s.vrsta = null;
                            return s;
                        })
                        .ToList();

                        // Sets PA on each merged line, turning Q into a decimal through its text
                        // form. With amountFix, PA includes VAT and is rounded to 3 places;
                        // otherwise it is the net amount rounded to 2. For example, UPA 10, Q 3
                        // and VR 25 give 37.500 with amountFix and 30.00 without.
                        listItems.ForEach(li =>
                        {
                            if (amountFix)
                            {
                                li.PA = decimal.Round(((li.UPA * decimal.Parse(li.Q.ToString())) + ((li.UPA * decimal.Parse(li.Q.ToString())) * (li.VR / 100))), 3);
                            }
                            else
                            {
                                li.PA = decimal.Round(li.UPA * decimal.Parse(li.Q.ToString()), 2);
                            }
                        });

                        // The helper is repeated until it reports that nothing changed. It reports
                        // a change only when it removed a line, so the list shrinks on every pass.
                        while (manageInvoiceItemTypes(listItems, aggSoFar, orderRequests)) { }

                        // Aggregated rows that belong, by INVNO or REFNO, to a record whose IKOF
                        // is the receipt's IICOic or its corrective IICRef. ToList fixes the set
                        // here; the cancellation test and the reference lines below both read it.
                        var fixedAggSoFar = aggSoFar.Where(c => orderRequests.Any(b => (b.INVNO == c.INVNO || b.INVNO == c.REFNO) && (b.IKOF == receipt.Invoice.Head.IICOic || (receipt.Invoice.CorrectiveInv != null && b.IKOF == receipt.Invoice.CorrectiveInv.IICRef)))).ToList();

                        // For a follow-up record, the receipt is replaced by a copy with the same
                        // header objects and one new line. Head and PaymentAmounts are shared with
                        // the original parsed receipt, so the zeroing and clearing below also
                        // change that receipt in xmlInvoices.
                        if (a.SUBSEQUENT == true)
                        {
                            var newRequest = new RegisterInvoiceRequest
                            {
                                Body = receipt.Body,
                                BusinessApplicationHeader = receipt.BusinessApplicationHeader,
                                Header = receipt.Header,
                                Invoice = new InvoiceTypeRequest
                                {
                                    PaymentAmounts = receipt.Invoice.PaymentAmounts,
                                    Head = receipt.Invoice.Head,
                                    InvoiceItems = new InvoiceItemType[] { }
                                }
                            };

                            newRequest.Invoice.PaymentAmounts.B_VAT = 0;
                            newRequest.Invoice.PaymentAmounts.PDV = 0;
                            newRequest.Invoice.Head.IICOic = null;
                            // Sets today's date with no time part on the shared Head.
                            newRequest.Invoice.Head.IssueDate = DateTime.Today;
                            
                            if (newRequest.Invoice.Buyer == null)
                            {
                                newRequest.Invoice.Buyer = new Buyer();
                            }

                            // Any buyer data is replaced by a NoBuyerId marker, and the VAT number
                            // and business name are cleared.
                            newRequest.Invoice.Buyer.NoBuyerId = new NoBuyerId();
                            newRequest.Invoice.Buyer.VATNumber = null;
                            newRequest.Invoice.Buyer.BusinessName = null;

                            newRequest.Invoice.PaymentAmounts.C = new C
                            {
                                CD = 0,
                                PostFiscalCD = 0
                            };

                            newRequest.Invoice.PaymentAmounts.PPMV = new PPMV
                            {
                                P = 0,
                                PostFiscalP = 0
                            };

                            newRequest.Invoice.PaymentAmounts.BS = new BS
                            {
                                AEZ = 0,
                                AMT = 0,
                                BS = 0,
                                OTI = 0,
                                PDVC = 0,
                                PostFiscal = 0,
                                PPMV = 0,
                                ISP = 0,
                                NN = 0
                            };

                            try
                            {
                                // The single line has N, UPA and UPB equal to the record's AMOUNT,
                                // or 0 when null, with quantity and rate 0. Its code is 's'
                                // followed by a random number from 1000 up to 9998, such as s4821,
                                // and each receipt gets a new Random instance.
                                var item = new InvoiceItemType
                                {
                                    Description = "Dostavna naknada",
                                    N = a.AMOUNT ?? 0,
                                    PA = 0,
                                    Q = 0,
                                    R = 0,
                                    C = "s" + new Random().Next(1000, 9999),
                                    U = Kurs.Units.Komad,
                                    UPA = a.AMOUNT ?? 0,
                                    UPB = a.AMOUNT ?? 0,
                                    VR = 0,
                                    BS = null,
                                    PPMV = null
                                };

                                newRequest.Invoice.InvoiceItems = new InvoiceItemType[] { item };

                                receipt = newRequest;
                            }
                            catch { }
                        }

                        // With no copied lines left, this record ends here. The receipt is not
                        // returned, and the record's Q, VOIDED and REQUEST stay as they are,
                        // although the receipt's item quantities were already reduced.
                        if (invoiceItemTypes.Count == 0) { return; }

                        eFiscal.Shared.FiscalService.SameTaxType[] sameTaxTypes;

                        var correctiveLogic2 = false;

                        // Only for a plain receipt with no related aggregated rows. If its rounded
                        // total matches the record's amount, it is turned into a full
                        // cancellation. Otherwise its tax summary is rebuilt here, and
                        // correctiveLogic2 keeps the general summary step below from running.
                        if (receipt.Invoice.CorrectiveInv == null && fixedAggSoFar.Count == 0)
                        {
                            // The left side is Head.B_VAT plus Head.PDV rounded to 2 places. The
                            // right side is RequestAmount for this receipt, or 0 when null,
                            // rounded to 2 places with amountFix and to 3 without. For example,
                            // 12.50 and 12.5 count as equal.
                            if (decimal.Round(receipt.Invoice.Head.B_VAT + receipt.Invoice.Head.PDV, 2) ==
                                    decimal.Round(a.RequestAmount(receipt) ?? 0 * -1, amountFix ? 2 : 3)
                                )
                            {
                                // The corrective section gets a fixed note and an offset whose
                                // item is the taxed type when Head.R is nonzero and the tax-free
                                // type otherwise.
                                receipt.Invoice.CorrectiveInv = new CorrectiveInvoiceType
                                {
                                    CANNote = "Ponisteni racun",
                                    CANOffset = new CANOffsetType
                                    {
                                        Item = receipt.Invoice.Head.R != 0M ? new CANOffsetTypeTax() { } : (object)new CANOffsetTypeTaxFree { }
                                    }
                                };

                                receipt.Invoice.CorrectiveInv.InvNumInvRef = a.OIBOP;

                                // Only lines with a VR above 0 are listed as referenced items;
                                // zero-rate lines are left out.
                                receipt.Invoice.CorrectiveInv.InvoiceItemsRef = receipt.Invoice.InvoiceItems
                                .Where(c => c.VR > 0)
                                .Select(b => new InvoiceItemType
                                {
                                    C = b.C,
                                    Description = b.Description,
                                    N = b.N,
                                    Q = b.Q,
                                    PA = b.PA,
                                    UPA = b.UPA,
                                    UPB = b.UPB,
                                    VR = b.VR,
                                    U = b.U
                                })
                                .ToArray();

                                receipt.Invoice.CorrectiveInv.IICRef = receipt.Invoice.Head.IICOic;

                                // The export invoice copies the issue dates, OicInv and all
                                // current lines from the receipt. The SDC date is the record's
                                // SDCDATETIME parsed with DateTime.Parse under the current
                                // culture, or Head.SDCDateTime when that text is null.
                                var exportInvoiceType = new ExportInvoiceType
                                {
                                    CANNote = "Ponisteni racun",
                                    InvNumInvRef = a.OIBOP,
                                    IssueDateInvRef = receipt.Invoice.Head.IssueDate,
                                    IssueDateTimeInvRef = receipt.Invoice.Head.IssueDateTime,
                                    OicInvRef = receipt.Invoice.Head.OicInv,
                                    InvoiceItemsRef = receipt.Invoice.InvoiceItems,
                                    SDCDateInvRef = a.SDCDATETIME == null ? receipt.Invoice.Head.SDCDateTime : DateTime.Parse(a.SDCDATETIME),
                                };

                                // The cast throws if the body is not of the export body type. That
                                // sends the record to the catch before receipt is replaced.
                                var exportRegisterInvoiceRequest = new ExportRegisterInvoiceRequest
                                {
                                    Body = (BodyExportRegisterInvoiceReqType)receipt.Body,
                                    BusinessApplicationHeader = receipt.BusinessApplicationHeader,
                                    Header = receipt.Header,
                                    Invoice = exportInvoiceType
                                };

                                // receipt now points to a new request whose Invoice is the export
                                // invoice. The parsed receipt in xmlInvoices is not replaced; this
                                // new object is what the later steps change and what may be
                                // returned.
                                receipt = new RegisterInvoiceRequest
                                {
                                    Body = exportRegisterInvoiceRequest.Body,
                                    BusinessApplicationHeader = exportRegisterInvoiceRequest.BusinessApplicationHeader,
                                    Header = exportRegisterInvoiceRequest.Header,
                                    Invoice = exportRegisterInvoiceRequest.Invoice
                                };
                            }
                            else
                            {
                                // With any item whose R is above 0, two tax groups are built at
                                // the VR of the first item with nonzero R. The first covers items
                                // with nonzero R, charged at that rate and rounded to 2 places;
                                // the second covers items with R zero, at no charge. For example,
                                // PA 100 with R and PA 40 without, both at VR 25, give bases 100
                                // and 40 with charges 25.00 and 0. If no item has R zero, First
                                // throws and the record goes to the catch.
                                if (receipt.Invoice.InvoiceItems.Any(b => b.R > decimal.Zero))
                                {
                                    sameTaxTypes = new eFiscal.Shared.FiscalService.SameTaxType[]
                                     {
                            new eFiscal.Shared.FiscalService.SameTaxType
                            {
                                BaseAmount = Math.Abs(receipt.Invoice.InvoiceItems
                                .Where(b => b.VR == receipt.Invoice.InvoiceItems.FirstOrDefault(c => c.R != decimal.Zero).VR && b.R != decimal.Zero).Sum(b => b.PA)),
                                NonTaxableAmount = 0,
                                Turnover = eFiscal.Shared.FiscalService.Turnover.RegularTurnoverDomesticIncomplete,
                                ChargeAmount = Math.Round(receipt.Invoice.InvoiceItems.Where(b => b.VR == receipt.Invoice.InvoiceItems.FirstOrDefault(c => c.R != decimal.Zero).VR && b.R != decimal.Zero).Sum(b => b.PA) * (receipt.Invoice.InvoiceItems.FirstOrDefault(b => b.VR == receipt.Invoice.InvoiceItems.FirstOrDefault(c => c.R != decimal.Zero).VR).VR / 100), 2),
                                VATRate = Math.Abs(receipt.Invoice.InvoiceItems.First(b => b.R != decimal.Zero).VR)
                                },
                            new eFiscal.Shared.FiscalService.SameTaxType
                            {
                                BaseAmount = Math.Abs(receipt.Invoice.InvoiceItems
                                .Where(b => b.VR == receipt.Invoice.InvoiceItems.Where(c => c.R != decimal.Zero).FirstOrDefault().VR && b.R == decimal.Zero).Sum(b => b.PA)),
                                NonTaxableAmount = 0,
                                Turnover = eFiscal.Shared.FiscalService.Turnover.RegularTurnoverDomesticIncomplete,
                                ChargeAmount = 0,
                                VATRate = Math.Abs(receipt.Invoice.InvoiceItems.First(b => b.R == decimal.Zero).VR)
                                }
                                     };
                                }
                                else
                                {
                                    // Without R items, one group covers the items at the VR of the
                                    // first item with a nonzero VR. Its charge is not rounded, and
                                    // VATRate is taken from the very first item. If every VR is 0,
                                    // reading VR from the missing item throws and the record goes
                                    // to the catch.
                                    sameTaxTypes = new eFiscal.Shared.FiscalService.SameTaxType[]
                                    {
                            new eFiscal.Shared.FiscalService.SameTaxType
                            {
                                BaseAmount = Math.Abs(receipt.Invoice.InvoiceItems
                                .Where(b => b.VR == receipt.Invoice.InvoiceItems.FirstOrDefault(c => c.VR != decimal.Zero).VR).Sum(b => b.PA)),
                                            NonTaxableAmount = 0,
                                Turnover = eFiscal.Shared.FiscalService.Turnover.RegularTurnoverDomesticIncomplete,
                                ChargeAmount = Math.Abs(receipt.Invoice.InvoiceItems.Where(b => b.VR == receipt.Invoice.InvoiceItems.FirstOrDefault(c => c.VR != decimal.Zero).VR).Sum(b => b.PA) * (receipt.Invoice.InvoiceItems.FirstOrDefault(b => b.VR == receipt.Invoice.InvoiceItems.FirstOrDefault(c => c.VR != decimal.Zero).VR).VR / 100)),
                                VATRate = Math.Abs(receipt.Invoice.InvoiceItems.First().VR)
                            }
                                    };
                                }

                                // PDVC is the sum of the group charges, and BS is the record's
                                // amount without its sign. The remaining payment amounts are reset
                                // to leave BS as the only filled one.
                                receipt.Invoice.PaymentAmounts.BS = new BS
                                {
                                    AEZ = 0,
                                    AMT = 0,
                                    BS = Math.Abs(a.AMOUNT ?? 0),
                                    ISP = 0,
                                    NN = 0,
                                    OTI = 0,
                                    PDVC = sameTaxTypes.Sum(b => b.ChargeAmount ?? 0),
                                    PostFiscal = BSPostFiscal.ON,
                                    PPMV = 0,
                                    SameTax = sameTaxTypes
                                };

                                receipt.Invoice.PaymentAmounts.PPMV = null;

                                receipt.Invoice.PaymentAmounts.B_VAT = 0;
                                receipt.Invoice.PaymentAmounts.PDV = 0;

                                receipt.Invoice.PaymentAmounts.C = new C
                                {
                                    CD = 0,
                                    PostFiscalCD = 0
                                };

                                // Marks that this receipt already has its summary, so the general
                                // summary step is skipped.
                                correctiveLogic2 = true;
                            }
                        }

                        // Reached by corrective receipts, by receipts with related rows, and by
                        // plain receipts that were turned into a full cancellation above.
                        if (!correctiveLogic2)
                        {
                            // The groups are built as in the branch above, but every VATRate is
                            // made non-negative, and a zero rate becomes a plain 0M. The -0M test
                            // matches any zero, since decimal zero compares equal whatever its
                            // sign. Charges are left unset here and filled by aggregatedSameTax.
                            if (receipt.Invoice.InvoiceItems.Any(b => b.R > decimal.Zero))
                            {
                                sameTaxTypes = new eFiscal.Shared.FiscalService.SameTaxType[]
                                {
                                new eFiscal.Shared.FiscalService.SameTaxType
                                {
                                    BaseAmount = Math.Abs(receipt.Invoice.InvoiceItems
                                    .Where(b => b.VR == receipt.Invoice.InvoiceItems.Where(c => c.R != decimal.Zero).FirstOrDefault().VR && b.R != decimal.Zero).Sum(b => b.PA)),
                                    NonTaxableAmount = 0,
                                    Turnover = eFiscal.Shared.FiscalService.Turnover.RegularTurnoverDomesticIncomplete,
                                    VATRate = receipt.Invoice.InvoiceItems.Where(b => b.R != decimal.Zero).FirstOrDefault().VR == -0M ? 0M : Math.Abs(receipt.Invoice.InvoiceItems.Where(b => b.R != decimal.Zero).FirstOrDefault().VR)
                                },
                                new eFiscal.Shared.FiscalService.SameTaxType
                                {
                                    BaseAmount = Math.Abs(receipt.Invoice.InvoiceItems
                                    .Where(b => b.VR == receipt.Invoice.InvoiceItems.Where(c => c.R != decimal.Zero).FirstOrDefault().VR && b.R == decimal.Zero).Sum(b => b.PA)),
                                    NonTaxableAmount = 0,
                                    Turnover = eFiscal.Shared.FiscalService.Turnover.RegularTurnoverDomesticIncomplete,
                                    VATRate = receipt.Invoice.InvoiceItems.Where(b => b.R == decimal.Zero).FirstOrDefault().VR == -0M ? 0M : Math.Abs(receipt.Invoice.InvoiceItems.Where(b => b.R == decimal.Zero).FirstOrDefault().VR)
                                 }
                                };
                            }
                            else
                            {
                                // Without R items there is a single group, at the rate of the
                                // first item with a nonzero VR.
                                sameTaxTypes = new eFiscal.Shared.FiscalService.SameTaxType[]
                                {
                                new eFiscal.Shared.FiscalService.SameTaxType
                                {
                                    BaseAmount = Math.Abs(receipt.Invoice.InvoiceItems
                                    .Where(b => b.VR == receipt.Invoice.InvoiceItems.Where(c => c.VR != decimal.Zero).FirstOrDefault().VR).Sum(b => b.PA)),
                                    NonTaxableAmount = 0,
                                    Turnover = eFiscal.Shared.FiscalService.Turnover.RegularTurnoverDomesticIncomplete,
                                    VATRate = receipt.Invoice.InvoiceItems.Where(b => b.VR != decimal.Zero).FirstOrDefault().VR == -0M ? 0M : Math.Abs(receipt.Invoice.InvoiceItems.Where(b => b.VR != decimal.Zero).FirstOrDefault().VR)
                                }
                                };
                            }

                            // This local function picks the tax group whose rate equals the first
                            // matching item's rate: items with R for key "R", items without R
                            // otherwise; when both groups share a rate, "R" takes the first group
                            // and the other key the last. It then recomputes that group's charge as
                            // the sum of its items' PA times the rate, rounded to 2 places. For
                            // example, PA 100 at VR 25 gives 25.00.
                            SameTaxType aggregatedSameTax(string key)
                            {
                                return (key == "R" ? sameTaxTypes : sameTaxTypes.Reverse()).Where(c => c.VATRate == receipt.Invoice.InvoiceItems.Where(b => key == "R" ? b.R != decimal.Zero : b.R == decimal.Zero).FirstOrDefault().VR)
                                            .Select(s =>
                                             {
                                                 s.ChargeAmount = Math.Round(receipt.Invoice.InvoiceItems
                                                     .Where(d => d.VR == s.VATRate && (key == "R" ? d.R != decimal.Zero : d.R == decimal.Zero))
                                                     .Sum(b => b.PA)
                                                     * (receipt.Invoice.InvoiceItems.FirstOrDefault(d => d.VR == s.VATRate && (key == "R" ? d.R != decimal.Zero : d.R == decimal.Zero)).VR / 100), 2);

                                                 return s;
                                             })
                                            .First();
                            }

                            // PDVC takes the receipt's PDV before it is zeroed further down, so
                            // that order must stay. SameTax holds the R group and then the other
                            // group when any item has R above 0, and only the other group
                            // otherwise. Each aggregatedSameTax call also rewrites the
                            // ChargeAmount of the group it returns. If no group matches, First
                            // throws and the record goes to the catch.
                            receipt.Invoice.PaymentAmounts.BS = new BS
                            {
                                AEZ = 0,
                                AMT = 0,
                                BS = Math.Abs(a.AMOUNT ?? 0),
                                ISP = 0,
                                NN = 0,
                                OTI = 0,
                                PDVC = receipt.Invoice.PaymentAmounts.PDV,
                                ToBeIgnoredByUITSinceTheyDoNotSendNamespaceForThem = false,
                                PostFiscal = BSPostFiscal.ON,
                                PPMV = 0,
                                SameTax = receipt.Invoice.InvoiceItems.Any(b => b.R > decimal.Zero)
                                    ? new SameTaxType[] {
                                    aggregatedSameTax("R"),
                                    aggregatedSameTax("")
                                }
                                : new SameTaxType[] { aggregatedSameTax("") },
                            };

                            // PPMV is dropped, and B_VAT, PDV and the C amounts are zeroed,
                            // leaving BS as the only filled payment amount.
                            receipt.Invoice.PaymentAmounts.PPMV = null;

                            receipt.Invoice.PaymentAmounts.B_VAT = 0;
                            receipt.Invoice.PaymentAmounts.PDV = 0;

                            receipt.Invoice.PaymentAmounts.C = new C
                            {
                                CD = 0,
                                PostFiscalCD = 0
                            };
                        }

                        // InvoiceItems here hold the quantities reduced at the subtraction step,
                        // because that step changed the receipt's own item objects.
                        if (receipt.Invoice.InvoiceItems.Any(b => b.Q != 0))
                        {
                            // Reference lines are built only when the receipt has no IICOic and
                            // related rows exist. CorrectiveInv must be set by then, or the
                            // assignment below throws and the record goes to the catch.
                            if ((receipt.Invoice.Head.IICOic == null) && (fixedAggSoFar.Count != 0))
                            {
                                var refItems = new List<eFiscal.Shared.FiscalService.InvoiceItemType>();

                                receipt.Invoice.InvoiceItems.ToList().ForEach(b =>
                                    {
                                        // Each receipt line takes the first related row with the
                                        // same UPA, C, VR and R. Its PA is UPA times Q rounded to
                                        // 2 places; for example, UPA 2.5 and Q 3 give 7.50.
                                        var temp = fixedAggSoFar.Where(c => c.UPA == b.UPA && c.C == b.C && c.VR == b.VR && c.R == b.R)
                                        .Select(c => new InvoiceItemType
                                        {
                                            Q = c.Q,
                                            VR = c.VR,
                                            UPA = c.UPA,
                                            INVNO = c.INVNO,
                                            C = c.C,
                                            PA = Decimal.Round(c.UPA.Value * decimal.Parse(c.Q.ToString()), 2)
                                        })
                                        .FirstOrDefault();

                                        if (temp != null)
                                        {
                                            refItems.Add(temp);
                                        }
                                    });

                                // With no matches, a single placeholder line with an empty code
                                // and zero amounts is used, so the reference list is never empty.
                                receipt.Invoice.CorrectiveInv.InvoiceItemsRef = refItems.Count == 0 ? new InvoiceItemType[] { new InvoiceItemType() { C = "", N = 0, PA = 0, U = "", UPA = 0, UPB = 0, VR = 0 } } : refItems.ToArray();
                            }
                        }
                    }

                    // With amountFix, each line of a corrective receipt gets UPB equal to UPA.
                    // ToList is what runs the Select; without it UPB would stay unchanged.
                    if (amountFix)
                    {
                        if (receipt.Invoice.CorrectiveInv != null)
                        {
                            receipt.Invoice.InvoiceItems.Select(b => { b.UPB = b.UPA; return b; }).ToList();
                        }
                    }

                    // A receipt with any nonzero quantity is returned. It is added to the result
                    // before the record update below, so it stays in the result even if that
                    // update throws.
                    if (receipt.Invoice.InvoiceItems.Any(b => b.Q != 0))
                    {
                        listOfStorno.Add(receipt);

                        if (receipt.Invoice.CorrectiveInv == null)
                        {
                            // Finds the first non-follow-up record whose IKOF is Get_IICOic of the
                            // receipt's OicInv; First throws when there is none.
                            var ikofNotSent = orderRequests.First(b => b.SUBSEQUENT == false && b.IKOF == (receipt.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(receipt.Invoice.Head.OicInv) : receipt.Invoice.CorrectiveInv.IICRef));

                            // IICOic is cleared before the receipt is serialized below, so the
                            // stored REQUEST carries no IICOic.
                            receipt.Invoice.Head.IICOic = null;

                            // Subtracts the first related row's quantity; a record at 3 with a
                            // first row of 3 drops to 0 and is marked voided. With no related
                            // rows, FirstOrDefault gives null and reading Q throws. Q, VOIDED and
                            // REQUEST then keep their old values, while IICOic is already cleared.
                            ikofNotSent.Q -= fRequest.FirstOrDefault().Q;

                            if (ikofNotSent.Q == 0)
                            {
                                ikofNotSent.VOIDED = true;
                            }

                            // The rewritten receipt replaces the record's stored REQUEST, so later
                            // parsing of this record, such as in the print loop, sees the changed
                            // receipt.
                            ikofNotSent.REQUEST = ObjectSerialize.ToXML(receipt).OuterXml;
                        }
                    }
                    else if (a.SUBSEQUENT != true)
                    {
                        // A receipt left with no nonzero quantity marks its record voided;
                        // follow-up records are left unchanged.
                        var ikofNotSent = orderRequests.First(b => b.SUBSEQUENT == false && b.IKOF == (receipt.Invoice.CorrectiveInv == null ? Misc.Get_IICOic(receipt.Invoice.Head.OicInv) : receipt.Invoice.CorrectiveInv.IICRef));

                        ikofNotSent.VOIDED = true;
                    }
                }
                catch (Exception err)
                {
                }
            });

            return listOfStorno;
        }

        /// <summary>
        /// This method removes list lines that pair off against aggregated rows by code, quantity,
        /// price and rate, and trims partial quantities. It returns true when it removed a line.
        /// aggSoFar is filtered only in the local copy, so the caller's sequence is unchanged.
        /// </summary>
        private static bool manageInvoiceItemTypes(List<InvoiceItemType> listItems, IEnumerable<dynamic> aggSoFar, List<FiscalRequest> orderRequests)
        {
            // Set to true after each removal. A failed lookup in the exact-match loop sets it back
            // to false, so the caller can stop even though an earlier step in the same call
            // removed a line.
            var keepGoing = false;

            // The first pass works per record: the list lines whose INVNO equals that of the first
            // record sharing the record's IKOF are paired against the aggregated rows with that
            // INVNO. Each record runs in its own try.
            orderRequests
                .ForEach(x =>
                {
                    try
                    {
                        var match = orderRequests.Where(o => o.IKOF == x.IKOF)
                        .FirstOrDefault();

                        listItems.Where(a => a.INVNO == match.INVNO).ToList().ForEach(s =>
                        {
                            // Matches lines with the same INVNO, C, UPA and VR whose Q equals the
                            // absolute quantity of s; for example, a line at -2 looks for lines at
                            // 2.
                            Func<eFiscal.Shared.FiscalService.InvoiceItemType, bool> findInt = a => a.INVNO == match.INVNO && a.C == s.C && a.Q == Math.Abs(s.Q) && a.UPA == s.UPA && a.VR == s.VR;

                            if (listItems.Any(findInt))
                            {
                                // This query is built over aggSoFar as it stands now. Rows
                                // filtered out by the reassignment of aggSoFar below are still
                                // seen by later turns of the while.
                                var invoiceGroup = aggSoFar.Where(g => g.INVNO == match.INVNO);
                                if (invoiceGroup.Count() > 0)
                                {
                                    InvoiceItemType sx;
                                    // Each turn removes the first exact match when this invoice
                                    // has a row with the same C, Q, UPA and VR, and filters every
                                    // such row out of the local aggSoFar. The first match without
                                    // such a row ends the loop.
                                    while (((sx = listItems.FirstOrDefault(findInt)) != null))
                                    {
                                        var sq = invoiceGroup.Where(g => g.C == sx.C && g.Q == sx.Q && g.UPA == sx.UPA && g.VR == sx.VR);
                                        if (sq.Count() > 0)
                                        {
                                            listItems.Remove(sx);
                                            aggSoFar = aggSoFar.Where(g => !(g.C == sx.C && g.Q == sx.Q && g.UPA == sx.UPA && g.VR == sx.VR));

                                            keepGoing = true;
                                        }
                                        else { keepGoing = false; break; }
                                    }
                                }
                            }
                            else if (listItems.Any(a => a.C == s.C && a.Q == Math.Abs(s.Q) && a.UPA == s.UPA && a.VR == s.VR) == false)
                            {
                                // When no line anywhere has the exact absolute quantity, the
                                // quantity of s is covered piece by piece. left starts at the
                                // absolute Q of s, and invoiceNumbers keeps the invoices already
                                // used so the searches below skip them.
                                var left = Math.Abs(s.Q);

                                var invoiceNumbers = new List<int>();

                                // Candidate lines share C, UPA, VR and R with s, hold at least
                                // left in quantity, and have an INVNO not used yet.
                                Func<eFiscal.Shared.FiscalService.InvoiceItemType, bool> findLeft = a => (a.C == s.C && a.UPA == s.UPA && a.VR == s.VR && a.R == s.R && a.Q >= left && !invoiceNumbers.Contains(a.INVNO));

                                while (left > 0)
                                {
                                    // When no candidate line exists, item is null and building the
                                    // row list throws, which ends this record's work in the catch.
                                    var item = listItems.FirstOrDefault(findLeft);

                                    // Rows for the same item key from invoices not yet used; an
                                    // empty set ends the search.
                                    var invoiceGroup = aggSoFar.Where(g => g.C == item.C && g.UPA == item.UPA && g.VR == item.VR && g.R == item.R && !invoiceNumbers.Contains(g.INVNO.Value)).ToList();
                                    if (invoiceGroup.Count() != 0)
                                    {
                                        if (invoiceNumbers.Contains(invoiceGroup.FirstOrDefault().INVNO.Value))
                                            break;

                                        // Rows whose quantity differs from left. More than one
                                        // ends the search. With exactly one, the code needs a
                                        // smaller line, above 0 and below left, that pairs exactly
                                        // with a row of that invoice; it then takes that line's
                                        // quantity off left and removes it. For example, left 5
                                        // and a line of 2 matching a row of 2 from invoice 7 leave
                                        // left at 3, with invoice 7 marked used.
                                        var notEqual = invoiceGroup.Where(g => g.Q != left).ToList();
                                        if (notEqual.Count() > 0)
                                        {
                                            if (notEqual.Count() > 1)
                                                break;

                                            var secondInvoice = notEqual.First();
                                            var item2 = listItems.Find(it =>
                                            it.C == secondInvoice.C &&
                                            it.VR == secondInvoice.VR &&
                                            it.UPA == secondInvoice.UPA &&
                                            it.Q < left && it.Q > 0 && it.R == secondInvoice.R
                                            );
                                            if (item2 == null)
                                                break;

                                            var invoiceGroup2 = aggSoFar.Where(g => g.INVNO == secondInvoice.INVNO);

                                            if (invoiceGroup2.Count() > 0)
                                            {
                                                var sq = invoiceGroup2.Where(g => g.C == item2.C && g.Q == item2.Q && g.UPA == item2.UPA && g.VR == item2.VR);
                                                if (sq.Count() > 0)
                                                {
                                                    left -= item2.Q;
                                                    invoiceNumbers.Add(secondInvoice.INVNO.Value);
                                                    listItems.Remove(item2);
                                                    aggSoFar = aggSoFar.Where(g => !(g.C == item2.C && g.Q == item2.Q && g.UPA == item2.UPA && g.VR == item2.VR));

                                                    keepGoing = true;

                                                    continue;
                                                }
                                            }

                                            break;
                                        }

                                        // When every row equals left, the first row's invoice is
                                        // parsed from the REQUEST of the first record with that
                                        // INVNO. A line is removed only if that invoice has an
                                        // item with the row's C, Q, UPA and VR. First throws when
                                        // no record has that INVNO, which sends this record to the
                                        // catch.
                                        var ff = invoiceGroup.First();
                                        var byInv = (RegisterInvoiceRequest)new XmlSerializer(typeof(RegisterInvoiceRequest)).Deserialize(new StringReader(orderRequests.First(b => b.INVNO == ff.INVNO).REQUEST));
                                        var itt = byInv.Invoice.InvoiceItems.Where(it =>
                                        it.C == ff.C &&
                                        it.Q == ff.Q &&
                                        it.UPA == ff.UPA &&
                                        it.VR == ff.VR
                                        );
                                        if (itt.Count() > 0)
                                        {
                                            // Only a candidate whose quantity equals left is
                                            // removed; a larger one ends the loop with left
                                            // unchanged.
                                            while ((item = listItems.FirstOrDefault(findLeft)) != null)
                                            {
                                                if (left == item.Q)
                                                {
                                                    listItems.Remove(item);

                                                    left = 0;

                                                    keepGoing = true;

                                                    break;
                                                }
                                                else { break; }
                                            }
                                        }

                                        // Another pass would find the same lines and rows, so the
                                        // search ends here whether or not a line was removed.
                                        break;
                                    }
                                    else { break; }
                                }
                            }
                        });
                    }
                    catch (Exception err)
                    {
                    }
                });

            // The second pass works per line over a copy made by ToList, so lines removed during
            // the pass are still visited as s.
            listItems.ToList()
                .ForEach(s =>
                {
                    try
                    {
                        var left = Math.Abs(s.Q);

                        var invoiceNumbers = new List<int>();

                        // r starts as a match for every line. Without an exact-quantity line
                        // sharing C, UPA, VR and R, the first line of the list is taken, whatever
                        // it is; with one, r narrows like findLeft.
                        Func<eFiscal.Shared.FiscalService.InvoiceItemType, bool> r = a => 1 == 1;

                        if (listItems.Any(a => a.C == s.C && a.Q == Math.Abs(s.Q) && a.UPA == s.UPA && a.VR == s.VR && a.R == s.R))
                            r = a => (a.C == s.C && a.UPA == s.UPA && a.VR == s.VR && a.R == s.R && a.Q >= left && !invoiceNumbers.Contains(a.INVNO));

                        while (left > 0)
                        {
                            var item = listItems.FirstOrDefault(r);

                            // The row search and the single-differing-row step work as in the
                            // first pass.
                            var invoiceGroup = aggSoFar.Where(g => g.C == item.C && g.UPA == item.UPA && g.VR == item.VR && g.R == item.R && !invoiceNumbers.Contains(g.INVNO.Value)).ToList();
                            if (invoiceGroup.Count() != 0)
                            {
                                if (invoiceNumbers.Contains(invoiceGroup.FirstOrDefault().INVNO.Value))
                                    break;

                                var notEqual = invoiceGroup.Where(g => g.Q != left).ToList();
                                if (notEqual.Count() > 0)
                                {
                                    if (notEqual.Count() > 1)
                                        break;

                                    var secondInvoice = notEqual.First();
                                    var item2 = listItems.Find(it =>
                                    it.C == secondInvoice.C &&
                                    it.VR == secondInvoice.VR &&
                                    it.UPA == secondInvoice.UPA &&
                                    it.Q < left && it.Q > 0 && it.R == secondInvoice.R
                                    );
                                    if (item2 == null)
                                        break;

                                    var invoiceGroup2 = aggSoFar.Where(g => g.INVNO == secondInvoice.INVNO);

                                    if (invoiceGroup2.Count() > 0)
                                    {
                                        var sq = invoiceGroup2.Where(g => g.C == item2.C && g.Q == item2.Q && g.UPA == item2.UPA && g.VR == item2.VR);
                                        if (sq.Count() > 0)
                                        {
                                            left -= item2.Q;
                                            invoiceNumbers.Add(secondInvoice.INVNO.Value);
                                            listItems.Remove(item2);
                                            aggSoFar = aggSoFar.Where(g => !(g.C == item2.C && g.Q == item2.Q && g.UPA == item2.UPA && g.VR == item2.VR));

                                            keepGoing = true;

                                            continue;
                                        }
                                    }

                                    break;
                                }

                                var ff = invoiceGroup.First();
                                var byInv = (RegisterInvoiceRequest)new XmlSerializer(typeof(RegisterInvoiceRequest)).Deserialize(new StringReader(orderRequests.First(b => b.INVNO == ff.INVNO).REQUEST));
                                var itt = byInv.Invoice.InvoiceItems.Where(it =>
                                it.C == ff.C &&
                                it.Q == ff.Q &&
                                it.UPA == ff.UPA &&
                                it.VR == ff.VR
                                );
                                if (itt.Count() > 0)
                                {
                                    // Unlike the first pass, a line is removed when its quantity
                                    // is at most left, and that quantity is taken off left. For
                                    // example, left 5 and a line of 3 leave 2.
                                    while ((item = listItems.FirstOrDefault(r)) != null)
                                    {
                                        if (left >= item.Q)
                                        {
                                            left -= item.Q;

                                            listItems.Remove(item);

                                            keepGoing = true;

                                            break;
                                        }
                                        else { break; }
                                    }

                                    // Going on needs a positive line with the same C, VR and UPA
                                    // but a quantity below the absolute Q of s; without one the
                                    // search ends. Its fields are copied into newItem, whose Q is
                                    // the bound used below.
                                    var currentStorno = listItems.Find(a => a.C == s.C && a.Q < Math.Abs(s.Q) && a.Q > 0 && a.VR == s.VR && a.UPA == s.UPA);

                                    if (currentStorno == null)
                                    {
                                        break;
                                    }

                                    var newItem = new InvoiceItemType
                                    {
                                        Description = currentStorno.Description,
                                        N = currentStorno.N,
                                        Q = currentStorno.Q,
                                        R = currentStorno.R,
                                        C = currentStorno.C,
                                        U = currentStorno.U,
                                        UPA = currentStorno.UPA,
                                        UPB = currentStorno.UPB,
                                        VR = currentStorno.VR,
                                        BS = currentStorno.BS,
                                        PPMV = currentStorno.PPMV
                                    };

                                    while ((item = listItems.Find(a =>
                                        a.C == currentStorno.C && a.UPA == currentStorno.UPA &&
                                        a.VR == currentStorno.VR && a.R == s.R && a.Q >= left
                                        && !invoiceNumbers.Contains(a.INVNO) &&
                                        aggSoFar.Any(g =>
                                        (
                                            g.INVNO == byInv.Invoice.Head.InvNum &&
                                            g.C == item.C &&
                                            g.Q == item.Q &&
                                            g.UPA == item.UPA &&
                                            g.VR == item.VR)
                                        ))) != null)
                                    {
                                        // When newItem's quantity covers left, left is taken off
                                        // the found line and nothing remains; a line of 6 with
                                        // left 3 drops to 3. Otherwise the found line's quantity
                                        // is taken off left and the line is set to newItem's
                                        // quantity. For example, left 4 with a found line of 4 and
                                        // newItem at 2 ends with left 0 and the line at 2.
                                        if (newItem.Q >= left)
                                        {
                                            item.Q -= left;

                                            left = 0;

                                            break;
                                        }
                                        else if (left > newItem.Q)
                                        {
                                            left -= item.Q;

                                            item.Q = newItem.Q;

                                            break;
                                        }
                                    }

                                    // If quantity is still left, the same search is repeated
                                    // without the R and invoice-number conditions, and then the
                                    // outer loop goes on.
                                    if (left > 0)
                                    {
                                        while ((item = listItems.Find(a =>
                                        a.C == currentStorno.C && a.UPA == currentStorno.UPA &&
                                        a.VR == currentStorno.VR && a.Q >= left
                                        && !invoiceNumbers.Contains(a.INVNO) &&
                                        aggSoFar.Any(g =>
                                        (
                                            g.C == item.C &&
                                            g.Q == item.Q &&
                                            g.UPA == item.UPA &&
                                            g.VR == item.VR)
                                        ))) != null)
                                        {
                                            if (newItem.Q >= left)
                                            {
                                                item.Q -= left;

                                                left = 0;

                                                break;
                                            }
                                            else if (left > newItem.Q)
                                            {
                                                left -= item.Q;

                                                item.Q = newItem.Q;

                                                break;
                                            }
                                        }

                                        continue;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            else { break; }
                        }
                    }
                    catch (Exception err)
                    {
                    }
                });

            // The third pass repeats the second but skips lines with a negative quantity at VR 0.
            // When it narrows r, it matches lines without comparing R.
            listItems
                .Where(a => (a.Q < 0 && a.VR == 0) == false)
                .ToList()
                .ForEach(s =>
                {
                    try
                    {
                        var left = Math.Abs(s.Q);

                        var invoiceNumbers = new List<int>();

                        Func<eFiscal.Shared.FiscalService.InvoiceItemType, bool> r = a => 1 == 1;

                        if (listItems.Any(a => a.C == s.C && a.Q == Math.Abs(s.Q) && a.UPA == s.UPA && a.VR == s.VR))
                            r = a => (a.C == s.C && a.UPA == s.UPA && a.VR == s.VR && a.Q >= left && !invoiceNumbers.Contains(a.INVNO));

                        while (left > 0)
                        {
                            var item = listItems.FirstOrDefault(r);

                            var invoiceGroup = aggSoFar.Where(g => g.C == item.C && g.UPA == item.UPA && g.VR == item.VR && g.R == item.R && !invoiceNumbers.Contains(g.INVNO.Value)).ToList();
                            if (invoiceGroup.Count() != 0)
                            {
                                if (invoiceNumbers.Contains(invoiceGroup.FirstOrDefault().INVNO.Value))
                                    break;

                                var notEqual = invoiceGroup.Where(g => g.Q != left).ToList();
                                if (notEqual.Count() > 0)
                                {
                                    if (notEqual.Count() > 1)
                                        break;

                                    var secondInvoice = notEqual.First();
                                    var item2 = listItems.Find(it =>
                                    it.C == secondInvoice.C &&
                                    it.VR == secondInvoice.VR &&
                                    it.UPA == secondInvoice.UPA &&
                                    it.Q < left && it.Q > 0 && it.R == secondInvoice.R
                                    );
                                    if (item2 == null)
                                        break;

                                    var invoiceGroup2 = aggSoFar.Where(g => g.INVNO == secondInvoice.INVNO);

                                    if (invoiceGroup2.Count() > 0)
                                    {
                                        var sq = invoiceGroup2.Where(g => g.C == item2.C && g.Q == item2.Q && g.UPA == item2.UPA && g.VR == item2.VR);
                                        if (sq.Count() > 0)
                                        {
                                            left -= item2.Q;
                                            invoiceNumbers.Add(secondInvoice.INVNO.Value);
                                            listItems.Remove(item2);
                                            aggSoFar = aggSoFar.Where(g => !(g.C == item2.C && g.Q == item2.Q && g.UPA == item2.UPA && g.VR == item2.VR));

                                            keepGoing = true;

                                            continue;
                                        }
                                    }

                                    break;
                                }

                                var ff = invoiceGroup.First();
                                var byInv = (RegisterInvoiceRequest)new XmlSerializer(typeof(RegisterInvoiceRequest)).Deserialize(new StringReader(orderRequests.First(b => b.INVNO == ff.INVNO).REQUEST));
                                var itt = byInv.Invoice.InvoiceItems.Where(it =>
                                it.C == ff.C &&
                                it.Q == ff.Q &&
                                it.UPA == ff.UPA &&
                                it.VR == ff.VR
                                );
                                if (itt.Count() > 0)
                                {
                                    while ((item = listItems.FirstOrDefault(r)) != null)
                                    {
                                        if (left >= item.Q)
                                        {
                                            left -= item.Q;

                                            listItems.Remove(item);

                                            keepGoing = true;

                                            break;
                                        }
                                        else { break; }
                                    }

                                    var currentStorno = listItems.Find(a => a.C == s.C && a.Q < Math.Abs(s.Q) && a.Q > 0 && a.VR == s.VR && a.UPA == s.UPA);

                                    if (currentStorno == null)
                                    {
                                        break;
                                    }

                                    var newItem = new InvoiceItemType
                                    {
                                        Description = currentStorno.Description,
                                        N = currentStorno.N,
                                        Q = currentStorno.Q,
                                        R = currentStorno.R,
                                        C = currentStorno.C,
                                        U = currentStorno.U,
                                        UPA = currentStorno.UPA,
                                        UPB = currentStorno.UPB,
                                        VR = currentStorno.VR,
                                        BS = currentStorno.BS,
                                        PPMV = currentStorno.PPMV
                                    };

                                    while ((item = listItems.Find(a =>
                                        a.C == currentStorno.C && a.UPA == currentStorno.UPA &&
                                        a.VR == currentStorno.VR && a.R == s.R && a.Q >= left
                                        && !invoiceNumbers.Contains(a.INVNO) &&
                                        aggSoFar.Any(g =>
                                        (
                                            g.INVNO == byInv.Invoice.Head.InvNum &&
                                            g.C == item.C &&
                                            g.Q == item.Q &&
                                            g.UPA == item.UPA &&
                                            g.VR == item.VR)
                                        ))) != null)
                                    {
                                        if (newItem.Q >= left)
                                        {
                                            item.Q -= left;

                                            left = 0;

                                            break;
                                        }
                                        else if (left > newItem.Q)
                                        {
                                            left -= item.Q;

                                            item.Q = newItem.Q;

                                            break;
                                        }
                                    }

                                    if (left > 0)
                                    {
                                        while ((item = listItems.Find(a =>
                                        a.C == currentStorno.C && a.UPA == currentStorno.UPA &&
                                        a.VR == currentStorno.VR && a.Q >= left
                                        && !invoiceNumbers.Contains(a.INVNO) &&
                                        aggSoFar.Any(g =>
                                        (
                                            g.C == item.C &&
                                            g.Q == item.Q &&
                                            g.UPA == item.UPA &&
                                            g.VR == item.VR)
                                        ))) != null)
                                        {
                                            if (newItem.Q >= left)
                                            {
                                                item.Q -= left;

                                                left = 0;

                                                break;
                                            }
                                            else if (left > newItem.Q)
                                            {
                                                left -= item.Q;

                                                item.Q = newItem.Q;

                                                break;
                                            }
                                        }

                                        continue;
                                    }
                                    else
                                    {
                                        break;
                                    }
                                }
                            }
                            else { break; }
                        }
                    }
                    catch (Exception err)
                    {
                    }
                });

            // Returns whatever keepGoing was last set to in any of the three passes.
            return keepGoing;
        }

        /// <summary>
        /// Posts each record at most once per OIBOP value. A record is sent when its docNo is null
        /// or differs from OIBOP and its AMOUNT is not 0; docNo is then set to OIBOP. A null AMOUNT
        /// counts as not 0, so such records are sent. A null OIBOP leaves docNo null, so the record
        /// is sent again on the next call.
        /// </summary>
        private static void del(List<FiscalRequest> items)
        {
            items.ForEach(a =>
            {
                if ((a.docNo == null || a.docNo != a.OIBOP) && a.AMOUNT != 0)
                {
                    // The message names InvoiceFrom and INVNO. If doPost throws, the exception
                    // leaves del and FiscalizeReceipt, since del runs outside any try.
                    JSONRequest.doPost(a, 2, "Invoice: " + a.InvoiceFrom + " Doc ordNum: " + a.INVNO + " // (formed)");

                    // Set only after the post returns, so a post that throws leaves the record to
                    // be sent again.
                    a.docNo = a.OIBOP;
                }
            });

        }
    }
}
