using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Text;
using System.Windows.Forms;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;

namespace eFiscalTray
{
    partial class eFiscalTrayContext : ApplicationContext
    {
        // The ENU's settings rows and the invoice header values GetFiscalSettings reads from them.
        private List<Setting> Settings = new List<Setting>();
        private string Business_unit_code;
        private string operator_code;
        private string tin;
        private string company;
        private string town;
        private string address;

        /// <summary>
        /// The POS's requests on http://127.0.0.1:{port}/ (App.listenerPort), one at a time. The path names
        /// the helper; the body is the RegisterInvoiceRequest as App.serializer writes it (for RoomCharge the
        /// room charges' "org,orgjed,rev" lines); the query gives the helpers' other arguments (finalOrder,
        /// ind, discount). The answer is the helper's result text, "OK" when it is empty; when OrderTest or Fiskalizuj
        /// ends without one, the receipt it handed out, as App.serializer writes it (with its FIC when it was fiscalized whole).
        /// </summary>
        void Listener(object sender, DoWorkEventArgs e)
        {
            listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
            listener.Start();
            while (listener.IsListening)
            {
                System.Net.HttpListenerContext context;
                try { context = listener.GetContext(); }
                catch (Exception) { return; }
                string answer;
                try
                {
                    string body;
                    using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                        body = reader.ReadToEnd();
                    var query = context.Request.QueryString;
                    var helper = context.Request.Url.AbsolutePath.Trim('/');
                    RegisterInvoiceRequest receipt = null;
                    switch (helper)
                    {
                        case "OrderTest": answer = OrderTest(Read(body), out receipt, query["finalOrder"] == "true"); break;
                        case "Fiskalizuj": answer = Fiskalizuj(Read(body), out receipt, query["ind"] ?? "S", query["discount"] == "true"); break;
                        case "RoomCharge": RoomCharge(new[] { helper, body }); answer = ""; break;
                        case "CreateReceiptInThread": CreateReceiptInThread(Read(body)); answer = ""; break;
                        case "PrintInThread": PrintInThread(Read(body)); answer = ""; break;
                        case "DiscountedPrintInThread": DiscountedPrintInThread(Read(body)); answer = ""; break;
                        default: context.Response.StatusCode = 404; answer = "Nepoznat zahtjev: " + helper; break;
                    }
                    if (string.IsNullOrEmpty(answer) && receipt != null)
                        answer = eFiscal.Shared.Fiscal.FiscalMethods.Stored(receipt);
                }
                catch (Exception ex)
                {
                    context.Response.StatusCode = 500;
                    answer = ex.Message;
                }
                var bytes = Encoding.UTF8.GetBytes(string.IsNullOrEmpty(answer) ? "OK" : answer);
                context.Response.ContentType = "text/plain; charset=utf-8";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        static RegisterInvoiceRequest Read(string body)
        {
            return (RegisterInvoiceRequest)App.serializer.Deserialize(new StringReader(body));
        }
    }
}
