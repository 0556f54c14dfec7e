/*
 * Bridges raw TCP clients to a local WebSocket. run polls the listener, keeps at most one client
 * in connectedClient, and passes the live client to Process. Process reads one chunk of up to 4096
 * bytes as UTF-8 text and forwards it over the WebSocket opened in the constructor. It also
 * installs a handler that writes each WebSocket reply back to the TCP side. The stream and the
 * handler sit in fields, so replies go to whichever client Process handled last. requestStop sets
 * the flag that ends run and closes the WebSocket.
 */
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using WebSocketSharp;
using System;

namespace SystemTrayApp
{
    public class TcpClientThread
    {
        private readonly TcpListener bridge;
        private List<TcpClient> connectedClient;
        private TcpClient clientSock;
        private NetworkStream stream;
        private WebSocket sock;
        private EventHandler<MessageEventArgs> onMessage;

        /// <summary>
        /// Volatile so a write from another thread is seen by the run loop without being cached.
        /// </summary>
        private volatile bool _shouldStop;

        /// <summary>
        /// Port 49999 is the port WebSockServer listens on; Connect is synchronous, so construction
        /// waits for the handshake to finish or fail.
        /// </summary>
        public TcpClientThread(TcpListener bridge)
        {
            this.sock = new WebSocket("ws://localhost:49999");
            this.sock.Connect();
            this.bridge = bridge;

            this.connectedClient = new List<TcpClient>();
        }
        /// <summary>
        /// run notices the flag only at its next loop check, which can come up to one 500 ms sleep
        /// later.
        /// </summary>
        public void requestStop()
        {
            _shouldStop = true;
            this.sock.Close();
            this.sock = null;
        }

        /// <summary>
        /// Being async void, run does not wait for it, so the next loop pass can begin while the
        /// read is still pending; a 0-byte read gives an empty string and nothing is sent.
        /// </summary>
        private async void Process(TcpClient client)
        {
            Console.WriteLine("Processing");
            string encoded_string = "";
            byte[] b_msg = new byte[4096];

            this.stream = client.GetStream();
            Encoding encoder = Encoding.UTF8;

            // Only one ReadAsync per call, so whatever the peer has sent so far, capped at 4096
            // bytes, becomes one WebSocket message.
            int readCount = await this.stream.ReadAsync(b_msg, 0, b_msg.Length);

            encoded_string = encoder.GetString(b_msg, 0, readCount);
            Console.WriteLine(encoded_string.Length);
            if (encoded_string.Length != 0) {
                // One handler at a time, or each reply would be written once per earlier message.
                this.sock.OnMessage -= this.onMessage;
                // The reply is encoded with the same UTF-8 encoder and written to the stream
                // field, not to the client passed to this call.
                this.onMessage = (sender, e) => {
                    Console.WriteLine("OnMessage");
                    string msg = e.Data;
                    byte[] b_sendmsg = encoder.GetBytes(msg);
                    stream.Write(b_sendmsg, 0, b_sendmsg.Length);
                    Console.WriteLine(msg);
                };
                this.sock.OnMessage += this.onMessage;

                this.sock.OnClose += (sender, e) => {
                };

                this.sock.OnOpen += (sender, e) =>
                {

                };

                Action<bool> SendCompleted = delegate (bool b) {

                };

                // When the WebSocket is not alive the text is dropped without error, and
                // SendCompleted ignores the send result either way.
                if (this.sock.IsAlive)
                {
                    this.sock.SendAsync(encoded_string, SendCompleted);
                }

                Console.WriteLine("websocket send");
            }

        }

        /// <summary>
        /// Polls Pending instead of blocking in AcceptTcpClient, so _shouldStop is checked at least
        /// every 500 ms while no client waits.
        /// </summary>
        public void run()
        {
            while (!_shouldStop)
            {
                Console.WriteLine("loop");
                try
                {
                    Console.WriteLine("loop1");
                    if (this.bridge.Pending())
                    {
                        this.clientSock = this.bridge.AcceptTcpClient();

                        Console.WriteLine("tcp connect");

                        // A client that has closed its side reads as readable with nothing to read.
                        if (this.connectedClient.ToArray().Length != 0 && this.connectedClient[0].Client.Poll(0, SelectMode.SelectRead) && this.connectedClient[0].Available == 0)
                        {
                            this.connectedClient[0].Close();
                            this.connectedClient.Clear();
                        }

                        if (this.connectedClient.ToArray().Length == 0)
                        {
                            this.connectedClient.Add(this.clientSock);
                            this.Process(this.clientSock);
                        }
                        else
                        {
                            // A new connection that arrives while the stored client is still live
                            // is closed at once, and the stored client is read again instead, so
                            // only one TCP client is served at a time.
                            this.clientSock.Close();
                            this.clientSock = null;
                            this.Process(this.connectedClient[0]);
                        }
                    }
                    else {
                        Thread.Sleep(500);
                        Console.WriteLine("pending");
                    }

                }
                catch (Exception e) {
                    // After any exception the list is emptied, so the next accepted connection
                    // becomes the stored client.
                    this.clientSock?.Close();
                    this.clientSock = null;
                    this.connectedClient.Clear();


                    Console.WriteLine(e.Message);
                    Console.WriteLine(e.StackTrace);
                }
            }
            Console.WriteLine("Terminate Server Thread");
        }
    }
}
