using Fleck;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace SystemTrayApp
{
    internal class WebSockServer
    {
        
        private SocketMessageHandler message_handler;
        private WebSocketServer server;
        //2020.07.10 한명만 허용하도록
        private IWebSocketConnection socket;

        private int count;
        private string CatIp = Properties.Settings.Default.CAT_IP;
        /// <summary>
        /// Holds zero or one connection: OnOpen adds only when it is empty, and OnError and OnClose
        /// act only when the failing or closing connection is its first element.
        /// </summary>
        private List<IWebSocketConnection> connectedSocket = new List<IWebSocketConnection>();

        private Form1 mainFrm;
        private LocalTcpClient client;

        /// <summary>
        /// Dispose stops the Fleck listener, and the reference is then dropped.
        /// </summary>
        public void StopServer()
        {
            server.Dispose();
            this.server = null;
        }

        public IWebSocketConnection getWebSock() {
            return this.socket;
        }

        public WebSockServer(TcpServer tcpserver, Form1 frm)
        {
            this.message_handler = new SocketMessageHandler();
            this.mainFrm = frm;
            this.server = new WebSocketServer("ws://0.0.0.0:49999");
            // RestartAfterListenError has Fleck restart the listener after a listen error instead
            // of stopping. NoDelay turns off Nagle's algorithm so small replies go out at once.
            this.server.RestartAfterListenError = true;
            this.server.ListenerSocket.NoDelay = true;
            try
            {
                // These handlers are registered once per incoming connection; each closure's
                // socket parameter is that connection and hides the field of the same name, which
                // is reached as this.socket.
                this.server.Start(socket =>
                {
                    // An error on the stored connection empties connectedSocket so the next local
                    // client is admitted; errors on other connections are only logged.
                    socket.OnError = error =>
                    {
                        if (this.connectedSocket.ToArray().Length != 0)
                        {
                            if (this.connectedSocket[0].Equals(socket))
                            {
                                connectedSocket.Remove(socket);
                            }
                        }
                        Console.WriteLine(error);
                    };
                    socket.OnOpen = () =>
                    {
                        string clientIP = socket.ConnectionInfo.ClientIpAddress;

                        Console.WriteLine("onopen");

                        // A plain string compare, so only IPv4 loopback is served; an IPv6
                        // loopback address such as ::1 differs and is closed like a remote client.
                        if (clientIP == "127.0.0.1")
                        {
                            if (this.connectedSocket.ToArray().Length == 0)
                            {

                                this.socket = socket;
                                this.connectedSocket.Add(this.socket);
                                Console.WriteLine("Connected " + socket.ConnectionInfo.Host);
                                // Invoke로 Thread간 내부의 GUI를 접근하기
                                if (this.mainFrm.InvokeRequired)
                                {
                                    del_CheckConnected d_conn = new del_CheckConnected(this.mainFrm.CheckConnected);
                                    this.mainFrm.Invoke(d_conn, new Object[] { true });
                                }
                                else
                                {
                                    this.mainFrm.CheckConnected(true);
                                }
                            }
                            else
                            {
                                socket.Close();
                                return;
                            }
                        }
                        else
                        {
                            socket.Close();
                            return;
                        }

                        // Reached only for the admitted connection, since every rejecting branch
                        // returns right after closing the socket.
                        Console.WriteLine(clientIP);
                        // GetClientHandler returns the handler created by TcpServer.Start, so the
                        // TCP server must have been started before a client connects.
                        tcpserver.GetClientHandler().SetWebSock(socket);

                        // The setting is compared with the enum name, so it must read exactly
                        // Serial for the CAT serial object to be created or rebound.
                        var m_com = Properties.Settings.Default.catInterface;
                        if (m_com == CatInterface.Serial.ToString())
                        {
                            if (PortManager.catSerial == null)
                            {
                                // The CAT serial object is created once and reused, with only its
                                // socket swapped on later connections; the CID serial object is
                                // only rebound here, never created.
                                PortManager.catSerial = new Serial(socket, HardwareList.CAT);
                            }
                            else
                            {
                                PortManager.catSerial.SetWebSock(socket);
                            }
                            PortManager.catSerial.setMainForm(this.mainFrm);
                        }
                        if (PortManager.CIDSerial != null)
                            PortManager.CIDSerial.SetWebSock(socket);
                    };
                    // Only the stored connection's close resets state; closing a connection
                    // rejected in OnOpen reaches the else branch and is just logged.
                    socket.OnClose = () =>
                    {
                        Console.WriteLine("Disconnected " + socket.ConnectionInfo.Host);

                        if (connectedSocket.ToArray().Length != 0)
                        {
                            if (this.connectedSocket[0].Equals(socket))
                            {
                                connectedSocket.Clear();
                                this.socket = null;
                                if (this.mainFrm.InvokeRequired)
                                {
                                    del_CheckConnected d_conn = new del_CheckConnected(this.mainFrm.CheckConnected);
                                    this.mainFrm.Invoke(d_conn, new Object[] { false });
                                }
                                else
                                {
                                    this.mainFrm.CheckConnected(false);
                                }

                                // The serial objects are given null, and the next admitted
                                // connection rebinds them in OnOpen.
                                if (PortManager.catSerial != null)
                                {
                                    PortManager.catSerial.SetWebSock(null);
                                }

                                if (PortManager.CIDSerial != null)
                                {
                                    PortManager.CIDSerial.SetWebSock(null);
                                }
                            }
                            else {
                                Console.WriteLine("다른 클라이언트");
                            }
                        }
                    };
                    // Any exception thrown while parsing or handling a message, including
                    // malformed JSON, is caught here and its stack trace is shown in a message
                    // box.
                    socket.OnMessage = async message =>
                    {
                        try
                        {
                            await MessageHandler(message, socket);
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.StackTrace);
                        }
                    };
                });
            }
            catch (WebSocketException e)
            {
                Console.WriteLine(e.Message);
            }
        }

        /// <summary>
        /// A missing van or datatype becomes an empty string, but a missing requesttype makes
        /// ToString run on null and throw, which the OnMessage catch reports.
        /// </summary>
        private async Task MessageHandler(string message, IWebSocketConnection socket)
        {
            JObject json = JObject.Parse(message);
            Console.WriteLine("request Type = " + json["requesttype"]);
            string reqType = json["requesttype"].ToString();
            string van = "";
            if (json["van"] != null) {
                van = json["van"].ToString();
            }

            string dataType = "";
            if (json["datatype"] != null) {
                dataType = json["datatype"].ToString();
            }
            dataType = dataType == String.Empty ? "string" : dataType;
            // IfType is read once per message and passed to the payment and print handlers; the
            // request case also tests it.
            string IfType = Properties.Settings.Default.catInterface;
            Console.WriteLine("switching Request type");
            // Matching is case-sensitive, and a requesttype not listed here falls through without
            // any reply.
            switch (reqType)
            {
                // An empty requesttype string is answered through WrongMessage.
                case ""://Wrong Message
                    this.message_handler.WrongMessage(socket);
                    break;
                case "cat_info":
                    this.message_handler.cat_info(socket);
                    break;
                case "kitchenPrint":
                    this.message_handler.kitchenPrint(json, socket);
                    break;
                case "KioskKitchenPrint":
                    this.message_handler.KioskKitchenPrint(json, socket);
                    break;
                case "sendToSerial":
                    this.message_handler.SendToSerial(json, socket);
                    break;
                case "available_portlist":
                    this.message_handler.available_portlist(socket);
                    break;
                case "LKPrint":
                    this.message_handler.LKPrint(json);
                    break;
                // For example, a message with requesttype request and van KICC runs ED947Request
                // only if catInterface is http; any other van or interface ends silently. This is
                // the only case that is awaited.
                case "request":
                    if (IfType != "http")
                        break;

                    // Only the spellings kicc and KICC pass; Kicc or any other van is ignored.
                    if (van != "kicc" && van != "KICC")
                        break;

                    await this.message_handler.ED947Request(json, socket);
                    break;
                // Three spellings of the card approval type reach the same handler.
                case "cardApproval":
                case "CardApproval":
                case "cardapproval":
                    this.message_handler.cardApproval(json, socket, IfType);
                    break;
                case "cashApproval":
                    this.message_handler.cashApproval(json, socket, IfType);
                    break;
                case "selfCashApproval":
                    this.message_handler.selfCashApproval(json, socket, IfType);
                    break;
                case "cardCancel":
                    this.message_handler.CardCancel(json, socket, IfType);
                    break;
                case "cashCancel":
                    this.message_handler.CashCancel(json, socket, IfType);
                    break;
                case "selfCashCancel":
                    this.message_handler.SelfCashCancel(json, socket, IfType);
                    break;
                case "initialize":
                    this.message_handler.CatInitialize(json, socket, IfType);
                    break;
                case "testprint":
                    this.message_handler.PrintReceipt(json, socket, IfType);
                    break;
                case "print":
                    this.message_handler.PrintCMD(json, socket, IfType);
                    break;
                case "kioskprint":
                    this.message_handler.KioskPrint(json, socket, IfType);
                    break;
                case "call":
                    this.message_handler.CIDCall(json, socket);
                    break;
                case "openPreference":
                    Console.WriteLine("openPreference");
                    if (this.mainFrm != null)
                    {
                        // The message arrives on a Fleck thread, so ActivateFrom is passed to the
                        // form's UI thread through Invoke when that is needed.
                        if (this.mainFrm.InvokeRequired)
                        {
                            this.mainFrm.Invoke(new del_activateForm(this.mainFrm.ActivateFrom));
                        }
                        else {
                            
                            this.mainFrm.ActivateFrom();
                        }
                    }
                    break;
            }
        }

        //간혹 액세스하는 스레드가 다른 스레드에서 소유하고 있기 때문에 해당 컨트롤을 만든 스레드가 
        //이 작업을 실행할 수 없다는 에러가 발생할 경우
        private delegate void del_CheckConnected(bool conn);
        private delegate void del_activateForm();
    }
}
