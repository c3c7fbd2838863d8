using eFiscal.Shared.Models;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;

namespace eFiscalTray
{
    /// <summary>
    /// Adds an operator (operatorId 0) or edits the one with that ID: the tax authority's operator code, the
    /// POS/PMS employee code, the name and the last valid day. A new operator gets the kind (VRSTA) of the list
    /// it was added from; saving refreshes that list.
    /// </summary>
    public partial class DodajIzmijeniOperatora : Form
    {
        readonly Operatori owner;
        readonly int operatorId;

        public DodajIzmijeniOperatora(Operatori owner, int operatorId)
        {
            InitializeComponent();
            this.owner = owner;
            this.operatorId = operatorId;
            Text = operatorId == 0 ? "Novi operator" : "Izmjena operatora";
            if (operatorId != 0)
                using (var db = new FiscalContext(false, false))
                {
                    var op = db.fiscOperators.Single(a => a.ID == operatorId);
                    txtKodOperatora.Text = op.KOD_OPERATORA;
                    txtSifraSluzbenika.Text = op.SIFRA_SLUZBENIKA;
                    txtImeIPrezime.Text = op.IME_I_PREZIME;
                    dtpVaziDo.Checked = op.VAZI_DO != null;
                    if (op.VAZI_DO != null)
                        dtpVaziDo.Value = op.VAZI_DO.Value;
                }
        }

        private void btnSacuvaj_Click(object sender, EventArgs e)
        {
            // The tax authority's operator code: two letters, three digits, two letters, three digits.
            if (!Regex.IsMatch(txtKodOperatora.Text.Trim(), "^[a-z]{2}[0-9]{3}[a-z]{2}[0-9]{3}$"))
            {
                MessageBox.Show(this, "Šifra poreske uprave nije ispravna (npr. ab123cd456).", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            if (string.IsNullOrWhiteSpace(txtImeIPrezime.Text))
            {
                MessageBox.Show(this, "Unesite ime i prezime operatora.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            using (var db = new FiscalContext(false, false))
            {
                Operator op;
                if (operatorId == 0)
                {
                    op = new Operator { VRSTA = Vrsta() };
                    db.fiscOperators.Add(op);
                }
                else
                    op = db.fiscOperators.Single(a => a.ID == operatorId);
                op.KOD_OPERATORA = txtKodOperatora.Text.Trim();
                op.SIFRA_SLUZBENIKA = txtSifraSluzbenika.Text.Trim();
                op.IME_I_PREZIME = txtImeIPrezime.Text.Trim();
                op.VAZI_DO = dtpVaziDo.Checked ? dtpVaziDo.Value.Date : (DateTime?)null;
                db.SaveChanges();
            }
            owner.RefreshData();
            Close();
        }

        // The kind Operatori lists for this app type.
        static string Vrsta()
        {
            switch (App.appType)
            {
                case App.AppType.Tremol:
                case App.AppType.MicrosFiscalPrinter:
                    return "Micros";
                case App.AppType.Opera:
                case App.AppType.OPERATablet:
                    return "Opera";
                default:
                    return "";
            }
        }

        private void btnOdustani_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
