using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Windows.Forms;

namespace eFiscalTray
{
    /// <summary>An invoice entered by hand: its items, payment and optional buyer; stored, fiscalized and printed.</summary>
    public partial class ManuelniUnos : Form
    {
        private List<InvoiceItemType> stavke = new List<InvoiceItemType>();

        public ManuelniUnos()
        {
            InitializeComponent();
            cbxPDV.SelectedIndex = 0;
            cbxNacinPlacanja.SelectedIndex = 0;
        }

        private static bool Broj(string text, out decimal value)
        {
            return decimal.TryParse(text.Trim().Replace(',', '.'), NumberStyles.Number, CultureInfo.InvariantCulture, out value) && value > 0;
        }

        private void btnDodaj_Click(object sender, EventArgs e)
        {
            decimal kolicina, cijena;
            if (txtArtikal.Text.Trim() == "")
            {
                MessageBox.Show(this, "Unesite naziv artikla.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (!Broj(txtKolicina.Text, out kolicina) || !Broj(txtCijena.Text, out cijena))
            {
                MessageBox.Show(this, "Količina i cijena moraju biti brojevi veći od nule.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            // The price is with VAT; the other values of the line are worked out when the invoice is made.
            var stavka = new InvoiceItemType { N = txtArtikal.Text.Trim(), U = "kom", Q = (double)kolicina, UPA = cijena, VR = decimal.Parse(cbxPDV.Text, CultureInfo.InvariantCulture) };
            stavke.Add(stavka);
            dataGridView1.Rows.Add(stavka.N, kolicina, cijena.ToString("0.00"), stavka.VR, (kolicina * cijena).ToString("0.00"));
            lblUkupno.Text = "Ukupno: " + stavke.Sum(a => (decimal)a.Q * a.UPA).ToString("0.00");
            txtArtikal.Text = "";
            txtKolicina.Text = "";
            txtCijena.Text = "";
        }

        private void btnObrisi_Click(object sender, EventArgs e)
        {
            if (dataGridView1.SelectedRows.Count == 0)
                return;
            int index = dataGridView1.SelectedRows[0].Index;
            stavke.RemoveAt(index);
            dataGridView1.Rows.RemoveAt(index);
            lblUkupno.Text = "Ukupno: " + stavke.Sum(a => (decimal)a.Q * a.UPA).ToString("0.00");
        }

        private void btnFiskalizuj_Click(object sender, EventArgs e)
        {
            string kupac = txtKupac.Text.Trim();
            string pib = txtPIBKupca.Text.Trim();
            long n;
            if (stavke.Count == 0)
            {
                MessageBox.Show(this, "Unesite bar jednu stavku.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if ((kupac == "") != (pib == ""))
            {
                MessageBox.Show(this, "Unesite naziv i PIB/JMBG kupca.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (pib != "" && ((pib.Length != 8 && pib.Length != 13) || !long.TryParse(pib, out n)))
            {
                MessageBox.Show(this, "Polje JMBG/PIB mora imati 8 ili 13 cifara.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            var nacin = new[] { PaymentMethodTypeSType.BANKNOTE, PaymentMethodTypeSType.CARD, PaymentMethodTypeSType.ACCOUNT }[cbxNacinPlacanja.SelectedIndex];
            if (nacin == PaymentMethodTypeSType.ACCOUNT && kupac == "")
            {
                MessageBox.Show(this, "Kupac je obavezan ako je plaćanje virman.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            var request = new RegisterInvoiceRequest
            {
                Invoice = new InvoiceType
                {
                    InvType = InvoiceTSType.INVOICE,
                    InvTypeSpecified = true,
                    // A wire transfer is a NONCASH invoice, as in the payment dialog.
                    TypeOfInv = nacin == PaymentMethodTypeSType.ACCOUNT ? InvoiceSType.NONCASH : InvoiceSType.CASH,
                    Items = stavke.ToArray(),
                    PayMethods = new[] { new PayMethodType { Type = nacin } },
                    Buyer = kupac == "" ? null : new BuyerType { Name = kupac, IDNum = pib, IDType = IDTypeSType.TIN, IDTypeSpecified = true }
                }
            };
            var receipt = Micros.CreateInvoiceRequest(request, "S");
            if (receipt.Storno_ref != null && receipt.Storno_ref.ToUpper().StartsWith("GRESKA!"))
            {
                MessageBox.Show(this, receipt.Storno_ref, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            string greska = Micros.Fiskalizuj(receipt, "S");
            if (greska != "")
            {
                MessageBox.Show(this, "Račun nije fiskalizovan." + Environment.NewLine + greska, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            PrinterSettings.PrintReceipt(receipt, false);
            MessageBox.Show(this, "Račun je fiskalizovan.", "Ručni unos", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }

        private void btnOdustani_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
