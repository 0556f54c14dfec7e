/*
 * Wraps one configured device, given by a name, a serial port name and a baud rate, and forwards
 * the bytes it receives as a JSON message over the attached WebSocket connection. A static
 * registry keyed by port name holds the first instance that opened each port. A later instance
 * opening the same name takes over that instance's SerialPort instead of opening a second one.
 * Devices named "Sewoo Printer" skip the SerialPort and go through the static LKPrint calls.
 * Serialize and Deserialize map an instance to and from three strings: name, port, baud.
 */
using Fleck;
using Newtonsoft.Json.Linq;
using System;
using System.IO.Ports;

namespace SystemTrayApp
{
    public class Hardware
    {
        const int FS = 0x1C;
        const int STX = 0x02;
        const int ETX = 0x03;
        /// <summary>
        /// Filled only by OpenPort, with the instance that first opened each port name. No member
        /// removes an entry, so a closed port stays registered and is reopened through its owner.
        /// </summary>
        private static System.Collections.Generic.Dictionary<string, Hardware> HdList
            = new System.Collections.Generic.Dictionary<string, Hardware>();

        private SerialPort port = new SerialPort();

        public string deviceName { get; set; } = System.String.Empty;
        public string COM { get; set; } = System.String.Empty;
        public int BAUD_Speed { get; set; }

        /// <summary>
        /// Null until set from outside; received data is dropped while it is null or unavailable.
        /// </summary>
        public IWebSocketConnection connectedSocket { get; set;}

        /// <summary>
        /// The handler is attached once at construction and stays attached, so a reopened
        /// instance still forwards data.
        /// </summary>
        public Hardware()
        {
            port.DataReceived += Port_DataReceived;
        }

        /// <summary>
        /// Expects the order Serialize writes. data[2] must hold an integer, or Convert.ToInt32
        /// throws.
        /// </summary>
        public static Hardware Deserialize(string[] data)
        {
            return new Hardware
            {
                deviceName = data[0],
                COM = data[1],
                BAUD_Speed = Convert.ToInt32(data[2]),
            };
        }

        /// <summary>
        /// SerialPort raises this on a secondary thread, and each call reads every byte buffered at
        /// that moment.
        /// </summary>
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs args)
        {
            // The bytes as the device sent them, so non-ASCII bytes reach the page unchanged.
            byte[] data = new byte[port.BytesToRead];
            port.Read(data, 0, data.Length);
            JObject jsonObj = new JObject();
            jsonObj["reqeuesttype"] = "ReceiveFromSerial";
            jsonObj["com"] = COM;
            // Json.NET writes a byte array value as a base64 string.
            jsonObj["data"] = data;
            // The bytes are already read out of the port buffer, so without a usable socket they
            // are lost.
            if (connectedSocket != null && connectedSocket.IsAvailable)
            {
                connectedSocket.Send(jsonObj.ToString());
            }
        }

        public static Hardware GetHardware(string com)
        {
            if(HdList.ContainsKey(com))
            {
                Console.WriteLine("hhh");
                return HdList[com];
            }
            return null;
        }
        public bool OpenPort()
        {
            bool isOpen = false;
            // An empty port name or a baud of 0 returns false without touching any port.
            if (!string.IsNullOrEmpty(COM) && BAUD_Speed != 0)
            {
                if (deviceName != "Sewoo Printer")
                {
                    if(!HdList.ContainsKey(COM))
                    {
                        port.PortName = COM;
                        port.BaudRate = BAUD_Speed;
                        Console.WriteLine(port.IsOpen);
                        if (!port.IsOpen)
                        {
                            // SerialPort.Open throws when the port cannot be opened, so the Add
                            // below is skipped and the name stays unregistered.
                            port.Open();
                        }
                        isOpen = port.IsOpen;
                        HdList.Add(COM, this);
                    }
                    else{
                        // Reopens the registered owner's port, which this instance then shares,
                        // so DataReceived fires on the owner and goes to its socket.
                        port = HdList[COM].port;
                        // This instance's BAUD_Speed is not applied; the owner's port keeps the
                        // baud it was first opened with.
                        if (!HdList[COM].port.IsOpen) {
                            HdList[COM].port.Open();
                        }
                        isOpen = HdList[COM].port.IsOpen;
                    }
                }
                else
                {
                    int lkResult = LKPrint.OpenPort(COM, BAUD_Speed);
                    // A result of 0 counts as open; any other value counts as not open.
                    isOpen = lkResult == 0;
                }
            }
            return isOpen;
        }

        /// <summary>
        /// Closes the port held in HdList for that name; returns true once it is closed, false
        /// when it was not open.
        /// </summary>
        public static bool ClosePort(string com)
        {
            // An unregistered name gets a new, never-opened SerialPort just to read IsOpen, so the
            // result is false.
            SerialPort tempPort = HdList.ContainsKey(com) ? HdList[com].port : new SerialPort(com);
            if (tempPort.IsOpen)
            {
                tempPort.Close();
            }
            else
            {
                 return false;
            }
            return !tempPort.IsOpen;
        }
        /// <summary>
        /// Returns true when the port was closed, as the LKPrint branch does. The entry stays in
        /// HdList.
        /// </summary>
        public bool ClosePort()
        {
            bool isClose = false;
            if (deviceName != "Sewoo Printer")
            {
                // For an instance that joined a registered name, port is the owner's object, so
                // this closes the port for the owner too.
                if (port != null && port.IsOpen)
                {
                    port.Close();
                    isClose = !port.IsOpen;
                }
            }
            else
            {
                int lkResult = LKPrint.ClosePort();
                isClose = lkResult == 0;
            }
            return isClose;
        }


        /// <summary>
        /// On a closed port SerialPort.Write throws; for "Sewoo Printer" nothing is sent.
        /// </summary>
        public void sendData(byte[] data)
        {
            if (!deviceName.Equals("Sewoo Printer"))
            {
                port.Write(data, 0, data.Length);
            }
        }

        public void SetLKPrintWidth(int width)
        {
            LKPrint.PrintingWidth(width);
        }
        public void lkPrintStart()
        {
            LKPrint.PrintStart();
        }
        /// <summary>
        /// Also closes the LKPrint port, so OpenPort must run again before more printing.
        /// </summary>
        public void LKPrintStop()
        {
            LKPrint.PrintStop();
            LKPrint.ClosePort();
        }

        public void LKCutPaper()
        {
            LKPrint.CutPaper();
        }
        public void lkPrintString(string str, int align, int option, int size)
        {
            LKPrint.PrintText(str, align, option, size);
        }

        public string[] Serialize() {
            return new string[]{deviceName, COM, BAUD_Speed.ToString()};
        }
    }
}
