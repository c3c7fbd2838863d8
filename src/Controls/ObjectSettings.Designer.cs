namespace eFiscalTray.Controls
{
    partial class ObjectSettings
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            if (disposing)
                db.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.gbxObject = new System.Windows.Forms.GroupBox();
            this.cbxHotelCode = new System.Windows.Forms.ComboBox();
            this.lblKodHotela = new System.Windows.Forms.Label();
            this.btnSelectFolder = new System.Windows.Forms.Button();
            this.lblGradObjekta = new System.Windows.Forms.Label();
            this.txtGradObjekta = new System.Windows.Forms.TextBox();
            this.lblLogo = new System.Windows.Forms.Label();
            this.txtLogoObjekta = new System.Windows.Forms.TextBox();
            this.lblAdresaObjekta = new System.Windows.Forms.Label();
            this.txtAdresaObjekta = new System.Windows.Forms.TextBox();
            this.lblNazivObjekta = new System.Windows.Forms.Label();
            this.txtObjekat = new System.Windows.Forms.TextBox();
            this.gbxObject.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxObject
            // 
            this.gbxObject.Controls.Add(this.cbxHotelCode);
            this.gbxObject.Controls.Add(this.lblKodHotela);
            this.gbxObject.Controls.Add(this.btnSelectFolder);
            this.gbxObject.Controls.Add(this.lblGradObjekta);
            this.gbxObject.Controls.Add(this.txtGradObjekta);
            this.gbxObject.Controls.Add(this.lblLogo);
            this.gbxObject.Controls.Add(this.txtLogoObjekta);
            this.gbxObject.Controls.Add(this.lblAdresaObjekta);
            this.gbxObject.Controls.Add(this.txtAdresaObjekta);
            this.gbxObject.Controls.Add(this.lblNazivObjekta);
            this.gbxObject.Controls.Add(this.txtObjekat);
            this.gbxObject.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.gbxObject.Location = new System.Drawing.Point(3, 3);
            this.gbxObject.Name = "gbxObject";
            this.gbxObject.Size = new System.Drawing.Size(263, 383);
            this.gbxObject.TabIndex = 1;
            this.gbxObject.TabStop = false;
            this.gbxObject.Text = "Podešavanja objekta";
            // 
            // cbxHotelCode
            // 
            this.cbxHotelCode.FormattingEnabled = true;
            this.cbxHotelCode.Location = new System.Drawing.Point(8, 276);
            this.cbxHotelCode.Name = "cbxHotelCode";
            this.cbxHotelCode.Size = new System.Drawing.Size(236, 25);
            this.cbxHotelCode.TabIndex = 19;
            // 
            // lblKodHotela
            // 
            this.lblKodHotela.AutoSize = true;
            this.lblKodHotela.Location = new System.Drawing.Point(5, 256);
            this.lblKodHotela.Name = "lblKodHotela";
            this.lblKodHotela.Size = new System.Drawing.Size(76, 17);
            this.lblKodHotela.TabIndex = 18;
            this.lblKodHotela.Text = "Kod hotela";
            // 
            // btnSelectFolder
            // 
            this.btnSelectFolder.Location = new System.Drawing.Point(158, 221);
            this.btnSelectFolder.Margin = new System.Windows.Forms.Padding(4);
            this.btnSelectFolder.Name = "btnSelectFolder";
            this.btnSelectFolder.Size = new System.Drawing.Size(87, 31);
            this.btnSelectFolder.TabIndex = 16;
            this.btnSelectFolder.Text = "Učitaj";
            this.btnSelectFolder.UseVisualStyleBackColor = true;
            this.btnSelectFolder.Click += new System.EventHandler(this.btnSelectFolder_Click);
            // 
            // lblGradObjekta
            // 
            this.lblGradObjekta.AutoSize = true;
            this.lblGradObjekta.Location = new System.Drawing.Point(5, 75);
            this.lblGradObjekta.Name = "lblGradObjekta";
            this.lblGradObjekta.Size = new System.Drawing.Size(90, 17);
            this.lblGradObjekta.TabIndex = 15;
            this.lblGradObjekta.Text = "Grad objekta";
            // 
            // txtGradObjekta
            // 
            this.txtGradObjekta.Location = new System.Drawing.Point(8, 95);
            this.txtGradObjekta.Name = "txtGradObjekta";
            this.txtGradObjekta.Size = new System.Drawing.Size(237, 23);
            this.txtGradObjekta.TabIndex = 1;
            // 
            // lblLogo
            // 
            this.lblLogo.AutoSize = true;
            this.lblLogo.Location = new System.Drawing.Point(5, 168);
            this.lblLogo.Name = "lblLogo";
            this.lblLogo.Size = new System.Drawing.Size(40, 17);
            this.lblLogo.TabIndex = 9;
            this.lblLogo.Text = "Logo";
            // 
            // txtLogoObjekta
            // 
            this.txtLogoObjekta.Location = new System.Drawing.Point(8, 188);
            this.txtLogoObjekta.Name = "txtLogoObjekta";
            this.txtLogoObjekta.Size = new System.Drawing.Size(237, 23);
            this.txtLogoObjekta.TabIndex = 3;
            // 
            // lblAdresaObjekta
            // 
            this.lblAdresaObjekta.AutoSize = true;
            this.lblAdresaObjekta.Location = new System.Drawing.Point(5, 124);
            this.lblAdresaObjekta.Name = "lblAdresaObjekta";
            this.lblAdresaObjekta.Size = new System.Drawing.Size(103, 17);
            this.lblAdresaObjekta.TabIndex = 5;
            this.lblAdresaObjekta.Text = "Adresa objekta";
            // 
            // txtAdresaObjekta
            // 
            this.txtAdresaObjekta.Location = new System.Drawing.Point(8, 142);
            this.txtAdresaObjekta.Name = "txtAdresaObjekta";
            this.txtAdresaObjekta.Size = new System.Drawing.Size(238, 23);
            this.txtAdresaObjekta.TabIndex = 2;
            // 
            // lblNazivObjekta
            // 
            this.lblNazivObjekta.AutoSize = true;
            this.lblNazivObjekta.Location = new System.Drawing.Point(5, 29);
            this.lblNazivObjekta.Name = "lblNazivObjekta";
            this.lblNazivObjekta.Size = new System.Drawing.Size(93, 17);
            this.lblNazivObjekta.TabIndex = 1;
            this.lblNazivObjekta.Text = "Naziv objekta";
            // 
            // txtObjekat
            // 
            this.txtObjekat.Location = new System.Drawing.Point(8, 49);
            this.txtObjekat.Name = "txtObjekat";
            this.txtObjekat.Size = new System.Drawing.Size(238, 23);
            this.txtObjekat.TabIndex = 0;
            // 
            // ObjectSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbxObject);
            this.Name = "ObjectSettings";
            this.Size = new System.Drawing.Size(272, 389);
            this.gbxObject.ResumeLayout(false);
            this.gbxObject.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox gbxObject;
        private System.Windows.Forms.Label lblGradObjekta;
        public System.Windows.Forms.TextBox txtGradObjekta;
        private System.Windows.Forms.Label lblAdresaObjekta;
        public System.Windows.Forms.TextBox txtAdresaObjekta;
        private System.Windows.Forms.Label lblNazivObjekta;
        public System.Windows.Forms.TextBox txtObjekat;
        private System.Windows.Forms.Label lblLogo;
        public System.Windows.Forms.TextBox txtLogoObjekta;
        private System.Windows.Forms.Button btnSelectFolder;
        private System.Windows.Forms.Label lblKodHotela;
        public System.Windows.Forms.ComboBox cbxHotelCode;
    }
}
