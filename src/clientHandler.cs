/*
 * Polls a TCP listener for terminal connections and relays each terminal's message to a WebSocket
 * peer as JSON. runClient runs until RequestStop sets the shared flag, and it serves one TCP
 * client at a time. It reads until the client closes, decodes the payload and sends it through the
 * socket given to SetWebSock. Errors are logged, the finally block resets the client state, and
 * the outer loop then resumes polling.
 */
using Fleck;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Newtonsoft.Json.Linq;
using SystemTrayApp.Properties;

namespace SystemTrayApp
{
    public class clientHandler
    {
        /// <summary>
        /// Null until SetWebSock is called; answers that arrive before then are only logged and
        /// dropped.
        /// </summary>
        IWebSocketConnection socket;
        TcpListener listener;
        TcpClient clientSocket;
        List<TcpClient> connectedClients = new List<TcpClient>();

        /// <summary>
        /// Volatile so the loop thread sees a stop requested from another thread; it is checked
        /// between polls, so an idle loop stops within about half a second.
        /// </summary>
        private volatile bool _shouldStop;

        public clientHandler(TcpListener listener)
        {
            this.listener = listener;
        }

        public void RequestStop()
        {
            _shouldStop = true;
        }

        public void SetWebSock(IWebSocketConnection socket)
        {
            this.socket = socket;
        }

        public void runClient()
        {
            Byte[] bytes = new Byte[1024];
            NetworkStream stream = null;

            while (!_shouldStop)
            {
                try
                {
                    while (!_shouldStop)
                    {
                        // Pending is checked before accepting so AcceptTcpClient never blocks and
                        // the stop flag keeps being checked.
                        if (listener.Pending() == false)
                        {
                            System.Threading.Thread.Sleep(500);
                            continue;
                        }

                        Console.WriteLine("Connected client count : " + connectedClients.ToArray().Length);

                        // One terminal at a time; the served socket leaves the list once its
                        // answer is relayed, so the next answer is read as well.
                        if (connectedClients.ToArray().Length == 0)
                        {
                            clientSocket = listener.AcceptTcpClient();
                            Console.Out.WriteLineAsync("Accept");
                            connectedClients.Add(clientSocket);

                            string strResult = "";

                            stream = clientSocket.GetStream();

                            Encoding ec = System.Text.Encoding.GetEncoding("ks_c_5601-1987");

                            // Reads until the terminal closes its side; each read lands after the
                            // bytes already read.
                            int read = 0, n;
                            // At most 1024 bytes are kept: once the buffer is full the requested
                            // count is zero, Read returns zero and the loop ends. With fewer than
                            // 5 bytes read, the decode below throws and the catch logs it.
                            while ((n = stream.Read(bytes, read, bytes.Length - read)) != 0)
                            {
                                read += n;
                            }

                            // Skips a 5-byte header and decodes the bytes that arrived after it.
                            strResult = ec.GetString(bytes, 5, read - 5);

                            if (socket != null)
                            {
                                // Builds {"devicetype":"CAT","devicename":<CATNAME
                                // setting>,"response":{"data":<decoded text>}} and sends its
                                // indented string form.
                                JObject objHead = new JObject();
                                JObject objRes = new JObject();

                                objRes["data"] = strResult;
                                objHead["devicetype"] = "CAT";
                                objHead["devicename"] = Settings.Default.CATNAME;
                                objHead["response"] = objRes;

                                socket.Send(objHead.ToString());
                            }
                            else
                            {
                                Console.WriteLine("socket is null");
                            }

                            clientSocket.Close();
                            connectedClients.Remove(clientSocket);

                            Console.WriteLine("Current Tcp socket closed : {0}", clientSocket.Connected);
                        }
                        else
                        {
                            // Reached only when the list still holds a client; the waiting
                            // connection is accepted and closed unread, and clearing the list lets
                            // the next one be served.
                            clientSocket = listener.AcceptTcpClient();
                            clientSocket.Close();
                            clientSocket = null;
                            connectedClients.Clear();
                        }
                    }
                }
                catch (System.Exception e)
                {
                    Console.WriteLine(e.StackTrace);
                    Console.WriteLine("runclient() : " + e.Message);
                }
                finally
                {
                    // Also runs after an exception, so a client dropped mid-read is closed and
                    // removed, and the next outer iteration starts with no client or stream.
                    if(clientSocket != null)
                    {
                        if (clientSocket.Connected)
                        {
                            clientSocket.Close();
                        }

                        stream?.Close(0);
                        connectedClients.Remove(clientSocket);
                        clientSocket = null;
                        stream = null;
                    }
                }
            }
        }

    }
}
