/*
 * Builds a combined report of VAT by rate and turnover by payment method from fiscal requests in
 * the chosen date range and ENU scope. The requests are summarised into tax and payment lists, two
 * typed datasets are filled from them, and the datasets are bound to the report's two subreports
 * before it is shown in the viewer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Security.Cryptography;
using System.Xml.Serialization;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscalTray.Reports;
using System.Data;
using System.Data.Entity;

namespace eFiscalTray
{
    public partial class Izvjestaji : Form
    {
        private void IzvjestajPdvPrometVrstePlacanja()
        {
            var fiscContext = new FiscalContext(false, false);
            XmlSerializer reader = new XmlSerializer(typeof(RegisterInvoiceRequest));
            List<RegisterInvoiceRequest> racuni = new List<RegisterInvoiceRequest>();

            DbSet<FiscalRequest> lstFiscRequests = fiscContext.fiscRequests;

            // Keeps only non-zero, non-subsequent requests that have an IKOF, with DATUM's date
            // inside the picker range. Because && binds tighter than ||, the scope test passes
            // when any one branch matches: "Svi ENU" selects every ENU, adminEnu matches the ENU
            // code, adminOrg matches the org unit code on ENU codes without "+", and non-admins
            // match the ENU code.
            var zahtjevi = ReportsModel.Generate(lstFiscRequests.Where(x => x.AMOUNT != 0 && x.IKOF != null && x.SUBSEQUENT == false && (enuCode == "Svi ENU" ||
                                                                    adminEnu && x.ENUCODE == enuCode || adminOrg && x.ORGJEDCODE == enuCode &&
                                                                !x.ENUCODE.Contains("+") || !admin && x.ENUCODE == enuCode) &&
                                                                DbFunctions.TruncateTime(x.DATUM) >= dtpPocetniDatum.Value.Date &&
                                                                DbFunctions.TruncateTime(x.DATUM) <= dtpKrajnjiDatum.Value.Date).ToList(), 0
                                                                );
            List<SameTaxType> lstSameTaxes = zahtjevi.sameTaxes;
            List<PayMethodType> lstPayMethods = zahtjevi.payMethods;
            List<ItemType> lstItemTypes = zahtjevi.items;
            // Merges entries with the same VAT rate so each rate appears once. For example, two
            // 21% entries with VAT 21 and 4.2 become one entry with VAT 25.2 and their bases
            // summed.
            lstSameTaxes = lstSameTaxes.GroupBy((SameTaxType l) => new { l.VATRate }).Select(cl => new SameTaxType
            {
                VATRate = cl.Select(x => x.VATRate).First(),
                VATRateSpecified=true,
                VATAmt = cl.Sum(x => x.VATAmt),
                VATAmtSpecified=true,
                PriceBefVAT = cl.Sum(x => x.PriceBefVAT),
            }).ToList();
            //dodaj sumu stopa poreza
            var porezi = new PlacanjePDV();
            var vrste = new VrstePlacanja();
            foreach (decimal tax in lstSameTaxes.Select(x => x.VATRate).Distinct())
            {
                decimal osnovica = lstSameTaxes.Where(a => a.VATRate == tax).Sum(a => a.PriceBefVAT);
                // Totals across all rates, repeated on every row. With 21% (base 100, VAT 21) and
                // 7% (base 50, VAT 3.5), gross is 174.5, VAT is 24.5 and Neto is 150.
                decimal osnovicaUkupno = lstSameTaxes.Select(x => x.PriceBefVAT + x.VATAmt).Sum();
                decimal iznos = lstSameTaxes.Where(x => x.VATRate == tax).Sum(x => x.VATAmt);
                decimal ukupno = lstSameTaxes.Select(x => x.VATAmt).Sum();
                var row = porezi.Porezi.Rows.Add();
                row.SetField(porezi.Porezi.IznosColumn, iznos);
                // The rate is stored as text, so 21 is shown as "21%".
                row.SetField(porezi.Porezi.StopaColumn, tax + "%");
                row.SetField(porezi.Porezi.UkupnoColumn, ukupno);
                row.SetField(porezi.Porezi.OsnovicaColumn, osnovica);
                row.SetField(porezi.Porezi.OsnovicaUkupnoColumn, osnovicaUkupno);
                row.SetField(porezi.Porezi.NetoColumn, osnovicaUkupno - ukupno);
            }
            // Adds one row per distinct payment type with that type's summed amount. Ukupno
            // repeats the sum of all payments on every row.
            foreach (PaymentMethodTypeSType payMethod in lstPayMethods.Select(x => x.Type).Distinct())
            {
                // Payment types not handled by the switch keep an empty label.
                string vrsta = "";
                switch (payMethod)
                {
                    case PaymentMethodTypeSType.BANKNOTE:
                        vrsta = "GOTOVINA";
                        break;
                    case PaymentMethodTypeSType.ACCOUNT:
                        vrsta = "VIRMAN";
                        break;
                    case PaymentMethodTypeSType.CARD:
                        vrsta = "KARTICA";
                        break;
                    case PaymentMethodTypeSType.ORDER:
                        vrsta = "KREDIT/ORDER";
                        break;
                    case PaymentMethodTypeSType.OTHER:
                        vrsta = "OTHER (NONCASH)";
                        break;
                    case PaymentMethodTypeSType.ADVANCE:
                        vrsta = "AVANS";
                        break;
                }
                var row = vrste.TipoviPlacanja.Rows.Add();
                row.SetField(vrste.TipoviPlacanja.IznosColumn, lstPayMethods.Where(x => x.Type == payMethod).Sum(x => x.Amt));
                row.SetField(vrste.TipoviPlacanja.VrstaColumn, vrsta);
                row.SetField(vrste.TipoviPlacanja.UkupnoColumn, lstPayMethods.Sum(x => x.Amt));
            }
            var izvjestaj = new PdvPlacanje();
            // The order of the subreports is fixed: the first gets the VAT data and the second
            // gets the payment data.
            izvjestaj.Subreports[0].SetDataSource(porezi);
            izvjestaj.Subreports[1].SetDataSource(vrste);
            this.crystalReportViewer1.ReportSource = izvjestaj;
        }
    }
}
