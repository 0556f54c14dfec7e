/*
 * Window for picking the CID device's serial port; the list is shown with tags from the saved CID
 * and CAT ports, next to the saved model and version labels. Save stores the bare port name with a
 * fixed 19200 baud and refreshes Form1 on its UI thread. Connect stores the same values and, when
 * PortManager has no CID serial yet, creates one and sends the CIDHelper version request. Both
 * buttons refuse a port saved as CAT_COM.
 */
using SystemTrayApp.Properties;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace SystemTrayApp
{
    public class CidSettingcs : Form
    {
        private delegate void deviceInfo();
        private Form1 frm;
        private IContainer components;
        private Panel panel1;
        private ComboBox CID_comlist;
        private Label label1;
        private Panel panel2;
        private Panel panel3;
        private Label label3;
        private Label label2;
        private Button closebtn;
        private Button connectbtn;
        private Button savebtn;
        private Label lbl_cidver;
        private Label lbl_cidname;

        public CidSettingcs(Form1 frm)
        {
            this.frm = frm;

            InitializeComponent();

            // Attached before SetupComboboxItems, so selecting the saved port there raises it; the
            // handler has no body.
            CID_comlist.SelectedValueChanged += new EventHandler(CIDComboBox_SelectedIndexChanged);

            SetupComboboxItems();
            SetInfo();
        }

        private void SetInfo()
        {
            // Empty saved values leave the labels blank, since the designer gives them no text.
            if(Settings.Default.CIDNAME != "")
            {
                lbl_cidname.Text = Settings.Default.CIDNAME;
            }
            if(Settings.Default.CIDVER != "")
            {
                lbl_cidver.Text = Settings.Default.CIDVER;
            }
        }

        private void SetupComboboxItems()
        {
            string[] portNames = SerialPort.GetPortNames();

            int index = 0;
            foreach (var portName in portNames)
            {
                string name = portName;
                // Here CID_COM is checked first, the reverse of CatSettings, so a port equal to
                // both saved ports is tagged (CID).
                if (name.Equals(Properties.Settings.Default.CID_COM))
                {
                    name += "(CID)";
                }
                else if (name.Equals(Properties.Settings.Default.CAT_COM))
                {
                    name += "(CAT)";
                }
                CID_comlist.Items.Add(name);
                // Compares the untagged name so the saved CID port is preselected; index tracks
                // its position in Items.
                if(portName == Properties.Settings.Default.CID_COM)
                {
                    CID_comlist.SelectedIndex = index;
                }
                index++;
            }
        }

        private void CIDComboBox_SelectedIndexChanged(object sender, EventArgs args)
        {
        }
        

        private void savebtn_Click(object sender, EventArgs e)
        {
            if (CID_comlist.SelectedItem == null)
            {
                MessageBox.Show("포트를 선택해주세요.");
                return;
            }
            string temp = CID_comlist.SelectedItem.ToString();
            temp = temp.Replace("(CAT)", "");
            temp = temp.Replace("(CID)", "");

            // Settings are not yet changed at this point, so unlike CatSettings no Reload is
            // needed before returning.
            if (temp.Equals(Properties.Settings.Default.CAT_COM))
            {
                MessageBox.Show("이 포트는 현재 다른 장치와 연결되어있습니다. \r\n 다른 포트를 선택해주세요.");
                CID_comlist.SelectedItem = "";
                return;
            }

            Console.WriteLine("Selected Port : " + temp);

            Properties.Settings.Default.CID_COM = temp;
            // Baud is fixed at 19200, matching the label text; the window offers no choice.
            Properties.Settings.Default.CID_BAUD = 19200;
            Properties.Settings.Default.Save();

            if (frm.InvokeRequired)
            {
                // Invoke runs Form1.Device_Info on the thread that owns frm.
                frm.Invoke(new deviceInfo(frm.Device_Info));
            }
            else
            {
                frm.Device_Info();
            }
            this.Hide();
        }

        private void connectbtn_Click(object sender, EventArgs e)
        {
            if (CID_comlist.SelectedItem == null)
            {
                MessageBox.Show("포트를 선택해주세요.");
                return;
            }
            string temp = CID_comlist.SelectedItem.ToString();
            temp = temp.Replace("(CAT)", "");
            temp = temp.Replace("(CID)", "");

            if (temp.Equals(Properties.Settings.Default.CAT_COM))
            {
                MessageBox.Show("이 포트는 현재 다른 장치와 연결되어있습니다. \r\n 다른 포트를 선택해주세요.");
                CID_comlist.SelectedItem = "";
                return;
            }

            Console.WriteLine("Selected Port : " + temp);

            Properties.Settings.Default.CID_COM = temp;
            Properties.Settings.Default.CID_BAUD = 19200;
            Properties.Settings.Default.Save();

            // A CID serial that already exists is kept, so a new port choice is only saved and no
            // version request is sent.
            if(PortManager.CIDSerial == null)
            {
                PortManager.CIDSerial = new Serial(null, HardwareList.CID);
                PortManager.CIDSerial.setMainForm(frm);
                PortManager.CIDSerial.writeData(CIDHelper.GetVer());
            }
            this.Hide();
        }

        private void closebtn_Click(object sender, EventArgs e)
        {
            this.Hide();
        }

#pragma warning disable IDE1006 // 명명 스타일
        protected override void Dispose(bool disposing)
#pragma warning restore IDE1006 // 명명 스타일
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.label1 = new System.Windows.Forms.Label();
            this.CID_comlist = new System.Windows.Forms.ComboBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.panel3 = new System.Windows.Forms.Panel();
            this.closebtn = new System.Windows.Forms.Button();
            this.connectbtn = new System.Windows.Forms.Button();
            this.savebtn = new System.Windows.Forms.Button();
            this.lbl_cidname = new System.Windows.Forms.Label();
            this.lbl_cidver = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.CID_comlist);
            this.panel1.Location = new System.Drawing.Point(15, 19);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(278, 60);
            this.panel1.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("굴림", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.label1.ForeColor = System.Drawing.Color.Black;
            this.label1.Location = new System.Drawing.Point(163, 22);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(112, 16);
            this.label1.TabIndex = 1;
            this.label1.Text = "Baud : 19200";
            // 
            // CID_comlist
            // 
            this.CID_comlist.FormattingEnabled = true;
            this.CID_comlist.Location = new System.Drawing.Point(3, 18);
            this.CID_comlist.Name = "CID_comlist";
            this.CID_comlist.Size = new System.Drawing.Size(123, 20);
            this.CID_comlist.TabIndex = 0;
            // 
            // panel2
            // 
            this.panel2.BackColor = System.Drawing.SystemColors.Info;
            this.panel2.Controls.Add(this.lbl_cidver);
            this.panel2.Controls.Add(this.lbl_cidname);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Location = new System.Drawing.Point(15, 94);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(278, 149);
            this.panel2.TabIndex = 1;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 49);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(28, 12);
            this.label3.TabIndex = 1;
            this.label3.Text = "Ver:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 20);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(48, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "Model :";
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.closebtn);
            this.panel3.Controls.Add(this.connectbtn);
            this.panel3.Controls.Add(this.savebtn);
            this.panel3.Location = new System.Drawing.Point(299, 19);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(102, 224);
            this.panel3.TabIndex = 2;
            // 
            // closebtn
            // 
            this.closebtn.Location = new System.Drawing.Point(3, 165);
            this.closebtn.Name = "closebtn";
            this.closebtn.Size = new System.Drawing.Size(96, 47);
            this.closebtn.TabIndex = 2;
            this.closebtn.Text = "닫기";
            this.closebtn.UseVisualStyleBackColor = true;
            this.closebtn.Click += new System.EventHandler(this.closebtn_Click);
            // 
            // connectbtn
            // 
            this.connectbtn.Location = new System.Drawing.Point(3, 56);
            this.connectbtn.Name = "connectbtn";
            this.connectbtn.Size = new System.Drawing.Size(96, 47);
            this.connectbtn.TabIndex = 1;
            this.connectbtn.Text = "연결";
            this.connectbtn.UseVisualStyleBackColor = true;
            this.connectbtn.Click += new System.EventHandler(this.connectbtn_Click);
            // 
            // savebtn
            // 
            this.savebtn.Location = new System.Drawing.Point(3, 3);
            this.savebtn.Name = "savebtn";
            this.savebtn.Size = new System.Drawing.Size(96, 47);
            this.savebtn.TabIndex = 0;
            this.savebtn.Text = "저장";
            this.savebtn.UseVisualStyleBackColor = true;
            this.savebtn.Click += new System.EventHandler(this.savebtn_Click);
            // 
            // lbl_cidname
            // 
            this.lbl_cidname.AutoSize = true;
            this.lbl_cidname.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lbl_cidname.Location = new System.Drawing.Point(88, 20);
            this.lbl_cidname.Name = "lbl_cidname";
            this.lbl_cidname.Size = new System.Drawing.Size(0, 12);
            this.lbl_cidname.TabIndex = 2;
            // 
            // lbl_cidver
            // 
            this.lbl_cidver.AutoSize = true;
            this.lbl_cidver.Font = new System.Drawing.Font("굴림", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(129)));
            this.lbl_cidver.Location = new System.Drawing.Point(88, 49);
            this.lbl_cidver.Name = "lbl_cidver";
            this.lbl_cidver.Size = new System.Drawing.Size(0, 12);
            this.lbl_cidver.TabIndex = 3;
            // 
            // CidSettingcs
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(413, 264);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "CidSettingcs";
            this.Text = "CID Setting";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

    }
} 
