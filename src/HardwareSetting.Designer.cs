namespace SystemTrayApp
{
    partial class HardwareSetting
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
            this.hardwareList = new System.Windows.Forms.DataGridView();
            this.btn_save = new System.Windows.Forms.Button();
            this.deviceName = new System.Windows.Forms.DataGridViewComboBoxColumn();
            this.COMPort = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.Baud_rate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            ((System.ComponentModel.ISupportInitialize)(this.hardwareList)).BeginInit();
            this.SuspendLayout();
            // 
            // hardwareList
            // 
            this.hardwareList.BackgroundColor = System.Drawing.SystemColors.Control;
            this.hardwareList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.hardwareList.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.deviceName,
            this.COMPort,
            this.Baud_rate});
            this.hardwareList.Location = new System.Drawing.Point(0, 1);
            this.hardwareList.Name = "hardwareList";
            this.hardwareList.RowTemplate.Height = 23;
            this.hardwareList.Size = new System.Drawing.Size(344, 284);
            this.hardwareList.TabIndex = 0;
            // 
            // btn_save
            // 
            this.btn_save.Location = new System.Drawing.Point(0, 291);
            this.btn_save.Name = "btn_save";
            this.btn_save.Size = new System.Drawing.Size(161, 37);
            this.btn_save.TabIndex = 1;
            this.btn_save.Text = "저장";
            this.btn_save.UseVisualStyleBackColor = true;
            this.btn_save.Click += new System.EventHandler(this.btn_save_Click);
            // 
            // deviceName
            // 
            this.deviceName.HeaderText = "기기 종류";
            this.deviceName.Items.AddRange(new object[] {
            "EPSON Printer",
            "Sewoo Printer"});
            this.deviceName.Name = "deviceName";
            this.deviceName.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.deviceName.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.Automatic;
            // 
            // COMPort
            // 
            this.COMPort.HeaderText = "COM 포트";
            this.COMPort.Name = "COMPort";
            // 
            // Baud_rate
            // 
            this.Baud_rate.HeaderText = "전송속도";
            this.Baud_rate.Name = "Baud_rate";
            this.Baud_rate.Resizable = System.Windows.Forms.DataGridViewTriState.True;
            this.Baud_rate.SortMode = System.Windows.Forms.DataGridViewColumnSortMode.NotSortable;
            // 
            // HardwareSetting
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(344, 328);
            this.Controls.Add(this.btn_save);
            this.Controls.Add(this.hardwareList);
            this.Name = "HardwareSetting";
            this.Text = "HardwareSetting";
            ((System.ComponentModel.ISupportInitialize)(this.hardwareList)).EndInit();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.DataGridView hardwareList;
        private System.Windows.Forms.Button btn_save;
        private System.Windows.Forms.DataGridViewComboBoxColumn deviceName;
        private System.Windows.Forms.DataGridViewTextBoxColumn COMPort;
        private System.Windows.Forms.DataGridViewTextBoxColumn Baud_rate;
    }
}
