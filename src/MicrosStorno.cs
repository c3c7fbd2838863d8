/*
 * Checks a void (storno) receipt, which the caller puts in stornoReceipt, against receipts already
 * stored in the fiscal database, and reports the result through the status field. The operator
 * picks one of two modes. With a fiscal number and year, the original receipt is read back from
 * its stored XML and its totals, payments and items are compared with the storno. With an internal
 * order number, a group of ROOM or PM orders is totalled, its taxes are compared, and its rows are
 * marked as voided. A timer closes the form after about 98 seconds, and the closing handler turns
 * every status except the three success values into a failure message.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using eFiscalTray.Fiscalization;
using static eFiscal.Shared.Fiscal.MutualMethods;

namespace eFiscalTray
{
    /// <summary>
    /// A caller must assign stornoReceipt before the confirm button is clicked, because both modes
    /// read it with no null check. The caller reads status after the form closes.
    /// </summary>
    public class MicrosStorno : Form
    {
        /// <summary>
        /// IKOF of the matched original receipt. It is set only in fiscal mode, once a fiscalized
        /// original is found.
        /// </summary>
        public string ikof = "";
        /// <summary>
        /// Result read by the caller: "OK", "SUMMARY" or "GROUP VOIDED" on success, otherwise a
        /// message that FormClosing extends with the failure suffix.
        /// </summary>
        public string status = "";
        /// <summary>
        /// Newest fiscalized database row for the entered number and year; its REQUEST column holds
        /// the original receipt as XML.
        /// </summary>
        public FiscalRequest request;
        public RegisterInvoiceRequest originalReceipt;
        public RegisterInvoiceRequest stornoReceipt;
        /// <summary>
        /// First fiscalized discount receipt whose CORRECTIVE_REF points at the original's IKOF. It
        /// stays null when none exists, and the total check in fiscal mode relies on that.
        /// </summary>
        public RegisterInvoiceRequest discount;
        /// <summary>
        /// 98000 ms is about 98 seconds. After that, dismiss sets status to "Timeout!" and closes
        /// the form. It runs while the form is shown.
        /// </summary>
        System.Timers.Timer timer = new System.Timers.Timer(98000);
        /// <summary>
        /// When true, the fiscal-mode total comparison is bypassed and only the item check decides.
        /// </summary>
        public bool correction;

        private IContainer components = null;
        private TextBox txtINVNO;
        private Button button1;
        private Label label1;
        private TextBox txtYEAR;
        private Label label2;
        private RadioButton rbFiscal;
        private RadioButton rbMicros;
        private TextBox txtInternalNo;

        public MicrosStorno()
        {
            correction = false;
            InitializeComponent();
            // The timer starts before its Elapsed handler is attached; with a 98-second interval,
            // the handler is in place long before the first tick.
            timer.Start();
            timer.Elapsed += new System.Timers.ElapsedEventHandler(dismiss);

            // Focus goes to the fiscal number box, the year defaults to the current year, and
            // fiscal mode is selected with the internal number box disabled.
            ActiveControl = txtINVNO;
            txtINVNO.Focus();
            txtYEAR.Text = DateTime.Now.Year.ToString();
            rbFiscal.Checked = true;
            txtInternalNo.Enabled = false;
            rbMicros.Checked = false;
            this.Activate();
            this.Focus();
            this.BringToFront();
            this.TopMost = true;
        }
        /// <summary>
        /// Runs on the timer's elapsed event, on a pool thread; the form is closed on its own thread.
        /// </summary>
        public void dismiss(System.Object sender,
                       System.Timers.ElapsedEventArgs e)
        {
            BeginInvoke(new Action(() =>
            {
                // Status is set before Close, so the closing handler appends the failure suffix
                // and the caller sees the timeout text followed by it.
                status = "Timeout!";
                Close();
            }));
        }
        private void button1_Click(object sender, EventArgs e)
        {
            // A new context is created on each click. Every query, and the saves in
            // internal-number mode, go through it.
            FiscalContext db = new FiscalContext(false, false);
            String ENUCODE = App.code;

            #region FiskalniRacun
            if (rbFiscal.Checked)
            {
                string INV = txtINVNO.Text;
                App.Log("Fiscal checked", "MicrosStorno", debug_specific: true);
                int inv = -1;
                int.TryParse(INV, out inv);

                if (inv == -1)
                {
                    status = "Broj racuna nije sastavljen od brojeva!";
                    System.Windows.MessageBox.Show(status);
                    return;
                }
                string year_text = txtYEAR.Text;
                int year = -1;
                int.TryParse(year_text, out year);
                if (year == -1)
                {
                    status = "Godina nije ispravna!";
                    System.Windows.MessageBox.Show(status);
                    return;
                }
                
                string enu = ENUCODE;
                var currentYear = DateTime.Now.Year;
                // Reference key written to the storno's Storno_ref. It joins the current year, the
                // ENU code and the invoice number with no separator, so the year typed into the
                // form does not change it.
                string finalKey = currentYear.ToString() + enu + inv.ToString();
                // A stored row for this number, code and year that is already marked VOIDED means
                // the receipt was voided before, so the click stops with a message.
                var exists = db.fiscRequests.Any(a => a.INVNO == inv && a.ENUCODE == ENUCODE && a.DATUM_RACUNA.Year == year && a.VOIDED == true);
                // A CORRECTIVE row with the same number means the entered receipt is itself a
                // storno, and it is refused.
                var checkForCorrective = db.fiscRequests.Any(a => a.INVNO == inv && a.ENUCODE == ENUCODE && a.DATUM_RACUNA.Year == year && a.INVTYPE == "CORRECTIVE");

                App.Log("Checkif", "MicrosStorno", debug_specific: true);
                if (exists)
                {
                    System.Windows.MessageBox.Show("Račun sa tim brojem je vec storniran!");
                    return;
                }
                if (checkForCorrective)
                {
                    System.Windows.MessageBox.Show("Račun koji ste pokušali stornirati je storno račun.");
                    return;
                }
                // Candidates are rows with a FIC that are not part of a summary; when several
                // share the number in that year, the newest by DATUM is used.
                request = db.fiscRequests.Where(a => a.INVNO == inv && a.FIC != null && a.ENUCODE == enu && a.DATUM_RACUNA.Year == year && a.SUMMARY_REF == null).OrderByDescending(a => a.DATUM).FirstOrDefault();
                // Looked up only to tell an unknown number apart from one whose fiscalization
                // failed (FIC null, ERROR set); the two cases get different messages below.
                FiscalRequest unfiscalized = db.fiscRequests.Where(a => a.INVNO == inv && a.FIC == null && a.ERROR != null && a.ENUCODE == enu && a.DATUM_RACUNA.Year == year && a.SUMMARY_REF == null).OrderByDescending(a => a.DATUM).FirstOrDefault();
                if (request == null && unfiscalized == null)
                {
                    status = "Neispravan broj racuna!";
                    
                    System.Windows.MessageBox.Show("Ne postoji fiskalizovani račun sa tim brojem u toj godini!");
                    return;
                }
                if (request == null && unfiscalized != null)
                {
                    status = "Originalni racun nije fiskalizovan!";

                    System.Windows.MessageBox.Show("Originalni racun nije fiskalizovan, molimo prvo njega fiskalizujte pa onda pokusajte storniranje!");
                    return;
                }
                App.Log("Else", "MicrosStorno", debug_specific: true);

                bool isDiscountNoStandardFiscalCheck = false;
                ikof = request.IKOF;
                XmlSerializer ser = new XmlSerializer(typeof(RegisterInvoiceRequest));
                originalReceipt = (RegisterInvoiceRequest)ser.Deserialize(new StringReader(request.REQUEST));
                // The identifiers are copied from the row onto the deserialized receipt, with -1
                // or "-1" taking the place of nulls. The order-group query further down matches on
                // these values.
                originalReceipt.MICROS_NO = request.ORGJED ?? -1;
                originalReceipt.MICROS_ID = request.ORG != null ? request.ORG : "-1";
                originalReceipt.RevID = request.REV != null ? request.REV : "-1";
                // A discount receipt is linked to the original through CORRECTIVE_REF equal to the
                // original's IKOF and STORNO_REF equal to "DISCOUNT".
                if (db.fiscRequests.Any(a => a.FIC != null && a.STORNO_REF == "DISCOUNT" && a.CORRECTIVE_REF == request.IKOF))
                {
                    discount = (RegisterInvoiceRequest)ser.Deserialize(new StringReader(db.fiscRequests.Where(a => a.FIC != null && a.STORNO_REF == "DISCOUNT" && a.CORRECTIVE_REF == request.IKOF).FirstOrDefault().REQUEST));
                    // The absolute value lets a negative storno total be compared with the
                    // positive sum below.
                    var stornoTotal = Math.Abs(stornoReceipt.Invoice.TotPrice);
                    var originalTotalPrice = request.AMOUNT;
                    var discountTotal = db.fiscRequests.Where(a => a.FIC != null && a.STORNO_REF == "DISCOUNT" && a.CORRECTIVE_REF == request.IKOF).Sum(a => a.AMOUNT);

                    

                    // Null if either value is null, which forces the flag below to false. Example:
                    // AMOUNT 100 and discount AMOUNT values summing to -20 give 80, so a storno
                    // TotPrice of -80 sets the flag.
                    decimal? totalPriceFinalCompare = originalTotalPrice == null || discountTotal == null ? null : originalTotalPrice + discountTotal;

                    // When this flag is set, payments and items are checked against the original
                    // and discount receipts combined, not against the original alone.
                    isDiscountNoStandardFiscalCheck = stornoTotal == totalPriceFinalCompare && totalPriceFinalCompare != null;
                }

                App.Log("Discount", "MicrosStorno", debug_specific: true);
                List<PayMethodType> ultimatePayMethods = new List<PayMethodType>();
                
                #region provjera na UR-u i IR-u
                // The payment lists of the original and the discount are joined and passed through
                // GroupPayments before the comparison.
                if (isDiscountNoStandardFiscalCheck)
                {
                    ultimatePayMethods.AddRange(originalReceipt.Invoice.PayMethods.ToList());
                    ultimatePayMethods.AddRange(discount.Invoice.PayMethods.ToList());
                    ultimatePayMethods = GroupPayments(ultimatePayMethods);
                }
                else if (request.TABLE_NUMBER == "ROOM" || request.TABLE_NUMBER == "PM")
                {
                    var orders = db.fiscRequests.Where(a => a.ORG == request.ORG && a.ORGJED == request.ORGJED && a.REV == request.REV && a.FIC != null);
                    List<PayMethodType> roomOrderPayMethods = new List<PayMethodType>();
                    
                    foreach (var order in orders)
                    {
                        var orderReceipt = (RegisterInvoiceRequest)ser.Deserialize(new StringReader(order.REQUEST));
                    }
                }
                else
                {
                    ultimatePayMethods = originalReceipt.Invoice.PayMethods.ToList();
                }
                // Every expected payment needs a storno payment of the same type whose absolute
                // amount equals it, so original cash 50 matches storno cash -50. Only this
                // direction is checked, so extra payments on the storno do not fail the check.
                foreach (PayMethodType pay in ultimatePayMethods)
                {
                    if (!stornoReceipt.Invoice.PayMethods.Any(a => a.Type == pay.Type && Math.Abs(a.Amt) == pay.Amt))
                    {
                        System.Windows.MessageBox.Show("Placanja na računima se razlikuju.");
                        return;
                    }
                }
                #endregion

                bool add = false;
                #region RoomStorno
                App.Log("RoomOrderStorno", "MicrosStorno", debug_specific: true);
                if (db.fiscRequests.Where(a => a.ORG == originalReceipt.MICROS_ID && a.ORGJED == originalReceipt.MICROS_NO && a.REV == originalReceipt.RevID && ikof != null && a.SUBSEQUENT == false && a.ORDERS == true).Count() > 1)
                {
                    var amountFinal = db.fiscRequests.Where(a => a.ORG == originalReceipt.MICROS_ID && a.ORGJED == originalReceipt.MICROS_NO && a.REV == originalReceipt.RevID && ikof != null && a.SUBSEQUENT == false && a.FIC != null && a.ORDERS == true).Sum(a => a.AMOUNT);
                    var stornoTotal = stornoReceipt.Invoice.TotPrice * -1;
                }
                #endregion

                // The amount check passes in any of these cases: TotPrice is the negated original
                // total; a discount exists and TotPrice equals the negated original plus the
                // discount's TotPrice (original 100 with discount 20 needs -80); correction is
                // set; or the discount flag is set.
                if ((((stornoReceipt.Invoice.TotPrice == (originalReceipt.Invoice.TotPrice * (-1))) || discount != null && stornoReceipt.Invoice.TotPrice == (originalReceipt.Invoice.TotPrice * (-1) + discount.Invoice.TotPrice)) || correction == true) || isDiscountNoStandardFiscalCheck || add)
                {
                    List<InvoiceItemType> ultimateItems = new List<InvoiceItemType>();
                    if (isDiscountNoStandardFiscalCheck)
                    {
                        ultimateItems.AddRange(originalReceipt.Invoice.Items.ToList());
                        ultimateItems.AddRange(discount.Invoice.Items.ToList()); ultimateItems = GroupItems(ultimateItems);
                    }
                    else ultimateItems = originalReceipt.Invoice.Items.ToList();

                    // Items named "ServiceCH10%" are left out of the check. Each remaining storno
                    // item needs an expected item with the same C and UPB and the opposite Q, so
                    // storno Q -2 matches original Q 2.
                    foreach (InvoiceItemType item in stornoReceipt.Invoice.Items.Where(a=> a.N != "ServiceCH10%").ToList())
                    {
                        if (!ultimateItems.Any(a => a.C == item.C && a.Q == item.Q * -1 && a.UPB == item.UPB))
                        {
                            // On a mismatch, one line is appended to a text file named after the
                            // storno's MICROS_ID in the working directory. It holds the time, the
                            // item name, the storno UPB and the UPB of the first expected item
                            // with the same C (blank if none). The form then closes with a failure
                            // status.
                            File.AppendAllText(stornoReceipt.MICROS_ID + ".txt", $"{DateTime.Now}: {item.N}: {item.UPB} - {ultimateItems.Where(a => a.C == item.C).FirstOrDefault()?.UPB}" + Environment.NewLine);
                            status = "Stavke na racunima nisu iste.";
                            Close();
                            return;
                        }
                        // Storno_ref, the "OK" status and the timer stop are set inside the loop,
                        // so they happen only when at least one item remains after the filter.
                        stornoReceipt.Storno_ref = finalKey;
                        status = "OK";
                        timer.Stop();
                    }

                    #region Summary2
                    // Status from the loop is overwritten here: "OK" when the original has neither
                    // IICRefs nor SumInvIICRefs, and "SUMMARY" when it has either.
                    if (originalReceipt.Invoice.IICRefs == null && originalReceipt.Invoice.SumInvIICRefs == null)
                        status = "OK";
                    else if ((originalReceipt.Invoice.IICRefs != null || originalReceipt.Invoice.SumInvIICRefs != null))
                        status = "SUMMARY";
                    #endregion
                    
                    Close();
                    return;
                }
                else
                {
                    status = "Iznosi na racunima nisu isti.";
                    Close();
                    return;
                }
            }
            #endregion
            #region MicrosRacun
            else
            {
                // In this mode the typed number is matched against ORGJED, not INVNO.
                string INV = txtInternalNo.Text;
                int inv = -1;
                int.TryParse(INV, out inv);

                if (inv == -1)
                {
                    status = "Broj racuna nije sastavljen od brojeva!";
                    System.Windows.MessageBox.Show(status);
                    return;
                }
                string year_text = txtYEAR.Text;
                int year = -1;
                int.TryParse(year_text, out year);
                if (year == -1)
                {
                    status = "Godina nije ispravna!";
                    System.Windows.MessageBox.Show(status);
                    return;
                }

                // Newest (highest ID) order row for this ORGJED and ENU code that has an IKOF, is
                // not summarized and belongs to a PM or ROOM table. Its ORG, ORGJED and REV
                // identify the group.
                var lastOrder = db.fiscRequests.Where(a => a.ORGJED == inv && a.IKOF != null && a.ENUCODE == App.code && a.ORDERS == true && a.SUMMARY_REF == null && (a.TABLE_NUMBER == "PM" || a.TABLE_NUMBER == "ROOM")).OrderByDescending(a => a.ID).FirstOrDefault();
                if (lastOrder == null)
                {
                    status = "Ne postoje nesumarizovani orderi sa ovim brojem!";
                    System.Windows.MessageBox.Show(status);
                    return;
                }
                // The group is every row that shares those three identifiers, has an IKOF and has
                // SUBSEQUENT set to false.
                var orders = db.fiscRequests.Where(a => a.ORGJED == lastOrder.ORGJED && a.ORG == lastOrder.ORG && a.REV == lastOrder.REV && a.IKOF != null && a.SUBSEQUENT == false).ToList();
                var ordersTotal = orders.Sum(a => a.AMOUNT);
                // Storno payments are negative, so their negated sum must equal the orders' AMOUNT
                // total exactly; orders of 30 and 20 need storno payments summing to -50.
                var stornoTotal = stornoReceipt.Invoice.PayMethods.Sum(a => a.Amt) * -1;
                if (ordersTotal != stornoTotal)
                {
                    status = "Iznos storno računa nije jednak iznosu sume ordera!";
                    System.Windows.MessageBox.Show(status);
                    return;
                }
                // Each VAT rate on the storno is checked: its (negative) VAT must cancel the orders' VAT
                // of that rate, like the payments above.
                if (stornoReceipt.Invoice.SameTaxes.FirstOrDefault(a => a.VATRate == 21) != null)
                {
                    // The 21% rate is compared with the orders' TAX_A column, 7% with TAX_B, and
                    // 15% with TAX_D.
                    var tax_a = orders.Sum(a => a.TAX_A);
                    var tax_vat = stornoReceipt.Invoice.SameTaxes.FirstOrDefault(a => a.VATRate == 21).VATAmt;
                    var taxADifference = tax_a + tax_vat;
                    // Differences up to 0.01 are accepted, so a TAX_A total of 10.50 against a
                    // storno VAT of -10.49 passes.
                    if (Math.Abs(taxADifference.Value) > 0.01m)
                    {
                        status = "Porezi na računima nisu isti!";
                        System.Windows.MessageBox.Show(status);
                        return;
                    }
                }
                if (stornoReceipt.Invoice.SameTaxes.FirstOrDefault(a => a.VATRate == 7) != null)
                {
                    var tax_b = orders.Sum(a => a.TAX_B);
                    var tax_vatb = stornoReceipt.Invoice.SameTaxes.FirstOrDefault(a => a.VATRate == 7).VATAmt;
                    var taxBDifference = tax_b + tax_vatb;
                    if (Math.Abs(taxBDifference.Value) > 0.01m)
                    {
                        status = "Porezi na računima nisu isti!";
                        System.Windows.MessageBox.Show(status);
                        return;
                    }
                }
                if (stornoReceipt.Invoice.SameTaxes.FirstOrDefault(a => a.VATRate == 15) != null)
                {
                    var tax_d = orders.Sum(a => a.TAX_D);
                    var tax_vatd = stornoReceipt.Invoice.SameTaxes.FirstOrDefault(a => a.VATRate == 15).VATAmt;
                    var taxDDifference = tax_d + tax_vatd;
                    if (Math.Abs(taxDDifference.Value) > 0.01m)
                    {
                        status = "Porezi na računima nisu isti!";
                        System.Windows.MessageBox.Show(status);
                        return;
                    }
                }
                foreach (var order in orders)
                {
                    // The rows are marked and saved before the storno invoice is built, so a later
                    // failure leaves them already marked.
                    order.GROUP_CODE = "GROUP VOIDED";
                }
                db.SaveChanges();
                // An empty invoice carrying the group's REV, table, ORG and ORGJED is handed to
                // the settings and calculation helpers. ORGJED has a value here because lastOrder
                // was matched on it.
                RegisterInvoiceRequest storno = Micros.CreateEmptyInvoice(new List<InvoiceItemType>(), null, false, null);
                storno.RevID = lastOrder.REV;
                storno.TableNo = lastOrder.TABLE_NUMBER;
                storno.MICROS_ID = lastOrder.ORG;
                storno.MICROS_NO = lastOrder.ORGJED.Value;
                Micros.AssignENUSettings(storno);
                ReceiptFiscalization.CalculateOrder(storno, true, false, false, false, false, false);
                // The group is queried again with the same filter after the helpers have run, and
                // its AMOUNT total decides the outcome.
                var group = db.fiscRequests.Where(a => a.ORGJED == lastOrder.ORGJED && a.ORG == lastOrder.ORG && a.REV == lastOrder.REV && a.IKOF != null && a.SUBSEQUENT == false).ToList();
                var groupTotal = group.Sum(a => a.AMOUNT);
                if (groupTotal == 0)
                {
                    // When the group sums to zero, rows not already marked GROUP VOIDED are moved
                    // onto the storno receipt's REV, ORG, ORGJED and table, and each one is saved
                    // separately.
                    foreach (var row in group.Where(a => a.GROUP_CODE == null || a.GROUP_CODE != "GROUP VOIDED"))
                    {
                        row.REV = stornoReceipt.RevID;
                        row.ORG = stornoReceipt.MICROS_ID;
                        row.ORGJED = stornoReceipt.MICROS_NO;
                        row.TABLE_NUMBER = stornoReceipt.TableNo;
                        db.SaveChanges();
                    }
                    status = "GROUP VOIDED";
                }
                else
                {
                    status = "Neki order nije storniran.";
                }
            }
            #endregion
            // Only internal-number mode reaches this line. Its input and validation failures
            // return earlier with a message box and leave the form open for another try, as fiscal
            // mode's input checks do.
            Close();
        }

        private void MicrosStorno_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Every close goes through here. The timer stops until the form is shown again. Any
            // status other than the three success values gets the failure suffix, so a caller
            // reading status only has to check for "OK", "SUMMARY" or "GROUP VOIDED".
            timer.Stop();
            if (status != "OK" && status != "SUMMARY" && status != "GROUP VOIDED")
            {
                status += " Neuspjesno storniranje racuna!";
            }
        }

        private void MicrosStorno_VisibleChanged(object sender, EventArgs e)
        {
            if (Visible)
            {
                // The timer restarts each time the form becomes visible, after FormClosing stopped
                // it, so a reused instance gets a new timeout.
                timer.Start();
            }
        }

        /// <summary>
        /// The two radio buttons are kept exclusive in code; choosing one clears and disables the
        /// other mode's number box.
        /// </summary>
        private void rbMicros_CheckedChanged(object sender, EventArgs e)
        {
            if (rbMicros.Checked)
            {
                rbFiscal.Checked = false;
                txtINVNO.Text = "";
                txtINVNO.Enabled = false;
                txtInternalNo.Enabled = true;
            }
        }

        private void rbFiscal_CheckedChanged(object sender, EventArgs e)
        {
            if (rbFiscal.Checked)
            {
                rbMicros.Checked = false;
                txtInternalNo.Text = "";
                txtInternalNo.Enabled = false;
                txtINVNO.Enabled = true;
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
            {
                // The timer is released together with the designer components when the form is
                // disposed.
                timer.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout. Besides placing the controls, it wires the button click, both radio
        /// handlers, FormClosing and VisibleChanged, and limits the year box to four characters.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtINVNO = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txtYEAR = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.rbFiscal = new System.Windows.Forms.RadioButton();
            this.rbMicros = new System.Windows.Forms.RadioButton();
            this.txtInternalNo = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // txtINVNO
            // 
            this.txtINVNO.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtINVNO.Location = new System.Drawing.Point(147, 60);
            this.txtINVNO.Name = "txtINVNO";
            this.txtINVNO.Size = new System.Drawing.Size(157, 29);
            this.txtINVNO.TabIndex = 0;
            // 
            // button1
            // 
            this.button1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.button1.Location = new System.Drawing.Point(91, 214);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(213, 39);
            this.button1.TabIndex = 1;
            this.button1.Text = "Potvrdi";
            this.button1.UseVisualStyleBackColor = true;
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(292, 24);
            this.label1.TabIndex = 2;
            this.label1.Text = "Unesite broj računa koji stornirate!";
            // 
            // txtYEAR
            // 
            this.txtYEAR.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtYEAR.Location = new System.Drawing.Point(208, 166);
            this.txtYEAR.MaxLength = 4;
            this.txtYEAR.Name = "txtYEAR";
            this.txtYEAR.Size = new System.Drawing.Size(96, 29);
            this.txtYEAR.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F);
            this.label2.Location = new System.Drawing.Point(12, 169);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(76, 24);
            this.label2.TabIndex = 4;
            this.label2.Text = "Godina:";
            // 
            // rbFiscal
            // 
            this.rbFiscal.AutoSize = true;
            this.rbFiscal.Location = new System.Drawing.Point(12, 69);
            this.rbFiscal.Name = "rbFiscal";
            this.rbFiscal.Size = new System.Drawing.Size(75, 17);
            this.rbFiscal.TabIndex = 5;
            this.rbFiscal.TabStop = true;
            this.rbFiscal.Text = "Fiskalni br.";
            this.rbFiscal.UseVisualStyleBackColor = true;
            this.rbFiscal.CheckedChanged += new System.EventHandler(this.rbFiscal_CheckedChanged);
            // 
            // rbMicros
            // 
            this.rbMicros.AutoSize = true;
            this.rbMicros.Location = new System.Drawing.Point(12, 121);
            this.rbMicros.Name = "rbMicros";
            this.rbMicros.Size = new System.Drawing.Size(71, 17);
            this.rbMicros.TabIndex = 6;
            this.rbMicros.TabStop = true;
            this.rbMicros.Text = "Micros br.";
            this.rbMicros.UseVisualStyleBackColor = true;
            this.rbMicros.CheckedChanged += new System.EventHandler(this.rbMicros_CheckedChanged);
            // 
            // txtInternalNo
            // 
            this.txtInternalNo.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtInternalNo.Location = new System.Drawing.Point(147, 112);
            this.txtInternalNo.Name = "txtInternalNo";
            this.txtInternalNo.Size = new System.Drawing.Size(157, 29);
            this.txtInternalNo.TabIndex = 7;
            // 
            // MicrosStorno
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(335, 284);
            this.Controls.Add(this.txtInternalNo);
            this.Controls.Add(this.rbMicros);
            this.Controls.Add(this.rbFiscal);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtYEAR);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.txtINVNO);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "MicrosStorno";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Storno";
            this.TopMost = true;
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.MicrosStorno_FormClosing);
            this.VisibleChanged += new System.EventHandler(this.MicrosStorno_VisibleChanged);
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
