using System.Windows.Forms;

namespace eFiscalTray
{
    public partial class RegisterMeal
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DataGridViewCellStyle dataGridViewCellStyle1 = new DataGridViewCellStyle();
            this.Registracija = new System.Windows.Forms.TabControl();
            this.tabSmjena = new System.Windows.Forms.TabPage();
            this.lblShiftNotOpen = new System.Windows.Forms.Label();
            this.btnStartShift = new System.Windows.Forms.Button();
            this.cmbPeriod = new System.Windows.Forms.ComboBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnEndShift = new System.Windows.Forms.Button();
            this.lblShiftInfo = new System.Windows.Forms.Label();
            this.tabObroci = new System.Windows.Forms.TabPage();
            this.lblShiftInfoRegistration = new System.Windows.Forms.Label();
            this.lblInfo = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.Registration = new System.Windows.Forms.TabPage();
            this.btnRefreshData = new System.Windows.Forms.Button();
            this.dgvGuestsInRoom = new System.Windows.Forms.DataGridView();
            this.mealPlanBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.btnCardRoomSwith = new System.Windows.Forms.Button();
            this.lblRegisteredInfo = new System.Windows.Forms.Label();
            this.lblSoba = new System.Windows.Forms.Label();
            this.txtSoba = new System.Windows.Forms.TextBox();
            this.lblReglbl = new System.Windows.Forms.Label();
            this.txtObrok = new System.Windows.Forms.TextBox();
            this.lblObrok = new System.Windows.Forms.Label();
            this.View = new System.Windows.Forms.TabPage();
            this.dgvRegisteredGuests = new System.Windows.Forms.DataGridView();
            this.ROOMNO = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.RESERVATION = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.aDULTSDataGridViewTextBoxColumn1 = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fiscalMiscBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.Packet = new System.Windows.Forms.TabPage();
            this.btnAddPersonal = new System.Windows.Forms.Button();
            this.btnAddLunch = new System.Windows.Forms.Button();
            this.txtGroupMeals = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.txtLunchPackets = new System.Windows.Forms.TextBox();
            this.txtPersonalMeals = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnClear = new System.Windows.Forms.Button();
            this.btn9 = new System.Windows.Forms.Button();
            this.btn6 = new System.Windows.Forms.Button();
            this.btn3 = new System.Windows.Forms.Button();
            this.btn0 = new System.Windows.Forms.Button();
            this.btn8 = new System.Windows.Forms.Button();
            this.btn5 = new System.Windows.Forms.Button();
            this.btn2 = new System.Windows.Forms.Button();
            this.btnDelete = new System.Windows.Forms.Button();
            this.btn7 = new System.Windows.Forms.Button();
            this.btn4 = new System.Windows.Forms.Button();
            this.btn1 = new System.Windows.Forms.Button();
            this.tabGosti = new System.Windows.Forms.TabPage();
            this.dgvMeals = new System.Windows.Forms.DataGridView();
            this.BrojSobe = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.GuestName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Meal = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Adults = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Kids = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.appBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.rOOMNODataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gUESTNAMEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.aDULTSDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cH212DataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DEPARTURE = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Registracija.SuspendLayout();
            this.tabSmjena.SuspendLayout();
            this.tabObroci.SuspendLayout();
            this.panel2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.Registration.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvGuestsInRoom)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.mealPlanBindingSource)).BeginInit();
            this.View.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvRegisteredGuests)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fiscalMiscBindingSource)).BeginInit();
            this.Packet.SuspendLayout();
            this.panel1.SuspendLayout();
            this.tabGosti.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvMeals)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.appBindingSource)).BeginInit();
            this.SuspendLayout();
            // 
            // Registracija
            // 
            this.Registracija.Controls.Add(this.tabSmjena);
            this.Registracija.Controls.Add(this.tabObroci);
            this.Registracija.Controls.Add(this.tabGosti);
            this.Registracija.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Registracija.Location = new System.Drawing.Point(2, 2);
            this.Registracija.Name = "Registracija";
            this.Registracija.SelectedIndex = 0;
            this.Registracija.Size = new System.Drawing.Size(1004, 694);
            this.Registracija.TabIndex = 0;
            this.Registracija.SelectedIndexChanged += new System.EventHandler(this.PromijenjenTab);
            // 
            // tabSmjena
            // 
            this.tabSmjena.Controls.Add(this.lblShiftNotOpen);
            this.tabSmjena.Controls.Add(this.btnStartShift);
            this.tabSmjena.Controls.Add(this.cmbPeriod);
            this.tabSmjena.Controls.Add(this.btnClose);
            this.tabSmjena.Controls.Add(this.btnEndShift);
            this.tabSmjena.Controls.Add(this.lblShiftInfo);
            this.tabSmjena.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabSmjena.Location = new System.Drawing.Point(4, 40);
            this.tabSmjena.Name = "tabSmjena";
            this.tabSmjena.Padding = new System.Windows.Forms.Padding(3);
            this.tabSmjena.Size = new System.Drawing.Size(996, 650);
            this.tabSmjena.TabIndex = 1;
            this.tabSmjena.Text = "Smjena";
            this.tabSmjena.UseVisualStyleBackColor = true;
            // 
            // lblShiftNotOpen
            // 
            this.lblShiftNotOpen.AutoSize = true;
            this.lblShiftNotOpen.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Italic, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblShiftNotOpen.ForeColor = System.Drawing.Color.Red;
            this.lblShiftNotOpen.ImageAlign = System.Drawing.ContentAlignment.MiddleRight;
            this.lblShiftNotOpen.Location = new System.Drawing.Point(406, 26);
            this.lblShiftNotOpen.Name = "lblShiftNotOpen";
            this.lblShiftNotOpen.Size = new System.Drawing.Size(275, 31);
            this.lblShiftNotOpen.TabIndex = 7;
            this.lblShiftNotOpen.Text = "Smjena nije otvorena.";
            this.lblShiftNotOpen.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // btnStartShift
            // 
            this.btnStartShift.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnStartShift.Location = new System.Drawing.Point(16, 15);
            this.btnStartShift.Name = "btnStartShift";
            this.btnStartShift.Size = new System.Drawing.Size(189, 50);
            this.btnStartShift.TabIndex = 5;
            this.btnStartShift.Text = "Počni smjenu";
            this.btnStartShift.UseVisualStyleBackColor = true;
            this.btnStartShift.Click += new System.EventHandler(this.StartShift);
            // 
            // cmbPeriod
            // 
            this.cmbPeriod.FormattingEnabled = true;
            this.cmbPeriod.Items.AddRange(new object[] { "Doručak", "Ručak", "Večera" });
            this.cmbPeriod.Location = new System.Drawing.Point(230, 18);
            this.cmbPeriod.Name = "cmbPeriod";
            this.cmbPeriod.Size = new System.Drawing.Size(152, 39);
            this.cmbPeriod.TabIndex = 4;
            // 
            // btnClose
            // 
            this.btnClose.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnClose.Location = new System.Drawing.Point(16, 162);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(189, 50);
            this.btnClose.TabIndex = 3;
            this.btnClose.Text = "Kraj rada";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.CloseRegistration);
            // 
            // btnEndShift
            // 
            this.btnEndShift.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnEndShift.Location = new System.Drawing.Point(16, 86);
            this.btnEndShift.Name = "btnEndShift";
            this.btnEndShift.Size = new System.Drawing.Size(189, 50);
            this.btnEndShift.TabIndex = 2;
            this.btnEndShift.Text = "Završi smjenu";
            this.btnEndShift.UseVisualStyleBackColor = true;
            this.btnEndShift.Click += new System.EventHandler(this.EndShift);
            // 
            // lblShiftInfo
            // 
            this.lblShiftInfo.AutoSize = true;
            this.lblShiftInfo.Location = new System.Drawing.Point(406, 21);
            this.lblShiftInfo.Name = "lblShiftInfo";
            this.lblShiftInfo.Size = new System.Drawing.Size(156, 31);
            this.lblShiftInfo.TabIndex = 8;
            this.lblShiftInfo.Text = "Smjena info";
            this.lblShiftInfo.Visible = false;
            // 
            // tabObroci
            // 
            this.tabObroci.Controls.Add(this.lblShiftInfoRegistration);
            this.tabObroci.Controls.Add(this.lblInfo);
            this.tabObroci.Controls.Add(this.panel2);
            this.tabObroci.Controls.Add(this.panel1);
            this.tabObroci.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabObroci.Location = new System.Drawing.Point(4, 40);
            this.tabObroci.Name = "tabObroci";
            this.tabObroci.Padding = new System.Windows.Forms.Padding(3);
            this.tabObroci.Size = new System.Drawing.Size(996, 650);
            this.tabObroci.TabIndex = 0;
            this.tabObroci.Text = "Registracija obroka";
            this.tabObroci.UseVisualStyleBackColor = true;
            // 
            // lblShiftInfoRegistration
            // 
            this.lblShiftInfoRegistration.AutoSize = true;
            this.lblShiftInfoRegistration.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblShiftInfoRegistration.Location = new System.Drawing.Point(13, 508);
            this.lblShiftInfoRegistration.Name = "lblShiftInfoRegistration";
            this.lblShiftInfoRegistration.Size = new System.Drawing.Size(204, 31);
            this.lblShiftInfoRegistration.TabIndex = 204;
            this.lblShiftInfoRegistration.Text = "Podaci o smjeni";
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblInfo.Location = new System.Drawing.Point(15, 413);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(0, 24);
            this.lblInfo.TabIndex = 209;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.tabControl1);
            this.panel2.Location = new System.Drawing.Point(313, 10);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(677, 634);
            this.panel2.TabIndex = 208;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.Registration);
            this.tabControl1.Controls.Add(this.View);
            this.tabControl1.Controls.Add(this.Packet);
            this.tabControl1.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabControl1.Location = new System.Drawing.Point(1, 0);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(676, 637);
            this.tabControl1.TabIndex = 0;
            // 
            // Registration
            // 
            this.Registration.Controls.Add(this.btnRefreshData);
            this.Registration.Controls.Add(this.dgvGuestsInRoom);
            this.Registration.Controls.Add(this.btnCardRoomSwith);
            this.Registration.Controls.Add(this.lblRegisteredInfo);
            this.Registration.Controls.Add(this.lblSoba);
            this.Registration.Controls.Add(this.txtSoba);
            this.Registration.Controls.Add(this.lblReglbl);
            this.Registration.Controls.Add(this.txtObrok);
            this.Registration.Controls.Add(this.lblObrok);
            this.Registration.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.Registration.Location = new System.Drawing.Point(4, 29);
            this.Registration.Name = "Registration";
            this.Registration.Padding = new System.Windows.Forms.Padding(3);
            this.Registration.Size = new System.Drawing.Size(668, 604);
            this.Registration.TabIndex = 0;
            this.Registration.Text = "Registracija";
            this.Registration.UseVisualStyleBackColor = true;
            // 
            // btnRefreshData
            // 
            this.btnRefreshData.Location = new System.Drawing.Point(268, 89);
            this.btnRefreshData.Name = "btnRefreshData";
            this.btnRefreshData.Size = new System.Drawing.Size(114, 33);
            this.btnRefreshData.TabIndex = 204;
            this.btnRefreshData.Text = "Osvježi";
            this.btnRefreshData.UseVisualStyleBackColor = true;
            this.btnRefreshData.Click += new System.EventHandler(this.btnRefreshData_Click);
            // 
            // dgvGuestsInRoom
            // 
            this.dgvGuestsInRoom.AllowUserToAddRows = false;
            this.dgvGuestsInRoom.AllowUserToDeleteRows = false;
            this.dgvGuestsInRoom.AutoGenerateColumns = false;
            this.dgvGuestsInRoom.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvGuestsInRoom.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.rOOMNODataGridViewTextBoxColumn,
            this.gUESTNAMEDataGridViewTextBoxColumn,
            this.aDULTSDataGridViewTextBoxColumn,
            this.cH212DataGridViewTextBoxColumn,
            this.DEPARTURE});
            this.dgvGuestsInRoom.DataSource = this.mealPlanBindingSource;
            this.dgvGuestsInRoom.Location = new System.Drawing.Point(6, 305);
            this.dgvGuestsInRoom.Name = "dgvGuestsInRoom";
            this.dgvGuestsInRoom.ReadOnly = true;
            this.dgvGuestsInRoom.Size = new System.Drawing.Size(656, 282);
            this.dgvGuestsInRoom.TabIndex = 203;
            this.dgvGuestsInRoom.CellContentClick += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvGuestsInRoom_CellContentClick);
            this.dgvGuestsInRoom.CellMouseClick += new System.Windows.Forms.DataGridViewCellMouseEventHandler(this.dgvGuestsInRoom_CellMouseClick);
            // 
            // mealPlanBindingSource
            // 
            this.mealPlanBindingSource.DataSource = typeof(eFiscal.Shared.Models.MealPlan);
            // 
            // btnCardRoomSwith
            // 
            this.btnCardRoomSwith.Font = new System.Drawing.Font("Microsoft Sans Serif", 15.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.btnCardRoomSwith.Location = new System.Drawing.Point(6, 6);
            this.btnCardRoomSwith.Name = "btnCardRoomSwith";
            this.btnCardRoomSwith.Size = new System.Drawing.Size(198, 60);
            this.btnCardRoomSwith.TabIndex = 0;
            this.btnCardRoomSwith.Text = "Koristi br. sobe";
            this.btnCardRoomSwith.UseVisualStyleBackColor = true;
            // 
            // lblRegisteredInfo
            // 
            this.lblRegisteredInfo.AutoSize = true;
            this.lblRegisteredInfo.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblRegisteredInfo.ForeColor = System.Drawing.SystemColors.Highlight;
            this.lblRegisteredInfo.Location = new System.Drawing.Point(262, 49);
            this.lblRegisteredInfo.Name = "lblRegisteredInfo";
            this.lblRegisteredInfo.Size = new System.Drawing.Size(96, 31);
            this.lblRegisteredInfo.TabIndex = 3;
            this.lblRegisteredInfo.Text = "0 od 0.";
            // 
            // lblSoba
            // 
            this.lblSoba.AutoSize = true;
            this.lblSoba.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblSoba.Location = new System.Drawing.Point(22, 102);
            this.lblSoba.Name = "lblSoba";
            this.lblSoba.Size = new System.Drawing.Size(76, 20);
            this.lblSoba.TabIndex = 200;
            this.lblSoba.Text = "Broj sobe";
            // 
            // txtSoba
            // 
            this.txtSoba.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtSoba.Location = new System.Drawing.Point(25, 125);
            this.txtSoba.Name = "txtSoba";
            this.txtSoba.Size = new System.Drawing.Size(153, 38);
            this.txtSoba.TabIndex = 0;
            this.txtSoba.TextChanged += new System.EventHandler(this.SobaEdited);
            this.txtSoba.Enter += new System.EventHandler(this.TextFieldFocusChanged);
            // 
            // lblReglbl
            // 
            this.lblReglbl.AutoSize = true;
            this.lblReglbl.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblReglbl.Location = new System.Drawing.Point(262, 18);
            this.lblReglbl.Name = "lblReglbl";
            this.lblReglbl.Size = new System.Drawing.Size(279, 31);
            this.lblReglbl.TabIndex = 2;
            this.lblReglbl.Text = "Registrovanih obroka:";
            // 
            // txtObrok
            // 
            this.txtObrok.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtObrok.Location = new System.Drawing.Point(25, 193);
            this.txtObrok.Name = "txtObrok";
            this.txtObrok.Size = new System.Drawing.Size(153, 38);
            this.txtObrok.TabIndex = 1;
            this.txtObrok.TextChanged += new System.EventHandler(this.txtObrok_TextChanged);
            this.txtObrok.Enter += new System.EventHandler(this.TextFieldFocusChanged);
            // 
            // lblObrok
            // 
            this.lblObrok.AutoSize = true;
            this.lblObrok.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblObrok.Location = new System.Drawing.Point(22, 176);
            this.lblObrok.Name = "lblObrok";
            this.lblObrok.Size = new System.Drawing.Size(90, 20);
            this.lblObrok.TabIndex = 201;
            this.lblObrok.Text = "Broj obroka";
            // 
            // View
            // 
            this.View.Controls.Add(this.dgvRegisteredGuests);
            this.View.Location = new System.Drawing.Point(4, 29);
            this.View.Name = "View";
            this.View.Padding = new System.Windows.Forms.Padding(3);
            this.View.Size = new System.Drawing.Size(668, 604);
            this.View.TabIndex = 1;
            this.View.Text = "Pregled registrovanih";
            this.View.UseVisualStyleBackColor = true;
            // 
            // dgvRegisteredGuests
            // 
            this.dgvRegisteredGuests.AllowUserToAddRows = false;
            this.dgvRegisteredGuests.AllowUserToDeleteRows = false;
            this.dgvRegisteredGuests.AutoGenerateColumns = false;
            this.dgvRegisteredGuests.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvRegisteredGuests.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.ROOMNO,
            this.RESERVATION,
            this.aDULTSDataGridViewTextBoxColumn1});
            this.dgvRegisteredGuests.DataSource = this.fiscalMiscBindingSource;
            this.dgvRegisteredGuests.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvRegisteredGuests.Location = new System.Drawing.Point(3, 3);
            this.dgvRegisteredGuests.Name = "dgvRegisteredGuests";
            this.dgvRegisteredGuests.ReadOnly = true;
            this.dgvRegisteredGuests.Size = new System.Drawing.Size(662, 598);
            this.dgvRegisteredGuests.TabIndex = 0;
            // 
            // ROOMNO
            // 
            this.ROOMNO.DataPropertyName = "ROOMNO";
            this.ROOMNO.Frozen = true;
            this.ROOMNO.HeaderText = "Soba";
            this.ROOMNO.Name = "ROOMNO";
            this.ROOMNO.ReadOnly = true;
            // 
            // RESERVATION
            // 
            this.RESERVATION.DataPropertyName = "RESERVATION";
            this.RESERVATION.HeaderText = "Gost";
            this.RESERVATION.AutoSizeMode = DataGridViewAutoSizeColumnMode.Fill;
            this.RESERVATION.Name = "RESERVATION";
            this.RESERVATION.ReadOnly = true;
            // 
            // aDULTSDataGridViewTextBoxColumn1
            // 
            this.aDULTSDataGridViewTextBoxColumn1.DataPropertyName = "ADULTS";
            this.aDULTSDataGridViewTextBoxColumn1.HeaderText = "Obroka";
            this.aDULTSDataGridViewTextBoxColumn1.Name = "aDULTSDataGridViewTextBoxColumn1";
            this.aDULTSDataGridViewTextBoxColumn1.ReadOnly = true;
            this.aDULTSDataGridViewTextBoxColumn1.Width = 70;
            // 
            // fiscalMiscBindingSource
            // 
            this.fiscalMiscBindingSource.DataSource = typeof(eFiscal.Shared.Models.FiscalMisc);
            // 
            // Packet
            // 
            this.Packet.Controls.Add(this.btnAddPersonal);
            this.Packet.Controls.Add(this.btnAddLunch);
            this.Packet.Controls.Add(this.txtGroupMeals);
            this.Packet.Controls.Add(this.label3);
            this.Packet.Controls.Add(this.txtLunchPackets);
            this.Packet.Controls.Add(this.txtPersonalMeals);
            this.Packet.Controls.Add(this.label4);
            this.Packet.Location = new System.Drawing.Point(4, 29);
            this.Packet.Name = "Packet";
            this.Packet.Padding = new System.Windows.Forms.Padding(3);
            this.Packet.Size = new System.Drawing.Size(668, 604);
            this.Packet.TabIndex = 2;
            this.Packet.Text = "Ishrana grupa";
            this.Packet.UseVisualStyleBackColor = true;
            this.Packet.TextChanged += new System.EventHandler(this.txtPersonalMeals_TextChanged);
            // 
            // btnAddPersonal
            // 
            this.btnAddPersonal.Location = new System.Drawing.Point(300, 117);
            this.btnAddPersonal.Name = "btnAddPersonal";
            this.btnAddPersonal.Size = new System.Drawing.Size(123, 38);
            this.btnAddPersonal.TabIndex = 208;
            this.btnAddPersonal.Text = "Dodaj";
            this.btnAddPersonal.UseVisualStyleBackColor = true;
            this.btnAddPersonal.Click += new System.EventHandler(this.AddPersonalMeal);
            // 
            // btnAddLunch
            // 
            this.btnAddLunch.Location = new System.Drawing.Point(300, 43);
            this.btnAddLunch.Name = "btnAddLunch";
            this.btnAddLunch.Size = new System.Drawing.Size(123, 38);
            this.btnAddLunch.TabIndex = 207;
            this.btnAddLunch.Text = "Dodaj";
            this.btnAddLunch.UseVisualStyleBackColor = true;
            this.btnAddLunch.Click += new System.EventHandler(this.AddLunchPacket);
            // 
            // txtGroupMeals
            // 
            this.txtGroupMeals.AutoSize = true;
            this.txtGroupMeals.Location = new System.Drawing.Point(21, 185);
            this.txtGroupMeals.Name = "txtGroupMeals";
            this.txtGroupMeals.Size = new System.Drawing.Size(0, 20);
            this.txtGroupMeals.TabIndex = 206;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label3.Location = new System.Drawing.Point(17, 20);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(88, 20);
            this.label3.TabIndex = 204;
            this.label3.Text = "Lanč paket";
            // 
            // txtLunchPackets
            // 
            this.txtLunchPackets.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtLunchPackets.Location = new System.Drawing.Point(21, 43);
            this.txtLunchPackets.Name = "txtLunchPackets";
            this.txtLunchPackets.Size = new System.Drawing.Size(229, 38);
            this.txtLunchPackets.TabIndex = 202;
            this.txtLunchPackets.TextChanged += new System.EventHandler(this.LunchPacket);
            this.txtLunchPackets.Enter += new System.EventHandler(this.TextFieldFocusChanged);
            // 
            // txtPersonalMeals
            // 
            this.txtPersonalMeals.Font = new System.Drawing.Font("Microsoft Sans Serif", 20.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.txtPersonalMeals.Location = new System.Drawing.Point(21, 117);
            this.txtPersonalMeals.Name = "txtPersonalMeals";
            this.txtPersonalMeals.Size = new System.Drawing.Size(229, 38);
            this.txtPersonalMeals.TabIndex = 203;
            this.txtPersonalMeals.TextChanged += new System.EventHandler(this.txtPersonalMeals_TextChanged);
            this.txtPersonalMeals.Enter += new System.EventHandler(this.TextFieldFocusChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label4.Location = new System.Drawing.Point(17, 94);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(145, 20);
            this.label4.TabIndex = 205;
            this.label4.Text = "Personalna ishrana";
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.Color.LightGray;
            this.panel1.Controls.Add(this.btnClear);
            this.panel1.Controls.Add(this.btn9);
            this.panel1.Controls.Add(this.btn6);
            this.panel1.Controls.Add(this.btn3);
            this.panel1.Controls.Add(this.btn0);
            this.panel1.Controls.Add(this.btn8);
            this.panel1.Controls.Add(this.btn5);
            this.panel1.Controls.Add(this.btn2);
            this.panel1.Controls.Add(this.btnDelete);
            this.panel1.Controls.Add(this.btn7);
            this.panel1.Controls.Add(this.btn4);
            this.panel1.Controls.Add(this.btn1);
            this.panel1.Location = new System.Drawing.Point(11, 10);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(294, 387);
            this.panel1.TabIndex = 11;
            // 
            // btnClear
            // 
            this.btnClear.BackColor = System.Drawing.Color.IndianRed;
            this.btnClear.Location = new System.Drawing.Point(199, 290);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(83, 87);
            this.btnClear.TabIndex = 11;
            this.btnClear.Text = "C";
            this.btnClear.UseVisualStyleBackColor = false;
            this.btnClear.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btn9
            // 
            this.btn9.BackColor = System.Drawing.Color.White;
            this.btn9.Location = new System.Drawing.Point(199, 197);
            this.btn9.Name = "btn9";
            this.btn9.Size = new System.Drawing.Size(83, 87);
            this.btn9.TabIndex = 10;
            this.btn9.Text = "9";
            this.btn9.UseVisualStyleBackColor = false;
            this.btn9.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btn6
            // 
            this.btn6.BackColor = System.Drawing.Color.White;
            this.btn6.Location = new System.Drawing.Point(199, 104);
            this.btn6.Name = "btn6";
            this.btn6.Size = new System.Drawing.Size(83, 87);
            this.btn6.TabIndex = 9;
            this.btn6.Text = "6";
            this.btn6.UseVisualStyleBackColor = false;
            this.btn6.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btn3
            // 
            this.btn3.BackColor = System.Drawing.Color.White;
            this.btn3.Location = new System.Drawing.Point(199, 11);
            this.btn3.Name = "btn3";
            this.btn3.Size = new System.Drawing.Size(83, 87);
            this.btn3.TabIndex = 8;
            this.btn3.Text = "3";
            this.btn3.UseVisualStyleBackColor = false;
            this.btn3.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btn0
            // 
            this.btn0.BackColor = System.Drawing.Color.White;
            this.btn0.Location = new System.Drawing.Point(105, 290);
            this.btn0.Name = "btn0";
            this.btn0.Size = new System.Drawing.Size(83, 87);
            this.btn0.TabIndex = 7;
            this.btn0.Text = "0";
            this.btn0.UseVisualStyleBackColor = false;
            this.btn0.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btn8
            // 
            this.btn8.BackColor = System.Drawing.Color.White;
            this.btn8.Location = new System.Drawing.Point(105, 197);
            this.btn8.Name = "btn8";
            this.btn8.Size = new System.Drawing.Size(83, 87);
            this.btn8.TabIndex = 6;
            this.btn8.Text = "8";
            this.btn8.UseVisualStyleBackColor = false;
            this.btn8.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btn5
            // 
            this.btn5.BackColor = System.Drawing.Color.White;
            this.btn5.Location = new System.Drawing.Point(105, 104);
            this.btn5.Name = "btn5";
            this.btn5.Size = new System.Drawing.Size(83, 87);
            this.btn5.TabIndex = 5;
            this.btn5.Text = "5";
            this.btn5.UseVisualStyleBackColor = false;
            this.btn5.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btn2
            // 
            this.btn2.BackColor = System.Drawing.Color.White;
            this.btn2.Location = new System.Drawing.Point(105, 11);
            this.btn2.Name = "btn2";
            this.btn2.Size = new System.Drawing.Size(83, 87);
            this.btn2.TabIndex = 4;
            this.btn2.Text = "2";
            this.btn2.UseVisualStyleBackColor = false;
            this.btn2.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btnDelete
            // 
            this.btnDelete.BackColor = System.Drawing.Color.White;
            this.btnDelete.Location = new System.Drawing.Point(12, 290);
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(83, 87);
            this.btnDelete.TabIndex = 3;
            this.btnDelete.Text = "Del.";
            this.btnDelete.UseVisualStyleBackColor = false;
            this.btnDelete.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btn7
            // 
            this.btn7.BackColor = System.Drawing.Color.White;
            this.btn7.Location = new System.Drawing.Point(12, 197);
            this.btn7.Name = "btn7";
            this.btn7.Size = new System.Drawing.Size(83, 87);
            this.btn7.TabIndex = 2;
            this.btn7.Text = "7";
            this.btn7.UseVisualStyleBackColor = false;
            this.btn7.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btn4
            // 
            this.btn4.BackColor = System.Drawing.Color.White;
            this.btn4.Location = new System.Drawing.Point(12, 104);
            this.btn4.Name = "btn4";
            this.btn4.Size = new System.Drawing.Size(83, 87);
            this.btn4.TabIndex = 1;
            this.btn4.Text = "4";
            this.btn4.UseVisualStyleBackColor = false;
            this.btn4.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // btn1
            // 
            this.btn1.BackColor = System.Drawing.Color.White;
            this.btn1.Location = new System.Drawing.Point(12, 11);
            this.btn1.Name = "btn1";
            this.btn1.Size = new System.Drawing.Size(83, 87);
            this.btn1.TabIndex = 0;
            this.btn1.Text = "1";
            this.btn1.UseVisualStyleBackColor = false;
            this.btn1.Click += new System.EventHandler(this.ButtonPressed);
            // 
            // tabGosti
            // 
            this.tabGosti.Controls.Add(this.dgvMeals);
            this.tabGosti.Font = new System.Drawing.Font("Microsoft Sans Serif", 14.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.tabGosti.Location = new System.Drawing.Point(4, 40);
            this.tabGosti.Name = "tabGosti";
            this.tabGosti.Padding = new System.Windows.Forms.Padding(3);
            this.tabGosti.Size = new System.Drawing.Size(996, 650);
            this.tabGosti.TabIndex = 2;
            this.tabGosti.Text = "Očekivani gosti";
            this.tabGosti.UseVisualStyleBackColor = true;
            // 
            // dgvMeals
            // 
            this.dgvMeals.AllowUserToAddRows = false;
            this.dgvMeals.AllowUserToDeleteRows = false;
            this.dgvMeals.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.dgvMeals.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.BrojSobe,
            this.GuestName,
            this.Meal,
            this.Adults,
            this.Kids});
            this.dgvMeals.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvMeals.Location = new System.Drawing.Point(3, 3);
            this.dgvMeals.Name = "dgvMeals";
            this.dgvMeals.ReadOnly = true;
            this.dgvMeals.Size = new System.Drawing.Size(990, 644);
            this.dgvMeals.TabIndex = 0;
            // 
            // BrojSobe
            // 
            this.BrojSobe.HeaderText = "Soba";
            this.BrojSobe.Name = "BrojSobe";
            this.BrojSobe.ReadOnly = true;
            // 
            // GuestName
            // 
            this.GuestName.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.GuestName.HeaderText = "Ime i prezime";
            this.GuestName.Name = "GuestName";
            this.GuestName.ReadOnly = true;
            // 
            // Meal
            // 
            this.Meal.HeaderText = "Obrok";
            this.Meal.Name = "Meal";
            this.Meal.ReadOnly = true;
            // 
            // Adults
            // 
            this.Adults.HeaderText = "Odrasli";
            this.Adults.Name = "Adults";
            this.Adults.ReadOnly = true;
            // 
            // Kids
            // 
            this.Kids.HeaderText = "Djeca";
            this.Kids.Name = "Kids";
            this.Kids.ReadOnly = true;
            // 
            // appBindingSource
            // 
            this.appBindingSource.DataSource = typeof(eFiscal.Shared.Models.App);
            // 
            // rOOMNODataGridViewTextBoxColumn
            // 
            this.rOOMNODataGridViewTextBoxColumn.DataPropertyName = "ROOM_NO";
            dataGridViewCellStyle1.Alignment = System.Windows.Forms.DataGridViewContentAlignment.MiddleLeft;
            this.rOOMNODataGridViewTextBoxColumn.DefaultCellStyle = dataGridViewCellStyle1;
            this.rOOMNODataGridViewTextBoxColumn.HeaderText = "Soba";
            this.rOOMNODataGridViewTextBoxColumn.Name = "rOOMNODataGridViewTextBoxColumn";
            this.rOOMNODataGridViewTextBoxColumn.ReadOnly = true;
            this.rOOMNODataGridViewTextBoxColumn.Resizable = System.Windows.Forms.DataGridViewTriState.False;
            // 
            // gUESTNAMEDataGridViewTextBoxColumn
            // 
            this.gUESTNAMEDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.gUESTNAMEDataGridViewTextBoxColumn.DataPropertyName = "GUEST_NAME";
            this.gUESTNAMEDataGridViewTextBoxColumn.HeaderText = "Ime gosta";
            this.gUESTNAMEDataGridViewTextBoxColumn.Name = "gUESTNAMEDataGridViewTextBoxColumn";
            this.gUESTNAMEDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // aDULTSDataGridViewTextBoxColumn
            // 
            this.aDULTSDataGridViewTextBoxColumn.DataPropertyName = "ADULTS";
            this.aDULTSDataGridViewTextBoxColumn.HeaderText = "Odraslih";
            this.aDULTSDataGridViewTextBoxColumn.Name = "aDULTSDataGridViewTextBoxColumn";
            this.aDULTSDataGridViewTextBoxColumn.ReadOnly = true;
            this.aDULTSDataGridViewTextBoxColumn.Width = 70;
            // 
            // cH212DataGridViewTextBoxColumn
            // 
            this.cH212DataGridViewTextBoxColumn.DataPropertyName = "CH_212";
            this.cH212DataGridViewTextBoxColumn.HeaderText = "Djece";
            this.cH212DataGridViewTextBoxColumn.Name = "cH212DataGridViewTextBoxColumn";
            this.cH212DataGridViewTextBoxColumn.ReadOnly = true;
            this.cH212DataGridViewTextBoxColumn.Width = 60;
            // 
            // DEPARTURE
            // 
            this.DEPARTURE.DataPropertyName = "DEPARTURE";
            this.DEPARTURE.HeaderText = "DEPARTURE";
            this.DEPARTURE.Name = "DEPARTURE";
            this.DEPARTURE.ReadOnly = true;
            this.DEPARTURE.Visible = false;
            // 
            // RegisterMeal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1008, 698);
            this.Controls.Add(this.Registracija);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Name = "RegisterMeal";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Registracija obroka";

            this.Registracija.ResumeLayout(false);
            this.tabSmjena.ResumeLayout(false);
            this.tabSmjena.PerformLayout();
            this.tabObroci.ResumeLayout(false);
            this.tabObroci.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.tabControl1.ResumeLayout(false);
            this.Registration.ResumeLayout(false);
            this.Registration.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.dgvGuestsInRoom)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.mealPlanBindingSource)).EndInit();
            this.View.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvRegisteredGuests)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fiscalMiscBindingSource)).EndInit();
            this.Packet.ResumeLayout(false);
            this.Packet.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.tabGosti.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.dgvMeals)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.appBindingSource)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private TabControl Registracija;
        private TabPage tabSmjena;
        private ComboBox cmbPeriod;
        private Button btnClose;
        private Button btnEndShift;
        private TabPage tabObroci;
        private Label lblObrok;
        private TextBox txtObrok;
        private Label lblSoba;
        private TextBox txtSoba;
        private TabPage tabGosti;
        private DataGridView dgvMeals;
        private BindingSource appBindingSource;
        private DataGridViewTextBoxColumn BrojSobe;
        private DataGridViewTextBoxColumn GuestName;
        private DataGridViewTextBoxColumn Meal;
        private DataGridViewTextBoxColumn Adults;
        private DataGridViewTextBoxColumn Kids;
        private Panel panel1;
        private Button btnClear;
        private Button btn9;
        private Button btn6;
        private Button btn3;
        private Button btn0;
        private Button btn8;
        private Button btn5;
        private Button btn2;
        private Button btnDelete;
        private Button btn7;
        private Button btn4;
        private Button btn1;
        private Label lblShiftNotOpen;
        private Button btnStartShift;
        private Label lblShiftInfo;
        private Panel panel2;
        private TabControl tabControl1;
        private TabPage Registration;
        private DataGridView dgvGuestsInRoom;
        private BindingSource mealPlanBindingSource;
        private Label lblRegisteredInfo;
        private Label lblReglbl;
        private Button btnCardRoomSwith;
        private TabPage View;
        private DataGridView dgvRegisteredGuests;
        private TabPage Packet;
        private BindingSource fiscalMiscBindingSource;
        private DataGridViewTextBoxColumn ROOMNO;
        private DataGridViewTextBoxColumn RESERVATION;
        private DataGridViewTextBoxColumn aDULTSDataGridViewTextBoxColumn1;
        private Label label3;
        private TextBox txtLunchPackets;
        private TextBox txtPersonalMeals;
        private Label label4;
        private Label lblShiftInfoRegistration;
        private Label lblInfo;
        private Label txtGroupMeals;
        private Button btnRefreshData;
        private Button btnAddPersonal;
        private Button btnAddLunch;
        private DataGridViewTextBoxColumn rOOMNODataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn gUESTNAMEDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn aDULTSDataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn cH212DataGridViewTextBoxColumn;
        private DataGridViewTextBoxColumn DEPARTURE;
    }
}
