using System;
using System.Data;

namespace eFiscalTray.Reports
{
    /// <summary>
    /// Base of the report DataSets' tables: a DataTable whose rows LINQ can enumerate, with its
    /// columns declared by the typed tables below.
    /// </summary>
    public abstract class ReportTable : TypedTableBase<DataRow>
    {
        protected ReportTable(string name)
        {
            TableName = name;
        }

        protected DataColumn Column(string name, Type type)
        {
            return Columns.Add(name, type);
        }
    }

    /// <summary>A two-column table of labelled values (company data, cash calculation).</summary>
    public class OpisVrijednostDataTable : ReportTable
    {
        public OpisVrijednostDataTable(string name, Type valueType) : base(name)
        {
            OpisColumn = Column("Opis", typeof(string));
            VrijednostColumn = Column("Vrijednost", valueType);
        }

        public DataColumn OpisColumn { get; }
        public DataColumn VrijednostColumn { get; }
    }

    /// <summary>Invoice lines of the invoice lists (unconfirmed, reversed, fiscalized).</summary>
    public class RacuniItemsDataTable : ReportTable
    {
        public RacuniItemsDataTable(bool withJikr) : base("Items")
        {
            NazivColumn = Column("Naziv", typeof(string));
            KolicinaColumn = Column("Kolicina", typeof(double));
            CijenaColumn = Column("Cijena", typeof(decimal));
            BrojRacunaColumn = Column("BrojRacuna", typeof(string));
            IKOFColumn = Column("IKOF", typeof(string));
            if (withJikr)
            {
                JIKRColumn = Column("JIKR", typeof(string));
            }
            DatumIzdavanjaColumn = Column("DatumIzdavanja", typeof(DateTime));
            DatumOdColumn = Column("DatumOd", typeof(DateTime));
            DatumDoColumn = Column("DatumDo", typeof(DateTime));
        }

        public DataColumn NazivColumn { get; }
        public DataColumn KolicinaColumn { get; }
        public DataColumn CijenaColumn { get; }
        public DataColumn BrojRacunaColumn { get; }
        public DataColumn IKOFColumn { get; }
        public DataColumn JIKRColumn { get; }
        public DataColumn DatumIzdavanjaColumn { get; }
        public DataColumn DatumOdColumn { get; }
        public DataColumn DatumDoColumn { get; }
    }
}
