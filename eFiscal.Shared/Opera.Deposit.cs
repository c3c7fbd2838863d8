using System;
using System.Linq;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;

namespace eFiscal.Shared
{
    public static partial class Opera
    {
        /// <summary>
        /// A cash deposit request of this ENU: the amount put in (INITIAL) or taken out (WITHDRAW) of the
        /// drawer on the given day (now when none is given).
        /// </summary>
        public static RegisterCashDepositRequest CashDeposit(decimal amount, CashDepositOperationSType operation = CashDepositOperationSType.INITIAL, DateTime? date = null)
        {
            string tin;
            var id = App.id;
            using (var db = new FiscalContext(false, false))
                tin = db.fiscSettings.Where(a => a.KEY == "IssuerTIN" && a.TYPE == "ENU" && a.ENU == id).Select(a => a.VALUE).FirstOrDefault();
            return new RegisterCashDepositRequest
            {
                Header = new RequestHeaderType { UUID = Guid.NewGuid().ToString(), SendDateTime = Common.forXML(DateTime.Now) },
                CashDeposit = new CashDepositType
                {
                    ChangeDateTime = Common.forXML(date ?? DateTime.Now),
                    Operation = operation,
                    CashAmt = amount,
                    IssuerTIN = tin,
                    TCRCode = App.code,
                },
            };
        }
    }
}
