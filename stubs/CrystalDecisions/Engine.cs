// Stand-in for CrystalDecisions.CrystalReports.Engine (the Crystal Reports report engine): a report
// keeps its data source and its named subreports and renders them as plain text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Text;

namespace CrystalDecisions.CrystalReports.Engine
{
    /// <summary>
    /// A report: its data source, its subreports (in the order declared) and its sections. A typed
    /// report class declares its subreports with AddSubreport and its sections with AddSection.
    /// </summary>
    public class ReportDocument
    {
        object dataSource;
        readonly List<Section> sections = new List<Section>();

        protected ReportDocument()
        {
            Name = GetType().Name;
            Subreports = new SubreportCollection();
        }

        ReportDocument(string name) : this()
        {
            Name = name;
        }

        /// <summary>The report's name: the class name, or the subreport's name.</summary>
        public string Name { get; private set; }

        public SubreportCollection Subreports { get; private set; }

        public void SetDataSource(DataSet dataSet) { dataSource = dataSet; }

        public void SetDataSource(IEnumerable enumerable) { dataSource = enumerable; }

        /// <summary>Declares a subreport named as in the report (e.g. "Porezi.rpt").</summary>
        protected ReportDocument AddSubreport(string name)
        {
            var sub = new ReportDocument(name);
            Subreports.Add(sub);
            return sub;
        }

        /// <summary>Declares a section holding the named subreports; a suppressed section hides them.</summary>
        protected Section AddSection(params string[] subreportNames)
        {
            var section = new Section(subreportNames);
            sections.Add(section);
            return section;
        }

        /// <summary>
        /// The report as text: its name, each table (or list) of the data source with its rows, then
        /// each subreport that no suppressed section hides, indented.
        /// </summary>
        internal string Render(CultureInfo culture)
        {
            var sb = new StringBuilder();
            Render(sb, culture, "");
            return sb.ToString();
        }

        void Render(StringBuilder sb, CultureInfo culture, string indent)
        {
            sb.Append(indent).Append(Name).Append("\r\n");
            if (dataSource is DataSet ds)
            {
                foreach (DataTable table in ds.Tables)
                {
                    var columns = table.Columns.Cast<DataColumn>().ToList();
                    AppendTable(sb, indent, table.TableName, columns.Select(c => c.ColumnName),
                        table.Rows.Cast<DataRow>().Select(r => columns.Select(c => Format(r[c], culture))));
                }
            }
            else if (dataSource is IEnumerable items)
            {
                var list = items.Cast<object>().ToList();
                var type = list.Count > 0 ? list[0].GetType() : null;
                var props = type == null || type == typeof(string) || type.IsPrimitive
                    ? new PropertyInfo[0] : type.GetProperties(BindingFlags.Public | BindingFlags.Instance);
                AppendTable(sb, indent, type == null ? "" : type.Name, props.Select(p => p.Name),
                    list.Select(o => props.Length == 0 ? new[] { Format(o, culture) } : props.Select(p => Format(p.GetValue(o), culture))));
            }
            var hidden = new HashSet<string>(sections.Where(s => s.SectionFormat.EnableSuppress).SelectMany(s => s.SubreportNames));
            foreach (var sub in Subreports.Where(s => !hidden.Contains(s.Name)))
                sub.Render(sb, culture, indent + "    ");
        }

        static void AppendTable(StringBuilder sb, string indent, string name, IEnumerable<string> header, IEnumerable<IEnumerable<string>> rows)
        {
            sb.Append(indent).Append("[").Append(name).Append("]\r\n");
            if (header.Any()) sb.Append(indent).Append(string.Join(" | ", header)).Append("\r\n");
            foreach (var row in rows)
                sb.Append(indent).Append(string.Join(" | ", row)).Append("\r\n");
        }

        static string Format(object value, CultureInfo culture)
        {
            return value == null || value is DBNull ? "" : Convert.ToString(value, culture);
        }
    }

    /// <summary>The base of the typed report classes.</summary>
    public class ReportClass : ReportDocument
    {
    }

    /// <summary>A report's subreports, by position or by name; an unknown name throws.</summary>
    public class SubreportCollection : IEnumerable<ReportDocument>
    {
        readonly List<ReportDocument> items = new List<ReportDocument>();

        internal void Add(ReportDocument sub) { items.Add(sub); }

        public ReportDocument this[int index] { get { return items[index]; } }

        public ReportDocument this[string name]
        {
            get
            {
                var sub = items.FirstOrDefault(s => s.Name == name);
                if (sub == null) throw new ArgumentException("No subreport named " + name);
                return sub;
            }
        }

        public IEnumerator<ReportDocument> GetEnumerator() { return items.GetEnumerator(); }
        IEnumerator IEnumerable.GetEnumerator() { return items.GetEnumerator(); }
    }

    public class Section
    {
        internal Section(string[] subreportNames)
        {
            SubreportNames = subreportNames;
            SectionFormat = new SectionFormat();
        }

        internal string[] SubreportNames { get; private set; }
        public SectionFormat SectionFormat { get; private set; }
    }

    public class SectionFormat
    {
        /// <summary>True hides the section (and its subreports) when the report is rendered.</summary>
        public bool EnableSuppress { get; set; }
    }
}
