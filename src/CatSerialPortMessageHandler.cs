/*
 * Sends payment-terminal commands from WebSocket requests over one shared serial connection held
 * in PortManager.catSerial. Every handler runs the same sequence: create that Serial object for
 * the CAT hardware on first use, or else give the existing one the current request's socket; open
 * it if it is not open; turn the request's data field into bytes with
 * Helper.ConvertStringCmdToBytes; and write them. The handlers differ only in name, except
 * PrintReceipt, which also runs the bytes through Helper.ConvertUTF8ToEUCKR before writing. No
 * handler sends a reply itself; the socket is only handed to the Serial object.
 */
using Fleck;
using Newtonsoft.Json.Linq;

namespace SystemTrayApp
{
    class CatSerialPortMessageHandler
    {
        /// <summary>
        /// Creates or reuses the shared port, opens it if needed and writes the command. The same
        /// steps are repeated in each handler below, so a change to this sequence has to be made in
        /// all of them.
        /// </summary>
        public static void cardApproval(JObject json, IWebSocketConnection socket)
        {
            // The first request of any kind creates the shared instance and passes this socket to
            // the constructor; later requests reuse that instance.
            if (PortManager.catSerial == null)
            {
                PortManager.catSerial = new Serial(socket, HardwareList.CAT);
            }
            else
            {
                // The existing instance is kept, so it is given the socket of the request now
                // being served in place of the one it was created with.
                PortManager.catSerial.SetWebSock(socket);
            }

            // Opening happens on demand and the port is left open after the write, so later
            // requests skip this step.
            if(!PortManager.catSerial.isOpen)
            {
                PortManager.catSerial.Open();
            }

            // 카드결제 코드
            byte[] arr = Helper.ConvertStringCmdToBytes(json["data"]);
            // The write goes to the same instance whichever handler is called, so commands from
            // different requests share one port.
            PortManager.catSerial.writeData(arr);
        }

        /// <summary>
        /// Same steps as cardApproval; only the request type that SocketMessageHandler routes here
        /// differs.
        /// </summary>
        public static void cashApproval(JObject json, IWebSocketConnection socket)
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
        public static void SelfCashApproval(JObject json, IWebSocketConnection socket)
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

        public static void CardCancel(JObject json, IWebSocketConnection socket)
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

        public static void CashCancel(JObject json, IWebSocketConnection socket)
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

        public static void SelfCashCancel(JObject json, IWebSocketConnection socket)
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

        /// <summary>
        /// Identical to the other handlers: the command bytes come entirely from the request's data
        /// field, so nothing in this method depends on the operation.
        /// </summary>
        public static void CatInitialize(JObject json, IWebSocketConnection socket)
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

        public static void PrintReceipt(JObject json, IWebSocketConnection socket)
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
            // Only this serial handler converts the bytes before writing; PrintCMD and KioskPrint
            // write them as ConvertStringCmdToBytes returned them.
            arr = Helper.ConvertUTF8ToEUCKR(arr);
            PortManager.catSerial.writeData(arr);
        }

        public static void PrintCMD(JObject json, IWebSocketConnection socket)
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

        /// <summary>
        /// Same sequence as the others; CatTcpConnectionMessageHandler.KioskPrint also uses this
        /// shared serial instance.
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
