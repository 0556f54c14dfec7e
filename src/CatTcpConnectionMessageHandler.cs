/*
 * Sends payment-terminal commands from WebSocket requests over TCP to the terminal at the
 * configured CAT_IP address. Each handler reads the optional van field, calls doProcess, discards
 * the previous LocalTcpClient held in the static client field and builds a new one. KIS uses port
 * 5000 and gets the socket at construction. SMARTRO uses port 5501 and gets the socket at each
 * sendData call. KICC, and in every handler but cardApproval any other van value, gets the
 * one-argument constructor. The data field is converted with Helper.ConvertStringCmdToBytes and
 * sent, and exceptions raised inside the try block are shown in a message box. KioskPrint instead
 * writes to the shared serial port in PortManager.catSerial.
 */
using Fleck;
using Newtonsoft.Json.Linq;
using System;
using System.Text;
using System.Windows.Forms;

namespace SystemTrayApp
{
    class CatTcpConnectionMessageHandler
    {
        /// <summary>
        /// Holds only the client of the latest request. Every handler except KioskPrint replaces it
        /// with a new instance, so a request's client stays reachable here only until the next
        /// request arrives.
        /// </summary>
        static LocalTcpClient client;
 
        /// <summary>
        /// Looks at the client from the previous request before it is replaced, and writes a
        /// console line when that client's doProcessing flag is still set.
        /// </summary>
        public static void doProcess()
        {
            if (client != null && client.doProcessing)
            {
                Console.WriteLine("disconnect");
            }
        }

        public static void cardApproval(JObject json, IWebSocketConnection socket)
        {
            // Stays empty when the request has no van field. The matching below is exact, so only
            // the all-lowercase and all-uppercase spellings are recognised; for example, "Kis"
            // matches neither KIS test.
            string van = "";
            if (json["van"] != null)
            {
                van = json["van"].ToString();
            }
            Console.WriteLine("van = " + van);
            doProcess();
            // Clears the previous client so the van checks below start from nothing.
            client = null;
            // KIS uses port 5000 and receives the request's socket in the constructor, not in
            // sendData.
            if (van == "kis" || van == "KIS")
            {
                if (client == null)
                    client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5000, socket);
            }
            else if (van == "kicc" || van == "KICC")
            {
                // In this handler the one-argument constructor is used only when the van is KICC.
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP);
            }
            else if (van == "SMARTRO" || van == "smartro")
            {
                // SMARTRO uses port 5501; its socket is passed to the sendData call below instead.
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5501);
            }

            // Conversion runs outside the try block, so an exception from it reaches the caller
            // rather than the message box.
            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);
            try
            {
                // The van test is repeated because SMARTRO is the only branch whose sendData call
                // takes the socket.
                if (van == "SMARTRO" || van == "smartro")
                {
                    client.sendData(arr, socket);
                }
                else
                {
                    client.sendData(arr);
                }

            }
            catch (Exception e)
            {
                // Failures are reported by a message box on this PC; the catch sends nothing back
                // over the socket.
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Same flow as cardApproval, except that any van other than KIS or SMARTRO, including a
        /// missing one, falls back to the one-argument constructor, and the outgoing bytes are
        /// logged in hex on the non-SMARTRO path.
        /// </summary>
        public static void cashApproval(JObject json, IWebSocketConnection socket)
        {
            string van = "";
            if (json["van"] != null)
            {
                van = json["van"].ToString();
            }
            doProcess();
            client = null;
            if (van == "kis" || van == "KIS")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5000, socket);
            }
            else if (van == "SMARTRO" || van == "smartro")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5501);
            }

            // This fallback covers KICC, unrecognised spellings and an absent van; for example,
            // van "Smartro" matches neither test and ends up here.
            if (client == null)
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP);
            }

            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);

            try
            {
                if (van == "SMARTRO" || van == "smartro")
                {
                    client.sendData(arr, socket);
                }
                else
                {
                    // Builds a hex dump for the console with no zero padding, so bytes 0x02, 0x1B
                    // and 0x0A print as [2,1B,A].
                    string line = "[";
                    for (int i = 0; i < arr.Length; i++)
                    {
                        line += arr[i].ToString("X");
                        if (i < arr.Length - 1)
                            line += ",";
                    }
                    line += "]";

                    // Logged for every non-SMARTRO van, KIS included, whatever the label says.
                    Console.WriteLine("KIcc Buffer String = " + line);

                    

                    client.sendData(arr);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            
        }
        /// <summary>
        /// Same flow as cashApproval, without the hex log.
        /// </summary>
        public static void SelfCashApproval(JObject json, IWebSocketConnection socket)
        {
            string van = "";
            if (json["van"] != null)
            {
                van = json["van"].ToString();
            }
            doProcess();
            client = null;
            if (van == "kis" || van == "KIS")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5000, socket);
            }
            else if (van == "SMARTRO" || van == "smartro")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5501);
            }

            if (client == null)
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP);
            }

            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);
            try
            {
                if (van == "SMARTRO" || van == "smartro")
                {
                    client.sendData(arr, socket);
                }
                else
                {
                    client.sendData(arr);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Same flow as SelfCashApproval; the data field alone decides which command the terminal
        /// receives.
        /// </summary>
        public static void CardCancel(JObject json, IWebSocketConnection socket)
        {
            string van = "";
            if (json["van"] != null)
            {
                van = json["van"].ToString();
            }
            doProcess();
            client = null;
            if (van == "kis" || van == "KIS")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5000, socket);
            }
            else if (van == "SMARTRO" || van == "smartro")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5501);
            }
            if (client == null)
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP);
            }


            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);
            try
            {
                if (van == "SMARTRO" || van == "smartro")
                {
                    client.sendData(arr, socket);
                }
                else
                {
                    client.sendData(arr);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Same client selection as cashApproval, but the hex dump and an ASCII rendering of the
        /// bytes are logged for every van, before the try block.
        /// </summary>
        public static void CashCancel(JObject json, IWebSocketConnection socket)
        {
            string van = "";
            if (json["van"] != null)
            {
                van = json["van"].ToString();
            }
            doProcess();
            client = null;
            if (van == "kis" || van == "KIS")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5000, socket);
            }
            else if (van == "SMARTRO" || van == "smartro")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5501);
            }

            if (client == null)
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP);
            }

            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);

            string line = "[";
            for (int i = 0; i < arr.Length; i++)
            {
                line += arr[i].ToString("X");
                if (i < arr.Length - 1)
                    line += ",";
            }
            line += "]";

            // Encoding.ASCII turns any byte above 0x7F into '?', so this line can differ from the
            // real buffer; the hex dump logged next shows the exact bytes.
            Console.WriteLine("Encoded String = " + Encoding.ASCII.GetString(arr));
            Console.WriteLine("Buffer = " + line);

            try
            {
                if (van == "SMARTRO" || van == "smartro")
                {
                    client.sendData(arr, socket);
                }
                else
                {
                    client.sendData(arr);
                }
            }catch(Exception e)
            {
                MessageBox.Show(e.Message);
            }
            
        }

        /// <summary>
        /// Same flow as CardCancel.
        /// </summary>
        public static void SelfCashCancel(JObject json, IWebSocketConnection socket)
        {
            string van = "";
            if (json["van"] != null)
            {
                van = json["van"].ToString();
            }
            doProcess();
            client = null;
            if (van == "kis" || van == "KIS")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5000, socket);
            }
            else if (van == "SMARTRO" || van == "smartro")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5501);
            }
            if (client == null)
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP);
            }

            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);
            try
            {
                if (van == "SMARTRO" || van == "smartro")
                {
                    client.sendData(arr, socket);
                }
                else
                {
                    client.sendData(arr);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Same flow as the other TCP handlers, with an extra console line on entry.
        /// </summary>
        public static void CatInitialize(JObject json, IWebSocketConnection socket)
        {
            Console.WriteLine("catInitialize");
            string van = "";
            if (json["van"] != null)
            {
                van = json["van"].ToString();
            }
            doProcess();
            client = null;
            if (van == "kis" || van == "KIS")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5000, socket);
            }
            else if (van == "SMARTRO" || van == "smartro")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5501);
            }


            if (client == null)
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP);
            }


            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);

            try
            {
                if (van == "SMARTRO" || van == "smartro")
                {
                    client.sendData(arr, socket);
                }
                else
                {
                    client.sendData(arr);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
            
        }

        /// <summary>
        /// Unlike the payment handlers, this one converts the bytes with ConvertUTF8ToEUCKR before
        /// sending on the non-SMARTRO path.
        /// </summary>
        public static void PrintReceipt(JObject json, IWebSocketConnection socket)
        {
            string van = "";
            if (json["van"] != null)
            {
                van = json["van"].ToString();
            }
            Console.WriteLine("van = " + van);
            doProcess();
            client = null;
            if (van == "kis" || van == "KIS")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5000, socket);
            }
            else if (van == "SMARTRO" || van == "smartro")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5501);
            }
            if (client == null)
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP);
            }

            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);

            try
            {
                if (van == "SMARTRO" || van == "smartro")
                {
                    client.sendData(arr, socket);
                }
                else
                {
                    // The conversion sits inside the try, so its failures go to the message box;
                    // SMARTRO bytes are sent unconverted.
                    byte[] cpy = Helper.ConvertUTF8ToEUCKR(arr);
                    client.sendData(cpy);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Same as PrintReceipt: bytes are converted before sending on the non-SMARTRO path and
        /// left unconverted for SMARTRO.
        /// </summary>
        public static void PrintCMD(JObject json, IWebSocketConnection socket)
        {
            string van = "";
            if (json["van"] != null)
            {
                van = json["van"].ToString();
            }
            doProcess();
            client = null;
            if (van == "kis" || van == "KIS")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5000, socket);
            }
            else if (van == "SMARTRO" || van == "smartro")
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP, 5501);
            }
            if (client == null)
            {
                client = new LocalTcpClient(Properties.Settings.Default.CAT_IP);
            }

            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);
            try
            {
                if (van == "SMARTRO" || van == "smartro")
                {
                    client.sendData(arr, socket);
                }
                else
                {
                    byte[] cpy = Helper.ConvertUTF8ToEUCKR(arr);
                    client.sendData(cpy);
                }

            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Ignores the van and the TCP client entirely. It uses the serial instance shared with
        /// CatSerialPortMessageHandler, creating it, handing it this socket and opening it as those
        /// handlers do, and it leaves the static client field untouched.
        /// </summary>
        public static void KioskPrint(JObject json, IWebSocketConnection socket)
        {
            if (PortManager.catSerial == null)
            {
                PortManager.catSerial = new Serial(socket, HardwareList.CAT);
            }
            else
            {
                PortManager.catSerial.SetWebSock(socket);
            }

            if (!PortManager.catSerial.isOpen)
            {
                PortManager.catSerial.Open();
            }
            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);
            PortManager.catSerial.writeData(arr);
        }
    }
}
