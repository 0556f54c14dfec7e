/*
 * Settings window for choosing a device model, its link type (LAN address, or serial port and
 * baud), and the VAN derived from the model, all kept in Properties.Settings. The constructor
 * fills the port list, wires handlers, then loads saved values, so loading can fire the device
 * handler. Port names are tagged (CAT) or (CID) from the saved ports and stripped again on save,
 * and a port already saved as CID_COM is refused. After saving, Form1.Device_Info runs on its UI
 * thread and the window is hidden rather than closed.
 */
using SystemTrayApp.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace SystemTrayApp
{
    public class CatSettings : Form
    {
        private delegate void SetDeviceInfo();
        private CatInterface selectedInterface;

        /// <summary>
        /// Starts as KICC; SetupProperty and the device handler overwrite it, and an unmatched
        /// saved VAN string or device name leaves the previous value.
        /// </summary>
        private VAN selectedVan = VAN.KICC;
        private Form1 frm1;
        private IContainer components;
        private Panel panel1;
        private RadioButton cat_serial;
        private RadioButton cat_tcp;
        private ComboBox device_combox;
        private Label label1;
        private Panel panel2;
        private Button cancelbtn;
        private Button savebtn;
        private Panel panel3;
        private Panel pan_catserial;
        private ComboBox baudspeed;
        private ComboBox serialportlist;
        private Panel pan_cattcp;
        private TextBox ip_field;
        private Label label2;
        private Label label3;
        private Label label4;

        public CatSettings(Form1 frm1)
        {
            this.frm1 = frm1;

            InitializeComponent();
            // Runs before SetupProperty so the saved port's "(CAT)" item already exists when
            // SetupProperty selects it.
            InitSerialComboBoxList();

            cat_tcp.Click += new System.EventHandler(radioCatTcp_Clicked);
            cat_serial.Click += new System.EventHandler(radioCatSerial_Clicked);

            
            // This handler is attached before SetupProperty. Selecting the saved device there raises
            // it, which saves the same CATNAME again and sets the VAN from that device.
            device_combox.SelectedIndexChanged += new System.EventHandler(DeviceComboBox_SelectedIndexChanged);

            savebtn.Click += new System.EventHandler(saveBtn_Clicked);

            SetupProperty();
        }

        private void SetupProperty()
        {
            // If the saved interface matches neither LAN nor Serial, selectedInterface keeps its
            // default value and the radio buttons keep their designer state, with LAN checked.
            string catInterface = Properties.Settings.Default.catInterface;
            string van = Properties.Settings.Default.VAN;
            string IP = Properties.Settings.Default.CAT_IP;
            int BaudRate = Properties.Settings.Default.CAT_Baud;
            string catCOM = Properties.Settings.Default.CAT_COM;
             if (catInterface == CatInterface.LAN.ToString())
            {
                selectedInterface = CatInterface.LAN;
                cat_tcp.Checked = true;
                ip_field.Text = IP;
            }
            else if(catInterface == CatInterface.Serial.ToString())
            {
                selectedInterface = CatInterface.Serial;
                // The "(CAT)" suffix matches how InitSerialComboBoxList tags the saved CAT port.
                serialportlist.SelectedItem = catCOM + "(CAT)";
                baudspeed.SelectedItem = BaudRate.ToString();
                cat_serial.Checked = true;
            }

            EnabledPannel(selectedInterface);

            // This saved VAN survives only if CATNAME is not one of the model names mapped in
            // DeviceComboBox_SelectedIndexChanged.
            if (van == "KICC")
            {
                selectedVan = VAN.KICC;
            }
            else if (van == "KIS") {
                selectedVan = VAN.KIS;
            }
            else if (van == "SMARTRO") {
                selectedVan = VAN.SMARTRO;
            }
            device_combox.SelectedItem = Properties.Settings.Default.CATNAME;
        }
     
        private void InitSerialComboBoxList()
        {
            string[] portNames = SerialPort.GetPortNames();
            
            foreach (var portName in portNames)
            {
                string name = portName;
                // CAT_COM is checked first, so a port equal to both saved ports is tagged (CAT).
                if (name.Equals(Properties.Settings.Default.CAT_COM))
                {
                    name += "(CAT)";
                }
                else if (name.Equals(Properties.Settings.Default.CID_COM))
                {
                    name += "(CID)";
                }
                serialportlist.Items.Add(name);
            }
        }

        private void serialportList_SelectedIndexChanged(object sender, EventArgs args)
        {
        }

        private void DeviceComboBox_SelectedIndexChanged(object sender, EventArgs args)
        {
            
            // SelectedIndex is -1 when nothing is selected, and the handler then does nothing.
            if (device_combox.SelectedIndex >= 0)
            {
                // CATNAME is written and saved at once, so Cancel does not undo a model choice.
                Properties.Settings.Default.CATNAME = device_combox.SelectedItem.ToString();
                Properties.Settings.Default.Save();

                // These strings must match the device_combox items added in InitializeComponent;
                // each model maps to one VAN.
                switch (device_combox.SelectedItem.ToString())
                {
                    case "KIS-7430":
                    case "KIS-3410":
                        selectedVan = VAN.KIS;
                        break;
                    case "TS-132N":
                    case "TS-167":
                        selectedVan = VAN.KICC;
                        break;
                    case "SMT-T263":
                        selectedVan = VAN.SMARTRO;
                        break;
                }
            }
        }

        public void DeviceInfo()
        {
            // Invoke runs Form1.Device_Info on the thread that owns frm1 and waits for it to
            // finish.
            if (frm1.InvokeRequired)
            {
                frm1.Invoke(new SetDeviceInfo(frm1.Device_Info));
            }
            else
            {
                frm1.Device_Info();
            }
        }

        #region Click_Event
        private void radioCatTcp_Clicked(object sender, EventArgs args)
        {
            selectedInterface = CatInterface.LAN;
            EnabledPannel(selectedInterface);
        }

        private void radioCatSerial_Clicked(object sender, EventArgs args)
        {
            selectedInterface = CatInterface.Serial;
            EnabledPannel(selectedInterface);
        }

        private void saveBtn_Clicked(object sender, EventArgs args)
        {
            // Only Serial mode needs both selections; the LAN branch stores ip_field.Text without
            // checks.
            if (selectedInterface == CatInterface.Serial && (serialportlist.SelectedItem == null || baudspeed.SelectedItem == null))
            {
                MessageBox.Show("포트와 속도를 선택해주세요.");
                return;
            }
            // These values are assigned to Settings before the port check below. If that check
            // refuses the port, Reload puts the saved values back in force.
            Properties.Settings.Default.VAN = selectedVan.ToString();

            Properties.Settings.Default.catInterface = selectedInterface.ToString();
            if (selectedInterface == CatInterface.LAN)
            {
                Properties.Settings.Default.CAT_IP = ip_field.Text;
                // LAN mode clears the serial fields, using -1 as the baud value.
                Properties.Settings.Default.CAT_COM = "";
                Properties.Settings.Default.CAT_Baud = -1;
            }
            else if (selectedInterface == CatInterface.Serial)
            {
                
                Properties.Settings.Default.CAT_IP = "";

                string temp = serialportlist.SelectedItem.ToString();
                // Both tags are stripped so only the bare port name is compared and stored.
                temp = temp.Replace("(CAT)", "");
                temp = temp.Replace("(CID)", "");

                // A port already saved as the CID port is refused and the window stays open.
                if (temp.Equals(Properties.Settings.Default.CID_COM))
                {
                    MessageBox.Show("이 포트는 현재 다른 장치와 연결되어있습니다. \r\n 다른 포트를 선택해주세요.");
                    Properties.Settings.Default.Reload();
                    serialportlist.SelectedItem = "";
                    return;
                }

                Console.WriteLine("Selected Port : " + temp);

                Properties.Settings.Default.CAT_COM = temp;
                // Baud items come from a fixed list, so this parse gets one of 9600, 38400, 57600
                // or 115200.
                Properties.Settings.Default.CAT_Baud = Int32.Parse(baudspeed.SelectedItem.ToString());
            }
            Properties.Settings.Default.Save();

            DeviceInfo();
            // Hide keeps this instance alive so it can be shown again with its controls intact.
            this.Hide();
        }
        #endregion

        /// <summary>
        /// Shows and enables only the panel for the given interface; any other value leaves both
        /// panels as they are.
        /// </summary>
        private void EnabledPannel(CatInterface selectedInterface)
        {
            if (selectedInterface == CatInterface.LAN)
            {
                pan_catserial.Visible = false;
                pan_catserial.Enabled = false;
                pan_cattcp.Visible = true;
                pan_cattcp.Enabled = true;
            }
            else if (selectedInterface == CatInterface.Serial)
            {
                pan_catserial.Visible = true;
                pan_catserial.Enabled = true;
                pan_cattcp.Visible = false;
                pan_cattcp.Enabled = false;
            }
        }

        private void cancelbtn_Click(object sender, EventArgs e)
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

        /// <summary>
        /// Model names here must match the switch in DeviceComboBox_SelectedIndexChanged, and the
        /// LAN radio starts checked; the save button's Click is wired in the constructor, not here.
        /// </summary>
        private void InitializeComponent()
        {
            this.panel1 = new System.Windows.Forms.Panel();
            this.cat_serial = new System.Windows.Forms.RadioButton();
            this.cat_tcp = new System.Windows.Forms.RadioButton();
            this.device_combox = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.cancelbtn = new System.Windows.Forms.Button();
            this.savebtn = new System.Windows.Forms.Button();
            this.panel3 = new System.Windows.Forms.Panel();
            this.pan_catserial = new System.Windows.Forms.Panel();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.baudspeed = new System.Windows.Forms.ComboBox();
            this.serialportlist = new System.Windows.Forms.ComboBox();
            this.pan_cattcp = new System.Windows.Forms.Panel();
            this.ip_field = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.panel3.SuspendLayout();
            this.pan_catserial.SuspendLayout();
            this.pan_cattcp.SuspendLayout();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cat_serial);
            this.panel1.Controls.Add(this.cat_tcp);
            this.panel1.Controls.Add(this.device_combox);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Location = new System.Drawing.Point(12, 12);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(315, 62);
            this.panel1.TabIndex = 0;
            // 
            // cat_serial
            // 
            this.cat_serial.AutoSize = true;
            this.cat_serial.Location = new System.Drawing.Point(231, 25);
            this.cat_serial.Name = "cat_serial";
            this.cat_serial.Size = new System.Drawing.Size(55, 16);
            this.cat_serial.TabIndex = 3;
            this.cat_serial.Text = "Serial";
            this.cat_serial.UseVisualStyleBackColor = true;
            // 
            // cat_tcp
            // 
            this.cat_tcp.AutoSize = true;
            this.cat_tcp.Checked = true;
            this.cat_tcp.Location = new System.Drawing.Point(166, 25);
            this.cat_tcp.Name = "cat_tcp";
            this.cat_tcp.Size = new System.Drawing.Size(47, 16);
            this.cat_tcp.TabIndex = 2;
            this.cat_tcp.TabStop = true;
            this.cat_tcp.Text = "LAN";
            this.cat_tcp.UseVisualStyleBackColor = true;
            // 
            // device_combox
            // 
            this.device_combox.FormattingEnabled = true;
            this.device_combox.Items.AddRange(new object[] {
            "KIS-7430",
            "KIS-3410",
            "TS-132N",
            "TS-167",
            "SMT-T263"});
            this.device_combox.Location = new System.Drawing.Point(16, 24);
            this.device_combox.MaxDropDownItems = 2;
            this.device_combox.Name = "device_combox";
            this.device_combox.Size = new System.Drawing.Size(121, 20);
            this.device_combox.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(14, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(64, 12);
            this.label1.TabIndex = 0;
            this.label1.Text = "Cat 단말기";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cancelbtn);
            this.panel2.Controls.Add(this.savebtn);
            this.panel2.Location = new System.Drawing.Point(12, 239);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(315, 44);
            this.panel2.TabIndex = 1;
            // 
            // cancelbtn
            // 
            this.cancelbtn.Location = new System.Drawing.Point(157, 3);
            this.cancelbtn.Name = "cancelbtn";
            this.cancelbtn.Size = new System.Drawing.Size(155, 38);
            this.cancelbtn.TabIndex = 1;
            this.cancelbtn.Text = "취소";
            this.cancelbtn.UseVisualStyleBackColor = true;
            this.cancelbtn.Click += new System.EventHandler(this.cancelbtn_Click);
            // 
            // savebtn
            // 
            this.savebtn.Location = new System.Drawing.Point(5, 3);
            this.savebtn.Name = "savebtn";
            this.savebtn.Size = new System.Drawing.Size(146, 38);
            this.savebtn.TabIndex = 0;
            this.savebtn.Text = "저장";
            this.savebtn.UseVisualStyleBackColor = true;
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.pan_catserial);
            this.panel3.Controls.Add(this.pan_cattcp);
            this.panel3.Location = new System.Drawing.Point(12, 80);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(315, 153);
            this.panel3.TabIndex = 2;
            // 
            // pan_catserial
            // 
            this.pan_catserial.Controls.Add(this.label3);
            this.pan_catserial.Controls.Add(this.label4);
            this.pan_catserial.Controls.Add(this.baudspeed);
            this.pan_catserial.Controls.Add(this.serialportlist);
            this.pan_catserial.Location = new System.Drawing.Point(16, 72);
            this.pan_catserial.Name = "pan_catserial";
            this.pan_catserial.Size = new System.Drawing.Size(285, 67);
            this.pan_catserial.TabIndex = 3;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(12, 6);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(34, 12);
            this.label3.TabIndex = 4;
            this.label3.Text = "COM";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(12, 47);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(74, 12);
            this.label4.TabIndex = 5;
            this.label4.Text = "Baud Speed";
            // 
            // baudspeed
            // 
            this.baudspeed.FormattingEnabled = true;
            this.baudspeed.Items.AddRange(new object[] {
            "9600",
            "38400",
            "57600",
            "115200"});
            this.baudspeed.Location = new System.Drawing.Point(137, 44);
            this.baudspeed.Name = "baudspeed";
            this.baudspeed.Size = new System.Drawing.Size(148, 20);
            this.baudspeed.TabIndex = 4;
            // 
            // serialportlist
            // 
            this.serialportlist.FormattingEnabled = true;
            this.serialportlist.Location = new System.Drawing.Point(137, 3);
            this.serialportlist.Name = "serialportlist";
            this.serialportlist.Size = new System.Drawing.Size(148, 20);
            this.serialportlist.TabIndex = 3;
            // 
            // pan_cattcp
            // 
            this.pan_cattcp.Controls.Add(this.ip_field);
            this.pan_cattcp.Controls.Add(this.label2);
            this.pan_cattcp.Location = new System.Drawing.Point(16, 18);
            this.pan_cattcp.Name = "pan_cattcp";
            this.pan_cattcp.Size = new System.Drawing.Size(285, 37);
            this.pan_cattcp.TabIndex = 3;
            // 
            // ip_field
            // 
            this.ip_field.Location = new System.Drawing.Point(137, 6);
            this.ip_field.Name = "ip_field";
            this.ip_field.Size = new System.Drawing.Size(148, 21);
            this.ip_field.TabIndex = 1;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(96, 12);
            this.label2.TabIndex = 0;
            this.label2.Text = "CAT IP Address";
            // 
            // CatSettings
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(339, 296);
            this.Controls.Add(this.panel3);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedToolWindow;
            this.Name = "CatSettings";
            this.Text = "CatSettings";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.panel3.ResumeLayout(false);
            this.pan_catserial.ResumeLayout(false);
            this.pan_catserial.PerformLayout();
            this.pan_cattcp.ResumeLayout(false);
            this.pan_cattcp.PerformLayout();
            this.ResumeLayout(false);

        }
    }
}
