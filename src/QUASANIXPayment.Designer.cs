namespace eFiscalTray
{
    partial class QUASANIXPayment
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.btn_cash = new System.Windows.Forms.Button();
            this.lbl_BuyerInfo = new System.Windows.Forms.Label();
            this.btn_card = new System.Windows.Forms.Button();
            this.btn_virman = new System.Windows.Forms.Button();
            this.label1 = new System.Windows.Forms.Label();
            this.txt_buyerName = new System.Windows.Forms.TextBox();
            this.txt_PIB = new System.Windows.Forms.TextBox();
            this.txt_address = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.cbx_person = new System.Windows.Forms.CheckBox();
            this.lbl_amount = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btn_cash
            // 
            this.btn_cash.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_cash.Location = new System.Drawing.Point(17, 46);
            this.btn_cash.Name = "btn_cash";
            this.btn_cash.Size = new System.Drawing.Size(104, 55);
            this.btn_cash.TabIndex = 0;
            this.btn_cash.Text = "Keš";
            this.btn_cash.UseVisualStyleBackColor = true;
            this.btn_cash.Click += new System.EventHandler(this.btn_cash_Click);
            // 
            // lbl_BuyerInfo
            // 
            this.lbl_BuyerInfo.AutoSize = true;
            this.lbl_BuyerInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_BuyerInfo.Location = new System.Drawing.Point(12, 9);
            this.lbl_BuyerInfo.Name = "lbl_BuyerInfo";
            this.lbl_BuyerInfo.Size = new System.Drawing.Size(322, 25);
            this.lbl_BuyerInfo.TabIndex = 1;
            this.lbl_BuyerInfo.Text = "Molimo odaberite način plaćanja";
            // 
            // btn_card
            // 
            this.btn_card.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_card.Location = new System.Drawing.Point(170, 46);
            this.btn_card.Name = "btn_card";
            this.btn_card.Size = new System.Drawing.Size(104, 55);
            this.btn_card.TabIndex = 2;
            this.btn_card.Text = "Kartica";
            this.btn_card.UseVisualStyleBackColor = true;
            this.btn_card.Click += new System.EventHandler(this.btn_card_Click);
            // 
            // btn_virman
            // 
            this.btn_virman.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btn_virman.Location = new System.Drawing.Point(324, 46);
            this.btn_virman.Name = "btn_virman";
            this.btn_virman.Size = new System.Drawing.Size(104, 55);
            this.btn_virman.TabIndex = 3;
            this.btn_virman.Text = "Virman";
            this.btn_virman.UseVisualStyleBackColor = true;
            this.btn_virman.Click += new System.EventHandler(this.btn_virman_Click);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 131);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(198, 25);
            this.label1.TabIndex = 4;
            this.label1.Text = "Informacije o kupcu";
            // 
            // txt_buyerName
            // 
            this.txt_buyerName.Location = new System.Drawing.Point(17, 182);
            this.txt_buyerName.Name = "txt_buyerName";
            this.txt_buyerName.Size = new System.Drawing.Size(153, 20);
            this.txt_buyerName.TabIndex = 5;
            // 
            // txt_PIB
            // 
            this.txt_PIB.Location = new System.Drawing.Point(196, 182);
            this.txt_PIB.Name = "txt_PIB";
            this.txt_PIB.Size = new System.Drawing.Size(153, 20);
            this.txt_PIB.TabIndex = 6;
            this.txt_PIB.TextChanged += new System.EventHandler(this.txt_PIB_TextChanged);
            this.txt_PIB.Enter += new System.EventHandler(this.txt_PIB_Enter);
            this.txt_PIB.KeyPress += new System.Windows.Forms.KeyPressEventHandler(this.txt_PIB_KeyPress);
            this.txt_PIB.Leave += new System.EventHandler(this.txt_PIB_Leave);
            // 
            // txt_address
            // 
            this.txt_address.Location = new System.Drawing.Point(382, 182);
            this.txt_address.Name = "txt_address";
            this.txt_address.Size = new System.Drawing.Size(153, 20);
            this.txt_address.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 160);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(56, 13);
            this.label2.TabIndex = 8;
            this.label2.Text = "Ime/Naziv";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(193, 160);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(58, 13);
            this.label3.TabIndex = 9;
            this.label3.Text = "PIB/JMBG";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(379, 160);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(40, 13);
            this.label4.TabIndex = 10;
            this.label4.Text = "Adresa";
            // 
            // cbx_person
            // 
            this.cbx_person.AutoSize = true;
            this.cbx_person.Location = new System.Drawing.Point(17, 209);
            this.cbx_person.Name = "cbx_person";
            this.cbx_person.Size = new System.Drawing.Size(78, 17);
            this.cbx_person.TabIndex = 11;
            this.cbx_person.Text = "Fizičko lice";
            this.cbx_person.UseVisualStyleBackColor = true;
            this.cbx_person.CheckedChanged += new System.EventHandler(this.cbx_person_CheckedChanged);
            // 
            // lbl_amount
            // 
            this.lbl_amount.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.lbl_amount.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lbl_amount.Location = new System.Drawing.Point(409, 12);
            this.lbl_amount.Name = "lbl_amount";
            this.lbl_amount.Size = new System.Drawing.Size(148, 23);
            this.lbl_amount.TabIndex = 12;
            this.lbl_amount.Text = "Iznos: 0.00";
            this.lbl_amount.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // QUASANIXPayment
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(569, 245);
            this.Controls.Add(this.lbl_amount);
            this.Controls.Add(this.cbx_person);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txt_address);
            this.Controls.Add(this.txt_PIB);
            this.Controls.Add(this.txt_buyerName);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.btn_virman);
            this.Controls.Add(this.btn_card);
            this.Controls.Add(this.lbl_BuyerInfo);
            this.Controls.Add(this.btn_cash);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "QUASANIXPayment";
            this.Text = "QUASANIXPayment";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button btn_cash;
        private System.Windows.Forms.Label lbl_BuyerInfo;
        private System.Windows.Forms.Button btn_card;
        private System.Windows.Forms.Button btn_virman;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txt_buyerName;
        private System.Windows.Forms.TextBox txt_PIB;
        private System.Windows.Forms.TextBox txt_address;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.CheckBox cbx_person;
        private System.Windows.Forms.Label lbl_amount;
    }
}
