/*
 * Shows the fiscal operators stored in FiscalContext in a fixed-size dialog, with an edit and a
 * delete button on each row. The constructor builds the controls, opens a context that lives as
 * long as the form, and fills the grid through RefreshData. A click on a row's button finds the
 * operator by the hidden ID column. Edit opens DodajIzmijeniOperatora with this form and the
 * operator's ID; the New button passes 0 instead. Delete asks for confirmation, removes the
 * operator through the long-lived context, saves and reloads the grid.
 */
using eFiscal.Shared.Models;
using System;
using System.Linq;
using System.Windows.Forms;

namespace eFiscalTray
{
    public class Operatori : Form
    {
        /// <summary>
        /// Long-lived context that the click handler uses for lookups and deletes; RefreshData
        /// reads through its own new context instead.
        /// </summary>
        FiscalContext db;
        private System.ComponentModel.IContainer components = null;
        private Label lblSpisakOperatora;
        private DataGridView dataGridView1;
        private Button btnNoviOperator;
        private DataGridViewTextBoxColumn ID;
        private DataGridViewTextBoxColumn Vrsta;
        private DataGridViewTextBoxColumn SifraP;
        private DataGridViewTextBoxColumn SifraInterna;
        private DataGridViewTextBoxColumn ImeIPrezime;
        private DataGridViewButtonColumn Izmjena;
        private DataGridViewButtonColumn Brisanje;

        public Operatori()
        {
            InitializeComponent();
            this.db = new FiscalContext(false, false);
            RefreshData();

        }

        private void dataGridView1_CellClick(object sender, DataGridViewCellEventArgs e)
        {
           // A RowIndex of -1 means the header was clicked, and Rows[-1] would throw.
           if(e.RowIndex >= 0)
            {
                // Reads the hidden ID column, which RefreshData fills from op.ID in cell 0; the
                // cast assumes an int value.
                int id = (int)this.dataGridView1.Rows[e.RowIndex].Cells["ID"].Value;
                Operator op = db.fiscOperators.Where(x => x.ID == id).FirstOrDefault();
                // Null if no operator with this ID is found, for example one deleted since the
                // grid was filled; the click then does nothing.
                if(op != null)
                {
                    if (e.ColumnIndex == this.dataGridView1.Columns["Izmjena"].Index)
                    {
                        using (DodajIzmijeniOperatora forma = new DodajIzmijeniOperatora(this, op.ID))
                            forma.ShowDialog();
                    }
                    else if (e.ColumnIndex == this.dataGridView1.Columns["Brisanje"].Index)
                    {

                        // Button2 makes No the default, so pressing Enter does not delete.
                        DialogResult dr = MessageBox.Show(this, "Da li ste sigurni da želite da obrišete ovog operatora?", "Potvrda", MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2);
                        if(dr == DialogResult.Yes)
                        {
                            db.fiscOperators.Remove(op);
                            db.SaveChanges();
                            RefreshData();
                        }
                    }
                }

            }
        }

        private void btnNoviOperator_Click(object sender, EventArgs e)
        {
            using (DodajIzmijeniOperatora forma = new DodajIzmijeniOperatora(this, 0))
                forma.ShowDialog();

        }


        public void RefreshData()
        {
            FiscalContext refreshDB = new FiscalContext(false, false);
            dataGridView1.Rows.Clear();
            // For any other appType the filter stays empty, so only operators whose VRSTA equals
            // "" are listed.
            string type = "";
            switch (App.appType)
            {
                case App.AppType.Tremol:
                case App.AppType.MicrosFiscalPrinter:
                    type = "Micros";
                    break;
                case App.AppType.Opera:
                case App.AppType.OPERATablet:
                    type = "Opera";
                    break;
            }
            
            // Cell indexes 0 to 6 follow the column order added in InitializeComponent: ID, Vrsta,
            // SifraP, SifraInterna, ImeIPrezime, Izmjena, Brisanje.
            foreach(var op in refreshDB.fiscOperators.Where(a=>a.VRSTA==type).OrderBy(x=>x.ID))
            {
                DataGridViewRow datarow = new DataGridViewRow();
                datarow.CreateCells(dataGridView1);
                datarow.Cells[0].Value = op.ID;
                datarow.Cells[1].Value = op.VRSTA;
                datarow.Cells[2].Value = op.KOD_OPERATORA;
                datarow.Cells[3].Value = op.SIFRA_SLUZBENIKA;
                datarow.Cells[4].Value = op.IME_I_PREZIME;
                DataGridViewButtonCell editButton = new DataGridViewButtonCell();
                editButton.Value = "Izmijeni";
                // Only the caption string is copied into the row; the button cell object itself is
                // not added.
                datarow.Cells[5].Value = editButton.Value;

                DataGridViewButtonCell deleteButton = new DataGridViewButtonCell();
                deleteButton.Value = "Obriši";
                datarow.Cells[6].Value = deleteButton.Value;
                this.dataGridView1.Rows.Add(datarow);


            }
        }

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
            DataGridViewCellStyle headerStyle = new DataGridViewCellStyle();
            DataGridViewCellStyle cellStyle = new DataGridViewCellStyle();
            this.lblSpisakOperatora = new Label();
            this.dataGridView1 = new DataGridView();
            this.btnNoviOperator = new Button();
            this.ID = new DataGridViewTextBoxColumn();
            this.Vrsta = new DataGridViewTextBoxColumn();
            this.SifraP = new DataGridViewTextBoxColumn();
            this.SifraInterna = new DataGridViewTextBoxColumn();
            this.ImeIPrezime = new DataGridViewTextBoxColumn();
            this.Izmjena = new DataGridViewButtonColumn();
            this.Brisanje = new DataGridViewButtonColumn();
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // lblSpisakOperatora
            // 
            this.lblSpisakOperatora.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSpisakOperatora.Location = new System.Drawing.Point(-1, 13);
            this.lblSpisakOperatora.Name = "lblSpisakOperatora";
            this.lblSpisakOperatora.Size = new System.Drawing.Size(763, 38);
            this.lblSpisakOperatora.TabIndex = 0;
            this.lblSpisakOperatora.Text = "SPISAK OPERATORA";
            this.lblSpisakOperatora.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // dataGridView1
            // 
            this.dataGridView1.AllowUserToAddRows = false;
            this.dataGridView1.BackgroundColor = System.Drawing.SystemColors.Control;
            headerStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            headerStyle.BackColor = System.Drawing.SystemColors.Control;
            headerStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            headerStyle.ForeColor = System.Drawing.SystemColors.WindowText;
            headerStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            headerStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            headerStyle.WrapMode = DataGridViewTriState.True;
            this.dataGridView1.ColumnHeadersDefaultCellStyle = headerStyle;
            this.dataGridView1.ColumnHeadersHeightSizeMode = DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dataGridView1.Columns.AddRange(new DataGridViewColumn[] {
            this.ID,
            this.Vrsta,
            this.SifraP,
            this.SifraInterna,
            this.ImeIPrezime,
            this.Izmjena,
            this.Brisanje});
            cellStyle.Alignment = DataGridViewContentAlignment.MiddleLeft;
            cellStyle.BackColor = System.Drawing.SystemColors.Window;
            cellStyle.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            cellStyle.ForeColor = System.Drawing.SystemColors.ControlText;
            cellStyle.SelectionBackColor = System.Drawing.SystemColors.Highlight;
            cellStyle.SelectionForeColor = System.Drawing.SystemColors.HighlightText;
            cellStyle.WrapMode = DataGridViewTriState.False;
            this.dataGridView1.DefaultCellStyle = cellStyle;
            this.dataGridView1.Location = new System.Drawing.Point(33, 65);
            this.dataGridView1.Name = "dataGridView1";
            this.dataGridView1.ReadOnly = true;
            this.dataGridView1.RowHeadersVisible = false;
            this.dataGridView1.Size = new System.Drawing.Size(696, 324);
            this.dataGridView1.TabIndex = 1;
            this.dataGridView1.CellClick += new DataGridViewCellEventHandler(this.dataGridView1_CellClick);
            // 
            // btnNoviOperator
            // 
            this.btnNoviOperator.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.btnNoviOperator.Location = new System.Drawing.Point(33, 405);
            this.btnNoviOperator.Name = "btnNoviOperator";
            this.btnNoviOperator.Size = new System.Drawing.Size(108, 31);
            this.btnNoviOperator.TabIndex = 2;
            this.btnNoviOperator.Text = "Novi operator";
            this.btnNoviOperator.UseVisualStyleBackColor = true;
            this.btnNoviOperator.Click += new EventHandler(this.btnNoviOperator_Click);
            // 
            // ID
            // 
            this.ID.HeaderText = "ID";
            this.ID.Name = "ID";
            this.ID.ReadOnly = true;
            this.ID.Visible = false;
            this.ID.Width = 50;
            // 
            // Vrsta
            // 
            this.Vrsta.HeaderText = "Vrsta";
            this.Vrsta.Name = "Vrsta";
            this.Vrsta.ReadOnly = true;
            // 
            // SifraP
            // 
            this.SifraP.HeaderText = "Šifra poreske uprave";
            this.SifraP.Name = "SifraP";
            this.SifraP.ReadOnly = true;
            this.SifraP.Width = 150;
            // 
            // SifraInterna
            // 
            this.SifraInterna.HeaderText = "Šifra službenika";
            this.SifraInterna.Name = "SifraInterna";
            this.SifraInterna.ReadOnly = true;
            this.SifraInterna.Width = 130;
            // 
            // ImeIPrezime
            // 
            this.ImeIPrezime.HeaderText = "Ime i prezime";
            this.ImeIPrezime.Name = "ImeIPrezime";
            this.ImeIPrezime.ReadOnly = true;
            this.ImeIPrezime.Width = 130;
            // 
            // Izmjena
            // 
            this.Izmjena.HeaderText = "";
            this.Izmjena.Name = "Izmjena";
            this.Izmjena.ReadOnly = true;
            this.Izmjena.Text = "";
            this.Izmjena.ToolTipText = "Izmijeni";
            this.Izmjena.Width = 93;
            // 
            // Brisanje
            // 
            this.Brisanje.HeaderText = "";
            this.Brisanje.Name = "Brisanje";
            this.Brisanje.ReadOnly = true;
            this.Brisanje.Resizable = DataGridViewTriState.True;
            this.Brisanje.SortMode = DataGridViewColumnSortMode.Automatic;
            this.Brisanje.Width = 93;
            // 
            // Operatori
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(760, 450);
            this.Controls.Add(this.btnNoviOperator);
            this.Controls.Add(this.dataGridView1);
            this.Controls.Add(this.lblSpisakOperatora);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "Operators";
            this.StartPosition = FormStartPosition.CenterScreen;
            this.Text = "Operatori";
            ((System.ComponentModel.ISupportInitialize)(this.dataGridView1)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
