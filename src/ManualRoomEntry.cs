using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using System;
using System.Globalization;
using System.Windows.Forms;

namespace eFiscalTray
{
    /// <summary>
    /// A room charge entered by hand, stored as the POS's room charges are: an order ("M", ORDER payment) of the
    /// room (ORG) with table "ROOM", fiscalized, for the room's summary to take up.
    /// </summary>
    public partial class ManualRoomEntry : Form
    {
        public ManualRoomEntry()
        {
            InitializeComponent();
            cbxPDV.SelectedIndex = 0;
        }

        private void btnSacuvaj_Click(object sender, EventArgs e)
        {
            decimal iznos;
            if (txtSoba.Text.Trim() == "" || txtOpis.Text.Trim() == "")
            {
                MessageBox.Show(this, "Unesite broj sobe i opis.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!decimal.TryParse(txtIznos.Text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out iznos) || iznos <= 0)
            {
                MessageBox.Show(this, "Iznos mora biti broj veći od nule.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var request = new RegisterInvoiceRequest
            {
                MICROS_ID = txtSoba.Text.Trim(),
                TableNo = "ROOM",
                Storno_ref = "ORDER",
                Invoice = new InvoiceType
                {
                    InvType = InvoiceTSType.INVOICE,
                    InvTypeSpecified = true,
                    TypeOfInv = InvoiceSType.NONCASH,
                    Items = new[] { new InvoiceItemType { N = txtOpis.Text.Trim(), U = "kom", Q = 1, UPA = iznos, VR = decimal.Parse(cbxPDV.Text, CultureInfo.InvariantCulture) } },
                    PayMethods = new[] { new PayMethodType { Type = PaymentMethodTypeSType.ORDER } }
                }
            };
            var order = Micros.CreateInvoiceRequest(request, "M");
            if (order.Storno_ref.ToUpper().StartsWith("GRESKA!"))
            {
                MessageBox.Show(this, order.Storno_ref, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string greska = Micros.Fiskalizuj(order, "M");
            if (greska != "")
            {
                MessageBox.Show(this, "Soba nije unesena." + Environment.NewLine + greska, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            MessageBox.Show(this, "Soba " + order.MICROS_ID + " je unesena.", "Unos sobe", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }

        private void btnOdustani_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
