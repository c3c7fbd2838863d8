using CrystalDecisions.CrystalReports.Engine;

namespace eFiscalTray.Reports
{
    // The program's reports: each declares the subreports and sections of its .rpt, in the order the
    // form fills them.

    /// <summary>X/Y/Z report: header (StanjaPresjek) and six subreports.</summary>
    public class PresjekStanja : ReportClass
    {
        public PresjekStanja()
        {
            AddSubreport("FirmaPodaci.rpt");
            AddSubreport("Porezi.rpt");
            AddSubreport("PoreziRC.rpt");
            AddSubreport("Placanja.rpt");
            AddSubreport("RacuniPresjek.rpt");
            AddSubreport("GotovinaKalkulacija.rpt");
            RoomCharge = AddSection("PoreziRC.rpt");
        }

        /// <summary>The section with the room-charge taxes.</summary>
        public Section RoomCharge { get; }
    }

    /// <summary>VAT by rate (subreport 0) and turnover by payment type (subreport 1).</summary>
    public class PdvPlacanje : ReportClass
    {
        public PdvPlacanje()
        {
            AddSubreport("Porezi.rpt");
            AddSubreport("Placanja.rpt");
        }
    }

    /// <summary>Meal registration: header, then breakfast, daily totals, dinner and lunch.</summary>
    public class CrystalReport3 : ReportClass
    {
        public CrystalReport3()
        {
            AddSubreport("Dorucak.rpt");
            AddSubreport("Dnevno.rpt");
            AddSubreport("Vecera.rpt");
            AddSubreport("Rucak.rpt");
        }
    }

    /// <summary>Sold items (Artikli).</summary>
    public class ArtikliIzvjestaj : ReportClass
    {
    }

    /// <summary>Fiscalized invoices without a FIC (NefiskalizovaniRacuniModel).</summary>
    public class RacuniNefiskalizovani : ReportClass
    {
    }

    /// <summary>Corrective invoices (StornoRacuni).</summary>
    public class RacuniStornirani : ReportClass
    {
    }

    /// <summary>Fiscalized invoices with their FIC (StornoRacuni).</summary>
    public class RacuniFiskalizovani : ReportClass
    {
    }

    /// <summary>A4 invoice.</summary>
    public class RacunA4 : ReportClass
    {
    }
}
