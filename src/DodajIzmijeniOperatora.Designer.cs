using System.Drawing;
using System.Windows.Forms;

namespace eFiscalTray
{
    partial class DodajIzmijeniOperatora
    {
        private System.ComponentModel.IContainer components = null;
        private TextBox txtKodOperatora;
        private TextBox txtSifraSluzbenika;
        private TextBox txtImeIPrezime;
        private DateTimePicker dtpVaziDo;
        private Button btnSacuvaj;
        private Button btnOdustani;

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
            this.txtKodOperatora = new TextBox { Name = "txtKodOperatora", TabIndex = 0 };
            this.txtSifraSluzbenika = new TextBox { Name = "txtSifraSluzbenika", TabIndex = 1 };
            this.txtImeIPrezime = new TextBox { Name = "txtImeIPrezime", TabIndex = 2 };
            this.dtpVaziDo = new DateTimePicker { Name = "dtpVaziDo", TabIndex = 3, Format = DateTimePickerFormat.Short, ShowCheckBox = true, Checked = false };
            this.btnSacuvaj = new Button { Name = "btnSacuvaj", TabIndex = 4, Text = "Sačuvaj", Location = new Point(178, 165), Size = new Size(90, 31) };
            this.btnOdustani = new Button { Name = "btnOdustani", TabIndex = 5, Text = "Odustani", Location = new Point(278, 165), Size = new Size(90, 31) };
            this.SuspendLayout();
            string[] labels = { "Šifra poreske uprave:", "Šifra službenika:", "Ime i prezime:", "Važi do:" };
            Control[] fields = { this.txtKodOperatora, this.txtSifraSluzbenika, this.txtImeIPrezime, this.dtpVaziDo };
            for (int i = 0; i < fields.Length; i++)
            {
                this.Controls.Add(new Label { Text = labels[i], Location = new Point(12, 18 + i * 35), Size = new Size(150, 20) });
                fields[i].Location = new Point(168, 15 + i * 35);
                fields[i].Size = new Size(200, 23);
                this.Controls.Add(fields[i]);
            }
            this.btnSacuvaj.Click += new System.EventHandler(this.btnSacuvaj_Click);
            this.btnOdustani.Click += new System.EventHandler(this.btnOdustani_Click);
            this.Controls.Add(this.btnSacuvaj);
            this.Controls.Add(this.btnOdustani);
            this.AcceptButton = this.btnSacuvaj;
            this.CancelButton = this.btnOdustani;
            this.ClientSize = new Size(384, 210);
            this.Font = new Font("Microsoft Sans Serif", 10.25F);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "DodajIzmijeniOperatora";
            this.StartPosition = FormStartPosition.CenterParent;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
