/*
 * Receives decoded WebSocket requests and carries each one out. Configuration queries are answered
 * from application settings or the hardware database, print jobs go to network printers or serial
 * devices, a local HTTP endpoint is queried and its reply relayed, and payment-terminal requests
 * are passed on. The terminal handlers take an interface type string and choose the TCP handler
 * class when it equals CatInterface.LAN.ToString(), and the serial handler class for anything
 * else. Serial devices are found through Hardware.GetHardware by port name; when that returns
 * null, they are built from the first matching database row with Hardware.Deserialize.
 */
using Fleck;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Data;
using System.Net.Http;
using System.Threading.Tasks;

namespace SystemTrayApp
{
    class SocketMessageHandler
    {
        /// <summary>
        /// Reports a bad request by invoking the connection's OnError callback with the exception;
        /// this method sends nothing to the client itself.
        /// </summary>
        public void WrongMessage(IWebSocketConnection socket)
        {
            Exception exception = new Exception("잘못된요청");
            socket.OnError(exception);
        }
        /// <summary>
        /// Replies with the saved terminal settings as one JSON object; the requesttype field marks
        /// the reply as a cat_info answer.
        /// </summary>
        public void cat_info(IWebSocketConnection socket)
        {
            JObject json = new JObject();
            json.Add("van", Properties.Settings.Default.VAN);
            json.Add("cat_interface", Properties.Settings.Default.catInterface);
            json.Add("cat_ip", Properties.Settings.Default.CAT_IP);
            json.Add("cat_serial", Properties.Settings.Default.CAT_COM);
            json.Add("cat_baud", Properties.Settings.Default.CAT_Baud);
            json.Add("device", Properties.Settings.Default.CATNAME);
            json.Add("requesttype", "cat_info");

            socket.Send(json.ToString());
        }

        /// <summary>
        /// An empty ip makes the request a no-op. Otherwise port must be numeric text, because
        /// Convert.ToInt32 throws on anything else. The data is printed only if Connect succeeded,
        /// and no reply is sent either way.
        /// </summary>
        public void kitchenPrint(JObject json, IWebSocketConnection socket)
        {
            if (json["ip"].ToString() != "")
            {
                string ip = json["ip"].ToString();
                int port = Convert.ToInt32(json["port"].ToString());
                byte[] buffer = Helper.ConvertStringCmdToBytes(json["data"]);

                LocalTcpClient lc = new LocalTcpClient(ip, port);

                buffer = Helper.ConvertUTF8ToEUCKR(buffer);
                lc.Connect();
                if (lc.isConnected)
                {
                    lc.PrintData(buffer);
                }
            }
        }
        public void KioskKitchenPrint(JObject json, IWebSocketConnection socket)
        {
            kitchenPrint(json, socket);
        }
        /// <summary>
        /// Conversion and the com lookup sit outside the try, so a missing data or com field throws
        /// to the caller. Failures inside, such as no database row for the port or a persistent
        /// value other than true or false, are only logged and nothing is sent.
        /// </summary>
        public void SendToSerial(JObject json, IWebSocketConnection socket)
        {
            byte[] content = null;
            content = Helper.ConvertStringCmdToBytes(json["data"]);
            content = Helper.ConvertUTF8ToEUCKR(content);

            string comport = json["com"].ToString();
            try
            {

                // Decides whether the port stays open after this send; with false it is closed in
                // the finally block below, even when sendData throws.
                bool persistent = Boolean.Parse(json["persistent"].ToString());

                DatabaseHandler dh = new DatabaseHandler();
                DataSet ds = dh.SelectHardwareSerialCom(comport);

                // A Hardware already known for this port is reused; only when none is found is a
                // new one built from the first database row.
                Hardware hd = Hardware.GetHardware(comport);
                if (hd == null)
                {
                    hd = Hardware.Deserialize(new String[] { ds.Tables[0].Rows[0]["hd_name"].ToString(), ds.Tables[0].Rows[0]["hd_comport"].ToString(), ds.Tables[0].Rows[0]["hd_baud"].ToString() });
                }
                // Replaces any socket attached to a reused Hardware with this request's socket
                // before the port is opened.
                hd.connectedSocket = socket;
                hd.OpenPort();
                try
                {
                    hd.sendData(content);
                }
                finally
                {
                    if (persistent == false)
                    {
                        hd.ClosePort();
                    }
                }
                ds.Dispose();
                ds = null;
            }
            catch (Exception e)
            {
                Console.WriteLine("port Connection Error - " + e.Message);
            }
        }

        /// <summary>
        /// Replies with a JSON object mapping each stored port name to its hardware name. Port
        /// names must be unique, because JObject.Add throws on a repeated property name, for
        /// example two rows with COM3.
        /// </summary>
        public void available_portlist(IWebSocketConnection socket)
        {
            DatabaseHandler dh = new DatabaseHandler();
            DataSet ds = dh.SelectHardware();

            JObject json = new JObject();
            foreach (DataRow row in ds.Tables[0].Rows)
            {
                json.Add(row["hd_comport"].ToString(), row["hd_name"].ToString());
            }

            ds.Dispose();
            ds = null;
            socket.Send(json.ToString());
            json = null;
        }

        /// <summary>
        /// Prints a list of text lines on the printer found by its fixed hardware name; each item
        /// needs text, align, font and size. If no row matches or OpenPort returns false, nothing
        /// is printed and nothing is reported.
        /// </summary>
        public void LKPrint(JObject json)
        {
            JObject[] printData = Helper.ConvertStringCmdToJson(json["data"]);
            Console.WriteLine("printData - " + printData.Length);
            DatabaseHandler dh = new DatabaseHandler();
            DataSet ds = dh.SelectHardware("Sewoo Printer");

            if (ds.Tables.Count > 0 && ds.Tables[0].Rows.Count > 0)
            {
                Hardware hd = Hardware.GetHardware(ds.Tables[0].Rows[0]["hd_comport"].ToString());

                Console.WriteLine(hd == null ? "null" : hd.ToString());

                if (hd == null)
                {
                    hd = Hardware.Deserialize(new String[] { ds.Tables[0].Rows[0]["hd_name"].ToString(), ds.Tables[0].Rows[0]["hd_comport"].ToString(), ds.Tables[0].Rows[0]["hd_baud"].ToString() });
                }

                // The order is start, one lkPrintString per item in order, paper cut, then stop;
                // the cut and stop run only after every item has been sent.
                if (hd.OpenPort())
                {
                    hd.lkPrintStart();
                    for (int i = 0; i < printData.Length; i++)
                    {
                        string text = printData[i]["text"].ToString();
                        int align = Convert.ToInt32(printData[i]["align"]);
                        int font = Convert.ToInt32(printData[i]["font"]);
                        int size = Convert.ToInt32(printData[i]["size"]);

                        hd.lkPrintString(text, align, font, size);
                    }

                    hd.LKCutPaper();

                    hd.LKPrintStop();
                }
            }
        }

        /// <summary>
        /// Sends the data field as the query string of a GET to the local HTTP server and relays
        /// the body unchanged. GetAsync does not throw on an error status, so such bodies are
        /// relayed too; only a thrown exception, such as a refused connection, produces the
        /// kiccError reply.
        /// </summary>
        public async Task ED947Request(JObject json, IWebSocketConnection socket)
        {
            string req = json["data"].ToString();
            using (var client = new HttpClient())
            {
                try
                {
                    using var response = await client.GetAsync(new Uri("http://localhost/?" + req));
                    var responseString = response.Content.ReadAsStringAsync().Result;
                    Console.WriteLine(responseString);
                    await socket.Send(responseString);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    // JsonConvert.ToString quotes and escapes the message, so a message containing
                    // a double quote still yields a valid JSON argument inside kiccError(...).
                    var reponseString = "kiccError({\"error\":\"true\",\"reason\":\"Connection Refused\",\"msg\":" + JsonConvert.ToString(e.Message) + "})";
                    await socket.Send(reponseString);
                }
            }
        }

        /// <summary>
        /// Goes straight to the serial CID handler; there is no TCP variant.
        /// </summary>
        public void CIDCall(JObject json, IWebSocketConnection socket)
        {
            CIDSerialPortMessageHandler.CIDCall(json, socket);
        }

        /// <summary>
        /// Any interfaceType other than the exact text of CatInterface.LAN, including null or a
        /// different letter case, takes the serial path; the terminal handlers below use the same
        /// rule.
        /// </summary>
        public void cardApproval(JObject json, IWebSocketConnection socket, string interfaceType)
        {
            if (interfaceType == CatInterface.LAN.ToString())
            {
                Console.WriteLine(json.ToString());
                CatTcpConnectionMessageHandler.cardApproval(json, socket);
            }
            else
            {
                CatSerialPortMessageHandler.cardApproval(json, socket);
            }
        }

        public void cashApproval(JObject json, IWebSocketConnection socket, string interfaceType)
        {
            if (interfaceType == CatInterface.LAN.ToString())
            {
                CatTcpConnectionMessageHandler.cashApproval(json, socket);
            }
            else
            {
                CatSerialPortMessageHandler.cashApproval(json, socket);
            }
        }
        
        public void selfCashApproval(JObject json, IWebSocketConnection socket, string interfaceType)
        {
            if (interfaceType == CatInterface.LAN.ToString())
            {
                CatTcpConnectionMessageHandler.SelfCashApproval(json, socket);
            }
            else
            {
                CatSerialPortMessageHandler.SelfCashApproval(json, socket);
            }
        }

        public void CardCancel(JObject json, IWebSocketConnection socket, string interfaceType)
        {
            if (interfaceType == CatInterface.LAN.ToString())
            {
                CatTcpConnectionMessageHandler.CardCancel(json, socket);
            }
            else
            {
                CatSerialPortMessageHandler.CardCancel(json, socket);
            }
        }

        public void CashCancel(JObject json, IWebSocketConnection socket, string interfaceType)
        {
            if (interfaceType == CatInterface.LAN.ToString())
            {
                CatTcpConnectionMessageHandler.CashCancel(json, socket);
            }
            else
            {
                CatSerialPortMessageHandler.CashCancel(json, socket);
            }
        }

        public void SelfCashCancel(JObject json, IWebSocketConnection socket, string interfaceType)
        {
            if (interfaceType == CatInterface.LAN.ToString())
            {
                CatTcpConnectionMessageHandler.SelfCashCancel(json, socket);
            }
            else
            {
                CatSerialPortMessageHandler.SelfCashCancel(json, socket);
            }

        }

        public void CatInitialize(JObject json, IWebSocketConnection socket, string interfaceType)
        {
            if (interfaceType == CatInterface.LAN.ToString())
            {
                CatTcpConnectionMessageHandler.CatInitialize(json, socket);
            }
            else
            {
                CatSerialPortMessageHandler.CatInitialize(json, socket);
            }
        }

        public void PrintReceipt(JObject json, IWebSocketConnection socket, string interfaceType)
        {
            if (interfaceType == CatInterface.LAN.ToString())
            {
                CatTcpConnectionMessageHandler.PrintReceipt(json, socket);
            }
            else
            {
                CatSerialPortMessageHandler.PrintReceipt(json, socket);
            }
        }

        public void PrintCMD(JObject json, IWebSocketConnection socket, string interfaceType)
        {
            if (interfaceType == CatInterface.LAN.ToString())
            {
                CatTcpConnectionMessageHandler.PrintCMD(json, socket);
            }
            else
            {
                CatSerialPortMessageHandler.PrintCMD(json, socket);
            }
        }

        /// <summary>
        /// Follows the same rule, but both branches reach the serial port, because the TCP class's
        /// KioskPrint also writes to PortManager.catSerial.
        /// </summary>
        public void KioskPrint(JObject json, IWebSocketConnection socket, string interfaceType)
        {
            if (interfaceType == CatInterface.LAN.ToString())
            {
                CatTcpConnectionMessageHandler.KioskPrint(json, socket);
            }
            else
            {
                CatSerialPortMessageHandler.KioskPrint(json, socket);
            }

        }
    }
}
