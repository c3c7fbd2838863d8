namespace eFiscalTray
{
    partial class GenerisiIKOF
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
            this.lblPIB = new System.Windows.Forms.Label();
            this.txtPIB = new System.Windows.Forms.TextBox();
            this.lblDatum = new System.Windows.Forms.Label();
            this.dtpDatum = new System.Windows.Forms.DateTimePicker();
            this.lblBroj = new System.Windows.Forms.Label();
            this.txtBroj = new System.Windows.Forms.TextBox();
            this.lblPoslovnaJedinica = new System.Windows.Forms.Label();
            this.txtPoslovnaJedinica = new System.Windows.Forms.TextBox();
            this.lblENU = new System.Windows.Forms.Label();
            this.txtENU = new System.Windows.Forms.TextBox();
            this.lblSoftver = new System.Windows.Forms.Label();
            this.txtSoftver = new System.Windows.Forms.TextBox();
            this.lblIznos = new System.Windows.Forms.Label();
            this.txtIznos = new System.Windows.Forms.TextBox();
            this.btnGenerisi = new System.Windows.Forms.Button();
            this.lblIKOF = new System.Windows.Forms.Label();
            this.txtIKOF = new System.Windows.Forms.TextBox();
            this.lblPotpis = new System.Windows.Forms.Label();
            this.txtPotpis = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // 
            // lblPIB
            // 
            this.lblPIB.AutoSize = true;
            this.lblPIB.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblPIB.Location = new System.Drawing.Point(12, 22);
            this.lblPIB.Name = "lblPIB";
            this.lblPIB.Size = new System.Drawing.Size(32, 17);
            this.lblPIB.Text = "PIB:";
            // 
            // txtPIB
            // 
            this.txtPIB.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtPIB.Location = new System.Drawing.Point(190, 19);
            this.txtPIB.Name = "txtPIB";
            this.txtPIB.Size = new System.Drawing.Size(200, 23);
            this.txtPIB.TabIndex = 0;
            // 
            // lblDatum
            // 
            this.lblDatum.AutoSize = true;
            this.lblDatum.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblDatum.Location = new System.Drawing.Point(12, 57);
            this.lblDatum.Name = "lblDatum";
            this.lblDatum.Size = new System.Drawing.Size(128, 17);
            this.lblDatum.Text = "Datum i vrijeme:";
            // 
            // dtpDatum
            // 
            this.dtpDatum.CustomFormat = "dd.MM.yyyy HH:mm:ss";
            this.dtpDatum.Format = System.Windows.Forms.DateTimePickerFormat.Custom;
            this.dtpDatum.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.dtpDatum.Location = new System.Drawing.Point(190, 54);
            this.dtpDatum.Name = "dtpDatum";
            this.dtpDatum.Size = new System.Drawing.Size(200, 23);
            this.dtpDatum.TabIndex = 1;
            // 
            // lblBroj
            // 
            this.lblBroj.AutoSize = true;
            this.lblBroj.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblBroj.Location = new System.Drawing.Point(12, 92);
            this.lblBroj.Name = "lblBroj";
            this.lblBroj.Size = new System.Drawing.Size(144, 17);
            this.lblBroj.Text = "Redni broj računa:";
            // 
            // txtBroj
            // 
            this.txtBroj.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtBroj.Location = new System.Drawing.Point(190, 89);
            this.txtBroj.Name = "txtBroj";
            this.txtBroj.Size = new System.Drawing.Size(200, 23);
            this.txtBroj.TabIndex = 2;
            // 
            // lblPoslovnaJedinica
            // 
            this.lblPoslovnaJedinica.AutoSize = true;
            this.lblPoslovnaJedinica.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblPoslovnaJedinica.Location = new System.Drawing.Point(12, 127);
            this.lblPoslovnaJedinica.Name = "lblPoslovnaJedinica";
            this.lblPoslovnaJedinica.Size = new System.Drawing.Size(176, 17);
            this.lblPoslovnaJedinica.Text = "Kod poslovne jedinice:";
            // 
            // txtPoslovnaJedinica
            // 
            this.txtPoslovnaJedinica.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtPoslovnaJedinica.Location = new System.Drawing.Point(190, 124);
            this.txtPoslovnaJedinica.Name = "txtPoslovnaJedinica";
            this.txtPoslovnaJedinica.Size = new System.Drawing.Size(200, 23);
            this.txtPoslovnaJedinica.TabIndex = 3;
            // 
            // lblENU
            // 
            this.lblENU.AutoSize = true;
            this.lblENU.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblENU.Location = new System.Drawing.Point(12, 162);
            this.lblENU.Name = "lblENU";
            this.lblENU.Size = new System.Drawing.Size(64, 17);
            this.lblENU.Text = "Kod ENU:";
            // 
            // txtENU
            // 
            this.txtENU.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtENU.Location = new System.Drawing.Point(190, 159);
            this.txtENU.Name = "txtENU";
            this.txtENU.Size = new System.Drawing.Size(200, 23);
            this.txtENU.TabIndex = 4;
            // 
            // lblSoftver
            // 
            this.lblSoftver.AutoSize = true;
            this.lblSoftver.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblSoftver.Location = new System.Drawing.Point(12, 197);
            this.lblSoftver.Name = "lblSoftver";
            this.lblSoftver.Size = new System.Drawing.Size(104, 17);
            this.lblSoftver.Text = "Kod softvera:";
            // 
            // txtSoftver
            // 
            this.txtSoftver.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtSoftver.Location = new System.Drawing.Point(190, 194);
            this.txtSoftver.Name = "txtSoftver";
            this.txtSoftver.Size = new System.Drawing.Size(200, 23);
            this.txtSoftver.TabIndex = 5;
            // 
            // lblIznos
            // 
            this.lblIznos.AutoSize = true;
            this.lblIznos.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblIznos.Location = new System.Drawing.Point(12, 232);
            this.lblIznos.Name = "lblIznos";
            this.lblIznos.Size = new System.Drawing.Size(104, 17);
            this.lblIznos.Text = "Ukupan iznos:";
            // 
            // txtIznos
            // 
            this.txtIznos.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtIznos.Location = new System.Drawing.Point(190, 229);
            this.txtIznos.Name = "txtIznos";
            this.txtIznos.Size = new System.Drawing.Size(200, 23);
            this.txtIznos.TabIndex = 6;
            // 
            // btnGenerisi
            // 
            this.btnGenerisi.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.btnGenerisi.Location = new System.Drawing.Point(410, 229);
            this.btnGenerisi.Name = "btnGenerisi";
            this.btnGenerisi.Size = new System.Drawing.Size(138, 31);
            this.btnGenerisi.Text = "Generiši";
            this.btnGenerisi.UseVisualStyleBackColor = true;
            this.btnGenerisi.Click += new System.EventHandler(this.btnGenerisi_Click);
            this.btnGenerisi.TabIndex = 7;
            // 
            // lblIKOF
            // 
            this.lblIKOF.AutoSize = true;
            this.lblIKOF.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblIKOF.Location = new System.Drawing.Point(12, 277);
            this.lblIKOF.Name = "lblIKOF";
            this.lblIKOF.Size = new System.Drawing.Size(40, 17);
            this.lblIKOF.Text = "IKOF:";
            // 
            // txtIKOF
            // 
            this.txtIKOF.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtIKOF.Location = new System.Drawing.Point(190, 274);
            this.txtIKOF.Name = "txtIKOF";
            this.txtIKOF.Size = new System.Drawing.Size(358, 23);
            this.txtIKOF.TabIndex = 8;
            this.txtIKOF.ReadOnly = true;
            // 
            // lblPotpis
            // 
            this.lblPotpis.AutoSize = true;
            this.lblPotpis.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblPotpis.Location = new System.Drawing.Point(12, 312);
            this.lblPotpis.Name = "lblPotpis";
            this.lblPotpis.Size = new System.Drawing.Size(112, 17);
            this.lblPotpis.Text = "Potpis IKOF-a:";
            // 
            // txtPotpis
            // 
            this.txtPotpis.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtPotpis.Location = new System.Drawing.Point(190, 309);
            this.txtPotpis.Name = "txtPotpis";
            this.txtPotpis.Size = new System.Drawing.Size(358, 23);
            this.txtPotpis.TabIndex = 9;
            this.txtPotpis.ReadOnly = true;
            // 
            // GenerisiIKOF
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(560, 354);
            this.Controls.Add(this.txtPotpis);
            this.Controls.Add(this.lblPotpis);
            this.Controls.Add(this.txtIKOF);
            this.Controls.Add(this.lblIKOF);
            this.Controls.Add(this.btnGenerisi);
            this.Controls.Add(this.txtIznos);
            this.Controls.Add(this.lblIznos);
            this.Controls.Add(this.txtSoftver);
            this.Controls.Add(this.lblSoftver);
            this.Controls.Add(this.txtENU);
            this.Controls.Add(this.lblENU);
            this.Controls.Add(this.txtPoslovnaJedinica);
            this.Controls.Add(this.lblPoslovnaJedinica);
            this.Controls.Add(this.txtBroj);
            this.Controls.Add(this.lblBroj);
            this.Controls.Add(this.dtpDatum);
            this.Controls.Add(this.lblDatum);
            this.Controls.Add(this.txtPIB);
            this.Controls.Add(this.lblPIB);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "GenerisiIKOF";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Generiši IKOF";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblPIB;
        private System.Windows.Forms.TextBox txtPIB;
        private System.Windows.Forms.Label lblDatum;
        private System.Windows.Forms.DateTimePicker dtpDatum;
        private System.Windows.Forms.Label lblBroj;
        private System.Windows.Forms.TextBox txtBroj;
        private System.Windows.Forms.Label lblPoslovnaJedinica;
        private System.Windows.Forms.TextBox txtPoslovnaJedinica;
        private System.Windows.Forms.Label lblENU;
        private System.Windows.Forms.TextBox txtENU;
        private System.Windows.Forms.Label lblSoftver;
        private System.Windows.Forms.TextBox txtSoftver;
        private System.Windows.Forms.Label lblIznos;
        private System.Windows.Forms.TextBox txtIznos;
        private System.Windows.Forms.Button btnGenerisi;
        private System.Windows.Forms.Label lblIKOF;
        private System.Windows.Forms.TextBox txtIKOF;
        private System.Windows.Forms.Label lblPotpis;
        private System.Windows.Forms.TextBox txtPotpis;
    }
}
