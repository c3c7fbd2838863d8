using System;

namespace eFiscal.Shared.Models
{
    /// <summary>
    /// One row of the PMS's view <c>meal_plan_novi</c>: a reservation in house and its guests, read with raw
    /// SQL by the meal registration (and kept as JSON in Meals/). Only columns that every meal query selects:
    /// EF needs each property back from the query. ADULTS, CH_212 (children 2-12) and CH1218 (12-18) are
    /// head counts; DEPARTURE carries a time when the guest leaves on a late check-out.
    /// </summary>
    public class MealPlan
    {
        public string RESORT { get; set; }
        public string CONFIRMATION_NO { get; set; }
        public DateTime? ARRIVAL { get; set; }
        public string ROOM_NO { get; set; }
        public DateTime? DEPARTURE { get; set; }
        public string GUEST_NAME { get; set; }
        public int? ADULTS { get; set; }
        public int? CH_212 { get; set; }
        public int? CH1218 { get; set; }
    }
}
