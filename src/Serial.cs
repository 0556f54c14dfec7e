/*
 * Bridges one serial port to a Fleck WebSocket connection for one of two devices picked by
 * HardwareList. For a CAT device it reads framed replies byte by byte and forwards them as JSON.
 * For a CID device it parses ETX-terminated text records into channel, opcode and a formatted
 * phone number. The constructor builds the port from application settings, and Port_DataReceived
 * branches on the hardware and on the VAN setting (KICC or KIS), each with its own framing rules.
 * writeData trims trailing zero bytes before writing, and Close releases the port and refreshes
 * the form's serial status, marshalling to the UI thread when needed.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.IO.Ports;
using System.Net.NetworkInformation;
using System.Text;

using Fleck;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;

namespace SystemTrayApp
{
    public class Serial
    {
        /// <summary>
        /// Stays null when the matching COM setting is empty or the hardware is neither CAT nor
        /// CID; Close and ValidateConnection test for null before using it.
        /// </summary>
        private SerialPort port;
        private Form1 frm;
        /// <summary>
        /// A copy of port.IsOpen taken after each open, write or close attempt; the port does not
        /// update it by itself.
        /// </summary>
        public bool isOpen { get; set; }
        /// <summary>
        /// For KICC this is set true just before a command is written. While it is false,
        /// Port_DataReceived closes the port instead of reading. It is set by the acknowledgement
        /// check, and cleared once a response has been sent to the socket.
        /// </summary>
        private bool isWriting = false;
        private int NUL = 0;

        /// <summary>
        /// Collects CID text across DataReceived events until the last character received is ETX.
        /// </summary>
        private StringBuilder buff = new StringBuilder();
        /// <summary>
        /// Control byte values compared with the ints returned by ReadByte. ETX also ends a CID
        /// record and is the value kept in chkbits.
        /// </summary>
        private int STX = 0x02;
        private int EOT = 0x04;
        private int ACK = 0x06;
        private int ETX = 0x03;
        private int CMD = 0xfd;

        /// <summary>
        /// Set true when KIS data arrives and reset only by Close, so KisTimeout can tell whether
        /// anything came in during its wait.
        /// </summary>
        private bool KISReceive = false;
        private HardwareList hardware;

        /// <summary>
        /// KICC receive buffer. Bytes are stored only while bIdx &lt; Length - 5 (2043), so at most
        /// 2043 bytes are kept. It is recreated after the acknowledgement check and set to null
        /// once a response has been copied out.
        /// </summary>
        private byte[] buf = new byte[2048];

        private IWebSocketConnection socket;
        /// <summary>
        /// Number of bytes stored in buf for the current KICC response; reset to 0 by the
        /// acknowledgement check.
        /// </summary>
        private int bIdx = 0;
        /// <summary>
        /// Holds ETX after a KICC response frame has ended, so the next DataReceived event treats
        /// the incoming bytes as an acknowledgement check instead of a new response.
        /// </summary>
        private int chkbits = 0;

        public Serial(IWebSocketConnection socket, HardwareList hardware)
        {
            this.socket = socket;
            this.hardware = hardware;
            // A CAT port uses 10240-byte buffers and the baud rate from settings. Only for KICC is
            // it opened here; for other VAN values it is left closed until Open or writeData opens
            // it.
            if (hardware == HardwareList.CAT)
            {
                if (Properties.Settings.Default.CAT_COM != "")
                {
                    port = new SerialPort(Properties.Settings.Default.CAT_COM, Properties.Settings.Default.CAT_Baud);
                    Console.WriteLine("port com - " + port.PortName);
                    port.WriteBufferSize = 10240;
                    port.ReadBufferSize = 10240;
                    port.Parity = Parity.None;
                    port.DataBits = 8;

                    port.DataReceived += new SerialDataReceivedEventHandler(Port_DataReceived);
                    port.ErrorReceived += new SerialErrorReceivedEventHandler(Port_ErrorReceived);
                    port.PinChanged += new SerialPinChangedEventHandler(Port_PinChanged);
                    port.Disposed += new EventHandler(Port_Disposed);

                    // Open returns early for KICC, so this constructor and writeData are the only
                    // places that open a KICC port.
                    if (Properties.Settings.Default.VAN == VAN.KICC.ToString())
                    {
                        try
                        {
                            port.Open();
                        }
                        catch (UnauthorizedAccessException uae)
                        {
                            Console.WriteLine(uae.Message);
                        }
                        catch (IOException ioe)
                        {
                            Console.WriteLine(ioe.Message);
                        }
                        isOpen = port.IsOpen;
                        if (frm != null)
                        {
                            if (frm.InvokeRequired)
                            {
                                frm.Invoke(new NoArgsCallback(frm.SerialStatus));
                            } else
                            {
                                frm.SerialStatus();
                            }
                                
                        }

                    }
                }
            }
            else if(hardware == HardwareList.CID)
            {
                if (Properties.Settings.Default.CID_COM != "")
                {
                    // A CID port uses a fixed 19200 baud with DTR and RTS raised, and it is opened
                    // for every VAN value.
                    port = new SerialPort(Properties.Settings.Default.CID_COM, 19200);
                    port.Parity = Parity.None;
                    port.DataBits = 8;
                    port.DtrEnable = true;
                    port.RtsEnable = true;
                    port.DataReceived += new SerialDataReceivedEventHandler(Port_DataReceived);
                    port.ErrorReceived += new SerialErrorReceivedEventHandler(Port_ErrorReceived);
                    port.PinChanged += new SerialPinChangedEventHandler(Port_PinChanged);
                    port.Disposed += new System.EventHandler(Port_Disposed);



                    try
                    {
                        port.Open();
                        isOpen = port.IsOpen;
                    }
                    catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                    {
                        // An open failure leaves isOpen false and is sent to the page, if one is connected.
                        if(socket != null)
                        {
                            // The error goes out in the same envelope as CID events: devicetype,
                            // devicename and a response object, with the exception text as value.
                            JObject jSend = new JObject();
                            JObject jresponse = new JObject();
                            jresponse["channel"] = "";
                            jresponse["OPcode"] = "";
                            jresponse["value"] = e.Message;
                            jSend["devicetype"] = "CID";
                            jSend["devicename"] = Properties.Settings.Default.CIDNAME;
                            jSend["response"] = jresponse;
                            socket.Send(jSend.ToString());
                        }
                    }

                }
            }else
            {

            }
        }
        public void SetWebSock(IWebSocketConnection socket) { this.socket = socket; }
        /// <summary>
        /// Blocks inside port.ReadByte until a byte arrives or the read timeout expires. Returns -1
        /// without reading when the port is closed.
        /// </summary>
        public int ReadByte()
        {
            if (port.IsOpen)
                return port.ReadByte();
            else
            {
                return -1;
            }
        }
        /// <summary>
        /// If no KIS data has arrived, the port is closed. If data has arrived, the check runs
        /// again 5 seconds later.
        /// </summary>
        private async void KisTimeout()
        {
            if(port != null && !port.IsOpen)
            {
                return;
            }
            if (port == null)
            {
                return;
            }
            Console.WriteLine("Check Kis receive data");
            // The check resumes after five seconds. Because only Close resets KISReceive, once any
            // data has arrived the recursive call repeats the check every five seconds, and the
            // chain ends when the port is found closed or null.
            await Task.Delay(5000);
            if (!KISReceive)
            {
                try
                {
                    Close();
                }
                catch (Exception)
                {
                    
                }
                Console.WriteLine("No data");

            }
            else
            {
                Console.WriteLine("Receive Data");
                // Each call returns at its await, so the repeated calls do not deepen the stack.
                KisTimeout();
            }

        }

        /// <summary>
        /// Does nothing for KICC. If opening fails, the exception is swallowed and isOpen keeps its
        /// earlier value.
        /// </summary>
        public void Open()
        {
            if (Properties.Settings.Default.VAN == VAN.KICC.ToString())
                return;
            try
            {
                if (!port.IsOpen)
                {
                    port.Open();
                }
                isOpen = port.IsOpen;
            }catch(Exception e)
            {
                if (socket != null)
                    return;
            }
            
        }
        /// <summary>
        /// Passes one complete CID record to ProcesBuffer.
        /// </summary>
        private void msgD2P(string data)
        {
            ProcesBuffer(data);
        }

        
        /// <summary>
        /// A device-info record (empty channel, opcode P) is not forwarded to the socket. Its value
        /// is the single-quoted JSON text built by ProcesBuffer, which Json.NET accepts. The name
        /// and ver are saved to settings and the form is refreshed. Every other event is sent to
        /// the socket with keys channel, Opcode and value.
        /// </summary>
        private void msg(string channel, string opcode, string value)
        {


            if (channel.Equals("") && opcode.Equals("P"))
            {
                try
                {
                    JObject jdata = (JObject)JsonConvert.DeserializeObject(value);
                    Properties.Settings.Default.CIDNAME = jdata["name"].ToString();
                    Properties.Settings.Default.CIDVER = jdata["ver"].ToString();
                    Properties.Settings.Default.Save();
                    if (frm != null)
                    {
                        if (frm.InvokeRequired)
                        {
                            frm.Invoke(new NoArgsCallback(frm.Device_Info));
                        }
                        else
                        {
                            frm.Device_Info();
                        }
                    }
                    Console.WriteLine("asdad");
                }catch(Exception e)
                {
                    MessageBox.Show(e.Message);
                }
                return;

            }
            JObject jresponse = new JObject();
            jresponse.RemoveAll();
            // Key order in the response is channel, Opcode, value.
            jresponse.Add("channel", channel);

            jresponse.Add("Opcode", opcode);
            jresponse.Add("value", value);
            JObject jSend = new JObject();
            jSend["devicetype"] = "CID";
            jSend["devicename"] = Properties.Settings.Default.CIDNAME;
            jSend["response"] = jresponse;
            socket.Send(jSend.ToString());
        }
        /// <summary>
        /// A record has a leading character at index 0, the channel at index 1 and the opcode at
        /// index 2, with the payload from index 3. Opcodes other than I, P, K, S and E are ignored.
        /// </summary>
        private void ProcesBuffer(string buff)
        {
            string channel = buff.Substring(1,1);
            
            string opcode = buff.Substring(2, 1);
            Console.WriteLine(buff);
            switch (opcode)
            {
                // Incoming-number events. The character at index 3 selects the format and is also
                // sent as the opcode, so the page receives P, C, O or the first digit, never I.
                case "I":
                    switch (buff.Substring(3, 1)){
                        case "P":
                            msg(channel, buff.Substring(3, 1), "발신번호표시금지");
                            break;
                        case "C":
                            msg(channel, buff.Substring(3, 1), "공중전화");
                            break;
                        case "O":
                            msg(channel, buff.Substring(3, 1), "발신번호수집불가");
                            break;
                        // A leading 0 means an area code. With 2 at index 4, the prefix is two
                        // digits: "021234567 " gives 02-123-4567 when index 12 is a space, and
                        // "0212345678" gives 02-1234-5678. Otherwise the prefix is three digits:
                        // index 13 being a space picks 3-3-4, and "01012345678" gives
                        // 010-1234-5678.
                        case "0":
                            if (buff.Substring(4, 1) == "2")
                            {
                                if (buff.Substring(12, 1) == " ")
                                {
                                    msg(channel, buff.Substring(3, 1), buff.Substring(3, 2) + "-" + buff.Substring(5, 3) + "-" + buff.Substring(8, 4));
                                }
                                else
                                {
                                    msg(channel, buff.Substring(3, 1), buff.Substring(3, 2) + "-" + buff.Substring(5, 4) + "-" + buff.Substring(9, 4));
                                }
                            }
                            else
                            {
                                if (buff.Substring(13, 1) == " ")
                                {
                                    msg(channel, buff.Substring(3, 1), buff.Substring(3, 3) + "-" + buff.Substring(6, 3) + "-" + buff.Substring(9, 4));
                                }
                                else
                                {
                                    msg(channel, buff.Substring(3, 1), buff.Substring(3, 3) + "-" + buff.Substring(6, 4) + "-" + buff.Substring(10, 4));
                                }
                            }
                            break;
                        // A number not starting with 0 uses space positions to pick the format.
                        // Eight digits followed by a space at index 11 give 4-4, so "15881234"
                        // becomes 1588-1234. A space at index 14 gives 1-3-3-4 over 11 characters.
                        // Anything else gives 2-3-3-4 over 12 characters.
                        default:
                            if (buff.Substring(11, 1) == " ")
                            {
                                msg(channel, buff.Substring(3, 1), buff.Substring(3, 4) + "-" + buff.Substring(7, 4));
                            }
                            else if (buff.Substring(14, 1) == " ")
                            {
                                msg(channel, buff.Substring(3, 1), buff.Substring(3, 1) + "-" + buff.Substring(4, 3) + "-" + buff.Substring(7, 3) + "-" + buff.Substring(10, 4));
                            }
                            else
                            {
                                msg(channel, buff.Substring(3, 1), buff.Substring(3, 2) + "-" + buff.Substring(5, 3) + "-" + buff.Substring(8, 3) + "-" + buff.Substring(11, 4));
                            }
                            break;
                    }
                    break;
                case "P":
                    // Name is the 8 characters from index 9 and version the 3 from index 17. The
                    // empty channel routes this into msg's settings update instead of the socket.
                    msg("", "P", "{'name':'"+buff.Substring(9,8)+"','ver':'"+buff.Substring(17,3)+"'}");
                    break;
                case "K":
                    // K, S and E are status events sent with an empty channel and a fixed text
                    // value.
                    msg("", "K", "자동다이얼이 완료되었습니다. 수화기를 들어주세요.");
                    break;
                case "S":
                    msg("", "S", "사용중");
                    break;
                case "E":
                    msg("", "E", "휴지중");
                    break;
            }
            
        }
        /// <summary>
        /// Until this is called, the SerialStatus and Device_Info form refreshes are skipped.
        /// </summary>
        public void setMainForm(Form1 frm)
        {
            this.frm = frm;
        }

        /// <summary>
        /// Acts only for the messages "initialize" and "print"; any other message writes nothing.
        /// Errors while opening are ignored, and the outcome shows up in isOpen.
        /// </summary>
        public void writeData(byte[] buf, string message)
        {
            if(message == "initialize" || message == "print")
            {
                try
                {
                    if (!port.IsOpen)
                    {
                        port.Open();
                    }
                }catch(Exception e)
                {

                }
                isOpen = port.IsOpen;
                Console.WriteLine("isopen : " + isOpen);
                if (frm != null)
                {
                    if (frm.InvokeRequired)
                    {
                        frm.Invoke(new NoArgsCallback(frm.SerialStatus));
                    }
                    else
                    {
                        frm.SerialStatus();
                    }

                }

                if (isOpen)
                {
                    try
                    {
                        // Trailing zero bytes are trimmed before writing. For {0x02, 0x41, 0x03,
                        // 0, 0}, idx steps 4, 3, 2, and three bytes are sent. An empty or all-zero
                        // buffer ends in an exception, which the catch shows in a message box.
                        int idx = buf.Length - 1;
                        while (buf[idx] == 0)
                        {
                            idx--;
                        }
                        byte[] data = new byte[idx + 1];
                        Array.Copy(buf, data, idx + 1);
                        Console.WriteLine(data.Length);
                        // Set before writing so the KICC reply arriving on the DataReceived thread
                        // is accepted instead of closing the port.
                        isWriting = true;
                        Console.WriteLine("write data - " + data.Length);
                        port.Write(data, 0, data.Length);
                        buf = null;

                    }
                    catch(Exception e)
                    {
                        MessageBox.Show(e.Message);
                    }
                    finally
                    {
                        // Returns only once BytesToWrite reaches zero, so the caller waits until
                        // the driver has taken all of the output.
                        while (port.BytesToWrite > 0)
                        {
                            Console.WriteLine("aaga");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Same trimming and write as the two-argument overload, but with no message filter. Open
        /// failures are shown in a message box, and there is no wait for the output buffer to
        /// drain.
        /// </summary>
        public void writeData(byte[] buf)
        {
            try
            {
                if (!port.IsOpen)
                {
                    port.Open();
                }
            }catch(UnauthorizedAccessException e)
            {
                MessageBox.Show(e.Message);
            }catch(IOException e)
            {
                MessageBox.Show(e.Message);
            }
            
            isOpen = port.IsOpen;
            Console.WriteLine("isopen : " + isOpen);
            if (frm != null)
            {
                if (frm.InvokeRequired)
                {
                    Console.WriteLine("frm ");
                    frm.Invoke(new NoArgsCallback(frm.SerialStatus));
                }
                else
                {
                    frm.SerialStatus();
                }

            }
            if (isOpen)
            {
                try
                {
                    int idx = buf.Length - 1;
                    while (buf[idx] == 0)
                    {
                        idx--;
                    }
                    byte[] data = new byte[idx + 1];
                    Array.Copy(buf, data, idx + 1);
                    Console.WriteLine(data.Length);
                    Console.WriteLine("Write byte size :" + port.BytesToWrite.ToString());
                    isWriting = true;
                    port.Write(data, 0, data.Length);
                    Console.WriteLine("Write byte size :" + port.BytesToWrite.ToString());
                    buf = null;
                }
                catch(Exception e)
                {
                    MessageBox.Show(e.Message);
                }
            }

        }
        /// <summary>
        /// CAT only. Opens the port (a no-op for KICC), writes the VAN-specific initialize command
        /// built by KiccHelper or KisHelper, then closes the port right after the write. The VAN
        /// check here accepts both "KICC" and "kicc".
        /// </summary>
        public void ValidateConnection()
        {
            if(hardware == HardwareList.CAT && port != null)
            {
                Open();
                string VAN = Properties.Settings.Default.VAN;
                byte[] buf = null;
                if (VAN == "KICC" || VAN == "kicc")
                {
                    buf = KiccHelper.CatInitialize();
                }
                else
                {
                    buf = KisHelper.CatInitialize();
                }
                writeData(buf);
                Close();
            }
        }

        /// <summary>
        /// SerialPort raises this on a secondary thread, which is why form updates go through
        /// Invoke. The handler has three branches: KICC CAT, KIS CAT and CID. Each branch returns
        /// when it is done.
        /// </summary>
        private void Port_DataReceived(object sender, SerialDataReceivedEventArgs args)
        {
            
            Console.WriteLine("recive data");
            if (hardware == HardwareList.CAT)
            {
                if (Properties.Settings.Default.VAN == VAN.KICC.ToString())
                {
                    Console.WriteLine("CAT");
                    // The bytes after a response frame are checked as an acknowledgement. Result
                    // is true only if every byte is ACK (6): {6, 6} gives true, {6, 21} stops at
                    // the second byte with false, and no bytes at all gives false. The KICC state
                    // is then reset for the next response.
                    if (chkbits == ETX)
                    {
                        int tempBuf = port.BytesToRead;
                        byte[] check = new byte[tempBuf];
                        for (int i = 0; i < tempBuf; i++)
                        {
                            int chk = port.ReadByte();
                            check[i] = (byte)chk;
                        }

                        bool Result = false;
                        for (int j = 0; j < check.Length; j++)
                        {
                            if (check[j] == 6)
                            {
                                Result = true;
                            }
                            else
                            {
                                Result = false;
                                break;
                            }
                        }
                        Console.WriteLine(Result);
                        chkbits = 0;
                        this.buf = new byte[2048];
                        bIdx = 0;
                        isWriting = Result;
                        Console.WriteLine("Empty data: " + tempBuf);

                        return;
                    }
                    else
                    {
                        // Data that arrives without a pending write closes the port and is not
                        // read.
                        if (!isWriting)
                        {

                            Console.WriteLine("No writing");
                            Close();
                            return;
                        }
                        Console.WriteLine("read start : " + port.BytesToWrite);
                        // Reads until ETX. ACK and ETX bytes are never stored, and other bytes are
                        // stored only while there is room. Timeout and IO errors keep the loop
                        // reading, and an InvalidOperationException ends it.
                        while (true)
                        {
                            try
                            {
                                int chk = port.ReadByte();

                                Console.WriteLine("buf[" + bIdx + "] : {0}", chk);

                                if (chk == ACK || chk == ETX)
                                {
                                    if (chk == ETX)
                                    {
                                        chkbits = chk;

                                        if (socket != null)
                                        {
                                            // The first five stored bytes are dropped. With bIdx =
                                            // 20, bytes 5 to 19 give a 15-byte payload; with bIdx
                                            // at 5 or less, the payload is empty.
                                            byte[] responseBytes = new byte[Math.Max(bIdx - 5, 0)];

                                            Close();
                                            // Copy the payload that follows the 5-byte header: the
                                            // bIdx - 5 bytes from offset 5 of the receive buffer.
                                            Array.ConstrainedCopy(this.buf, 5, responseBytes, 0, responseBytes.Length);

                                            this.buf = null;

                                            // The payload is decoded with code page 51949 and
                                            // placed in response.data.
                                            string resdata = System.Text.Encoding.GetEncoding(51949).GetString(responseBytes);
                                            Task.Run(async () =>
                                            {

                                                JObject jSend = new JObject();
                                                JObject jresponse = new JObject();
                                                jresponse["data"] = resdata;
                                                jSend["devicetype"] = "CAT";
                                                jSend["devicename"] = Properties.Settings.Default.CATNAME;
                                                jSend["response"] = jresponse;

                                                await socket.Send(jSend.ToString());

                                                // isWriting stays true until the send has finished,
                                                // so data arriving meanwhile is still read as part
                                                // of the active exchange.
                                                isWriting = false;
                                            });
                                        }
                                        // Without a socket, ETX only sets chkbits and ends the
                                        // loop, and the port stays open.
                                        break;
                                    }

                                    continue;
                                }


                                if (bIdx < this.buf.Length - 5)
                                {
                                    this.buf[bIdx++] = (byte)chk;
                                }

                            }
                            catch (TimeoutException e)
                            {
                                Console.WriteLine(e.Message);
                            }
                            catch (IOException e)
                            {
                                Console.WriteLine(e.Message);
                            }
                            catch (InvalidOperationException e)
                            {
                                // The port was closed: nothing more can be read.
                                Console.WriteLine(e.Message);
                                break;
                            }
                        }

                        Console.WriteLine("End reading");

                        return;
                    }

                }
            }
            if (hardware == HardwareList.CAT)
            {
                // KIS branch. KISReceive is set first so that a running KisTimeout sees the
                // activity. The loop reads until EOT or until a complete frame has been sent to
                // the page.
                if (Properties.Settings.Default.VAN == VAN.KIS.ToString())
                {
                    int cc;
                    int idx = 0;
                    byte[] buf = new byte[1024];
                    Console.WriteLine("Read Start");
                    KISReceive = true;
                    try
                    {
                        while (port.BaseStream.CanRead)
                        {
                            try
                            {
                                cc = port.ReadByte();


                                // EOT closes the port and, if a page is connected, sends a string
                                // of five 0x04 bytes as the data. Reading ends either way.
                                if (cc == EOT)
                                {
                                    if (socket != null)
                                    {
                                        Close();
                                        JObject jSend = new JObject();
                                        byte[] tempByte = { 0x04, 0x04, 0x04, 0x04, 0x04 };
                                        string termSig = Encoding.Default.GetString(tempByte);
                                        JObject jresponse = new JObject();
                                        jresponse["data"] = termSig;
                                        jSend["devicetype"] = "CAT";
                                        jSend["devicename"] = Properties.Settings.Default.CATNAME;
                                        jSend["response"] = jresponse;

                                        socket.Send(jSend.ToString());
                                    }

                                    break;
                                }
                                else if (cc == STX)
                                {
                                    if (idx < buf.Length)
                                    {
                                        buf[idx++] = (byte)cc;
                                    }
                                    byte[] UploadBytes = new byte[2];
                                    UploadBytes[0] = (byte)port.ReadByte();
                                    UploadBytes[1] = (byte)port.ReadByte();
                                    Console.WriteLine("UploadBytes[0] : {0},UploadBytes[1] : {1}", UploadBytes[0], UploadBytes[1]);
                                    if ((UploadBytes[0] == 0x41 && UploadBytes[1] == 0x30) ||
                                        (UploadBytes[0] == 0xaf && UploadBytes[1] == 0x30))
                                    {

                                        UploadBytes = null;


                                        // Body bytes up to ETX are stored after the STX, but the
                                        // two header bytes are not. The byte after ETX is read and
                                        // dropped. Storage stops at 1024 bytes.
                                        while (port.BaseStream.CanRead)
                                        {
                                            int cd = port.ReadByte();
                                            if (cd == ETX)
                                            {
                                                Console.WriteLine(cd);
                                                cd = port.ReadByte();
                                                Console.WriteLine("End Reading");
                                                break;
                                            }


                                            if (idx < buf.Length)
                                            {
                                                buf[idx++] = (byte)cd;
                                            }
                                            Console.WriteLine("1byte data : " + cd);
                                        }
                                        // The send runs on another task and closes the port after
                                        // sending. The break ensures the local buf captured by the
                                        // task is not written again. Without a socket, the outer
                                        // loop keeps reading.
                                        if (socket != null)
                                        {
                                            Console.WriteLine("socket send");
                                            Task.Run(async () =>
                                            {
                                                JObject jSend = new JObject();
                                                JObject jresponse = new JObject();
                                                // The idx bytes of the frame are encoded, including
                                                // the STX at index 0.
                                                jresponse["data"] = Encoding.Default.GetString(buf, 0, idx);
                                                jSend["devicetype"] = "CAT";
                                                jSend["devicename"] = Properties.Settings.Default.CATNAME;
                                                jSend["response"] = jresponse;
                                                Console.WriteLine("sascasca");
                                                await socket.Send(jSend.ToString());

                                                Close();
                                            });

                                            break;
                                        }
                                    }
                                }
                            }
                            catch (TimeoutException e)
                            {

                            }
                            catch (IOException e)
                            {

                            }
                        }

                    }
                    catch (IOException e)
                    {
                        
                    }



                    return;
                }
            }
            // Text is accumulated until the last character received equals ETX. The whole
            // accumulated string is then parsed as one record and the builder is replaced.
            // Exceptions, including those raised while parsing, are written to the console.
            if (hardware == HardwareList.CID)
            {
                try
                {
                    this.buff.Append(port.ReadExisting().ToString());

                    String temp = this.buff.ToString();
                    if (temp.Substring(temp.Length - 1).ToCharArray()[0] == ETX)
                    {
                        msgD2P(temp);
                        buff = new StringBuilder();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                }
            }
            return;

        }
        public IWebSocketConnection getWebSock(){ return socket; }
        /// <summary>
        /// Pending input and output are discarded when the port is open. CAT and CID ports are
        /// released differently, and the form's status is refreshed in both cases.
        /// </summary>
        public void Close()
        {
            if(ReferenceEquals(port, null))
            {

            }
            else
            {
                if (port != null && port.IsOpen)
                {
                    port.DiscardOutBuffer();
                    port.DiscardInBuffer();
                }
            }
            // A CAT port is disposed but the field is kept, so isOpen reads back false from the
            // disposed object. Without a CAT_COM there is no port to close.
            if (hardware == HardwareList.CAT && port != null)
            {
                port.Close();
                port.Dispose();
                isOpen = port.IsOpen;
                Console.WriteLine("port closed");
                if (Properties.Settings.Default.VAN == VAN.KIS.ToString())
                {
                    KISReceive = false;
                }
            }
            else
            {
                try
                {
                    // A CID port is closed only if its name still matches the CID_COM setting.
                    // Application.DoEvents pumps pending window messages first. Unlike the CAT
                    // case, the field is cleared and isOpen is set false directly.
                    if(port != null && port.PortName == Properties.Settings.Default.CID_COM)
                    {
                        Application.DoEvents();
                        port.Close();
                        port.Dispose();
                        port = null;
                        isOpen = false;
                    }

                }
                catch(Exception e)
                {
                    Console.WriteLine(e.Message);
                }


            }
            // Close can run on the DataReceived thread or on a task, so the status refresh is
            // marshalled to the UI thread when required.
            if (frm != null)
            {
                if (frm.InvokeRequired)
                {
                    frm.Invoke(new NoArgsCallback(frm.SerialStatus));
                }
                else
                {
                    frm.SerialStatus();
                }

            }
        }
        /// <summary>
        /// Blocks until the async read finishes, then returns the byte count, which is at most
        /// recvBuf.Length. Returns -1 when the port is closed.
        /// </summary>
        public int readbyte(byte[] recvBuf)
        {
            int retcode = -1;
            Task.Run(() =>
            {
                if (port.IsOpen)
                {
                    using(Task<int> retTask = port.BaseStream.ReadAsync(recvBuf, 0, recvBuf.Length))
                    {
                        retcode = retTask.Result;
                    }
                    

                }
            }).Wait();
           
            return retcode;

        }


        
        /// <summary>
        /// For CAT, an error with unread bytes pending closes the port, and an error with nothing
        /// pending is ignored.
        /// </summary>
        private void Port_ErrorReceived(object sender, SerialErrorReceivedEventArgs args)
        {
            if (hardware == HardwareList.CAT)
            {
                if (port.BytesToRead > 0)
                {
                    if (socket != null)
                    {
                        Console.WriteLine("포트에러");
                    }
                        
                    Close();
                    return;
                }
            }
            else
            {
                // For CID, any pending text is parsed directly as one record without going through
                // the buff accumulator.
                try
                {
                    if (port.BytesToRead > 0)
                    {
                        string received = port.ReadExisting();
                        Console.WriteLine(received);
                        msgD2P(received);
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("port Error Recevied : " + e.ToString());
                }
            }
        }

        private void Port_Disposed(object sender, EventArgs e)
        {

        }

        private void Port_PinChanged(object sender, SerialPinChangedEventArgs args)
        {
        }


        /// <summary>
        /// Delegate type used with frm.Invoke to call SerialStatus and Device_Info on the UI
        /// thread.
        /// </summary>
        private delegate void NoArgsCallback();

        private delegate void ReturnToClient(String data);



    }
}
