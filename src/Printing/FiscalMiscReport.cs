using System;

namespace eFiscalTray.Printing
{
    /// <summary>
    /// One line of the meal registration report: the header line (location, number, period text,
    /// hotel) or a count of guests for one kind of meal.
    /// </summary>
    public class FiscalMiscReport
    {
        public FiscalMiscReport(string itemLoc, int itemNum, string itemDesc, string hotel)
        {
            ItemLoc = itemLoc;
            ItemNum = itemNum;
            ItemDesc = itemDesc;
            Hotel = hotel;
        }

        public string ItemLoc { get; set; }
        public int ItemNum { get; set; }
        public string ItemDesc { get; set; }
        public string Hotel { get; set; }
    }

    /// <summary>Meals used on one day.</summary>
    public class FiscalMiscReportDaily
    {
        public DateTime Date { get; set; }
        public int Breakfast { get; set; }
        public int Lunch { get; set; }
        public int Dinner { get; set; }
    }
}
