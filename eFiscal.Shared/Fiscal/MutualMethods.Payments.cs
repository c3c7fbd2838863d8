using System.Collections.Generic;
using System.Linq;
using eFiscal.Shared.FiscalService;

namespace eFiscal.Shared.Fiscal
{
    public static partial class MutualMethods
    {
        /// <summary>Payments of one kind merged into one, their amounts summed (an invoice and its discount seen as one).</summary>
        public static List<PayMethodType> GroupPayments(List<PayMethodType> payments)
        {
            return payments.GroupBy(a => a.Type).Select(g =>
            {
                var payment = DeepCopy(g.First());
                payment.Amt = g.Sum(a => a.Amt);
                return payment;
            }).ToList();
        }
    }
}
