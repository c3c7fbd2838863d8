using eFiscal.Shared;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace eFiscalTray
{
    /// <summary>
    /// The IIC (IKOF) and its signature of an invoice's fields as entered, computed with this ENU's certificate by
    /// the code that signs the invoices sent to the tax service.
    /// </summary>
    public partial class GenerisiIKOF : Form
    {
        public GenerisiIKOF()
        {
            InitializeComponent();
            txtPIB.Text = App.PIB;
            txtPoslovnaJedinica.Text = App.BUC;
            txtENU.Text = App.code;
            // If no SoftCode setting exists for this ENU the box ends up empty, and the check in
            // btnGenerisi_Click rejects it.
            txtSoftver.Text = App.settings.FirstOrDefault(a => a.KEY == "SoftCode" && a.ENU == App.id)?.VALUE;
            dtpDatum.Value = DateTime.Now;
        }

        private void btnGenerisi_Click(object sender, EventArgs e)
        {
            int broj;
            decimal iznos;
            if (txtPIB.Text.Trim() == "" || txtPoslovnaJedinica.Text.Trim() == "" || txtENU.Text.Trim() == "" || txtSoftver.Text.Trim() == "")
            {
                MessageBox.Show(this, "Popunite sva polja.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The order number must be positive, but the amount may be zero or negative. A comma
            // becomes a dot, so "12,50" and "12.50" both parse as 12.50 under the invariant
            // culture.
            if (!int.TryParse(txtBroj.Text.Trim(), out broj) || broj <= 0
                || !decimal.TryParse(txtIznos.Text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out iznos))
            {
                MessageBox.Show(this, "Broj računa i iznos moraju biti brojevi.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Only the fields that feed the IIC are filled, and the header stays empty.
            var request = new RegisterInvoiceRequest
            {
                Header = new RegisterInvoiceRequestHeaderType(),
                Invoice = new InvoiceType
                {
                    Seller = new SellerType { IDType = IDTypeSType.TIN, IDNum = txtPIB.Text.Trim() },
                    IssueDateTime = Common.forXML(dtpDatum.Value),
                    InvOrdNum = broj,
                    BusinUnitCode = txtPoslovnaJedinica.Text.Trim(),
                    TCRCode = txtENU.Text.Trim(),
                    SoftCode = txtSoftver.Text.Trim(),
                    TotPrice = iznos
                }
            };
            try
            {
                // On failure the method returns before the output boxes are written, so they keep
                // their previous values.
                FiscalMethods.CalculateIIC(request);
            }
            catch (Exception ex)
            {
                MessageBox.Show(this, "Greška prilikom generisanja IKOF-a." + Environment.NewLine + ex.Message, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // CalculateIIC writes both values into the invoice it was given.
            txtIKOF.Text = request.Invoice.IIC;
            txtPotpis.Text = request.Invoice.IICSignature;
        }
    }
}
