/*
 * Builds two Crystal Reports on this form from stored fiscal requests: one of invoices that
 * received an IKOF but no FIC, and one of corrective invoices. Both methods filter the
 * fiscRequests table by the two date pickers and by the ENU selection fields enuCode, adminEnu,
 * adminOrg and admin. Each matching request's stored XML is deserialized into a
 * RegisterInvoiceRequest. One dataset row is added per invoice item, in issue-time order, and the
 * dataset is then bound to crystalReportViewer1.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows.Forms;
using eFiscal.Shared.Models;
using System.Xml.Serialization;
using eFiscalTray.Reports;
using eFiscal.Shared.FiscalService;
using System.IO;
using System.Data.Entity;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
        /// <summary>
        /// Lists requests that have an IKOF but no FIC, where no other request with the same IKOF
        /// ever obtained one.
        /// </summary>
        private void IzvjestajNefiskalizovaniRacuni()
        {
            FiscalContext db = new FiscalContext(false, false);
            XmlSerializer deserializer = new XmlSerializer(typeof(RegisterInvoiceRequest));
            List<RegisterInvoiceRequest> regzahtjevi = new List<RegisterInvoiceRequest>();

            // The ENU clause shows every request when "Svi ENU" is chosen. Otherwise it matches
            // ENUCODE for ENU admins and non-admins, and ORGJEDCODE for org admins, excluding ENU
            // codes containing "+". Dates are compared without time, so both picker days are
            // included. The in-memory Where then drops any request whose INVNO, IKOF and ENUCODE
            // combination has a FIC.
            foreach (FiscalRequest fr in db.fiscRequests.Where(a => a.IKOF != null && a.FIC == null && (enuCode == "Svi ENU" || (adminEnu && a.ENUCODE == enuCode) || (adminOrg && a.ORGJEDCODE == enuCode && !a.ENUCODE.Contains("+")) || (!admin && a.ENUCODE == enuCode)) && DbFunctions.TruncateTime(a.DATUM) >= dtpPocetniDatum.Value.Date && DbFunctions.TruncateTime(a.DATUM) <= dtpKrajnjiDatum.Value.Date && a.AMOUNT != 0 && a.SUBSEQUENT == false && !db.fiscRequests.Any(b => b.IKOF == a.IKOF && b.FIC != null)).ToList().Where(x => { return !db.fiscRequests.Any(a => a.INVNO == x.INVNO && a.IKOF == x.IKOF && a.ENUCODE == x.ENUCODE && a.FIC != null); }))
            {
                // Keeps only the earliest-dated request of each INVNO/IKOF/ENUCODE group, so
                // repeated attempts for one invoice are added once.
                if (db.fiscRequests.Where(a => a.INVNO == fr.INVNO && a.IKOF == fr.IKOF && a.ENUCODE == fr.ENUCODE).OrderBy(a => a.DATUM).FirstOrDefault().ID == fr.ID)
                {

                    // REQUEST holds the serialized RegisterInvoiceRequest XML; malformed XML
                    // throws here and stops the report.
                    RegisterInvoiceRequest regza = (RegisterInvoiceRequest)deserializer.Deserialize(new StringReader(fr.REQUEST));
                    regzahtjevi.Add(regza);
                }
            }

            NefiskalizovaniRacuniModel report = new NefiskalizovaniRacuniModel();
            // Items are emitted in issue-time order, so one invoice's items stay adjacent.
            foreach (RegisterInvoiceRequest reg in regzahtjevi.OrderBy(x => x.Invoice.IssueDateTime))
            {
                foreach (InvoiceItemType i in reg.Invoice.Items)
                {
                    DataRow row = report.Items.Rows.Add();
                    row.SetField(report.Items.NazivColumn, i.N);
                    row.SetField(report.Items.KolicinaColumn, i.Q);
                    // Line amount is quantity times the unit-price value UPA, e.g. Q=2 and
                    // UPA=5.50 give 11.00.
                    row.SetField(report.Items.CijenaColumn, (decimal)i.Q * i.UPA);
                    row.SetField(report.Items.BrojRacunaColumn, reg.Invoice.InvNum);
                    row.SetField(report.Items.IKOFColumn, reg.Invoice.IIC);
                    // The issue date shown is the DATUM of the latest request carrying this IKOF.
                    row.SetField(report.Items.DatumIzdavanjaColumn, db.fiscRequests.OrderByDescending(x => x.DATUM).Where(x => x.IKOF == reg.Invoice.IIC && x.IKOF != null).FirstOrDefault().DATUM);
                    row.SetField(report.Items.DatumOdColumn, dtpPocetniDatum.Value);
                    row.SetField(report.Items.DatumDoColumn, dtpKrajnjiDatum.Value);
                }
            }

            RacuniNefiskalizovani rep = new RacuniNefiskalizovani();
            rep.SetDataSource(report);
            crystalReportViewer1.ReportSource = rep;
        }
        /// <summary>
        /// Lists every non-subsequent request of type CORRECTIVE in the date range, with no
        /// deduplication of repeated attempts.
        /// </summary>
        private void IzvjestajStorniraniRacuni()
        {
            FiscalContext db = new FiscalContext(false, false);
            XmlSerializer deserializer = new XmlSerializer(typeof(RegisterInvoiceRequest));
            List<RegisterInvoiceRequest> regzahtjevi = new List<RegisterInvoiceRequest>();

            // Same ENU and date-range filtering as the unfiscalized report.
            foreach (FiscalRequest fr in db.fiscRequests.Where(a => a.INVTYPE == "CORRECTIVE" && DbFunctions.TruncateTime(a.DATUM) >= dtpPocetniDatum.Value.Date && DbFunctions.TruncateTime(a.DATUM) <= dtpKrajnjiDatum.Value.Date && a.SUBSEQUENT == false && (enuCode == "Svi ENU" || (adminEnu && a.ENUCODE == enuCode) || (adminOrg && a.ORGJEDCODE == enuCode && !a.ENUCODE.Contains("+")) || (!admin && a.ENUCODE == enuCode))).ToList())
            {
                RegisterInvoiceRequest regza = (RegisterInvoiceRequest)deserializer.Deserialize(new StringReader(fr.REQUEST));
                regzahtjevi.Add(regza);
            }

            StornoRacuni report = new StornoRacuni();
            foreach (RegisterInvoiceRequest reg in regzahtjevi.OrderBy(x => x.Invoice.IssueDateTime))
            {
                foreach (InvoiceItemType i in reg.Invoice.Items)
                {
                    DataRow row = report.Items.Rows.Add();
                    row.SetField(report.Items.NazivColumn, i.N);
                    row.SetField(report.Items.KolicinaColumn, i.Q);
                    row.SetField(report.Items.CijenaColumn, (decimal)i.Q * i.UPA);
                    row.SetField(report.Items.BrojRacunaColumn, reg.Invoice.InvNum);
                    row.SetField(report.Items.IKOFColumn, reg.Invoice.IIC);
                    // JIKR takes the FIC of the latest request with this IKOF, so it may be null
                    // if that latest attempt failed.
                    row.SetField(report.Items.JIKRColumn, db.fiscRequests.OrderByDescending(x => x.DATUM).Where(x => x.IKOF == reg.Invoice.IIC && x.IKOF != null).FirstOrDefault().FIC);
                    row.SetField(report.Items.DatumIzdavanjaColumn, db.fiscRequests.OrderByDescending(x => x.DATUM).Where(x => x.IKOF == reg.Invoice.IIC && x.IKOF != null).FirstOrDefault().DATUM);
                    row.SetField(report.Items.DatumOdColumn, dtpPocetniDatum.Value);
                    row.SetField(report.Items.DatumDoColumn, dtpKrajnjiDatum.Value);
                }
            }

            // Binding the filled dataset replaces whatever report the viewer showed before.
            RacuniStornirani rep = new RacuniStornirani();
            rep.SetDataSource(report);
            crystalReportViewer1.ReportSource = rep;
        }
    }
}
