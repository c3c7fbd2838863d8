/*
 * Shows a payment dialog for a given amount and turns the cashier's choice of cash, card or wire
 * transfer, plus optional buyer details, into public properties: buyer, paymentMethodType,
 * InvoiceSType and message. Each payment button checks the PIB/JMBG box first, then builds the
 * buyer, then asks for Yes/No confirmation, and closes the form only on Yes. The "Fizičko lice"
 * checkbox sets isCompany, and the PIB box's Enter, KeyPress, TextChanged and Leave handlers add
 * and remove an all-zero placeholder ID for private persons. That placeholder gets past the
 * zero-ID check only while isCompany is false.
 */
using eFiscal.Shared;
using eFiscal.Shared.FiscalService;
using System;
using System.Windows;
using System.Windows.Forms;

namespace eFiscalTray
{
    public partial class QUASANIXPayment : Form
    {
        public BuyerType buyer { get; set; }
        public PaymentMethodTypeSType paymentMethodType { get; set; }
        public InvoiceSType InvoiceSType { get; set; }
        /// <summary>
        /// Starts true because the checkbox starts unchecked. While it is true, an ID of "00000000"
        /// is refused by every payment button.
        /// </summary>
        public bool isCompany = true;
        /// <summary>
        /// Holds the confirmation text last shown. It is written before the Yes/No prompt, so a
        /// declined attempt leaves it set.
        /// </summary>
        public string message = "";


        public QUASANIXPayment(decimal amount)
        {

            InitializeComponent();
            // Removes the title-bar buttons, so the cashier is expected to leave through a payment
            // button.
            ControlBox = false;
            cbx_person.Checked = false;
            // Uses decimal.ToString() with the current culture, replacing the "Iznos: 0.00" text
            // from the designer.
            lbl_amount.Text = "Iznos: " + amount.ToString();         
        }

        private void btn_cash_Click(object sender, EventArgs e)
        {
            // An empty box is allowed here, and it leads to a payment with no buyer. Otherwise the
            // length must be exactly 8 or 13, e.g. "1234567" (7 characters) is refused.
            if (txt_PIB.Text.Trim().Length != 8 && txt_PIB.Text.Trim().Length != 13  && txt_PIB.Text.Trim().Length != 0)
            {
                System.Windows.MessageBox.Show("Polje JMBG/PIB mora biti dužine 8 ili 13 karaktera.");
                return;
            }
            long i;
            // Uses long.TryParse as the digits check. Both lengths fit in a long, since 13 digits
            // is below its 19-digit limit.
            if (!long.TryParse(txt_PIB.Text.Trim(), out i) && txt_PIB.Text.Trim().Length != 0)
            {
                System.Windows.MessageBox.Show("Polje JMBG/PIB mora biti sastavljen od cifara.");
                return;
            }
            if (txt_PIB.Text.Trim() == "00000000" && isCompany)
            {
                System.Windows.MessageBox.Show("PIB kompanije ne može biti 00000000.");
                return;
            }

            // A buyer is attached only when both the name and the ID are filled. Either one alone
            // gives a payment with no buyer, whatever an earlier, unconfirmed attempt set.
            buyer = null;
            if(txt_buyerName.Text.Trim() != "" && txt_PIB.Text != "")
            {
                buyer = new BuyerType();
                buyer.Name = txt_buyerName.Text;
                buyer.IDNum = txt_PIB.Text.Trim();
                buyer.IDType = IDTypeSType.TIN;
                buyer.IDTypeSpecified = true;
                message = "*Plaćanje keš. " + Environment.NewLine + " *Kupac: " + buyer.Name + ", PIB/JMBG:" + buyer.IDNum;
            }
            else
                message = "*Plaćanje keš.";

            System.Windows.MessageBoxResult response = System.Windows.MessageBox.Show(message, "Potvrda plaćanja", System.Windows.MessageBoxButton.YesNo);
            // Nothing is set on No, so the form stays open for another try.
            if(response is System.Windows.MessageBoxResult.Yes)
            {
                paymentMethodType = PaymentMethodTypeSType.BANKNOTE;
                InvoiceSType = InvoiceSType.CASH;
                Close();
            }
        }

        private void btn_card_Click(object sender, EventArgs e)
        {
            // Runs the same three checks, in the same order, as the cash button.
            if (txt_PIB.Text.Trim().Length != 8 && txt_PIB.Text.Trim().Length != 13 && txt_PIB.Text.Trim().Length != 0)
            {
                System.Windows.MessageBox.Show("Polje JMBG/PIB mora biti dužine 8 ili 13 karaktera.");
                return;
            }
            long i;
            if (!long.TryParse(txt_PIB.Text.Trim(), out i) && txt_PIB.Text.Trim().Length != 0)
            {
                System.Windows.MessageBox.Show("Polje JMBG/PIB mora biti sastavljen od cifara.");
                return;
            }
            if(txt_PIB.Text.Trim() == "00000000" && isCompany)
            {
                System.Windows.MessageBox.Show("PIB kompanije ne može biti 00000000.");
                return;
            }

            buyer = null;
            if (txt_buyerName.Text.Trim() != "" && txt_PIB.Text != "")
            {
                buyer = new BuyerType();
                buyer.Name = txt_buyerName.Text;
                buyer.IDNum = txt_PIB.Text.Trim();
                buyer.IDType = IDTypeSType.TIN;
                buyer.IDTypeSpecified = true;
                message = "*Plaćanje kartica. " + Environment.NewLine + " *Kupac: " + buyer.Name + ", PIB/JMBG:" + buyer.IDNum;
            }
            else
                message = "*Plaćanje kartica.";

                // Only paymentMethodType is assigned on Yes. The InvoiceSType property keeps
                // whatever value it already had.
                System.Windows.MessageBoxResult response = System.Windows.MessageBox.Show(message, "Potvrda plaćanja", System.Windows.MessageBoxButton.YesNo);
            if (response is System.Windows.MessageBoxResult.Yes)
            {
                paymentMethodType = PaymentMethodTypeSType.CARD;
                Close();
            }
        }

        private void btn_virman_Click(object sender, EventArgs e)
        {
            // Unlike cash and card, an empty box fails here, because a wire transfer requires an
            // identified buyer.
            if (txt_PIB.Text.Trim().Length != 8 && txt_PIB.Text.Trim().Length != 13)
            {
                System.Windows.MessageBox.Show("Polje JMBG/PIB mora biti dužine 8 ili 13 karaktera.");
                return;
            }
            long i;
            if (!long.TryParse(txt_PIB.Text.Trim(), out i))
            {
                System.Windows.MessageBox.Show("Polje JMBG/PIB mora biti sastavljen od cifara.");
                return;
            }
            if (txt_PIB.Text.Trim() == "00000000" && isCompany)
            {
                System.Windows.MessageBox.Show("PIB kompanije ne može biti 00000000.");
                return;
            }
            // buyer is not cleared first here, because the else branch returns without confirming
            // anything.
            if (txt_buyerName.Text.Trim() != "" && txt_PIB.Text != "")
            {
                buyer = new BuyerType();
                buyer.Name = txt_buyerName.Text;
                buyer.IDNum = txt_PIB.Text.Trim();
                buyer.IDType = IDTypeSType.TIN;
                buyer.IDTypeSpecified = true;
                message = "*Plaćanje čuveni virman. " + Environment.NewLine + " *Kupac: " + buyer.Name + ", PIB/JMBG:" + buyer.IDNum;
            }
            else
            {
                System.Windows.MessageBox.Show("Kupac je obavezan ako je plaćanje virman.");
                return;
            }

            System.Windows.MessageBoxResult response = System.Windows.MessageBox.Show(message, "Potvrda plaćanja", System.Windows.MessageBoxButton.YesNo);
            if (response is System.Windows.MessageBoxResult.Yes)
            {
                paymentMethodType = PaymentMethodTypeSType.ACCOUNT;
                // A wire transfer is recorded as a NONCASH invoice.
                InvoiceSType = InvoiceSType.NONCASH;
                Close();
            }
        }

        private void cbx_person_CheckedChanged(object sender, EventArgs e)
        {
            // Checking the box marks the buyer as a private person. If the ID box is empty, it is
            // then filled with the zero placeholder, which the company check no longer rejects.
            isCompany = !cbx_person.Checked;

            if (!isCompany && txt_PIB.Text.Trim() == "")
                txt_PIB.Text = "00000000";
        }

        private void txt_PIB_TextChanged(object sender, EventArgs e)
        {
            // While the cashier is in the box it stays empty; leaving it empty refills the zeros.
            if (txt_PIB.Text.Trim() == "" && !isCompany && txt_buyerName.Text.Trim() != "" && ActiveControl != txt_PIB)
                txt_PIB.Text = "00000000";
        }

        /// <summary>
        /// KeyPress fires before the typed character is inserted. Clearing the placeholder here
        /// means typing "5" over "00000000" leaves just "5".
        /// </summary>
        private void txt_PIB_KeyPress(object sender, KeyPressEventArgs e)
        {
            if (txt_PIB.Text.Trim() == "00000000")
                txt_PIB.Text = "";
        }

        private void txt_PIB_Enter(object sender, EventArgs e)
        {
            // Clears the placeholder when focus arrives, so the cashier starts from an empty box.
            if (txt_PIB.Text.Trim() == "00000000")
                txt_PIB.Text = "";
        }

        private void txt_PIB_Leave(object sender, EventArgs e)
        {
            // Restores the placeholder on the way out, but only for a private person with a name
            // filled in. A company's empty ID stays empty.
            if (txt_PIB.Text.Trim() == "" && !isCompany && txt_buyerName.Text.Trim() != "")
                txt_PIB.Text = "00000000";
        }
    }
}
