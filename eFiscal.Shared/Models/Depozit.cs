using System;
using System.Collections.Generic;
using System.Linq;
using eFiscal.Shared.FiscalService;

namespace eFiscal.Shared.Models
{
    /// <summary>The day's initial cash deposit of this ENU.</summary>
    public static class Depozit
    {
        static readonly HashSet<Tuple<string, DateTime>> registeredDays = new HashSet<Tuple<string, DateTime>>();

        /// <summary>
        /// Whether this ENU's initial deposit for the day (today when no date is given) was registered with the
        /// service (a RegisterCashDepositInitial row with its FCDC). A day once found registered stays so (for this ENU) for
        /// the process when <paramref name="cached"/> is true; false always asks the database.
        /// </summary>
        public static bool Unesen(DateTime? date = null, bool cached = true)
        {
            var day = (date ?? DateTime.Now).Date;
            var enu = App.code;
            if (cached && registeredDays.Contains(Tuple.Create(enu, day)))
                return true;
            var next = day.AddDays(1);
            bool registered;
            using (var db = new FiscalContext(false, false))
                registered = db.fiscRequests.Any(a => a.REQUEST_TYPE == nameof(RegisterCashDepositInitial) && a.ENUCODE == enu
                    && a.FCDC != null && a.DATUM_RACUNA >= day && a.DATUM_RACUNA < next);
            if (registered)
                registeredDays.Add(Tuple.Create(enu, day));
            return registered;
        }
    }
}
