/*
 * Sends byte commands to a networked device over TCP and, for the KIS and SMARTRO settings, reads
 * its replies and forwards them as JSON to a Fleck WebSocket connection. sendData picks a path
 * from Properties.Settings.Default.VAN: KICC connects through Connect and writes with BeginWrite,
 * and OnBeginWrite closes the connection once the write ends; KIS writes, awaits a five-byte reply
 * and then a second reply to forward; SMARTRO writes once and hands the stream to
 * SMTMessageHandler, which keeps reading and acknowledging. Each path first strips trailing zero
 * bytes. The paths share client, writeStream and isConnected, which DisConnect resets half a
 * second after it is called.
 */
using System;
using System.Text;
using System.Net.Sockets;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using System.Windows.Forms;
using System.Threading;
using Fleck;
using Newtonsoft.Json;

namespace SystemTrayApp
{
    /// <summary>
    /// One instance drives one TCP connection at a time; ip and port come from the constructor, and
    /// the client field is replaced or set to null as connections open and close.
    /// </summary>
    public class LocalTcpClient
    {
        /// <summary>
        /// Default used only by the one-argument constructor; the other two overwrite it.
        /// </summary>
        private int port = 13189;
        /// <summary>
        /// True while a KIS exchange is waiting for its reply; a KIS send that finds it already
        /// true cancels its own read.
        /// </summary>
        private bool reading;
        private TcpClient client;
        private const byte ACK = 0x06;
        private const byte NAK = 0x15;
        private const byte STX = 0x02;
        private const string SendFailed = "데이터 전송에 실패 했습니다.\n 단말기 전원 또는 연결선(LAN) 을 확인해 주세요.";
        /// <summary>
        /// Last trimmed frame written by SmartroSenddata, written again by sendNAK.
        /// </summary>
        private byte[] RetryBuffer;
        /// <summary>
        /// Code page 51949 (EUC-KR), used to turn KIS reply bytes into text.
        /// </summary>
        System.Text.Encoding euckr = Encoding.GetEncoding(51949);
        /// <summary>
        /// Set only by the three-argument constructor; when it is null, the sendData(byte[]) KIS
        /// branch reads replies but does not forward them.
        /// </summary>
        IWebSocketConnection sock = null;
        private string ip;
        /// <summary>
        /// Counts the resends made by sendNAK; once it reaches 3, sendNAK writes three 0x04 bytes
        /// instead of RetryBuffer.
        /// </summary>
        private int NAKCount = 0;
        /// <summary>
        /// Set when a KIS exchange moves on to its second read, and cleared by DisConnect.
        /// </summary>
        public bool doProcessing = false;
        private NetworkStream writeStream;
        /// <summary>
        /// Result of the last connect attempt; the KICC paths and PrintData branch on it, and
        /// OnBeginWrite and DisConnect reset it to false.
        /// </summary>
        public bool isConnected;

        public LocalTcpClient(string ip, int port)
        {
            this.ip = ip;
            this.port = port;
        }

        public LocalTcpClient(string ip, int port, IWebSocketConnection sock)
        {
            this.ip = ip;
            this.port = port;
            this.sock = sock;
        }

        public LocalTcpClient(string ip)
        {
            this.ip = ip;
        }


        /// <summary>
        /// Blocks the caller for up to two seconds. On a timeout, a malformed ip or a refused
        /// connection, it logs the message, closes the socket and leaves client null and
        /// isConnected false. A following client.GetStream() by the caller then throws and lands in
        /// that caller's catch.
        /// </summary>
        public void Connect()
        {
            try
            {
                client = new TcpClient();
                // IPAddress.Parse runs after the client exists, so a bad address still reaches the
                // catch with a non-null client to close.
                IAsyncResult result = client.BeginConnect(System.Net.IPAddress.Parse(ip), port, null, null);
                if (!result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2)))
                {
                    throw new Exception(SendFailed);
                }
                client.EndConnect(result);
                Console.WriteLine("client Connected");
                isConnected = client.Connected;

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                client.Close();
                client = null;
                isConnected = false;
            }
        }

        /// <summary>
        /// Returns the stream the last send stored; it is null before any send and after
        /// OnBeginWrite has closed it.
        /// </summary>
        public NetworkStream getNetworkStream()
        {
            return this.writeStream;
        }
       

        /// <summary>
        /// Returns at once, and the teardown runs on a thread-pool task after a 0.5 second delay.
        /// For that half second, client, isConnected, reading and doProcessing still hold their old
        /// values. Does nothing when client is already null.
        /// </summary>
        public void DisConnect()
        {
            if (client != null)
            {

                Task.Run(async () =>
                {
                Console.WriteLine("delay");
                await Task.Delay(TimeSpan.FromSeconds(0.5));

                writeStream.Close();
                writeStream.Dispose();
                client.Close();
                Console.WriteLine("tcp client disconnected");

                client = null;
                isConnected = false;
                    if (reading)
                    {
                        reading = false;
                    }
                    doProcessing = false;
                });
            }
        }

        /// <summary>
        /// Completion callback for the KICC and PrintData writes, run on an I/O thread. After the
        /// write ends it sleeps 500 ms, then closes the stream and socket. Each of those sends
        /// therefore uses its own connection, and the KICC path connects again through Connect on
        /// its next send.
        /// </summary>
        private void OnBeginWrite(IAsyncResult ar)
        {

            // The message box only warns; EndWrite below still runs and blocks until the write
            // finishes or fails, and a failed write shows the same message.
            if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1)))
            {
                MessageBox.Show(SendFailed);
            }
            try
            {
                writeStream.EndWrite(ar);
                writeStream.Flush();
            }
            catch (Exception)
            {
                MessageBox.Show(SendFailed);
            }

            Console.WriteLine(ar.IsCompleted.ToString());
            Thread.Sleep(500);
            // client may already be null if DisConnect ran first; the check avoids closing twice.
            if (client != null)
            {
                writeStream.Close();
                writeStream.Dispose();
                client.Close();
                client = null;
                writeStream = null;
                isConnected = false;
            }
            
        }

        /// <summary>
        /// Does nothing unless isConnected is already true; it never opens a connection itself. Any
        /// exception, including one from a null client, is shown in a message box.
        /// </summary>
        public void PrintData(byte[] buffer)
        {
            try
            {

                if(isConnected)
                {
                    if (isConnected)
                    {

                        // Drops trailing 0x00 bytes: for {0x41, 0x42, 0x00, 0x00}, trimIndex goes
                        // 3, 2, 1 and data becomes {0x41, 0x42}. The buffer needs at least one
                        // nonzero byte for the loop to stop inside the array.
                        int trimIndex = buffer.Length - 1;
                        while (buffer[trimIndex] == (byte)0x00)
                        {
                            trimIndex -= 1;
                        }

                        byte[] data = new byte[trimIndex + 1];
                        Array.Copy(buffer, data, trimIndex + 1);
                        buffer = null;
                        
                        // The stream is kept in writeStream so that OnBeginWrite can end, flush
                        // and close it.
                        writeStream = client.GetStream();
                        writeStream.BeginWrite(data, 0, data.Length, new AsyncCallback(OnBeginWrite), null);
                    }
                    else
                    {
                        Connect();

                        int trimIndex = buffer.Length - 1;
                        while (buffer[trimIndex] == (byte)0x00)
                        {
                            trimIndex -= 1;
                        }

                        byte[] data = new byte[trimIndex + 1];
                        Array.Copy(buffer, data, trimIndex + 1);
                        buffer = null;

                        writeStream = client.GetStream();
                        writeStream.BeginWrite(data, 0, data.Length, new AsyncCallback(OnBeginWrite), null);
                    }
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// Sends a device probe chosen by the VAN setting to CAT_IP, on port 13189 for KICC, 5000
        /// for KIS and 5501 for SMARTRO. The one-argument sendData dispatches on the same setting,
        /// so when VAN matches none of the three, nothing is sent. No WebSocket is attached, and
        /// the call returns before any reply.
        /// </summary>
        public static void ValidateConnection()
        {
            byte[] initializeBytes = null;
            int port = 0;
            if (Properties.Settings.Default.VAN == VAN.KICC.ToString())
            {
                initializeBytes = KiccHelper.CatInitialize();
                port = 13189;
            }
            else if (Properties.Settings.Default.VAN == VAN.KIS.ToString())
            {
                initializeBytes = KisHelper.CatInitialize();
                port = 5000;
            }
            else if (Properties.Settings.Default.VAN == VAN.SMARTRO.ToString())
            {
                initializeBytes = SmartroHelper.TestPrint();
                port = 5501;
            }

            LocalTcpClient tcpClient = new LocalTcpClient(Properties.Settings.Default.CAT_IP, port, null);
            tcpClient.sendData(initializeBytes);
        }

        /// <summary>
        /// Answers a negative reply on the SMARTRO stream. While NAKCount is below 3 it resends
        /// RetryBuffer; otherwise it writes three 0x04 bytes. In both cases it starts a new receive
        /// loop on the same stream. With NAKCount counting up from 0, the frame goes out again at
        /// most three times.
        /// </summary>
        private void sendNAK(NetworkStream stream, IWebSocketConnection sock)
        {
            if(NAKCount < 3)
            {
                stream.Write(RetryBuffer, 0, RetryBuffer.Length);
                NAKCount++;
            }
            else
            {
                byte[] disconnect = new byte[] { 0x04, 0x04, 0x04 };
                stream.Write(disconnect, 0, disconnect.Length);
            }
            Console.WriteLine("NakCount = " + NAKCount);
            // Not awaited, since SMTMessageHandler is async void; sendNAK returns once the new
            // loop reaches its first pending await.
            SMTMessageHandler(stream,sock);
        }

        /// <summary>
        /// SMARTRO receive loop. It reads one chunk, reacts to its first byte, then calls itself
        /// again until 0x10, 0x15 or a closed connection ends it. A plain 0x06 only keeps the loop going.
        /// </summary>
        private async void SMTMessageHandler(NetworkStream stream, IWebSocketConnection sock)
        {

            // A reply longer than 1024 bytes arrives over several reads, and each read is then
            // judged by its own first byte.
            byte[] recvBuffer = new byte[1024];
            string recvMsg = "";
            // Every acknowledgement is written as three ACK bytes.
            byte[] ackByte = new byte[] { ACK,ACK,ACK};
            Console.WriteLine(stream.DataAvailable);
            // Only the Eq bytes read are decoded below; 0 means the terminal closed its side.
            int Eq = await stream.ReadAsync(recvBuffer, 0, 1024);
            if (Eq == 0)
            {
                DisConnect();
                return;
            }
            
            Console.WriteLine("RECV FIRST BYTES = " + recvBuffer[0].ToString("x2"));
            switch (recvBuffer[0])
            {
               
                // 0x10 ends the loop through DisConnect, and nothing is sent to the WebSocket.
                case 0x10:
                    DisConnect();
                    return;
                // The reply is acknowledged before it is decoded with Encoding.Default, the
                // system's ANSI code page. It is then wrapped as
                // {"devicetype":"CAT","devicename":CATNAME,"response":{"data":text}}.
                case 0x0c:
                    await stream.WriteAsync(ackByte, 0, ackByte.Length);
                    recvMsg = Encoding.Default.GetString(recvBuffer, 0, Eq);
                    JObject resultObj = new JObject();
                    JObject response = new JObject();
                    response["data"] = recvMsg;
                    resultObj["devicetype"] = "CAT";
                    resultObj["devicename"] = Properties.Settings.Default.CATNAME;
                    resultObj["response"] = response;
                    if (sock != null)
                    {
                        await sock.Send(resultObj.ToString());
                    }
                    break;
                // 0x15 is reported to the WebSocket as a data string of three U+0015 characters,
                // not the bytes received. The connection is then closed and the loop ends.
                case 0x15:
                    byte[] disconnect = new byte[] { 0x15, 0x15, 0x15 };
                    recvMsg = Encoding.Default.GetString(disconnect);
                    resultObj= new JObject();
                    JObject respObj = new JObject();
                    respObj["data"] = recvMsg;
                    resultObj["devicetype"] = "CAT";
                    resultObj["devicename"] = Properties.Settings.Default.CATNAME;
                    resultObj["response"] = respObj;
                    if (sock != null)
                    {
                        await sock.Send(resultObj.ToString());
                    }
                    DisConnect();
                  
                    return;
                // The text before the first 0x03 is split on 0x1C into fields.
                case 0x02:
                    recvMsg = Encoding.Default.GetString(recvBuffer, 0, Eq);
                    string[] cmd = recvMsg.Split((char)0x03)[0].Split((char)0x1C);
                    Console.WriteLine((Array)cmd);
                    // Takes characters 5 to 8 of the first field: for a field "ABCDE1234XYZ",
                    // Substring(5, 4) gives "1234". The first field needs at least nine
                    // characters.
                    string responseCode = cmd[0].Substring(5, 4);
                    Console.WriteLine("responseCode= " + responseCode);
                    // Codes 9998 and 5302 are only acknowledged, while every other code is
                    // acknowledged and then forwarded. After either, the loop keeps reading.
                    if (responseCode == "9998")
                    {
                        await stream.WriteAsync(ackByte, 0, ackByte.Length);
                    }
                    else if (responseCode == "5302")
                    {
                        await stream.WriteAsync(ackByte, 0, ackByte.Length);
                    }
                    else
                    {
                        await stream.WriteAsync(ackByte, 0, ackByte.Length);
                        JObject resultObj1 = new JObject();
                        JObject response1 = new JObject();
                        response1["data"] = recvMsg;
                        resultObj1["devicetype"] = "CAT";
                        resultObj1["devicename"] = Properties.Settings.Default.CATNAME;
                        resultObj1["response"] = response1;
                        if (sock != null)
                        {
                            await sock.Send(resultObj1.ToString());

                        }
                    }
                    break;
                case 0x06:
                    break;
                // Any other first byte is ignored in the same way as 0x06.
                default:
                    break;
            }

                Console.WriteLine("Ready");
            // Not awaited; this call ends as soon as the new call reaches an await that does not
            // complete at once.
            SMTMessageHandler(stream,sock);
        }

        /// <summary>
        /// SMARTRO send: trims the buffer like PrintData, makes a client if needed and connects
        /// with a two-second limit. It then writes the frame synchronously, stores it in
        /// RetryBuffer and hands the stream to SMTMessageHandler, which does all the reading. An
        /// unparsable address, a timeout or an exception each end in a message box.
        /// </summary>
        private async void SmartroSenddata(byte[] buffer,IWebSocketConnection sock)
        {
            Console.WriteLine("SmartroSenddata");
            int trimIndex = buffer.Length - 1;
            while (buffer[trimIndex] == (byte)0x00)
            {
                trimIndex -= 1;
            }
            Console.WriteLine("Buffer Trim");
            byte[] data = new byte[trimIndex + 1];
            Array.Copy(buffer, data, trimIndex + 1);
            buffer = null;
            try
            {

                if (client == null)
                {
                    client = new TcpClient();
                    Console.WriteLine("new Constructor");
                }

                if (!client.Connected)
                {
                    Console.WriteLine("connect " + ip);
                    // A null from IPV4Parser.parseIPV4 stops the send before any connect is
                    // attempted.
                    System.Net.IPAddress ipAddress = IPV4Parser.parseIPV4(ip);
                    if(ipAddress == null)
                    {
                        MessageBox.Show("유효하지 않은 주소 입니다.\r\n 다시 확인해주세요.");
                        return;
                    }
                    IAsyncResult ar = client.BeginConnect(ipAddress, port, null, null);
                    if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2)))
                    {
                        // The pending connect is dropped, so the next send starts afresh.
                        client.Close();
                        client = null;
                        MessageBox.Show("단말기에 연결할수 없습니다. \r\n 네트워크 연결상태를 확인해주세요.");
                        return;
                    }

                    
                    // EndConnect throws if the connect failed, and the catch below shows that in a
                    // message box.
                    client.EndConnect(ar);

                    Console.WriteLine("End connect");

                    writeStream = client.GetStream();
                    // ReadTimeout governs synchronous reads only; the ReadAsync calls in
                    // SMTMessageHandler wait without it.
                    writeStream.ReadTimeout = 300;
                    // Logs the frame as decimal byte values: the bytes {2, 65, 3} print as "buf =
                    // [2,65,3]".
                    string debug = "[";
                    for (int i = 0; i < data.Length; i++)
                    {
                        debug += data[i].ToString();
                        if (i < data.Length - 1)
                            debug += ",";
                    }
                    debug += "]";
                    Console.WriteLine("buf = " + debug);
                    writeStream.Write(data, 0, data.Length);

                    // Kept so that sendNAK can resend the exact bytes.
                    RetryBuffer = data;

                    SMTMessageHandler(writeStream, sock);
                    
                }
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message);
            }
        }

        /// <summary>
        /// KIS send: trims the buffer, connects if needed with a two-second limit, writes the
        /// frame, then reads. A first reply of exactly five bytes leads to a second read. If that
        /// reply is not an ACK, it is decoded as EUC-KR, sent to sock and followed by DisConnect.
        /// </summary>
        private async void KisSendData(byte[] buffer, IWebSocketConnection sock)
        {
            Console.WriteLine("KIS send");
            int trimIndex = buffer.Length - 1;
            while (buffer[trimIndex] == (byte)0x00)
            {
                trimIndex -= 1;
            }

            byte[] data = new byte[trimIndex + 1];
            Console.WriteLine(trimIndex + 1);

            Array.Copy(buffer, data, trimIndex + 1);

            buffer = null;
            Console.WriteLine("Trim size :{0} ", data.Length);
            // Each read takes at most 1024 bytes; anything beyond that stays unread in the stream.
            byte[] recvBuffer = new byte[1024];
            try
            {

                if (client == null)
                {
                    client = new TcpClient();
                }

                if (!client.Connected)
                {
                    System.Net.IPAddress ipAddress = IPV4Parser.parseIPV4(ip);
                    if (ipAddress == null)
                    {
                        MessageBox.Show("유효하지 않은 주소 입니다.\r\n 다시 확인해주세요.");
                        return;
                    }
                    IAsyncResult ar = client.BeginConnect(ipAddress, port, null, null);
                    // On timeout the message is shown but the method goes on; client.Connected is
                    // still false, so the exchange below is skipped.
                    if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2)))
                    {
                        MessageBox.Show("단말기에 연결할수 없습니다. \r\n 네트워크 연결상태를 확인해주세요.");
                    }
                    else
                    {
                        client.EndConnect(ar);
                    }
                    
                }

                // Recomputed here so that an existing connection from an earlier KIS send is
                // reused without reconnecting.
                isConnected = client.Connected;
                Console.WriteLine("isConnected : " + isConnected.ToString());
                Console.WriteLine("asafadf");
                if (isConnected)
                {
                    writeStream = client.GetStream();
                    writeStream.ReadTimeout = 300;
                    int readBytes = 0;
                    // Cancelling this token, whether below or after a read returns 0, runs
                    // DisConnect through the registered callback.
                    using (CancellationTokenSource cts = new CancellationTokenSource())
                    using (CancellationTokenRegistration ctr =
                    cts.Token.Register(() => { Console.WriteLine("CANCEL TOKEN DISCONNECT"); DisConnect(); }))
                    {

                        // The frame is written before the reading check, so it is sent even when
                        // the read is then cancelled.
                        writeStream.Write(data, 0, data.Length);

                        // If a read is still pending from an earlier call, this one cancels its
                        // own token. The cancel callback then disconnects, and the ReadAsync below
                        // fails with a cancellation that is swallowed.
                        if (!reading)
                        {
                            reading = true;
                        }
                        else
                        {
                            Console.WriteLine("cancel");
                            cts.Cancel(true);
                        }
                        readBytes = await writeStream.ReadAsync(recvBuffer, 0, recvBuffer.Length, cts.Token);
                        Console.WriteLine("readBytes :{0}", readBytes);
                        // The exchange expects a five-byte first reply: 5 bytes lead to the second
                        // read, while 3 or 20 bytes end the exchange with nothing forwarded and
                        // the connection kept open.
                        if (readBytes == 5)
                        {
                            recvBuffer = new byte[1024];
                            Console.WriteLine("await reading");
                            doProcessing = true;
                            readBytes = await writeStream.ReadAsync(recvBuffer, 0, recvBuffer.Length, cts.Token);
                            Console.WriteLine("readByte  : " + readBytes);
                            Console.WriteLine((int)recvBuffer[0]);
                            // Nothing is forwarded, and DisConnect is not called, when the second
                            // read is empty, starts with ACK, or sock is null.
                            if (readBytes > 0 && recvBuffer[0] != 0x06 && sock != null)
                            {
                                string resultMsg = "";
                                // Only the readBytes bytes that arrived are decoded.
                                resultMsg = euckr.GetString(recvBuffer, 0, readBytes);
                                try
                                {
                                    JObject resultObj = new JObject();
                                    JObject response = new JObject();
                                    response["data"] = resultMsg;
                                    resultObj["devicetype"] = "CAT";
                                    resultObj["devicename"] = Properties.Settings.Default.CATNAME;
                                    resultObj["response"] = response;

                                    await sock.Send(resultObj.ToString());
                                }
                                catch (ConnectionNotAvailableException e)
                                {
                                    System.Windows.Forms.MessageBox.Show(e.Message);
                                }
                                // Only a forwarded reply schedules the disconnect here; other
                                // outcomes leave the connection for the next send.
                                DisConnect();
                            }
                        }
                        else if (readBytes == 0)
                        {

                            // A read of 0 bytes means the peer closed; cancelling triggers the
                            // registered DisConnect.
                            cts.Cancel(true);
                        }
                        // This exchange's reads are over, so the next command is read as well.
                        reading = false;
                    }
                }
            }
            catch (ObjectDisposedException ex)
            {
                // Raised when DisConnect has closed the stream during a pending read; it is only
                // logged.
                Console.WriteLine(ex.Message);
                Console.WriteLine(ex.StackTrace);
            }
            catch (TaskCanceledException)
            {

            }
            catch (SocketException ex)
            {
                // Connection and socket errors are only logged, with no message box.
                Console.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// KICC path; same logic as PrivateData, except that when not connected it calls Connect
        /// first. If Connect fails, client is null and GetStream throws, and the catch tells the user.
        /// </summary>
        private void KiccSendData(byte[] buffer)
        {
            try
            {
                Console.WriteLine("KICC " + isConnected.ToString());
                if (isConnected)
                {
                    int trimIndex = buffer.Length - 1;
                    while (buffer[trimIndex] == (byte)0x00)
                    {
                        trimIndex -= 1;
                    }

                    byte[] data = new byte[trimIndex + 1];
                    Array.Copy(buffer, data, trimIndex + 1);

                    buffer = null;
                    writeStream = client.GetStream();
                    writeStream.BeginWrite(data, 0, data.Length, new AsyncCallback(OnBeginWrite), null);
                }
                else
                {
                    // Connect blocks for up to two seconds before the write is attempted.
                    Connect();

                    int trimIndex = buffer.Length - 1;
                    while (buffer[trimIndex] == (byte)0x00)
                    {
                        trimIndex -= 1;
                    }

                    byte[] data = new byte[trimIndex + 1];
                    Array.Copy(buffer, data, trimIndex + 1);

                    buffer = null;
                    writeStream = client.GetStream();
                    writeStream.BeginWrite(data, 0, data.Length, new AsyncCallback(OnBeginWrite), null);

                }
            }
            catch (Exception)
            {
                MessageBox.Show(SendFailed);
            }
        }

        /// <summary>
        /// Dispatches on the VAN setting; the KICC path takes no socket, so its result never
        /// reaches sock. No branch runs when VAN matches none of the three names.
        /// </summary>
        public async void sendData(byte[] buffer, IWebSocketConnection sock)
        {
            if (Properties.Settings.Default.VAN == VAN.KICC.ToString())
            {
               KiccSendData(buffer);
            }
            else if (Properties.Settings.Default.VAN == VAN.KIS.ToString())
            {
                KisSendData(buffer,sock);
            }
            else if (Properties.Settings.Default.VAN == VAN.SMARTRO.ToString())
            {
                SmartroSenddata(buffer,sock);
            }
        }

        
        /// <summary>
        /// Same dispatch without a socket parameter, with the KICC and KIS work written out inline.
        /// The KIS branch forwards to the sock field set by the constructor. The SMARTRO branch
        /// passes null, so SMARTRO replies from this overload reach no WebSocket.
        /// </summary>
        public async void sendData(byte[] buffer)
        {
            Console.WriteLine("asdasdasda");
            if (Properties.Settings.Default.VAN == VAN.KICC.ToString())
            {
                try
                {
                    Console.WriteLine("KICC " + isConnected.ToString());
                    // Same connect-then-write steps as KiccSendData.
                    if (isConnected)
                    {
                        int trimIndex = buffer.Length - 1;
                        while (buffer[trimIndex] == (byte)0x00)
                        {
                            trimIndex -= 1;
                        }

                        byte[] data = new byte[trimIndex + 1];
                        Array.Copy(buffer, data, trimIndex + 1);

                        buffer = null;
                        writeStream = client.GetStream();
                        writeStream.BeginWrite(data, 0, data.Length, new AsyncCallback(OnBeginWrite), null);
                    }
                    else
                    {
                        Connect();

                        int trimIndex = buffer.Length - 1;
                        while (buffer[trimIndex] == (byte)0x00)
                        {
                            trimIndex -= 1;
                        }

                        byte[] data = new byte[trimIndex + 1];
                        Array.Copy(buffer, data, trimIndex + 1);

                        buffer = null;
                        writeStream = client.GetStream();
                        writeStream.BeginWrite(data, 0, data.Length, new AsyncCallback(OnBeginWrite), null);
                        
                    }
                }
                catch (Exception)
                {
                    MessageBox.Show(SendFailed);
                }
            }
            else if (Properties.Settings.Default.VAN == VAN.KIS.ToString())
            {
                // Same exchange as KisSendData, except that the forwarding check after the second
                // read uses the sock field.
                Console.WriteLine("KIS send");
                int trimIndex = buffer.Length - 1;
                while (buffer[trimIndex] == (byte)0x00)
                {
                    trimIndex -= 1;
                }

                byte[] data = new byte[trimIndex + 1];
                Console.WriteLine(trimIndex + 1);

                Array.Copy(buffer, data, trimIndex + 1);

                buffer = null;
                Console.WriteLine("Trim size :{0} ", data.Length);
                byte[] recvBuffer = new byte[1024];
                try
                {

                    if (client == null)
                    {
                        client = new TcpClient();
                    }

                    if (!client.Connected)
                    {
                        System.Net.IPAddress ipAddress = IPV4Parser.parseIPV4(ip);
                        if (ipAddress == null)
                        {
                            MessageBox.Show("유효하지 않은 주소 입니다.\r\n 다시 확인해주세요.");
                            return;
                        }
                        IAsyncResult ar = client.BeginConnect(ipAddress, port, null, null);
                        // As in KisSendData, a timeout only shows the message; the Connected check
                        // below then skips the exchange.
                        if (!ar.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(2)))
                        {
                            MessageBox.Show("단말기에 연결할수 없습니다. \r\n 네트워크 연결상태를 확인해주세요.");
                        }
                        else
                        {
                            client.EndConnect(ar);
                        }
                    }

                    isConnected = client.Connected;
                    Console.WriteLine("isConnected : " + isConnected.ToString());
                    if (isConnected) {
                        writeStream = client.GetStream();
                        writeStream.ReadTimeout = 300;
                        int readBytes = 0;
                        using (CancellationTokenSource cts = new CancellationTokenSource())
                        using (CancellationTokenRegistration ctr =
                            cts.Token.Register(() => {Console.WriteLine("Cancel Token"); DisConnect(); }))
                        {

                            writeStream.Write(data, 0, data.Length);

                            // As in KisSendData, a read already pending makes this call cancel its
                            // own token and disconnect.
                            if (!reading)
                            {
                                reading = true;
                            }
                            else
                            {
                                Console.WriteLine("cancel");
                                cts.Cancel(true);
                            }
                            readBytes = await writeStream.ReadAsync(recvBuffer, 0, recvBuffer.Length, cts.Token);
                            Console.WriteLine("readBytes :{0}", readBytes);
                            // Only a five-byte first reply leads on to the second read.
                            if (readBytes == 5)
                            {
                                recvBuffer = new byte[1024];
                                Console.WriteLine("await reading");
                                doProcessing = true;
                                readBytes = await writeStream.ReadAsync(recvBuffer, 0, recvBuffer.Length, cts.Token);
                                Console.WriteLine("readByte  : " + readBytes);
                                Console.WriteLine((int)recvBuffer[0]);
                                if (readBytes > 0 && recvBuffer[0] != 0x06 && sock != null)
                                {

                                    string resultMsg = "";
                                    resultMsg = euckr.GetString(recvBuffer, 0, readBytes);
                                    try
                                    {
                                        JObject resultObj = new JObject();
                                        JObject response = new JObject();
                                        response["data"] = resultMsg;
                                        resultObj["devicetype"] = "CAT";
                                        resultObj["devicename"] = Properties.Settings.Default.CATNAME;
                                        resultObj["response"] = response;

                                        await sock.Send(resultObj.ToString());
                                    }catch(ConnectionNotAvailableException e)
                                    {
                                        MessageBox.Show(e.Message);
                                    }
                                    DisConnect();
                                }
                            }else if(readBytes == 0)
                            {
                              
                                cts.Cancel(true);
                            }
                            // Reset once this exchange's reads finish.
                            reading = false;
                        }
                    }
                }
                catch (ObjectDisposedException ex)
                {
                    Console.WriteLine(ex.Message);
                    Console.WriteLine(ex.StackTrace);
                }
                catch (TaskCanceledException)
                {

                }
                catch (SocketException ex)
                {
                    Console.WriteLine(ex.Message);
                }
            }
            else if (Properties.Settings.Default.VAN == VAN.SMARTRO.ToString())
            {
                Console.WriteLine("SMARTRO");
                SmartroSenddata(buffer,null);   
            }
        }
    }
}
