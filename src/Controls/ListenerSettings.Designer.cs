namespace eFiscalTray.Controls
{
    partial class ListenerSettings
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
            this.gbxListener = new System.Windows.Forms.GroupBox();
            this.txtListenerRunning = new System.Windows.Forms.TextBox();
            this.lblPort = new System.Windows.Forms.Label();
            this.txtPort = new System.Windows.Forms.TextBox();
            this.gbxListener.SuspendLayout();
            this.SuspendLayout();
            // 
            // gbxListener
            // 
            this.gbxListener.Controls.Add(this.txtListenerRunning);
            this.gbxListener.Controls.Add(this.lblPort);
            this.gbxListener.Controls.Add(this.txtPort);
            this.gbxListener.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.gbxListener.Location = new System.Drawing.Point(5, 5);
            this.gbxListener.Margin = new System.Windows.Forms.Padding(4);
            this.gbxListener.Name = "gbxListener";
            this.gbxListener.Padding = new System.Windows.Forms.Padding(4);
            this.gbxListener.Size = new System.Drawing.Size(361, 105);
            this.gbxListener.TabIndex = 0;
            this.gbxListener.TabStop = false;
            this.gbxListener.Text = "Listener";
            // 
            // txtListenerRunning
            // 
            this.txtListenerRunning.Location = new System.Drawing.Point(313, 23);
            this.txtListenerRunning.Name = "txtListenerRunning";
            this.txtListenerRunning.ReadOnly = true;
            this.txtListenerRunning.Size = new System.Drawing.Size(24, 23);
            this.txtListenerRunning.TabIndex = 4;
            // 
            // lblPort
            // 
            this.lblPort.AutoSize = true;
            this.lblPort.Location = new System.Drawing.Point(8, 27);
            this.lblPort.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblPort.Name = "lblPort";
            this.lblPort.Size = new System.Drawing.Size(38, 17);
            this.lblPort.TabIndex = 3;
            this.lblPort.Text = "Port:";
            // 
            // txtPort
            // 
            this.txtPort.Location = new System.Drawing.Point(9, 53);
            this.txtPort.Margin = new System.Windows.Forms.Padding(4);
            this.txtPort.Name = "txtPort";
            this.txtPort.Size = new System.Drawing.Size(328, 23);
            this.txtPort.TabIndex = 2;
            // 
            // ListenerSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 17F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.gbxListener);
            this.Font = new System.Drawing.Font("Microsoft Sans Serif", 10.25F);
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "ListenerSettings";
            this.Size = new System.Drawing.Size(380, 135);
            this.gbxListener.ResumeLayout(false);
            this.gbxListener.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.GroupBox gbxListener;
        private System.Windows.Forms.Label lblPort;
        public System.Windows.Forms.TextBox txtPort;
        public System.Windows.Forms.TextBox txtListenerRunning;
    }
}
