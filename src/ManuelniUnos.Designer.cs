namespace eFiscalTray
{
    partial class ManuelniUnos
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
            this.lblArtikal = new System.Windows.Forms.Label();
            this.txtArtikal = new System.Windows.Forms.TextBox();
            this.lblKolicina = new System.Windows.Forms.Label();
            this.txtKolicina = new System.Windows.Forms.TextBox();
            this.lblCijena = new System.Windows.Forms.Label();
            this.txtCijena = new System.Windows.Forms.TextBox();
            this.lblPDV = new System.Windows.Forms.Label();
            this.cbxPDV = new System.Windows.Forms.ComboBox();
            this.btnDodaj = new System.Windows.Forms.Button();
            this.dataGridView1 = new System.Windows.Forms.DataGridView();
            this.Naziv = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Kolicina = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Cijena = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.PDV = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Iznos = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.btnObrisi = new System.Windows.Forms.Button();
            this.lblUkupno = new System.Windows.Forms.Label();
            this.lblNacinPlacanja = new System.Windows.Forms.Label();
            this.cbxNacinPlacanja = new System.Windows.Forms.ComboBox();
            this.lblKupac = new System.Windows.Forms.Label();
            this.txtKupac = new System.Windows.Forms.TextBox();
            this.lblPIBKupca = new System.Windows.Forms.Label();
            this.txtPIBKupca = new System.Windows.Forms.TextBox();
            this.btnFiskalizuj = new System.Windows.Forms.Button();
            this.btnOdustani = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblArtikal
            // 
            this.lblArtikal.AutoSize = true;
            this.lblArtikal.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblArtikal.Location = new System.Drawing.Point(12, 17);
            this.lblArtikal.Name = "lblArtikal";
            this.lblArtikal.Size = new System.Drawing.Size(64, 17);
            this.lblArtikal.Text = "Artikal:";
            // 
            // txtArtikal
            // 
            this.txtArtikal.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtArtikal.Location = new System.Drawing.Point(90, 12);
            this.txtArtikal.Name = "txtArtikal";
            this.txtArtikal.Size = new System.Drawing.Size(220, 23);
            this.txtArtikal.TabIndex = 0;
            // 
            // lblKolicina
            // 
            this.lblKolicina.AutoSize = true;
            this.lblKolicina.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblKolicina.Location = new System.Drawing.Point(320, 17);
            this.lblKolicina.Name = "lblKolicina";
            this.lblKolicina.Size = new System.Drawing.Size(72, 17);
            this.lblKolicina.Text = "Količina:";
            // 
            // txtKolicina
            // 
            this.txtKolicina.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtKolicina.Location = new System.Drawing.Point(395, 12);
            this.txtKolicina.Name = "txtKolicina";
            this.txtKolicina.Size = new System.Drawing.Size(60, 23);
            this.txtKolicina.TabIndex = 1;
            // 
            // lblCijena
            // 
            this.lblCijena.AutoSize = true;
            this.lblCijena.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblCijena.Location = new System.Drawing.Point(465, 17);
            this.lblCijena.Name = "lblCijena";
            this.lblCijena.Size = new System.Drawing.Size(56, 17);
            this.lblCijena.Text = "Cijena:";
            // 
            // txtCijena
            // 
            this.txtCijena.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtCijena.Location = new System.Drawing.Point(525, 12);
            this.txtCijena.Name = "txtCijena";
            this.txtCijena.Size = new System.Drawing.Size(70, 23);
            this.txtCijena.TabIndex = 2;
            // 
            // lblPDV
            // 
            this.lblPDV.AutoSize = true;
            this.lblPDV.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblPDV.Location = new System.Drawing.Point(605, 17);
            this.lblPDV.Name = "lblPDV";
            this.lblPDV.Size = new System.Drawing.Size(48, 17);
            this.lblPDV.Text = "PDV %:";
            // 
            // cbxPDV
            // 
            this.cbxPDV.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxPDV.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.cbxPDV.Items.AddRange(new object[] {
            "21",
            "7",
            "0"});
            this.cbxPDV.Location = new System.Drawing.Point(665, 12);
            this.cbxPDV.Name = "cbxPDV";
            this.cbxPDV.Size = new System.Drawing.Size(83, 24);
            this.cbxPDV.TabIndex = 3;
            // 
            // btnDodaj
            // 
            this.btnDodaj.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.btnDodaj.Location = new System.Drawing.Point(648, 45);
            this.btnDodaj.Name = "btnDodaj";
            this.btnDodaj.Size = new System.Drawing.Size(100, 31);
            this.btnDodaj.Text = "Dodaj";
            this.btnDodaj.UseVisualStyleBackColor = true;
            this.btnDodaj.Click += new System.EventHandler(this.btnDodaj_Click);
            this.btnDodaj.TabIndex = 4;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.AllowUserToDeleteRows = false;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Control;
            this.dataGridView1.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.Naziv,
            this.Kolicina,
            this.Cijena,
            this.PDV,
            this.Iznos});
            this.dataGridView1.Location = new System.Drawing.Point(12, 85);
            this.dataGridView1.MultiSelect = false;
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dataGridView1.Size = new System.Drawing.Size(736, 250);
            this.dataGridView1.TabIndex = 5;
            // 
            // Naziv
            // 
            this.Naziv.HeaderText = "Naziv";
            this.Naziv.Name = "Naziv";
            this.Naziv.ReadOnly = true;
            this.Naziv.Width = 280;
            // 
            // Kolicina
            // 
            this.Kolicina.HeaderText = "Količina";
            this.Kolicina.Name = "Kolicina";
            this.Kolicina.ReadOnly = true;
            this.Kolicina.Width = 90;
            // 
            // Cijena
            // 
            this.Cijena.HeaderText = "Cijena";
            this.Cijena.Name = "Cijena";
            this.Cijena.ReadOnly = true;
            this.Cijena.Width = 100;
            // 
            // PDV
            // 
            this.PDV.HeaderText = "PDV %";
            this.PDV.Name = "PDV";
            this.PDV.ReadOnly = true;
            this.PDV.Width = 80;
            // 
            // Iznos
            // 
            this.Iznos.HeaderText = "Iznos";
            this.Iznos.Name = "Iznos";
            this.Iznos.ReadOnly = true;
            this.Iznos.Width = 100;
            // 
            // btnObrisi
            // 
            this.btnObrisi.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.btnObrisi.Location = new System.Drawing.Point(12, 342);
            this.btnObrisi.Name = "btnObrisi";
            this.btnObrisi.Size = new System.Drawing.Size(130, 31);
            this.btnObrisi.Text = "Obriši stavku";
            this.btnObrisi.UseVisualStyleBackColor = true;
            this.btnObrisi.Click += new System.EventHandler(this.btnObrisi_Click);
            this.btnObrisi.TabIndex = 6;
            // 
            // lblUkupno
            // 
            this.lblUkupno.AutoSize = true;
            this.lblUkupno.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblUkupno.Location = new System.Drawing.Point(560, 347);
            this.lblUkupno.Name = "lblUkupno";
            this.lblUkupno.Size = new System.Drawing.Size(96, 17);
            this.lblUkupno.Text = "Ukupno: 0.00";
            // 
            // lblNacinPlacanja
            // 
            this.lblNacinPlacanja.AutoSize = true;
            this.lblNacinPlacanja.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblNacinPlacanja.Location = new System.Drawing.Point(12, 392);
            this.lblNacinPlacanja.Name = "lblNacinPlacanja";
            this.lblNacinPlacanja.Size = new System.Drawing.Size(120, 17);
            this.lblNacinPlacanja.Text = "Način plaćanja:";
            // 
            // cbxNacinPlacanja
            // 
            this.cbxNacinPlacanja.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cbxNacinPlacanja.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.cbxNacinPlacanja.Items.AddRange(new object[] {
            "Gotovina",
            "Kartica",
            "Virman"});
            this.cbxNacinPlacanja.Location = new System.Drawing.Point(150, 387);
            this.cbxNacinPlacanja.Name = "cbxNacinPlacanja";
            this.cbxNacinPlacanja.Size = new System.Drawing.Size(160, 24);
            this.cbxNacinPlacanja.TabIndex = 7;
            // 
            // lblKupac
            // 
            this.lblKupac.AutoSize = true;
            this.lblKupac.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblKupac.Location = new System.Drawing.Point(12, 427);
            this.lblKupac.Name = "lblKupac";
            this.lblKupac.Size = new System.Drawing.Size(48, 17);
            this.lblKupac.Text = "Kupac:";
            // 
            // txtKupac
            // 
            this.txtKupac.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtKupac.Location = new System.Drawing.Point(150, 422);
            this.txtKupac.Name = "txtKupac";
            this.txtKupac.Size = new System.Drawing.Size(250, 23);
            this.txtKupac.TabIndex = 8;
            // 
            // lblPIBKupca
            // 
            this.lblPIBKupca.AutoSize = true;
            this.lblPIBKupca.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblPIBKupca.Location = new System.Drawing.Point(410, 427);
            this.lblPIBKupca.Name = "lblPIBKupca";
            this.lblPIBKupca.Size = new System.Drawing.Size(72, 17);
            this.lblPIBKupca.Text = "PIB/JMBG:";
            // 
            // txtPIBKupca
            // 
            this.txtPIBKupca.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtPIBKupca.Location = new System.Drawing.Point(495, 422);
            this.txtPIBKupca.Name = "txtPIBKupca";
            this.txtPIBKupca.Size = new System.Drawing.Size(150, 23);
            this.txtPIBKupca.TabIndex = 9;
            // 
            // btnFiskalizuj
            // 
            this.btnFiskalizuj.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.btnFiskalizuj.Location = new System.Drawing.Point(542, 470);
            this.btnFiskalizuj.Name = "btnFiskalizuj";
            this.btnFiskalizuj.Size = new System.Drawing.Size(100, 31);
            this.btnFiskalizuj.Text = "Fiskalizuj";
            this.btnFiskalizuj.UseVisualStyleBackColor = true;
            this.btnFiskalizuj.Click += new System.EventHandler(this.btnFiskalizuj_Click);
            this.btnFiskalizuj.TabIndex = 10;
            // 
            // btnOdustani
            // 
            this.btnOdustani.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.btnOdustani.Location = new System.Drawing.Point(648, 470);
            this.btnOdustani.Name = "btnOdustani";
            this.btnOdustani.Size = new System.Drawing.Size(100, 31);
            this.btnOdustani.Text = "Odustani";
            this.btnOdustani.UseVisualStyleBackColor = true;
            this.btnOdustani.Click += new System.EventHandler(this.btnOdustani_Click);
            this.btnOdustani.TabIndex = 11;
            // 
            // ManuelniUnos
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(760, 520);
            this.Controls.Add(this.btnOdustani);
            this.Controls.Add(this.btnFiskalizuj);
            this.Controls.Add(this.txtPIBKupca);
            this.Controls.Add(this.lblPIBKupca);
            this.Controls.Add(this.txtKupac);
            this.Controls.Add(this.lblKupac);
            this.Controls.Add(this.cbxNacinPlacanja);
            this.Controls.Add(this.lblNacinPlacanja);
            this.Controls.Add(this.lblUkupno);
            this.Controls.Add(this.btnObrisi);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.btnDodaj);
            this.Controls.Add(this.cbxPDV);
            this.Controls.Add(this.lblPDV);
            this.Controls.Add(this.txtCijena);
            this.Controls.Add(this.lblCijena);
            this.Controls.Add(this.txtKolicina);
            this.Controls.Add(this.lblKolicina);
            this.Controls.Add(this.txtArtikal);
            this.Controls.Add(this.lblArtikal);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ManuelniUnos";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Ručni unos";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblArtikal;
        private System.Windows.Forms.TextBox txtArtikal;
        private System.Windows.Forms.Label lblKolicina;
        private System.Windows.Forms.TextBox txtKolicina;
        private System.Windows.Forms.Label lblCijena;
        private System.Windows.Forms.TextBox txtCijena;
        private System.Windows.Forms.Label lblPDV;
        private System.Windows.Forms.ComboBox cbxPDV;
        private System.Windows.Forms.Button btnDodaj;
        private System.Windows.Forms.DataGridView dataGridView1;
        private System.Windows.Forms.DataGridViewTextBoxColumn Naziv;
        private System.Windows.Forms.DataGridViewTextBoxColumn Kolicina;
        private System.Windows.Forms.DataGridViewTextBoxColumn Cijena;
        private System.Windows.Forms.DataGridViewTextBoxColumn PDV;
        private System.Windows.Forms.DataGridViewTextBoxColumn Iznos;
        private System.Windows.Forms.Button btnObrisi;
        private System.Windows.Forms.Label lblUkupno;
        private System.Windows.Forms.Label lblNacinPlacanja;
        private System.Windows.Forms.ComboBox cbxNacinPlacanja;
        private System.Windows.Forms.Label lblKupac;
        private System.Windows.Forms.TextBox txtKupac;
        private System.Windows.Forms.Label lblPIBKupca;
        private System.Windows.Forms.TextBox txtPIBKupca;
        private System.Windows.Forms.Button btnFiskalizuj;
        private System.Windows.Forms.Button btnOdustani;
    }
}
