/*
 * Starts the program's servers when the window loads and shows their state in labels. The
 * TcpServer is started first and then handed, with this form, to the WebSockServer. The label
 * updaters are public, so code holding this form can refresh them later. Closing the window only
 * hides it, and the tray menu's Exit item is the path here that stops both servers and ends the
 * message loop.
 */
using System;
using System.Windows.Forms;

namespace SystemTrayApp
{
    /// <summary>
    /// Main window and tray icon. It starts the database, the TcpServer for KICC answers and the
    /// WebSocket server for the POS page; closing the window only hides it.
    /// </summary>
    public partial class Form1 : Form
    {
        private TcpServer tcpServer;
        private WebSockServer webSockServer;

        public Form1()
        {
            InitializeComponent();
        }

        private void Form1_Load(object sender, EventArgs e)
        {
            // If Install throws, the rest of the load is skipped, so neither server is started.
            new DatabaseHandler().Install();
            tcpServer = new TcpServer();
            tcpServer.Start();
            webSockServer = new WebSockServer(tcpServer, this);
            // The label reads as not connected until CheckConnected(true) is called.
            CheckConnected(false);
            SerialStatus();
            Device_Info();
        }

        public void CheckConnected(bool connected)
        {
            lbl_connect.Text = connected ? "POS 연결됨" : "POS 연결 안됨";
        }

        public void ActivateFrom()
        {
            this.Show();
            this.WindowState = FormWindowState.Normal;
            this.Activate();
        }

        public void SerialStatus()
        {
            // catSerial stays null until something creates it, such as btn_cattest_Click, so null
            // is shown as closed.
            bool catOpen = PortManager.catSerial != null && PortManager.catSerial.isOpen;
            bool cidOpen = PortManager.CIDSerial != null && PortManager.CIDSerial.isOpen;
            lbl_catport.Text = "CAT 포트 : " + (catOpen ? "열림" : "닫힘");
            lbl_cidport.Text = "CID 포트 : " + (cidOpen ? "열림" : "닫힘");
        }

        public void Device_Info()
        {
            Properties.Settings s = Properties.Settings.Default;
            // catInterface is a string compared with the enum's name. With the default settings an
            // empty interface takes the serial branch and shows " / 0", while a serial setup on
            // COM3 at 9600 shows "COM3 / 9600".
            string link = s.catInterface == CatInterface.LAN.ToString() ? s.CAT_IP : s.CAT_COM + " / " + s.CAT_Baud;
            lbl_catinfo.Text = "CAT : " + s.CATNAME + " / " + s.VAN + " / " + s.catInterface + " / " + link;
            lbl_cidinfo.Text = "CID : " + s.CID_COM + " / " + s.CIDNAME + " / " + s.CIDVER;
        }

        /// <summary>
        /// Only UserClosing is cancelled. Application.Exit from the tray menu closes the form with
        /// ApplicationExitCall, so the window then really closes and Application.Run returns.
        /// </summary>
        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            // The page still needs the program, so the user's close only hides the window.
            if (e.CloseReason == CloseReason.UserClosing)
            {
                e.Cancel = true;
                this.Hide();
            }
        }

        private void menuOpen_Click(object sender, EventArgs e)
        {
            ActivateFrom();
        }

        private void menuExit_Click(object sender, EventArgs e)
        {
            webSockServer.StopServer();
            tcpServer.Stop();
            // Hiding the icon before exiting keeps it from lingering in the tray after the process
            // ends.
            notifyIcon.Visible = false;
            Application.Exit();
        }

        private void btn_catsetting_Click(object sender, EventArgs e)
        {
            new CatSettings(this).Show();
        }

        private void btn_cidsetting_Click(object sender, EventArgs e)
        {
            new CidSettingcs(this).Show();
        }

        private void btn_hardware_Click(object sender, EventArgs e)
        {
            new HardwareSetting().Show();
        }

        private void btn_printer_Click(object sender, EventArgs e)
        {
            new printerSettings().Show();
        }

        private void btn_cattest_Click(object sender, EventArgs e)
        {
            if (Properties.Settings.Default.catInterface == CatInterface.LAN.ToString())
            {
                LocalTcpClient.ValidateConnection();
            }
            else
            {
                // The serial CAT port is created only once, on the first test, with the
                // WebSockServer's current socket and this form. It is kept in PortManager's shared
                // field, so later tests and SerialStatus see the same object.
                if (PortManager.catSerial == null)
                {
                    PortManager.catSerial = new Serial(webSockServer.getWebSock(), HardwareList.CAT);
                    PortManager.catSerial.setMainForm(this);
                }
                PortManager.catSerial.ValidateConnection();
            }
        }
    }
}
