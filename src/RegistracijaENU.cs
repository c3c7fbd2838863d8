/*
 * Registers a new ENU with the fiscal service from the form's fields, then records it in the local
 * database. The PIB and business-unit fields start from App.PIB and App.BUC. On click, the four
 * required fields are checked, a RegisterTCRRequest is sent, and on success the code returned
 * through the out parameter is saved as a new ENU row. That row's generated ID keys the settings
 * rows written next, and Podesavanja.SaveENU runs only once those are saved and the context is
 * disposed.
 */
using eFiscal.Shared.Fiscal;
using eFiscal.Shared.FiscalService;
using eFiscal.Shared.Models;
using System;
using System.Linq;
using System.Windows.Forms;

namespace eFiscalTray
{
    public partial class RegistracijaENU : Form
    {
        public RegistracijaENU()
        {
            InitializeComponent();
            txtPIB.Text = App.PIB;
            txtPoslovnaJedinica.Text = App.BUC;
        }

        private void btnRegistruj_Click(object sender, EventArgs e)
        {
            // Each field is compared after Trim, so whitespace-only input counts as empty; the
            // software and maintainer fields are optional.
            if (txtNaziv.Text.Trim() == "" || txtPIB.Text.Trim() == "" || txtPoslovnaJedinica.Text.Trim() == "" || txtInterniID.Text.Trim() == "")
            {
                MessageBox.Show(this, "Naziv, PIB, kod poslovne jedinice i interni ID su obavezni.", "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            // Blank optional codes become null rather than empty strings, which is what the
            // SoftCode check further down tests for.
            var request = new RegisterTCRRequest
            {
                TCR = new TCRType
                {
                    IssuerTIN = txtPIB.Text.Trim(),
                    BusinUnitCode = txtPoslovnaJedinica.Text.Trim(),
                    TCRIntID = txtInterniID.Text.Trim(),
                    SoftCode = txtSoftver.Text.Trim() == "" ? null : txtSoftver.Text.Trim(),
                    MaintainerCode = txtOdrzavalac.Text.Trim() == "" ? null : txtOdrzavalac.Text.Trim()
                }
            };
            string code;
            // The request row (REQUEST_TYPE RegisterTCR, TCR, ORGJEDCODE) is stored by the call itself.
            Response response = FiscalMethods.RegisterTCR(request, out code);
            // On failure nothing is written locally and the form stays open, so the user can
            // correct the fields and retry.
            if (!response.Success)
            {
                MessageBox.Show(this, "Greška prilikom registracije ENU." + Environment.NewLine + response.Error, "Greška", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }

            int id;
            using (var db = new FiscalContext(false, false))
            {
                var enu = new ENU { CODE = code, DESCR = txtNaziv.Text.Trim(), HOST = Environment.MachineName };
                db.fiscENU.Add(enu);
                // This first save is needed so the database assigns enu.ID before it is used for
                // App.AddRows and the settings queries.
                db.SaveChanges();
                id = enu.ID;

                // The new ENU's invoices are issued with these codes.
                App.AddRows(id);
                // Single throws unless exactly one matching row exists, so the IssuerTIN and
                // BusinessUnitCode rows for this ID must already exist after App.AddRows.
                db.fiscSettings.Single(a => a.ENU == id && a.TYPE == "ENU" && a.KEY == "IssuerTIN").VALUE = request.TCR.IssuerTIN;
                db.fiscSettings.Single(a => a.ENU == id && a.TYPE == "ENU" && a.KEY == "BusinessUnitCode").VALUE = request.TCR.BusinUnitCode;
                if (request.TCR.SoftCode != null)
                    db.fiscSettings.Add(new Setting { ENU = id, TYPE = "ENU", KEY = "SoftCode", VALUE = request.TCR.SoftCode });
                // The second save writes the two edited values and any added SoftCode row
                // together.
                db.SaveChanges();
            }
            // Called after the using block, once the new ENU and its settings are saved.
            Podesavanja.SaveENU(id);

            MessageBox.Show(this, "ENU je registrovan." + Environment.NewLine + "Kod ENU: " + code, "Registracija ENU", MessageBoxButtons.OK, MessageBoxIcon.Information);
            Close();
        }

        private void btnOdustani_Click(object sender, EventArgs e)
        {
            this.Close();
        }
    }
}
