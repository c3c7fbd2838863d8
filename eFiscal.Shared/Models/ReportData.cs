using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Linq;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// Totals of the X/Y/Z reports over a set of fiscalized requests, from the columns the report
    /// repair fills: taxes by rate (A 21%, B 7%, C 0%, D 15%), payments by type, and the corrective,
    /// offline and order invoices.
    /// </summary>
    public class ReportData
    {
        public decimal taxExempt, taxA, taxABase, taxB, taxBBase, taxC, taxCBase, taxD, taxDBase;
        /// <summary>Cash, card, transfer (account), advance, room-charge order, open-table order, other.</summary>
        public decimal paymentCA, paymentCC, paymentCL, paymentAD, paymentRC, paymentOR, paymentOT;
        public decimal correctiveCount, correctiveAmount, correctiveTax;
        public decimal offlineCount, offlineAmount, offlineTax;
        public decimal orderCount, orderAmount, orderTax;

        /// <summary>
        /// Totals <paramref name="requests"/>; without them, the fiscalized, not subsequent requests of
        /// device <paramref name="enuCode"/> ("*" for every device) issued on the days from
        /// <paramref name="from"/> to <paramref name="to"/>. Summary invoices count in the payments
        /// only, as the invoices they sum up carry the taxes.
        /// </summary>
        public void SetReportData(DateTime from, DateTime to, string enuCode, List<FiscalRequest> requests = null)
        {
            if (requests == null)
            {
                using (var db = new FiscalContext(false, false))
                {
                    DateTime first = from.Date, last = to.Date;
                    requests = db.fiscRequests.Where(a => a.IKOF != null && a.SUBSEQUENT == false
                        && (enuCode == "*" || a.ENUCODE == enuCode)
                        && DbFunctions.TruncateTime(a.DATUM_RACUNA) >= first
                        && DbFunctions.TruncateTime(a.DATUM_RACUNA) <= last).ToList();
                }
            }
            var taxed = requests.Where(a => a.INVTYPE != "SUMMARY").ToList();

            taxExempt = taxed.Sum(a => a.TAX_EXEMPT ?? 0);
            taxA = taxed.Sum(a => a.TAX_A ?? 0);
            taxABase = taxed.Sum(a => a.TAX_A_BASE ?? 0);
            taxB = taxed.Sum(a => a.TAX_B ?? 0);
            taxBBase = taxed.Sum(a => a.TAX_B_BASE ?? 0);
            taxC = taxed.Sum(a => a.TAX_C ?? 0);
            taxCBase = taxed.Sum(a => a.TAX_C_BASE ?? 0);
            taxD = taxed.Sum(a => a.TAX_D ?? 0);
            taxDBase = taxed.Sum(a => a.TAX_D_BASE ?? 0);

            paymentCA = requests.Sum(a => a.PAYMENT_CASH ?? 0);
            paymentCC = requests.Sum(a => a.PAYMENT_CC ?? 0);
            paymentCL = requests.Sum(a => a.PAYMENT_VIRMAN ?? 0);
            paymentAD = requests.Sum(a => a.PAYMENT_ADVANCE ?? 0);
            // PAYMENT_OTHER holds the order payments of an order invoice and the other payments of
            // any invoice; an order is a room charge when its table is a room.
            var orders = requests.Where(a => a.ORDERS == true).ToList();
            paymentRC = orders.Where(IsRoomCharge).Sum(a => a.PAYMENT_OTHER ?? 0);
            paymentOR = orders.Where(a => !IsRoomCharge(a)).Sum(a => a.PAYMENT_OTHER ?? 0);
            paymentOT = requests.Where(a => a.ORDERS != true).Sum(a => a.PAYMENT_OTHER ?? 0);

            Count(taxed.Where(a => a.INVTYPE == "CORRECTIVE"), out correctiveCount, out correctiveAmount, out correctiveTax);
            Count(taxed.Where(a => a.FIC == null), out offlineCount, out offlineAmount, out offlineTax);
            Count(orders, out orderCount, out orderAmount, out orderTax);
        }

        static bool IsRoomCharge(FiscalRequest request)
        {
            return request.TABLE_NUMBER != null && request.TABLE_NUMBER.Contains("ROOM");
        }

        static void Count(IEnumerable<FiscalRequest> requests, out decimal count, out decimal amount, out decimal tax)
        {
            var list = requests.ToList();
            count = list.Count;
            amount = list.Sum(a => a.AMOUNT ?? 0);
            tax = list.Sum(a => (a.TAX_A ?? 0) + (a.TAX_B ?? 0) + (a.TAX_C ?? 0) + (a.TAX_D ?? 0));
        }
    }
}
