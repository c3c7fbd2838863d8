using System.IO;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;

namespace eFiscal.Shared.Fiscal
{
    public static partial class MutualMethods
    {
        /// <summary>The invoice request stored in a row's REQUEST column (XML).</summary>
        public static RegisterInvoiceRequest DeserializeRequest(FiscalRequest request)
        {
            return (RegisterInvoiceRequest)App.serializer.Deserialize(new StringReader(request.REQUEST));
        }
    }
}
