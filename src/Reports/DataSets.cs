/*
 * Defines the DataSets the reports bind to, each holding one table whose column names and types
 * are fixed in its constructor. Every DataSet creates its table and adds it to Tables in the same
 * expression, so the exposed property and Tables[0] are the same object. The column properties
 * hold the DataColumn objects, letting callers set row values without string names. Tables derive
 * from ReportTable, whose Column helper adds a column and returns it. RacuniItemsDataTable is
 * shared by two DataSets that differ only in the JIKR column, and OpisVrijednostDataTable by two
 * that differ only in the value column's type.
 */
using System;
using System.Data;

namespace eFiscalTray.Reports
{
    // The typed DataSets the reports are bound to: one per report part, with the tables and columns
    // the form fills.

    /// <summary>Sold items (ArtikliIzvjestaj).</summary>
    public class Artikli : DataSet
    {
        /// <summary>
        /// The name passed to base becomes the DataSet's name.
        /// </summary>
        public Artikli() : base("Artikli")
        {
            Tables.Add(DataTable1 = new ArtikliDataTable());
        }

        public ArtikliDataTable DataTable1 { get; }

        public class ArtikliDataTable : ReportTable
        {
            /// <summary>
            /// The table is named DataTable1, not after its DataSet.
            /// </summary>
            public ArtikliDataTable() : base("DataTable1")
            {
                // Datum is text while DatumOd and DatumDo are DateTime, so callers format each
                // row's date themselves but pass the period bounds as dates.
                DatumColumn = Column("Datum", typeof(string));
                NazivColumn = Column("Naziv", typeof(string));
                // Kolicina is double, while Rabat and IznosSaRabatom are decimal.
                KolicinaColumn = Column("Kolicina", typeof(double));
                RabatColumn = Column("Rabat", typeof(decimal));
                IznosSaRabatomColumn = Column("IznosSaRabatom", typeof(decimal));
                // This DataSet has no other table, so the period bounds can only travel as columns
                // of each row.
                DatumOdColumn = Column("DatumOd", typeof(DateTime));
                DatumDoColumn = Column("DatumDo", typeof(DateTime));
            }

            public DataColumn DatumColumn { get; }
            public DataColumn NazivColumn { get; }
            public DataColumn KolicinaColumn { get; }
            public DataColumn RabatColumn { get; }
            public DataColumn IznosSaRabatomColumn { get; }
            public DataColumn DatumOdColumn { get; }
            public DataColumn DatumDoColumn { get; }
        }
    }

    /// <summary>Lines of the fiscalized invoices that have no FIC (RacuniNefiskalizovani).</summary>
    public class NefiskalizovaniRacuniModel : DataSet
    {
        public NefiskalizovaniRacuniModel() : base("NefiskalizovaniRacuniModel")
        {
            // With false the JIKR column is never added, so Items.JIKRColumn stays null here and
            // must not be used to index rows.
            Tables.Add(Items = new RacuniItemsDataTable(false));
        }

        /// <summary>
        /// Callers fill rows through this property.
        /// </summary>
        public RacuniItemsDataTable Items { get; }
    }

    /// <summary>Lines of invoices with their FIC (RacuniStornirani, RacuniFiskalizovani).</summary>
    public class StornoRacuni : DataSet
    {
        public StornoRacuni() : base("StornoRacuni")
        {
            // With true the JIKR column sits between IKOF and DatumIzdavanja, so column ordinals
            // after IKOF are one higher than in NefiskalizovaniRacuniModel.
            Tables.Add(Items = new RacuniItemsDataTable(true));
        }

        public RacuniItemsDataTable Items { get; }
    }

    /// <summary>Turnover by VAT rate (Porezi.rpt, PoreziRC.rpt).</summary>
    public class PlacanjePDV : DataSet
    {
        public PlacanjePDV() : base("PlacanjePDV")
        {
            Tables.Add(Porezi = new PoreziDataTable());
        }

        public PoreziDataTable Porezi { get; }

        public class PoreziDataTable : ReportTable
        {
            public PoreziDataTable() : base("Porezi")
            {
                // Stopa is text; all amount columns of this table are decimal.
                StopaColumn = Column("Stopa", typeof(string));
                OsnovicaColumn = Column("Osnovica", typeof(decimal));
                IznosColumn = Column("Iznos", typeof(decimal));
                UkupnoColumn = Column("Ukupno", typeof(decimal));
                OsnovicaUkupnoColumn = Column("OsnovicaUkupno", typeof(decimal));
                NetoColumn = Column("Neto", typeof(decimal));
            }

            public DataColumn StopaColumn { get; }
            public DataColumn OsnovicaColumn { get; }
            public DataColumn IznosColumn { get; }
            public DataColumn UkupnoColumn { get; }
            public DataColumn OsnovicaUkupnoColumn { get; }
            public DataColumn NetoColumn { get; }
        }
    }

    /// <summary>Turnover by payment type (Placanja.rpt).</summary>
    public class VrstePlacanja : DataSet
    {
        public VrstePlacanja() : base("VrstePlacanja")
        {
            Tables.Add(TipoviPlacanja = new TipoviPlacanjaDataTable());
        }

        public TipoviPlacanjaDataTable TipoviPlacanja { get; }

        public class TipoviPlacanjaDataTable : ReportTable
        {
            public TipoviPlacanjaDataTable() : base("TipoviPlacanja")
            {
                VrstaColumn = Column("Vrsta", typeof(string));
                IznosColumn = Column("Iznos", typeof(decimal));
                UkupnoColumn = Column("Ukupno", typeof(decimal));
            }

            public DataColumn VrstaColumn { get; }
            public DataColumn IznosColumn { get; }
            public DataColumn UkupnoColumn { get; }
        }
    }

    /// <summary>Company and premises data (FirmaPodaci.rpt).</summary>
    public class PodaciFirma : DataSet
    {
        public PodaciFirma() : base("PodaciFirma")
        {
            // The value column is string here; KalkulacijaGotovine uses the same table type with
            // decimal.
            Tables.Add(_PodaciFirma = new OpisVrijednostDataTable("PodaciFirma", typeof(string)));
        }

        /// <summary>
        /// The leading underscore is needed because C# forbids a member named like its enclosing
        /// type; the same holds for _StanjaPresjek, _Racuni and _KalkulacijaGotovine.
        /// </summary>
        public OpisVrijednostDataTable _PodaciFirma { get; }
    }

    /// <summary>Header of the X/Y/Z report (PresjekStanja).</summary>
    public class StanjaPresjek : DataSet
    {
        public StanjaPresjek() : base("StanjaPresjek")
        {
            Tables.Add(_StanjaPresjek = new StanjaPresjekDataTable());
        }

        public StanjaPresjekDataTable _StanjaPresjek { get; }

        public class StanjaPresjekDataTable : ReportTable
        {
            /// <summary>
            /// The table has the same name as its DataSet.
            /// </summary>
            public StanjaPresjekDataTable() : base("StanjaPresjek")
            {
                // Every header column is text except BrojDana, so dates and times arrive here
                // already formatted.
                TipColumn = Column("Tip", typeof(string));
                DatumColumn = Column("Datum", typeof(string));
                VrijemeColumn = Column("Vrijeme", typeof(string));
                OperatorColumn = Column("Operator", typeof(string));
                OdColumn = Column("Od", typeof(string));
                DoColumn = Column("Do", typeof(string));
                // Text: one caller writes the invoice numbers as text, the other as numbers.
                RacunOdColumn = Column("RacunOd", typeof(string));
                // Kept the same type as RacunOd, so both invoice-range bounds are written as text.
                RacunDoColumn = Column("RacunDo", typeof(string));
                DatumOsmatranjaColumn = Column("DatumOsmatranja", typeof(string));
                BrojDanaColumn = Column("BrojDana", typeof(int));
            }

            public DataColumn TipColumn { get; }
            public DataColumn DatumColumn { get; }
            public DataColumn VrijemeColumn { get; }
            public DataColumn OperatorColumn { get; }
            public DataColumn OdColumn { get; }
            public DataColumn DoColumn { get; }
            public DataColumn RacunOdColumn { get; }
            public DataColumn RacunDoColumn { get; }
            public DataColumn DatumOsmatranjaColumn { get; }
            public DataColumn BrojDanaColumn { get; }
        }
    }

    /// <summary>Corrective, offline and order invoice counts (RacuniPresjek.rpt).</summary>
    public class Racuni : DataSet
    {
        public Racuni() : base("Racuni")
        {
            Tables.Add(_Racuni = new RacuniDataTable());
        }

        public RacuniDataTable _Racuni { get; }

        public class RacuniDataTable : ReportTable
        {
            public RacuniDataTable() : base("Racuni")
            {
                OpisColumn = Column("Opis", typeof(string));
                // UkupanBroj is decimal like the amount columns, so counts are stored as decimals.
                UkupanBrojColumn = Column("UkupanBroj", typeof(decimal));
                UkupanPrometColumn = Column("UkupanPromet", typeof(decimal));
                UkupanPorezColumn = Column("UkupanPorez", typeof(decimal));
            }

            public DataColumn OpisColumn { get; }
            public DataColumn UkupanBrojColumn { get; }
            public DataColumn UkupanPrometColumn { get; }
            public DataColumn UkupanPorezColumn { get; }
        }
    }

    /// <summary>Cash calculation (GotovinaKalkulacija.rpt).</summary>
    public class KalkulacijaGotovine : DataSet
    {
        public KalkulacijaGotovine() : base("KalkulacijaGotovine")
        {
            // Same two-column layout as PodaciFirma, with a decimal value column.
            Tables.Add(_KalkulacijaGotovine = new OpisVrijednostDataTable("KalkulacijaGotovine", typeof(decimal)));
        }

        public OpisVrijednostDataTable _KalkulacijaGotovine { get; }
    }
}
