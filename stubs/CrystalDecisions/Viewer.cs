// Stand-in for CrystalDecisions.Windows.Forms (the Crystal Reports viewer control): shows the
// report's plain-text rendering in a read-only text box.
using System.Drawing;
using System.Globalization;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;

namespace CrystalDecisions.Windows.Forms
{
    public enum ToolPanelViewType
    {
        None
    }

    public class CrystalReportViewer : UserControl
    {
        readonly TextBox text;
        object reportSource;
        CultureInfo culture = CultureInfo.CurrentCulture;

        public CrystalReportViewer()
        {
            text = new TextBox
            {
                Multiline = true,
                ReadOnly = true,
                WordWrap = false,
                ScrollBars = ScrollBars.Both,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 9F)
            };
            Controls.Add(text);
        }

        /// <summary>The page view shown (-1: none chosen).</summary>
        public int ActiveViewIndex { get; set; }

        public ToolPanelViewType ToolPanelView { get; set; }

        /// <summary>The report shown (a ReportDocument); setting it renders it.</summary>
        public object ReportSource
        {
            get { return reportSource; }
            set { reportSource = value; ShowReport(); }
        }

        /// <summary>The culture (by LCID) that numbers and dates are shown in.</summary>
        public void SetProductLocale(int lcid)
        {
            culture = new CultureInfo(lcid);
            ShowReport();
        }

        void ShowReport()
        {
            var report = reportSource as ReportDocument;
            text.Text = report == null ? "" : report.Render(culture);
        }
    }
}
