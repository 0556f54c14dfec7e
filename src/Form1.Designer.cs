namespace SystemTrayApp
{
    partial class Form1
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
            this.notifyIcon = new System.Windows.Forms.NotifyIcon(this.components);
            this.trayMenu = new System.Windows.Forms.ContextMenu();
            this.menuOpen = new System.Windows.Forms.MenuItem();
            this.menuExit = new System.Windows.Forms.MenuItem();
            this.lbl_connect = new System.Windows.Forms.Label();
            this.lbl_catport = new System.Windows.Forms.Label();
            this.lbl_cidport = new System.Windows.Forms.Label();
            this.lbl_catinfo = new System.Windows.Forms.Label();
            this.lbl_cidinfo = new System.Windows.Forms.Label();
            this.btn_catsetting = new System.Windows.Forms.Button();
            this.btn_cidsetting = new System.Windows.Forms.Button();
            this.btn_hardware = new System.Windows.Forms.Button();
            this.btn_printer = new System.Windows.Forms.Button();
            this.btn_cattest = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // notifyIcon
            // 
            this.notifyIcon.ContextMenu = this.trayMenu;
            this.notifyIcon.Icon = System.Drawing.SystemIcons.Application;
            this.notifyIcon.Text = "SystemTrayApp";
            this.notifyIcon.Visible = true;
            this.notifyIcon.DoubleClick += new System.EventHandler(this.menuOpen_Click);
            // 
            // trayMenu
            // 
            this.trayMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
            this.menuOpen,
            this.menuExit});
            // 
            // menuOpen
            // 
            this.menuOpen.Index = 0;
            this.menuOpen.Text = "열기";
            this.menuOpen.Click += new System.EventHandler(this.menuOpen_Click);
            // 
            // menuExit
            // 
            this.menuExit.Index = 1;
            this.menuExit.Text = "종료";
            this.menuExit.Click += new System.EventHandler(this.menuExit_Click);
            // 
            // lbl_connect
            // 
            this.lbl_connect.AutoSize = true;
            this.lbl_connect.Location = new System.Drawing.Point(12, 12);
            this.lbl_connect.Name = "lbl_connect";
            this.lbl_connect.TabIndex = 0;
            // 
            // lbl_catport
            // 
            this.lbl_catport.AutoSize = true;
            this.lbl_catport.Location = new System.Drawing.Point(12, 36);
            this.lbl_catport.Name = "lbl_catport";
            this.lbl_catport.TabIndex = 1;
            // 
            // lbl_cidport
            // 
            this.lbl_cidport.AutoSize = true;
            this.lbl_cidport.Location = new System.Drawing.Point(12, 60);
            this.lbl_cidport.Name = "lbl_cidport";
            this.lbl_cidport.TabIndex = 2;
            // 
            // lbl_catinfo
            // 
            this.lbl_catinfo.AutoSize = true;
            this.lbl_catinfo.Location = new System.Drawing.Point(12, 84);
            this.lbl_catinfo.Name = "lbl_catinfo";
            this.lbl_catinfo.TabIndex = 3;
            // 
            // lbl_cidinfo
            // 
            this.lbl_cidinfo.AutoSize = true;
            this.lbl_cidinfo.Location = new System.Drawing.Point(12, 108);
            this.lbl_cidinfo.Name = "lbl_cidinfo";
            this.lbl_cidinfo.TabIndex = 4;
            // 
            // btn_catsetting
            // 
            this.btn_catsetting.Location = new System.Drawing.Point(12, 140);
            this.btn_catsetting.Name = "btn_catsetting";
            this.btn_catsetting.Size = new System.Drawing.Size(100, 37);
            this.btn_catsetting.TabIndex = 5;
            this.btn_catsetting.Text = "CAT 설정";
            this.btn_catsetting.UseVisualStyleBackColor = true;
            this.btn_catsetting.Click += new System.EventHandler(this.btn_catsetting_Click);
            // 
            // btn_cidsetting
            // 
            this.btn_cidsetting.Location = new System.Drawing.Point(118, 140);
            this.btn_cidsetting.Name = "btn_cidsetting";
            this.btn_cidsetting.Size = new System.Drawing.Size(100, 37);
            this.btn_cidsetting.TabIndex = 6;
            this.btn_cidsetting.Text = "CID 설정";
            this.btn_cidsetting.UseVisualStyleBackColor = true;
            this.btn_cidsetting.Click += new System.EventHandler(this.btn_cidsetting_Click);
            // 
            // btn_hardware
            // 
            this.btn_hardware.Location = new System.Drawing.Point(224, 140);
            this.btn_hardware.Name = "btn_hardware";
            this.btn_hardware.Size = new System.Drawing.Size(100, 37);
            this.btn_hardware.TabIndex = 7;
            this.btn_hardware.Text = "하드웨어 설정";
            this.btn_hardware.UseVisualStyleBackColor = true;
            this.btn_hardware.Click += new System.EventHandler(this.btn_hardware_Click);
            // 
            // btn_printer
            // 
            this.btn_printer.Location = new System.Drawing.Point(12, 183);
            this.btn_printer.Name = "btn_printer";
            this.btn_printer.Size = new System.Drawing.Size(100, 37);
            this.btn_printer.TabIndex = 8;
            this.btn_printer.Text = "프린터 설정";
            this.btn_printer.UseVisualStyleBackColor = true;
            this.btn_printer.Click += new System.EventHandler(this.btn_printer_Click);
            // 
            // btn_cattest
            // 
            this.btn_cattest.Location = new System.Drawing.Point(118, 183);
            this.btn_cattest.Name = "btn_cattest";
            this.btn_cattest.Size = new System.Drawing.Size(206, 37);
            this.btn_cattest.TabIndex = 9;
            this.btn_cattest.Text = "CAT 연결 테스트";
            this.btn_cattest.UseVisualStyleBackColor = true;
            this.btn_cattest.Click += new System.EventHandler(this.btn_cattest_Click);
            // 
            // Form1
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(336, 232);
            this.Controls.Add(this.lbl_connect);
            this.Controls.Add(this.lbl_catport);
            this.Controls.Add(this.lbl_cidport);
            this.Controls.Add(this.lbl_catinfo);
            this.Controls.Add(this.lbl_cidinfo);
            this.Controls.Add(this.btn_catsetting);
            this.Controls.Add(this.btn_cidsetting);
            this.Controls.Add(this.btn_hardware);
            this.Controls.Add(this.btn_printer);
            this.Controls.Add(this.btn_cattest);
            this.Name = "Form1";
            this.Text = "SystemTrayApp";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Form1_FormClosing);
            this.Load += new System.EventHandler(this.Form1_Load);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.NotifyIcon notifyIcon;
        private System.Windows.Forms.ContextMenu trayMenu;
        private System.Windows.Forms.MenuItem menuOpen;
        private System.Windows.Forms.MenuItem menuExit;
        private System.Windows.Forms.Label lbl_connect;
        private System.Windows.Forms.Label lbl_catport;
        private System.Windows.Forms.Label lbl_cidport;
        private System.Windows.Forms.Label lbl_catinfo;
        private System.Windows.Forms.Label lbl_cidinfo;
        private System.Windows.Forms.Button btn_catsetting;
        private System.Windows.Forms.Button btn_cidsetting;
        private System.Windows.Forms.Button btn_hardware;
        private System.Windows.Forms.Button btn_printer;
        private System.Windows.Forms.Button btn_cattest;
    }
}
