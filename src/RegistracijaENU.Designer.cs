namespace eFiscalTray
{
    partial class RegistracijaENU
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
            this.lblNaziv = new System.Windows.Forms.Label();
            this.txtNaziv = new System.Windows.Forms.TextBox();
            this.lblPIB = new System.Windows.Forms.Label();
            this.txtPIB = new System.Windows.Forms.TextBox();
            this.lblPoslovnaJedinica = new System.Windows.Forms.Label();
            this.txtPoslovnaJedinica = new System.Windows.Forms.TextBox();
            this.lblInterniID = new System.Windows.Forms.Label();
            this.txtInterniID = new System.Windows.Forms.TextBox();
            this.lblSoftver = new System.Windows.Forms.Label();
            this.txtSoftver = new System.Windows.Forms.TextBox();
            this.lblOdrzavalac = new System.Windows.Forms.Label();
            this.txtOdrzavalac = new System.Windows.Forms.TextBox();
            this.btnRegistruj = new System.Windows.Forms.Button();
            this.btnOdustani = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblNaziv
            // 
            this.lblNaziv.AutoSize = true;
            this.lblNaziv.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblNaziv.Location = new System.Drawing.Point(12, 22);
            this.lblNaziv.Name = "lblNaziv";
            this.lblNaziv.Size = new System.Drawing.Size(150, 17);
            this.lblNaziv.TabIndex = 1;
            this.lblNaziv.Text = "Naziv ENU:";
            // 
            // txtNaziv
            // 
            this.txtNaziv.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtNaziv.Location = new System.Drawing.Point(180, 19);
            this.txtNaziv.Name = "txtNaziv";
            this.txtNaziv.Size = new System.Drawing.Size(238, 23);
            this.txtNaziv.TabIndex = 0;
            // 
            // lblPIB
            // 
            this.lblPIB.AutoSize = true;
            this.lblPIB.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblPIB.Location = new System.Drawing.Point(12, 57);
            this.lblPIB.Name = "lblPIB";
            this.lblPIB.Size = new System.Drawing.Size(150, 17);
            this.lblPIB.TabIndex = 3;
            this.lblPIB.Text = "PIB:";
            // 
            // txtPIB
            // 
            this.txtPIB.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtPIB.Location = new System.Drawing.Point(180, 54);
            this.txtPIB.Name = "txtPIB";
            this.txtPIB.Size = new System.Drawing.Size(238, 23);
            this.txtPIB.TabIndex = 2;
            // 
            // lblPoslovnaJedinica
            // 
            this.lblPoslovnaJedinica.AutoSize = true;
            this.lblPoslovnaJedinica.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblPoslovnaJedinica.Location = new System.Drawing.Point(12, 92);
            this.lblPoslovnaJedinica.Name = "lblPoslovnaJedinica";
            this.lblPoslovnaJedinica.Size = new System.Drawing.Size(150, 17);
            this.lblPoslovnaJedinica.TabIndex = 5;
            this.lblPoslovnaJedinica.Text = "Kod poslovne jedinice:";
            // 
            // txtPoslovnaJedinica
            // 
            this.txtPoslovnaJedinica.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtPoslovnaJedinica.Location = new System.Drawing.Point(180, 89);
            this.txtPoslovnaJedinica.Name = "txtPoslovnaJedinica";
            this.txtPoslovnaJedinica.Size = new System.Drawing.Size(238, 23);
            this.txtPoslovnaJedinica.TabIndex = 4;
            // 
            // lblInterniID
            // 
            this.lblInterniID.AutoSize = true;
            this.lblInterniID.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblInterniID.Location = new System.Drawing.Point(12, 127);
            this.lblInterniID.Name = "lblInterniID";
            this.lblInterniID.Size = new System.Drawing.Size(150, 17);
            this.lblInterniID.TabIndex = 7;
            this.lblInterniID.Text = "Interni ID ENU:";
            // 
            // txtInterniID
            // 
            this.txtInterniID.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtInterniID.Location = new System.Drawing.Point(180, 124);
            this.txtInterniID.Name = "txtInterniID";
            this.txtInterniID.Size = new System.Drawing.Size(238, 23);
            this.txtInterniID.TabIndex = 6;
            // 
            // lblSoftver
            // 
            this.lblSoftver.AutoSize = true;
            this.lblSoftver.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblSoftver.Location = new System.Drawing.Point(12, 162);
            this.lblSoftver.Name = "lblSoftver";
            this.lblSoftver.Size = new System.Drawing.Size(150, 17);
            this.lblSoftver.TabIndex = 9;
            this.lblSoftver.Text = "Kod softvera:";
            // 
            // txtSoftver
            // 
            this.txtSoftver.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtSoftver.Location = new System.Drawing.Point(180, 159);
            this.txtSoftver.Name = "txtSoftver";
            this.txtSoftver.Size = new System.Drawing.Size(238, 23);
            this.txtSoftver.TabIndex = 8;
            // 
            // lblOdrzavalac
            // 
            this.lblOdrzavalac.AutoSize = true;
            this.lblOdrzavalac.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.lblOdrzavalac.Location = new System.Drawing.Point(12, 197);
            this.lblOdrzavalac.Name = "lblOdrzavalac";
            this.lblOdrzavalac.Size = new System.Drawing.Size(150, 17);
            this.lblOdrzavalac.TabIndex = 11;
            this.lblOdrzavalac.Text = "Kod održavaoca:";
            // 
            // txtOdrzavalac
            // 
            this.txtOdrzavalac.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.txtOdrzavalac.Location = new System.Drawing.Point(180, 194);
            this.txtOdrzavalac.Name = "txtOdrzavalac";
            this.txtOdrzavalac.Size = new System.Drawing.Size(238, 23);
            this.txtOdrzavalac.TabIndex = 10;
            // 
            // btnRegistruj
            // 
            this.btnRegistruj.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.btnRegistruj.Location = new System.Drawing.Point(266, 239);
            this.btnRegistruj.Name = "btnRegistruj";
            this.btnRegistruj.Size = new System.Drawing.Size(73, 44);
            this.btnRegistruj.TabIndex = 12;
            this.btnRegistruj.Text = "Registruj";
            this.btnRegistruj.UseVisualStyleBackColor = true;
            this.btnRegistruj.Click += new System.EventHandler(this.btnRegistruj_Click);
            // 
            // btnOdustani
            // 
            this.btnOdustani.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.btnOdustani.Location = new System.Drawing.Point(345, 239);
            this.btnOdustani.Name = "btnOdustani";
            this.btnOdustani.Size = new System.Drawing.Size(73, 44);
            this.btnOdustani.TabIndex = 13;
            this.btnOdustani.Text = "Odustani";
            this.btnOdustani.UseVisualStyleBackColor = true;
            this.btnOdustani.Click += new System.EventHandler(this.btnOdustani_Click);
            // 
            // RegistracijaENU
            // 
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Inherit;
            this.ClientSize = new System.Drawing.Size(430, 295);
            this.Controls.Add(this.btnOdustani);
            this.Controls.Add(this.btnRegistruj);
            this.Controls.Add(this.txtOdrzavalac);
            this.Controls.Add(this.lblOdrzavalac);
            this.Controls.Add(this.txtSoftver);
            this.Controls.Add(this.lblSoftver);
            this.Controls.Add(this.txtInterniID);
            this.Controls.Add(this.lblInterniID);
            this.Controls.Add(this.txtPoslovnaJedinica);
            this.Controls.Add(this.lblPoslovnaJedinica);
            this.Controls.Add(this.txtPIB);
            this.Controls.Add(this.lblPIB);
            this.Controls.Add(this.txtNaziv);
            this.Controls.Add(this.lblNaziv);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "RegistracijaENU";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Registracija ENU";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Label lblNaziv;
        private System.Windows.Forms.TextBox txtNaziv;
        private System.Windows.Forms.Label lblPIB;
        private System.Windows.Forms.TextBox txtPIB;
        private System.Windows.Forms.Label lblPoslovnaJedinica;
        private System.Windows.Forms.TextBox txtPoslovnaJedinica;
        private System.Windows.Forms.Label lblInterniID;
        private System.Windows.Forms.TextBox txtInterniID;
        private System.Windows.Forms.Label lblSoftver;
        private System.Windows.Forms.TextBox txtSoftver;
        private System.Windows.Forms.Label lblOdrzavalac;
        private System.Windows.Forms.TextBox txtOdrzavalac;
        private System.Windows.Forms.Button btnRegistruj;
        private System.Windows.Forms.Button btnOdustani;
    }
}
