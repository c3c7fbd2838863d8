using System.Collections.Generic;
using System.Linq;
using eFiscal.Shared.Models;

namespace eFiscal.Shared.Fiscal
{
    public static partial class MutualMethods
    {
        /// <summary>
        /// Voids the fiscalized, not yet voided invoices of each bill: with a check number, the POS
        /// check (ORG = toBeVoided, ORGJED = checkNo); with -1, the bill whose number (ORGJED) or IIC
        /// is toBeVoided. An <paramref name="admin"/> void marks them "ADMIN STORNO". Returns "OK"
        /// when every storno went through, otherwise the errors.
        /// </summary>
        public static string StornoChecks(List<StornoModel> checks, string operatorName, bool admin)
        {
            var errors = new List<string>();
            var hotelCode = App.hotelCode;
            foreach (var check in checks)
            {
                List<FiscalRequest> requests;
                using (var db = new FiscalContext(false))
                {
                    var key = check.toBeVoided.Trim();
                    int.TryParse(key, out int number);
                    var checkNo = check.checkNo;
                    requests = db.fiscRequests.Where(a => a.FIC != null && a.IKOF != null && a.VOIDED != true && (a.AMOUNT ?? 0) > 0
                        && (checkNo != -1 ? a.ORG == key && a.ORGJED == checkNo : (number != 0 && a.ORGJED == number) || a.IKOF == key)
                        && (a.HOTELCODE == hotelCode || hotelCode == "" || hotelCode == null)).ToList();
                    if (requests.Count == 0)
                    {
                        errors.Add(key + ": nema fiskalizovanog računa za storniranje.");
                        continue;
                    }
                    if (admin)
                    {
                        foreach (var request in requests)
                            db.fiscRequests.Find(request.ID).STATUS = "ADMIN STORNO";
                        db.SaveChanges();
                    }
                }
                var error = StornoRequests(requests, operatorName, null);
                if (error != "")
                    errors.Add(error);
            }
            return errors.Count == 0 ? "OK" : string.Join(System.Environment.NewLine, errors);
        }
    }
}
