/*
 * Shows a dialog that records either a cash deposit or a cash withdrawal for the register and
 * sends it to the fiscal service. The constructor sets the mode, the title and the date field. On
 * confirm, the handler validates the date, builds a request with Opera.CashDeposit, and applies a
 * mode-specific check before SendCashDeposit submits it. A successful send refreshes the shared
 * StanjeKase and closes the dialog.
 */
using eFiscal.Shared;
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscalTray;
using System;
using System.Data.Entity;
using System.Linq;
using System.Windows.Forms;

using Response = eFiscal.Shared.Fiscal.Response;


namespace eFiscalTray
{
    public partial class UnosDepozita : Form
    {
        CashDepositOperationSType _type;
        StanjeKase _stanjeKase;
        private FiscalContext _db;
        public UnosDepozita(CashDepositOperationSType type ,StanjeKase stanjeKase)
        {
            InitializeComponent();
            // A withdrawal hides the picker, but its value, set to now below, is still passed on.
            if (type == CashDepositOperationSType.WITHDRAW)
                depositDate.Visible = false;
            this.Text = type == CashDepositOperationSType.INITIAL ? "Unos depozita" : "Podizanje novca";
            _type = type;
            _stanjeKase = stanjeKase;
            depositDate.Value = DateTime.Now;
            
            _db = new FiscalContext(false, false);
        }

        private void btnPotvrdi_Click(object sender, EventArgs e)
        {
            // Dates more than two days before today are refused, e.g. on day 10, day 8 is accepted
            // and day 7 is not. A single month written into the condition is exempt.
            if (depositDate.Value.Date < DateTime.Now.Date.AddDays(-2) && !(depositDate.Value.Date.Year == 2022 && depositDate.Value.Date.Month == 8))
            {
                MessageBox.Show("Nije moguće unijeti depozit za više od 2 dana unazad.");
                return;
            }

            // txtIznos_TextChanged keeps the button disabled while the box is blank, so Parse is
            // never reached with empty text.
            decimal amount = decimal.Parse(txtIznos.Text, App.ci);
            decimal stanjeKase = _stanjeKase.UkupnoStanje();

            // The request is built before any check, so it is thrown away if no send happens.
            var cash = Opera.CashDeposit(amount, _type, depositDate.Value);

            if(_type == CashDepositOperationSType.WITHDRAW)
            {
                // The amount is compared with the register total taken just before. A balance of
                // 100 lets exactly 100 be withdrawn, but not 100.01.
                if (amount <= stanjeKase)
                    SendCashDeposit(cash);
                else
                    MessageBox.Show(this, "Nema dovoljno novca u kasi.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
            else
            {
                var requests = _db.fiscRequests;
                 
                // A deposit is refused once this ENU code has a fiscalised (FIC set) invoice with
                // NONCASH equal to 0 on the chosen day. The date part is compared on the database
                // side via TruncateTime.
                if (!requests.Any(a => a.ENUCODE == App.code &&
                    a.FIC != null &&
                    a.NONCASH == 0 &&
                    DbFunctions.TruncateTime(a.DATUM_RACUNA) == depositDate.Value.Date))
                {
                    // An earlier deposit for that day is not an error. After confirmation the new
                    // one is sent, and the prompt says it replaces the old one rather than adding
                    // to it.
                    if(Depozit.Unesen(depositDate.Value, false))
                    {
                        DialogResult result = MessageBox.Show("Depozit je već unesen za ovaj dan. \nDepoziti se ne sabiraju već će biti važeći onaj što je unesen poslednji. \nDa li želite da unesete novi depozit?", "Depozit je već unesen.", MessageBoxButtons.YesNo);
                        if (result == DialogResult.Yes)
                            SendCashDeposit(cash);
                        else
                            return;
                    }
                    else
                        SendCashDeposit(cash);
                }
                else
                    MessageBox.Show(this, "Depozit je već unesen.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void SendCashDeposit(RegisterCashDepositRequest cash)
        {
            var response = FiscalMethods.RegisterCashDeposit(cash);
            // A failure leaves the dialog open with the entered values, so the cashier can retry.
            if (response.Success)
            {
                _stanjeKase.RefreshData();
                Close();
            }
            else
            {
                if (response.Error != null)
                    MessageBox.Show(this, "Greška prilikom slanja zahtjeva." + Environment.NewLine + response.Error, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                else
                    MessageBox.Show(this, "Greška prilikom slanja zahtjeva.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
            }
        }

        private void btnOdustani_Click(object sender, EventArgs e)
        {
            this.Close();
        }

        private void txtIznos_KeyPress(object sender, KeyPressEventArgs e)
        {
            // Digits, backspace and one decimal point after a digit; no minus sign.
            if (e.KeyChar == '-')
                e.Handled = true;

            if (!Char.IsDigit(e.KeyChar)
                && e.KeyChar != (char)Keys.Back
                && !(!string.IsNullOrWhiteSpace(txtIznos.Text) && !txtIznos.Text.Contains('.') && e.KeyChar == '.'))
                e.Handled = true;
        }

        private void txtIznos_TextChanged(object sender, EventArgs e)
        {
            // Whitespace-only text counts as empty, so it also keeps the confirm button disabled.
            btnPotvrdi.Enabled = !string.IsNullOrWhiteSpace(txtIznos.Text);
        }

        private void label1_Click(object sender, EventArgs e)
        {

        }
    }
}
