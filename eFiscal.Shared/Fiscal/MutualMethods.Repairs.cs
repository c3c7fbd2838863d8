using System;
using System.Collections.Generic;
using System.Linq;
using eFiscal.Shared.Models;

namespace eFiscal.Shared.Fiscal
{
    // The repairs the tray runs at start from the files left in C:\Obnora (one entry a line).
    public static partial class MutualMethods
    {
        /// <summary>
        /// Voids, with a corrective each, the fiscalized orders (not their correctives) not yet voided nor summarized of the POS checks
        /// listed as "org,orgjed,rev" (stornoOrder.txt). What fails goes to the log.
        /// </summary>
        public static void StornoOrders(string txt)
        {
            foreach (var line in txt.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries))
            {
                var split = line.Split(',');
                var org = split[0].Trim();
                var orgjed = int.Parse(split[1].Trim(), App.ci);
                var rev = split[2].Trim();
                List<FiscalRequest> orders;
                using (var db = new FiscalContext(false))
                {
                    orders = db.fiscRequests.Where(a => a.ORG == org && a.ORGJED == orgjed && a.REV == rev && a.ORDERS == true
                        && a.CORRECTIVE_REF == null && a.FIC != null && a.VOIDED != true && a.SUMMARY_REF == null).ToList();
                }
                var error = StornoRequests(orders, null, null);
                if (error != "")
                    App.Log($"{org}-{rev}-{orgjed}: {error}", "StornoOrders", true);
            }
        }

        /// <summary>
        /// Checks the fiscalized corrective invoices listed by IKOF (correction.txt): each is linked to the invoice
        /// it corrects (CORRECTIVE_REF) and marked DISCOUNT when it takes off less than that invoice's amount; the
        /// corrected invoice is VOIDED when its fiscalized correctives add up to its amount taken off in full.
        /// A line that names no such corrective goes to the log.
        /// </summary>
        public static void CheckCorrection(string txt)
        {
            using (var db = new FiscalContext(false))
            {
                foreach (var ikof in txt.Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).Select(a => a.Trim()))
                {
                    var corrective = db.fiscRequests.FirstOrDefault(a => a.IKOF == ikof && a.FIC != null);
                    var reference = corrective == null ? null : DeserializeRequest(corrective).Invoice.CorrectiveInv?.IICRef;
                    var original = reference == null ? null : db.fiscRequests.FirstOrDefault(a => a.IKOF == reference && a.FIC != null);
                    if (original == null)
                    {
                        App.Log($"{ikof}: nema fiskalizovanog korektivnog racuna ni racuna koji koriguje.", "CheckCorrection", true);
                        continue;
                    }
                    corrective.CORRECTIVE_REF = reference;
                    corrective.DISCOUNT = -corrective.AMOUNT != original.AMOUNT;
                    db.SaveChanges();
                    original.VOIDED = db.fiscRequests.Where(a => a.CORRECTIVE_REF == reference && a.FIC != null).Sum(a => a.AMOUNT) == -original.AMOUNT;
                    db.SaveChanges();
                }
            }
        }
    }
}
