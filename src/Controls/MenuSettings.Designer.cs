namespace eFiscalTray.Controls
{
    partial class MenuSettings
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
            this.gbxMenu = new System.Windows.Forms.GroupBox();
            this.rbteBar = new System.Windows.Forms.RadioButton();
            this.rbtRudo = new System.Windows.Forms.RadioButton();
            this.rbtQUASANIX = new System.Windows.Forms.RadioButton();
            this.rbtSpasoft = new System.Windows.Forms.RadioButton();
            this.rbtFidelio = new System.Windows.Forms.RadioButton();
            this.rbtOpera = new System.Windows.Forms.RadioButton();
            this.rbtMicros = new System.Windows.Forms.RadioButton();
            this.cbxMaloprodaja = new System.Windows.Forms.CheckBox();
            this.cbxVeleprodaja = new System.Windows.Forms.CheckBox();
            this.gbxMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxMenu
            // 
            this.gbxMenu.Controls.Add(this.cbxVeleprodaja);
            this.gbxMenu.Controls.Add(this.cbxMaloprodaja);
            this.gbxMenu.Controls.Add(this.rbteBar);
            this.gbxMenu.Controls.Add(this.rbtRudo);
            this.gbxMenu.Controls.Add(this.rbtQUASANIX);
            this.gbxMenu.Controls.Add(this.rbtSpasoft);
            this.gbxMenu.Controls.Add(this.rbtFidelio);
            this.gbxMenu.Controls.Add(this.rbtOpera);
            this.gbxMenu.Controls.Add(this.rbtMicros);
            this.gbxMenu.Location = new System.Drawing.Point(4, 13);
            this.gbxMenu.Name = "gbxMenu";
            this.gbxMenu.Size = new System.Drawing.Size(233, 311);
            this.gbxMenu.TabIndex = 0;
            this.gbxMenu.TabStop = false;
            this.gbxMenu.Text = "Podešavanja aplikacije";
            // 
            // rbteBar
            // 
            this.rbteBar.AutoSize = true;
            this.rbteBar.Location = new System.Drawing.Point(22, 101);
            this.rbteBar.Name = "rbteBar";
            this.rbteBar.Size = new System.Drawing.Size(47, 17);
            this.rbteBar.TabIndex = 6;
            this.rbteBar.TabStop = true;
            this.rbteBar.Text = "eBar";
            this.rbteBar.UseVisualStyleBackColor = true;
            // 
            // rbtRudo
            // 
            this.rbtRudo.AutoSize = true;
            this.rbtRudo.Location = new System.Drawing.Point(22, 170);
            this.rbtRudo.Name = "rbtRudo";
            this.rbtRudo.Size = new System.Drawing.Size(51, 17);
            this.rbtRudo.TabIndex = 5;
            this.rbtRudo.TabStop = true;
            this.rbtRudo.Text = "Rudo";
            this.rbtRudo.UseVisualStyleBackColor = true;
            this.rbtRudo.Visible = false;
            // 
            // rbtQUASANIX
            // 
            this.rbtQUASANIX.AutoSize = true;
            this.rbtQUASANIX.Location = new System.Drawing.Point(22, 147);
            this.rbtQUASANIX.Name = "rbtQUASANIX";
            this.rbtQUASANIX.Size = new System.Drawing.Size(48, 17);
            this.rbtQUASANIX.TabIndex = 4;
            this.rbtQUASANIX.TabStop = true;
            this.rbtQUASANIX.Text = "QUASANIX";
            this.rbtQUASANIX.UseVisualStyleBackColor = true;
            // 
            // rbtSpasoft
            // 
            this.rbtSpasoft.AutoSize = true;
            this.rbtSpasoft.Location = new System.Drawing.Point(22, 124);
            this.rbtSpasoft.Name = "rbtSpasoft";
            this.rbtSpasoft.Size = new System.Drawing.Size(61, 17);
            this.rbtSpasoft.TabIndex = 3;
            this.rbtSpasoft.TabStop = true;
            this.rbtSpasoft.Text = "Spasoft";
            this.rbtSpasoft.UseVisualStyleBackColor = true;
            // 
            // rbtFidelio
            // 
            this.rbtFidelio.AutoSize = true;
            this.rbtFidelio.Location = new System.Drawing.Point(22, 78);
            this.rbtFidelio.Name = "rbtFidelio";
            this.rbtFidelio.Size = new System.Drawing.Size(55, 17);
            this.rbtFidelio.TabIndex = 2;
            this.rbtFidelio.TabStop = true;
            this.rbtFidelio.Text = "Fidelio";
            this.rbtFidelio.UseVisualStyleBackColor = true;
            // 
            // rbtOpera
            // 
            this.rbtOpera.AutoSize = true;
            this.rbtOpera.Location = new System.Drawing.Point(22, 55);
            this.rbtOpera.Name = "rbtOpera";
            this.rbtOpera.Size = new System.Drawing.Size(54, 17);
            this.rbtOpera.TabIndex = 1;
            this.rbtOpera.TabStop = true;
            this.rbtOpera.Text = "Opera";
            this.rbtOpera.UseVisualStyleBackColor = true;
            // 
            // rbtMicros
            // 
            this.rbtMicros.AutoSize = true;
            this.rbtMicros.Location = new System.Drawing.Point(22, 32);
            this.rbtMicros.Name = "rbtMicros";
            this.rbtMicros.Size = new System.Drawing.Size(56, 17);
            this.rbtMicros.TabIndex = 0;
            this.rbtMicros.TabStop = true;
            this.rbtMicros.Text = "Micros";
            this.rbtMicros.UseVisualStyleBackColor = true;
            // 
            // cbxMaloprodaja
            // 
            this.cbxMaloprodaja.AutoSize = true;
            this.cbxMaloprodaja.Location = new System.Drawing.Point(22, 211);
            this.cbxMaloprodaja.Name = "cbxMaloprodaja";
            this.cbxMaloprodaja.Size = new System.Drawing.Size(84, 17);
            this.cbxMaloprodaja.TabIndex = 7;
            this.cbxMaloprodaja.Text = "Maloprodaja";
            this.cbxMaloprodaja.UseVisualStyleBackColor = true;
            // 
            // cbxVeleprodaja
            // 
            this.cbxVeleprodaja.AutoSize = true;
            this.cbxVeleprodaja.Location = new System.Drawing.Point(22, 234);
            this.cbxVeleprodaja.Name = "cbxVeleprodaja";
            this.cbxVeleprodaja.Size = new System.Drawing.Size(82, 17);
            this.cbxVeleprodaja.TabIndex = 8;
            this.cbxVeleprodaja.Text = "Veleprodaja";
            this.cbxVeleprodaja.UseVisualStyleBackColor = true;
            // 
            // MenuSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbxMenu);
            this.Name = "MenuSettings";
            this.Size = new System.Drawing.Size(240, 327);
            this.gbxMenu.ResumeLayout(false);
            this.gbxMenu.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox gbxMenu;
        public System.Windows.Forms.RadioButton rbtOpera;
        public System.Windows.Forms.RadioButton rbtMicros;
        public System.Windows.Forms.RadioButton rbtFidelio;
        public System.Windows.Forms.RadioButton rbteBar;
        public System.Windows.Forms.RadioButton rbtQUASANIX;
        public System.Windows.Forms.RadioButton rbtSpasoft;
        public System.Windows.Forms.RadioButton rbtRudo;
        public System.Windows.Forms.CheckBox cbxVeleprodaja;
        public System.Windows.Forms.CheckBox cbxMaloprodaja;
    }
}
