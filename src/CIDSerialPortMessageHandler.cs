/*
 * Forwards a request's data field, converted by CIDHelper.OutgoingProc, to the shared CID serial
 * port, and silently drops the request when that port is missing or closed.
 */
using Fleck;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace SystemTrayApp
{
    class CIDSerialPortMessageHandler
    {
        public static void CIDCall(JObject json, IWebSocketConnection socket)
        {
            if (PortManager.CIDSerial != null && PortManager.CIDSerial.isOpen)
            {
                byte[] arr = CIDHelper.OutgoingProc(json["data"].ToString());
                PortManager.CIDSerial.writeData(arr);
            }
        }
    }
}
