/*
 * User control for object details. It fills the hotel-code combo from HOTELCODE rows and selects
 * the entry matching App.hotelCode. Its logo button picks an image file and writes the path to
 * this ENU's LogoO setting. One database context serves both, and Dispose releases it.
 */
using eFiscal.Shared.Models;
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace eFiscalTray.Controls
{
    public partial class ObjectSettings : UserControl
    {
        private FiscalContext db;
        int enuId;

        public ObjectSettings()
        {
            InitializeComponent();

            db = new FiscalContext(false, false);

            enuId = App.id;

            // Entries are PLACEHOLDER2 values ordered by MEALS; with no HOTELCODE rows, both the
            // combo and its label are hidden.
            if (db.fiscMisc.Any(a => a.TYPE == "HOTELCODE"))
            {
                this.cbxHotelCode.Visible = true;
                var hotels = new List<string>();
                foreach (var hotel in db.fiscMisc.Where(a => a.TYPE == "HOTELCODE").OrderBy(a => a.MEALS))
                {
                    hotels.Add(hotel.PLACEHOLDER2);
                }
                this.cbxHotelCode.Items.AddRange(hotels.ToArray());
            }
            else
            {
                this.cbxHotelCode.Visible = false;
                this.lblKodHotela.Visible = false;
            }

            // When no HOTELCODE row matches App.hotelCode, no hotel is shown.
            if(App.hotelCode != null && App.hotelCode != "")
            {
                // App.hotelCode is matched against PLACEHOLDER1, while the combo displays the
                // row's PLACEHOLDER2.
                this.cbxHotelCode.Text = db.fiscMisc.FirstOrDefault(a => a.TYPE == "HOTELCODE" && a.PLACEHOLDER1 == App.hotelCode)?.PLACEHOLDER2;
            }
        }

        private void btnSelectFolder_Click(object sender, EventArgs e)
        {

            OpenFileDialog openFileDialog = new OpenFileDialog();

            openFileDialog.InitialDirectory = @"c:\";

            // The list shows JPEG, PNG and BMP files; RestoreDirectory resets the process's
            // current directory after the dialog closes.
            openFileDialog.Filter = "Image files (*.jpg, *.jpeg, *.jpe, *.jfif, *.png, *.bmp) | *.jpg; *.jpeg; *.jpe; *.jfif; *.png; *.bmp";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;

            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {

                txtLogoObjekta.Text = openFileDialog.FileName;

                // The file path is written right away to this ENU's LogoO row; with no such row it
                // stays in the box, and the settings' save writes it.
                var logo = db.fiscSettings.Where(x => x.TYPE == "Objekat" && x.KEY == "LogoO" && x.ENU == enuId).FirstOrDefault();
                if (logo != null)
                    logo.VALUE = txtLogoObjekta.Text;

                // This runs even when no LogoO row was found, and then the handler has changed
                // nothing in the context.
                db.SaveChanges();
            }


        }
    
    }
}
