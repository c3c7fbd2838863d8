namespace eFiscalTray
{
    partial class NefiskalizovaniRacuni2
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
            this.components = new System.ComponentModel.Container();
            this.fiscalRequestBindingSource = new System.Windows.Forms.BindingSource(this.components);
            this.FiscalizeRows = new System.Windows.Forms.Button();
            this.checkAll = new System.Windows.Forms.Button();
            this.unfiscalizedChecksDGV = new System.Windows.Forms.DataGridView();
            this.fiscalRequestBindingSource1 = new System.Windows.Forms.BindingSource(this.components);
            this.label1 = new System.Windows.Forms.Label();
            this.oRGJEDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dATUMRACUNADataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eRRORDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Oznaci = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.rEQUESTDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rEVDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.iKOFDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.uSERNAMEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.gROUPCODEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tABLENUMBERDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sTORNOREFDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.iNDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.iDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.oRGDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.iNVNODataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.oRGJEDCODEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eNUDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.eNUCODEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.hOTELCODEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dATUMDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rEQUESTTYPEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rEQUESTUUIDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rESPONSEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.rESPONSEUUIDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.aMOUNTDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cASHDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.nONCASHDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tCRDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fICDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fCDCDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sTATUSDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.fISCALIZEDDataGridViewCheckBoxColumn = new System.Windows.Forms.DataGridViewCheckBoxColumn();
            this.sUMMARIZEDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.iNVTYPEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tAXADataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tAXBDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tAXCDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tAXDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tAXABASEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tAXBBASEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tAXCBASEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tAXDBASEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tAXEXEMPTDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.tAXNONVATDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.oRDERSDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pRINTEDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sUMMARYREFDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.vOIDEDDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.cORRECTIVEREFDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pAYMENTCASHDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pAYMENTCCDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pAYMENTVIRMANDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pAYMENTADVANCEDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.pAYMENTOTHERDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.dISCOUNTDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.sUBSEQUENTDataGridViewTextBoxColumn = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.fiscalRequestBindingSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.unfiscalizedChecksDGV)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fiscalRequestBindingSource1)).BeginInit();
            this.SuspendLayout();
            // 
            // fiscalRequestBindingSource
            // 
            this.fiscalRequestBindingSource.DataSource = typeof(eFiscal.Shared.Models.FiscalRequest);
            // 
            // FiscalizeRows
            // 
            this.FiscalizeRows.Location = new System.Drawing.Point(574, 467);
            this.FiscalizeRows.Name = "FiscalizeRows";
            this.FiscalizeRows.Size = new System.Drawing.Size(214, 36);
            this.FiscalizeRows.TabIndex = 1;
            this.FiscalizeRows.Text = "Fiskalizuj označene";
            this.FiscalizeRows.UseVisualStyleBackColor = true;
            this.FiscalizeRows.Click += new System.EventHandler(this.FiscalizeRows_Click);
            // 
            // checkAll
            // 
            this.checkAll.Location = new System.Drawing.Point(12, 467);
            this.checkAll.Name = "checkAll";
            this.checkAll.Size = new System.Drawing.Size(185, 36);
            this.checkAll.TabIndex = 2;
            this.checkAll.Text = "Označi sve";
            this.checkAll.UseVisualStyleBackColor = true;
            this.checkAll.Click += new System.EventHandler(this.checkAll_Click);
            // 
            // unfiscalizedChecksDGV
            // 
            this.unfiscalizedChecksDGV.AllowUserToAddRows = false;
            this.unfiscalizedChecksDGV.AllowUserToDeleteRows = false;
            this.unfiscalizedChecksDGV.AutoGenerateColumns = false;
            this.unfiscalizedChecksDGV.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.unfiscalizedChecksDGV.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.oRGJEDDataGridViewTextBoxColumn,
            this.dATUMRACUNADataGridViewTextBoxColumn,
            this.eRRORDataGridViewTextBoxColumn,
            this.Oznaci,
            this.rEQUESTDataGridViewTextBoxColumn,
            this.rEVDataGridViewTextBoxColumn,
            this.iKOFDataGridViewTextBoxColumn,
            this.uSERNAMEDataGridViewTextBoxColumn,
            this.gROUPCODEDataGridViewTextBoxColumn,
            this.tABLENUMBERDataGridViewTextBoxColumn,
            this.sTORNOREFDataGridViewTextBoxColumn,
            this.iNDDataGridViewTextBoxColumn,
            this.iDDataGridViewTextBoxColumn,
            this.oRGDataGridViewTextBoxColumn,
            this.iNVNODataGridViewTextBoxColumn,
            this.oRGJEDCODEDataGridViewTextBoxColumn,
            this.eNUDataGridViewTextBoxColumn,
            this.eNUCODEDataGridViewTextBoxColumn,
            this.hOTELCODEDataGridViewTextBoxColumn,
            this.dATUMDataGridViewTextBoxColumn,
            this.rEQUESTTYPEDataGridViewTextBoxColumn,
            this.rEQUESTUUIDDataGridViewTextBoxColumn,
            this.rESPONSEDataGridViewTextBoxColumn,
            this.rESPONSEUUIDDataGridViewTextBoxColumn,
            this.aMOUNTDataGridViewTextBoxColumn,
            this.cASHDataGridViewTextBoxColumn,
            this.nONCASHDataGridViewTextBoxColumn,
            this.tCRDataGridViewTextBoxColumn,
            this.fICDataGridViewTextBoxColumn,
            this.fCDCDataGridViewTextBoxColumn,
            this.sTATUSDataGridViewTextBoxColumn,
            this.fISCALIZEDDataGridViewCheckBoxColumn,
            this.sUMMARIZEDDataGridViewTextBoxColumn,
            this.iNVTYPEDataGridViewTextBoxColumn,
            this.tAXADataGridViewTextBoxColumn,
            this.tAXBDataGridViewTextBoxColumn,
            this.tAXCDataGridViewTextBoxColumn,
            this.tAXDDataGridViewTextBoxColumn,
            this.tAXABASEDataGridViewTextBoxColumn,
            this.tAXBBASEDataGridViewTextBoxColumn,
            this.tAXCBASEDataGridViewTextBoxColumn,
            this.tAXDBASEDataGridViewTextBoxColumn,
            this.tAXEXEMPTDataGridViewTextBoxColumn,
            this.tAXNONVATDataGridViewTextBoxColumn,
            this.oRDERSDataGridViewTextBoxColumn,
            this.pRINTEDDataGridViewTextBoxColumn,
            this.sUMMARYREFDataGridViewTextBoxColumn,
            this.vOIDEDDataGridViewTextBoxColumn,
            this.cORRECTIVEREFDataGridViewTextBoxColumn,
            this.pAYMENTCASHDataGridViewTextBoxColumn,
            this.pAYMENTCCDataGridViewTextBoxColumn,
            this.pAYMENTVIRMANDataGridViewTextBoxColumn,
            this.pAYMENTADVANCEDataGridViewTextBoxColumn,
            this.pAYMENTOTHERDataGridViewTextBoxColumn,
            this.dISCOUNTDataGridViewTextBoxColumn,
            this.sUBSEQUENTDataGridViewTextBoxColumn});
            this.unfiscalizedChecksDGV.DataSource = this.fiscalRequestBindingSource1;
            this.unfiscalizedChecksDGV.EditMode = System.Windows.Forms.DataGridViewEditMode.EditOnKeystroke;
            this.unfiscalizedChecksDGV.Location = new System.Drawing.Point(12, 60);
            this.unfiscalizedChecksDGV.Name = "unfiscalizedChecksDGV";
            this.unfiscalizedChecksDGV.Size = new System.Drawing.Size(776, 401);
            this.unfiscalizedChecksDGV.TabIndex = 3;
            // 
            // fiscalRequestBindingSource1
            // 
            this.fiscalRequestBindingSource1.DataSource = typeof(eFiscal.Shared.Models.FiscalRequest);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 15F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.label1.Location = new System.Drawing.Point(12, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(200, 25);
            this.label1.TabIndex = 4;
            this.label1.Text = "Nefiskalizovani računi";
            // 
            // oRGJEDDataGridViewTextBoxColumn
            // 
            this.oRGJEDDataGridViewTextBoxColumn.DataPropertyName = "ORGJED";
            this.oRGJEDDataGridViewTextBoxColumn.HeaderText = "Broj računa";
            this.oRGJEDDataGridViewTextBoxColumn.Name = "oRGJEDDataGridViewTextBoxColumn";
            this.oRGJEDDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // dATUMRACUNADataGridViewTextBoxColumn
            // 
            this.dATUMRACUNADataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.AllCells;
            this.dATUMRACUNADataGridViewTextBoxColumn.DataPropertyName = "DATUM_RACUNA";
            this.dATUMRACUNADataGridViewTextBoxColumn.HeaderText = "Datum računa";
            this.dATUMRACUNADataGridViewTextBoxColumn.Name = "dATUMRACUNADataGridViewTextBoxColumn";
            this.dATUMRACUNADataGridViewTextBoxColumn.ReadOnly = true;
            this.dATUMRACUNADataGridViewTextBoxColumn.Width = 99;
            // 
            // eRRORDataGridViewTextBoxColumn
            // 
            this.eRRORDataGridViewTextBoxColumn.AutoSizeMode = System.Windows.Forms.DataGridViewAutoSizeColumnMode.Fill;
            this.eRRORDataGridViewTextBoxColumn.DataPropertyName = "ERROR";
            this.eRRORDataGridViewTextBoxColumn.HeaderText = "Greška";
            this.eRRORDataGridViewTextBoxColumn.Name = "eRRORDataGridViewTextBoxColumn";
            this.eRRORDataGridViewTextBoxColumn.ReadOnly = true;
            // 
            // Oznaci
            // 
            this.Oznaci.HeaderText = "Označi";
            this.Oznaci.Name = "Oznaci";
            this.Oznaci.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            // 
            // rEQUESTDataGridViewTextBoxColumn
            // 
            this.rEQUESTDataGridViewTextBoxColumn.DataPropertyName = "REQUEST";
            this.rEQUESTDataGridViewTextBoxColumn.HeaderText = "REQUEST";
            this.rEQUESTDataGridViewTextBoxColumn.Name = "rEQUESTDataGridViewTextBoxColumn";
            this.rEQUESTDataGridViewTextBoxColumn.Visible = false;
            // 
            // rEVDataGridViewTextBoxColumn
            // 
            this.rEVDataGridViewTextBoxColumn.DataPropertyName = "REV";
            this.rEVDataGridViewTextBoxColumn.HeaderText = "REV";
            this.rEVDataGridViewTextBoxColumn.Name = "rEVDataGridViewTextBoxColumn";
            this.rEVDataGridViewTextBoxColumn.Visible = false;
            // 
            // iKOFDataGridViewTextBoxColumn
            // 
            this.iKOFDataGridViewTextBoxColumn.DataPropertyName = "IKOF";
            this.iKOFDataGridViewTextBoxColumn.HeaderText = "IKOF";
            this.iKOFDataGridViewTextBoxColumn.Name = "iKOFDataGridViewTextBoxColumn";
            this.iKOFDataGridViewTextBoxColumn.Visible = false;
            // 
            // uSERNAMEDataGridViewTextBoxColumn
            // 
            this.uSERNAMEDataGridViewTextBoxColumn.DataPropertyName = "USER_NAME";
            this.uSERNAMEDataGridViewTextBoxColumn.HeaderText = "USER_NAME";
            this.uSERNAMEDataGridViewTextBoxColumn.Name = "uSERNAMEDataGridViewTextBoxColumn";
            this.uSERNAMEDataGridViewTextBoxColumn.Visible = false;
            // 
            // gROUPCODEDataGridViewTextBoxColumn
            // 
            this.gROUPCODEDataGridViewTextBoxColumn.DataPropertyName = "GROUP_CODE";
            this.gROUPCODEDataGridViewTextBoxColumn.HeaderText = "GROUP_CODE";
            this.gROUPCODEDataGridViewTextBoxColumn.Name = "gROUPCODEDataGridViewTextBoxColumn";
            this.gROUPCODEDataGridViewTextBoxColumn.Visible = false;
            // 
            // tABLENUMBERDataGridViewTextBoxColumn
            // 
            this.tABLENUMBERDataGridViewTextBoxColumn.DataPropertyName = "TABLE_NUMBER";
            this.tABLENUMBERDataGridViewTextBoxColumn.HeaderText = "TABLE_NUMBER";
            this.tABLENUMBERDataGridViewTextBoxColumn.Name = "tABLENUMBERDataGridViewTextBoxColumn";
            this.tABLENUMBERDataGridViewTextBoxColumn.Visible = false;
            // 
            // sTORNOREFDataGridViewTextBoxColumn
            // 
            this.sTORNOREFDataGridViewTextBoxColumn.DataPropertyName = "STORNO_REF";
            this.sTORNOREFDataGridViewTextBoxColumn.HeaderText = "STORNO_REF";
            this.sTORNOREFDataGridViewTextBoxColumn.Name = "sTORNOREFDataGridViewTextBoxColumn";
            this.sTORNOREFDataGridViewTextBoxColumn.Visible = false;
            // 
            // iNDDataGridViewTextBoxColumn
            // 
            this.iNDDataGridViewTextBoxColumn.DataPropertyName = "IND";
            this.iNDDataGridViewTextBoxColumn.HeaderText = "IND";
            this.iNDDataGridViewTextBoxColumn.Name = "iNDDataGridViewTextBoxColumn";
            this.iNDDataGridViewTextBoxColumn.Visible = false;
            // 
            // iDDataGridViewTextBoxColumn
            // 
            this.iDDataGridViewTextBoxColumn.DataPropertyName = "ID";
            this.iDDataGridViewTextBoxColumn.HeaderText = "ID";
            this.iDDataGridViewTextBoxColumn.Name = "iDDataGridViewTextBoxColumn";
            this.iDDataGridViewTextBoxColumn.Visible = false;
            // 
            // oRGDataGridViewTextBoxColumn
            // 
            this.oRGDataGridViewTextBoxColumn.DataPropertyName = "ORG";
            this.oRGDataGridViewTextBoxColumn.HeaderText = "ORG";
            this.oRGDataGridViewTextBoxColumn.Name = "oRGDataGridViewTextBoxColumn";
            this.oRGDataGridViewTextBoxColumn.Visible = false;
            // 
            // iNVNODataGridViewTextBoxColumn
            // 
            this.iNVNODataGridViewTextBoxColumn.DataPropertyName = "INVNO";
            this.iNVNODataGridViewTextBoxColumn.HeaderText = "INVNO";
            this.iNVNODataGridViewTextBoxColumn.Name = "iNVNODataGridViewTextBoxColumn";
            this.iNVNODataGridViewTextBoxColumn.Visible = false;
            // 
            // oRGJEDCODEDataGridViewTextBoxColumn
            // 
            this.oRGJEDCODEDataGridViewTextBoxColumn.DataPropertyName = "ORGJEDCODE";
            this.oRGJEDCODEDataGridViewTextBoxColumn.HeaderText = "ORGJEDCODE";
            this.oRGJEDCODEDataGridViewTextBoxColumn.Name = "oRGJEDCODEDataGridViewTextBoxColumn";
            this.oRGJEDCODEDataGridViewTextBoxColumn.Visible = false;
            // 
            // eNUDataGridViewTextBoxColumn
            // 
            this.eNUDataGridViewTextBoxColumn.DataPropertyName = "ENU";
            this.eNUDataGridViewTextBoxColumn.HeaderText = "ENU";
            this.eNUDataGridViewTextBoxColumn.Name = "eNUDataGridViewTextBoxColumn";
            this.eNUDataGridViewTextBoxColumn.Visible = false;
            // 
            // eNUCODEDataGridViewTextBoxColumn
            // 
            this.eNUCODEDataGridViewTextBoxColumn.DataPropertyName = "ENUCODE";
            this.eNUCODEDataGridViewTextBoxColumn.HeaderText = "ENUCODE";
            this.eNUCODEDataGridViewTextBoxColumn.Name = "eNUCODEDataGridViewTextBoxColumn";
            this.eNUCODEDataGridViewTextBoxColumn.Visible = false;
            // 
            // hOTELCODEDataGridViewTextBoxColumn
            // 
            this.hOTELCODEDataGridViewTextBoxColumn.DataPropertyName = "HOTELCODE";
            this.hOTELCODEDataGridViewTextBoxColumn.HeaderText = "HOTELCODE";
            this.hOTELCODEDataGridViewTextBoxColumn.Name = "hOTELCODEDataGridViewTextBoxColumn";
            this.hOTELCODEDataGridViewTextBoxColumn.Visible = false;
            // 
            // dATUMDataGridViewTextBoxColumn
            // 
            this.dATUMDataGridViewTextBoxColumn.DataPropertyName = "DATUM";
            this.dATUMDataGridViewTextBoxColumn.HeaderText = "DATUM";
            this.dATUMDataGridViewTextBoxColumn.Name = "dATUMDataGridViewTextBoxColumn";
            this.dATUMDataGridViewTextBoxColumn.Visible = false;
            // 
            // rEQUESTTYPEDataGridViewTextBoxColumn
            // 
            this.rEQUESTTYPEDataGridViewTextBoxColumn.DataPropertyName = "REQUEST_TYPE";
            this.rEQUESTTYPEDataGridViewTextBoxColumn.HeaderText = "REQUEST_TYPE";
            this.rEQUESTTYPEDataGridViewTextBoxColumn.Name = "rEQUESTTYPEDataGridViewTextBoxColumn";
            this.rEQUESTTYPEDataGridViewTextBoxColumn.Visible = false;
            // 
            // rEQUESTUUIDDataGridViewTextBoxColumn
            // 
            this.rEQUESTUUIDDataGridViewTextBoxColumn.DataPropertyName = "REQUESTUUID";
            this.rEQUESTUUIDDataGridViewTextBoxColumn.HeaderText = "REQUESTUUID";
            this.rEQUESTUUIDDataGridViewTextBoxColumn.Name = "rEQUESTUUIDDataGridViewTextBoxColumn";
            this.rEQUESTUUIDDataGridViewTextBoxColumn.Visible = false;
            // 
            // rESPONSEDataGridViewTextBoxColumn
            // 
            this.rESPONSEDataGridViewTextBoxColumn.DataPropertyName = "RESPONSE";
            this.rESPONSEDataGridViewTextBoxColumn.HeaderText = "RESPONSE";
            this.rESPONSEDataGridViewTextBoxColumn.Name = "rESPONSEDataGridViewTextBoxColumn";
            this.rESPONSEDataGridViewTextBoxColumn.Visible = false;
            // 
            // rESPONSEUUIDDataGridViewTextBoxColumn
            // 
            this.rESPONSEUUIDDataGridViewTextBoxColumn.DataPropertyName = "RESPONSEUUID";
            this.rESPONSEUUIDDataGridViewTextBoxColumn.HeaderText = "RESPONSEUUID";
            this.rESPONSEUUIDDataGridViewTextBoxColumn.Name = "rESPONSEUUIDDataGridViewTextBoxColumn";
            this.rESPONSEUUIDDataGridViewTextBoxColumn.Visible = false;
            // 
            // aMOUNTDataGridViewTextBoxColumn
            // 
            this.aMOUNTDataGridViewTextBoxColumn.DataPropertyName = "AMOUNT";
            this.aMOUNTDataGridViewTextBoxColumn.HeaderText = "AMOUNT";
            this.aMOUNTDataGridViewTextBoxColumn.Name = "aMOUNTDataGridViewTextBoxColumn";
            this.aMOUNTDataGridViewTextBoxColumn.Visible = false;
            // 
            // cASHDataGridViewTextBoxColumn
            // 
            this.cASHDataGridViewTextBoxColumn.DataPropertyName = "CASH";
            this.cASHDataGridViewTextBoxColumn.HeaderText = "CASH";
            this.cASHDataGridViewTextBoxColumn.Name = "cASHDataGridViewTextBoxColumn";
            this.cASHDataGridViewTextBoxColumn.Visible = false;
            // 
            // nONCASHDataGridViewTextBoxColumn
            // 
            this.nONCASHDataGridViewTextBoxColumn.DataPropertyName = "NONCASH";
            this.nONCASHDataGridViewTextBoxColumn.HeaderText = "NONCASH";
            this.nONCASHDataGridViewTextBoxColumn.Name = "nONCASHDataGridViewTextBoxColumn";
            this.nONCASHDataGridViewTextBoxColumn.Visible = false;
            // 
            // tCRDataGridViewTextBoxColumn
            // 
            this.tCRDataGridViewTextBoxColumn.DataPropertyName = "TCR";
            this.tCRDataGridViewTextBoxColumn.HeaderText = "TCR";
            this.tCRDataGridViewTextBoxColumn.Name = "tCRDataGridViewTextBoxColumn";
            this.tCRDataGridViewTextBoxColumn.Visible = false;
            // 
            // fICDataGridViewTextBoxColumn
            // 
            this.fICDataGridViewTextBoxColumn.DataPropertyName = "FIC";
            this.fICDataGridViewTextBoxColumn.HeaderText = "FIC";
            this.fICDataGridViewTextBoxColumn.Name = "fICDataGridViewTextBoxColumn";
            this.fICDataGridViewTextBoxColumn.Visible = false;
            // 
            // fCDCDataGridViewTextBoxColumn
            // 
            this.fCDCDataGridViewTextBoxColumn.DataPropertyName = "FCDC";
            this.fCDCDataGridViewTextBoxColumn.HeaderText = "FCDC";
            this.fCDCDataGridViewTextBoxColumn.Name = "fCDCDataGridViewTextBoxColumn";
            this.fCDCDataGridViewTextBoxColumn.Visible = false;
            // 
            // sTATUSDataGridViewTextBoxColumn
            // 
            this.sTATUSDataGridViewTextBoxColumn.DataPropertyName = "STATUS";
            this.sTATUSDataGridViewTextBoxColumn.HeaderText = "STATUS";
            this.sTATUSDataGridViewTextBoxColumn.Name = "sTATUSDataGridViewTextBoxColumn";
            this.sTATUSDataGridViewTextBoxColumn.Visible = false;
            // 
            // fISCALIZEDDataGridViewCheckBoxColumn
            // 
            this.fISCALIZEDDataGridViewCheckBoxColumn.DataPropertyName = "FISCALIZED";
            this.fISCALIZEDDataGridViewCheckBoxColumn.HeaderText = "FISCALIZED";
            this.fISCALIZEDDataGridViewCheckBoxColumn.Name = "fISCALIZEDDataGridViewCheckBoxColumn";
            this.fISCALIZEDDataGridViewCheckBoxColumn.Visible = false;
            // 
            // sUMMARIZEDDataGridViewTextBoxColumn
            // 
            this.sUMMARIZEDDataGridViewTextBoxColumn.DataPropertyName = "SUMMARIZED";
            this.sUMMARIZEDDataGridViewTextBoxColumn.HeaderText = "SUMMARIZED";
            this.sUMMARIZEDDataGridViewTextBoxColumn.Name = "sUMMARIZEDDataGridViewTextBoxColumn";
            this.sUMMARIZEDDataGridViewTextBoxColumn.Visible = false;
            // 
            // iNVTYPEDataGridViewTextBoxColumn
            // 
            this.iNVTYPEDataGridViewTextBoxColumn.DataPropertyName = "INVTYPE";
            this.iNVTYPEDataGridViewTextBoxColumn.HeaderText = "INVTYPE";
            this.iNVTYPEDataGridViewTextBoxColumn.Name = "iNVTYPEDataGridViewTextBoxColumn";
            this.iNVTYPEDataGridViewTextBoxColumn.Visible = false;
            // 
            // tAXADataGridViewTextBoxColumn
            // 
            this.tAXADataGridViewTextBoxColumn.DataPropertyName = "TAX_A";
            this.tAXADataGridViewTextBoxColumn.HeaderText = "TAX_A";
            this.tAXADataGridViewTextBoxColumn.Name = "tAXADataGridViewTextBoxColumn";
            this.tAXADataGridViewTextBoxColumn.Visible = false;
            // 
            // tAXBDataGridViewTextBoxColumn
            // 
            this.tAXBDataGridViewTextBoxColumn.DataPropertyName = "TAX_B";
            this.tAXBDataGridViewTextBoxColumn.HeaderText = "TAX_B";
            this.tAXBDataGridViewTextBoxColumn.Name = "tAXBDataGridViewTextBoxColumn";
            this.tAXBDataGridViewTextBoxColumn.Visible = false;
            // 
            // tAXCDataGridViewTextBoxColumn
            // 
            this.tAXCDataGridViewTextBoxColumn.DataPropertyName = "TAX_C";
            this.tAXCDataGridViewTextBoxColumn.HeaderText = "TAX_C";
            this.tAXCDataGridViewTextBoxColumn.Name = "tAXCDataGridViewTextBoxColumn";
            this.tAXCDataGridViewTextBoxColumn.Visible = false;
            // 
            // tAXDDataGridViewTextBoxColumn
            // 
            this.tAXDDataGridViewTextBoxColumn.DataPropertyName = "TAX_D";
            this.tAXDDataGridViewTextBoxColumn.HeaderText = "TAX_D";
            this.tAXDDataGridViewTextBoxColumn.Name = "tAXDDataGridViewTextBoxColumn";
            this.tAXDDataGridViewTextBoxColumn.Visible = false;
            // 
            // tAXABASEDataGridViewTextBoxColumn
            // 
            this.tAXABASEDataGridViewTextBoxColumn.DataPropertyName = "TAX_A_BASE";
            this.tAXABASEDataGridViewTextBoxColumn.HeaderText = "TAX_A_BASE";
            this.tAXABASEDataGridViewTextBoxColumn.Name = "tAXABASEDataGridViewTextBoxColumn";
            this.tAXABASEDataGridViewTextBoxColumn.Visible = false;
            // 
            // tAXBBASEDataGridViewTextBoxColumn
            // 
            this.tAXBBASEDataGridViewTextBoxColumn.DataPropertyName = "TAX_B_BASE";
            this.tAXBBASEDataGridViewTextBoxColumn.HeaderText = "TAX_B_BASE";
            this.tAXBBASEDataGridViewTextBoxColumn.Name = "tAXBBASEDataGridViewTextBoxColumn";
            this.tAXBBASEDataGridViewTextBoxColumn.Visible = false;
            // 
            // tAXCBASEDataGridViewTextBoxColumn
            // 
            this.tAXCBASEDataGridViewTextBoxColumn.DataPropertyName = "TAX_C_BASE";
            this.tAXCBASEDataGridViewTextBoxColumn.HeaderText = "TAX_C_BASE";
            this.tAXCBASEDataGridViewTextBoxColumn.Name = "tAXCBASEDataGridViewTextBoxColumn";
            this.tAXCBASEDataGridViewTextBoxColumn.Visible = false;
            // 
            // tAXDBASEDataGridViewTextBoxColumn
            // 
            this.tAXDBASEDataGridViewTextBoxColumn.DataPropertyName = "TAX_D_BASE";
            this.tAXDBASEDataGridViewTextBoxColumn.HeaderText = "TAX_D_BASE";
            this.tAXDBASEDataGridViewTextBoxColumn.Name = "tAXDBASEDataGridViewTextBoxColumn";
            this.tAXDBASEDataGridViewTextBoxColumn.Visible = false;
            // 
            // tAXEXEMPTDataGridViewTextBoxColumn
            // 
            this.tAXEXEMPTDataGridViewTextBoxColumn.DataPropertyName = "TAX_EXEMPT";
            this.tAXEXEMPTDataGridViewTextBoxColumn.HeaderText = "TAX_EXEMPT";
            this.tAXEXEMPTDataGridViewTextBoxColumn.Name = "tAXEXEMPTDataGridViewTextBoxColumn";
            this.tAXEXEMPTDataGridViewTextBoxColumn.Visible = false;
            // 
            // tAXNONVATDataGridViewTextBoxColumn
            // 
            this.tAXNONVATDataGridViewTextBoxColumn.DataPropertyName = "TAX_NONVAT";
            this.tAXNONVATDataGridViewTextBoxColumn.HeaderText = "TAX_NONVAT";
            this.tAXNONVATDataGridViewTextBoxColumn.Name = "tAXNONVATDataGridViewTextBoxColumn";
            this.tAXNONVATDataGridViewTextBoxColumn.Visible = false;
            // 
            // oRDERSDataGridViewTextBoxColumn
            // 
            this.oRDERSDataGridViewTextBoxColumn.DataPropertyName = "ORDERS";
            this.oRDERSDataGridViewTextBoxColumn.HeaderText = "ORDERS";
            this.oRDERSDataGridViewTextBoxColumn.Name = "oRDERSDataGridViewTextBoxColumn";
            this.oRDERSDataGridViewTextBoxColumn.Visible = false;
            // 
            // pRINTEDDataGridViewTextBoxColumn
            // 
            this.pRINTEDDataGridViewTextBoxColumn.DataPropertyName = "PRINTED";
            this.pRINTEDDataGridViewTextBoxColumn.HeaderText = "PRINTED";
            this.pRINTEDDataGridViewTextBoxColumn.Name = "pRINTEDDataGridViewTextBoxColumn";
            this.pRINTEDDataGridViewTextBoxColumn.Visible = false;
            // 
            // sUMMARYREFDataGridViewTextBoxColumn
            // 
            this.sUMMARYREFDataGridViewTextBoxColumn.DataPropertyName = "SUMMARY_REF";
            this.sUMMARYREFDataGridViewTextBoxColumn.HeaderText = "SUMMARY_REF";
            this.sUMMARYREFDataGridViewTextBoxColumn.Name = "sUMMARYREFDataGridViewTextBoxColumn";
            this.sUMMARYREFDataGridViewTextBoxColumn.Visible = false;
            // 
            // vOIDEDDataGridViewTextBoxColumn
            // 
            this.vOIDEDDataGridViewTextBoxColumn.DataPropertyName = "VOIDED";
            this.vOIDEDDataGridViewTextBoxColumn.HeaderText = "VOIDED";
            this.vOIDEDDataGridViewTextBoxColumn.Name = "vOIDEDDataGridViewTextBoxColumn";
            this.vOIDEDDataGridViewTextBoxColumn.Visible = false;
            // 
            // cORRECTIVEREFDataGridViewTextBoxColumn
            // 
            this.cORRECTIVEREFDataGridViewTextBoxColumn.DataPropertyName = "CORRECTIVE_REF";
            this.cORRECTIVEREFDataGridViewTextBoxColumn.HeaderText = "CORRECTIVE_REF";
            this.cORRECTIVEREFDataGridViewTextBoxColumn.Name = "cORRECTIVEREFDataGridViewTextBoxColumn";
            this.cORRECTIVEREFDataGridViewTextBoxColumn.Visible = false;
            // 
            // pAYMENTCASHDataGridViewTextBoxColumn
            // 
            this.pAYMENTCASHDataGridViewTextBoxColumn.DataPropertyName = "PAYMENT_CASH";
            this.pAYMENTCASHDataGridViewTextBoxColumn.HeaderText = "PAYMENT_CASH";
            this.pAYMENTCASHDataGridViewTextBoxColumn.Name = "pAYMENTCASHDataGridViewTextBoxColumn";
            this.pAYMENTCASHDataGridViewTextBoxColumn.Visible = false;
            // 
            // pAYMENTCCDataGridViewTextBoxColumn
            // 
            this.pAYMENTCCDataGridViewTextBoxColumn.DataPropertyName = "PAYMENT_CC";
            this.pAYMENTCCDataGridViewTextBoxColumn.HeaderText = "PAYMENT_CC";
            this.pAYMENTCCDataGridViewTextBoxColumn.Name = "pAYMENTCCDataGridViewTextBoxColumn";
            this.pAYMENTCCDataGridViewTextBoxColumn.Visible = false;
            // 
            // pAYMENTVIRMANDataGridViewTextBoxColumn
            // 
            this.pAYMENTVIRMANDataGridViewTextBoxColumn.DataPropertyName = "PAYMENT_VIRMAN";
            this.pAYMENTVIRMANDataGridViewTextBoxColumn.HeaderText = "PAYMENT_VIRMAN";
            this.pAYMENTVIRMANDataGridViewTextBoxColumn.Name = "pAYMENTVIRMANDataGridViewTextBoxColumn";
            this.pAYMENTVIRMANDataGridViewTextBoxColumn.Visible = false;
            // 
            // pAYMENTADVANCEDataGridViewTextBoxColumn
            // 
            this.pAYMENTADVANCEDataGridViewTextBoxColumn.DataPropertyName = "PAYMENT_ADVANCE";
            this.pAYMENTADVANCEDataGridViewTextBoxColumn.HeaderText = "PAYMENT_ADVANCE";
            this.pAYMENTADVANCEDataGridViewTextBoxColumn.Name = "pAYMENTADVANCEDataGridViewTextBoxColumn";
            this.pAYMENTADVANCEDataGridViewTextBoxColumn.Visible = false;
            // 
            // pAYMENTOTHERDataGridViewTextBoxColumn
            // 
            this.pAYMENTOTHERDataGridViewTextBoxColumn.DataPropertyName = "PAYMENT_OTHER";
            this.pAYMENTOTHERDataGridViewTextBoxColumn.HeaderText = "PAYMENT_OTHER";
            this.pAYMENTOTHERDataGridViewTextBoxColumn.Name = "pAYMENTOTHERDataGridViewTextBoxColumn";
            this.pAYMENTOTHERDataGridViewTextBoxColumn.Visible = false;
            // 
            // dISCOUNTDataGridViewTextBoxColumn
            // 
            this.dISCOUNTDataGridViewTextBoxColumn.DataPropertyName = "DISCOUNT";
            this.dISCOUNTDataGridViewTextBoxColumn.HeaderText = "DISCOUNT";
            this.dISCOUNTDataGridViewTextBoxColumn.Name = "dISCOUNTDataGridViewTextBoxColumn";
            this.dISCOUNTDataGridViewTextBoxColumn.Visible = false;
            // 
            // sUBSEQUENTDataGridViewTextBoxColumn
            // 
            this.sUBSEQUENTDataGridViewTextBoxColumn.DataPropertyName = "SUBSEQUENT";
            this.sUBSEQUENTDataGridViewTextBoxColumn.HeaderText = "SUBSEQUENT";
            this.sUBSEQUENTDataGridViewTextBoxColumn.Name = "sUBSEQUENTDataGridViewTextBoxColumn";
            this.sUBSEQUENTDataGridViewTextBoxColumn.Visible = false;
            // 
            // NefiskalizovaniRacuni2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 515);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.unfiscalizedChecksDGV);
            this.Controls.Add(this.checkAll);
            this.Controls.Add(this.FiscalizeRows);
            this.Name = "NefiskalizovaniRacuni2";
            this.Text = "NefiskalizovaniRacuni2";
            this.Load += new System.EventHandler(this.NefiskalizovaniRacuni2_Load);
            ((System.ComponentModel.ISupportInitialize)(this.fiscalRequestBindingSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.unfiscalizedChecksDGV)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fiscalRequestBindingSource1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button FiscalizeRows;
        private System.Windows.Forms.BindingSource fiscalRequestBindingSource;
        private System.Windows.Forms.Button checkAll;
        private System.Windows.Forms.DataGridView unfiscalizedChecksDGV;
        private System.Windows.Forms.BindingSource fiscalRequestBindingSource1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.DataGridViewTextBoxColumn oRGJEDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn dATUMRACUNADataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn eRRORDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn Oznaci;
        private System.Windows.Forms.DataGridViewTextBoxColumn rEQUESTDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn rEVDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn iKOFDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn uSERNAMEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn gROUPCODEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tABLENUMBERDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn sTORNOREFDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn iNDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn iDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn oRGDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn iNVNODataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn oRGJEDCODEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn eNUDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn eNUCODEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn hOTELCODEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn dATUMDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn rEQUESTTYPEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn rEQUESTUUIDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn rESPONSEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn rESPONSEUUIDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn aMOUNTDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn cASHDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn nONCASHDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tCRDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn fICDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn fCDCDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn sTATUSDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewCheckBoxColumn fISCALIZEDDataGridViewCheckBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn sUMMARIZEDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn iNVTYPEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tAXADataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tAXBDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tAXCDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tAXDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tAXABASEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tAXBBASEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tAXCBASEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tAXDBASEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tAXEXEMPTDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn tAXNONVATDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn oRDERSDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pRINTEDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn sUMMARYREFDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn vOIDEDDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn cORRECTIVEREFDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pAYMENTCASHDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pAYMENTCCDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pAYMENTVIRMANDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pAYMENTADVANCEDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn pAYMENTOTHERDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn dISCOUNTDataGridViewTextBoxColumn;
        private System.Windows.Forms.DataGridViewTextBoxColumn sUBSEQUENTDataGridViewTextBoxColumn;
    }
}
